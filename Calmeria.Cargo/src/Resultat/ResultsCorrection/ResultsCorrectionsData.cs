using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Resultat.ResultsCorrection
{
    /// <summary>
    /// Corrections paired with the preview rows they would produce.
    /// </summary>
    [Serializable]
    public class ResultsCorrectionsData
    {
        public List<ResultatkorreksjonCargo> CorrectionData { get; set; }
        public List<DagligResultatTabellCargo> PreviewData { get; set; }
        /// <summary>
        /// Running totals of the corrections' initial and adjusted values, one pair per display
        /// mode (days, hours, time, money).
        /// </summary>
        public double DaysInitial { get; set; }
        public double DaysWithAdjustments { get; set; }
        public double HoursInitial { get; set; }
        public double HoursWithAdjustments { get; set; }
        public double TimeInitial { get; set; }
        public double TimeWithAdjustments { get; set; }
        public double MoneyInitial { get; set; }
        public double MoneyWithAdjustments { get; set; }
    }
}
