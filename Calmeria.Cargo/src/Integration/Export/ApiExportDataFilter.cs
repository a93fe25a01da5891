/*
 * Carries paging, date range, sort and search settings for an API export overview query.
 * SearchFilterFormatted normalizes the raw SearchFilter according to the column named in SearchBy,
 * and SearchFilterInvalid reports when a non-null filter could not be parsed for a numeric column.
 */
namespace Calmeria.Cargo.Integration.Export
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using SupportLibrary.Data;

    public class ApiExportDataFilter
    {
        public int CurrentIndex { get; set; }
        public int NrToTake { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string OrderBy { get; set; }
        public bool Reverse { get; set; }
        public string SearchBy { get; set; }
        
        /// <summary>
        /// True only for a non-null filter that fails to parse, e.g. SearchBy RowSendingId with
        /// "abc"; a null filter is never invalid, and text columns never are either because they
        /// return the filter unchanged.
        /// </summary>
        public bool SearchFilterInvalid => SearchFilterFormatted == null && SearchFilter != null;
        
        /// <summary>
        /// Normalizes the SearchFilter for numeric search columns (decimals use '.' as separator); null when it can not be parsed
        /// </summary>
        public string SearchFilterFormatted
        {
            get
            {
                if (SearchBy == nameof(ApiExportDataOverviewCargo.ResultInDays) 
                    || SearchBy == nameof(ApiExportDataOverviewCargo.ResultInHours))
                {
                    double parsedNumber;
                    if (double.TryParse(
                        SupportLibrary.Data.DataHelper.ConvertDecimalStringToInvariant(SearchFilter), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedNumber))
                    {
                        return parsedNumber.ToString(CultureInfo.InvariantCulture);
                    }
                    return null;
                }
                if (SearchBy == nameof(ApiExportDataOverviewCargo.ExternalEmployeeId))
                {
                    long number;
                    // long.TryParse uses the current culture and the default integer style, so "
                    // 042 " becomes "42", while null or an out-of-range number yields null.
                    if (long.TryParse(SearchFilter, out number))
                    {
                        return number.ToString();
                    }
                    return null;
                }
                if (SearchBy == nameof(ApiExportDataOverviewCargo.RowSendingId) ||
                    SearchBy == nameof(ApiExportDataOverviewCargo.ErrorCode))
                {
                    int number;
                    if (int.TryParse(SearchFilter, out number))
                    {
                        return number.ToString();
                    }
                    return null;
                }

                return this.SearchFilter;
            }
        }
        public string SearchFilter { get; set;}

        public IEnumerable<string> SelectedRows { get; set; }
    }
}
