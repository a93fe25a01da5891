/*
 * Holds one calculation time of a schema: a from clock time, a time type number, a day number, a
 * category, a name and two rounding times, with change tracking and audit support. The time type
 * number decides RowType through SetRowType, which the full constructor calls once and the
 * TimeTypeNr setter calls on each real change. Day numbers here count with 1 as the base date
 * itself, so CalculationTimeFromTimeAdjustedForDate shifts the stored clock time by the day number
 * minus one. ConvertDatetimeFieldsDateToValidWintidMinValueDate moves all three times onto the
 * base date, keeping hour and minute.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo
{
    [Serializable()]
    public sealed class CalculationTimesCargo: IAuditable, IPersistable, IEquatable<CalculationTimesCargo>
    {
        private int _berTidsTyperNr;
        private int _skjemaNr;
        private int _kategoriNr;
        private string _berTiderNavn;
        private GantTimeTypeRow _rowT;
        private DateTime _berTiderFraKlokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The default day number comes from CalculationFormDaysEnum.Today instead of a sentinel,
        /// and the adjusted getter subtracts 1 from it.
        /// </summary>
        private int _berTiderDagNr = (int)CalculationFormDaysEnum.Today;
        private DateTime _berTiderAvrundFor = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _berTiderAvrundEtter = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        #region Constructors
        public CalculationTimesCargo()
        {
            // Only this constructor sets IsNew, and RowType stays at the enum's default because
            // SetRowType is not called here.
            IsNew = true;
        }

        public CalculationTimesCargo(DateTime calculationTimeFromTime, int timeTypeNr, int schemaNr, int calculationTimeDayNumber, int categoryNr, string calculationTimesName, DateTime calculationRoundingBefore, DateTime calculationRoundingAfter)
        {
            _berTiderFraKlokke = calculationTimeFromTime;
            _berTidsTyperNr = timeTypeNr;
            _skjemaNr = schemaNr;
            _berTiderDagNr = calculationTimeDayNumber;
            _kategoriNr = categoryNr;
            _berTiderNavn = calculationTimesName;
            _berTiderAvrundFor = calculationRoundingBefore;
            _berTiderAvrundEtter = calculationRoundingAfter;
            // Runs after _berTidsTyperNr is assigned so RowType matches the stored type; IsChanged
            // is then cleared so the object starts unchanged.
            SetRowType(_berTidsTyperNr);
            IsChanged = false;
        }
        #endregion


        #region CalculationTimeFromTime
        public DateTime CalculationTimeFromTime
        {
            get { return _berTiderFraKlokke; }
            set
            {
                if (_berTiderFraKlokke != value)
                    IsChanged = true;
                _berTiderFraKlokke = value;
            }
        }
        #endregion

        #region TimeTypeNr
        public int TimeTypeNr
        {
            get { return _berTidsTyperNr; }
            set
            {
                if (_berTidsTyperNr != value)
                {
                    IsChanged = true;
                    // RowType is recomputed only when the number changes; setting the same value
                    // again keeps the current row.
                    SetRowType(value);
                }
                _berTidsTyperNr = value;
            }
        }
        #endregion

        #region SchemaNr
        public int SchemaNr
        {
            get { return _skjemaNr; }
            set
            {
                if (_skjemaNr != value)
                    IsChanged = true;
                _skjemaNr = value;
            }
        }
        #endregion

        #region CalculationTimeDayNumber
        public int CalculationTimeDayNumber
        {
            get { return _berTiderDagNr; }
            set
            {
                if (_berTiderDagNr != value)
                    IsChanged = true;
                _berTiderDagNr = value;
            }
        }
        #endregion

        #region CategoryNr
        public int CategoryNr
        {
            get { return _kategoriNr; }
            set
            {
                if (_kategoriNr != value)
                    IsChanged = true;
                _kategoriNr = value;
            }
        }
        #endregion

        #region CalculationTimesName
        public string CalculationTimesName
        {
            get { return _berTiderNavn; }
            set
            {
                // String inequality compares contents, so assigning an equal string does not raise
                // IsChanged, and a null on either side is handled.
                if (_berTiderNavn != value)
                    IsChanged = true;
                _berTiderNavn = value;
            }
        }
        #endregion

        #region CalculationRoundingBefore
        public DateTime CalculationRoundingBefore
        {
            get { return _berTiderAvrundFor; }
            set
            {
                if (_berTiderAvrundFor != value)
                    IsChanged = true;
                _berTiderAvrundFor = value;
            }
        }
        #endregion

        #region CalculationRoundingAfter
        public DateTime CalculationRoundingAfter
        {
            get { return _berTiderAvrundEtter; }
            set
            {
                if (_berTiderAvrundEtter != value)
                    IsChanged = true;
                _berTiderAvrundEtter = value;
            }
        }
        #endregion

        #region RowType
        /// <summary>
        /// Read-only; it changes only through SetRowType, called from the full constructor or
        /// TimeTypeNr.
        /// </summary>
        public GantTimeTypeRow RowType
        {
            get { return _rowT; }
        }
        #endregion

        #region IsChanged		
        public bool IsChanged { set; get; }
        #endregion
        #region IsNew
        public bool IsNew { get; }
        #endregion

        #region SetRowType
        /// <summary>
        /// Maps a time type number to its GantTimeTypeRow. Numbers with no case, and the empty
        /// cases 122 and 124, leave _rowT unchanged, so changing to such a number keeps the
        /// previous row. Example: 100 or 101 give SecondRow, 150 or 151 give ThirdRow, and 160
        /// gives FourthRow.
        /// </summary>
        private void SetRowType(int timeType)
        {
            switch (timeType)
            {
                case 0:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 1:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 11:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 12:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 13:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 14:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 20:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 100:
                    _rowT = GantTimeTypeRow.SecondRow;
                    break;
                case 101:
                    _rowT = GantTimeTypeRow.SecondRow;
                    break;
                case 110:
                    _rowT = GantTimeTypeRow.ThirdRow;
                    break;
                case 111:
                    _rowT = GantTimeTypeRow.ThirdRow;
                    break;
                case 120:
                    _rowT = GantTimeTypeRow.FourthRow;
                    break;
                case 121:
                    _rowT = GantTimeTypeRow.FourthRow;
                    break;
                case 122:
                    break;
                case 123:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 124:
                    break;
                case 125:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 130:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 140:
                    _rowT = GantTimeTypeRow.FirstRow;
                    break;
                case 150:
                    _rowT = GantTimeTypeRow.ThirdRow;
                    break;
                case 151:
                    _rowT = GantTimeTypeRow.ThirdRow;
                    break;
                case 160:
                    _rowT = GantTimeTypeRow.FourthRow;
                    break;
            }
        }
        #endregion

        #region ConvertDatetimeFieldsDateToValidWintidMinValueDate
        public void ConvertDatetimeFieldsDateToValidWintidMinValueDate()
        {
            // Each time is rebuilt from hour and minute on the base date, dropping its date and
            // seconds; 14:37:45 on any date becomes base date 14:37. The day number is not
            // changed, and because the fields are written directly IsChanged is not raised.
            _berTiderAvrundEtter = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_berTiderAvrundEtter.Hour).AddMinutes(_berTiderAvrundEtter.Minute); ;
            _berTiderAvrundFor = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_berTiderAvrundFor.Hour).AddMinutes(_berTiderAvrundFor.Minute); ;
            _berTiderFraKlokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(_berTiderFraKlokke.Hour).AddMinutes(_berTiderFraKlokke.Minute); ;
        }
        #endregion

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Scheme: " + _skjemaNr.ToString());
            sb.Append(", From: " + this.CalculationTimeFromTimeAdjustedForDate.ToString());
            sb.Append(", type: " + _berTidsTyperNr.ToString());
            sb.Append(", name: " + _berTiderNavn);
            sb.Append(", row: " + _rowT.ToString());
            return sb.ToString();
        }

        #region CalculationTimeFromTimeAdjustedForDate
        public DateTime CalculationTimeFromTimeAdjustedForDate
        {
            get
            {
                // Day number 1 means the base date, 0 the day before and 2 the day after. Example:
                // clock 23:00 with day number 0 yields 23:00 one day before the base date.
                TimeSpan ts = new TimeSpan(_berTiderDagNr - 1, 0, 0, 0);
                return _berTiderFraKlokke.Add(ts);
            }
            set
            {
                // Maps the date part to 0, 1 or 2 relative to the base date; a value several days
                // away still gets 0 or 2, so reading back moves it only one day. IsChanged is not
                // raised.
                if (value.Date < PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    _berTiderDagNr = 0;
                else if (value.Date > PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    _berTiderDagNr = 2;
                else
                    _berTiderDagNr = 1;
                this._berTiderFraKlokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(value.Hour).AddMinutes(value.Minute);
            }
        }
        #endregion

        public CalculationTimesCargo Copy()
        {
            // Shallow copy; the name string reference is shared, strings cannot be modified, and
            // the flags and RowType are copied as well.
            return (CalculationTimesCargo)MemberwiseClone();
        }

        public bool Equals(CalculationTimesCargo other)
        {
            // Compares SchemaNr, CalculationTimeFromTime, TimeTypeNr, CalculationTimeDayNumber and
            // CategoryNr only; the name and both rounding times are ignored. A null other makes
            // the first comparison false, which stops the chain before other is dereferenced.
            return this.SchemaNr == other?.SchemaNr && this.CalculationTimeFromTime == other.CalculationTimeFromTime && this.TimeTypeNr == other.TimeTypeNr && this.CalculationTimeDayNumber == other.CalculationTimeDayNumber && this.CategoryNr == other.CategoryNr;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // RowType and CalculationTimeFromTimeAdjustedForDate are derived from other
            // properties, so they are excluded along with the name and SchemaNr.
            return new string[] { "CalculationTimesName", "SchemaNr", "RowType", "CalculationTimeFromTimeAdjustedForDate"};
        }
    }
}
