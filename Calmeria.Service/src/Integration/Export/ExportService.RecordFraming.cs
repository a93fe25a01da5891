/*
 * Turns exported attendance rows into output text and keeps a copy of what was written. Each
 * Frame...ToTransfer method walks the setup's format list in list order. For every entry it
 * appends one value and then the separator, so the column order of a line is the order of that
 * list. Values come from the GetFormattedValue...ByFieldId helpers or straight from
 * ApplyFieldFormat. User-input columns consume the entered values one after another through a
 * running counter. BackUpExportFile reads the written files back and saves them together with
 * totals held in class fields (_resultCalculated, _transCount, _exportDateTime), so the values
 * those fields have at call time are what gets stored.
 */
namespace Calmeria.Service.Integration.Export
{
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Integration;
    using Calmeria.Cargo.Integration.Export;
    using Calmeria.Cargo.Sikkerhet;
    using SupportLibrary.ApplikasjonsInnstillinger;
    using SupportLibrary.Data;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// Class for reading attendance data for export.
    /// </summary>
    public partial class ExportService : IntegrationBase
    {
        /// <summary>
        /// Takes backup of current export file
        /// </summary>
        /// <param name="mec">ManualExportCargo object</param>
        /// <param name="esc">ExportSetupCargo object</param>
        /// <param name="brukerInfo">BrukerInformasjon object</param>
        /// <param name="transaction">ITransactionHelper object</param>
        /// <returns>object of BackupOldExportCargo</returns>
        private BackupOldExportCargo BackUpExportFile(ManualExportCargo mec, ExportSetupCargo esc, BrukerInformasjon brukerInfo, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, brukerInfo, transaction);
            BackupOldExportCargo backupOldExportDetails;
            // trans is either the caller's transaction or one obtained here; the finally block
            // below decides which of the two this method has to finish.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                BackupOldExportService objectOfBackupOldExportService = new BackupOldExportService();
                // Negative infinity is stored as double.MinValue instead. Any other value,
                // including positive infinity or NaN, goes into SumTimer unchanged.
                double resultCalculatedValue = (double.IsNegativeInfinity(_resultCalculated)) ? double.MinValue : _resultCalculated;
                // The list is materialised once, so the file names are read a single time before
                // any file content is loaded.
                List<string> filepaths = mec.File.ListFileNames().ToList();
                StringBuilder exportFile = new StringBuilder();
                // Files are concatenated in listed order with nothing between them. For example,
                // files "A" then "B" holding "x\n" and "y\n" give "x\ny\n" as KopiFil. A missing
                // or unreadable file throws here and goes through the catch block.
                foreach (string filepath in filepaths)
                {
                    exportFile.Append(File.ReadAllText(filepath));
                }

                // With no user information BrukerID becomes an empty string, and brukerInfo.Bruker
                // is never touched. OrginalFil keeps the configured file name, while KopiFil holds
                // the actual content read above.
                backupOldExportDetails = new BackupOldExportCargo
                {
                    BrukerID = brukerInfo == null ? "" : brukerInfo.Bruker.BrukerId,
                    Navn = esc.SetupName,
                    PeriodeFraDato = mec.Fromdate,
                    PeriodeTilDato = mec.Todate,
                    SumTimer = resultCalculatedValue,
                    TransType = esc.SetupType,
                    Tidspunkt = _exportDateTime,
                    OrginalFil = esc.FileName,
                    AntallTranser = _transCount,
                    KopiFil = exportFile.ToString()
                };
                // The save runs inside the same transaction used for the whole method. Its return
                // value becomes the record's SekvensId, so the returned cargo carries the stored
                // key.
                backupOldExportDetails.SekvensId = objectOfBackupOldExportService.SaveBackupOldExport(backupOldExportDetails, trans);
            }
            catch (Exception ex)
            {
                // The error is logged and traced, then rethrown with a bare throw so the caller
                // sees the original exception and stack.
                Logingformat(string.Empty, " Error occured while taking backup in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                // Only when the caller passed no transaction is trans finalized here, on success
                // and failure alike. A transaction supplied by the caller is left open for the
                // caller to finish.
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            // Reached only on success; a failure leaves through the rethrow above, after the
            // finally block has run.
            Log.TraceExit(backupOldExportDetails);
            return backupOldExportDetails;
        }

        /// <summary>
        /// Sets PerentageTo Blank Or 100 Value basedon fieldFormat
        /// </summary>
        /// <param name="fieldFormat">String fieldFormat value</param>
        /// <param name="percentage">Double percentage value</param>
        /// <returns>double percentage value</returns>
        private static double SetPercentageToBlankOr100BasedOnfieldFormat(string fieldFormat, double percentage)
        {
            double setPercentage;
            // double.MinValue is treated as a special value. It becomes 100 unless fieldFormat
            // equals PercentFormatb, in which case MinValue is passed through for ApplyFieldFormat
            // to handle. For example, (MinValue, any other format) gives 100, while (50, anything)
            // gives 50. Equality uses a tolerance, so values very close to MinValue count as well.
            if (percentage.IsEqualToWithinTolerance(double.MinValue) && fieldFormat != PercentFormatb)
            {
                setPercentage = 100;
            }
            else
            {
                setPercentage = percentage;
            }

            return setPercentage;
        }

        /// <summary>
        /// Method to format swedish export dataList
        /// </summary>
        /// <param name="esc">Object of ExportSetupCargo type</param>
        /// <param name="sweedishSchemaExportList">SweedishSchemaExportDataList</param>
        /// <returns>Formatted swedish schema export dataList</returns>
        private List<SweedishSchemaExportCargo> FormatSweedishExportCargoList(ExportSetupCargo esc, List<SweedishSchemaExportCargo> sweedishSchemaExportList)
        {
            Log.TraceEntry(esc, sweedishSchemaExportList);
            try
            {
                // The outer loop runs over format entries and the inner loop over rows, so the
                // list's own objects are rewritten in place and returned. Field IDs other than
                // FirmID and EmployeeID leave the rows unchanged. A field listed twice in the
                // setup is formatted twice.
                foreach (ExportSetupFormatCargo esfc in esc.SetupFormat)
                {
                    int fieldId = esfc.FieldID;
                    switch (fieldId)
                    {
                        case (int)SweedishSchemaExportFieldEnum.FirmID:
                            foreach (SweedishSchemaExportCargo ssec1 in sweedishSchemaExportList)
                            {
                                // FirmID passes FieldFormat as the fifth argument of
                                // ApplyFieldFormat, together with the configured fill character.
                                ssec1.FirmID = ApplyFieldFormat(ssec1.FirmID, esfc.FixedLength, esfc.Adjustment, esfc.FillCharacter, esfc.FieldFormat, null, null, null);
                            }

                            break;
                        case (int)SweedishSchemaExportFieldEnum.EmployeeID:
                            foreach (SweedishSchemaExportCargo ssec2 in sweedishSchemaExportList)
                            {
                                // EmployeeID always pads with a space, whatever esfc.FillCharacter
                                // says, and passes FieldFormat as the seventh argument.
                                ssec2.EmployeeID = ApplyFieldFormat(ssec2.EmployeeID, esfc.FixedLength, esfc.Adjustment, " ", null, null, esfc.FieldFormat, null);
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logingformat(string.Empty, "Error occured while formatting sweedish export data list", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(sweedishSchemaExportList);
            return sweedishSchemaExportList;
        }

        /// <summary>
        /// Frames the Data to be transferred
        /// </summary>
        /// <param name="ssec">ManualExportCargo object</param>
        /// <param name="exportSetupFormatList">ExportSetupFormatCargo list object</param>
        /// <param name="punctuationMark">string punctuationMark</param>
        /// <returns>Formatted line</returns>
        private string FrameSweedishSchemaExportDataToTransfer(SweedishSchemaExportCargo ssec, IEnumerable<ExportSetupFormatCargo> exportSetupFormatList, string punctuationMark, int rowNumber)
        {
            Log.TraceEntry(ssec, exportSetupFormatList, punctuationMark, rowNumber);
            StringBuilder transferString = new StringBuilder();
            try
            {
                // Each format entry is tested against every ID with separate ifs, so it appends at
                // most one value. An ID outside 0 to 8 appends nothing, not even a separator.
                // Values are appended as they stand on the row; only FirmID and EmployeeID have
                // been reformatted earlier by FormatSweedishExportCargoList. A separator follows
                // every field including the last. For example, IDs 0, 3 and 8 with ";" and
                // rowNumber 7 give "FIRM;EMP;7;".
                foreach (ExportSetupFormatCargo exportSetupFormatObject in exportSetupFormatList)
                {
                    if (exportSetupFormatObject.FieldID == 0) // FirmId foelger moenstret
                    {
                        transferString.Append(ssec.FirmID);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 1) // transaksesjonstype foelger moenstret
                    {
                        transferString.Append(ssec.TransactionType);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 2) // Periode foelger moenstret
                    {
                        transferString.Append(ssec.Period);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 3) // Ansattnummer foelger moenstret
                    {
                        transferString.Append(ssec.EmployeeID);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 4) // StartDate
                    {
                        transferString.Append(ssec.StartDate);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 5) // Filler foelger moenstret
                    {
                        transferString.Append(ssec.Filler);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 6) // EndDate
                    {
                        transferString.Append(ssec.EndDate);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 7) // Workhours
                    {
                        transferString.Append(ssec.Workhours);
                        transferString.Append(punctuationMark);
                    }

                    if (exportSetupFormatObject.FieldID == 8) // RowNumber
                    {
                        // The row number is written with invariant digits and no padding, because
                        // it bypasses ApplyFieldFormat.
                        transferString.Append(rowNumber.ToString(CultureInfo.InvariantCulture));
                        transferString.Append(punctuationMark);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error text names a cost center export although this builds the Swedish
                // schema line; the exception itself is rethrown unchanged.
                Logingformat(string.Empty, " Error occured while creating file Export(Transfer) for CostCenter various Export ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(transferString.ToString());
            return transferString.ToString();
        }

        /// <summary>
        /// Frames the Data to be transferred
        /// </summary>
        /// <param name="mec">ManualExportCargo object</param>
        /// <param name="aec">AbsenceExportCargo object</param>
        /// <param name="exportSetupFormatList">ExportSetupFormatCargo list object</param>
        /// <param name="punctuationMark">string punctuationMark</param>
        /// <param name="isFixedFormat">Boolean value whether format is fixed format or not</param>
        /// <returns>Formatted line</returns>
        private string FrameAbsenceDataToTransfer(ManualExportCargo mec, AbsenceExportCargo aec, IEnumerable<ExportSetupFormatCargo> exportSetupFormatList, string punctuationMark, bool isFixedFormat, int rowNumber)
        {
            Log.TraceEntry(mec, aec, exportSetupFormatList, punctuationMark, isFixedFormat, rowNumber);
            StringBuilder transferStringBuilder = new StringBuilder();
            try
            {
                // field numbers the user-input columns and advances only when one is written. The
                // nth UserInput entry therefore reads the value keyed n. For example, formats
                // [UserInput, FirmId, UserInput] read keys 1 and 2.
                int field = 1;
                foreach (ExportSetupFormatCargo exportSetupFormatObject in exportSetupFormatList)
                {
                    string resultString;
                    switch (exportSetupFormatObject.FieldID)
                    {
                        case (int)AbsenceExportFieldEnum.UserInput:
                            string userInput = GetExportUserInputValuebyFieldKey(mec, field);
                            // User input is padded to the fixed length only in fixed format;
                            // otherwise it is written exactly as entered.
                            if (isFixedFormat)
                            {
                                userInput = ApplyFieldFormat(userInput, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            }

                            transferStringBuilder.Append(userInput);
                            transferStringBuilder.Append(punctuationMark);
                            field++;
                            break;
                        case (int)AbsenceExportFieldEnum.RowNumber:
                            // The row number always goes through ApplyFieldFormat, whether or not
                            // the format is fixed, so its length, adjustment and fill character
                            // always apply.
                            resultString = ApplyFieldFormat(rowNumber.ToString(CultureInfo.InvariantCulture), exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;

                        default:
                            // Every other field is resolved by
                            // GetFormattedValueForAbsenceDataByFieldId, with the percent flags
                            // read from _exportSetupCargo, so that field must be set before
                            // framing. An ID the helper does not know returns null. Appending a
                            // null string adds nothing, but the separator is still written,
                            // leaving an empty column.
                            resultString = GetFormattedValueForAbsenceDataByFieldId(exportSetupFormatObject, aec, isFixedFormat, _exportSetupCargo.HasPercentColumn, _exportSetupCargo.UseActualPercentage);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logingformat(string.Empty, " Error occured while creating file Export(Transfer) for Absence Export ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(transferStringBuilder.ToString());
            return transferStringBuilder.ToString();
        }

        /// <summary>
        /// Frames the Data to be transferred
        /// </summary>
        /// <param name="mec">ManualExportCargo object</param>
        /// <param name="vec">VariousExportCargo object</param>
        /// <param name="exportSetupFormatList">ExportSetupFormatCargo list object</param>
        /// <param name="punctuationMark">string punctuationMark</param>
        /// <param name="isFixedFormat">Boolean value whether format is fixed format or not</param>
        /// <param name="rowNumber">Integer value rowNumber</param>
        /// <returns>Formatted line</returns>
        private string FrameMusteringDataToTransfer(ManualExportCargo mec, VariousExportCargo vec, IEnumerable<ExportSetupFormatCargo> exportSetupFormatList, string punctuationMark, bool isFixedFormat, int rowNumber)
        {
            Log.TraceEntry(vec, exportSetupFormatList, punctuationMark, isFixedFormat, rowNumber);
            StringBuilder transferStringBuilder = new StringBuilder();
            try
            {
                // field counts only user-input columns, in the same way as the absence framing, so
                // entered values are matched to columns by their order.
                int field = 1;
                foreach (ExportSetupFormatCargo exportSetupFormatObject in exportSetupFormatList)
                {
                    string resultString;
                    // This method compares raw field IDs (10, 102, 105, 111, 112) instead of enum
                    // members; any other ID falls through to
                    // GetFormattedValueFromMusteringExportByFieldId.
                    if (exportSetupFormatObject.FieldID == 10) // Fieldformat hardkodet verdi
                    {
                        // For a fixed-value column, the FieldFormat text itself is the output. It
                        // is padded only when the format is fixed.
                        string formatValue = exportSetupFormatObject.FieldFormat;
                        if (isFixedFormat)
                        {
                            formatValue = ApplyFieldFormat(formatValue, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                        }

                        transferStringBuilder.Append(formatValue);
                        transferStringBuilder.Append(punctuationMark);
                    }
                    else if (exportSetupFormatObject.FieldID == 102) // Brukerinput
                    {
                        var userInput = GetExportUserInputValuebyFieldKey(mec, field);
                        if (isFixedFormat)
                        {
                            userInput = ApplyFieldFormat(userInput, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                        }

                        transferStringBuilder.Append(userInput);
                        transferStringBuilder.Append(punctuationMark);
                        field++;
                    }
                    else if (exportSetupFormatObject.FieldID == 105) // TransaksjonId
                    {
                        // The transaction id is formatted with the current culture, unlike the row
                        // number below, and is always passed through ApplyFieldFormat.
                        resultString = ApplyFieldFormat(vec.TransactionId.ToString(CultureInfo.CurrentCulture), exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                        transferStringBuilder.Append(resultString);
                        transferStringBuilder.Append(punctuationMark);
                    }
                    else if (exportSetupFormatObject.FieldID == 111) // RowNumber
                    {
                        resultString = ApplyFieldFormat(rowNumber.ToString(CultureInfo.InvariantCulture), exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                        transferStringBuilder.Append(resultString);
                        transferStringBuilder.Append(punctuationMark);
                    }
                    else if (exportSetupFormatObject.FieldID == 112) // SekvensCount
                    {
                        // _lopenummer is a class field that this method reads but does not change,
                        // so every line framed in one run of this method gets the same value.
                        resultString = ApplyFieldFormat(_lopenummer, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                        transferStringBuilder.Append(resultString);
                        transferStringBuilder.Append(punctuationMark);
                    }
                    else
                    {
                        // Any ID not handled above is resolved by the mustering helper from the
                        // VariousExportCargo row.
                        resultString = GetFormattedValueFromMusteringExportByFieldId(exportSetupFormatObject, vec);
                        transferStringBuilder.Append(resultString);
                        transferStringBuilder.Append(punctuationMark);
                    }
                }
            }
            catch (Exception ex)
            {
                Logingformat(string.Empty, " Error occured while creating file Export(Transfer) for Mustering various Export ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(transferStringBuilder.ToString());
            return transferStringBuilder.ToString();
        }

        /// <summary>
        /// Frames the Data to be transferred
        /// </summary>
        /// <param name="mec">ManualExportCargo object</param>
        /// <param name="vec">VariousExportCargo object</param>
        /// <param name="exportSetupFormatList">ExportSetupFormatCargo list object</param>
        /// <param name="punctuationMark">string punctuationMark</param>
        /// <param name="isFixedFormat">Boolean value whether format is fixed format or not</param>
        /// <param name="rowNumber">Integer value rowNumber</param>
        /// <returns>Formatted line</returns>
        private string FrameCostCenterDataToTransfer(ManualExportCargo mec, VariousExportCargo vec, IEnumerable<ExportSetupFormatCargo> exportSetupFormatList, string punctuationMark, bool isFixedFormat, int rowNumber)
        {
            Log.TraceEntry(mec, vec, exportSetupFormatList, punctuationMark, isFixedFormat, rowNumber);
            StringBuilder transferStringBuilder = new StringBuilder();
            try
            {
                // The cost center line follows the same pattern as the mustering line, but selects
                // columns through CostCenterExportFieldEnum instead of raw numbers.
                int field = 1;
                foreach (ExportSetupFormatCargo exportSetupFormatObject in exportSetupFormatList)
                {
                    string resultString;
                    switch (exportSetupFormatObject.FieldID)
                    {
                        // The fixed value is FieldFormat itself, padded only in fixed format. The
                        // unpadded copy in formatValue is written when the format is not fixed.
                        case (int)CostCenterExportFieldEnum.FixedValue:
                            string formatValue = exportSetupFormatObject.FieldFormat;
                            if (isFixedFormat)
                            {
                                formatValue = ApplyFieldFormat(exportSetupFormatObject.FieldFormat, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            }

                            transferStringBuilder.Append(formatValue);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                        case (int)CostCenterExportFieldEnum.UserInput:
                            // The nth user-input column reads the entered value keyed n, because
                            // field advances only in this case.
                            var userInput = GetExportUserInputValuebyFieldKey(mec, field);
                            if (isFixedFormat)
                            {
                                userInput = ApplyFieldFormat(userInput, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            }

                            transferStringBuilder.Append(userInput);
                            transferStringBuilder.Append(punctuationMark);
                            field++;
                            break;
                        case (int)CostCenterExportFieldEnum.RowNumber:
                            // The row number is formatted in every mode, with invariant digits
                            // before padding.
                            resultString = ApplyFieldFormat(rowNumber.ToString(CultureInfo.InvariantCulture), exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                        case (int)CostCenterExportFieldEnum.AutomaticSequenceNumber:
                            // The automatic sequence number takes the shared _lopenummer value as
                            // it stands, formatted like any other padded field.
                            resultString = ApplyFieldFormat(_lopenummer, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;

                        default:
                            // Remaining IDs are resolved from the row by the cost center helper,
                            // and its result is appended followed by the separator.
                            resultString = GetFormattedValueFromCostCenterExportByFieldId(exportSetupFormatObject, vec);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logingformat(string.Empty, " Error occured while creating file Export(Transfer) for CostCenter various Export ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(transferStringBuilder.ToString());
            return transferStringBuilder.ToString();
        }

        /// <summary>
        /// Frames the Data to be transferred
        /// </summary>
        /// <param name="mec">ManualExportCargo object</param>
        /// <param name="vec">VariousExportCargo object</param>
        /// <param name="exportSetupFormatList">ExportSetupFormatCargo list object</param>
        /// <param name="punctuationMark">string punctuationMark</param>
        /// <param name="isFixedFormat">Boolean value whether format is fixed format or not</param>
        /// <param name="rowNumber">Integer value rowNumber</param>
        /// <returns>Formatted line</returns>
        private string FrameProductionDataToTransfer(ManualExportCargo mec, VariousExportCargo vec, IEnumerable<ExportSetupFormatCargo> exportSetupFormatList, string punctuationMark, bool isFixedFormat, int rowNumber)
        {
            Log.TraceEntry(mec, vec, exportSetupFormatList, punctuationMark, isFixedFormat, rowNumber);
            StringBuilder transferStringBuilder = new StringBuilder();
            try
            {
                // The production line uses the same column order and user-input counting as the
                // cost center line, but with ProductionExportFieldEnum.
                int field = 1;
                foreach (ExportSetupFormatCargo exportSetupFormatObject in exportSetupFormatList)
                {
                    string resultString;
                    switch (exportSetupFormatObject.FieldID)
                    {
                        case (int)ProductionExportFieldEnum.FixedValue:
                            string formatValue = exportSetupFormatObject.FieldFormat;
                            if (isFixedFormat)
                            {
                                // In fixed format, FieldFormat is padded to FixedLength with the
                                // configured adjustment and fill; otherwise the raw FieldFormat is
                                // used.
                                formatValue = ApplyFieldFormat(exportSetupFormatObject.FieldFormat, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            }

                            transferStringBuilder.Append(formatValue);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                        case (int)ProductionExportFieldEnum.UserInput:
                            // User-input values are consumed in column order, keyed from 1 upward.
                            var userInput = GetExportUserInputValuebyFieldKey(mec, field);
                            if (isFixedFormat)
                            {
                                userInput = ApplyFieldFormat(userInput, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            }

                            transferStringBuilder.Append(userInput);
                            transferStringBuilder.Append(punctuationMark);
                            field++;
                            break;
                        case (int)ProductionExportFieldEnum.RowNumber:
                            // The row number is the caller's running count, written with invariant
                            // digits and then padded.
                            resultString = ApplyFieldFormat(rowNumber.ToString(CultureInfo.InvariantCulture), exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                        case (int)ProductionExportFieldEnum.AutomaticSequenceNumber:
                            // The sequence number comes from _lopenummer, which is shared by all
                            // lines framed here.
                            resultString = ApplyFieldFormat(_lopenummer, exportSetupFormatObject.FixedLength, exportSetupFormatObject.Adjustment, exportSetupFormatObject.FillCharacter, null, null, null, null);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;

                        default:
                            // Other columns are delegated to the production helper for this row.
                            resultString = GetFormattedValueFromProductonExportByFieldId(exportSetupFormatObject, vec);
                            transferStringBuilder.Append(resultString);
                            transferStringBuilder.Append(punctuationMark);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logingformat(string.Empty, " Error occured while creating file Export(Transfer) for Production various Export ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(transferStringBuilder.ToString());
            return transferStringBuilder.ToString();
        }

        /// <summary>
        /// Returns formatted value corresponding to its column index for Absence Export of Transfer option
        /// </summary>
        /// <param name="eCargo">ExportSetupFormatCargo</param>
        /// <param name="aec">AbsenceExportCargo</param>
        /// <param name="isFixedFormat">Boolean to check whether fixed format or not</param>
        /// <param name="percentColumnExists">Boolean to check whether there exists any column that deals with percentage or not</param>
        /// <param name="useActualPercentage">Boolean value to check whether it uses actual percentage or not</param>
        /// <returns>Formatted data of corresponding field</returns>
        public string GetFormattedValueForAbsenceDataByFieldId(ExportSetupFormatCargo eCargo, AbsenceExportCargo aec, bool isFixedFormat, bool percentColumnExists = false, bool useActualPercentage = false)
        {
            // Returns the text for one absence column, or null for any ID with no case here, such
            // as UserInput or RowNumber, which the framing method handles itself. Most cases pass
            // FieldFormat as the seventh argument of ApplyFieldFormat; dates use the fifth slot
            // and numbers the sixth.
            switch (eCargo.FieldID)
            {
                case (int)AbsenceExportFieldEnum.EmployeePositionId:
                    return ApplyFieldFormat(aec.PositionIdString, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.EmployeeWageNumber:
                    return ApplyFieldFormat(aec.EmployeeWageNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.FirmId:
                    return ApplyFieldFormat(aec.FirmId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.DepartmentId:
                    return ApplyFieldFormat(aec.DepartmentId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.DepartmentIdAlfa:
                    return ApplyFieldFormat(aec.DepartmentAlfaId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.StartDate:
                    // The application date format is written back into eCargo when FieldFormat is
                    // empty. Because this changes the shared format entry, later rows and any
                    // later use of the same setup see the filled-in format.
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(aec.StartDatestr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
                case (int)AbsenceExportFieldEnum.EndDate:
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(aec.EndDatestr, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
                case (int)AbsenceExportFieldEnum.WageType:
                    return ApplyFieldFormat(aec.Lonnart, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.ResultInHour:
                    // Hours are exported blank when percent handling is active (actual percentage
                    // or a percent column), the result option asks for empty hours at full
                    // absence, and the percentage is 100 or the MinValue special value. For
                    // example, 100 percent with HasPercentColumn set gives a padded empty field,
                    // while the same row with both flags false still exports its hours.
                    if ((useActualPercentage || percentColumnExists) &&
                        aec.ExportResultOption == ExportResultIn.ExportHoursEmptyIf100PercentAbsence &&
                        (aec.Percentage.IsEqualToWithinTolerance(100) || aec.Percentage.IsEqualToWithinTolerance(double.MinValue)))
                    {
                        return ApplyFieldFormat(string.Empty, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, string.Empty, null, null);
                    }

                    // For the Days result option, an empty string replaces FieldFormat in the
                    // sixth slot, so the value is not formatted with the configured number format.
                    return ApplyFieldFormat(aec.ResultInHours, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, aec.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.FieldFormat, null, null);

                case (int)AbsenceExportFieldEnum.NumberOfCalendarDays:
                    return ApplyFieldFormat(aec.CalendarDays, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.ResultInWorkingDay:
                    // Working days use the variant that replaces a blank value with zero, so an
                    // empty days value is written as zero instead of blank.
                    return ApplyFieldFormatReplaceBlankWithZero(aec.ResultInDays, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.Percentage:
                    // The percentage first goes through
                    // SetPercentageToBlankOr100BasedOnfieldFormat, so the special value MinValue
                    // becomes 100 unless the format is PercentFormatb.
                    double percentage = SetPercentageToBlankOr100BasedOnfieldFormat(eCargo.FieldFormat, aec.Percentage);
                    return ApplyFieldFormat(percentage, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, eCargo.FieldFormat, null, null);
                case (int)AbsenceExportFieldEnum.JobCategoryId:
                    return ApplyFieldFormat(aec.JobCategoryId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.EmployeePersonNumber:
                    // The person number ignores FieldFormat; only length, adjustment and fill
                    // apply.
                    return ApplyFieldFormat(aec.EmployeePersonNumber, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
                case (int)AbsenceExportFieldEnum.FreeText:
                    // For free text, FieldFormat selects which text GetFritekst returns instead of
                    // acting as a format.
                    return ApplyFieldFormat(aec.GetFritekst(eCargo.FieldFormat), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
                case (int)AbsenceExportFieldEnum.TransactionCounter:
                    return ApplyFieldFormat(aec.TransactionId.ToString(CultureInfo.CurrentCulture), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
                case (int)AbsenceExportFieldEnum.ExternalEmployeeId:
                    return ApplyFieldFormat(aec.ExternalEmployeeId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.FixedValue:
                    // A fixed value is FieldFormat itself, padded only in fixed format.
                    var fieldValue = eCargo.FieldFormat;
                    if (isFixedFormat)
                    {
                        fieldValue = ApplyFieldFormat(eCargo.FieldFormat, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, null, null);
                    }

                    return fieldValue;
                case (int)AbsenceExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    // Today's date is first turned into a string with the current culture's
                    // default pattern, then passed with the date format to ApplyFieldFormat.
                    return ApplyFieldFormat(DateTime.Today.ToString(), eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
                case (int)AbsenceExportFieldEnum.EmployeeDateOfBirth:
                    if (string.IsNullOrEmpty(eCargo.FieldFormat))
                    {
                        eCargo.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyFieldFormat(aec.EmployeeDateOfBirth, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, eCargo.FieldFormat, null, null, null);
                case (int)AbsenceExportFieldEnum.ExternalPositionId:
                    return ApplyFieldFormat(aec.ExternalPositionId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
                case (int)AbsenceExportFieldEnum.CorrelationId:
                    return ApplyFieldFormat(aec.CorrelationId, eCargo.FixedLength, eCargo.Adjustment, eCargo.FillCharacter, null, null, eCargo.FieldFormat, null);
            }

            // Reached for every ID without a case above; callers append nothing for null except
            // the separator.
            return null;
        }

        /// <summary>
        /// Returns formatted value corresponding to its column index for Absence Export of Transfer option for Xml data
        /// </summary>
        /// <param name="esc">ExportSetupCargo</param>
        /// <param name="eCargo">ExportSetupFormatCargo</param>
        /// <param name="cargo">AbsenceExportCargo</param>
        /// <param name="isPreview">Boolean value to check whether export can be previewed or not</param>
        /// <param name="rowNumber">integer value for rowNumber</param>
        /// <param name="percentColumnExists">Boolean to check whether there exists any column that deals with percentage or not</param>
        /// <param name="useActualPercentage">Boolean value to check whether it uses actual percentage or not</param>
        /// <returns>Formatted data of corresponding field</returns>
        public string GetFormattedValueForXmlAbsenceDataByFieldId(ExportSetupCargo esc, ExportSetupXMLFormatCargo eCargo, AbsenceExportCargo cargo, int rowNumber, bool isPreview = false, bool percentColumnExists = false, bool useActualPercentage = false)
        {
            // This is the XML counterpart of GetFormattedValueForAbsenceDataByFieldId. It uses
            // ApplyRowFieldFormat without padding and takes eCargo.Format instead of FieldFormat;
            // IDs without a case return null.
            switch (eCargo.FieldID)
            {
                case (int)AbsenceExportFieldEnum.EmployeePositionId:
                    return ApplyRowFieldFormat(cargo.PositionIdString, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.EmployeeWageNumber:
                    return ApplyRowFieldFormat(cargo.EmployeeWageNumber, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.FirmId:
                    return ApplyRowFieldFormat(cargo.FirmId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.DepartmentId:
                    return ApplyRowFieldFormat(cargo.DepartmentId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.DepartmentIdAlfa:
                    return ApplyRowFieldFormat(cargo.DepartmentAlfaId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.StartDate:
                    // Outside preview, a yearly-period export with a non-zero SumLevel returns
                    // null for the start date.
                    if (!isPreview && esc.ExportTransferOptionEnum == ExportSetupTransfer.YearlyPeriod && esc.SumLevel != 0)
                    {
                        return null; // sumnivå for eksport av tmlartkode pr maaned innenfor perioden
                    }

                    // An empty Format is replaced on the shared entry by the application date
                    // format, so later rows reuse it.
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(cargo.StartDatestr, eCargo.Format, null, null);
                case (int)AbsenceExportFieldEnum.EndDate:
                    // The same yearly-period rule applies to the end date, so start and end are
                    // omitted together.
                    if (!isPreview && esc.ExportTransferOptionEnum == ExportSetupTransfer.YearlyPeriod && esc.SumLevel != 0)
                    {
                        return null; // sumnivå for eksport av tmlartkode pr maaned innenfor perioden
                    }

                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    return ApplyRowFieldFormat(cargo.EndDatestr, eCargo.Format, null, null);
                case (int)AbsenceExportFieldEnum.WageType:
                    return ApplyRowFieldFormat(cargo.Lonnart, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.ResultInHour:
                    // The blank-hours rule matches the text export: percent handling active, empty
                    // hours requested at full absence, and a percentage of 100 or MinValue.
                    if ((useActualPercentage || percentColumnExists) &&
                         cargo.ExportResultOption == ExportResultIn.ExportHoursEmptyIf100PercentAbsence &&
                         (cargo.Percentage.IsEqualToWithinTolerance(100) || cargo.Percentage.IsEqualToWithinTolerance(double.MinValue)))
                    {
                        return ApplyRowFieldFormat(string.Empty, null, string.Empty, null);
                    }

                    // For the Days option, an empty format replaces eCargo.Format in the third
                    // argument.
                    return ApplyRowFieldFormat(cargo.ResultInHours, null, cargo.ExportResultOption == ExportResultIn.Days ? string.Empty : eCargo.Format, null);

                case (int)AbsenceExportFieldEnum.NumberOfCalendarDays:
                    return ApplyRowFieldFormat(cargo.CalendarDays, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.ResultInWorkingDay:
                    return ApplyRowFieldFormatResultInDaysReplaceBlankWithZero(cargo.ResultInDays, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.Percentage:
                    // Here MinValue always becomes 100, with no PercentFormatb exception as in the
                    // text export.
                    double percentage = cargo.Percentage;
                    if (cargo.Percentage.IsEqualToWithinTolerance(double.MinValue))
                    {
                        percentage = 100;
                    }
                    return ApplyRowFieldFormat(percentage, null, eCargo.Format, null);
                case (int)AbsenceExportFieldEnum.RowNumber:
                    // The XML row number uses the current culture, while the text framers use the
                    // invariant culture.
                    return ApplyRowFieldFormat(rowNumber.ToString(CultureInfo.CurrentCulture), null, null, null);
                case (int)AbsenceExportFieldEnum.JobCategoryId:
                    return ApplyRowFieldFormat(cargo.JobCategoryId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.FixedValue:
                    // A fixed value returns FieldValue as it is, with no formatting, unlike the
                    // text export, which uses FieldFormat.
                    return eCargo.FieldValue;
                case (int)AbsenceExportFieldEnum.EmployeePersonNumber:
                    // The person number goes through ApplyFieldFormat with int.MinValue as length,
                    // 0 as adjustment and "0" as fill, instead of ApplyRowFieldFormat like the
                    // other XML cases.
                    return ApplyFieldFormat(cargo.EmployeePersonNumber, int.MinValue, 0, "0", null, null, null, null);
                case (int)AbsenceExportFieldEnum.TransactionCounter:
                    return ApplyRowFieldFormat(cargo.TransactionId.ToString(CultureInfo.CurrentCulture), null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.FreeText:
                    // Format both selects the free text through GetFritekst and is passed on as
                    // the fourth argument.
                    return ApplyRowFieldFormat(cargo.GetFritekst(eCargo.Format), null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.ExternalEmployeeId:
                    return ApplyRowFieldFormat(cargo.ExternalEmployeeId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.CurrentDate:
                    if (string.IsNullOrEmpty(eCargo.Format))
                    {
                        eCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                    }

                    // Today's date is passed as a DateTime, not as a string as in the text export,
                    // together with the date format.
                    return ApplyRowFieldFormat(DateTime.Today, eCargo.Format, null, null);
                case (int)AbsenceExportFieldEnum.EmployeeDateOfBirth:
                    // The date of birth passes Format as both second and fourth argument; unlike
                    // the other date cases, an empty Format is not filled in with the application
                    // default.
                    return ApplyRowFieldFormat(cargo.EmployeeDateOfBirth, eCargo.Format, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.ExternalPositionId:
                    return ApplyRowFieldFormat(cargo.ExternalPositionId, null, null, eCargo.Format);
                case (int)AbsenceExportFieldEnum.CorrelationId:
                    return ApplyRowFieldFormat(cargo.CorrelationId, null, null, eCargo.Format);
            }

            // Unlisted IDs, including UserInput, fall through to null here.
            return null;
        }
    }
}
