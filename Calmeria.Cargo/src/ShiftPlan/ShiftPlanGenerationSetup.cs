/*
 * Describes the scope of a shift plan generation run: one shift plan id or all plans, a single
 * year or the complete range, and optional position and date filters. The static factories build
 * the common combinations. The filters are switched on only through IntegratePositionFiltering and
 * IntegrateDateFiltering, which set the Using flags together with the values. Assigning
 * PositionIds or the dates directly leaves those flags false.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable()]
    public class ShiftPlanGenerationSetup
    {
        public ShiftPlanGenerationSetup()
        {

        }

        public enum GenerationDurationType
        {
            Year, // Remove cargo info for all shiftschemas, overwrite with new data
            Complete // ignore year, remove cargo info for all shiftschemas, overwrite with new data
        }

        /// <summary>
        /// ById goes with ShiftPlanId; with All, the factories leave ShiftPlanId at 0.
        /// </summary>
        public enum GenerationFilterType
        {
            ById,
            All
        }

        public GenerationFilterType FilterType
        {
            get;
            set;
        }

        public GenerationDurationType DurationType
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the Year factories; Complete setups leave it at 0.
        /// </summary>
        public int Year
        {
            get;
            set;
        }


        public int ShiftPlanId
        {
            get;
            set;
        }

        public List<long> PositionIds
        {
            get;
            set;
        }

        /// <summary>
        /// The private setter means this becomes true only through IntegratePositionFiltering and
        /// never goes back to false.
        /// </summary>
        public bool UsingPositionFilter
        {
            get;
            private set;
        }

        /// <summary>
        /// Keeps the caller's list by reference; a null or empty list still turns the flag on.
        /// </summary>
        public void IntegratePositionFiltering(List<long> positionIds)
        {
            UsingPositionFilter = true;
            PositionIds = positionIds;
        }

        public DateTime FromDate
        {
            get;
            set;
        }

        public DateTime ToDate
        {
            get;
            set;
        }

        public bool UsingDateFiltering
        {
            get;
            private set;
        }

        /// <summary>
        /// The order of from and to is not checked here.
        /// </summary>
        public void IntegrateDateFiltering(DateTime from, DateTime to)
        {
            FromDate = from;
            ToDate = to;
            UsingDateFiltering = true;
        }

        /// <summary>
        /// Complete run over all plans, narrowed to a one-element position list.
        /// </summary>
        public static ShiftPlanGenerationSetup ForPosition(long positionId)
        {
            ShiftPlanGenerationSetup setup = new ShiftPlanGenerationSetup()
            {
                DurationType = ShiftPlanGenerationSetup.GenerationDurationType.Complete,
                FilterType = GenerationFilterType.All,

            };

            setup.IntegratePositionFiltering(new List<long>(){positionId});

            return setup;
        }

        /// <summary>
        /// Like ForPosition, but for the caller's list of positions.
        /// </summary>
        public static ShiftPlanGenerationSetup AllSetupsCompleteForPositionIds(List<long> positionIds)
        {
            ShiftPlanGenerationSetup setup = new ShiftPlanGenerationSetup()
            {
                DurationType = ShiftPlanGenerationSetup.GenerationDurationType.Complete,
                FilterType = GenerationFilterType.All,

            };

            setup.IntegratePositionFiltering(positionIds);
            return setup;
        }

        /// <summary>
        /// All plans for the given year, with neither position nor date filtering.
        /// </summary>
        public static ShiftPlanGenerationSetup AllSetupsForYear(int year)
        {
            return new ShiftPlanGenerationSetup()
            {
                Year = year,
                DurationType = ShiftPlanGenerationSetup.GenerationDurationType.Year,
                FilterType = GenerationFilterType.All,

            };
        }

        /// <summary>
        /// One plan by id over the complete range; Year stays 0.
        /// </summary>
        public static ShiftPlanGenerationSetup SetupByIdComplete(int id)
        {
            return new ShiftPlanGenerationSetup()
            {
                DurationType = ShiftPlanGenerationSetup.GenerationDurationType.Complete,
                FilterType = GenerationFilterType.ById,
                ShiftPlanId = id

            };
        }

        /// <summary>
        /// One plan by id, limited to the given year.
        /// </summary>
        public static ShiftPlanGenerationSetup SetupByIdForYear(int year, int id)
        {
            return new ShiftPlanGenerationSetup()
            {
                Year = year,
                DurationType = ShiftPlanGenerationSetup.GenerationDurationType.Year,
                FilterType = GenerationFilterType.ById,
                ShiftPlanId = id

            };
        }
    }
}
