/*
 * Same cost-center row as AnsattKostnadsStedCargo, but with other starting values, fixed
 * validation messages and a helper that turns an unset to date into an open end. Setters set
 * IsChanged only on a real change and never clear it, while IsNew is worked out from the employee
 * number. Code comparing periods can call GetKstedTilDato so that a row with no end date sorts
 * after every dated one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Ansatt
{
	/// <summary>
    /// Class <c>AnsattKstedCargo</c> Cargo used through all layers.
    /// It represents the AnsattKstedTypeTabell table (positions and cost centers).
	/// </summary>

    [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "Kun eksisterende kode flyttet")]
    [Serializable]
    public class AnsattKstedCargo : IPersistable
  	{
		#region Private variables

        /// <summary>
        /// Fields start at their type's minimum rather than -1, so the default constructor's
        /// assignment of -1 counts as a change.
        /// </summary>
        private long _ansatt_nr = Int64.MinValue;
        private long _ksted_nr = Int64.MinValue;
        private DateTime _ksted_fradato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _ksted_tildato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _ksted_type = int.MinValue;

		#endregion

		#region Constructors

		/// <summary>
		/// Setting -1 through the property differs from Int64.MinValue, so a new object is both
		/// IsNew and IsChanged; KstedNr and KstedType stay at their minimum values.
		/// </summary>
		public AnsattKstedCargo()
		{
            AnsattNr = -1;
		}

		/// <summary>
		/// Constructor that sets all values besides IsChanged and IsNew
		/// </summary>
		/// <param name="ansatt_nr"></param>
		/// <param name="ksted_nr"></param>
		/// <param name="ksted_fradato"></param>
		/// <param name="ksted_tildato"></param>
		/// <param name="ksted_type"></param>
        public AnsattKstedCargo(long ansatt_nr, long ksted_nr,
            DateTime ksted_fradato, DateTime ksted_tildato,
            int ksted_type)
		{
			// Direct field writes skip change tracking, so IsChanged stays false after this
			// constructor.
			_ansatt_nr = ansatt_nr;
			_ksted_nr = ksted_nr;
			_ksted_fradato = ksted_fradato;
			_ksted_tildato = ksted_tildato;
			_ksted_type = ksted_type;
        }

		#endregion Constructors

		#region Manual region

		/// <summary>
		/// Each property returns a fixed English message for a cost-center validation failure.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "Kun eksisterende kode flyttet")]
		public static class ErrorCodes
		{
			/// <summary>
			/// Message for a row whose from date lies after its to date.
			/// </summary>
			public static string FromDateCannotBeGreaterThanToDate { get { return "Cost center from date cannot be greater than to date"; } } // Ksted_Ugyldig_datointervall
			/// <summary>
			/// Message for two rows whose date ranges overlap.
			/// </summary>
			public static string DatesCannotOverlap { get { return "Different cost center dates should not overlap"; } } // KIK_Ansattkstedavvik
		}

        /// <summary>
        /// Properti <c>IsNew</c> returns true when the employee number is -1.
        /// </summary>
        public bool IsNew
        {
            get
            {
                // Only exactly -1 means new; the field's starting value Int64.MinValue would count
                // as existing if the default constructor did not overwrite it.
                return _ansatt_nr == -1;
            }
        }
        #region Properties
        #region NotPersistent

        /// <summary>
        /// Raised by the setters below on any real change; the class never clears it.
        /// </summary>
        public bool IsChanged { get; set; }

		#endregion

        public long AnsattNr
        {
            get { return _ansatt_nr; }
            set
            {
                if (_ansatt_nr != value)
                {
                    IsChanged = true;
                }
                _ansatt_nr = value;
            }
        }
        public long KstedNr
        {
            get { return _ksted_nr; }
            set
            {
                if (_ksted_nr != value)
                {
                    IsChanged = true;
                }
                _ksted_nr = value;
            }
        }
        public DateTime KstedFraDato
        {
            get { return _ksted_fradato; }
            set
            {
                if (_ksted_fradato != value)
                {
                    IsChanged = true;
                }
                _ksted_fradato = value;
            }
        }

        public DateTime KstedTilDato
        {
            get { return _ksted_tildato; }
            set
            {
                if (_ksted_tildato != value)
                {
                    IsChanged = true;
                }
                _ksted_tildato = value;
            }
        }

        /// <summary>
        /// Maps the minimum-date constant, which stands for no end date here, to DateTime.MaxValue;
        /// for example, a row with that to date compares later than any real date, so open-ended
        /// rows stay in force in range checks.
        /// </summary>
        public DateTime GetKstedTilDato()
        {
            if (KstedTilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                return KstedTilDato;
            else
                return DateTime.MaxValue;
        }

        public int KstedType
        {
            get { return _ksted_type; }
            set
            {
                if (_ksted_type != value)
                {
                    IsChanged = true;
                }
                _ksted_type = value;
            }
        }

        #endregion Properties

		#endregion
	}
}
