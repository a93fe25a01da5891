/*
 * Formats single export field values and gathers the raw rows for each export setup type. Every
 * ApplyRowFieldFormat overload turns a sentinel minimum value into an empty string and then passes
 * the text to the string overload. That overload applies exactly one of a date, hour/percent or
 * substring format. RetrieveExportData chooses a retrieval path from the setup's type, and the
 * Swedish schema helpers at the end build the rows and their date ranges. The data methods use the
 * same transaction rule: they finalize the transaction helper only when the caller passed none, so
 * a caller's transaction stays open for the caller to close.
 */
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Beregning;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Calmeria.Service.Integration.Export
{
    public partial class ExportService : IntegrationBase
    {
        /// <summary>
        /// Formats a number held as text according to hourformat. The "F:" prefix and the
        /// HourFormat1, PercentFormat1, PercentFormat2, PercentFormatb and PercentFormatInteger
        /// constants each pick their own branch; any other value is read as a decimal pattern such
        /// as "0.00". Only the HourFormat1 branch and that fallback take a leading minus off the
        /// hour part and put it back at the end.
        /// </summary>
        private string ApplyHourFormat(string word, string hourformat)
        {
            Log.TraceEntry(word, hourformat);
            try
            {
                string result = "";
                string hour = "0";
                bool isNegative = false;
                // Minus-like characters are normalized first, so the '-' checks in the hour
                // branches can see a negative value.
                word = word.NormalizeMinusSign();

                // Replace these signs with decimalseparator
                char[] separators = (new List<char>() { '.', ':', ',' }).ToArray();
                // The decimal separator of _cultureInfo is used to rebuild numbers before they are
                // parsed, and in the fallback branch it is the character that gets replaced in the
                // output.
                char usedDecSeparator = Convert.ToChar(_cultureInfo.NumberFormat.NumberDecimalSeparator);
                // The percent branches parse with a separator taken from the input: a comma if the
                // word has one, else a dot, else the culture's separator. For example, "12,5"
                // parses as 12.5 whatever the culture is.
                string decSeparator = word.Contains(",") ? "," : word.Contains(".") ? "." : usedDecSeparator.ToString();
                if (Array.IndexOf(separators, usedDecSeparator) == -1)
                {
                    int arrIndex = separators.Length;
                    separators.SetValue(usedDecSeparator, arrIndex);
                }

                // After "F:", the text is split on ":|". The first part is a .NET numeric format
                // string, and an optional second part holding "!%" asks for the percent sign to be
                // removed.
                if (hourformat.Trim().StartsWith("F:"))
                {
                    //Format used specifically for Web Report Export
                    string[] hourformatAddition = hourformat.Trim().Substring(2).Split(new[] { ":|" }, StringSplitOptions.None);

                    double productionTime;
                    if (word.Contains(":"))
                    {
                        // A value containing ':' is converted by
                        // DataHelper.KonverterTidString2Double100Deler rather than parsed
                        // directly.
                        productionTime = DataHelper.KonverterTidString2Double100Deler(word, ":");
                    }
                    else
                    {
                        // The TryParse result is ignored, so text that cannot be parsed formats as
                        // 0 instead of throwing.
                        Double.TryParse(word, out productionTime);
                    }
                    // With a format such as "0%", .NET multiplies by 100 and adds the culture's
                    // percent symbol, so 0.5 becomes "50%". With "!%" in the second part, that
                    // result becomes "50".
                    result = productionTime.ToString(hourformatAddition[0]);

                    if (hourformatAddition.Count() > 1)
                    {
                        if (hourformatAddition[1].Contains("!%"))
                        {
                            result = result.Replace("%", "");
                        }
                    }
                }
                else if (hourformat == HourFormat1)
                {
                    // Only the first two parts of the split are used, so a third part such as
                    // seconds in "8:00:00" is dropped.
                    string[] splitWord = word.Split(separators);
                    string initialHourValue = splitWord[0];

                    // Handle negative values correctly as cleaning will fail for -8:0:0
                    if (initialHourValue.IndexOf('-') >= 0)
                    {
                        isNegative = true;
                        initialHourValue = initialHourValue.Replace("-", string.Empty);
                    }

                    // A value with no separator is treated as whole hours, so "8" is read as 8.00.
                    string finalMinuteValue = "00";
                    if (splitWord.Length > 1)
                    {
                        finalMinuteValue = splitWord[1];
                    }

                    // The minute digits are joined to the hour as decimal digits; they are not
                    // converted to fractions of an hour. If the parser reads "7" + separator +
                    // "30" as 7.30, the result is 7.30 × 100 = 730.
                    result = (Math.Round(Convert.ToDecimal(StringParser.KonverterTilTall(initialHourValue + usedDecSeparator.ToString() + finalMinuteValue)) * 100)).ToString();
                }
                else if (hourformat == PercentFormat1)
                {
                    // Empty input gives an empty field, and no parsing is tried.
                    if (String.IsNullOrEmpty(word))
                    {
                        result = "";
                    }
                    else
                    {
                        // Convert.ToDecimal throws a FormatException on text that is not numeric;
                        // the catch below logs it and rethrows it.
                        decimal percent = Convert.ToDecimal(word, new NumberFormatInfo { NumberDecimalSeparator = decSeparator });

                        // Both 0 and 100 come out as "00" in this two-digit form.
                        if ((percent == 0) || (percent == 100))
                        {
                            result = "00";
                        }
                        else if (percent > 0 && percent <= 9)
                        {
                            // Values up to 9 are rounded up and given a leading zero, so 4.2
                            // becomes "05" and 9 becomes "09".
                            result = "0" + Math.Ceiling(percent);
                        }
                        else if (percent > 9 && percent < 100)
                        {
                            // Values above 9 are rounded up, so 9.1 becomes "10". Values from
                            // 99.01 to 99.99 round up to "100", which is three characters. Values
                            // outside 0 to 100 match no case and leave the result empty.
                            result = Math.Ceiling(percent).ToString();
                        }
                    }
                }
                else if (hourformat == PercentFormat2)
                {
                    if (String.IsNullOrEmpty(word))
                    {
                        result = "";
                    }
                    else
                    {
                        // Like PercentFormat1, empty input gives an empty field.
                        double percent = Convert.ToDouble(word, new NumberFormatInfo { NumberDecimalSeparator = decSeparator });

                        // Values are capped at "100". Otherwise the value is rounded up and
                        // left-padded to three digits, so 7.2 becomes "008" and 55 becomes "055".
                        result = percent > 100 ? "100" : Math.Ceiling(percent).ToString().PadLeft(3, '0').Substring(0, 3);
                    }
                }
                else if (hourformat == PercentFormatb)
                {
                    if (String.IsNullOrEmpty(word))
                    {
                        result = "";
                    }
                    else
                    {
                        decimal percent = Convert.ToDecimal(word, new NumberFormatInfo { NumberDecimalSeparator = decSeparator });

                        // The value is scaled by 100 and rounded up, then formatted with the
                        // HourFormat1 constant used as a numeric format string; 0.123 becomes 13
                        // before formatting. Exactly 0 skips the format and gives "0".
                        result = percent == 0 ? "0" : Math.Ceiling(percent * 100).ToString(HourFormat1);
                    }
                }
                else if (hourformat == PercentFormatInteger)
                {
                    if (String.IsNullOrEmpty(word))
                    {
                        result = "";
                    }
                    else
                    {
                        decimal number = Convert.ToDecimal(word, new NumberFormatInfo { NumberDecimalSeparator = decSeparator });

                        // Rounds toward positive infinity before truncating to int, so 3.1 gives
                        // "4" and -3.9 gives "-3".
                        result = ((int)Math.Ceiling(number)).ToString();
                    }
                }
                else
                {
                    // The fallback branch treats hourformat as a decimal pattern and pads or
                    // rounds the fractional digits to the number of digits the pattern shows after
                    // its separator.
                    string[] splitWord = word.Split(separators);
                    string initialHourValue = splitWord[0];
                    string finalMinuteValue = "";

                    // Handle negative values correctly as cleaning will fail for -8:0:0
                    if (initialHourValue.IndexOf('-') >= 0)
                    {
                        isNegative = true;
                        initialHourValue = initialHourValue.Replace("-", string.Empty);
                    }

                    if (splitWord.Length > 1)
                    {
                        finalMinuteValue = splitWord[1];
                    }

                    int numElements = finalMinuteValue.Length;
                    // With no separator in hourformat, four fractional digits are produced.
                    int finalCount = 4;
                    if (hourformat.Split(separators).Length > 1)
                    {
                        finalCount = hourformat.Split(separators)[1].Length;
                    }

                    // Fewer digits than needed are padded with zeros on the right, so "7.5" with
                    // format "0.00" becomes "7.50".
                    if (numElements <= finalCount)
                    {
                        for (int count = numElements; count < finalCount; count++)
                        {
                            finalMinuteValue += "0";
                        }
                    }
                    else
                    {
                        // Too many digits are rebuilt as "0.<digits>" and rounded to finalCount
                        // places. decimal.Round rounds half to even, so "0.125" gives 0.12.
                        finalMinuteValue = "0" + usedDecSeparator.ToString() + finalMinuteValue;
                        string roundedValue = decimal.Round((decimal)StringParser.KonverterTilTall(finalMinuteValue), finalCount).ToString();
                        string[] ts = roundedValue.Split(separators);
                        // If rounding carries into the whole part, it becomes hour. For example,
                        // "7.996" with "0.00" rounds 0.996 to 1.00, which gives hour "1" and
                        // fraction "00"; the carry step below then makes this "8.00".
                        if (ts.Length > 1)
                        {
                            hour = ts[0];
                            finalMinuteValue = ts[1];

                            if (finalMinuteValue.Length <= finalCount)
                            {
                                for (int count = finalMinuteValue.Length; count < finalCount; count++)
                                {
                                    finalMinuteValue += "0";
                                }
                            }

                            finalMinuteValue = finalMinuteValue.Substring(0, finalCount);
                        }
                        else
                        {
                            // When the rounded text has no separator, it is padded, or cut to
                            // finalCount digits, and hour stays "0".
                            if (roundedValue.Length <= finalCount)
                            {
                                for (int count = roundedValue.Length; count < finalCount; count++)
                                {
                                    roundedValue += "0";
                                }
                            }
                            finalMinuteValue = roundedValue.Substring(0, finalCount);
                        }
                    }

                    // The carry is added only when both hour parts parse as integers; otherwise
                    // the original hour text is kept.
                    int finalHour = 0;
                    if (Int32.TryParse(hour, out finalHour))
                    {
                        int initHour = 0;
                        if (Int32.TryParse(initialHourValue, out initHour))
                        {
                            initialHourValue = (initHour + finalHour).ToString();
                        }
                    }

                    string timeSeparator = usedDecSeparator.ToString();
                    string concat = initialHourValue + timeSeparator + finalMinuteValue;
                    // The output decimal mark follows the format string: a comma if hourformat
                    // contains one, otherwise a dot, whatever the culture uses.
                    if (hourformat.Contains(","))
                    {
                        result = concat.Replace('.', ',');
                    }
                    else
                    {
                        result = concat.Replace(usedDecSeparator, '.');
                    }
                }

                // The minus removed earlier is put back here, so "-7.5" with "0.00" becomes
                // "-7.50".
                if (isNegative)
                {
                    result = "-" + result;
                }

                return result.NormalizeMinusSign();
            }
            catch (Exception e)
            {
                // The failing input is added to the error log, and the exception is rethrown for
                // the caller to handle.
                Logingformat("", "Error occured while applying hour format settings to export data" + word, TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                Log.TraceExit();
            }
        }
        /// <summary>
        /// Double.MinValue, checked within a tolerance, marks a missing value and becomes an empty
        /// field.
        /// </summary>
        private string ConvertDoubleToString(double word)
        { return word.IsEqualToWithinTolerance(Double.MinValue) ? "" : word.ToString(); }
        /// <summary>
        /// Int64.MinValue marks a missing value and becomes an empty field.
        /// </summary>
        private string ConvertLongToString(long word)
        { return word == Int64.MinValue ? "" : word.ToString(); }
        /// <summary>
        /// Int32.MinValue marks a missing value and becomes an empty field.
        /// </summary>
        private string ConvertIntToString(int word)
        { return word == Int32.MinValue ? "" : word.ToString(); }
        /// <summary>
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID() marks a missing date. Any other date is
        /// turned into text with the current culture before formatting.
        /// </summary>
        private string ConvertDateTimeToString(DateTime word)
        { return word == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? "" : word.ToString(); }
        private string ConvertNullableDateTimeToString(DateTime? word)
        { return word == null ? "" : word.Value.ToString(); }

        /// <summary>
        /// Each typed overload first maps its sentinel value to "" and then uses the string
        /// overload, so a missing value reaches the format code as empty text.
        /// </summary>
        public string ApplyRowFieldFormat(double word, string dateformat = null, string hourformat = null, string subStringFormat = null) { return ApplyRowFieldFormat(ConvertDoubleToString(word), dateformat, hourformat, subStringFormat); }
        public string ApplyRowFieldFormat(int word, string dateformat = null, string hourformat = null, string subStringFormat = null) { return ApplyRowFieldFormat(ConvertIntToString(word), dateformat, hourformat, subStringFormat); }
        public string ApplyRowFieldFormat(long word, string dateformat = null, string hourformat = null, string subStringFormat = null) { return ApplyRowFieldFormat(ConvertLongToString(word), dateformat, hourformat, subStringFormat); }
        public string ApplyRowFieldFormat(DateTime word, string dateformat = null, string hourformat = null, string subStringFormat = null) { return ApplyRowFieldFormat(ConvertDateTimeToString(word), dateformat, hourformat, subStringFormat); }
        public string ApplyRowFieldFormat(DateTime? word, string dateformat = null, string hourformat = null, string subStringFormat = null) { return ApplyRowFieldFormat(ConvertNullableDateTimeToString(word), dateformat, hourformat, subStringFormat); }
        /// <summary>
        /// Any empty outcome is replaced with "0". This covers a Double.MinValue input, which
        /// becomes "" and then "0", and any format that returns an empty string.
        /// </summary>
        public string ApplyRowFieldFormatResultInDaysReplaceBlankWithZero(double result, string dateformat = null, string hourformat = null, string format = null)
        {
            string formattedResult = ApplyRowFieldFormat(result, dateformat, hourformat, format);
            return string.IsNullOrEmpty(formattedResult) ? "0" : formattedResult;
        }

        /// <summary>
        /// Only one format is applied. A non-empty dateformat takes precedence over hourformat, and
        /// hourformat over subStringFormat; with none of them set, the text passes through
        /// unchanged apart from minus normalization.
        /// </summary>
        public string ApplyRowFieldFormat(string word, string dateformat = null, string hourformat = null, string subStringFormat = null)
        {
            Log.TraceEntry(word, dateformat, hourformat, subStringFormat);
            try
            {
                string result;
                if (!String.IsNullOrEmpty(dateformat))
                {
                    result = ApplyDateFormat(word, dateformat);
                }
                else if (!String.IsNullOrEmpty(hourformat))
                {
                    result = ApplyHourFormat(word, hourformat);
                }
                else if (!String.IsNullOrEmpty(subStringFormat))
                {
                    result = ApplySubstringFormat(word, subStringFormat);
                }
                else
                {
                    result = word;
                }

                return result.NormalizeMinusSign();
            }
            catch (Exception e)
            {
                Logingformat("", "Error occured while applying XML format settings to export data" + word, TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                Log.TraceExit();
            }
        }

        /// <summary>
        /// Returns a list whose element type depends on esc.SetupType, so callers must cast the
        /// object to match. positionIdList is an output: it is filled for types A and S, and it is
        /// filled again when approved or transferred marking is requested.
        /// </summary>
        private object RetrieveExportData(ManualExportCargo mec, ExportSetupCargo esc, ref List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, positionIdList, transaction);

            // GetTransactionObject is given the caller's transaction, and the helper is finalized
            // below only when that argument was null.
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            object result = null;

            // Ansattmappning - Visma User Defined Columns: bruks bara för aktiva anställningar.  WageType 4 = Other
            // so if it's not the Ansattmappning setup then never mind WageType.
            if (esc.WageType == 4)
            {
                // WageType 4 is kept only for setup type F. This changes the caller's
                // ExportSetupCargo, so the reset to 1 is still in effect after the call returns.
                if (esc.SetupType != ExportTypeEnum.F.ToString())
                {
                    esc.WageType = 1;
                }
            }

            // Enum.Parse is case-sensitive here and throws on a SetupType that matches no member.
            // That call is outside the try, so the error logging below does not run for it.
            ExportTypeEnum exportType = (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), esc.SetupType);
            try
            {
                switch (exportType)
                {
                    case ExportTypeEnum.F:
                        Logingformat("", "Absence Export Data Retrieval...", TraceLogManager.LoggingLevelsEnum.DEBUG);
                        // Setup type F produces a List<AbsenceExportCargo>.
                        result = RetrieveAbsenceExportList(mec, esc, th);
                        break;
                    case ExportTypeEnum.L:
                    case ExportTypeEnum.P:
                    case ExportTypeEnum.C:
                        Logingformat("", "Various Export Data Retrieval...", TraceLogManager.LoggingLevelsEnum.DEBUG);
                        // Setup types L, P and C share one retrieval path that produces a
                        // List<VariousExportCargo>.
                        List<VariousExportCargo> list = RetrieveVariousExportList(mec, esc, th);

                        // Sorting logic
                        if (esc.SetupSorting.Count > 0)
                        {
                            // dynamic queri operation only

                            list = list
                            .AsQueryable()
                            .OrderBy(
                            string.Join(
                                ", ",
                                esc.SetupSorting
                                    .OrderBy(x => x.SortOrder)
                                    .Select(setupSort => new { setupSort, sortOrder = setupSort.SortType == 0 ? "ASC" : "DESC" })
                                    .Select(a => new { a.setupSort, a.sortOrder, sortField = IntegrationFormatsConstants.MapExportSortingToVarious[(ExportSetupSortingCriteriaEnum)a.setupSort.Criteria] })
                                    .Select(a => a.sortField + " " + a.sortOrder).ToArray()))
                            .ToList();



                        }
                        // The dynamic LINQ sort string is built from SetupSorting ordered by
                        // SortOrder. SortType 0 means ascending and any other value descending,
                        // and each criterion is mapped to a field name, giving a string like
                        // "FieldA ASC, FieldB DESC". A criterion missing from
                        // MapExportSortingToVarious throws a KeyNotFoundException.
                        result = list;
                        break;
                    case ExportTypeEnum.A:
                        Logingformat("", "Schema time Export...", TraceLogManager.LoggingLevelsEnum.DEBUG);
                        // The selected employees are stored in the ref list so the caller can see
                        // them, and then used to load schema times for the date range.
                        positionIdList = RetrieveEmployeeIdForSelection(esc, mec, th);
                        result = RetrieveSchemalist(mec.Fromdate, mec.Todate, positionIdList, th);
                        break;
                    case ExportTypeEnum.S:
                        List<SweedishSchemaExportCargo> schemaTimeList = new List<SweedishSchemaExportCargo>();
                        Logingformat("", "Swedish Schema Export...", TraceLogManager.LoggingLevelsEnum.DEBUG);
                        positionIdList = RetrieveEmployeeIdForSelection(esc, mec, th);

                        // With no selected employees, the Swedish export returns an empty list,
                        // and none of the services are called.
                        if (positionIdList.Count > 0)
                        {
                            List<SchematimeExportCargo> schematimeExportList = RetrieveSchemalist(mec.Fromdate, mec.Todate, positionIdList, th);
                            SweedishSchemaExportService sweedishSchemaExportService = new SweedishSchemaExportService();
                            List<SweedishSchemaEmployeeDataCargo> employeeList = sweedishSchemaExportService.ListSweedishSchemaEmployeeDataCargo(positionIdList, mec.Fromdate, mec.Todate, th);
                            // The rows are generated from the schema times and employee data
                            // first, and then formatted according to the setup.
                            schemaTimeList = GenerateSwedishSchemaRecords(esc, mec, schematimeExportList, employeeList);
                            schemaTimeList = FormatSweedishExportCargoList(esc, schemaTimeList);
                        }
                        result = schemaTimeList;
                        break;
                    case ExportTypeEnum.H:
                        // This service is built with the ManualExportCargo and is given only the
                        // transaction helper.
                        SweedishSchemaExportService sweedishSchemaExportService2 = new SweedishSchemaExportService(mec);
                        result = sweedishSchemaExportService2.GetHogiaPersonSchemaCargo(th);
                        break;
                    default:
                        throw new NotSupportedException("Export type " + esc.SetupType + " is not supported in this method.");
                }

                // Free text is filled in for types F, C and L only. Type P uses the same retrieval
                // path as C and L but skips this step.
                if (exportType == ExportTypeEnum.F || exportType == ExportTypeEnum.C || exportType == ExportTypeEnum.L)
                {
                    PopulateFritekst(result as IEnumerable);
                }

                // package up employee id list (which is then marked as approved / transferred by the caller to this method.)
                if (esc.ApprovedMark || esc.TransferredMark)
                {
                    // The selection is read again here, and this replaces any list set by the A or
                    // S branch.
                    positionIdList = RetrieveEmployeeIdForSelection(esc, mec, th);
                }
            }
            catch (Exception exc)
            {
                Logingformat("", " Error occured while taking retrieving data in Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                // A transaction passed in by the caller is left open for the caller to finalize.
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Builds one row per calendar entry returned for the positions and date range. Entries
        /// whose schema number has no calculation schema are skipped, and no error is raised for
        /// them.
        /// </summary>
        public List<SchematimeExportCargo> RetrieveSchemalist(DateTime fromDate, DateTime toDate, List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, positionIdList, transaction);

            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            List<SchematimeExportCargo> list = new List<SchematimeExportCargo>();

            try
            {
                BeregningskjemaService beregningsskjemaService = new BeregningskjemaService();
                UtlaanService utlaanService = new UtlaanService();

                // All calculation schemas are loaded once, and each calendar entry's schema is
                // then looked up in memory.
                BeregningsskjemaListe beregningsskjemaListe = beregningsskjemaService.ListCalculationSchemas(th);
                List<AnsattAvvikKalenderCargo> schemesforPositions = utlaanService.ListSchemesForPositions(positionIdList, fromDate, toDate, th);
                BrukerService brukerService = new BrukerService();

                EmployeeAssignmentCargoDictionaryList employeeAssignmentCargoDictionaryList = brukerService.ListAnsatte(positionIdList, th);

                foreach (AnsattAvvikKalenderCargo avvikKalenderCargo in schemesforPositions)
                {
                    BeregningsskjemaCargo beregningsskjemaCargo = beregningsskjemaListe.GetSchema(avvikKalenderCargo.MSkjemaNr);

                    if (beregningsskjemaCargo is not null)
                    {
                        // The calculation times are queried again for each calendar entry, even
                        // when entries share a schema number.
                        List<CalculationTimesCargo> calculationTimesCargoList = beregningsskjemaService.ListCalculationTimesCargo(avvikKalenderCargo.MSkjemaNr, th);
                        // The employee assignment may be missing. In that case the
                        // null-conditional accesses leave the ID fields empty or at their default
                        // values.
                        EmployeeAssignmentCargo employeeAssignmentCargo = employeeAssignmentCargoDictionaryList.GetCargoByPositionId(avvikKalenderCargo.AnsattNr);

                        // TimeOfDay.ToString() gives "hh:mm:ss", so the Substring(0, 5) used below
                        // for Workhours keeps "hh:mm". A schema length of 8:30 gives "08:30".
                        string schemaWorkHours = System.Convert.ToString(beregningsskjemaCargo.SkjemaArbLengde.TimeOfDay);
                        SchematimeExportCargo exportCargo = new SchematimeExportCargo
                        {
                            Date = System.Convert.ToString(avvikKalenderCargo.Dato),
                            PositionId = System.Convert.ToString(avvikKalenderCargo.AnsattNr),
                            ExternalEmployeeId = System.Convert.ToString(employeeAssignmentCargo?.ExternalEmployeeId),
                            EmployeeSocialSecurityNumber = employeeAssignmentCargo?.SocialSecurityNumber == Int64.MinValue ? string.Empty : System.Convert.ToString(employeeAssignmentCargo?.SocialSecurityNumber),
                            EmployeeWageNumber = System.Convert.ToString(employeeAssignmentCargo?.SalaryId),
                            ExternalPositionId = employeeAssignmentCargo == null ? default : employeeAssignmentCargo.ExternalPositionId,
                            CorrelationId = employeeAssignmentCargo == null ? default : employeeAssignmentCargo.CorrelationId,
                            SchemaTimeDate = avvikKalenderCargo.Dato,
                            SchemaTimeWorkHours = beregningsskjemaCargo.SkjemaArbLengde.TimeOfDay,
                            MSkjemaNr = beregningsskjemaCargo.SkjemaNr,
                            FromTime = calculationTimesCargoList
                            .SingleOrDefault(x => x.TimeTypeNr == 100)?
                            .CalculationTimeFromTime.ToString("HHmm") ?? "0000",
                            ToTime = (calculationTimesCargoList
                            .SingleOrDefault(x => x.TimeTypeNr == 100)?
                            .CalculationTimeFromTime
                            .AddHours(beregningsskjemaCargo.SkjemaArbLengde.Hour)
                            .AddMinutes(beregningsskjemaCargo.SkjemaArbLengde.Minute)
                            .ToString("HHmm") ?? new DateTime(2000, 01, 01, 00, 00, 00)
                            .AddHours(beregningsskjemaCargo.SkjemaArbLengde.Hour)
                            .AddMinutes(beregningsskjemaCargo.SkjemaArbLengde.Minute)
                            .ToString("HHmm")),
                            Workhours = schemaWorkHours.Substring(0, 5),
                            ExportName = beregningsskjemaCargo.SchemaTypeCode
                        };

                        // FromTime comes from the single time entry with TimeTypeNr 100, and is
                        // "0000" if there is none. SingleOrDefault throws if more than one such
                        // entry exists. ToTime adds the schema length to FromTime, or to midnight
                        // when there is no such entry, and wraps past midnight: 22:00 plus 8:30
                        // gives "0630".
                        list.Add(exportCargo);
                    }
                }
            }
            catch (Exception exc)
            {
                Logingformat("", " Error occured while taking retrieving data in SchemaTime Export ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(list);
            return list;
        }

        private List<VariousExportCargo> RetrieveVariousExportList(ManualExportCargo mec, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            List<VariousExportCargo> result;
            try
            {
                VariousExportService variousExportService = new VariousExportService();
                // SumLevel 1 selects the per-day list, and every other value selects the
                // per-period list.
                result = (esc.SumLevel == 1 ? variousExportService.ListVariousExportListPerDay(mec, esc, th) : variousExportService.ListVariousExportListPerPeriod(mec, esc, th));
            }
            catch (Exception exc)
            {
                Logingformat("", " Error occured while retrieving data for various Export ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        private List<AbsenceExportCargo> RetrieveAbsenceExportList(ManualExportCargo mec, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);

            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            List<AbsenceExportCargo> result;
            try
            {
                AbsenceExportService absenceExportService = new AbsenceExportService();
                result = absenceExportService.ListAbsenceExportList(-1, esc, mec, th);
            }
            catch (Exception exc)
            {
                Logingformat("", " Error occured while retrieving data for absence Export ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(exc);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Builds one Swedish schema row for an employee and date range. StartDate and EndDate use
        /// the yyMMdd pattern. Period is made from the last digit of the current year followed by
        /// the current two-digit month, so it depends on the day the export runs and not on the
        /// row's dates. Filler is four spaces.
        /// </summary>
        private SweedishSchemaExportCargo CreateSweedishSchemaExportCargo(SweedishSchemaEmployeeDataCargo cargo, DateTime rowStartDate, DateTime rowEndDate)
        {
            Log.TraceEntry(cargo, rowStartDate, rowEndDate);

            SweedishSchemaExportCargo result =
                new SweedishSchemaExportCargo
                {
                    EmployeeID = cargo.AnsattNr.ToString(),
                    FirmID = cargo.FirmNr.ToString(),
                    Filler = "    ",
                    Period = System.DateTime.Today.Year.ToString().Substring(3, 1) + System.DateTime.Today.ToString("MM"),
                    TransactionType = SwedishTransactiontypeValue,
                    StartDate =
                        (
                        rowStartDate.Year.ToString().Substring(2, 2)
                        + rowStartDate.ToString("MM")
                        + rowStartDate.Day.ToString().PadLeft(2, '0')
                        ),
                    EndDate =
                        (
                        rowEndDate.Year.ToString().Substring(2, 2)
                        + rowEndDate.ToString("MM")
                        + rowEndDate.Day.ToString().PadLeft(2, '0')
                        )
                };

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Chooses the end date of a row that starts at rowStartDate. Step one caps the end at
        /// mec.Todate. Step two cuts it at the end of the start month if that month end lies within
        /// the row and the capped end is still before Todate. Step three uses the employee's end
        /// date if that date falls before rowEndDate. For example, a row from the 10th of one month
        /// to the 20th of the next, with Todate later than both, ends on the last day of the first
        /// month.
        /// </summary>
        private DateTime ComputeRowEndDate(DateTime rowStartDate, DateTime rowEndDate, ManualExportCargo mec, SweedishSchemaEmployeeDataCargo cargo, ref bool employeeEndDateMet)
        {
            Log.TraceEntry(rowStartDate, rowEndDate, mec, cargo, employeeEndDateMet);

            DateTime newEndDate = rowEndDate;

            if (rowEndDate > mec.Todate)
            {
                newEndDate = mec.Todate;
            }

            int daysInMonth = DatoHelper.GetLastDayOfMonth(rowStartDate.Year, rowStartDate.Month);

            DateTime endMonthChange = new DateTime(rowStartDate.Year, rowStartDate.Month, daysInMonth);

            if (
                rowStartDate.CompareTo(endMonthChange) <= 0
                &&
                endMonthChange.CompareTo(rowEndDate) <= 0
                &&
                newEndDate < mec.Todate
                )
            {
                newEndDate = new DateTime(rowStartDate.Year, rowStartDate.Month, daysInMonth);
            }

            // The employee end date check runs last, so it overrides the month-end cut. When it
            // applies, employeeEndDateMet is set to true. The flag is never set back to false
            // here, so once it is true it stays true for the caller.
            if (cargo.EmployeeEndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                if (cargo.EmployeeEndDate.CompareTo(rowEndDate) < 0)
                {
                    employeeEndDateMet = true;
                    newEndDate = cargo.EmployeeEndDate;
                }
            }

            Log.TraceExit(newEndDate);
            return newEndDate;
        }

        /// <summary>
        /// An employee counts as active on the end date itself, and is inactive only on dates
        /// strictly after it. An end date equal to the DATETIME_MINVALUE_FOR_WINTID sentinel means
        /// the employment has no end, so the result is always true.
        /// </summary>
        private bool IsEmployeeStillActiveOnDate(DateTime newRowStartDate, SweedishSchemaEmployeeDataCargo cargo)
        {
            Log.TraceEntry(newRowStartDate, cargo);
            bool isActiveOnDate = true;

            if (cargo.EmployeeEndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && (newRowStartDate.CompareTo(cargo.EmployeeEndDate) > 0))
            {
                isActiveOnDate = false;
            }

            Log.TraceExit(isActiveOnDate);
            return isActiveOnDate;
        }
    }
}
