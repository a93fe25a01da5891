using System;

namespace Calmeria.Service.AbsenceCheck
{
    /// <summary>
    /// Mutable settings object; every property has a public setter, so values can change after
    /// construction.
    /// </summary>
    public class ConfigurationSettings
    {
        public DateTime AgreementFromDate { get; set; }

        /// <summary>
        /// Hovedregel 1. Total mengde legemelding
        /// </summary>
        public int MaxLimitNumberOfAbsences { get; set; }

        /// <summary>
        /// Hovedregel 2. Maks antall dager med legemelding
        /// </summary>
        public int MaxDaysInOneAbsence { get; set; }

        /// <summary>
        /// Ansattes ansettelsesform (17- heltid, 18- deltid, 19- fast vakt)
        /// </summary>
        public int AgreementType { get; set; }

        /// <summary>
        /// Values are stored as given with no range or order checks, so zero or negative limits and
        /// the agreement type code pass through unchanged.
        /// </summary>
        public ConfigurationSettings(int agreementType, DateTime agreementFromDate, int maxAbsences, int maxDays)
        {
            AgreementType = agreementType;
            AgreementFromDate = agreementFromDate;
            MaxLimitNumberOfAbsences = maxAbsences;
            MaxDaysInOneAbsence = maxDays;
        }
    }
}
