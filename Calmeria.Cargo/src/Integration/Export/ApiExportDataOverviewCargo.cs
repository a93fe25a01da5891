/*
 * Holds one row of the export data overview: setup and row identity, export type, dates, results
 * and external error details. Static tables map property names and date-string field names to one
 * or more SQL columns for sorting, and mark which of them are searched regardless of letter case.
 * ExportTypeLabel is computed from ExportType instead of being read from a column.
 */
namespace Calmeria.Cargo.Integration.Export
{
    using System;
    using System.Collections.Generic;
    using Calmeria.Resources;

    /// <summary>
    /// Identity part of an overview row; UniqueId joins SetupId and RowId with an underscore, so
    /// SetupId 3 and RowId 17 give "3_17".
    /// </summary>
    public class ApiExportDataOverviewCargoBase
    {
        /// <summary>
        /// Combines the setup and row ids; RowId alone can repeat across setups.
        /// </summary>
        public string UniqueId => $"{SetupId}_{RowId}";
        public int SetupId { get; set; }
        public int RowId { get; set; }
        public ExportSetupConfigurationTypeEnum ExportType { get; set; }
        public string PositionId { get; set; }
    }

    public class ApiExportDataOverviewCargo : ApiExportDataOverviewCargoBase
    {
        /// <summary>
        /// These names are not properties of the class; they serve as keys in
        /// ClassPropertyDbColumnNamesDict for the created, start, end and result date columns.
        /// </summary>
        public static string FieldCreatedDateString = "createdDateString";
        public static string FieldStartDateString = "startDateString";
        public static string FieldEndDateString = "endDateString";
        public static string FieldResultDateString = "resultDateString";

        public ApiExportDataOverviewCargo()
        {
        }

        #region DbFileds
        public bool Disabled { get; set; }
        public DateTime Created { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? ResultDate { get; set; }
        /// <summary>
        /// Sorting on ErrorCode or ErrorMessage uses the external_error_code and
        /// external_error_message columns.
        /// </summary>
        public int? ErrorCode { get; set; }

        /// <summary>
        /// Department number column used together with the department name when sorting.
        /// </summary>
        public static string ColumnDepartmentNr = "a.avdeling_nr";

        public string ErrorMessage { get; set; }
        public string WageType { get; set; }

        public double? ResultInHours { get; set; }

        public double? ResultInDays { get; set; }

        /// <summary>
        /// Sorting on RowSendingId uses the export_row_sending_id column.
        /// </summary>
        public int? RowSendingId { get; set; }

        public string ExternalEmployeeId { get; set; }

        public string ExternalPositionId { get; set; }

        /// <summary>
        /// Sorting on DepartmentName uses two columns: the name, then the department number, both
        /// from the table aliased a.
        /// </summary>
        public string DepartmentName { get; set; }

        /// <summary>
        /// Sorting on EmployeeName uses three entries from the table aliased e: last name, first
        /// name, then last and first name joined by a space.
        /// </summary>
        public string EmployeeName { get; set; }

        /// <summary>
        /// Non-db property field name dictionary mapped to be used when sorting
        /// </summary>
        public static Dictionary<string, string[]> ClassPropertyDbColumnNamesDict =
            new Dictionary<string, string[]>()
            {
                {nameof(ExternalEmployeeId), new string[]{"av_union.external_employee_id"} },
                {nameof(ExternalPositionId), new string[]{"av_union.external_position_id"} },
                {nameof(RowSendingId), new string[]{"av_union.export_row_sending_id"} },
                {nameof(WageType), new string[]{"av_union.wage_type"} },
                {nameof(ResultInHours), new string[]{"av_union.result_in_hours"} },
                {nameof(ResultInDays), new string[]{"av_union.result_in_days"} },
                {nameof(ErrorCode), new string[]{"av_union.external_error_code"} },
                {nameof(ErrorMessage), new string[]{"av_union.external_error_message"} },
                {ApiExportDataOverviewCargo.FieldCreatedDateString, new string[]{"av_union.created"} },
                {FieldStartDateString, new string[]{"av_union.start_date"} },
                {FieldEndDateString, new string[]{"av_union.end_date"} },
                {ApiExportDataOverviewCargo.FieldResultDateString, new string[]{"av_union.result_date"} },
                {nameof(ExportTypeLabel), new string[]{"av_union.export_type"} },

                // Extra table joins used
                {nameof(DepartmentName), new []{"a.avdeling_navn", ColumnDepartmentNr}},
                {nameof(EmployeeName), new string[]{"e.last_name", "e.first_name", "CONCAT(CONCAT(e.last_name, ' '), e.first_name)"} },
            };

        /// <summary>
        /// Columns searched without regard to letter case.
        /// </summary>
        public static HashSet<string> ClassPropertyMapForCaseInvariantSearch = new HashSet<string>()
        {
            nameof(ErrorMessage),
            nameof(DepartmentName),
            nameof(EmployeeName),
            nameof(ExportTypeLabel)
        };


        #endregion DbFileds

        #region Non DbFileds

        /// <summary>
        /// AbsenceExport gives the Absence resource text and every other export type gives Various;
        /// the label is still sortable through the export_type column and searched regardless of
        /// letter case.
        /// </summary>
        public string ExportTypeLabel
        {
            get
            {
                return ExportType == ExportSetupConfigurationTypeEnum.AbsenceExport ?
                    WinTid.Absence :
                    WinTid.Various;
            }
        }

        #endregion Non DbFileds
    }
}
