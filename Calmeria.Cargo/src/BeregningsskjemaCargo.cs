/*
 * Holds one calculation scheme as a serializable, auditable data object. Each setter compares the
 * new value with the stored one and raises IsChanged only on a real difference, while the full
 * constructor fills the fields directly and then clears the flag. Several DateTime fields hold
 * only a time of day on top of the base date from PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
 * ConvertDatetimeFieldsDateToValidWintidMinValueDate moves those fields back onto that base date,
 * and the read-only properties NewDayStartsHours and IsWorkingSchema read only their time part.
 * GetAuditData and ListPropertiesExcludedFromAudit make up the audit side of the class.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using SupportLibrary.Extensions;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo
{
    [Serializable()]
    public class BeregningsskjemaCargo : IAuditable
    {
        #region Members
        /// <summary>
        /// The numeric ids start at int.MinValue rather than 0, so an object built with the
        /// parameterless constructor keeps that value in them until a caller assigns one.
        /// </summary>
        private int _skjemaNr = int.MinValue;
        private string _skjemaNavn;
        private int _berAvrNr = int.MinValue;
        private int _berFrvNr = int.MinValue;
        private int _berFleksNr = int.MinValue;
        private DateTime _skjemaArbLengde = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The day-extension and new-day fields default to the base date plus 3 hours and plus 2
        /// hours, so NewDayStartsHours returns 2.0 on a default-constructed object.
        /// </summary>
        private DateTime _dognUtvidelse = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(3);
        private DateTime _nydagEtter = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(2);
        private int _minMaksNr = int.MinValue;
        /// <summary>
        /// Defaults to 0. IsNegativeDayExtension reads this as a flag and is true only when the
        /// value is exactly 1.
        /// </summary>
        private int _dognUtvidelseMinus;
        /// <summary>
        /// The only boolean that defaults to true, so a default-constructed scheme reports
        /// SkalByttes until a caller sets it otherwise.
        /// </summary>
        private bool _skalByttes = true;
        private DateTime _helligdagVerdi = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private bool _brukOtOppsett;
        private string _kortSnavn;
        private int _pauseNr = int.MinValue;
        private bool _useFixedValueForVacation;
        private DateTime _numberOfHours = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private double _numberOfDays;
        private string _schemaTypeCode;

        #endregion

        #region Constructors
        /// <summary>
        /// Keeps every field initializer, and IsChanged keeps its default of false because no
        /// setter runs.
        /// </summary>
        public BeregningsskjemaCargo() { }

        /// <summary>
        /// Assigns every argument straight to its backing field, so no setter comparison runs and
        /// the arguments are not validated. The caller must pass dates that follow the base-date
        /// convention, or call ConvertDatetimeFieldsDateToValidWintidMinValueDate afterwards.
        /// </summary>
        public BeregningsskjemaCargo(int skjemaNr, string skjemaNavn, int berAvrNr, int berFrvNr, int berFleksNr,
            DateTime skjemaArbLengde, DateTime dognUtvidelse, DateTime nydagEtter,
            int minMaksNr, int dognUtvidelseMinus, bool skalByttes, DateTime helligdagVerdi, bool brukOtOppsett, string kortSnavn,
            int pauseNr, bool useFixedValueForVacation, DateTime numberOfHours,
            double numberOfDays, string schemaTypeCode)
        {
            _skjemaNr = skjemaNr;
            _skjemaNavn = skjemaNavn;
            _berAvrNr = berAvrNr;
            _berFrvNr = berFrvNr;
            _berFleksNr = berFleksNr;
            _skjemaArbLengde = skjemaArbLengde;
            _dognUtvidelse = dognUtvidelse;
            _nydagEtter = nydagEtter;
            _minMaksNr = minMaksNr;
            _dognUtvidelseMinus = dognUtvidelseMinus;
            _skalByttes = skalByttes;
            _helligdagVerdi = helligdagVerdi;
            _brukOtOppsett = brukOtOppsett;
            _kortSnavn = kortSnavn;
            _pauseNr = pauseNr;
            _useFixedValueForVacation = useFixedValueForVacation;
            _numberOfHours = numberOfHours;
            _numberOfDays = numberOfDays;
            IsChanged = false; //Satt til false til slutt i konstruktøren, fordi selve endringsflagget vil endre verdi når ulike datafelter settes over i denne konstruktøren, uten at det er endringer
            _schemaTypeCode = schemaTypeCode;
        }
        #endregion

        /// <summary>
        /// Each setter below follows the same pattern. Assigning an equal value leaves IsChanged
        /// alone, and no setter ever sets it back to false. DateTime inequality compares full
        /// ticks, so the same time of day on a different date still counts as a change.
        /// </summary>
        public DateTime SkjemaArbLengde
        {
            get
            {
                return _skjemaArbLengde;
            }
            set
            {
                if (_skjemaArbLengde != value)
                    IsChanged = true;

                _skjemaArbLengde = value;
            }
        }

        public DateTime DognUtvidelse
        {
            get
            {
                return _dognUtvidelse;
            }
            set
            {
                if (_dognUtvidelse != value)
                    IsChanged = true;

                _dognUtvidelse = value;
            }
        }

        public DateTime NydagEtter
        {
            get
            {
                return _nydagEtter;
            }
            set
            {
                if (_nydagEtter != value)
                    IsChanged = true;

                _nydagEtter = value;
            }
        }

        /// <summary>
        /// Rebuilds a TimeSpan from the hour, minute and second of NydagEtter, which drops the date
        /// and the milliseconds. For example, 02:30:00 gives 2.5.
        /// </summary>
        public double NewDayStartsHours
        {
            get
            {
                TimeSpan t = new TimeSpan(NydagEtter.Hour, NydagEtter.Minute, NydagEtter.Second);
                return (t.TotalHours);
            }
        }
        
        public DateTime HelligdagVerdi
        {
            get
            {
                return _helligdagVerdi;
            }
            set
            {
                if (_helligdagVerdi != value)
                    IsChanged = true;

                _helligdagVerdi = value;
            }
        }

        public int SkjemaNr
        {
            get
            {
                return _skjemaNr;
            }
            set
            {
                if (_skjemaNr != value)
                    IsChanged = true;

                _skjemaNr = value;
            }
        }

        public int BerAvrNr
        {
            get
            {
                return _berAvrNr;
            }
            set
            {
                if (_berAvrNr != value)
                    IsChanged = true;

                _berAvrNr = value;
            }
        }

        public int BerFrvNr
        {
            get
            {
                return _berFrvNr;
            }
            set
            {
                if (_berFrvNr != value)
                    IsChanged = true;

                _berFrvNr = value;
            }
        }

        public int BerFleksNr
        {
            get
            {
                return _berFleksNr;
            }
            set
            {
                if (_berFleksNr != value)
                    IsChanged = true;

                _berFleksNr = value;
            }
        }

        public int MinMaksNr
        {
            get
            {
                return _minMaksNr;
            }
            set
            {
                if (_minMaksNr != value)
                    IsChanged = true;

                _minMaksNr = value;
            }
        }

        public int DognUtvidelseMinus
        {
            get
            {
                return _dognUtvidelseMinus;
            }
            set
            {
                if (_dognUtvidelseMinus != value)
                    IsChanged = true;

                _dognUtvidelseMinus = value;
            }

        }

        /// <summary>
        /// Any value other than 1, such as 0, 2 or -1, gives false.
        /// </summary>
        public bool IsNegativeDayExtension
        {
            get
            {
                return (DognUtvidelseMinus == 1);
            }
        }

        public int PauseNr
        {
            get
            {
                return _pauseNr;
            }
            set
            {
                if (_pauseNr != value)
                    IsChanged = true;

                _pauseNr = value;
            }
        }

        public string SkjemaNavn
        {
            get
            {
                return _skjemaNavn;
            }
            set
            {
                // String != compares by value, so a change from null to an empty string marks the
                // object as changed.
                if (_skjemaNavn != value)
                    IsChanged = true;

                _skjemaNavn = value;
            }
        }

        public string KortSkjemaNavn
        {
            get
            {
                return _kortSnavn;
            }
            set
            {
                if (_kortSnavn != value)
                    IsChanged = true;

                _kortSnavn = value;
            }
        }

        public bool SkalByttes
        {
            get
            {
                return _skalByttes;
            }
            set
            {
                if (_skalByttes != value)
                    IsChanged = true;

                _skalByttes = value;
            }
        }

        public bool BrukOtOppsett
        {
            get
            {
                return _brukOtOppsett;
            }
            set
            {
                if (_brukOtOppsett != value)
                    IsChanged = true;

                _brukOtOppsett = value;
            }
        }

        /// <summary>
        /// Rebases the five time-valued fields onto the base date while keeping their hour and
        /// minute. For example, a value of 07:45:30 on any date becomes base date + 7h45m. Seconds
        /// and fractions are lost, so NewDayStartsHours then rounds down to whole minutes. The
        /// method writes the fields directly, so IsChanged is not raised.
        /// </summary>
        public void ConvertDatetimeFieldsDateToValidWintidMinValueDate()
        {
            _skjemaArbLengde = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_skjemaArbLengde.Hour).AddMinutes(_skjemaArbLengde.Minute);
            _dognUtvidelse = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_dognUtvidelse.Hour).AddMinutes(_dognUtvidelse.Minute);
            _nydagEtter = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_nydagEtter.Hour).AddMinutes(_nydagEtter.Minute);
            _helligdagVerdi = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_helligdagVerdi.Hour).AddMinutes(_helligdagVerdi.Minute);
            _numberOfHours = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_numberOfHours.Hour).AddMinutes(_numberOfHours.Minute);
        }

        /// <summary>
        /// Always returns 0 and has no backing field.
        /// </summary>
        public int AutoGenerert
        {
            get { return 0; }
        }

        /// <summary>
        /// Uses the same compare-then-store pattern as the other setters.
        /// </summary>
        public bool UseFixedValueForVacation
        {
            get
            {
                return _useFixedValueForVacation;
            }
            set
            {
                if (_useFixedValueForVacation != value)
                {
                    IsChanged = true;
                }
              _useFixedValueForVacation = value;
            }
        }

        /// <summary>
        /// Holds a duration as a time of day on the base date.
        /// CalculationSchemeNumberOfVacationHours returns the same value.
        /// </summary>
        public DateTime NumberOfHours
        {
            get
            {
                return _numberOfHours;
            }
            set
            {
                if (_numberOfHours != value)
                    IsChanged = true;

                _numberOfHours = value;
            }
        }

      

        /// <summary>
        /// Uses IsEqualToWithinTolerance instead of !=, so a tiny floating-point difference does
        /// not mark the object as changed. The new value is stored either way.
        /// </summary>
        public double NumberOfDays
        {
            get
            {
                return _numberOfDays;
            }
            set
            {
                if (!_numberOfDays.IsEqualToWithinTolerance(value))
                    IsChanged = true;

                _numberOfDays = value;
            }
        }

        public string SchemaTypeCode
        {
            get
            {
                return _schemaTypeCode;
            }
            set
            {
                if (_schemaTypeCode != value)
                    IsChanged = true;

                _schemaTypeCode = value;
            }
        }

        /// <summary>
        /// Indicates if this calculation scheme has been changed
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Shows if the calculation scheme is a working schema or break schema. It is working schema if the calculation scheme has defined a working shift with length (skjemaArbLengde)
        /// </summary>
        public bool IsWorkingSchema
        {
            // Compares only the time parts, so the date part of SkjemaArbLengde is ignored. The
            // field's default equals the base date, which makes a default-constructed scheme
            // return false.
            get
            {
                return (SkjemaArbLengde.TimeOfDay > PublicConstants.DATETIME_MINVALUE_FOR_WINTID().TimeOfDay);
            }
        }

        /// <summary>
        /// Read-only alias for SkjemaNr.
        /// </summary>
        public int CalculationSchemeId
        {
            get
            {
                return SkjemaNr;
            }
        }

        /// <summary>
        /// Read-only alias for NumberOfHours.
        /// </summary>
        public DateTime CalculationSchemeNumberOfVacationHours {
            get { return NumberOfHours; }
        }

        /// <summary>
        /// Delegates to AuditableExtensions.GetProperties, passing this object.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return AuditableExtensions.GetProperties(this);
        }

        /// <summary>
        /// Lists the three computed properties together with NumberOfHours and SkjemaNr. The
        /// aliases CalculationSchemeId and CalculationSchemeNumberOfVacationHours, which return the
        /// same two values, are not in this list. nameof keeps the entries in step if a property is
        /// renamed.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            var list = new List<string>();
            list.Add(nameof(NewDayStartsHours));
            list.Add(nameof(IsWorkingSchema));
            list.Add(nameof(IsNegativeDayExtension));
            list.Add(nameof(NumberOfHours));
            list.Add(nameof(SkjemaNr));
            return list.ToArray();
        }
    }
}
