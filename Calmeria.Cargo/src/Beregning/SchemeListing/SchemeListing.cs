/*
 * Types for listing calculation schemes page by page. CalculationSchemeLoadingOptions extends
 * LazyLoadingOptions with scheme-specific flags and turns a SchemeOrderType into an ORDER BY
 * fragment built from the names in CalculationSchemeTableColumns. The two item classes carry one
 * scheme row each, with nullable start and end days and times.
 */
using System;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.Beregning.SchemeListing
{
    public class CalculationSchemeLoadingOptions : LazyLoadingOptions
    {
        public CalculationSchemeLoadingOptions()
        {
        }

        /// <summary>
        /// Passes null as the third base argument and forwards filter and sort direction. GetById
        /// and SchemeOrder are set only by this constructor; the other options are set through
        /// their setters.
        /// </summary>
        public CalculationSchemeLoadingOptions(bool getById, int nrOfItemsToTake, int nrOfItemsToSkip, SchemeOrderType schemeOrder, string filter, bool orderAscending)
            : base(nrOfItemsToTake, nrOfItemsToSkip, null, filter, orderAscending)
        {
            GetById = getById;
            SchemeOrder = schemeOrder;
        }

        public bool OnlyFetchSchemesWithoutWorkHours { get; set; }
        public bool GetById { get; set; }
        public SchemeOrderType SchemeOrder { get; set; }
        public string FilterByColumn { get; set; }
        public int[] SelectedSchemeIds { get; set; }

        /// <summary>
        /// Returns SQL sort text with ascOrDesc appended after the chosen column, so Name with
        /// "DESC" gives "bs.skjema_navn DESC". The direction string is concatenated into the text
        /// as given.
        /// </summary>
        public string GetOrderFromSchemeOrderType(string ascOrDesc)
        {
            string orderBy;

            switch (SchemeOrder)
            {
                case SchemeOrderType.Number:
                    orderBy = CalculationSchemeTableColumns.SchemeId;
                    break;

                case SchemeOrderType.Name:
                    orderBy = CalculationSchemeTableColumns.Name;
                    break;

                case SchemeOrderType.ShortName:
                    orderBy = CalculationSchemeTableColumns.ShortName;
                    break;

                case SchemeOrderType.WorkHours:
                    orderBy = CalculationSchemeTableColumns.WorkLength;
                    break;

                case SchemeOrderType.StartTime:
                    // Sorts by four keys, each with the same direction. The final EndTime gets its
                    // direction from the append at the end, so "ASC" yields StartDay ASC,
                    // StartTime ASC, EndDay ASC, EndTime ASC. The embedded line break and spaces
                    // only affect the layout of the SQL text.
                    orderBy = CalculationSchemeTableColumns.StartDay + " " + ascOrDesc + ", " + CalculationSchemeTableColumns.StartTime + " " + ascOrDesc + ",\r\n                        " + CalculationSchemeTableColumns.EndDay + " " + ascOrDesc + ", " + CalculationSchemeTableColumns.EndTime;
                    break;

                case SchemeOrderType.EndTime:
                    // Mirror of the start-time order: end day and time come first, then start day
                    // and time.
                    orderBy = CalculationSchemeTableColumns.EndDay + " " + ascOrDesc + ", " + CalculationSchemeTableColumns.EndTime + " " + ascOrDesc + ",\r\n                        " + CalculationSchemeTableColumns.StartDay + " " + ascOrDesc + ", " + CalculationSchemeTableColumns.StartTime;
                    break;

                case SchemeOrderType.Selected:
                    // Ranks rows whose ids.Id is not null as 0 and all others as 1, so with ASC
                    // those rows come first. This needs the surrounding query to provide a source
                    // aliased ids.
                    orderBy = @"CASE WHEN ids.Id IS NOT NULL THEN 0 ELSE 1 END";
                    break;

                default:
                    // Any SchemeOrderType value without a case ends up here.
                    throw new NotImplementedException();
            }

            return orderBy + " " + ascOrDesc;
        }
    }

    public class CalculationSchemeSelectionItem
    {
        public CalculationSchemeSelectionItem()
        {
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public double WorkHours { get; set; }

        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }

        public CalculationFormDaysEnum? StartDay { get; set; }
        public CalculationFormDaysEnum? EndDay { get; set; }
    }

    /// <summary>
    /// Names placed directly into SQL. Those prefixed bs. name columns of the source aliased bs;
    /// the day and time names are unprefixed, so the query must expose them under exactly these
    /// names.
    /// </summary>
    public class CalculationSchemeTableColumns
    {
        public static string SchemeId => @"bs.skjema_nr";
        public static string Name => @"bs.skjema_navn";
        public static string ShortName => @"bs.kort_snavn";
        public static string WorkLength => @"bs.skjema_arb_lengde";

        public static string StartDay => @"StartDay";
        public static string StartTime => @"StartTime";
        public static string EndDay => @"EndDay";
        public static string EndTime => @"EndTime";
    }
}

namespace Calmeria.Cargo.Beregning
{
    using System;

    /// <summary>
    /// Scheme row like CalculationSchemeSelectionItem, with an added DisplayName.
    /// </summary>
    public class SchemeWithDetailedWorkHours
    {
        public string DisplayName { get; set; }
        public double WorkHours { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public CalculationFormDaysEnum? StartDay { get; set; }
        public CalculationFormDaysEnum? EndDay { get; set; }
    }
}
