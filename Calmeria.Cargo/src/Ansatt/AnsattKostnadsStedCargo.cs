/*
 * Holds one row linking an employee number to a cost-center number, with a from date, a to date
 * and a type, and tracks whether the row is new or edited. Each setter raises IsChanged only when
 * the incoming value differs from the stored one, and nothing in the class clears it. IsNew is not
 * stored but derived from the employee number alone.
 */
using System;
using SupportLibrary.SupportLib;
using System.Diagnostics.CodeAnalysis;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// This class represents the AnsattKstedTypeTabell table (positions and cost centers).
    /// </summary>

    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Kun eksisterende kode flyttet")]
    [Serializable]
    public class AnsattKostnadsStedCargo : IPersistable
    {
        /// <summary>
        /// Starts at -1 so that an object from the parameterless constructor reports IsNew.
        /// </summary>
        private long _ansattNr = -1L;
        private long _kstedNr = -1L;
        private DateTime _kstedFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _kstedTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _kstedType = -1;

        #region Constructors

        /// <summary>
        /// The field already holds -1, so the setter finds no difference: a fresh object is IsNew
        /// while IsChanged stays false.
        /// </summary>
        public AnsattKostnadsStedCargo()
        {
            AnsattNr = -1L;
        }

		/// <summary>
		/// Constructor that sets all values besides IsChanged and IsNew
		/// </summary>
		/// <param name="ansattNr"></param>
		/// <param name="kstedNr"></param>
		/// <param name="kstedFraDato"></param>
		/// <param name="kstedTilDato"></param>
		/// <param name="kstedType"></param>
		public AnsattKostnadsStedCargo(long ansattNr, long kstedNr,
            DateTime kstedFraDato, DateTime kstedTilDato,
            int kstedType)
		{
			// Fields are written directly, bypassing the setters, so IsChanged stays false; IsNew
			// is true only if ansattNr is -1.
			_ansattNr = ansattNr;
			_kstedNr = kstedNr;
            _kstedFraDato = kstedFraDato;
            _kstedTilDato = kstedTilDato;
            _kstedType = kstedType;
		}

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Set by every property setter on a real change and never reset here.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsNew
        {
            get
            {
                // Any other number, including 0 or a negative other than -1, counts as an existing
                // row.
                return _ansattNr == -1L;
            }
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                {
                    IsChanged = true;
                }
                _ansattNr = value;
            }
        }

        public long KstedNr
        {
            get { return _kstedNr; }
            set
            {
                if (_kstedNr != value)
                {
                    IsChanged = true;
                }
                _kstedNr = value;
            }
        }

        public DateTime KstedFraDato
        {
            get { return _kstedFraDato; }
            set
            {
                if (_kstedFraDato != value)
                {
                    IsChanged = true;
                }
                _kstedFraDato = value;
            }
        }

        public DateTime KstedTilDato
        {
            get { return _kstedTilDato; }
            set
            {
                if (_kstedTilDato != value)
                {
                    IsChanged = true;
                }
                _kstedTilDato = value;
            }
        }

        public int KstedType
        {
            get { return _kstedType; }
            set
            {
                if (_kstedType != value)
                {
                    IsChanged = true;
                }
                _kstedType = value;
            }
        }

        #endregion Properties
    }
}
