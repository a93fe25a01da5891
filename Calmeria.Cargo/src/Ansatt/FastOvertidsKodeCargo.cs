/*
 * Holds one record of AnsattNr, OvertidskodeNr, OvertidsKodeFraDato and GjelderSone with change
 * tracking. Each setter raises IsChanged when the new value differs, and IsNew reads the
 * employee-number sentinel. The default constructor starts with sentinel values and flagged as
 * changed, while the full constructor loads values without raising the flag.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class FastOvertidsKodeCargo : IPersistable
    {
        #region Fields

        /// <summary>
        /// -1 marks an unsaved record; IsNew depends on this sentinel, so a real employee number
        /// must never be -1.
        /// </summary>
        private long _ansattNr = -1;
        /// <summary>
        /// Int32.MinValue is the sentinel for a code number that was never set.
        /// </summary>
        private int _overtidskodeNr = Int32.MinValue;
        /// <summary>
        /// The default date comes from PublicConstants, so a fresh instance compares unequal to any
        /// real date assigned later and raises IsChanged.
        /// </summary>
        private DateTime _overtidsKodeFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
        private int _gjelderSone = Int32.MinValue;

        #endregion

        #region Constructors

        /// <summary>
        /// A default-constructed instance starts flagged as changed, while the full constructor
        /// leaves IsChanged false.
        /// </summary>
        public FastOvertidsKodeCargo()
        {
            IsChanged = true;
        }

        /// <summary>
        /// Assigns the fields directly and bypasses the setters, so IsChanged stays false; passing
        /// -1 as ansattNr still leaves IsNew true.
        /// </summary>
        public FastOvertidsKodeCargo(long ansattNr, int overtidsKodeNr, DateTime overtidsKodeFraDato, 
                                     int gjelderSone)
        {
            _ansattNr              = ansattNr;
            _overtidskodeNr        = overtidsKodeNr;
            _overtidsKodeFraDato   = overtidsKodeFraDato;
            _gjelderSone           = gjelderSone;
        }
        #endregion

        #region Properties

        public bool IsChanged { get; set; }

        public bool IsNew { get { return _ansattNr == -1; } }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                // The flag is only ever raised here, never cleared: setting AnsattNr from 5 to 5
                // leaves IsChanged as it was, and setting it from 5 to 6 makes it true.
                if (_ansattNr != value)
                {
                    IsChanged = true;
                }
                _ansattNr = value;
            }
        }

        public int OvertidskodeNr
        {
            get { return _overtidskodeNr; }
            set
            {
                if (_overtidskodeNr != value)
                {
                    IsChanged = true;
                }
                _overtidskodeNr = value;
            }
        }

        public DateTime OvertidsKodeFraDato
        {
            get { return _overtidsKodeFraDato; }
            set
            {
                if (_overtidsKodeFraDato != value)
                {
                    IsChanged = true;
                }
                _overtidsKodeFraDato = value;
            }
        }

        public int GjelderSone
        {
            get { return _gjelderSone; }
            set
            {
                if (_gjelderSone != value)
                {
                    IsChanged = true;
                }
                _gjelderSone = value;
            }
        }
        #endregion Properties
    }
}
