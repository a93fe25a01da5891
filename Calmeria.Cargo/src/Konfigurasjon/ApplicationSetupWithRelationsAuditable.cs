/*
 * An abstract audit record of application-setup settings: an id, name, language code, sharing
 * flag, access and display switches, and code lists held as strings. It exposes these values for
 * audit logging through IAuditable and excludes none of them.
 */
using Calmeria.Cargo.AuditLog;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon
{
    public abstract class ApplicationSetupWithRelationsAuditable : IAuditable
    {
        public int SetupId { get; set; }
        public bool AccessToEmployeeStatuses { get; set; }
        public bool TwoFactorAuthRequired { get; set; }
        public bool ApprovalAccess { get; set; }
        public bool AccessToEditOwnRegistrations { get; set; }
        public bool AccessToRegistrationExtras { get; set; }
        public bool AccessToMaintenanceExtras { get; set; }
        public string Spraakkode { get; set; }
        public string Navn { get; set; }
        public bool KanBrukesAvAndre { get; set; }
        public bool WorkdaysMustHaveRegistrations { get; set; }
        public bool MinWinTidForVisuallyImpaired { get; set; }
        public bool ShowJobResultsInMinWinTid { get; set; }
        public bool ShowCostCenterResultsInMinWinTid { get; set; }
        public bool AllowEditCalculationScheme { get; set; }
        public bool MandatoryCorrectionComment { get; set; }
        public string OvertimeCodes { get; set; }
        public string AbsenceCodes { get; set; }
        public string RegistrationTypesInMaintenance { get; set; }
        public string CodeSetExtras { get; set; }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            // The property-to-value mapping is built by AuditableExtensions.GetProperties, which
            // receives this instance.
            return AuditableExtensions.GetProperties(this);
        }
        public string[] ListPropertiesExcludedFromAudit()
        {
            // An empty array, so no property is left out of the audit data.
            return new string[] { };
        }

        /// <summary>
        /// Protected, so instances come only from subclasses.
        /// </summary>
        protected ApplicationSetupWithRelationsAuditable() { }
    }
}
