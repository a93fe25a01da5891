/*
 * Reads export rows from the repository for L (mustering), C (cost center) and P (production)
 * setups, either per day or per period, and optionally narrowed by an ansattNr. Each public
 * overload passes a null transaction to its internal twin. That twin gets a transaction object,
 * picks the query by setup type, then runs AttachCountryCodeValues and
 * SetResultInHoursDaysOrBlank, which both change the fetched rows in place. Cost center queries
 * first get a depth from FindMaxCostCenterLevelInExport, and production per-period queries first
 * get two SQL fragments from IdentifyDynamicSQLPart. Failures inside the try blocks are logged and
 * rethrown, and a transaction is aborted and finalized only where no transaction was passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// Fetches export rows for Mustering, Costcenter and Production setups, then fills country
    /// codes and sets the result to hours, days or blank.
    /// </summary>
    public class VariousExportService : AbstractService
    {
        #region Fields

        /// <summary>
        /// One static logger shared by all instances, so the static helpers below can trace entry
        /// and exit too.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(VariousExportService));
        /// <summary>
        /// Repository behind every query in this class, set once by a constructor and never
        /// replaced afterwards.
        /// </summary>
        private readonly VariousExportSqlDb _db;
        /// <summary>
        /// Used only to write the fixed error messages in the catch blocks before the exception is
        /// rethrown.
        /// </summary>
        private readonly IntegrationBase _integrationBase = new IntegrationBase();

        #endregion

        #region Constructors
        /// <summary>
        /// Builds its own repository; the overload below accepts one from the caller instead.
        /// </summary>
        public VariousExportService()
        {
            Log.TraceEntry();
            _db = new VariousExportSqlDb();
            Log.TraceExit();
        }

        /// <summary>
        /// The argument is stored without a null check, so a null repository only fails at the
        /// first query.
        /// </summary>
        public VariousExportService(VariousExportSqlDb dbRepository)
        {
            Log.TraceEntry(dbRepository);
            _db = dbRepository;
            Log.TraceExit();
        }

        #endregion Constructors

        /// <summary>
        /// Passing null makes the internal overload treat the transaction as its own, so it aborts
        /// on failure and finalizes at the end.
        /// </summary>
        public List<VariousExportCargo> ListVariousExportListPerDay(ManualExportCargo mec, ExportSetupCargo esc)
        {
            return ListVariousExportListPerDay(mec, esc, null);
        }

        /// <summary>
        /// When no transaction is passed, this method owns one: it aborts on failure and finalizes
        /// it in every case.
        /// </summary>
        internal List<VariousExportCargo> ListVariousExportListPerDay(ManualExportCargo mec, ExportSetupCargo esc,
                                                                      ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);
            // All queries in this call run on dt, and the later null checks on transaction decide
            // whether this method must close it.
            var dt = DataHelper.GetTransactionObject(transaction);
            // Starts as null, so it stays null if SetupType matches none of the three strings.
            List<VariousExportCargo> rows = null;

            try
            {
                // SetupType is compared as a string; any other type leaves the list null and the
                // following steps throw on it.
                if (esc.SetupType == ExportTypeEnum.L.ToString()) //Mustering Export
                {
                    rows = _db.ListMusteringVariousExportDataPerDay(mec, esc, dt);
                }

                else if (esc.SetupType == ExportTypeEnum.C.ToString()) //Cost Center export
                {
                    // The depth is computed from the setup's own field lists and tells the cost
                    // center query how many levels to return.
                    int maxCostCenterLevel = FindMaxCostCenterLevelInExport(esc);
                    rows = _db.ListCostCenterVariousExportDataPerDay(mec, esc, maxCostCenterLevel, dt);
                }

                else if (esc.SetupType == ExportTypeEnum.P.ToString()) //Production Export
                {
                    // The registration-based query is chosen by the setup flag instead of the
                    // aggregated daily data.
                    rows = esc.ExportFromRegistrations ? _db.ListProductionVariousExportDataPerDayUsingRegistrations(mec, esc, dt) : _db.ListProductionVariousExportDataPerDay(mec, esc, dt);
                }

                // Country codes are attached before the result conversion; both steps change the
                // rows in place rather than returning new ones.
                AttachCountryCodeValues(mec, esc, rows, transaction);
                SetResultInHoursDaysOrBlank(rows);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // The message is fixed and has no detail from the exception; that detail goes only
                // to the trace log on the line above.
                _integrationBase.Logingformat(string.Empty, "Error while retrieving the various export data .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // Only a transaction created here is aborted; a caller's transaction is left for
                // the caller to handle.
                if (transaction == null) dt.Abort();
                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers see the real source of the error.
                throw;
            }
            finally
            {
                // Runs after success and after the abort above alike, so a transaction owned here
                // is always finalized exactly once.
                if (transaction == null) dt.FinalizeTransaction();
            }

            Log.TraceExit(rows);
            return rows;
        }

        /// <summary>
        /// Same flow as the per-day overload above, but ansattNr is passed to every query to narrow
        /// the rows.
        /// </summary>
        public List<VariousExportCargo> ListVariousExportListPerDay(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc)
        {
            return ListVariousExportListPerDay(ansattNr, mec, esc, null);
        }

        internal List<VariousExportCargo> ListVariousExportListPerDay(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc,
                                                                      ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, mec, esc, transaction);
            var dt = DataHelper.GetTransactionObject(transaction);
            // Not initialized, which compiles because every path of the switch either assigns it
            // or throws.
            List<VariousExportCargo> rows;

            // Enum.Parse throws outside the try for an unknown SetupType, so that failure is not
            // logged here and the transaction is not aborted.
            var exportType = (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), esc.SetupType);
            try
            {
                // Unlike the string comparisons in the overload above, this switch on the parsed
                // enum rejects unknown types with a clear exception.
                switch (exportType)
                {
                    case ExportTypeEnum.L: //Mustering Export 
                        rows = _db.ListMusteringVariousExportDataPerDay(ansattNr, mec, esc, dt);
                        break;

                    case ExportTypeEnum.C: //Cost Center export 
                        int maxCostCenterLevel = FindMaxCostCenterLevelInExport(esc);
                        rows = _db.ListCostCenterVariousExportDataPerDay(ansattNr, mec, esc, maxCostCenterLevel, dt);
                        break;

                    case ExportTypeEnum.P: //Production Export 
                        // Note the argument order: the registrations query takes ansattNr last,
                        // while the aggregated query takes it first.
                        rows = esc.ExportFromRegistrations ? _db.ListProductionVariousExportDataPerDayUsingRegistrations(mec, esc, dt, ansattNr) : _db.ListProductionVariousExportDataPerDay(ansattNr, mec, esc, dt);
                        break;

                    default:
                        // Enum.Parse also accepts a numeric string such as "7", which yields a
                        // value that is not L, C or P and ends up here, inside the try, so it is
                        // logged and the owned transaction aborted.
                        throw new NotSupportedException("ListVariousExportListPerDay only supports exports of type L C and P, but was passed " + esc.SetupType);
                }

                AttachCountryCodeValues(mec, esc, rows, transaction);
                SetResultInHoursDaysOrBlank(rows);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                _integrationBase.Logingformat(string.Empty, "Error while retrieving the various export data .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null) dt.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) dt.FinalizeTransaction();
            }

            Log.TraceExit(rows);
            return rows;
        }

        /// <summary>
        /// Per-period twin of the per-day entry point; the null transaction again makes the
        /// internal overload own its transaction.
        /// </summary>
        public List<VariousExportCargo> ListVariousExportListPerPeriod(ManualExportCargo mec, ExportSetupCargo esc)
        {
            return ListVariousExportListPerPeriod(mec, esc, null);
        }

        internal List<VariousExportCargo> ListVariousExportListPerPeriod(ManualExportCargo mec, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);
            var dt = DataHelper.GetTransactionObject(transaction);
            List<VariousExportCargo> rows = null;
            try
            {
                // The == on strings is case-sensitive and ordinal, so a SetupType of "l" matches
                // no branch and rows stays null.
                if (esc.SetupType == ExportTypeEnum.L.ToString()) //Mustering Export
                {
                    rows = _db.ListMusteringVariousExportDataPerPeriod(mec, esc, dt);
                }

                else if (esc.SetupType == ExportTypeEnum.C.ToString()) //Cost Center export
                {
                    // Same depth calculation as in the per-day query, since both read the same
                    // setup lists.
                    int maxCostCenterLevel = FindMaxCostCenterLevelInExport(esc);
                    rows = _db.ListCostCenterVariousExportDataPerPeriod(mec, esc, maxCostCenterLevel, dt);
                }

                else if (esc.SetupType == ExportTypeEnum.P.ToString()) //Production Export
                {
                    // Index 0 holds the select-list part and index 1 the extra grouping columns,
                    // both built from the setup's fields.
                    List<string> dynamicSqlStatementsAsList = IdentifyDynamicSQLPart(esc, dt);
                    // Passing dt rather than transaction means IdentifyDynamicSQLPart gets a
                    // non-null transaction and leaves aborting and finalizing to this method.
                    rows = _db.ListProductionVariousExportDataPerPeriod(mec, esc, dynamicSqlStatementsAsList[0],
                                                                        dynamicSqlStatementsAsList[1], dt);
                }

                // Only the production branch needs SQL fragments; mustering and cost center period
                // queries take the setup as is.
                AttachCountryCodeValues(mec, esc, rows, transaction);
                SetResultInHoursDaysOrBlank(rows);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                _integrationBase.Logingformat(string.Empty, "Error while retrieving the various export data .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null) dt.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) dt.FinalizeTransaction();
            }

            Log.TraceExit(rows);
            return rows;
        }

        /// <summary>
        /// Per-period entry point narrowed by ansattNr, which starts with its own transaction
        /// through the null argument.
        /// </summary>
        public List<VariousExportCargo> ListVariousExportListPerPeriod(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc)
        {
            return ListVariousExportListPerPeriod(ansattNr, mec, esc, null);
        }


        internal List<VariousExportCargo> ListVariousExportListPerPeriod(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc,
                                                                         ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, mec, esc, transaction);
            var dt = DataHelper.GetTransactionObject(transaction);
            List<VariousExportCargo> rows = null;

            // Parsed before the try as in the per-day ansattNr overload, so a name that is not a
            // member of the enum throws unlogged and leaves an owned transaction unaborted.
            var exportType = (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), esc.SetupType);
            try
            {
                switch (exportType)
                {
                    case ExportTypeEnum.L: //Mustering Export 
                        rows = _db.ListMusteringVariousExportDataPerPeriod(ansattNr, mec, esc, dt);
                        break;

                    case ExportTypeEnum.C: //Cost Center export 
                        int maxCostCenterLevel = FindMaxCostCenterLevelInExport(esc);
                        rows = _db.ListCostCenterVariousExportDataPerPeriod(ansattNr, mec, esc, maxCostCenterLevel, dt);
                        break;

                    case ExportTypeEnum.P: //Production Export 
                        // Both fragments are built on the same dt, so the setup field lists are
                        // read inside the same transaction as the period query.
                        List<string> dynamicSqlStatementsAsList = IdentifyDynamicSQLPart(esc, dt);
                        rows = _db.ListProductionVariousExportDataPerPeriod(ansattNr, mec, esc, dynamicSqlStatementsAsList[0],
                            dynamicSqlStatementsAsList[1], dt);
                        break;

                    default:
                        // Reached for numeric strings or enum members other than L, C and P; being
                        // inside the try, it is logged and an owned transaction is aborted.
                        throw new NotSupportedException("ListVariousExportListPerPeriod only supports Export types L, C and P but was passed " + esc.SetupType);
                }

                // Runs only when the switch assigned rows, because every other path has already
                // thrown.
                AttachCountryCodeValues(mec, esc, rows, transaction);
                SetResultInHoursDaysOrBlank(rows);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                _integrationBase.Logingformat(string.Empty, "Error while retrieving the various export data .", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // A transaction supplied by the caller is never aborted here; the caller decides
                // what happens to it after the rethrow.
                if (transaction == null) dt.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) dt.FinalizeTransaction();
            }

            Log.TraceExit(rows);
            return rows;
        }

        /// <summary>
        /// Returns at least 1; field ids 11 to 15 raise the level to 1 to 5, for example fields 11
        /// and 13 give 3.
        /// </summary>
        public static int FindMaxCostCenterLevelInExport(ExportSetupCargo esc)
        {
            Log.TraceEntry(esc);
            // Starting at 1 means a setup with none of fields 11 to 15 still asks for one cost
            // center level.
            var maxCostCenterLevel = 1;

            // GetHashCode on an enum returns its underlying int value, so this compares the format
            // number.
            if (esc.Format == ExportSetupFormatEnum.XML.GetHashCode())
            {
                // Reads the lists already held on the setup object; nothing is loaded from the
                // database here.
                foreach (ExportSetupXMLFormatCargo setupXmlFormat in esc.SetupXmlFormat)
                {
                    maxCostCenterLevel = GetMaxCostCenterLevelsDefinedInSetupFormat(setupXmlFormat.FieldID,
                        maxCostCenterLevel);
                }
            }
            else if (esc.Format == ExportSetupFormatEnum.Json.GetHashCode())
            {
                foreach (ExportSetupJsonFormatCargo setupJsonFormatCargo in esc.SetupJsonFormat)
                {
                    maxCostCenterLevel = GetMaxCostCenterLevelsDefinedInSetupFormat(setupJsonFormatCargo.FieldID,
                        maxCostCenterLevel);
                }
            }
            else
            {
                // Every other format, FixedLength included, is read from SetupFormat;
                // IdentifyDynamicSQLPart treats FixedLength differently.
                foreach (ExportSetupFormatCargo exportSetupFormatCargo in esc.SetupFormat)
                {
                    maxCostCenterLevel = GetMaxCostCenterLevelsDefinedInSetupFormat(exportSetupFormatCargo.FieldID,
                        maxCostCenterLevel);
                }
            }

            // For example, SetupFormat fields 3, 12 and 14 give 1, then 2, then 4, so 4 is
            // returned.
            Log.TraceExit(maxCostCenterLevel);
            return maxCostCenterLevel;
        }

        /// <summary>
        /// Only raises the level, never lowers it, so the order of fields does not matter.
        /// </summary>
        private static int GetMaxCostCenterLevelsDefinedInSetupFormat(int fieldId, int currentMaxCostCenterLevelsDefined)
        {
            // Any field id outside 11 to 15 falls through the switch and returns the current level
            // unchanged.
            var newMaxLevel = currentMaxCostCenterLevelsDefined;

            switch (fieldId)
            {
                case 11:
                    if (currentMaxCostCenterLevelsDefined < 1) newMaxLevel = 1;
                    break;
                case 12:
                    // For example, a current level of 3 with field 12 stays 3, while field 15
                    // would raise it to 5.
                    if (currentMaxCostCenterLevelsDefined < 2) newMaxLevel = 2;
                    break;
                case 13:
                    if (currentMaxCostCenterLevelsDefined < 3) newMaxLevel = 3;
                    break;
                case 14:
                    if (currentMaxCostCenterLevelsDefined < 4) newMaxLevel = 4;
                    break;
                case 15:
                    if (currentMaxCostCenterLevelsDefined < 5) newMaxLevel = 5;
                    break;
            }

            return newMaxLevel;
        }

        /// <summary>
        /// Builds two SQL fragments for the Production period query; fields 11 to 16 decide which
        /// job and production columns are real.
        /// </summary>
        private List<string> IdentifyDynamicSQLPart(ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(esc, transaction);
            // This is the caller's dt in both period callers, so the abort and finalize below are
            // skipped there.
            var dt = DataHelper.GetTransactionObject(transaction);
            // The field lists here are read from the database by SetupId, unlike
            // FindMaxCostCenterLevelInExport, which uses the lists already on the setup.
            var exportSetupService = new ExportSetupService();
            var dynamicStatementList = new List<string>();
            // Both fragments start empty and are built up in a fixed column order below.
            var dynamicSQLPartOne = string.Empty;
            var dynamicSQLPartTwo = string.Empty;

            // One flag per column: field 11 is the work order column and fields 12 to 16 are
            // production fields 1 to 5.
            var associatedWorkOrderListIncludedInExport = false;
            var productionField1ListIncludedInExport = false;
            var productionField2ListIncludedInExport = false;
            var productionField3ListIncludedInExport = false;
            var productionField4ListIncludedInExport = false;
            var productionField5ListIncludedInExport = false;

            try
            {
                // The (int) cast gives the same number as the GetHashCode comparison used in
                // FindMaxCostCenterLevelInExport.
                if (esc.Format == ((int)ExportSetupFormatEnum.XML))
                {
                    // Each list is loaded through ExportSetupService on dt, so these reads join
                    // the caller's transaction.
                    foreach (ExportSetupXMLFormatCargo setupXmlFormat in exportSetupService.GetExportSetupXmlFormat(esc.SetupId, dt))
                    {
                        switch (setupXmlFormat.FieldID)
                        {
                            case 11:
                                associatedWorkOrderListIncludedInExport = true;
                                break;
                            case 12:
                                productionField1ListIncludedInExport = true;
                                break;
                            case 13:
                                productionField2ListIncludedInExport = true;
                                break;
                            case 14:
                                productionField3ListIncludedInExport = true;
                                break;
                            case 15:
                                productionField4ListIncludedInExport = true;
                                break;
                            case 16:
                                productionField5ListIncludedInExport = true;
                                break;
                        }
                    }
                }
                else if (esc.Format == ((int)ExportSetupFormatEnum.Json))
                {
                    // Same id mapping as the XML branch, applied to the JSON field list of the
                    // setup.
                    foreach (ExportSetupJsonFormatCargo setupJsonFormatCargo in exportSetupService.GetExportSetupJsonFormat(esc.SetupId, dt))
                    {
                        switch (setupJsonFormatCargo.FieldID)
                        {
                            case 11:
                                associatedWorkOrderListIncludedInExport = true;
                                break;
                            case 12:
                                productionField1ListIncludedInExport = true;
                                break;
                            case 13:
                                productionField2ListIncludedInExport = true;
                                break;
                            case 14:
                                productionField3ListIncludedInExport = true;
                                break;
                            case 15:
                                productionField4ListIncludedInExport = true;
                                break;
                            case 16:
                                productionField5ListIncludedInExport = true;
                                break;
                        }
                    }
                }
                else if (esc.Format == ((int)ExportSetupFormatEnum.FixedLength))
                {
                    // Fixed-length exports always include every column, whatever fields are
                    // defined.
                    associatedWorkOrderListIncludedInExport = productionField1ListIncludedInExport
                        = productionField2ListIncludedInExport = productionField3ListIncludedInExport
                        = productionField4ListIncludedInExport = productionField5ListIncludedInExport = true;
                }
                else
                {
                    // Every format not handled above reads the plain field list, with the same id
                    // mapping.
                    foreach (ExportSetupFormatCargo setupFormat in exportSetupService.GetExportSetupFormat(esc.SetupId, dt))
                    {
                        switch (setupFormat.FieldID)
                        {
                            case 11:
                                associatedWorkOrderListIncludedInExport = true;
                                break;
                            case 12:
                                productionField1ListIncludedInExport = true;
                                break;
                            case 13:
                                productionField2ListIncludedInExport = true;
                                break;
                            case 14:
                                productionField3ListIncludedInExport = true;
                                break;
                            case 15:
                                productionField4ListIncludedInExport = true;
                                break;
                            case 16:
                                productionField5ListIncludedInExport = true;
                                break;
                        }
                    }
                }

                // Part one always lists all six columns, with a null or a constant 'A' standing in
                // for excluded ones so the result shape stays fixed; part two lists only the
                // included columns.
                if (associatedWorkOrderListIncludedInExport)
                {
                    // Part one starts with this assignment or with an append to the empty string,
                    // so both branches give the same start.
                    dynamicSQLPartOne += " ,daglig_resultat.jobb_nr ";
                    // For example, if only field 12 is defined, part two ends up as
                    // ",jobb.pfelt1_nr", and with none of 11 to 16 it stays an empty string.
                    dynamicSQLPartTwo += " ,daglig_resultat.jobb_nr";
                }
                else
                {
                    // Plain assignment is safe only because this is the first step, when part one
                    // is still empty.
                    dynamicSQLPartOne = " ,null jobb_nr ";
                }

                if (productionField1ListIncludedInExport)
                {
                    dynamicSQLPartOne += " ,jobb.pfelt1_nr ";
                    dynamicSQLPartTwo += ",jobb.pfelt1_nr";
                }
                else
                {
                    // Excluded production fields still get an aliased constant, so the select list
                    // keeps the same pfelt column names.
                    dynamicSQLPartOne += " ,'A' pfelt1_nr ";
                }

                if (productionField2ListIncludedInExport)
                {
                    dynamicSQLPartOne += " ,jobb.pfelt2_nr ";
                    dynamicSQLPartTwo += ",jobb.pfelt2_nr";
                }
                else
                {
                    dynamicSQLPartOne += " ,'A' pfelt2_nr ";
                }

                if (productionField3ListIncludedInExport)
                {
                    dynamicSQLPartOne += " ,jobb.pfelt3_nr ";
                    dynamicSQLPartTwo += ",jobb.pfelt3_nr";
                }
                else
                {
                    dynamicSQLPartOne += " ,'A' pfelt3_nr ";
                }

                if (productionField4ListIncludedInExport)
                {
                    dynamicSQLPartOne += " ,jobb.pfelt4_nr ";
                    dynamicSQLPartTwo += ",jobb.pfelt4_nr";
                }
                else
                {
                    dynamicSQLPartOne += " ,'A' pfelt4_nr ";
                }

                if (productionField5ListIncludedInExport)
                {
                    dynamicSQLPartOne += " ,jobb.pfelt5_nr ";
                    dynamicSQLPartTwo += ",jobb.pfelt5_nr";
                }
                else
                {
                    dynamicSQLPartOne += " ,'A' pfelt5_nr ";
                }

                // Callers read index 0 as the select part and index 1 as the grouping part, so the
                // order in which the two are added must not change.
                dynamicStatementList.Add(dynamicSQLPartOne);
                dynamicStatementList.Add(dynamicSQLPartTwo);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Logged and rethrown like the list methods; with the caller's dt passed in, the
                // abort below does not run.
                _integrationBase.Logingformat(string.Empty, "Error while framing the dynamic SQL based on field list defined for Production export.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                if (transaction == null) dt.Abort();
                throw;
            }
            finally
            {
                // Skipped when called from the period methods, which finalize their own
                // transaction instead.
                if (transaction == null) dt.FinalizeTransaction();
            }

            Log.TraceExit(dynamicStatementList);
            return dynamicStatementList;
        }

        /// <summary>
        /// Field 119 switches country codes on; the same id is used for all three supported types.
        /// </summary>
        private void AttachCountryCodeValues(ManualExportCargo mec, ExportSetupCargo esc, List<VariousExportCargo> rows, ITransactionHelper transaction)
        {
            // Stays null for any setup type other than C, L or P, which skips country codes
            // entirely.
            int? fieldId = null;
            if (esc.SetupTypeEnum == ExportTypeEnum.C) fieldId = 119;
            else if (esc.SetupTypeEnum == ExportTypeEnum.L) { fieldId = 119; }
            else if (esc.SetupTypeEnum == ExportTypeEnum.P) { fieldId = 119; }

            // Only setups that include field 119 pay for the country code query; others keep
            // CountryCode as fetched.
            if (fieldId != null && esc.Hasfield((int)fieldId))
            {
                // Codes are loaded once per call and matched per row by wage type; entries with
                // empty codes are skipped.
                List<ExportCountryCodeCargo> countyCodeWageTypeList = _db.GetCountyCodesWithWageTypes(mec, transaction);

                // Each row is matched against the whole loaded list, so the work grows with rows
                // times country code entries.
                foreach (VariousExportCargo variousExportCargo in rows)
                {
                    // The query is lazy and is built anew for each row, so it picks up that row's
                    // WageType and Date.
                    var query = countyCodeWageTypeList.Where(cs => cs.WageType.Equals(variousExportCargo.WageType) && !string.IsNullOrEmpty(cs.CountryCode));

                    // At sum level 1 rows are per day, so codes are further matched on date by
                    // comparing the date's default string form with the row's Date.
                    if (esc.SumLevel == 1) query = query.Where(cs => cs.Date.ToString().Equals(variousExportCargo.Date));

                    // Several matches are joined with ", "; with no match the result is an empty
                    // string.
                    string countryCodes = string.Join(", ", query
                                                                .Select(c => c.CountryCode));

                    // For example, a row whose wage type matches entries with codes "NO" and "SE"
                    // gets "NO, SE".
                    variousExportCargo.CountryCode = query == null ? "" : countryCodes;
                }
            }
        }

        /// <summary>
        /// Hours and UseCategorySetting keep the result as fetched; Days swaps in ResultInDays.
        /// </summary>
        private static void SetResultInHoursDaysOrBlank(IEnumerable<VariousExportCargo> rows)
        {
            // Each row is handled on its own by its own ExportResultOption, so one export can mix
            // hours, days and blanks.
            foreach (VariousExportCargo variousExportCargo in rows)
            {
                switch (variousExportCargo.ExportResultOption)
                {
                    case ExportResultIn.Days:
                        // The fetched hours value in Result is overwritten and no longer held on
                        // the row after this.
                        variousExportCargo.Result = variousExportCargo.ResultInDays;
                        break;
                    case ExportResultIn.Hours:
                    case ExportResultIn.UseCategorySetting: //don't mess with it so will show current result
                        break;
                    // Any other option value, including one not named in ExportResultIn, ends up
                    // here.
                    default: //blank value
                        // Double.MinValue marks the result as blank for whatever formats the
                        // output.
                        variousExportCargo.Result = Double.MinValue;
                        break;
                }
            }
        }
    }
}
