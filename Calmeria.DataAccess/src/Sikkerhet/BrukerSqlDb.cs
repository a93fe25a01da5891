/*
 * Reads and writes user accounts in the bruker table and in the tables that refer to them: group
 * memberships, cost centres, setups, calendar and schema series, export companies, field filters,
 * reset tokens and e-mail clash checks. Most methods build parameterised SQL, bind values through
 * DataHelper and run it on the object from DataHelper.GetDataHelperObject. Rows are mapped through
 * reader wrappers into cargo types, and a few methods go through DapperHelper instead. The
 * ChangeBrukerIdOn, ChangeUserId and ReplaceUserIn methods each move one table's references from
 * an old user id to a new one. ChangeBrukerIdOnAnsatt must run while the bruker row still carries
 * the old id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;

using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Kalender;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo.Ansatt;

using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Sikkerhet
{
    /// <summary>
    /// Data access for user accounts (the bruker table) and the tables that point at them. Every
    /// method runs inside the given transaction when one is passed, and otherwise on its own
    /// connection.
    /// </summary>
    public class BrukerSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Fetches one user by id as a BrukerCargo and never returns null, because a missing id
        /// throws. Only errors from running the query are wrapped in CouldNotFetchDataException.
        /// Errors raised while reading the row through BrukerReader, and the InvalidUserIdException
        /// itself, reach the caller unwrapped. If the lowercased comparison matches several rows,
        /// for example ids that differ only in case, the first row read is used and the rest are
        /// ignored.
        /// </summary>
        public BrukerCargo HentBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            // cargo stays null until the row has been read. Because a missing row throws before
            // TraceExit, the value traced on exit is always a filled cargo.
            var cargo = (BrukerCargo)null;
            var parameters = new IDataParameter[0];
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // Only the column is lowercased. The parameter is compared exactly as GetUserIdParam
            // passes it.
            var commandText = "SELECT * FROM bruker where lower(bruker_id) = " + DataHelper.GetParameterName("userId0");
            try
            {
                try
                {
                    parameters = new IDataParameter[]
                    {
                        DataHelper.GetUserIdParam("userId0", userId)
                    };
                    // The reader stays open across the Read call and the cargo construction below.
                    // It is closed only in the outer finally, which also runs when
                    // InvalidUserIdException is thrown.
                    dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av bruker med ID=" + userId, ex);
                }
                // An unknown id throws here, unlike GetUserByPositionId, which returns null.
                if (!dataReader.Read())
                {
                    throw new InvalidUserIdException("Angitt bruker ikke i databasen. Henting feilet. BrukerId = " + userId);
                }
                var brukerReader = new BrukerReader(dataReader);
                // The 40 constructor arguments are positional and must follow BrukerCargo's
                // parameter order. GetUserByPositionId and ListBrukersByIdsOrAll pass the same 40
                // values in the same order, so a new bruker column has to be added in all three
                // places.
                cargo = new BrukerCargo(brukerReader.BrukerId, 
                                        brukerReader.Navn, 
                                        brukerReader.MenyNr, 
                                        brukerReader.TilgangsKode, 
                                        brukerReader.Beskrivelse, 
                                        brukerReader.PassSkalEndres, 
                                        brukerReader.PassKanIkkeEndres, 
                                        brukerReader.PassEvig, 
                                        brukerReader.Vedlikehold, 
                                        brukerReader.OpprettetDato, 
                                        brukerReader.OpprettetTid, 
                                        brukerReader.SistEndretDato, 
                                        brukerReader.SistEndretTid, 
                                        brukerReader.Dummy1, 
                                        brukerReader.Dummy2, 
                                        brukerReader.AntallAnsatte, 
                                        brukerReader.BrukerKanGodkjenne, 
                                        brukerReader.AutoAvdTildeling, 
                                        brukerReader.BrukerEmployeeId, 
                                        brukerReader.SpraakKode, 
                                        brukerReader.KanSlettes, 
                                        brukerReader.RettighetPersonalData, 
                                        brukerReader.GodkjennKsted, 
                                        brukerReader.GodkjennProsjekt, 
                                        brukerReader.AvgodkjennOverfoerte, 
                                        brukerReader.OppfolgingsOppsettId, 
                                        brukerReader.GodkjenningsOppsettId, 
                                        brukerReader.ApplikasjonsOppsettId, 
                                        brukerReader.DagligOppfoelgingsOppsettId, 
                                        brukerReader.FullmaktBrukerId, 
                                        brukerReader.FullmaktAktiv, 
                                        brukerReader.FullmaktFraDato, 
                                        brukerReader.KanDefinereOppsett, 
                                        brukerReader.SkiftOppsettId, 
                                        brukerReader.TeamOppsettId, 
                                        brukerReader.ProsessOppsettId, 
                                        brukerReader.EpostAdresse,
                                        brukerReader.FullAccessToSelf,
                                        brukerReader.OverrideActivityAllocation,
                                        brukerReader.CanSeeEmployeeInReports);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Looks up the user linked to an employee number through bruker_ansatt_nr. Callers must
        /// handle a null result. Query failures are wrapped in CouldNotFetchDataException, and the
        /// message names the employee number in the place where HentBruker names the user id.
        /// </summary>
        public BrukerCargo GetUserByPositionId(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });
            var cargo = (BrukerCargo)null;
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // The match is exact on an int column, so no lowercasing is involved as in HentBruker.
            var commandText = "SELECT * FROM bruker WHERE bruker_ansatt_nr = " + DataHelper.GetParameterName("employeeId");
            try
            {
                try
                {
                    var @params = new IDataParameter[]
                    {
                        DataHelper.GetParameter("employeeId", employeeId)
                    };
                    dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av bruker med ID=" + employeeId, ex);
                }
                // Returns null when no user is linked to the employee. If several are linked, only
                // the first row read is used.
                if (dataReader.Read())
                {
                    var brukerReader = new BrukerReader(dataReader);
                    // Same 40-argument mapping as in HentBruker. Keep the order in step with it
                    // and with ListBrukersByIdsOrAll.
                    cargo = new BrukerCargo(brukerReader.BrukerId, 
                                            brukerReader.Navn, 
                                            brukerReader.MenyNr, 
                                            brukerReader.TilgangsKode, 
                                            brukerReader.Beskrivelse, 
                                            brukerReader.PassSkalEndres, 
                                            brukerReader.PassKanIkkeEndres, 
                                            brukerReader.PassEvig, 
                                            brukerReader.Vedlikehold, 
                                            brukerReader.OpprettetDato, 
                                            brukerReader.OpprettetTid, 
                                            brukerReader.SistEndretDato, 
                                            brukerReader.SistEndretTid, 
                                            brukerReader.Dummy1, 
                                            brukerReader.Dummy2, 
                                            brukerReader.AntallAnsatte, 
                                            brukerReader.BrukerKanGodkjenne, 
                                            brukerReader.AutoAvdTildeling, 
                                            brukerReader.BrukerEmployeeId, 
                                            brukerReader.SpraakKode, 
                                            brukerReader.KanSlettes, 
                                            brukerReader.RettighetPersonalData, 
                                            brukerReader.GodkjennKsted, 
                                            brukerReader.GodkjennProsjekt, 
                                            brukerReader.AvgodkjennOverfoerte, 
                                            brukerReader.OppfolgingsOppsettId, 
                                            brukerReader.GodkjenningsOppsettId, 
                                            brukerReader.ApplikasjonsOppsettId, 
                                            brukerReader.DagligOppfoelgingsOppsettId, 
                                            brukerReader.FullmaktBrukerId, 
                                            brukerReader.FullmaktAktiv, 
                                            brukerReader.FullmaktFraDato, 
                                            brukerReader.KanDefinereOppsett, 
                                            brukerReader.SkiftOppsettId, 
                                            brukerReader.TeamOppsettId, 
                                            brukerReader.ProsessOppsettId, 
                                            brukerReader.EpostAdresse,
                                            brukerReader.FullAccessToSelf,
                                            brukerReader.OverrideActivityAllocation,
                                            brukerReader.CanSeeEmployeeInReports);
                }
            }
            finally
            {
                // Close runs whether or not a row was found, and also when building the cargo
                // throws.
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }
        
        /// <summary>
        /// Returns users keyed by bruker_id, either those named in userIds or all users, and always
        /// leaves out the five fixed system accounts. Ids in userIds that are system accounts or do
        /// not exist are simply absent from the result, with no error. The dictionary uses the
        /// default string comparer, so lookups are case-sensitive against the ids as stored.
        /// </summary>
        public Dictionary<string, BrukerCargo> ListBrukersByIdsOrAll(List<string> userIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userIds, transaction });
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // Excludes the fixed system accounts. Each parameter's value is the account id itself,
            // except USER_RESIGNED_ID, which maps to "user_resigned".
            var commandTextTemplate = "SELECT * FROM bruker WHERE bruker_id NOT IN (" + DataHelper.GetParameterName("wintid") + ", " + DataHelper.GetParameterName("innles") + ", " + DataHelper.GetParameterName("trc") + ", " + DataHelper.GetParameterName("USER_RESIGNED_ID") + ", " + DataHelper.GetParameterName(PublicConstants.AutomaticExportUserId) + ") {0}";
            try
            {
                // These five parameter names must match the five names passed to GetParameterName
                // in the template. An exclusion added to one list but not the other leaves a
                // placeholder unbound or a parameter unused.
                var dataParameterList = new List<IDataParameter>
                {
                    DataHelper.GetParameter("wintid", "wintid"),
                    DataHelper.GetParameter("innles", "innles"),
                    DataHelper.GetParameter("trc", "trc"),
                    DataHelper.GetParameter("USER_RESIGNED_ID", "user_resigned"),
                    DataHelper.GetParameter(PublicConstants.AutomaticExportUserId, PublicConstants.AutomaticExportUserId)
                };
                string commandText;
                // With no ids given, every non-system user is returned.
                if (!userIds.IsNullOrEmpty())
                {
                    // Example: userIds ["a", "b"] gives the helper's expanded bruker_id IN clause,
                    // wrapped as "AND (...)". Its parameters are appended after the five exclusion
                    // parameters, so the final statement reads "... NOT IN (...) AND (bruker_id IN
                    // (...))".
                    var queryWithParameters = SQLHelper.ExpandInClauseAndParameterList("bruker_id IN ({0})", userIds);
                    commandText = "AND (" + queryWithParameters.Query + ")";
                    dataParameterList.AddRange(queryWithParameters.Parameters);
                }
                else
                {
                    commandText = "";
                }
                // The template's {0} receives either the IN filter or nothing.
                commandText = string.Format(commandTextTemplate, commandText);
                try
                {
                    // A failure here is wrapped with a fixed message that does not list the
                    // requested ids. The trace entry above holds them.
                    dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, dataParameterList.ToArray()) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, dataParameterList.ToArray());
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Failure listing users", ex);
                }
                var brukereById = new Dictionary<string, BrukerCargo>();
                // The reader wrapper is built once and reads whichever row is current, so it must
                // be created after ExecuteReader and used only inside the loop.
                var brukerReader = new BrukerReader(dataReader);
                while (dataReader.Read())
                {
                    var cargo = new BrukerCargo(brukerReader.BrukerId, 
                                                brukerReader.Navn, 
                                                brukerReader.MenyNr, 
                                                brukerReader.TilgangsKode, 
                                                brukerReader.Beskrivelse, 
                                                brukerReader.PassSkalEndres, 
                                                brukerReader.PassKanIkkeEndres, 
                                                brukerReader.PassEvig, 
                                                brukerReader.Vedlikehold, 
                                                brukerReader.OpprettetDato, 
                                                brukerReader.OpprettetTid, 
                                                brukerReader.SistEndretDato, 
                                                brukerReader.SistEndretTid, 
                                                brukerReader.Dummy1, 
                                                brukerReader.Dummy2, 
                                                brukerReader.AntallAnsatte, 
                                                brukerReader.BrukerKanGodkjenne, 
                                                brukerReader.AutoAvdTildeling, 
                                                brukerReader.BrukerEmployeeId, 
                                                brukerReader.SpraakKode, 
                                                brukerReader.KanSlettes, 
                                                brukerReader.RettighetPersonalData, 
                                                brukerReader.GodkjennKsted, 
                                                brukerReader.GodkjennProsjekt, 
                                                brukerReader.AvgodkjennOverfoerte, 
                                                brukerReader.OppfolgingsOppsettId, 
                                                brukerReader.GodkjenningsOppsettId, 
                                                brukerReader.ApplikasjonsOppsettId, 
                                                brukerReader.DagligOppfoelgingsOppsettId, 
                                                brukerReader.FullmaktBrukerId, 
                                                brukerReader.FullmaktAktiv, 
                                                brukerReader.FullmaktFraDato, 
                                                brukerReader.KanDefinereOppsett, 
                                                brukerReader.SkiftOppsettId, 
                                                brukerReader.TeamOppsettId, 
                                                brukerReader.ProsessOppsettId, 
                                                brukerReader.EpostAdresse,
                                                brukerReader.FullAccessToSelf,
                                                brukerReader.OverrideActivityAllocation,
                                                brukerReader.CanSeeEmployeeInReports);
                    // Add throws if two rows share a bruker_id.
                    brukereById.Add(cargo.BrukerId, cargo);
                }
                Log.TraceExit(brukereById);
                return brukereById;
            }
            finally
            {
                // The return statement sits inside the try, so the reader is closed after the
                // dictionary is complete and before the caller receives it.
                dataReader?.Close();
            }
        }

        /// <summary>
        /// Returns the distinct ansatt_nr values of rows whose end date is strictly before
        /// sluttetFor. Example: with sluttetFor on day 10, a row ending on day 9 is returned and a
        /// row ending on day 10 is not. A NULL ansatt_til_dato never compares as less, so
        /// open-ended rows are never the reason a number is returned. One ended row is still enough
        /// even if the same ansatt_nr has another open row. The list is empty, not null, when
        /// nothing matches.
        /// </summary>
        public List<long> HentSluttedeAnsatte(DateTime sluttetFor, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { sluttetFor, transaction });
            var result = new List<long>();
            var parameters = new IDataParameter[0];
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // DISTINCT gives one id per employee even when the employee has several rows, and the
            // -999999 row is never returned.
            var commandText = "SELECT DISTINCT ansatt_nr Id FROM ansatt WHERE ansatt_til_dato < " + DataHelper.GetParameterName("sluttetFor") + " AND ansatt_nr <> -999999";
            try
            {
                try
                {
                    parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("sluttetFor", DataHelper.DateTime2dbDateTimeFormat(sluttetFor))
                    };
                    dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av bruker med ID=", ex);
                }
                // The query aliases ansatt_nr as Id, the same name as the reader property read in
                // the loop.
                var longIdReader = new LongIdReader(dataReader);
                while (dataReader.Read())
                {
                    result.Add(longIdReader.Id);
                }
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists positions from the ansatt table as EmployeeAssignmentCargo objects. Optional
        /// filters are a set of position ids, an interval that each position must cover, and a list
        /// of departments. A null or empty departmentIds adds no department condition, and a null
        /// interval adds no date condition. deleted and read_only are fixed at 0 in the SELECT, and
        /// every cargo is built with assignedToUser set to true. The method makes no Trace calls of
        /// its own and carries the Log attribute instead.
        /// </summary>
        [Log]
        public EmployeeAssignmentCargoDictionaryList ListPositionsInLists(List<long> positionIds, ITransactionHelper transaction, DateTimeInterval? fromToDateTimeInterval = null, List<int> departmentIds = null)
        {
            var employeeAssignmentCargoList = new EmployeeAssignmentCargoDictionaryList();
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // WHERE 1=1 lets every filter below be appended as "AND ..." without checking whether
            // it is the first condition.
            var commandText = @"
            SELECT
                external_position_id, position_correlation_id,
                employee_id, ansatt_lonnsnummer, lonnsarttabell_nr, external_employee_id, ansatt_nr, external_employee_id, avdeling_nr, ansatt_fornavn, ansatt_etternavn, ansatt_kort,
                epostadresse, prosjektoppsett_id, ansatt_fra_dato, ansatt_til_dato, ansatt_fodsels_dato, firma_nr, ansatt_fast_jobb, description,
                ansatt_person_nr, ansatt_oppsettID, phone, employee_start_date, employee_end_date, hourly_wage, pfelt1_nr, pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr,
                0 as deleted, 0 as read_only, ansatt_deltidsprosent AS WorkingPercentage, primary_position
            FROM ansatt
            WHERE 1=1";
            // The helper is disposed only after the query has run, because its using block covers
            // the whole method.
            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200))
            {
                if (positionIds != null && positionIds.Count > 0)
                {
                    // The helper's in-part text is concatenated straight into the command. Nothing
                    // is added to the parameters array for the position ids.
                    var inPart = sqlInPartHelper.GetInPart(positionIds, "ansatt_nr");
                    commandText = commandText + " AND (" + inPart + ")";
                }
                else
                {
                    // Without position ids, all rows except -999999 are listed.
                    commandText = commandText + " AND ansatt_nr <> -999999 ";
                }

                // parameters stays empty unless an interval is given, so Start and End are the
                // only values this method binds through the array.
                var parameters = new IDataParameter[0];
                if (fromToDateTimeInterval != null)
                {
                    parameters = new IDataParameter[]
                            {
                                DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(fromToDateTimeInterval.Value.Start)),
                                DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(fromToDateTimeInterval.Value.End))
                            };
                    // Keeps positions that cover the whole interval: started on or before Start,
                    // and open-ended or ending on or after End.
                    commandText += " AND ansatt_fra_dato <= " + DataHelper.GetParameterName("Start") +
                                   " AND (ansatt_til_dato IS NULL OR ansatt_til_dato >= " + DataHelper.GetParameterName("End") + ")";
                }

                if (departmentIds?.Count > 0)
                {
                    // Only the text from ExpandInClause is used here. The department ids are
                    // placed into the SQL, and nothing is added to parameters for them.
                    var departmentIdCondition = SQLHelper.ExpandInClause("avdeling_nr IN ({0})", departmentIds);
                    // No space is added before AND, so the text before it must end in ")" or a
                    // space. Every branch above ends that way.
                    commandText = $"{commandText}AND ({departmentIdCondition})";
                }

                try
                {
                    // The reader is opened and read inside one try, so the finally closes it even
                    // when building a cargo throws. Query errors are not wrapped here, unlike in
                    // HentBruker, and reach the caller as raised.
                    dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                    var assignmentCargoReader = new EmployeeAssignmentCargoReader(dataReader);
                    while (dataReader.Read())
                    {
                        var cargo = new EmployeeAssignmentCargo(
                            assignmentCargoReader.ExternalPositionId,
                            assignmentCargoReader.CorrelationId,
                            assignmentCargoReader.EmployeeId,
                            assignmentCargoReader.WageGroupId,
                            assignmentCargoReader.SalaryId,
                            assignmentCargoReader.ExternalEmployeeId,
                            assignmentCargoReader.PositionId,
                            assignmentCargoReader.LastName,
                            assignmentCargoReader.FirstName,
                            assignmentCargoReader.DepartmentNr,
                            assignmentCargoReader.PositionsCardNr,
                            assignmentCargoReader.Email,
                            assignmentCargoReader.ProjectSetupId,
                            assignmentCargoReader.PositionStartDate,
                            assignmentCargoReader.PositionsEndDate,
                            assignmentCargoReader.EmployeesBirthday, 
                            assignmentCargoReader.CompanyNr, 
                            assignmentCargoReader.DefaultJob, 
                            assignmentCargoReader.Description, 
                            assignmentCargoReader.SocialSecurityNumber, 
                            assignmentCargoReader.PositionsApplicationSetupId, 
                            assignmentCargoReader.EmployeeStartDate, 
                            assignmentCargoReader.EmployeeEndDate, 
                            assignmentCargoReader.Phone, 
                            assignmentCargoReader.HourlyWage, 
                            assignmentCargoReader.Pfield1Nr, 
                            assignmentCargoReader.Pfield2Nr, 
                            assignmentCargoReader.Pfield3Nr, 
                            assignmentCargoReader.Pfield4Nr, 
                            assignmentCargoReader.PField5Nr, 
                            assignmentCargoReader.IsDeleted, 
                            assignmentCargoReader.ReadOnly, 
                            assignmentCargoReader.WorkingPercentage,
                            assignmentCargoReader.IsPrimaryPosition,
                            assignedToUser: true);
                        // Entries are keyed by position id.
                        employeeAssignmentCargoList.Add(cargo.PositionId, cargo);
                    }

                }
                finally
                {
                    dataReader?.Close();
                }

                return employeeAssignmentCargoList;
            }
        }

        private readonly FormatterWithNamedParameters formatter = new FormatterWithNamedParameters();

        /// <summary>
        /// Updates only the four setup ids, the three delegation fields (FullmaktBrukerId,
        /// FullmaktAktiv, FullmaktFraDato), full_access_to_self, KanDefinereOppsett and
        /// OverrideActivityAllocation of one bruker row. Every other column keeps its stored value.
        /// Database errors become CouldNotSaveDataException, and other exception types pass through
        /// unwrapped.
        /// </summary>
        public void LagreBrukerOppsettIDOgFullmakt(BrukerCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataParameterList = new IDataParameter[0];
            var rowsUpdated = 0;
            // Parameter names differ from column names in two places. DagligOppfoelgingOppsettId
            // feeds DagligOppfoelgingsOppsettId, and
            // OverrideActivityAllocationRequirementForApproval feeds OverrideActivityAllocation.
            // The names must match the array below, not the columns.
            var commandText = "Update bruker set DagligOppfoelgingsOppsettId=" + 
                              DataHelper.GetParameterName("DagligOppfoelgingOppsettId") + 
                              ", OppfolgingsOppsettId=" + 
                              DataHelper.GetParameterName("OppfolgingsOppsettId") + 
                              ",GodkjenningsOppsettId=" + 
                              DataHelper.GetParameterName("GodkjenningsOppsettId") + 
                              ",ApplikasjonsOppsettId=" + 
                              DataHelper.GetParameterName("ApplikasjonsOppsettId") + 
                              ",FullmaktBrukerId=" + 
                              DataHelper.GetParameterName("FullmaktBrukerId") + 
                              ",FullmaktAktiv=" + 
                              DataHelper.GetParameterName("FullmaktAktiv") + 
                              ",full_access_to_self=" + 
                              DataHelper.GetParameterName("FullAccessToSelf") + 
                              ",FullmaktFraDato=" + 
                              DataHelper.GetParameterName("FullmaktFraDato") + 
                              ",KanDefinereOppsett=" + 
                              DataHelper.GetParameterName("KanDefinereOppsett") + 
                              ",OverrideActivityAllocation=" +
                              DataHelper.GetParameterName("OverrideActivityAllocationRequirementForApproval") +
                              " where bruker_id=" + DataHelper.GetParameterName("userId0");

            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                dataParameterList = new IDataParameter[] {
                    DataHelper.GetParameter("DagligOppfoelgingOppsettId", DataHelper.IntMin2inull(cargo.DagligOppfoelgingOppsettId)), 
                    DataHelper.GetParameter("OppfolgingsOppsettId", DataHelper.IntMin2inull(cargo.OppfolgingsOppsettId)), 
                    DataHelper.GetParameter("GodkjenningsOppsettId", DataHelper.IntMin2inull(cargo.GodkjenningsOppsettId)),
                    DataHelper.GetParameter("ApplikasjonsOppsettId", DataHelper.IntMin2inull(cargo.ApplikasjonsOppsettId)), 
                    DataHelper.GetParameter("FullmaktBrukerId", DataHelper.EmptyString2Null(cargo.FullmaktBrukerId)), 
                    DataHelper.GetParameter("FullmaktAktiv", DataHelper.Bool2Int(cargo.FullmaktAktiv)), 
                    DataHelper.GetParameter("FullAccessToSelf", DataHelper.Bool2Int(cargo.FullAccessToSelf)),
                    DataHelper.GetParameter("FullmaktFraDato", DataHelper.EmptyDateTime2Null1900(cargo.FullmaktFraDato)), 
                    DataHelper.GetParameter("KanDefinereOppsett", DataHelper.Bool2Int(cargo.KanDefinereOppsett)), 
                    DataHelper.GetParameter("OverrideActivityAllocationRequirementForApproval",DataHelper.Bool2Int(cargo.OverrideActivityAllocationRequirementForApproval)),
                    DataHelper.GetUserIdParam("userId0", cargo.BrukerId) };
                // rowsUpdated is tested after the try, so a zero-row result raises
                // CouldNotFetchDataException rather than being turned into
                // CouldNotSaveDataException.
                rowsUpdated = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, dataParameterList) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, dataParameterList);
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Feil oppsto under lagring av bruker med ID=" + cargo.BrukerId, ex);
            }
            // No row updated means the user id does not exist, and that is reported as a fetch
            // failure.
            if (rowsUpdated == 0)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av bruker med ID=" + cargo.BrukerId + " Ingen bruker ble oppdatert");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts a new bruker row from the cargo and returns the same cargo instance. Creation
        /// and last-changed values come from the clock, not from the cargo. Both dates are today,
        /// and both times carry the current hour and minute on the DATETIME_MINVALUE_FOR_WINTID
        /// base date. No exception is caught here, so a failed insert reaches the caller unwrapped
        /// and leaves the cargo's flags as they were.
        /// </summary>
        public BrukerCargo NyBruker(BrukerCargo bruker, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { bruker, transaction });
            var parameters = new IDataParameter[0];
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // The column list and the VALUES list are positional and must stay aligned: 40
            // columns, 40 placeholders. Example: the fourteenth column, antall_ansatte, receives
            // the AntallAnsatte placeholder, and the seventeenth, bruker_ansatt_nr, receives
            // EmployeeId.
            var commandText = @"INSERT INTO bruker (bruker_id, bruker_navn, meny_nr, tilgangskode, bruker_beskrivelse, pass_skal_endres, pass_kan_ikke_endres, pass_evig,vedlikehold, opprettet_dato, opprettet_tid, sist_endret_dato, sist_endret_tid, antall_ansatte,bruker_kan_godkjenne,
                auto_avd_tildeling, bruker_ansatt_nr, spraak_kode, kanslettes, rettighetpersonaldata, godkjenn_ksted,godkjenn_prosjekt, avgodkjenn_overfoerte, oppfolgingsOppsettId, GodkjenningsOppsettId, ApplikasjonsOppsettId, FullmaktBrukerId,FullmaktAktiv,full_access_to_self, FullmaktFraDato,
                KanDefinereOppsett, DagligOppfoelgingsOppsettId, SkiftOppsettId, ProsessOppsettId, TeamOppsettId, dummy_1, dummy_2,epostadresse, OverrideActivityAllocation, can_see_employee_in_reports)
                VALUES (" + DataHelper.GetParameterName("userId0") + ", " + DataHelper.GetParameterName("Navn") + "," + DataHelper.GetParameterName("MenyNr") + "," + DataHelper.GetParameterName("Tilgangskode") + "," + DataHelper.GetParameterName("BrukerBeskrivelse") + @",
                    " + DataHelper.GetParameterName("PassSkalEndres") + "," + DataHelper.GetParameterName("PassKanIkkeEndres") + "," + DataHelper.GetParameterName("PassEvig") + "," + DataHelper.GetParameterName("Vedlikehold") + "," + DataHelper.GetParameterName("Today") + @",
                    " + DataHelper.GetParameterName("0") + "," + DataHelper.GetParameterName("Today1") + "," + DataHelper.GetParameterName("1") + "," + DataHelper.GetParameterName("AntallAnsatte") + "," + DataHelper.GetParameterName("BrukerKanGodkjenne") + @",
                    " + DataHelper.GetParameterName("AutoAvdTildelt") + "," + DataHelper.GetParameterName("EmployeeId") + "," + DataHelper.GetParameterName("SpraakKode") + "," + DataHelper.GetParameterName("KanSlettes") + "," + DataHelper.GetParameterName("Rettighetpersonaldata") + @",
                    " + DataHelper.GetParameterName("GodkjennKsted") + "," + DataHelper.GetParameterName("GodkjennProskjet") + "," + DataHelper.GetParameterName("AvgodkjennOverfoerte") + "," + DataHelper.GetParameterName("OppfolgingsOppsettId") + "," + DataHelper.GetParameterName("GodkjenningsOppsettId") + @",
                    " + DataHelper.GetParameterName("ApplikasjonsOppsettId") + "," + DataHelper.GetParameterName("FullmaktBrukerId") + "," + DataHelper.GetParameterName("FullmaktAktiv") + "," + DataHelper.GetParameterName("FullAccessToSelf") + "," + DataHelper.GetParameterName("FullmaktFraDato") + @",
                    " + DataHelper.GetParameterName("KanDefinereOppsett") + "," + DataHelper.GetParameterName("DagligOppfoelgingOppsettId") + "," + DataHelper.GetParameterName("SkiftOppsettId") + "," + DataHelper.GetParameterName("ProssesOppsettId") + "," + DataHelper.GetParameterName("TeamOppsettId") + @",
                    " + DataHelper.GetParameterName("Dummy1") + "," + DataHelper.GetParameterName("Dummy2") + "," + DataHelper.GetParameterName("EpostAdresse") + "," + DataHelper.GetParameterName("OverrideActivityAllocationRequirementForApproval") + "," + DataHelper.GetParameterName("CanSeeEmployeeInReports") + ")";
            try
            {
                // Today and Today1 carry the same date, and the parameters named 0 and 1 carry the
                // same time value. Example: at 14:37 each time value is the base date plus 14
                // hours and 37 minutes, and seconds are dropped. Every cargo value passes through
                // the DataHelper conversion named in its call before it is bound.
                parameters = new IDataParameter[] {
                    DataHelper.GetUserIdParam("userId0", bruker.BrukerId), 
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(bruker.Navn)), 
                    DataHelper.GetParameter("MenyNr", DataHelper.IntMin2inull(bruker.MenyNr)), 
                    DataHelper.GetParameter("Tilgangskode", DataHelper.EmptyString2Null(bruker.Tilgangskode)), 
                    DataHelper.GetParameter("BrukerBeskrivelse", DataHelper.EmptyString2Null(bruker.BrukerBeskrivelse)), 
                    DataHelper.GetParameter("PassSkalEndres", DataHelper.Bool2Int(bruker.PassSkalEndres)), 
                    DataHelper.GetParameter("PassKanIkkeEndres", DataHelper.Bool2Int(bruker.PassKanIkkeEndres)), 
                    DataHelper.GetParameter("PassEvig", DataHelper.Bool2Int(bruker.PassEvig)), 
                    DataHelper.GetParameter("Vedlikehold", DataHelper.IntMin2inull(bruker.Vedlikehold)), 
                    DataHelper.GetParameter("Today", DataHelper.DateTime2dbDateTimeFormat(DateTime.Today)), 
                    DataHelper.GetParameter("0", DataHelper.DateTime2dbDateTimeFormat(PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute))), 
                    DataHelper.GetParameter("Today1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Today)), 
                    DataHelper.GetParameter("1", DataHelper.DateTime2dbDateTimeFormat(PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute))), 
                    DataHelper.GetParameter("AntallAnsatte", DataHelper.IntMin2inull(bruker.AntallAnsatte)), 
                    DataHelper.GetParameter("BrukerKanGodkjenne", DataHelper.Bool2Int(bruker.BrukerKanGodkjenne)), 
                    DataHelper.GetParameter("AutoAvdTildelt", DataHelper.Bool2Int(bruker.AutoAvdTildelt)), 
                    DataHelper.GetParameter("EmployeeId", DataHelper.IntMin2inull(bruker.EmployeeId)), 
                    DataHelper.GetParameter("SpraakKode", DataHelper.EmptyString2Null(bruker.SpraakKode)), 
                    DataHelper.GetParameter("KanSlettes", DataHelper.Bool2Int(bruker.KanSlettes)), 
                    DataHelper.GetParameter("Rettighetpersonaldata", DataHelper.Bool2Int(bruker.Rettighetpersonaldata)), 
                    DataHelper.GetParameter("GodkjennKsted", DataHelper.Bool2Int(bruker.GodkjennKsted)), 
                    DataHelper.GetParameter("GodkjennProskjet", DataHelper.Bool2Int(bruker.GodkjennProskjet)), 
                    DataHelper.GetParameter("AvgodkjennOverfoerte", DataHelper.Bool2Int(bruker.AvgodkjennOverfoerte)), 
                    DataHelper.GetParameter("OppfolgingsOppsettId", DataHelper.IntMin2inull(bruker.OppfolgingsOppsettId)), 
                    DataHelper.GetParameter("GodkjenningsOppsettId", DataHelper.IntMin2inull(bruker.GodkjenningsOppsettId)), 
                    DataHelper.GetParameter("ApplikasjonsOppsettId", DataHelper.IntMin2inull(bruker.ApplikasjonsOppsettId)), 
                    DataHelper.GetParameter("FullmaktBrukerId", DataHelper.EmptyString2Null(bruker.FullmaktBrukerId)), 
                    DataHelper.GetParameter("FullmaktAktiv", DataHelper.Bool2Int(bruker.FullmaktAktiv)), 
                    DataHelper.GetParameter("FullAccessToSelf", DataHelper.Bool2Int(bruker.FullAccessToSelf)),
                    DataHelper.GetParameter("FullmaktFraDato", DataHelper.EmptyDateTime2Null1900(bruker.FullmaktFraDato)), 
                    DataHelper.GetParameter("KanDefinereOppsett", DataHelper.Bool2Int(bruker.KanDefinereOppsett)), 
                    DataHelper.GetParameter("DagligOppfoelgingOppsettId", DataHelper.IntMin2inull(bruker.DagligOppfoelgingOppsettId)), 
                    DataHelper.GetParameter("SkiftOppsettId", DataHelper.IntMin2inull(bruker.SkiftOppsettId)), 
                    DataHelper.GetParameter("ProssesOppsettId", DataHelper.IntMin2inull(bruker.ProssesOppsettId)), 
                    DataHelper.GetParameter("TeamOppsettId", DataHelper.IntMin2inull(bruker.TeamOppsettId)), 
                    DataHelper.GetParameter("Dummy1", DataHelper.EmptyString2Null(bruker.Dummy1)), 
                    DataHelper.GetParameter("Dummy2", DataHelper.EmptyString2Null(bruker.Dummy2)), 
                    DataHelper.GetParameter("EpostAdresse", DataHelper.EmptyString2Null(bruker.EpostAdresse)), 
                    DataHelper.GetParameter("OverrideActivityAllocationRequirementForApproval", DataHelper.Bool2Int(bruker.OverrideActivityAllocationRequirementForApproval)),
                    DataHelper.GetParameter("CanSeeEmployeeInReports", DataHelper.Bool2Int(bruker.CanSeeEmployeeInReports)) 
                };
                // The INSERT runs through ExecuteReader and the reader is closed in finally. The
                // IsNew and IsChanged flags are cleared only if the insert did not throw.
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                bruker.IsNew = false;
                bruker.IsChanged = false;
            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit(bruker);
            return bruker;
        }

        /// <summary>
        /// Deletes the bruker row with this id and nothing else. Rows in other tables that name the
        /// id are removed by the separate Delete and Slett methods. There is no exception handling
        /// and no row-count check: an unknown id deletes nothing and returns normally, and database
        /// errors reach the caller.
        /// </summary>
        public void SlettBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "Delete from bruker where bruker_id = " + DataHelper.GetParameterName("userId0");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites every column that NyBruker inserts, except bruker_id, on the row matched by
        /// BrukerId, so the id itself cannot be changed through this method. Creation date and time
        /// are written back from the cargo. Last-changed date and time come from the clock. Returns
        /// the same instance with IsChanged cleared and IsNew left as it was. If the statement
        /// throws, the flag is not cleared, because that line follows the finally block.
        /// </summary>
        public BrukerCargo UpdateBruker(BrukerCargo bruker, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { bruker, transaction });
            var parameters = new IDataParameter[0];
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = @"UPDATE bruker set bruker_navn = " + DataHelper.GetParameterName("Navn") + ", meny_nr = " + DataHelper.GetParameterName("MenyNr") + ", tilgangskode = " + DataHelper.GetParameterName("Tilgangskode") + ", bruker_beskrivelse = " + DataHelper.GetParameterName("BrukerBeskrivelse") + ", pass_skal_endres = " + DataHelper.GetParameterName("PassSkalEndres") + ", pass_kan_ikke_endres = " + DataHelper.GetParameterName("PassKanIkkeEndres") + ", pass_evig = " + DataHelper.GetParameterName("PassEvig") + ", vedlikehold = " + DataHelper.GetParameterName("Vedlikehold") + ",  opprettet_dato = " + DataHelper.GetParameterName("Date") + ",  opprettet_tid = " + DataHelper.GetParameterName("0") + ",  sist_endret_dato = " + DataHelper.GetParameterName("Today") + ",  sist_endret_tid = " + DataHelper.GetParameterName("1") + ",  antall_ansatte = " + DataHelper.GetParameterName("AntallAnsatte") + ", bruker_kan_godkjenne = " + DataHelper.GetParameterName("BrukerKanGodkjenne") + ",  auto_avd_tildeling = " + DataHelper.GetParameterName("AutoAvdTildelt") + ",  bruker_ansatt_nr = " + DataHelper.GetParameterName("EmployeeId") + ",  spraak_kode = " + DataHelper.GetParameterName("SpraakKode") + ",  kanslettes = " + DataHelper.GetParameterName("KanSlettes") + ",  rettighetpersonaldata = " + DataHelper.GetParameterName("Rettighetpersonaldata") + ",  godkjenn_ksted = " + DataHelper.GetParameterName("GodkjennKsted") + ", godkjenn_prosjekt = " + DataHelper.GetParameterName("GodkjennProskjet") + ",  avgodkjenn_overfoerte = " + DataHelper.GetParameterName("AvgodkjennOverfoerte") + ",  oppfolgingsOppsettId = " + DataHelper.GetParameterName("OppfolgingsOppsettId") + ",  GodkjenningsOppsettId = " + DataHelper.GetParameterName("GodkjenningsOppsettId") + ",  ApplikasjonsOppsettId = " + DataHelper.GetParameterName("ApplikasjonsOppsettId") + ",  FullmaktBrukerId = " + DataHelper.GetParameterName("FullmaktBrukerId") + ", FullmaktAktiv = " + DataHelper.GetParameterName("FullmaktAktiv") + ", full_access_to_self = " + DataHelper.GetParameterName("FullAccessToSelf") + ",  FullmaktFraDato = " + DataHelper.GetParameterName("FullmaktFraDato") + ",  KanDefinereOppsett = " + DataHelper.GetParameterName("KanDefinereOppsett") + ",  DagligOppfoelgingsOppsettId = " + DataHelper.GetParameterName("DagligOppfoelgingOppsettId") + ",  SkiftOppsettId = " + DataHelper.GetParameterName("SkiftOppsettId") + ",  ProsessOppsettId = " + DataHelper.GetParameterName("ProssesOppsettId") + ", TeamOppsettId = " + DataHelper.GetParameterName("TeamOppsettId") + ", dummy_1 = " + DataHelper.GetParameterName("Dummy1") + ", dummy_2 = " + DataHelper.GetParameterName("Dummy2") + ", epostadresse=" + DataHelper.GetParameterName("EpostAdresse") + ", OverrideActivityAllocation=" + DataHelper.GetParameterName("OverrideActivityAllocationRequirementForApproval") + ", can_see_employee_in_reports = " + DataHelper.GetParameterName("CanSeeEmployeeInReports") + " WHERE bruker_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                // Example for the creation time: an OpprettetTid of 08:15:42 is written as the
                // base date plus 8 hours and 15 minutes, so any seconds are dropped on each
                // update. OpprettetDato goes through .Date first, which removes its time part
                // before EmptyDateTime2Null1900 is applied.
                parameters = new IDataParameter[] {
                    DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(bruker.Navn)),
                    DataHelper.GetParameter("MenyNr", DataHelper.IntMin2inull(bruker.MenyNr)),
                    DataHelper.GetParameter("Tilgangskode", DataHelper.EmptyString2Null(bruker.Tilgangskode)),
                    DataHelper.GetParameter("BrukerBeskrivelse", DataHelper.EmptyString2Null(bruker.BrukerBeskrivelse)),
                    DataHelper.GetParameter("PassSkalEndres", DataHelper.Bool2Int(bruker.PassSkalEndres)),
                    DataHelper.GetParameter("PassKanIkkeEndres", DataHelper.Bool2Int(bruker.PassKanIkkeEndres)),
                    DataHelper.GetParameter("PassEvig", DataHelper.Bool2Int(bruker.PassEvig)),
                    DataHelper.GetParameter("Vedlikehold", DataHelper.IntMin2inull(bruker.Vedlikehold)),
                    DataHelper.GetParameter("Date", DataHelper.EmptyDateTime2Null1900(bruker.OpprettetDato.Date)),
                    DataHelper.GetParameter("0", DataHelper.DateTime2dbDateTimeFormat(PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(bruker.OpprettetTid.Hour).AddMinutes(bruker.OpprettetTid.Minute))),
                    DataHelper.GetParameter("Today", DataHelper.DateTime2dbDateTimeFormat(DateTime.Today)),
                    DataHelper.GetParameter("1", DataHelper.DateTime2dbDateTimeFormat(PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute))),
                    DataHelper.GetParameter("AntallAnsatte", DataHelper.IntMin2inull(bruker.AntallAnsatte)),
                    DataHelper.GetParameter("BrukerKanGodkjenne", DataHelper.Bool2Int(bruker.BrukerKanGodkjenne)),
                    DataHelper.GetParameter("AutoAvdTildelt", DataHelper.Bool2Int(bruker.AutoAvdTildelt)),
                    DataHelper.GetParameter("EmployeeId", DataHelper.IntMin2inull(bruker.EmployeeId)),
                    DataHelper.GetParameter("SpraakKode", DataHelper.EmptyString2Null(bruker.SpraakKode)),
                    DataHelper.GetParameter("KanSlettes", DataHelper.Bool2Int(bruker.KanSlettes)),
                    DataHelper.GetParameter("Rettighetpersonaldata", DataHelper.Bool2Int(bruker.Rettighetpersonaldata)),
                    DataHelper.GetParameter("GodkjennKsted", DataHelper.Bool2Int(bruker.GodkjennKsted)),
                    DataHelper.GetParameter("GodkjennProskjet", DataHelper.Bool2Int(bruker.GodkjennProskjet)),
                    DataHelper.GetParameter("AvgodkjennOverfoerte", DataHelper.Bool2Int(bruker.AvgodkjennOverfoerte)),
                    DataHelper.GetParameter("OppfolgingsOppsettId", DataHelper.IntMin2inull(bruker.OppfolgingsOppsettId)),
                    DataHelper.GetParameter("GodkjenningsOppsettId", DataHelper.IntMin2inull(bruker.GodkjenningsOppsettId)),
                    DataHelper.GetParameter("ApplikasjonsOppsettId", DataHelper.IntMin2inull(bruker.ApplikasjonsOppsettId)),
                    DataHelper.GetParameter("FullmaktBrukerId", DataHelper.EmptyString2Null(bruker.FullmaktBrukerId)),
                    DataHelper.GetParameter("FullmaktAktiv", DataHelper.Bool2Int(bruker.FullmaktAktiv)),
                    DataHelper.GetParameter("FullAccessToSelf", DataHelper.Bool2Int(bruker.FullAccessToSelf)),
                    DataHelper.GetParameter("FullmaktFraDato", DataHelper.EmptyDateTime2Null1900(bruker.FullmaktFraDato)),
                    DataHelper.GetParameter("KanDefinereOppsett", DataHelper.Bool2Int(bruker.KanDefinereOppsett)),
                    DataHelper.GetParameter("DagligOppfoelgingOppsettId", DataHelper.IntMin2inull(bruker.DagligOppfoelgingOppsettId)),
                    DataHelper.GetParameter("SkiftOppsettId", DataHelper.IntMin2inull(bruker.SkiftOppsettId)),
                    DataHelper.GetParameter("ProssesOppsettId", DataHelper.IntMin2inull(bruker.ProssesOppsettId)),
                    DataHelper.GetParameter("TeamOppsettId", DataHelper.IntMin2inull(bruker.TeamOppsettId)),
                    DataHelper.GetParameter("Dummy1", DataHelper.EmptyString2Null(bruker.Dummy1)),
                    DataHelper.GetParameter("Dummy2", DataHelper.EmptyString2Null(bruker.Dummy2)),
                    DataHelper.GetParameter("EpostAdresse", DataHelper.EmptyString2Null(bruker.EpostAdresse)),
                    DataHelper.GetParameter("OverrideActivityAllocationRequirementForApproval", DataHelper.Bool2Int(bruker.OverrideActivityAllocationRequirementForApproval)),
                    DataHelper.GetParameter("CanSeeEmployeeInReports", DataHelper.Bool2Int(bruker.CanSeeEmployeeInReports)),
                    DataHelper.GetUserIdParam("userId0", bruker.BrukerId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
            }
            finally
            {
                dataReader?.Close();
            }
            // IsChanged is cleared even when no row matched the user id.
            bruker.IsChanged = false;
            Log.TraceExit(bruker);
            return bruker;
        }

        /// <summary>
        /// Returns every user group as id and name, with no filter. Rows are mapped through
        /// IdOgNavnReader, using the Id and Navn aliases in the SELECT. Add throws
        /// ArgumentException if two rows share a brukergruppe_nr, and the finally still closes the
        /// reader in that case.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListBrukerGruppe(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var namesById = new Dictionary<int, string>();
            var commandText = "Select brukergruppe_nr Id,navn Navn from brukergruppe";

            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText);
                var idOgNavnReader = new IdOgNavnReader(dataReader);
                while (dataReader.Read())
                {
                    namesById.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                dataReader?.Close();
            }

            var cargo = new GeneriskIdOgVerdiListe<int, string>(namesById);
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Same shape as ListBrukerGruppe, but filtered on access_level. Example: with accessLevel
        /// 3, groups at levels 3 and 5 and groups with no level are returned, and a group at level
        /// 2 is not. Passing the result of GetBrukerAccessLevel gives the groups whose level is at
        /// least the lowest level among those groups. Only the transaction is traced on entry, not
        /// the level.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListBrukerGruppeByAccessLevel(ITransactionHelper transaction, int? accessLevel )
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var namesById = new Dictionary<int, string>();
            var parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("accessLevel", DataHelper.NullableInt2Null(accessLevel));
            // Returns groups at or above the given level, plus groups with no level. When
            // accessLevel is null the comparison is never true, so only groups with no level are
            // returned.
            var commandText = "Select brukergruppe_nr Id,navn Navn from brukergruppe where access_level >= " + DataHelper.GetParameterName("accessLevel") + " or access_level is null";

            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var idOgNavnReader = new IdOgNavnReader(dataReader);
                while (dataReader.Read())
                {
                    namesById.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                dataReader?.Close();
            }

            var cargo = new GeneriskIdOgVerdiListe<int, string>(namesById);
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns user-group pairs from brukerbrukergruppe, either for one user or, when userId is
        /// null or empty, for every user. Unlike ListBrukerKsted, each pair takes its user id from
        /// the bruker_id column. The all-users case therefore keeps the stored id of each row.
        /// </summary>
        public RelationList<string, int> ListBrukerBrukerGruppe(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationList<string, int> cargo;
            var commandText = "SELECT bruker_id Id, brukergruppe_nr Verdi FROM brukerbrukergruppe";

            try
            {
                var commandTextWithWhereClause = commandText;
                var parameters = new IDataParameter[0];
                // The WHERE clause and its parameter are added together. Without a user id, the
                // parameters array stays empty and the statement has no placeholder to bind.
                if (!string.IsNullOrEmpty(userId))
                {
                    commandTextWithWhereClause = commandTextWithWhereClause + " WHERE bruker_id = " + DataHelper.GetParameterName("userId0");
                    parameters = new IDataParameter[]
                    {
                        DataHelper.GetUserIdParam("userId0", userId)
                    };
                }
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandTextWithWhereClause, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandTextWithWhereClause, parameters);
                var idNavnOgIntReader = new IdNavnOgIntReader(dataReader);
                var userGroupPairs = new List<Pair<string, int>>();
                while (dataReader.Read())
                {
                    userGroupPairs.Add(new Pair<string, int>(idNavnOgIntReader.Id, idNavnOgIntReader.Verdi));
                }
                cargo = new RelationList<string, int>(userGroupPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the lowest access_level among the given user groups, or among all groups when
        /// the array is empty. Example: groups with levels 4, 2 and NULL give 2, because MIN skips
        /// NULLs. The group numbers are written into the SQL text by ExpandInClause and are not
        /// bound as parameters.
        /// </summary>
        public int? GetBrukerAccessLevel(ITransactionHelper transaction, int[] brukergruppe_nr)
        {
            Log.TraceEntry(new object[] { brukergruppe_nr, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            int? nullable = null;
            var commandText = "SELECT MIN(access_level) from brukergruppe";

            try
            {
                // An empty array gives the lowest level over all groups. A null array throws here.
                if (brukergruppe_nr.Any())
                    commandText = commandText + " where " + SQLHelper.ExpandInClause("brukergruppe_nr IN ({0})", brukergruppe_nr);

                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText);
                while (dataReader.Read())
                {
                    // MIN gives one row. The result is null when no group matches or every
                    // matching level is NULL.
                    nullable = DataHelper.Null2NullableInt(dataReader.GetValue(0));
                }
            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit(nullable);
            return nullable;
        }
        
        /// <summary>
        /// Builds a map from user id to that user's group numbers over the whole brukerbrukergruppe
        /// table. Example: rows ("User1", 3), ("user1", 5) and ("user2", 3) give {"user1": [3, 5],
        /// "user2": [3]}. A user with no rows has no key, so a lookup must use a lowercased id and
        /// allow for a missing entry. A repeated row adds the same number twice to that user's
        /// list.
        /// </summary>
        public Dictionary<string, List<int>> ListAllUserMenuAccess(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "SELECT bruker_id Id, brukergruppe_nr Verdi FROM brukerbrukergruppe";
            try
            {
                var menuAccessByUserId = new Dictionary<string, List<int>>();
                var commandTextWithWhereClause = commandText;
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandTextWithWhereClause) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandTextWithWhereClause);
                var idNavnOgIntReader = new IdNavnOgIntReader(dataReader);
                while (dataReader.Read())
                {
                    // Keys are lowercased, so ids that differ only in case fall into one entry.
                    var key = idNavnOgIntReader.Id.ToLowerInvariant();
                    if (!menuAccessByUserId.ContainsKey(key))
                    {
                        menuAccessByUserId.Add(key, new List<int>());
                    }
                    menuAccessByUserId[key].Add(idNavnOgIntReader.Verdi);
                }
                Log.TraceExit(menuAccessByUserId);
                return menuAccessByUserId;
            }
            finally
            {
                dataReader?.Close();
            }
        }

        /// <summary>
        /// Returns the cost centres (ksted_nr) linked to one user, as pairs of that user id and the
        /// number. The id is always required; there is no all-users branch as in
        /// ListBrukerBrukerGruppe. An unknown user gives an empty list.
        /// </summary>
        public RelationList<string, long> ListBrukerKsted(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "Select  bruker_id Id,ksted_nr Verdi from bruker_ksted where bruker_id =" + DataHelper.GetParameterName("userId0");
            RelationList<string, long> cargo;
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var idNavnOgLongReader = new IdNavnOgLongReader(dataReader);
                var costCenterPairs = new List<Pair<string, long>>();
                while (dataReader.Read())
                {
                    // The id in each pair is the userId argument, not the column value.
                    costCenterPairs.Add(new Pair<string, long>(userId, idNavnOgLongReader.Verdi));
                }
                cargo = new RelationList<string, long>(costCenterPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the cost-centre setup numbers (oppsett_nr) linked to one user from
        /// bruker_ks_oppsett, as pairs with the userId argument first.
        /// InsertIntoUserCostCenterSetup adds rows to this table and DeleteFromUserCostCenterSetup
        /// removes them.
        /// </summary>
        public RelationList<string, int> ListUserCostCenterSetup(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "SELECT  bruker_id Id, oppsett_nr Verdi FROM bruker_ks_oppsett WHERE bruker_id=" + DataHelper.GetParameterName("userId0");
            RelationList<string, int> cargo;
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
                var idNavnOgIntReader = new IdNavnOgIntReader(dataReader);
                var costCenterSetupPairs = new List<Pair<string, int>>();
                while (dataReader.Read())
                {
                    costCenterSetupPairs.Add(new Pair<string, int>(userId, idNavnOgIntReader.Verdi));
                }
                cargo = new RelationList<string, int>(costCenterSetupPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Links one cost centre to a user and returns ExecuteNonQuery's count, 1 for the single
        /// inserted row. Nothing here checks whether the pair already exists. To replace a user's
        /// set, SlettBrukerKsted runs first and then this method once per cost centre; in the other
        /// order the new rows would be deleted as well.
        /// </summary>
        public int NyBrukerKsted(string userId, long kstedNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, kstedNr, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var parameters = new IDataParameter[0];
            var result = 0;
            var commandText = "INSERT INTO bruker_ksted(bruker_id,ksted_nr) VALUES(" + DataHelper.GetParameterName("userId0") + "," + DataHelper.GetParameterName("kstedNr") + ")";
            try
            {
                parameters = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId), DataHelper.GetParameter("kstedNr", kstedNr) };
                result = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Removes every cost-centre link of the user and returns how many were removed, 0 for a
        /// user with none. The DELETE runs through ExecuteReader, and the count is read from the
        /// closed reader.
        /// </summary>
        public int SlettBrukerKsted(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "Delete from bruker_ksted where bruker_id =" + DataHelper.GetParameterName("userId0");
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
            // RecordsAffected is read after Close, which IDataReader allows. The method returns 0
            // when no reader was created.
            return dataReader?.RecordsAffected ?? 0;
        }

        /// <summary>
        /// Adds one setup link to bruker_ks_oppsett. The INSERT runs through ExecuteReader and the
        /// reader is closed at once. No count is returned, and errors reach the caller unwrapped.
        /// </summary>
        public void InsertIntoUserCostCenterSetup(string userId, int costCenterSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, costCenterSetupId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "INSERT INTO bruker_ks_oppsett(bruker_id,oppsett_nr) VALUES(" + DataHelper.GetParameterName("userId0") + "," + DataHelper.GetParameterName("costCenterSetupId") + ")";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId), 
                    DataHelper.GetParameter("costCenterSetupId", costCenterSetupId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes all of a user's setup links in bruker_ks_oppsett. When the set is replaced, this
        /// runs before InsertIntoUserCostCenterSetup, because running it afterwards would remove
        /// the new rows too.
        /// </summary>
        public void DeleteFromUserCostCenterSetup(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "DELETE FROM bruker_ks_oppsett WHERE bruker_id=" + DataHelper.GetParameterName("userId0");
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Adds one group membership and returns the inserted row count, 1 on success. A null
        /// userId throws NullReferenceException from ToLower before any SQL runs. Whatever case the
        /// caller used, the stored id is lowercase, which is the form
        /// ChangeBrukerIdOnBrukerBrukerGruppe later searches for.
        /// </summary>
        public int NyBrukerBrukerGruppe(string userId, int brukergruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, brukergruppeNr, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var parameters = new IDataParameter[0];
            var result = 0;
            // Group memberships are always stored with a lowercased user id. ListAllUserMenuAccess
            // also lowercases keys when reading.
            userId = userId.ToLower();
            var commandText = "INSERT INTO brukerbrukergruppe(bruker_id,brukergruppe_nr) VALUES(" + DataHelper.GetParameterName("userId0") + "," + DataHelper.GetParameterName("brukergruppeNr") + ")";
            try
            {
                parameters = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("brukergruppeNr", brukergruppeNr)
                };
                result = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Removes every group membership of the user and returns how many rows went, 0 for none.
        /// The id is sent as passed and is not lowercased as it is in NyBrukerBrukerGruppe and
        /// ChangeBrukerIdOnBrukerBrukerGruppe.
        /// </summary>
        public int SlettBrukerBrukerGruppe(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "Delete from brukerbrukergruppe where bruker_id =" + DataHelper.GetParameterName("userId0");
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, parameters);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
            return dataReader?.RecordsAffected ?? 0;
        }

        /// <summary>
        /// Returns true when at least one bruker row matches userId case-insensitively. The COUNT
        /// from ExecuteScalar is converted with Convert.ToInt32. A count of 2, for example from ids
        /// that differ only in case, still gives true.
        /// </summary>
        public bool CheckIfBrukerIdIsInUse(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            // LIKE is used, so % and _ in userId act as wildcards. The match ignores case on both
            // sides.
            var commandText = "SELECT COUNT(*) FROM bruker where lower(bruker_id) like lower(" + DataHelper.GetParameterName("userId0") + ") ";
            var isInUse = (transaction == null ? Convert.ToInt32(dataHelperObject.ExecuteScalar(CommandType.Text, commandText, parameters)) : Convert.ToInt32(dataHelperObject.ExecuteScalar(transaction, CommandType.Text, commandText, parameters))) != 0;
            Log.TraceExit(isInUse);
            return isInUse;
        }

        /// <summary>
        /// Moves manager_id in work_schedule_row_state from the old id to the new one through
        /// DapperHelper, which receives the transaction as given, null included. The method carries
        /// the Log attribute and makes no Trace calls itself.
        /// </summary>
        [Log]
        public void ChangeUserIdInRowStates(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            // This statement names its parameters with @ directly, unlike the GetParameterName
            // style elsewhere.
            var commandText = "UPDATE work_schedule_row_state SET manager_id = @newUserId WHERE manager_id = @oldUserId";           
            // The names added here, newUserId and oldUserId, must match the @ names written into
            // the statement above.
            var @params = new DynamicParameters();
            @params.Add("newUserId", newUserId);
            @params.Add("oldUserId", oldUserId);
            DapperHelper.Execute(commandText, @params, transaction);
        }

        /// <summary>
        /// Moves user_id in shift_summary to the new id. The placeholders come from
        /// GetParameterName, while the values go through Dapper's DynamicParameters. The names
        /// added below must be the same strings passed to GetParameterName.
        /// </summary>
        [Log]
        public void ChangeUserIdInShiftSummaries(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            var commandText = "UPDATE shift_summary SET user_id = " + DataHelper.GetParameterName("newUserId") + " WHERE user_id = " + DataHelper.GetParameterName("oldUserId");
            var @params = new DynamicParameters();
            @params.Add("newUserId", newUserId);
            @params.Add("oldUserId", oldUserId);
            DapperHelper.Execute(commandText, @params, transaction);
        }

        /// <summary>
        /// Points export setups (exportsetup.brukerID) owned by the old id at the new id. As in
        /// every rename method here, userId0 holds the new id for SET and userId1 the old id for
        /// WHERE; swapping them would rename in the opposite direction. The affected-row count is
        /// discarded, so an id with no rows changes nothing and raises no error.
        /// </summary>
        public void ChangeBrukerIdOnExportSetup(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "UPDATE exportsetup SET brukerID=" + DataHelper.GetParameterName("userId0") + " WHERE brukerID=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves manager_id in user_favourites_menu from the old user to the new one. The
        /// parameters are named as usernames but are bound with GetUserIdParam like the other ids.
        /// </summary>
        public void ChangeBrukerIdOnMenuFavourites(string oldUsername, string newUsername, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUsername, newUsername, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUsername),
                DataHelper.GetUserIdParam("userId1", oldUsername)
            };
            var commandText = "UPDATE user_favourites_menu SET manager_id = " + DataHelper.GetParameterName("userId0") + " WHERE manager_id = " + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves manager_id in menu_fav_created, with the same binding and direction as
        /// ChangeBrukerIdOnMenuFavourites.
        /// </summary>
        public void ChangeBrukerIdOnMenuDefaultsCreated(string oldUsername, string newUsername, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUsername, newUsername, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUsername),
                DataHelper.GetUserIdParam("userId1", oldUsername)
            };
            var commandText = "UPDATE menu_fav_created SET manager_id = " + DataHelper.GetParameterName("userId0") + " WHERE manager_id = " + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in sys_rapp_valg to the new id. DeleteUserFromSysRappValg removes the
        /// same rows instead of moving them.
        /// </summary>
        public void ChangeBrukerIdOnSysRappValg(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update sys_rapp_valg set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in stempling_korreksjon to the new id. Only rows holding exactly the old
        /// id as bound are changed.
        /// </summary>
        public void ChangeBrukerIdOnStemplingKorreksjon(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update stempling_korreksjon set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in wt_bruker_system to the new id. DeleteUserFromWtBrukerSystem removes
        /// these rows instead.
        /// </summary>
        public void ChangeBrukerIdOnWTBrukerSystem(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update wt_bruker_system set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes every calendar-series link of the user from BrukerCalenderSeries. On failure the
        /// user id is written to the trace log, and throw; rethrows the original exception with its
        /// stack trace. DeleteCalenderSeriesForBruker runs a similar DELETE but wraps failures in
        /// CouldNotFetchDataException.
        /// </summary>
        public void DeleteUserFromBrukerCalenderSeries(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var commandText = "DELETE FROM BrukerCalenderSeries where BrukerId = " + DataHelper.GetParameterName("userId0");
            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting user " + userId + " from wt_bruker_system", e);
                throw;
            }
        }

        /// <summary>
        /// Removes the user's rows from wt_bruker_system. Failures are logged with the user id and
        /// rethrown unchanged, and TraceExit is then skipped.
        /// </summary>
        public void DeleteUserFromWtBrukerSystem(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var commandText = "DELETE FROM wt_bruker_system where bruker_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting user " + userId + " from wt_bruker_system", e);
                throw;
            }
        }

        /// <summary>
        /// Removes the user's rows from systemmeldinger. The table is addressed with the trc schema
        /// prefix, so the connection's default schema does not affect which table is used.
        /// </summary>
        public void DeleteUserFromSystemmeldinger(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var commandText = "DELETE FROM trc.systemmeldinger where bruker_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting user " + userId + " from wt_bruker_system", e);
                throw;
            }
        }

        /// <summary>
        /// Removes the user's saved rows from sys_rapp_valg, with the same log-and-rethrow handling
        /// as the other DeleteUserFrom methods.
        /// </summary>
        public void DeleteUserFromSysRappValg(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var commandText = "DELETE FROM sys_rapp_valg where bruker_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting user " + userId + " from wt_bruker_system", e);
                throw;
            }
        }

        /// <summary>
        /// Removes rows from trc.oversikt whose over_bruker column holds the user id. This table
        /// uses over_bruker where most tables here use bruker_id.
        /// </summary>
        public void DeleteUserFromOversikt(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var commandText = "DELETE FROM trc.oversikt where over_bruker = " + DataHelper.GetParameterName("userId0");
            try
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure deleting user " + userId + " from wt_bruker_system", e);
                throw;
            }
        }
        /// <summary>
        /// Moves bruker_id in the logg table to the new id, so entries made under the old id are
        /// then found under the new one.
        /// </summary>
        public void ChangeBrukerIdOnLogg(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update logg set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in resultat_korreksjon to the new id.
        /// </summary>
        public void ChangeBrukerIdOnResultatKorreksjon(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update resultat_korreksjon set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves group memberships to the new id. A null id throws NullReferenceException from
        /// ToLower before the update is sent.
        /// </summary>
        public void ChangeBrukerIdOnBrukerBrukerGruppe(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // Both ids are lowercased to match how NyBrukerBrukerGruppe stores ids in this table.
            // The other rename methods compare ids as passed.
            oldUserId = oldUserId.ToLower();
            newUserId = newUserId.ToLower();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update brukerbrukergruppe set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in PassordInfo to the new id.
        /// </summary>
        public void ChangeBrukerIdOnPassordInfo(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update PassordInfo set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves the owner column BrukerId in ProsjektOppsett to the new id. This table and the
        /// next four setup tables name the column BrukerId rather than bruker_id.
        /// </summary>
        public void ChangeBrukerIdOnProsjektOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update ProsjektOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in ApplikasjonOppsett to the new id.
        /// </summary>
        public void ChangeBrukerIdOnApplikasjonOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update ApplikasjonOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in OppfolgingOppsett to the new id.
        /// </summary>
        public void ChangeBrukerIdOnOppfolgingOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update OppfolgingOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in GeneriskOppsett to the new id.
        /// </summary>
        public void ChangeBrukerIdOnGeneriskOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update GeneriskOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves utlaant_til_bruker_id in Utlaan to the new id. This is the only user column in
        /// that table that this method touches.
        /// </summary>
        public void ChangeBrukerIdOnUtlaan(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update Utlaan set utlaant_til_bruker_id=" + DataHelper.GetParameterName("userId0") + " where utlaant_til_bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Shared body for the rename methods that pass a table and a column name. It traces its
        /// arguments, runs one UPDATE, discards the row count and adds no exception handling.
        /// skipIfTableMissing defaults to false, so callers that omit it need the table to exist.
        /// </summary>
        private void ChangeBrukerIdOnTable(string tableName, string userColumnName, string oldId, string newId, ITransactionHelper transaction, bool skipIfTableMissing = false)
        {
            Log.TraceEntry(new object[] { tableName, userColumnName, oldId, newId, transaction });
            // Table and column names are concatenated into the SQL, so they must come from the
            // fixed names in this class. Only the user ids are parameters.
            var commandText = "UPDATE " + tableName + " SET " + userColumnName + " = " + DataHelper.GetParameterName("userId0") + " WHERE " + userColumnName + " = " + DataHelper.GetParameterName("userId1");
            // With skipIfTableMissing, the update runs only when the table exists in the dbo
            // schema. Without it, a missing table makes the command fail.
            if (skipIfTableMissing)
                commandText = "IF OBJECT_ID(N'dbo." + tableName + "', N'U') IS NOT NULL " + commandText;

            // The parameter order matches the other rename methods: the new id is userId0 and the
            // old id is userId1.
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newId),
                DataHelper.GetUserIdParam("userId1", oldId)
            };
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        public void ChangeBrukerIdOnAmlHandleViolations(string oldId, string newId, ITransactionHelper transaction)
        {
            // Example: this call builds "UPDATE aml_handle_violations SET handled_by_user_id =
            // <userId0> WHERE handled_by_user_id = <userId1>". skipIfTableMissing is left false,
            // so a database without this table makes the call fail.
            ChangeBrukerIdOnTable("aml_handle_violations", "handled_by_user_id", oldId, newId, transaction);
        }

        /// <summary>
        /// Moves limited_to_user in dashboard_setup to the new id through ChangeBrukerIdOnTable.
        /// </summary>
        public void ChangeBrukerIdOnDashboardSetup(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            ChangeBrukerIdOnTable("dashboard_setup", "limited_to_user", oldUserId, newUserId, transaction);
        }

        /// <summary>
        /// Moves user_id in dashboard_setup_assignment to the new id through ChangeBrukerIdOnTable.
        /// </summary>
        public void ChangeBrukerIdOnDashboardSetupAssignment(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            ChangeBrukerIdOnTable("dashboard_setup_assignment", "user_id", oldUserId, newUserId, transaction);
        }

        /// <summary>
        /// Passes true for skipIfTableMissing, so on a database without work_schedule_overview_note
        /// the call completes without error and changes nothing.
        /// </summary>
        public void ChangeBrukerIdOnWorkScheduleOverviewNote(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            ChangeBrukerIdOnTable("work_schedule_overview_note", "bruker_id", oldUserId, newUserId, transaction, true);
        }

        /// <summary>
        /// Same as the overview-note rename, for work_schedule_template_note, which also tolerates
        /// a missing table.
        /// </summary>
        public void ChangeBrukerIdOnWorkScheduleTemplateNote(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            ChangeBrukerIdOnTable("work_schedule_template_note", "bruker_id", oldUserId, newUserId, transaction, true);
        }

        /// <summary>
        /// Moves user_id in aml_setup to the new id. Unlike ChangeBrukerIdOnAmlHandleViolations, it
        /// builds its SQL directly instead of going through ChangeBrukerIdOnTable.
        /// </summary>
        public void ChangeBrukerIdOnAmlOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update aml_setup set user_id=" + DataHelper.GetParameterName("userId0") + " where user_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in GodkjenningOppsett to the new id.
        /// </summary>
        public void ChangeBrukerIdOnGodkjenningOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update GodkjenningOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Changes other users' bruker rows, not the renamed user's own bruker_id column.
        /// </summary>
        public void ChangeFullmaktBrukerIdOnBruker(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            // Moves delegations (FullmaktBrukerId) that other users gave to the old id over to the
            // new id.
            var commandText = "Update bruker set FullmaktBrukerId=" + DataHelper.GetParameterName("userId0") + " where FullmaktBrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in bruker_ks_oppsett, the table that ListUserCostCenterSetup reads, to
        /// the new id.
        /// </summary>
        public void ChangeBrukerIdOnBrukerKsOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update bruker_ks_oppsett set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in bruker_ksted, the table that ListBrukerKsted reads, to the new id.
        /// </summary>
        public void ChangeBrukerIdOnBrukerKsted(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update bruker_ksted set bruker_id=" + DataHelper.GetParameterName("userId0") + " where bruker_id=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in BrukerCalenderSeries to the new id, so ListBrukerCalenderSeries finds
        /// the links under it afterwards.
        /// </summary>
        public void ChangeBrukerIdOnBrukerCalenderSeries(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update BrukerCalenderSeries set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in FravaerOppsett to the new id.
        /// </summary>
        public void ChangeBrukerIdOnFravaerOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update FravaerOppsett set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in BrukerSchemaseries to the new id, so ListBrukerSchemaSeries and
        /// GetSchemaSeriesbySeriesId find the links under it afterwards.
        /// </summary>
        public void ChangeBrukerIdOnBrukerSchemaseries(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update BrukerSchemaseries set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the user's field filters as pairs of pfeltid and pfilter in a
        /// StringIdOgStringListe. The loop advances through BrukerPfeltOppsettReader's own Read
        /// rather than the raw reader, and values come from its Pfeltid and Pfilter properties.
        /// Errors reach the caller unwrapped after the reader is closed.
        /// </summary>
        [Obsolete("Use ListBrukerPfeltOppsett instead. NOTE: return value differs.")]
        public StringIdOgStringListe ListPfeltOppsettForBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var result = new StringIdOgStringListe();
            // Rows with an empty filter are skipped in the loop as well as NULL ones in SQL.
            var commandText = "SELECT pfeltid, pfilter FROM BrukerPfeltOppsett WHERE bruker_id = " + DataHelper.GetParameterName("userId0") + " and pfilter is not null";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var brukerPfeltOppsettReader = new BrukerPfeltOppsettReader(dataReader);
                while (brukerPfeltOppsettReader.Read())
                {
                    if (!string.IsNullOrEmpty(brukerPfeltOppsettReader.Pfilter))
                    {
                        result.Add(brukerPfeltOppsettReader.Pfeltid, brukerPfeltOppsettReader.Pfilter);
                    }
                }
            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the same rows as the obsolete method, as a GeneriskIdOgVerdiListe keyed by
        /// pfeltid. An unknown user or a user with no filters gives an empty list.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListBrukerPfeltOppsett(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "SELECT pfeltid, pfilter FROM brukerpfeltoppsett WHERE bruker_id = " + DataHelper.GetParameterName("userId0") + " and pfilter is not null";

            GeneriskIdOgVerdiListe<string, string> cargo;
            var filterByPfeltId = new Dictionary<string, string>();
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };

                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var brukerPfeltOppsettReader = new BrukerPfeltOppsettReader(dataReader);
                while (brukerPfeltOppsettReader.Read())
                {
                    // Add throws if the user has two rows with the same pfeltid. An empty filter
                    // is kept here, unlike the obsolete method.
                    filterByPfeltId.Add(brukerPfeltOppsettReader.Pfeltid, brukerPfeltOppsettReader.Pfilter);
                }
            }
            finally
            {
                dataReader?.Close();
            }
            cargo = new GeneriskIdOgVerdiListe<string, string>(filterByPfeltId);
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Removes all of the user's field filters. LagreBrukerPfeltOppsett only inserts, so saving
        /// a new set starts with this call. Otherwise a repeated pfeltid can leave two rows, which
        /// makes ListBrukerPfeltOppsett throw.
        /// </summary>
        public void SlettBrukerPfeltOppsett(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "DELETE FROM brukerpfeltoppsett where bruker_id = " + DataHelper.GetParameterName("userId0");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one filter row. pfeltId and pfilter are bound with GetParameter, and the user id
        /// with GetUserIdParam. A row stored with a NULL pfilter is left out by the SQL of both
        /// list methods, and the obsolete one also skips empty filters.
        /// </summary>
        public void LagreBrukerPfeltOppsett(string userId, string pfeltId, string pfilter, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, pfeltId, pfilter, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("pfeltId", pfeltId),
                DataHelper.GetUserIdParam("userId0", userId),
                DataHelper.GetParameter("pfilter", pfilter)
            };
            var commandText = "INSERT INTO brukerpfeltoppsett (pfeltid, bruker_id, pfilter) VALUES (" + DataHelper.GetParameterName("pfeltId") + "," + DataHelper.GetParameterName("userId0") + "," + DataHelper.GetParameterName("pfilter") + ")";
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves bruker_id in brukerpfeltoppsett to the new id, so the list methods find the
        /// filters under it afterwards.
        /// </summary>
        public void ChangeBrukerIdOnBrukerPfeltOppsett(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "UPDATE brukerpfeltoppsett set bruker_id = " + DataHelper.GetParameterName("userId0") + " where bruker_id = " + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sets ansatt.logginn_brukernavn to the new id for every employee whose employee_id equals
        /// the old user's bruker_ansatt_nr.
        /// </summary>
        public void ChangeBrukerIdOnAnsatt(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            // The subquery finds the employee through the bruker row that still has the old id.
            // This update must therefore run before that row is renamed, or it matches nothing.
            var commandText = "update ansatt set logginn_brukernavn = " + DataHelper.GetParameterName("userId0") + " where employee_id in (select bruker_ansatt_nr from bruker where bruker_id = " + DataHelper.GetParameterName("userId1") + ")";
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the user's schema-series links. The id is bound with GetParameter under the name
        /// userId, whereas most methods here use GetUserIdParam under userId0. Failures are wrapped
        /// in CouldNotFetchDataException with the user id in the message, and TraceExit is then
        /// skipped.
        /// </summary>
        public void DeleteSchemaSeriesForBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = "DELETE FROM brukerSchemaSeries where brukerId=" + DataHelper.GetParameterName("userId");
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("userId", userId)
                };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting brukerSchemaSeries for brukerid = " + userId, e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the user's calendar-series links, binding the id with GetUserIdParam. Failures
        /// are wrapped in CouldNotFetchDataException.
        /// </summary>
        public void DeleteCalenderSeriesForBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = "DELETE FROM brukerCalenderSeries where brukerId=" + DataHelper.GetParameterName("userId0");
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting brukerCalenderSeries for brukerid = " + userId, e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes all user_settings rows for the manager id, binding it with GetParameter.
        /// Failures become CouldNotDeleteDataException. ChangeBrukerIdOnUserSettings moves the same
        /// rows instead of removing them.
        /// </summary>
        public void DeleteUserSettingsForManager(string managerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { managerId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = "DELETE FROM user_settings where manager_id = " + DataHelper.GetParameterName("managerId");
            try
            {
                var @params = new IDataParameter[] { DataHelper.GetParameter("managerId", managerId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotDeleteDataException("Error while deleting user settings", e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Links one schema series to a user. Any failure is wrapped in CouldNotFetchDataException,
        /// with both ids in the message.
        /// </summary>
        public void NewSchemaSeriesBruker(long schemaSeriesId, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemaSeriesId, userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = " INSERT INTO brukerSchemaSeries (schemaSeriesID,brukerId ) VALUES (" + DataHelper.GetParameterName("schemaSeriesId") + "," + DataHelper.GetParameterName("userId0") + ")";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("schemaSeriesId", schemaSeriesId),
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException(string.Format("Error while inserting brukerSchemaSeries schemaseriedId = {0}, brukerId = {1} ", schemaSeriesId, userId), e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Links one calendar series to a user, with the same wrapping as NewSchemaSeriesBruker.
        /// </summary>
        public void NewCalenderSeriesBruker(long calenderSeriesId, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calenderSeriesId, userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = " INSERT INTO brukerCalenderSeries (calenderSeriesID,brukerId ) VALUES (" + DataHelper.GetParameterName("calenderSeriesId") + "," + DataHelper.GetParameterName("userId0") + ")";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("calenderSeriesId", calenderSeriesId),
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException(string.Format("Error while inserting brukerCalenderSeries calenderSeriesId = {0}, brukerId = {1}", calenderSeriesId, userId), e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the user's schema-series ids as pairs of the userId argument and the series id.
        /// GetSchemaSeriesbySeriesId returns the full series rows behind the same links.
        /// </summary>
        public RelationList<string, long> ListBrukerSchemaSeries(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationList<string, long> cargo;
            var @params = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "Select brukerId Id,schemaSeriesID Verdi from brukerSchemaSeries where brukerId =" + DataHelper.GetParameterName("userId0");
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var idNavnOgLongReader = new IdNavnOgLongReader(dataReader);
                var schemaSeriesPairs = new List<Pair<string, long>>();
                while (dataReader.Read())
                {
                    schemaSeriesPairs.Add(new Pair<string, long>(userId, idNavnOgLongReader.Verdi));
                }
                cargo = new RelationList<string, long>(schemaSeriesPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the user's calendar-series ids as pairs of the userId argument and the series
        /// id. GetCalenderSeriesbySeriesId returns the full rows behind them.
        /// </summary>
        public RelationList<string, long> ListBrukerCalenderSeries(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationList<string, long> cargo;
            var @params = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", userId)
            };
            var commandText = "Select brukerId Id,calenderSeriesID Verdi from brukerCalenderSeries where brukerId =" + DataHelper.GetParameterName("userId0");
            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var idNavnOgLongReader = new IdNavnOgLongReader(dataReader);
                var calenderSeriesPairs = new List<Pair<string, long>>();
                while (dataReader.Read())
                {
                    calenderSeriesPairs.Add(new Pair<string, long>(userId, idNavnOgLongReader.Verdi));
                }
                cargo = new RelationList<string, long>(calenderSeriesPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Takes a user id and returns the calenderSeries rows linked to that user through
        /// brukerCalenderSeries. Each row becomes a CalenderSeriesCargo with id, description,
        /// FromNr and ToNr. A series linked twice appears once, because the links are used through
        /// IN. Any failure, including one during mapping, is wrapped in CouldNotFetchDataException,
        /// and the finally closes the reader after the catch has run.
        /// </summary>
        public List<CalenderSeriesCargo> GetCalenderSeriesbySeriesId(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var calenderSeries = new List<CalenderSeriesCargo>();
            // Series are ordered by FromNr, then ToNr.
            var commandText = "select * from calenderSeries where calenderSeriesID in (select calenderSeriesID from brukerCalenderSeries where brukerid =" + DataHelper.GetParameterName("userId0") + ") Order by FromNr,ToNr";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var calenderSeriesReader = new CalenderSeriesReader(dataReader);
                while (dataReader.Read())
                {
                    calenderSeries.Add(new CalenderSeriesCargo(calenderSeriesReader.CalenderSeriesID, calenderSeriesReader.Description, calenderSeriesReader.FromNr, calenderSeriesReader.ToNr));
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting CalenderSeries details for brukerid = " + userId, e);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(calenderSeries);
            return calenderSeries;
        }

        /// <summary>
        /// Schema-series counterpart of GetCalenderSeriesbySeriesId. It returns the schemaSeries
        /// rows linked through brukerschemaSeries, ordered by FromNr and then ToNr, with the same
        /// error wrapping.
        /// </summary>
        public List<SchemaSeriesCargo> GetSchemaSeriesbySeriesId(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var schemaSeries = new List<SchemaSeriesCargo>();
            var commandText = " select * from schemaSeries where schemaSeriesID in (select schemaSeriesID from brukerschemaSeries where brukerid =" + DataHelper.GetParameterName("userId0") + ") Order by FromNr,ToNr ";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var schemaSeriesReader = new SchemaSeriesReader(dataReader);
                while (dataReader.Read())
                {
                    schemaSeries.Add(new SchemaSeriesCargo(schemaSeriesReader.SchemaSeriesID, schemaSeriesReader.Description, schemaSeriesReader.FromNr, schemaSeriesReader.ToNr));
                }
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting schemaSeries details for brukerid =  " + userId, e);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(schemaSeries);
            return schemaSeries;
        }

        /// <summary>
        /// Returns the company numbers (firmaNr) linked to the user in BrukerEksportFirma, as pairs
        /// of the userId argument and the number.
        /// </summary>
        public RelationList<string, int> ListbrukerEksportFirma(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationList<string, int> cargo;
            var commandText = "SELECT brukerId as Id, firmaNr as Verdi " +
                " FROM BrukerEksportFirma where brukerId = " +
                DataHelper.GetParameterName("userId0");
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var idNavnOgIntReader = new IdNavnOgIntReader(dataReader);
                var exportCompanyPairs = new List<Pair<string, int>>();
                while (dataReader.Read())
                {
                    exportCompanyPairs.Add(new Pair<string, int>(userId, idNavnOgIntReader.Verdi));
                }
                cargo = new RelationList<string, int>(exportCompanyPairs);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Links one company number to the user. The INSERT runs through ExecuteReader, no count is
        /// returned, and errors reach the caller unwrapped.
        /// </summary>
        public void NewEksportFirmaBruker(string userId, int firmaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, firmaNr, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "INSERT INTO BrukerEksportFirma (brukerId, firmaNr) values (" + DataHelper.GetParameterName("userId0") + "," + DataHelper.GetParameterName("firmaNr") + ")";
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("firmaNr", firmaNr)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes every company link of the user. When the set is replaced, it runs before
        /// NewEksportFirmaBruker, so the new rows are not removed.
        /// </summary>
        public void DeleteEksportFirmaBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var commandText = "DELETE FROM BrukerEksportFirma where brukerId = " + DataHelper.GetParameterName("userId0");
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves BrukerId in BrukerEksportFirma to the new id, so ListbrukerEksportFirma finds the
        /// links under it afterwards.
        /// </summary>
        public void ChangeBrukerIdOnEksportFirma(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            var commandText = "Update BrukerEksportFirma set BrukerId=" + DataHelper.GetParameterName("userId0") + " where BrukerId=" + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves manager_id in user_settings to the new id. It binds with GetUserIdParam, while
        /// DeleteUserSettingsForManager binds the same column with GetParameter.
        /// </summary>
        public void ChangeBrukerIdOnUserSettings(string oldManagerId, string newManagerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldManagerId, newManagerId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var parameters = new IDataParameter[]
            {
                DataHelper.GetUserIdParam("userId0", newManagerId),
                DataHelper.GetUserIdParam("userId1", oldManagerId)
            };
            var commandText = "UPDATE user_settings SET manager_id = " + DataHelper.GetParameterName("userId0") + " WHERE manager_id = " + DataHelper.GetParameterName("userId1");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves approved_by in vacation_transfer_request through DapperHelper. The anonymous
        /// object's property names, newManagerId and oldManagerId, supply the values for the
        /// placeholders named by GetParameterName.
        /// </summary>
        [Log]
        public void ChangeUserIdOnVacationTransferRequest(string oldManagerId, string newManagerId, ITransactionHelper transaction)
        {
            var commandText = "UPDATE vacation_transfer_request SET approved_by=" + DataHelper.GetParameterName("newManagerId") + " WHERE approved_by=" + DataHelper.GetParameterName("oldManagerId");
            DapperHelper.Execute(commandText, new {
                newManagerId,
                oldManagerId
            }, transaction);
        }

        /// <summary>
        /// Lists positions from the employee and employee_position tables, unlike
        /// ListPositionsInLists, which reads the ansatt table. The inner join leaves out employees
        /// with no position. An employee with two positions yields two entries, one per
        /// position_id. read_only is fixed at 0 and assignedToUser is always true. Only the
        /// transaction is traced on entry, not includeDeleted.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList ListAllPositions(ITransactionHelper transaction, bool includeDeleted = false)
        {
            Log.TraceEntry(new object[] { transaction });
            var employeeAssignmentCargoList = new EmployeeAssignmentCargoDictionaryList();
            IDataReader dataReader = null;
            var dataHelperObject = DataHelper.GetDataHelperObject();
            // The excluded id is bound as a parameter here, while ListPositionsInLists writes its
            // excluded value into the SQL text.
            var commandText = @"
            SELECT
                p.external_position_id, p.position_correlation_id,
                e.employee_id, e.external_employee_id, p.salary_table_id, p.salary_id, p.position_id, p.department_id, e.first_name, e.last_name, p.card_number, e.email,
                e.phone, p.project_setup_id, p.position_start_date, p.position_end_date, e.birth_date, p.company_id, p.default_job_selection,
                p.description, e.employee_start_date, e.employee_end_date, e.social_security_number, p.hourly_wage,
                p.pfield1_id, p.pfield2_id, p.pfield3_id, p.pfield4_id, p.pfield5_id, p.setup_id, p.deleted, 0 as read_only,
                p.working_percentage AS WorkingPercentage, p.primary_position
            FROM employee e
            INNER JOIN  employee_position p ON e.employee_id = p.employee_id WHERE e.employee_id <> " + DataHelper.GetParameterName("ResignedEmployeeId");


            // Excludes the employee with id -999, passed under the name ResignedEmployeeId.
            var @params = new IDataParameter[]
            {
                 DataHelper.GetParameter("ResignedEmployeeId", -999)
            };

            if (!includeDeleted)
            {
                // Deleted positions are left out unless includeDeleted is set.
                commandText = commandText + " AND p.deleted = 0";
            }

            try
            {
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, commandText, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, commandText, @params);
                var assignmentCargoReader = new UserAssignedPositionReader(dataReader);
                while (dataReader.Read())
                {
                    var cargo = new EmployeeAssignmentCargo(
                    assignmentCargoReader.ExternalPositionId,
                    assignmentCargoReader.CorrelationId,
                    assignmentCargoReader.EmployeeId,
                    assignmentCargoReader.WageGroupId,
                    assignmentCargoReader.SalaryId,
                    assignmentCargoReader.ExternalEmployeeId,
                    assignmentCargoReader.PositionId,
                    assignmentCargoReader.LastName,
                    assignmentCargoReader.FirstName,
                    assignmentCargoReader.DepartmentId,
                    assignmentCargoReader.CardNumber,
                    assignmentCargoReader.Email,
                    assignmentCargoReader.ProjectSetupId,
                    assignmentCargoReader.PositionStartDate,
                    assignmentCargoReader.PositionEndDate,
                    assignmentCargoReader.BirthDate,
                    assignmentCargoReader.CompanyId,
                    assignmentCargoReader.DefaultJobSelection,
                    assignmentCargoReader.Description,
                    assignmentCargoReader.SocialSecurityNumber,
                    assignmentCargoReader.ApplicationSetupId,
                    assignmentCargoReader.EmployeeStartDate,
                    assignmentCargoReader.EmployeeEndDate,
                    assignmentCargoReader.Phone,
                    assignmentCargoReader.HourlyWage,
                    assignmentCargoReader.Pfield1,
                    assignmentCargoReader.Pfield2,
                    assignmentCargoReader.Pfield3,
                    assignmentCargoReader.Pfield4,
                    assignmentCargoReader.Pfield5,
                    assignmentCargoReader.IsDeleted,
                    assignmentCargoReader.ReadOnly,
                    assignmentCargoReader.WorkingPercentage,
                    assignmentCargoReader.IsPrimaryPosition,
                    assignedToUser: true);
                    // Add is keyed by position id.
                    employeeAssignmentCargoList.Add(cargo.PositionId, cargo);
                }

            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit(employeeAssignmentCargoList);
            return employeeAssignmentCargoList;
        }

        /// <summary>
        /// Hands the rename to SharedDALHelper.ReplaceIdInGivenTableForGivenColumns with the same
        /// arguments. T lets ids of any type pass through unchanged, and this method adds no
        /// logging or error handling of its own.
        /// </summary>
        public void ReplaceUserInGivenTableForGivenColumns<T>(string tableName, string columnToChange, T oldUserId, T newUserId, ITransactionHelper transaction)
        {
            SharedDALHelper.ReplaceIdInGivenTableForGivenColumns(tableName, columnToChange, oldUserId, newUserId, transaction);
        }

        /// <summary>
        /// tableName, columnToChange and positionIdColName are concatenated into both the UPDATE
        /// and the correlated NOT EXISTS, so they must be fixed identifiers. Only the two ids are
        /// bound. A failure is logged with the table, column and both ids, then rethrown unchanged.
        /// </summary>
        public void ReplaceUserInTablesWithPositionId(string tableName, string columnToChange, string positionIdColName, string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { tableName, columnToChange, positionIdColName, oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new List<IDataParameter> {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            try
            {
                // Rows are renamed except where the old id is the login of the employee who holds
                // that row's position. Example: if user "ola" is the login of the employee holding
                // position 12, a row with ("ola", position 12) keeps "ola", and rows for other
                // positions change.
                var commandText = "UPDATE " + tableName + " SET " + columnToChange + "=" + 
                                  DataHelper.GetParameterName("userId0") + " WHERE " + columnToChange + "=" + 
                                  DataHelper.GetParameterName("userId1") + 
                                  " AND NOT EXISTS(SELECT * FROM employee JOIN employee_position ep ON ep.employee_id=employee.employee_id JOIN bruker ON bruker.bruker_id=employee.username WHERE bruker.bruker_id=" + tableName + "." + columnToChange + " AND ep.position_id=" + tableName + "." + positionIdColName + ")";
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params.ToArray());
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column " + columnToChange + " in table " + tableName + " from " + oldUserId + " to " + newUserId, e);
                throw;
            }
        }

        /// <summary>
        /// userId2 repeats oldUserId under a third name, because each placeholder is bound to its
        /// own parameter. A row whose username is NULL fails the &lt;&gt; comparison in SQL, so it
        /// is left unchanged too.
        /// </summary>
        public void ReplaceUserInEmployeeTable(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new List<IDataParameter> {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId),
                DataHelper.GetUserIdParam("userId2", oldUserId)
            };
            try
            {
                // Employees whose own username is the old id are left unchanged. Only changes made
                // by that user on other employees are renamed.
                var commandText = "UPDATE employee SET employee_last_changed_by=" +  DataHelper.GetParameterName("userId0") + " WHERE employee_last_changed_by=" + DataHelper.GetParameterName("userId1") + " AND username<>" + DataHelper.GetParameterName("userId2");
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params.ToArray());
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column employee_last_changed_by in table employee from " + oldUserId + " to " + newUserId, e);
                throw;
            }
        }

        /// <summary>
        /// Renames position_last_changed_by, except on positions held by the employee whose own
        /// login is the old id. Example: if user1 is the login of employee 7, a position of
        /// employee 7 last changed by user1 keeps user1. Positions of other employees last changed
        /// by user1 get the new id. The protection needs a bruker row for that login, because the
        /// subquery joins through bruker.
        /// </summary>
        public void ReplaceUserInEmployeePositionTable(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new List<IDataParameter> {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            try
            {
                var commandText = "UPDATE employee_position "+
                                  " SET position_last_changed_by=" +  DataHelper.GetParameterName("userId0") +
                                  " WHERE position_last_changed_by=" + DataHelper.GetParameterName("userId1") +
                                  " AND NOT EXISTS(SELECT * FROM employee JOIN bruker ON employee.username=bruker.bruker_id WHERE employee.employee_id=employee_position.employee_id AND bruker.bruker_id=employee_position.position_last_changed_by)";
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params.ToArray());
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column position_last_changed_by in table employee_position from " + oldUserId + " to " + newUserId, e);
                throw;
            }
        }

        /// <summary>
        /// Renames handtertav in syketilfellefrister, except on deadlines whose incident belongs to
        /// the employee whose login is the old id. The deadline's incident is found by
        /// syketilfelleid, and its employee by syketilfelle.AnsattNr = employee.employee_id. The
        /// subquery uses comma joins, so these WHERE conditions are what link the three tables.
        /// </summary>
        public void ReplaceUserInSickLeaveIncidentDeadlinesTable(string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new List<IDataParameter> {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            try
            {
                var commandText = "UPDATE syketilfellefrister"+
                                  " SET handtertav=" +  DataHelper.GetParameterName("userId0") +
                                  " WHERE handtertav=" + DataHelper.GetParameterName("userId1") +
                                  " AND NOT EXISTS(SELECT * FROM employee,syketilfelle,bruker WHERE syketilfelle.syketilfelleid = syketilfellefrister.syketilfelleid and bruker.bruker_id= employee.username and bruker.bruker_id=syketilfellefrister.handtertav AND employee.employee_id=syketilfelle.AnsattNr)";
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params.ToArray());
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column position_last_changed_by in table employee_position from " + oldUserId + " to " + newUserId, e);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as ReplaceUserInTablesWithPositionId, but protected rows are found by
        /// employee id. A row keeps the old id when its employeeIdColName value is the employee
        /// whose login is that old id. The three names are concatenated into the SQL, and the
        /// failure handling is the same log-and-rethrow.
        /// </summary>
        public void ReplaceUserInTablesWithEmployeeId(string tableName, string columnToChange, string employeeIdColName, string oldUserId, string newUserId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { tableName, columnToChange, employeeIdColName, oldUserId, newUserId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new List<IDataParameter> {
                DataHelper.GetUserIdParam("userId0", newUserId),
                DataHelper.GetUserIdParam("userId1", oldUserId)
            };
            try
            {
                var commandText = "UPDATE " + tableName + " SET " + columnToChange + "=" + 
                                  DataHelper.GetParameterName("userId0") + " WHERE " + columnToChange + "=" + 
                                  DataHelper.GetParameterName("userId1") + 
                                  " AND NOT EXISTS(SELECT * FROM employee JOIN bruker ON bruker.bruker_id = employee.username WHERE bruker.bruker_id=" + tableName + "." + columnToChange + " AND employee.employee_id=" + tableName + "." + employeeIdColName + ") ";
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params.ToArray());
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params.ToArray());
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while renaming column " + columnToChange + " in table " + tableName + " from " + oldUserId + " to " + newUserId, e);
                throw;
            }
        }

        /// <summary>
        /// Deletes the bruker row as SlettBruker does, but logs a failure with the user id before
        /// rethrowing it unchanged.
        /// </summary>
        public void DeleteUser(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var commandText = "DELETE FROM bruker WHERE bruker_id = " + DataHelper.GetParameterName("userId0");
            try
            {
                var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
                if (transaction == null)
                {
                    dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
                }
                else
                {
                    dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while trying to delete " + userId + " from bruker table", e);
                throw;
            }
        }

        /// <summary>
        /// Clears the e-mail address of one user by id. The trace entry receives one anonymous
        /// object holding the id and transaction, not two separate values. DeleteBrukerEmail runs
        /// the same UPDATE and traces the row count.
        /// </summary>
        public void RemoveEmailFromBruker(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { userId, transaction } });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new[] { DataHelper.GetUserIdParam("userId0", userId) };
            var commandText = "UPDATE bruker set epostadresse = NULL where bruker_id = " + DataHelper.GetParameterName("userId0");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Clears the address on every bruker row linked to the employee number, which may be
        /// several users or none. No count is checked or returned.
        /// </summary>
        public void SetEpostAdresseToNullForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { employeeId, transaction } });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new[] { DataHelper.GetParameter("employeeId", employeeId) };
            var commandText = "UPDATE bruker set epostadresse=NULL where bruker_ansatt_nr=" + DataHelper.GetParameterName("employeeId");
            if (transaction == null)
            {
                dataHelperObject.ExecuteNonQuery(CommandType.Text, commandText, @params);
            }
            else
            {
                dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, commandText, @params);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns at most one entry, mapping bruker_id to the stored address field. An empty
        /// dictionary means no tier matched. Errors are logged and rethrown unchanged, and the
        /// reader is closed in every case.
        /// </summary>
        public Dictionary<string, string> ListManagersWithSimilarEmail(string email, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { email, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Finds at most one user whose stored address matches, checked in four tiers. Tier 1
            // is an exact match. Tier 2 is the first entry of a comma-separated list, tier 3 a
            // middle entry and tier 4 the last entry. For example, "a@x" is found in "b@y,a@x" by
            // tier 4. Each tier takes one row and the outer TOP 1 ... ORDER BY r keeps the best
            // tier. NOLOCK reads without waiting on locks, so rows from uncommitted transactions
            // can be seen.
            var sql = @"
                SELECT TOP 1 bruker_id, epostadresse FROM (
                    SELECT TOP 1 bruker_id, epostadresse, 1 AS r
                    FROM bruker WITH (NOLOCK)
                    WHERE epostadresse IS NOT NULL AND epostadresse = " + DataHelper.GetParameterName("email") + @"
                    UNION ALL
                    SELECT TOP 1 bruker_id, epostadresse, 2 AS r
                    FROM bruker WITH (NOLOCK)
                    WHERE epostadresse IS NOT NULL AND epostadresse LIKE " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 bruker_id, epostadresse, 3 AS r
                    FROM bruker WITH (NOLOCK)
                    WHERE epostadresse IS NOT NULL AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @" + ',%'
                    UNION ALL
                    SELECT TOP 1 bruker_id, epostadresse, 4 AS r
                    FROM bruker WITH (NOLOCK)
                    WHERE epostadresse IS NOT NULL AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @"
                ) x
                ORDER BY r";

            try
            {
                // The address is trimmed before matching, and a null address is sent as an empty
                // string.
                var @params = new[] { DataHelper.GetParameter("email", (email?.Trim() ?? string.Empty)) };
                // Tiers 2 to 4 use LIKE with the address inside the pattern, so % or _ in the
                // address act as wildcards there, while tier 1 compares exactly. Example:
                // searching a@x in a stored "a@x, b@y" matches tier 2. Searching b@y in the same
                // value matches nothing, because the character before b is a space, not a comma.
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, @params);
                var result = new Dictionary<string, string>();
               
                while (dataReader.Read())
                {
                    var empId = DataHelper.Null2NullString(dataReader[0]);
                    var emailDb = DataHelper.Null2NullString(dataReader[1]);
                    // The query returns at most one row, so Add cannot meet a duplicate key here.
                    result.Add(empId, emailDb);
                }
                Log.TraceExit();
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                dataReader?.Close();
            }
        }

        /// <summary>
        /// Example: if user1 is linked to employee 7, (user1, 7) gives true, while (user1, 8) or an
        /// id with no bruker row gives false.
        /// </summary>
        public bool AreBrukerAndEmployeeSame(string userId, int employeeId,ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { userId,employeeId, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var sameCount = 0;

            var sql = "SELECT count(bruker_id) FROM bruker WHERE bruker_id = " +
                      DataHelper.GetParameterName("userId0") +
                      " and bruker_ansatt_nr = " +
                      DataHelper.GetParameterName("employeeId");

            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("employeeId", employeeId)
                };

                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, @params);
               
                while (dataReader.Read())
                {
                    // Holds the count from the single aggregate row, so the method is true only
                    // when the id and the employee number are on the same row.
                    sameCount = Convert.ToInt32(dataReader[0]);
                }
                Log.TraceExit();
            }
            finally
            {
                dataReader?.Close();
            }
            return sameCount > 0;
        }

        /// <summary>
        /// Stores a token and its timestamp string on the user row. The timestamp is bound as
        /// given, with no parsing here. Only the transaction is traced, so the token and user id do
        /// not appear in the entry trace, and there is no TraceExit call.
        /// </summary>
        public int InsertBrukerPasswordResetToken(string managerId, string token, string timestamp, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            var @params = new IDataParameter[]
            {
                DataHelper.GetParameter("token", token),
                DataHelper.GetParameter("timestamp", timestamp),
                DataHelper.GetParameter("managerId", managerId)
            };
            var sql = "UPDATE bruker SET reset_token = " + DataHelper.GetParameterName("token") + ", reset_token_timestamp = " + DataHelper.GetParameterName("timestamp") + "  WHERE bruker_id = " + DataHelper.GetParameterName("managerId");
            // Returns the number of rows updated, which is 0 when no user has that id. Setting a
            // new token replaces any earlier one.
            return transaction != null ? dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sql, @params) : dataHelperObject.ExecuteNonQuery(CommandType.Text, sql, @params);
        }

        /// <summary>
        /// Finds the user holding a reset token and returns its id and stored timestamp in a
        /// UserPasswordResetCargo, with the middle argument always true. No match gives null. The
        /// timestamp is returned as a string from ToString, so any conversion is left to the
        /// caller.
        /// </summary>
        public UserPasswordResetCargo GetPasswordResetTokenTimestamp(string token, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            UserPasswordResetCargo cargo = null;

            var sql = "SELECT bruker_id, reset_token_timestamp FROM bruker WHERE reset_token = " + DataHelper.GetParameterName("token");

            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("token", token)
                };
                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, @params);
               
                var result = 0;
                while (dataReader.Read())
                {
                    // With exactly one match, cargo holds that row. A NULL timestamp becomes an
                    // empty string through ToString on DBNull.
                    cargo = new UserPasswordResetCargo(dataReader[0].ToString(), true, dataReader[1].ToString());
                    // result counts every matching row, so the check below sees the full count
                    // even though cargo keeps only the row read last.
                    result++;
                }

                // If several users share the token, the method returns null. A caller cannot tell
                // this case from "no user has this token".
                if (result > 1)
                {
                    // The finally still closes the reader before null is returned.
                    Log.Warn($"SECURITY WARNING - {result} employees had the same password reset token! Aborting password reset!");
                    return null;
                }
            }
            finally
            {
                dataReader?.Close();
            }

            Log.TraceExit();
            return cargo;
        }

        /// <summary>
        /// Clears token and timestamp together, so GetPasswordResetTokenTimestamp no longer finds
        /// this user by the old token. The manager id is bound with GetParameter, and the row count
        /// is traced but not returned.
        /// </summary>
        public void DeletePasswordResetToken(string managerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            int result;
            var sql = "UPDATE bruker SET reset_token = null, reset_token_timestamp = null WHERE bruker_id = " + DataHelper.GetParameterName("managerId");

            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetParameter("managerId", managerId)
                };

                result = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, sql, @params) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sql, @params);
                // Logs whether a token was actually cleared. A zero count is logged but does not
                // throw.
                Log.TraceEvent(result == 0
                    ? "SECURITY NOTICE - attempted to delete password reset token for bruker: " + managerId + ", but didnt't succeed!"
                    : "SECURITY NOTICE - deleted password reset token for bruker: " + managerId + "!");
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(result);
        }

        /// <summary>
        /// Runs the same four-tier search as ListManagersWithSimilarEmail, with every tier also
        /// excluding the row of managerId. The result again holds at most one entry. Example: if
        /// user1 and user2 both store a@x, searching a@x for user1 returns user2's entry.
        /// </summary>
        public Dictionary<string, string> ListSimilarEmailsOfDifferentSuperusers(string managerId, string email, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { managerId, email, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            try
            {
                var sql = @"
                    SELECT TOP 1 bruker_id, epostadresse FROM (
                        SELECT TOP 1 bruker_id, epostadresse, 1 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE bruker_id <> " + DataHelper.GetParameterName("managerId") + @"
                          AND epostadresse IS NOT NULL
                          AND epostadresse = " + DataHelper.GetParameterName("email") + @"
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 2 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE bruker_id <> " + DataHelper.GetParameterName("managerId") + @"
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE " + DataHelper.GetParameterName("email") + @" + ',%'
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 3 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE bruker_id <> " + DataHelper.GetParameterName("managerId") + @"
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @" + ',%'
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 4 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE bruker_id <> " + DataHelper.GetParameterName("managerId") + @"
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @"
                    ) x
                    ORDER BY r";

                // The managerId exclusion keeps the user's own address from being reported as a
                // clash with another user.
                var @params = new[] {
                    DataHelper.GetParameter("managerId", managerId),
                    DataHelper.GetParameter("email", (email?.Trim() ?? string.Empty))
                };

                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, @params);
                var result = new Dictionary<string, string>();
                while (dataReader.Read())
                {
                    var empId = DataHelper.Null2NullString(dataReader[0]);
                    var emailDb = DataHelper.Null2NullString(dataReader[1]);
                    result.Add(empId, emailDb);
                }
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                dataReader?.Close();
            }
        }

        /// <summary>
        /// Same search again, leaving out users linked to employeeId. The IS NULL test is needed
        /// because bruker_ansatt_nr &lt;&gt; employeeId is unknown, not true, for a user with no
        /// employee link. Without it, such users would never be reported.
        /// </summary>
        public Dictionary<string, string> ListSimilarEmailsOfSuperusersNotConnectedToEmployee(int employeeId, string email, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, email, transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            try
            {
                var sql = @"
                    SELECT TOP 1 bruker_id, epostadresse FROM (
                        SELECT TOP 1 bruker_id, epostadresse, 1 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE (bruker_ansatt_nr IS NULL OR bruker_ansatt_nr <> " + DataHelper.GetParameterName("employeeId") + @")
                          AND epostadresse IS NOT NULL
                          AND epostadresse = " + DataHelper.GetParameterName("email") + @"
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 2 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE (bruker_ansatt_nr IS NULL OR bruker_ansatt_nr <> " + DataHelper.GetParameterName("employeeId") + @")
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE " + DataHelper.GetParameterName("email") + @" + ',%'
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 3 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE (bruker_ansatt_nr IS NULL OR bruker_ansatt_nr <> " + DataHelper.GetParameterName("employeeId") + @")
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @" + ',%'
                        UNION ALL
                        SELECT TOP 1 bruker_id, epostadresse, 4 AS r
                        FROM bruker WITH (NOLOCK)
                        WHERE (bruker_ansatt_nr IS NULL OR bruker_ansatt_nr <> " + DataHelper.GetParameterName("employeeId") + @")
                          AND epostadresse IS NOT NULL
                          AND epostadresse LIKE '%,' + " + DataHelper.GetParameterName("email") + @"
                    ) x
                    ORDER BY r";

                var @params = new[] {
                    DataHelper.GetParameter("employeeId", employeeId),
                    DataHelper.GetParameter("email", (email?.Trim() ?? string.Empty))
                };

                dataReader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, @params) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, @params);
                var result = new Dictionary<string, string>();
                while (dataReader.Read())
                {
                    var empId = DataHelper.Null2NullString(dataReader[0]);
                    var emailDb = DataHelper.Null2NullString(dataReader[1]);
                    result.Add(empId, emailDb);
                }
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                dataReader?.Close();
            }
        }

        /// <summary>
        /// Clears the address of one user and traces the number of rows changed, 0 for an unknown
        /// id. The count is not returned to the caller.
        /// </summary>
        public void DeleteBrukerEmail(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            var sql = "UPDATE bruker SET epostadresse = null WHERE bruker_id = " + DataHelper.GetParameterName("userId0");

            int result;
            try
            {
                var @params = new IDataParameter[]
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                };

                result = transaction == null ? dataHelperObject.ExecuteNonQuery(CommandType.Text, sql, @params) : dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sql, @params);
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(result);
        }

        [Log]
        public void DeleteManagerCostCenter(long costCenterID, ITransactionHelper transaction)
        {
            // Removes every manager's link to this cost centre, not just one user's link.
            const string sql = "DELETE FROM bruker_ksted WHERE ksted_nr = @costCenterID";
            var @params =  new {costCenterID};
            DapperHelper.Execute(sql, @params, transaction);
        }

        /// <summary>
        /// Static, so every instance writes to one logger, created once for the BrukerSqlDb type.
        /// All the Trace and Warn calls in this class go through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BrukerSqlDb));
    }
}
