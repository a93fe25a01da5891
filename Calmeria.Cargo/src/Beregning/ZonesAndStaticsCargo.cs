/*
 * Holds five lists used in a calculation: zones, times, statics, rounding and extras. The
 * constructor keeps the given list references. Copy builds new lists from each element's own Copy,
 * so adding or removing items in the copy leaves the source alone, and Clone returns Copy to
 * satisfy ICloneable.
 */
namespace Calmeria.Cargo.Beregning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Serializable]
    public class ZonesAndStaticsCargo : ICloneable
    {
        public ZonesAndStaticsCargo(List<CalculationZoneCargo> calculationZoneList, List<CalculationTimesCargo> calculationTimesList, List<CalculationStaticCargo> calculationStaticList,
                                    List<CalculationRoundingCargo> calculationRoundingList, List<CalculationExtraCargo> calculationExtraList)
        {
            CalculationZoneList = calculationZoneList;
            CalculationTimesList = calculationTimesList;
            CalculationStaticList = calculationStaticList;
            CalculationRoundingList = calculationRoundingList;
            CalculationExtraList = calculationExtraList;
        }

        public List<CalculationZoneCargo> CalculationZoneList { get; set; }
        public List<CalculationTimesCargo> CalculationTimesList { get; set; }
        public List<CalculationStaticCargo> CalculationStaticList { get; set; }
        public List<CalculationRoundingCargo> CalculationRoundingList { get; set; }
        public List<CalculationExtraCargo> CalculationExtraList { get; set; }

        /// <summary>
        /// Element order is kept. How deep the copy goes depends on each element type's Copy. A
        /// null list makes Select throw ArgumentNullException, and a null element throws
        /// NullReferenceException.
        /// </summary>
        public ZonesAndStaticsCargo Copy()
            => new ZonesAndStaticsCargo(CalculationZoneList.Select(x => x.Copy()).ToList(),
                                        CalculationTimesList.Select(x => x.Copy()).ToList(),
                                        CalculationStaticList.Select(x => x.Copy()).ToList(),
                                        CalculationRoundingList.Select(x => x.Copy()).ToList(),
                                        CalculationExtraList.Select(x => x.Copy()).ToList());

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone() => Copy();
    }
}
