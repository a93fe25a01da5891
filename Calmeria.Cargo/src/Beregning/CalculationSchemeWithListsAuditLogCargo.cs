/*
 * Groups one BeregningsskjemaCargo with four RelationCargoList collections for rounding, times,
 * zones and extras; all are plain auto-properties with no initializer, so each starts as null.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    public class CalculationSchemeWithListsAuditLogCargo
    {
        public BeregningsskjemaCargo CalculationScheme { get; set; }

        public RelationCargoList<CalculationRoundingCargo> CalculationRoundingList { get; set; }

        public RelationCargoList<CalculationTimesCargo> CalculationTimesList { get; set; }

        public RelationCargoList<CalculationZoneCargo> CalculationZonesList { get; set; }

        public RelationCargoList<CalculationExtraCargo> CalculationExtraList { get; set; }
    }
}
