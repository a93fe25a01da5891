/*
 * Builds the JSON text of export rows by hand in a StringBuilder, one tab-indented line per
 * element. AppendFieldToStringBuilder walks a JsonFormatNode tree. Object and array nodes write
 * their opening bracket, recurse into their children, strip the comma after the last child and
 * write the closing bracket. Leaf nodes get their value from GetFormattedJsonValue. That method
 * returns manual user input from ManualExportCargo, or picks a per-export-type lookup that maps
 * the field id to a cargo property and formats it through ApplyRowFieldFormat. Several lookups
 * write the application date format back into the format cargo when it is empty, and the
 * sequence-number fields read the shared _lopenummer field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Newtonsoft.Json;

namespace Calmeria.Service.Integration.Export
{
    public partial class ExportService : IntegrationBase
    {
        private static readonly ITraceLog PerflogParallel = LogHelper.GetTraceLogger("IntegrationTraceLogger");
        private DateTime _exportDateTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        
        /// <summary>
        /// Read by the AutomaticSequenceNumber cases of the mustering and cost-center lookups. It
        /// starts empty, so those fields format an empty string unless it is assigned.
        /// </summary>
        private string _lopenummer = "";
        
        private double _resultCalculated = double.MinValue;

        /// <summary>
        /// Constructed unsignalled. An AutoResetEvent releases a single waiter per Set and then
        /// resets itself.
        /// </summary>
        private readonly AutoResetEvent _completed = new AutoResetEvent(false);
        private readonly object _numberOfParallelProcessesLock = new object();

        /// <summary>
        /// Removes the comma after the last element written, so the closing bracket of an object or
        /// array follows a valid final member. Null or empty builders are left untouched.
        /// </summary>
        static void RemoveTrailingComma(StringBuilder builder)
        {
            if (builder == null || builder.Length == 0)
            {
                return;
            }

            // Scans backwards past trailing whitespace, including the newline that
            // AppendFieldToStringBuilder appends after every element. For example, a builder
            // ending in "\t\t\"a\": \"1\",\r\n" steps back over '\n' and '\r' and finds the comma.
            int index = builder.Length - 1;
            while (index >= 0 && char.IsWhiteSpace(builder[index]))
            {
                index--;
            }

            // Only a comma is removed, and the whitespace after it stays in place. If the last
            // visible character is anything else, such as the opening bracket of an empty
            // container, the builder is unchanged.
            if (index >= 0 && builder[index] == ',')
            {
                builder.Remove(index, 1);
            }
        }
        /// <summary>
        /// Writes one JSON member for the node and ends it with a newline. Containers delegate to
        /// CreateJsonGenericFieldString, which calls back into this method for each child, so the
        /// two methods recurse through the whole node tree. Every member is written with a trailing
        /// comma; the enclosing container removes the comma after its last child.
        /// </summary>
        public void AppendFieldToStringBuilder(IExportCargo cargo, JsonFormatNode node, StringBuilder stringBuilder, ExportSetupCargo setup, int rowIndex, ManualExportCargo mec)
        {
            var nodeCargo = node.JsonFormat;

            // Only Object and Array node types open a nested block. Every other node type is
            // treated as a leaf value.
            switch (nodeCargo.JsonNodeTypeId)
            {
                case JsonNodeTypeEnum.Object:
                case JsonNodeTypeEnum.Array:
                    CreateJsonGenericFieldString(cargo, node, stringBuilder, setup, rowIndex, mec);
                    break;
                default:
                    // Passes isPreview as false. The date fields that depend on SumLevel are
                    // therefore filtered by the setup's SumLevel here, not shown unconditionally
                    // as in preview.
                    var formattedValue = this.GetFormattedJsonValue(setup, nodeCargo, cargo, mec, rowIndex, false);
                    
                    // JsonConvert.ToString wraps a string in quotes and escapes it, so every leaf
                    // value is emitted as a JSON string, even a number. With JsonFieldName
                    // "WageType", value "120" and Level 0, the line is two tabs, then
                    // "\"wageType\": \"120\",". A null value from the lookups becomes "\"\"".
                    stringBuilder.Append(new string('\t', node.Level+2) + JsonConvert.ToString(MakeFirstCharacterLowercase(nodeCargo.JsonFieldName)) + ": " + JsonConvert.ToString(formattedValue ?? string.Empty) + ",");
                    break;
            }

            // Containers end with their closing bracket and comma but no line break, so this
            // newline finishes the line for both leaves and containers.
            stringBuilder.AppendLine();
        }
        /// <summary>
        /// Writes an object or array block. The opening line carries the optional member name, each
        /// child is written in turn, and the closing bracket goes on its own indented line.
        /// </summary>
        private void CreateJsonGenericFieldString(IExportCargo cargo, JsonFormatNode node, StringBuilder stringBuilder, ExportSetupCargo setup, int rowIndex, ManualExportCargo mec)
        {
            var genericFieldValue = node.JsonFormat.FieldValue;
            // Both bracket lines use Level + 2 tabs, matching the indentation a leaf at the same
            // level would get.
            var indentation = new string('\t', node.Level+2);

            string objectIndicatorOpen;
            string objectIndicatorClosed;

            if (node.JsonFormat.JsonNodeTypeId == JsonNodeTypeEnum.Object)
            {
                objectIndicatorOpen = "{";
                objectIndicatorClosed = "}";
            }
            else
            {
                objectIndicatorOpen = "[";
                objectIndicatorClosed = "]";
            }

            // An empty FieldValue writes a bare bracket, as needed for an element inside an array.
            // Otherwise the first-lowercased FieldValue becomes the quoted member name; for
            // example, "Lines" gives "\"lines\": [".
            var nameSpecifier = String.IsNullOrEmpty(genericFieldValue) ? "" : JsonConvert.ToString(MakeFirstCharacterLowercase(genericFieldValue)) + ": ";

            stringBuilder.AppendLine(indentation + nameSpecifier + objectIndicatorOpen);

            // Tracks whether the node has any children, so the comma clean-up only runs after at
            // least one member has been written.
            bool hasChildren = false;

            // Each child gets node.Level extra tabs before its own Level + 2 indentation. Children
            // are passed the same ManualExportCargo, so user-input fields inside a nested node
            // are read from it as well.
            foreach (var child in node)
            {
                hasChildren = true;
                stringBuilder.Append(new string('\t', node.Level));
                AppendFieldToStringBuilder(cargo, child, stringBuilder, setup, rowIndex, mec);
            }

            // With no children, the builder ends with the opening bracket line, and there is no
            // child comma to strip.
            if (hasChildren)
            {
                RemoveTrailingComma(stringBuilder);
            }


            // The closing bracket also gets a trailing comma, like any other member. If this block
            // is the last child of its parent, the parent's RemoveTrailingComma removes it.
            stringBuilder.Append(indentation + objectIndicatorClosed + ",");
            
        }

        /// <summary>
        /// Lowercases only the first character, using invariant casing, so "EmployeeId" becomes
        /// "employeeId". The string must be non-empty, because s[0] is read directly.
        /// </summary>
        private static string MakeFirstCharacterLowercase(string s)
        {
            return char.ToLowerInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Resolves the text of one leaf field. User-input fields take priority; otherwise the
        /// choice depends on the setup's export type. The cargo is cast to the concrete type that
        /// the chosen lookup expects, so passing a cargo of another type raises an
        /// InvalidCastException.
        /// </summary>
        public string GetFormattedJsonValue(ExportSetupCargo setup, ExportSetupJsonFormatCargo format, IExportCargo cargo, ManualExportCargo mec, int rowNumber, bool isPreview)
        {
            string returnString;

            // This check runs before the setup type is examined, so a user-input field id is
            // answered from the manual cargo for every export type.
            if (IsUserInputField(format.FieldID))
            {
                returnString = GetValueForUserInputField(format, mec);
            }
            else
            {
                // Production, cost-center and mustering setups take VariousExportCargo. Absence
                // setups take AbsenceExportCargo and also pass the setup's percent-column and
                // actual-percentage flags, which control the empty-hours rule in the absence
                // lookup.
                switch (setup.SetupTypeEnum)
                {
                    case ExportTypeEnum.P:
                        returnString = GetFormattedValueForJsonFromProductionExportByFieldId(setup, format, (VariousExportCargo)cargo, rowNumber, isPreview);
                        break;
                    case ExportTypeEnum.C:
                        returnString = GetFormattedValueForJsonFromCostCenterExportByFieldId(setup, format, (VariousExportCargo)cargo, rowNumber, isPreview);
                        break;
                    case ExportTypeEnum.F:
                        returnString = GetFormattedValueForJsonFromAbsenceDataByFieldId(setup, format, (AbsenceExportCargo)cargo, rowNumber, isPreview, setup.HasPercentColumn, setup.UseActualPercentage);
                        break;
                    case ExportTypeEnum.L:
                        returnString = GetFormattedValueForJsonFromMusteringExportByFieldId(setup, format, (VariousExportCargo)cargo, rowNumber, isPreview);
                        break;
                    default:
                        // Any other setup type stops the export, with the setup id and name
                        // included in the message.
                        throw new NotSupportedException($"formatting export data of type {setup.SetupTypeEnum} is not supported. Setup: {setup.SetupId} - {setup.SetupName}");
                }
            }

            return returnString;
        }
       
        
        /// <summary>
        /// Compares the raw field id against the UserInput value of five field enums at once,
        /// whatever the setup's own type is. The id is therefore treated as user input if it equals
        /// any one of them.
        /// </summary>
        private bool IsUserInputField(int fieldId)
        {
            return (fieldId == (int)AbsenceExportFieldEnum.UserInput) ||
                   (fieldId == (int)CostCenterExportFieldEnum.UserInput) ||
                   (fieldId == (int)MusteringExportFieldEnum.UserInput) ||
                   (fieldId == (int)ProductionExportFieldEnum.UserInput) ||
                   (fieldId == (int)SchemaTimeExportFieldEnum.UserInput);
        }
        /// <summary>
        /// Looks up manually entered text for this field. The result is empty text when there is no
        /// manual cargo or no matching entry.
        /// </summary>
        private string GetValueForUserInputField(ExportSetupJsonFormatCargo format, ManualExportCargo mec)
        {
            // Exports without a manual cargo get empty text for user-input fields, not a null that
            // would fail later.
            if (mec == null)
            {
                return "";
            }

            string returnString = "";
            // Entries are keyed by the field's FieldOrderID, its position in the setup, not by
            // FieldID. The first matching entry wins.
            foreach (KeyValuePair<int, string> keyValuePair in mec.ExportFieldsUserInput)
            {
                if (format.FieldOrderID == (keyValuePair.Key))
                {
                    returnString = keyValuePair.Value;
                    break;
                }
            }

            return returnString;
        }
        /// <summary>
        /// Returns a value by given Id for production export.
        /// Provides reusability and control flow.
        /// </summary>
        public string GetFormattedValueForJsonFromProductionExportByFieldId(ExportSetupCargo esc, ExportSetupJsonFormatCargo eCargo, VariousExportCargo cargo, int rowNumber, bool isPreview = false)
        {
            // Every case returns directly. Fields not handled by this switch fall through to the
            // default case and return null.
            int fieldId = eCargo.FieldID;

            switch (fieldId)
            {
                // The row number is the caller's rowNumber, formatted in the current culture, and
                // no substring format is applied.
                case (int)ProductionExportFieldEnum.RowNumber:
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));

                case (int)ProductionExportFieldEnum.TransactionCounter:
                    // Uses the same substring format setting as the text fields below, applied to
                    // the transaction id's current-culture string.
                    return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.InvoiceText:
                    return ApplyRowFieldFormat(cargo.InvoiceText, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionIdString, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.FirmId:
                    return ApplyRowFieldFormat(cargo.FirmId, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.DepartmentId:
                    return ApplyRowFieldFormat(cargo.DepartmentId, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.DepartmentIdAlfa:
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, subStringFormat: eCargo.Format);

                // The single date is only exported when SumLevel is 1 or when previewing. The
                // period start and end dates below use SumLevel 0, so outside preview one setup
                // produces either the date or the period dates, never both.
                case (int)ProductionExportFieldEnum.Date:
                    if (isPreview || esc.SumLevel == 1)
                    {
                        // An empty format is replaced by the application's date format and stored
                        // back on eCargo. Any later call that receives the same format object
                        // already has a format and skips this lookup.
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.DateString, eCargo.Format);
                    }
                    // A suppressed date yields null, which AppendFieldToStringBuilder writes as an
                    // empty JSON string.
                    return null;

                // Period boundaries are only exported when SumLevel is 0 or when previewing.
                case (int)ProductionExportFieldEnum.StartDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)ProductionExportFieldEnum.EndDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)ProductionExportFieldEnum.WageType:
                    return ApplyRowFieldFormat(cargo.WageType, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Result:
                    // For the result, Format is passed as an hour format rather than a substring
                    // format.
                    return ApplyRowFieldFormat(cargo.Result, hourformat: eCargo.Format);

                case (int)ProductionExportFieldEnum.FixedValue:
                    // Fixed values are returned exactly as configured, without passing through
                    // ApplyRowFieldFormat.
                    return eCargo.FieldValue;

                case (int)ProductionExportFieldEnum.JobNumber:
                    return ApplyRowFieldFormat(cargo.JobbNr, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Pfield1:
                    return ApplyRowFieldFormat(cargo.PField1, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Pfield2:
                    return ApplyRowFieldFormat(cargo.PField2, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Pfield3:
                    return ApplyRowFieldFormat(cargo.PField3, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Pfield4:
                    return ApplyRowFieldFormat(cargo.PField4, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.Pfield5:
                    return ApplyRowFieldFormat(cargo.PField5, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.JobCategoryId:
                    return ApplyRowFieldFormat(cargo.JobCategoryId, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.JobStatus:
                    return ApplyRowFieldFormat(cargo.JobStatus, subStringFormat: eCargo.Format);
                

                case (int)ProductionExportFieldEnum.NumberOfItemsProduced:
                    return ApplyRowFieldFormat(cargo.NumberOfItemsProduced, subStringFormat: eCargo.Format);
                    
                case (int)ProductionExportFieldEnum.NumberOfDefectsProduced:
                    return ApplyRowFieldFormat(cargo.NumberOfDefectsProduced, subStringFormat: eCargo.Format);
                

                case (int)ProductionExportFieldEnum.EmployeePersonNumber:
                    // This case ignores the configured Format and uses fixed arguments to
                    // ApplyFieldFormat.
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0");

                case (int)ProductionExportFieldEnum.FreeText:
                    // The configured Format is used twice: once to pick the free text from the
                    // cargo and again as the substring format.
                    return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, subStringFormat: eCargo.Format);
                

                case (int)ProductionExportFieldEnum.WeekNr:
                    return ApplyRowFieldFormat(cargo.WeekNr, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    // Today's date is turned into text with the current culture's default pattern
                    // before ApplyRowFieldFormat applies the date format, so the result depends on
                    // the server date and culture.
                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);

                case (int)ProductionExportFieldEnum.EmployeeDateOfBirth:
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format);

                case (int)ProductionExportFieldEnum.CountryCode:
                    return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format);

                case (int)ProductionExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, subStringFormat: eCargo.Format);

                case (int)ProductionExportFieldEnum.RowSendingId:
                    // A missing RowSendingId is exported as "-1" rather than as an empty value.
                    return ApplyRowFieldFormat(cargo.RowSendingId.GetValueOrDefault(-1).ToString());

                // Unknown field ids return null and end up as empty strings in the JSON.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns a value by given Id for mustering export.
        /// Provides reusability and control flow.
        /// </summary>
        public string GetFormattedValueForJsonFromMusteringExportByFieldId(ExportSetupCargo esc, ExportSetupJsonFormatCargo eCargo, VariousExportCargo cargo, int rowNumber, bool isPreview = false)
        {
            // Follows the same pattern as the production lookup, with these differences: the
            // transaction counter has no substring format, the result can drop its hour format,
            // and the sequence-number field is supported.
            int fieldId = eCargo.FieldID;

            switch (fieldId)
            {
                case (int)MusteringExportFieldEnum.RowNumber:
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));

                case (int)MusteringExportFieldEnum.TransactionCounter:
                    // Unlike the production lookup, no substring format is applied to the
                    // transaction counter here.
                    return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture));

                case (int)MusteringExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionIdString, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.FirmId:
                    return ApplyRowFieldFormat(cargo.FirmId, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.DepartmentId:
                    return ApplyRowFieldFormat(cargo.DepartmentId, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.DepartmentIdAlfa:
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, subStringFormat: eCargo.Format);

                // Uses the same SumLevel rule as the production lookup: date at SumLevel 1, period
                // dates at SumLevel 0, all of them in preview.
                case (int)MusteringExportFieldEnum.Date:
                    if (isPreview || esc.SumLevel == 1)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.DateString, eCargo.Format);
                    }
                    return null;

                case (int)MusteringExportFieldEnum.StartDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)MusteringExportFieldEnum.EndDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }
                        return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)MusteringExportFieldEnum.WageType:
                    return ApplyRowFieldFormat(cargo.WageType, subStringFormat: eCargo.Format);
                    
                case (int)MusteringExportFieldEnum.Result:
                    // When the cargo reports its result in days, the hour format is replaced by an
                    // empty string, so the configured Format is not applied to a day count.
                    return ApplyRowFieldFormat(cargo.Result, hourformat: cargo.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.Format);

                case (int)MusteringExportFieldEnum.JobCategoryId:
                    return ApplyRowFieldFormat(cargo.JobCategoryId, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.FixedValue:
                    return eCargo.FieldValue;

                case (int)MusteringExportFieldEnum.EmployeePersonNumber:
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0");

                case (int)MusteringExportFieldEnum.FreeText:
                    return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.AutomaticSequenceNumber:
                    // The shared _lopenummer value is exported without any substring format.
                    return ApplyRowFieldFormat(_lopenummer);

                case (int)MusteringExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, subStringFormat: eCargo.Format);
                

                case (int)MusteringExportFieldEnum.WeekNr:
                    return ApplyRowFieldFormat(cargo.WeekNr, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);

                case (int)MusteringExportFieldEnum.EmployeeDateOfBirth:
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format);

                case (int)MusteringExportFieldEnum.CountryCode:
                    return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format);

                case (int)MusteringExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, subStringFormat: eCargo.Format);

                case (int)MusteringExportFieldEnum.RowSendingId:
                    return ApplyRowFieldFormat(cargo.RowSendingId.GetValueOrDefault(-1).ToString());

                default:
                    // Unknown field ids return null, which is written as an empty JSON string.
                    return null;
            }
        }
        /// <summary>
        /// Returns a value by given Id for absence export.
        /// Provides reusability and control flow.
        /// </summary>

        public string GetFormattedValueForJsonFromAbsenceDataByFieldId(ExportSetupCargo esc, 
                                                                       ExportSetupJsonFormatCargo eCargo,
                                                                       AbsenceExportCargo cargo,
                                                                       int rowNumber,
                                                                       bool isPreview = false,
                                                                       bool percentColumnExists = false,
                                                                       bool useActualPercentage = false)
        {
            // Absence rows are not filtered by SumLevel or by preview, so start and end dates are
            // always exported. The two extra flags come from the setup and only affect the
            // ResultInHour field.
            int fieldId = eCargo.FieldID;

            switch (fieldId)
            {
                case (int)AbsenceExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionIdString, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.FirmId:
                    return ApplyRowFieldFormat(cargo.FirmId, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.DepartmentId:
                    return ApplyRowFieldFormat(cargo.DepartmentId, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.DepartmentIdAlfa:
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, subStringFormat: eCargo.Format);

                // The date format default is applied and stored on eCargo in the same way as in
                // the other lookups.
                case (int)AbsenceExportFieldEnum.StartDate:
                    if (string.IsNullOrEmpty(eCargo.Format)) { eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat; }
                    return ApplyRowFieldFormat(cargo.StartDatestr, eCargo.Format);

                case (int)AbsenceExportFieldEnum.EndDate:
                    if (string.IsNullOrEmpty(eCargo.Format)) { eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat; }
                    return ApplyRowFieldFormat(cargo.EndDatestr, eCargo.Format);

                case (int)AbsenceExportFieldEnum.WageType:
                    return ApplyRowFieldFormat(cargo.Lonnart, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.ResultInHour:
                    // Hours are blanked only when the setup has a percent column or uses the
                    // actual percentage, and the cargo's result option asks for empty hours at
                    // full absence. For example, with HasPercentColumn true, that option set and
                    // Percentage 100, the field is empty; with Percentage 50, the hours are
                    // formatted as usual.
                    if ((useActualPercentage || percentColumnExists) && cargo.ExportResultOption == ExportResultIn.ExportHoursEmptyIf100PercentAbsence)
                    {
                        // A percentage of double.MinValue is treated the same as 100 here. The
                        // Percentage case below applies the same rule.
                        if (cargo.Percentage.IsEqualToWithinTolerance(100) || cargo.Percentage.IsEqualToWithinTolerance(double.MinValue))
                        {
                            return ApplyRowFieldFormat(string.Empty, hourformat: string.Empty);
                        }
                    }
                    // As in the mustering lookup, a result counted in days is formatted without
                    // the hour format.
                    return ApplyRowFieldFormat(cargo.ResultInHours, hourformat: cargo.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.Format);
                    
                case (int)AbsenceExportFieldEnum.NumberOfCalendarDays:
                    return ApplyRowFieldFormat(cargo.CalendarDays, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.ResultInWorkingDay:
                    // Working days go through a separate helper, with Format passed as its format
                    // argument, not through ApplyRowFieldFormat.
                    return ApplyRowFieldFormatResultInDaysReplaceBlankWithZero(cargo.ResultInDays, format: eCargo.Format);

                case (int)AbsenceExportFieldEnum.Percentage:
                    double p = cargo.Percentage;

                    // A stored double.MinValue gives a difference of 0 and is exported as 100. Any
                    // other value, including 0, is exported unchanged with Format as the hour
                    // format.
                    if (Math.Abs(cargo.Percentage - double.MinValue) < 0.001)
                    {
                        p = 100;
                    }
                    
                    return ApplyRowFieldFormat(p, hourformat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.RowNumber:
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));

                case (int)AbsenceExportFieldEnum.JobCategoryId:
                    return ApplyRowFieldFormat(cargo.JobCategoryId, subStringFormat: eCargo.Format);
                    

                case (int)AbsenceExportFieldEnum.FixedValue:
                    return eCargo.FieldValue;

                case (int)AbsenceExportFieldEnum.EmployeePersonNumber:
                    // As in the other lookups, the configured Format is ignored and fixed
                    // arguments are passed to ApplyFieldFormat.
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0");

                case (int)AbsenceExportFieldEnum.TransactionCounter:
                    return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.FreeText:
                    return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, subStringFormat: eCargo.Format);


                case (int)AbsenceExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);

                case (int)AbsenceExportFieldEnum.EmployeeDateOfBirth:
                    // Only the absence lookup passes Format as both the date format and the
                    // substring format for the date of birth.
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, subStringFormat: eCargo.Format);

                case (int)AbsenceExportFieldEnum.RowSendingId:
                    return ApplyRowFieldFormat(cargo.RowSendingId.GetValueOrDefault(-1).ToString());

                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns a value by given Id for cost center export.
        /// Provides reusability and control flow.
        /// </summary>
        public string GetFormattedValueForJsonFromCostCenterExportByFieldId(ExportSetupCargo esc, ExportSetupJsonFormatCargo eCargo, VariousExportCargo cargo, int rowNumber, bool isPreview = false)
        {
            // Uses the same SumLevel and preview rules for dates as the production and mustering
            // lookups, and adds the five cost-center level fields and the sequence number.
            int fieldId = eCargo.FieldID;

            switch (fieldId)
            {
                case (int)CostCenterExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionIdString, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.FirmId:
                    return ApplyRowFieldFormat(cargo.FirmId, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.DepartmentId:
                    return ApplyRowFieldFormat(cargo.DepartmentId, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.DepartmentIdAlfa:
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, subStringFormat: eCargo.Format);

                // The single date is exported at SumLevel 1 or in preview. The period dates below
                // are exported at SumLevel 0 or in preview.
                case (int)CostCenterExportFieldEnum.Date:
                    if (isPreview || esc.SumLevel == 1)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.DateString, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.StartDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.StartDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.EndDatePeriod:
                    if (isPreview || esc.SumLevel == 0)
                    {
                        if (string.IsNullOrEmpty(eCargo.Format))
                        {
                            eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }

                        return ApplyRowFieldFormat(cargo.EndDatePeriod, eCargo.Format);
                    }
                    return null;

                case (int)CostCenterExportFieldEnum.WageType:
                    return ApplyRowFieldFormat(cargo.WageType, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.Result:
                    return ApplyRowFieldFormat(cargo.Result, hourformat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.FixedValue:
                    return eCargo.FieldValue;
                    
                // Each cost-center level maps to its own cargo property and uses the same
                // substring format setting as the other text fields.
                case (int)CostCenterExportFieldEnum.CostCenterLevel1:
                    return ApplyRowFieldFormat(cargo.CostCenterLevel1, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CostCenterLevel2:
                    return ApplyRowFieldFormat(cargo.CostCenterLevel2, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CostCenterLevel3:
                    return ApplyRowFieldFormat(cargo.CostCenterLevel3, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CostCenterLevel4:
                    return ApplyRowFieldFormat(cargo.CostCenterLevel4, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CostCenterLevel5:
                    return ApplyRowFieldFormat(cargo.CostCenterLevel5, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.JobCategoryId:
                    return ApplyRowFieldFormat(cargo.JobCategoryId, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.EmployeePersonNumber:
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0");

                case (int)CostCenterExportFieldEnum.RowNumber:
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));

                case (int) CostCenterExportFieldEnum.AutomaticSequenceNumber:
                    // Unlike the mustering lookup, the sequence number here respects the
                    // configured substring format.
                    return ApplyRowFieldFormat(_lopenummer, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, subStringFormat: eCargo.Format);
                

                case (int)CostCenterExportFieldEnum.WeekNr:
                    return ApplyRowFieldFormat(cargo.WeekNr, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);

                case (int)CostCenterExportFieldEnum.EmployeeDateOfBirth:
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format);

                case (int)CostCenterExportFieldEnum.CountryCode:
                    return ApplyRowFieldFormat(cargo.CountryCode, eCargo.Format);

                case (int)CostCenterExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, subStringFormat: eCargo.Format);

                case (int)CostCenterExportFieldEnum.RowSendingId:
                    return ApplyRowFieldFormat(cargo.RowSendingId.GetValueOrDefault(-1).ToString());

                default:
                    return null;
            }
        }
        /// <summary>
        /// Maps schema-time field ids to the cargo's values. It needs no setup or preview flag, and
        /// GetFormattedJsonValue does not dispatch to it.
        /// </summary>
        public string GetFormattedValueForJsonFromSchemaExportByFieldId(ExportSetupJsonFormatCargo eCargo, SchematimeExportCargo cargo, int rowNumber)
        {
            int fieldId = eCargo.FieldID;

            switch (fieldId)
            {
                case (int)SchemaTimeExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionId, subStringFormat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, subStringFormat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.Date:
                    // The date is always exported here, with no SumLevel check; an empty Format is
                    // still filled in from the application settings and stored on eCargo.
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(cargo.Date, eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.WorkHours:
                    return ApplyRowFieldFormat((cargo.Workhours), hourformat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.FromTime:
                    // From and to times are passed through ApplyRowFieldFormat without any
                    // configured format.
                    return ApplyRowFieldFormat((cargo.FromTime));

                case (int)SchemaTimeExportFieldEnum.ToTime:
                    return ApplyRowFieldFormat((cargo.ToTime));

                case (int)SchemaTimeExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, subStringFormat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.EmployeePersonNumber:
                    // The person-number field is filled from the social security number, with the
                    // substring format applied, not from ApplyFieldFormat as in the other lookups.
                    return ApplyRowFieldFormat(cargo.EmployeeSocialSecurityNumber, subStringFormat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.FixedValue:
                    return eCargo.FieldValue;

                case (int)SchemaTimeExportFieldEnum.RowNumber:
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture));

                case (int)SchemaTimeExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(DateTime.Today.ToString(), eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, subStringFormat: eCargo.Format);

                case (int)SchemaTimeExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, subStringFormat: eCargo.Format);

                // Unknown schema field ids return null, the same as in the other lookups.
                default:
                    return null;
            }
        }
    }
}
