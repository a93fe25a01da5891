/*
 * Holds an employee's link to a shift plan for a week number and a date range, and tracks edits
 * through a change flag. It also feeds Enterprise Library validation and audit logging. Each
 * setter raises the flag when the new value differs, and only the IsChanged setter lowers it
 * again. An EmployeeShiftPlanNr of -1 marks a record not yet stored. An EndDate equal to the
 * minimum date constant marks an open-ended range, which the date self-validation skips.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using System.Collections.Generic;
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    [HasSelfValidation]
    public class EmployeeShiftPlanCargo : IPersistable, IAuditable
    {
        #region private variables

        private bool _isChanged;
        private long _ansattNr = long.MinValue;
        private int _shiftPlanNr = int.MinValue;
        private int _weekNr = int.MinValue;
        /// <summary>
        /// Both dates start at the minimum date constant; IsOpenEnded and ValidateDates read that
        /// value in EndDate as no end.
        /// </summary>
        private DateTime _startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// -1 is the not-yet-stored marker that IsNew tests.
        /// </summary>
        private int _employeeShiftPlanNr = -1;

        #endregion

        #region constructors

        public EmployeeShiftPlanCargo()
        {
            _isChanged = false;
        }

        public EmployeeShiftPlanCargo(int employeeShiftPlanNr, long ansattNr, int shiftPlanNr, int weekNr, DateTime startDate, DateTime endDate)
        {
            // The record starts unchanged even though every field is assigned, so a freshly built
            // record does not count as edited.
            _isChanged = false;
            _employeeShiftPlanNr = employeeShiftPlanNr;
            _ansattNr = ansattNr;
            _shiftPlanNr = shiftPlanNr;
            _weekNr = weekNr;
            _startDate = startDate;
            _endDate = endDate;
        }

        #endregion

        #region Public Properties

        public int EmployeeShiftPlanNr
        {
            get { return _employeeShiftPlanNr; }
            set
            {
                // The flag is raised only on a real change, but the value is assigned either way.
                if (_employeeShiftPlanNr != value)
                {
                    _isChanged = true;
                }
                _employeeShiftPlanNr = value;
            }
        }

        public int ShiftPlanNr
        {
            get { return _shiftPlanNr; }
            set
            {
                if (_shiftPlanNr != value)
                {
                    _isChanged = true;
                }
                _shiftPlanNr = value;
            }
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                {
                    _isChanged = true;
                }
                _ansattNr = value;
            }
        }

        /// <summary>
        /// Accepts week numbers 1 to 999 inclusive, so the int.MinValue default fails until a week
        /// is set.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int WeekNr
        {
            get { return _weekNr; }
            set
            {
                if (_weekNr != value)
                {
                    _isChanged = true;
                }
                _weekNr = value;
            }
        }

        /// <summary>
        /// Rejects StartDate values outside the two bounds, using the validator's default boundary
        /// types since none are given.
        /// </summary>
        [DateTimeRangeValidator("2000-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate != value)
                {
                    _isChanged = true;
                }
                _startDate = value;
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (_endDate != value)
                {
                    _isChanged = true;
                }
                _endDate = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }

            set
            {
                _isChanged = value;
            }
        }

        public bool IsNew
        {
            get
            {
                return _employeeShiftPlanNr == -1;
            }
        }

        #endregion
        [SelfValidation]
        public void ValidateDates(ValidationResults results)
        {
            // Runs through HasSelfValidation. An open-ended record is skipped; otherwise an
            // EndDate before StartDate adds one error on EndDate, while equal dates pass.
            if (EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && EndDate < StartDate)
            {
                results.AddResult(new ValidationResult(WinTid.Validation_FieldFromDateLessThanToDate, this, "EndDate", null, null));
            }
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // The list is empty, so no property is named for exclusion.
            return new string[0];
        }

        public bool IsOpenEnded
        {
            get => EndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        }
    }


}
