/*
 * Bundles what a result correction needs for one position: the employee, all categories, several
 * category codes, and job and cost center maps.
 */
using System;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo.Resultat.ResultsCorrection
{
    [Serializable]
    public class ResultCorrectionsDataMap
    {
        public long PositionId { get; set; }
        public EmployeeCargo Employee { get; set; }
        /// <summary>
        /// Looked up again on every read from Employee by PositionId, so a null Employee throws.
        /// </summary>
        public EmployeePositionCargo PositionCargo { get { return this.Employee.GetPositionByPositionId(PositionId); } }
        public KategoriListe AllCategories { get; set; }
        public string VacationAbsenceCode { get; set; }
        public string VacationWithoutPayCode { get; set; }
        public string SickChildCode { get; set; }
        public string SickChildCaretakerCode { get; set; }
        public LongIdOgStrengListe JobsMap { get; set; }
        public LongIdOgStrengListe CostCentersMap { get; set; }
        
    }
}
