/*
 * Tracks one employee's assignment to a setup over a from date and an optional to date. It marks
 * itself changed whenever a property setter gets a value different from the stored one. The
 * constructor writes the fields directly and then clears IsChanged, so a freshly built object
 * reads as unchanged; nothing in the class clears the flag again.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class EmployeeAMLSetupCargo : IPersistable
    {
        private DateTime? _toDate;
        private int _employeeId = -1;
        private int _amlSetupId = int.MinValue;
        /// <summary>
        /// IsOpenEnded compares the to date against this same PublicConstants value.
        /// </summary>
        private DateTime _fromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public EmployeeAMLSetupCargo()
        {
        }

        public EmployeeAMLSetupCargo(int employeeId, int amlSetupId, DateTime fromDate, DateTime? toDate = null)
        {
            this._employeeId = employeeId;
            this._amlSetupId = amlSetupId;
            this._fromDate = fromDate;
            this._toDate = toDate;
            IsChanged = false;
        }

        public int EmployeeId
        {
            get => _employeeId;
            set
            {
                if (_employeeId != value)
                    IsChanged = true;

                _employeeId = value;
            }
        }

        public int AMLSetupId
        {
            get => _amlSetupId;
            set
            {
                if (_amlSetupId != value)
                    IsChanged = true;

                _amlSetupId = value;
            }
        }

        public DateTime SetupFromDate
        {
            get => _fromDate;
            set
            {
                if (_fromDate != value)
                    IsChanged = true;

                _fromDate = value;
            }
        }

        /// <summary>
        /// Could be null if it is currently active.
        /// </summary>
        public DateTime? SetupToDate
        {
            get => _toDate;
            set
            {
                // Lifted nullable comparison: null to null is no change, while null to a date or a
                // date to null sets IsChanged.
                if (_toDate != value)
                    IsChanged = true;

                _toDate = value;
            }
        }

        public int EmployeeAmlSetupId { get; }

        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

        /// <summary>
        /// True when there is no to date, or when the to date equals the PublicConstants value used
        /// as the from-date default.
        /// </summary>
        public bool IsOpenEnded => !_toDate.HasValue || _toDate.Value == PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    }
}
