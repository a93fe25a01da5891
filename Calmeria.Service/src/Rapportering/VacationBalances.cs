/*
 * Holds one vacation-balance result: an AkkumulertUtKategoriCargo plus three double figures, all
 * passed to the constructor and stored unchanged in public settable properties.
 */
namespace Calmeria.Service.Rapportering
{
    internal class VacationBalances
    {
        public VacationBalances(Cargo.AkkumulertUtKategoriCargo accumulatedCategoryCargo, double vacationBalanceHours, double usedVacationDaysAcrossPositions, double usedVacationHoursAcrossPositions)
        {
            AccumulatedCategoryCargo = accumulatedCategoryCargo;
            VacationBalanceHours = vacationBalanceHours;
            UsedVacationDaysAcrossPositions = usedVacationDaysAcrossPositions;
            UsedVacationHoursAcrossPositions = usedVacationHoursAcrossPositions;
        }
        
        public Cargo.AkkumulertUtKategoriCargo AccumulatedCategoryCargo { get; set; }
        public double VacationBalanceHours { get; set; }
        /// <summary>
        /// Days and hours are kept as separate values, and nothing converts between them or checks
        /// that they agree.
        /// </summary>
        public double UsedVacationDaysAcrossPositions { get; set; }
        public double UsedVacationHoursAcrossPositions { get; set; }
    }
}
