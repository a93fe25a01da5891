/*
 * Holds a from and to date pair for backing up old exports, and uses Enterprise Library
 * self-validation to check that the from date is not after the to date.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    [HasSelfValidation]
    public class BackUpOldExportPeriodCargo
    {
        private DateTime _backupFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _backupToDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        // Needed Constructor
        public BackUpOldExportPeriodCargo()
        {
        }

        public BackUpOldExportPeriodCargo(DateTime fromdate, DateTime todate)
        {
            _backupFromDate = fromdate;
            _backupToDate = todate;
        }


        public DateTime BackupFromDate
        {
            get => _backupFromDate;
            set => _backupFromDate = value;
        }

        public DateTime BackupToDate
        {
            get => _backupToDate;
            set => _backupToDate = value;
        }

        #region Validering

        [SelfValidation]
        public void ValidateFromDateToDate(ValidationResults results)
        {
            // Compare returns a positive value only when the from date is later, so equal dates
            // pass; for example, from the 10th to the 9th adds one error.
            if (DateTime.Compare(BackupFromDate, BackupToDate) > 0)
            {
                // The error is tied to the from date value under the key BackupFromdate, with no
                // tag or validator.
                results.AddResult(new ValidationResult(WinTid.Validation_FieldFromDateLessThanToDate, _backupFromDate, "BackupFromdate", null, null));
            }
        }

        #endregion
    }
}
