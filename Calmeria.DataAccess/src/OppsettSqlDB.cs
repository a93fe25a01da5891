/*
 * Reads and writes setup data for application, approval, follow-up, absence, AML and deadline
 * setups, each method running its SQL through a DataHelper object. Every method takes an
 * ITransactionHelper: when it is null the helper runs the command on its own, otherwise the
 * command runs inside the caller's transaction, so several saves or deletes can be combined into
 * one unit. The deadline tables are linked by their columns: deadline_setups.setup_id is
 * referenced by deadline_setups_type.setup_id, a type's id by type_id in the message and data
 * tables, and a data row's id by data_id in the notification table. The insert methods hand the
 * new ids back, either as a return value or written onto the cargo objects, for use in the next
 * insert down that chain. Readers are closed in finally blocks, and failures are either traced and
 * rethrown or wrapped in library exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using log4net;

using Dapper;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Caching;
using SupportLibrary.Logging;
using SupportLibrary.Extensions;

using Calmeria.Cargo;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Cargo.AML;
using SqlMapper = Dapper.SqlMapper;
using Calmeria.DataAccess.Felles;
using System.Transactions;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data Access - OppsettSqlDB
    /// <br /><br />
    /// Dette er DataAccess-klassen for hele applikasjoner eller store deler av oppsett,
    /// slik som GodkjenningOppsett og ProgramOppsett.
    /// </summary>
    public partial class OppsettSqlDB : AbstractDataAccess
    {

        /// <summary>Constructor for standard instantiation of OppsettSqlDB</summary>
        public OppsettSqlDB() : base()
        {
            // The constructor only traces entry and exit; no connection or helper is held by the
            // instance, since each method gets its own helper from DataHelper.GetDataHelperObject.
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Henter all data for et applikasjonsoppsett fra databasen.
        /// </summary>
        ///
        /// <param name="oppsettId">
        /// ID-en til applikasjonsoppsettet som skal hentes.
        /// </param>
        ///
        /// <param name="transaction">
        /// Et eksisterende transaksjonshelperobjekt som skal benyttes til henteingen.
        /// </param>
        public ApplikasjonOppsettCargo
            HentApplikasjonOppsettData( int oppsettId, ITransactionHelper transaction )
        {
            Log.TraceEntry( new Object[] { oppsettId, transaction } );
            // The base setup is fetched first because the menu list is assigned onto that object;
            // if GetApplicationSetup returned null, the next line would throw a
            // NullReferenceException.
            ApplikasjonOppsettCargo oppsett = GetApplicationSetup( oppsettId, transaction );
            // Menus are loaded with the same id and transaction, so both reads see the same
            // transactional state when a transaction is given.
            oppsett.MenyListe = GetSetupMenus( oppsettId, transaction );
            Log.TraceExit( oppsett );
            return oppsett;
        }

        
        /// <summary>
        /// Henter all data for et godkjenningsoppsett fra databasen.
        /// </summary>
        ///
        /// <param name="oppsettId">
        /// ID-en til godkjenningsoppsettet som skal hentes.
        /// </param>
        ///
        /// <param name="transaction">
        /// Et eksisterende transaksjonshelperobjekt som skal benyttes til henteingen.
        /// </param>
        public GodkjenningOppsettCargo
            HentGodkjenningOppsettData( int oppsettId, ITransactionHelper transaction )
        {
            Log.TraceEntry( new Object[] { oppsettId, transaction } );
            // Two-step build: the approval setup is fetched first, then passed to
            // HentKategoriOppsett, which receives the cargo and returns the object kept from here
            // on.
            GodkjenningOppsettCargo oppsettDanner = HentGodkjenningOppsett( oppsettId, transaction );
            // The result is reassigned, so whatever HentKategoriOppsett returns, not necessarily
            // the same instance, is what the caller gets.
            oppsettDanner = HentKategoriOppsett( oppsettDanner, transaction );
            Log.TraceExit( oppsettDanner );
            return oppsettDanner;
        }

        /// <summary>
        /// Henter alle oppfølgingsoppsett knyttet til et applikasjonsoppsett fra databasen.
        /// </summary>
        ///
        /// <param name="oppsettId">
        /// ID til applikasjonsoppsett hvor det skal hentes oppfølgingsoppsett
        /// </param>
        ///
        /// <param name="transaction">
        /// Et eksisterende transaksjonshelperobjekt som skal benyttes til henteingen.
        /// </param>
        public OppfolgingOppsettCargo
            HentOppfolgingOppsettData(Int32 oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] { oppsettId, transaction });
            // Same two-step pattern as the approval setup: fetch the follow-up setup, then pass it
            // through HentKategoriVarsling and keep its return value.
            OppfolgingOppsettCargo oppersett = HentOppfolgingOppsett(oppsettId, transaction);           
            oppersett = HentKategoriVarsling(oppersett, transaction);
            Log.TraceExit(oppersett);
            return oppersett;
        }
        
        /// <summary>
        /// List AML setups
        /// </summary>
        /// <param name="setupIds">
        /// Hvis satt så hente bare oppsett det er snakk om.
        /// </param>
        /// <param name="userId">
        /// Hvis satt, Hente bare dem som tilhører brukeren, eller er public available.
        /// </param>
        public List<AMLSetupCargo> ListAmlSetups(List<Int32> setupIds, String userId,
            ITransactionHelper transaction)
        {
            // Both filters are optional and combine with AND; with no ids and no user every row in
            // aml_setup is returned.
            Log.TraceEntry(new Object[] { setupIds, userId, transaction });
            IDataReader dr = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            
            // The "1=1" lets each optional filter start with AND without checking whether it is
            // the first condition; slot 0 takes the id filter and slot 1 the user filter, each
            // empty when unused.
            const String sqlCommand = @"SELECT * FROM aml_setup WHERE 1=1 {0} {1}";
            try
            {
                // Param
                List<IDataParameter> idParams = new List<IDataParameter>();
                
                // Set ids
                string setupIdWhere = "";
                // A null or empty id list adds no id filter at all, so it means "all setups"
                // rather than "no setups".
                if (! setupIds.IsNullOrEmpty())
                {
                    // The ids are expanded into the IN clause by SQLHelper and are not added to
                    // idParams, so only the user filter contributes a bound parameter.
                    var setupIdsClause = SQLHelper.ExpandInClause("setup_id IN ({0})", setupIds);
                    // Wrapping in parentheses keeps the expanded clause as a single condition next
                    // to the other AND terms.
                    setupIdWhere = $"AND ({setupIdsClause})";
                }
                
                // User id
                string userWhere = "";
                if (!String.IsNullOrEmpty(userId))
                {
                    // A user sees their own setups plus every setup flagged publicly_available =
                    // 1; the OR sits inside parentheses so it does not loosen the id filter.
                    // Example: ids [3, 5] and user "u1" give WHERE 1=1 AND (setup_id IN …) AND
                    // (user_id = param OR publicly_available = 1).
                    userWhere = $"AND (user_id = {DataHelper.GetParameterName("userId0")} OR publicly_available = 1)";
                    // The parameter name "userId0" must match the name put into the clause above,
                    // since the SQL refers to it by that name.
                    idParams.Add(DataHelper.GetUserIdParam("userId0", userId));
                }
                
                // Execute query
                String usedSql = String.Format(sqlCommand, setupIdWhere, userWhere);
                // Same command either way; only the transaction argument differs.
                dr = (transaction == null)
                    ? dataHelper.ExecuteReader(CommandType.Text, usedSql, idParams.ToArray())
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, usedSql, idParams.ToArray());
                
                // Result
                var setups = new List<AMLSetupCargo>();
                while (dr.Read())
                {
                    // A new AMLSetupReader wraps the current row on each iteration; its properties
                    // are read before dr advances to the next row.
                    var reader = new AMLSetupReader(dr);
                    // Arguments are passed positionally, so their order must match the
                    // AMLSetupCargo constructor exactly; the blank lines group general, week/rest,
                    // overtime threshold and maximum-hours fields.
                    var cargo = new AMLSetupCargo(reader.SetupId, reader.Name, reader.UserId, reader.AmlType,
                        reader.Description, reader.LastChanged, reader.LastChangedBy, reader.PubliclyAvailable,
                        reader.PauseHours, reader.DefaultSetup,
                        
                        reader.WeekStartDay, reader.YearStartDate, reader.RestBetweenDays, reader.RestBetweenWeeks,
                        
                        reader.HoursBeforeOvertimeDaily, reader.HoursBeforeOvertime8WeekAverage,
                        reader.HoursBeforeOvertime1WeekMax,
                        
                        reader.MaxHoursDaily, reader.MaxHours8WeekAverage, reader.MaxHours1Week, reader.OvertimeWeekly,
                        reader.Overtime4WeekWindow, reader.Overtime26Weeks, reader.Overtime52Weeks,
                        reader.MaxHoursWeeklyTariff, reader.AmlShiftType);
                    setups.Add(cargo);
                }
                Log.TraceExit(setups);
                return setups;
            }
            catch (System.Exception e)
            {
                // The exception is traced and rethrown unchanged, so callers see the original
                // exception type.
                Log.TraceCatch("Failure listing aml setups", e);
                throw;
            }
            finally
            {
                // dr stays null if the failure happened before ExecuteReader returned, hence the
                // check before closing.
                if (dr != null)
                {
                    dr.Close();
                }
            }
        }

        /// <param name="oppsettId">
        /// ID-en til applikasjonsoppsettet som skal hentes.
        /// </param>
        ///
        /// <param name="transaction">
        /// Et eksisterende transaksjonshelperobjekt som skal benyttes til henteingen.
        /// </param>
        public IdOgStrengListe
            HentFravaersKodeListeUtenFraIMorgenKoder(Int32 oppsettId, ITransactionHelper transaction,
                int? visibleInRegistration = null, int? visibleInMaintenance = null,
                int? visibleInAbsence = null, int? visibleInSickleave = null, 
                int? visibleInAbsenceOverlaps = null)
        {
            
            // Returns the absence codes linked to one application setup, ordered by name, leaving
            // out codes marked fremtidig_fravaerskode = 1; the optional flags narrow the list by
            // visibility.
            Log.TraceEntry(new Object[] { oppsettId, transaction, visibleInRegistration, visibleInMaintenance,
                visibleInAbsence, visibleInSickleave, visibleInAbsenceOverlaps });
            var ret = new IdOgStrengListe();
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Slot 0 takes the parameter name for the setup id, slot 1 the visibility condition;
            // the template wraps slot 1 in parentheses so an OR list cannot escape the surrounding
            // ANDs.
            const String selectSql = @"Select FravaersKodeOppsett.fravaerskode_nr, fravaerskode_navn From ApplikasjonOppsett,FravaersKodeOppsett,fravaerskode Where ApplikasjonOppsett.OppsettID = "
                                   + "{0} And ApplikasjonOppsett.OppsettID=FravaersKodeOppsett.OppsettID And FravaersKodeOppsett.fravaerskode_nr=fravaerskode.fravaerskode_nr AND fravaerskode.fremtidig_fravaerskode<>1 and ({1}) ORDER BY fravaerskode_navn";
            try
            {
                // The inner try covers only building and executing the query; errors there are
                // wrapped with the setup id, while errors during reading below propagate
                // unwrapped.
                try
                {
                    var visibleClauses = new List<String>();
                    // Only the value 1 turns a flag on; null, 0 or any other number leaves that
                    // visibility out of the filter.
                    if (visibleInRegistration.GetValueOrDefault() == 1)
                    {
                        visibleClauses.Add("visible_in_registration = 1");
                    }
                    if (visibleInMaintenance.GetValueOrDefault() == 1)
                    {
                        visibleClauses.Add("visible_in_maintenance = 1");
                    }
                    if (visibleInAbsence.GetValueOrDefault() == 1)
                    {
                        visibleClauses.Add("visible_in_absence = 1");
                    }
                    if (visibleInSickleave.GetValueOrDefault() == 1)
                    {
                        visibleClauses.Add("visible_in_sickleave = 1");
                    }
                    if (visibleInAbsenceOverlaps.GetValueOrDefault() == 1)
                    {
                        visibleClauses.Add("visible_in_absence_overlaps = 1");
                    }
                    // The chosen flags are ORed, so a code visible in any chosen place is
                    // included. Example: visibleInAbsence = 1 and visibleInSickleave = 1 give
                    // "visible_in_absence = 1 OR visible_in_sickleave = 1"; no flags give "1=1",
                    // which applies no visibility filter.
                    var whereplaceholderforvisible = visibleClauses.Count > 0 ? String.Join(" OR ", visibleClauses) : "1=1";

                    // The setup id is bound as a parameter, while the visibility text is built
                    // only from the fixed column strings above.
                    String sql = String.Format(selectSql, DataHelper.GetParameterName("oppsettId"),whereplaceholderforvisible);
                    IDataParameter[] pa = new IDataParameter[] { DataHelper.GetParameter("oppsettId", oppsettId) };
                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sql, pa);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, pa);
                    }
                }
                catch (DbException db)
                {
                    // Database errors and all other errors end up as the same SystemException
                    // carrying the setup id, with the original as inner exception.
                    throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av oppsettdata med ID="
                        + oppsettId.ToString(), db );
                }
                catch (System.Exception e)
                {
                    throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av oppsettdata med ID="
                        + oppsettId.ToString(), e );
                }
                // One reader wraps dr for the whole loop; each Read moves it to the next row, and
                // its properties return that row's values.
                FravaerskodeListeReader reader = new FravaerskodeListeReader(dr);
                while(dr.Read())
                {
                    // Each row adds the code number and its name to the list in the query's name
                    // order.
                    ret.Add(reader.FravaersKodeID,reader.FravaersKodeNavn);
                }
            }
            finally
            {
                // Runs whether reading succeeded or not; dr is null if execution failed before a
                // reader was returned.
                if (dr != null)
                    dr.Close();
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Lists absence setups ordered by Navn, keyed by OppsettId; a non-empty brukerId limits
        /// the list to that user's setups plus those that others may use.
        /// </summary>
        public FravaerOppsettListe ListFravaerOppsett(String brukerId, ITransactionHelper transaction)
        {
            
            Log.TraceEntry(new Object[] { brukerId, transaction } );
            FravaerOppsettListe oppsettDanner = new FravaerOppsettListe();
            FravaerOppsettReader reader;
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The WHERE text is prepared up front but appended only when a user id is given.
            string whereClause = " WHERE BrukerId = " +DataHelper.GetParameterName("brukerId") + " OR KanBrukesAvAndre = 1 ";
            string orderbyclause = " ORDER BY Navn ";
            string selectUtenWhereClause = @"Select * From FravaerOppsett ";
            // Stays true when brukerId is null or empty; in that case the query has no WHERE
            // clause and runs with no parameters at all.
            bool useparametisedbrukerid = true;
            if (!String.IsNullOrEmpty(brukerId))
            {
                // With a user id, the setups returned are those owned by the user or flagged
                // KanBrukesAvAndre = 1.
                selectUtenWhereClause += whereClause;
                useparametisedbrukerid = false;
            }
            selectUtenWhereClause += orderbyclause;
            try
            {
                // The parameter array is built in both cases but passed only when the WHERE
                // clause, which references it, was appended.
                IDataParameter[] pa = new IDataParameter[] { DataHelper.GetParameter("brukerId", brukerId) };
                
                if (transaction == null)
                {
                    // When the flag is true the SQL holds no parameter placeholder, so the call
                    // that takes no parameters is used.
                    if (useparametisedbrukerid)
                        dr = dataHelper.ExecuteReader(CommandType.Text, selectUtenWhereClause);
                    else
                        dr = dataHelper.ExecuteReader(CommandType.Text, selectUtenWhereClause, pa);
                }
                else
                {
                    if (useparametisedbrukerid)
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, selectUtenWhereClause);
                    else
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, selectUtenWhereClause, pa);
                }
                while (dr.Read())
                {
                    // A fresh FravaerOppsettReader wraps dr on each row, and the positional
                    // constructor below must keep the argument order of FravaerOppsettCargo.
                    reader = new FravaerOppsettReader(dr);
                    FravaerOppsettCargo oppsett = new FravaerOppsettCargo(reader.OppsettId, reader.Navn ,reader.BrukerId , reader.KanBrukesAvAndre,reader.SistEndret,reader.RapportNavn,reader.Overskrift1,
                        reader.Varighet1, reader.Overskrift2, reader.Varighet2, reader.Overskrift3, reader.Varighet3 , reader.Overskrift4 ,reader.Varighet4,
                        reader.Aldersgruppe1Fra, reader.Aldersgruppe1Til, reader.Aldersgruppe2Fra, reader.Aldersgruppe2Til ,reader.Aldersgruppe3Fra ,reader.Aldersgruppe3Til ,reader.Aldersgruppe4Fra , reader.Aldersgruppe4Til ,reader.DagsverkAntallTimer,reader.SistEndretAv);
                    // Rows go into the list keyed by setup id.
                    oppsettDanner.Add(reader.OppsettId,oppsett);
                }
            }
            catch (DbException db)
            {
                // Only DbException is converted, into CouldNotFetchDataException with the user id
                // and message in its text; other exceptions leave the method unchanged.
                throw new CouldNotFetchDataException("Hent ListFravaerOppsett feilet: BrukerId= " + brukerId + " Feilmelding:" + db.Message);
            }
            
            finally
            {
                if (dr != null)
                    dr.Close();
            }
            Log.TraceExit(oppsettDanner);
            return oppsettDanner;
        }

        /// <summary>
        /// Fills in all setup that are relevant when saving a deadline setup.
        /// </summary>
        /// <param name="setup">The deadline setup cargo.
        /// </param>
        /// <param name="transaction">Optional transaction</param>
        /// <returns>The ID of the new deadline setup</returns>
        public Int32 SaveDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper transaction)
        {
            // Inserts one deadline_setups row holding only the name and returns the identity value
            // the database assigned to it.
            Log.TraceEntry(new Object[] { setup, transaction });
            
            //Ad settings
            String sqlInsert = @"INSERT INTO deadline_setups (setup_name) VALUES ("
                + DataHelper.GetParameterName("SetupName")
                + ") SELECT "
                + DataHelper.GetParameterName("Seq")
                + " = SCOPE_IDENTITY()";

            
            // The INSERT and the "SELECT @Seq = SCOPE_IDENTITY()" run as one batch, so
            // SCOPE_IDENTITY returns the id generated by that insert in the same scope.
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Seq is declared InputOutput so the value assigned to it in the SQL batch is
                // copied back into the parameter object after execution.
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("SetupName", setup.SetupName),
                    DataHelper.GetParameter("Seq", GeneralDbType.BigInt, 8, System.Data.ParameterDirection.InputOutput, false, 0, 0, "deadline_setups_seq.currval", DataRowVersion.Current, -1)
                };
                String usedSql = sqlInsert;
                if (transaction == null)
                {
                    // The scalar result is ignored; the new id is read from the Seq parameter
                    // instead.
                    dataHelper.ExecuteScalar(CommandType.Text, usedSql,
                       param);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, usedSql,
                       param);
                }
                // The id is taken from the last parameter, so Seq must stay last in the array;
                // Convert.ToInt32 throws if the BigInt value does not fit in an Int32.
                int setupId = Convert.ToInt32(param[param.Count() - 1].Value);
                Log.TraceExit(setupId);
                return setupId;
            }
            catch (System.Exception e)
            {
                // Traced and rethrown unchanged, so a transaction supplied by the caller can be
                // rolled back by the caller.
                Log.TraceCatch("Failure saving new deadline setup", e);
                throw;
            }
        }

        /// <summary>
        /// Fills in all setup that are relevant when saving a deadline setup.
        /// </summary>
        /// <param name="cargo">The deadline setup type message cargo.
        /// </param>
        /// <param name="transaction">Optional transaction</param>
        /// <returns>The ID of the new deadline setup type message</returns>
        public Int32 SaveDeadlineSetupTypeMsg(DeadlineSetupTypeMessageCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one message for a deadline setup type and returns its new id, using the same
            // Seq and SCOPE_IDENTITY pattern as SaveDeadlineSetup.
            Log.TraceEntry(new Object[] { cargo, transaction });
            
            //Ad settings
            String sqlInsert = @"INSERT INTO deadline_setups_type_msgs (type_id, message_type, message) VALUES ("
                + DataHelper.GetParameterName("TypeId")
                + ", "
                + DataHelper.GetParameterName("MessageType")
                + ", "
                + DataHelper.GetParameterName("Message")
                + ") SELECT "
                + DataHelper.GetParameterName("Seq")
                + " = SCOPE_IDENTITY()";
            
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // MessageType is stored as its integer value; Seq again must be the last element
                // because the id is read by position below.
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("TypeId", cargo.TypeId), 
                    DataHelper.GetParameter("MessageType", (int)cargo.MessageType), 
                    DataHelper.GetParameter("Message", cargo.Message),
                    DataHelper.GetParameter("Seq", GeneralDbType.BigInt, 8, System.Data.ParameterDirection.InputOutput, false, 0, 0, "deadline_setups_type_msgs_seq.currval", DataRowVersion.Current, -1)
                };
                String usedSql = sqlInsert;
                if (transaction == null)
                {
                    dataHelper.ExecuteScalar(CommandType.Text, usedSql,
                       param);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, usedSql,
                       param);
                }
                // Reads the identity from the InputOutput Seq parameter after the batch has run.
                int setupId = Convert.ToInt32(param[param.Count() - 1].Value);
                Log.TraceExit(setupId);
                return setupId;
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure saving new deadline setup type", e);
                throw;
            }
        }

        
        /// <summary>
        /// Save the deadline setup type.
        /// </summary>
        /// <param name="cargo">The cargo containing data to save</param>
        /// <param name="transaction">Optional transaction</param>
        /// <returns>The ID of the new deadline setup type</returns>
        public Int32 SaveDeadlineSetupType(DeadlineSetupTypeCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one deadline setup type row for the setup in cargo.SetupId and returns its
            // new id, which type messages and data rows then refer to through type_id.
            Log.TraceEntry(new Object[] { cargo, transaction });
            
            //Ad settings
            String sqlInsert = @"INSERT INTO deadline_setups_type (setup_id, deadline_type, period_type, period_setting, period_setup_id) VALUES ("
                + DataHelper.GetParameterName("SetupId")
                + ", "
                + DataHelper.GetParameterName("DeadlineType")
                + ", "
                + DataHelper.GetParameterName("PeriodType")
                + ", "
                + DataHelper.GetParameterName("PeriodSetting")
                + ", "
                + DataHelper.GetParameterName("PeriodSetupId")
                + ") SELECT "
                + DataHelper.GetParameterName("Seq")
                + " = SCOPE_IDENTITY()";
                try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // The three enum fields are stored as integers; PeriodSetupId is nullable on the
                // cargo and is passed through DataHelper.NullableInt2Null before binding.
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("SetupId", cargo.SetupId), 
                    DataHelper.GetParameter("DeadlineType", (int) cargo.DeadlineType), 
                    DataHelper.GetParameter("PeriodType", (int) cargo.PeriodType),
                    DataHelper.GetParameter("PeriodSetting", (int) cargo.PeriodSetting),
                    DataHelper.GetParameter("PeriodSetupId", DataHelper.NullableInt2Null(cargo.PeriodSetupId)),
                    DataHelper.GetParameter("Seq", GeneralDbType.BigInt, 8, System.Data.ParameterDirection.InputOutput, false, 0, 0, "deadline_setups_type_seq.currval", DataRowVersion.Current, -1)
                    
                };
                String usedSql = sqlInsert;
                if (transaction == null)
                {
                    dataHelper.ExecuteScalar(CommandType.Text, usedSql,
                       param);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, usedSql,
                       param);
                }
                // Seq is the sixth and last parameter, so param.Count() - 1 selects it; adding a
                // parameter after it would make this read the wrong value.
                int setupId = Convert.ToInt32(param[param.Count() - 1].Value);
                Log.TraceExit(setupId);
                return setupId;
                }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure saving new deadline setup type", e);
                throw;
            }
        }

        /// <summary>
        /// Inserts all data rows in one statement and writes each generated data_id back onto its
        /// cargo, so the caller can then save notifications that point at those ids.
        /// </summary>
        public void SaveDeadlineSetupDataInList(List<DeadlineSetupDataCargo> dataList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] {dataList, transaction});
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;


            // OUTPUT inserted.data_id returns one result row per inserted row, which is why the
            // command is run as a reader rather than a non-query.
            String insertSql = @"INSERT INTO deadline_setups_data (type_id, selected_date, period_start_date, period_end_date) OUTPUT inserted.data_id
            SELECT * FROM (VALUES {0}) SUB(type_id, selected_date, period_start_date, period_end_date)";
            
            try
            {
                var valueString = new StringBuilder();
                String prefix = "";
                
                // Builds the VALUES list inline. Example: two cargos give "(7, d1, s1, e1),(7, d2,
                // s2, e2)", where each d/s/e is the text
                // DataHelper.DateTime2dbDateTimeStringFormat produced for that date.
                dataList.ForEach(cargo =>
                {
                    // The dates are not bound as parameters, so the helper's output is placed
                    // as-is between the commas and has to be a complete SQL value on its own.
                    String selectedDate = DataHelper.DateTime2dbDateTimeStringFormat(cargo.SelectedDate);
                    String periodStartDate = DataHelper.DateTime2dbDateTimeStringFormat(cargo.PeriodStartDate);
                    String periodEndDate = DataHelper.DateTime2dbDateTimeStringFormat(cargo.PeriodEndDate);
                    
                    String valueSet = $"{cargo.TypeId}, {selectedDate}, {periodStartDate}, {periodEndDate}";
                    valueString.Append(prefix + "(" + valueSet + ")");
                    // The prefix is empty for the first tuple and a comma afterwards, so no
                    // leading or trailing comma is produced.
                    prefix = ",";
                });
                
                // An empty list produces an empty VALUES list; the database error that follows is
                // traced and rethrown by the catch below.
                var usedSql = String.Format(insertSql, valueString);
                dr = (transaction == null)
                    ? dataHelper.ExecuteReader(CommandType.Text, usedSql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, usedSql);
                var i = 0;
                while (dr.Read())
                {
                    // The i-th returned id is written to the i-th cargo, so the mapping relies on
                    // the output rows arriving in the same order as the tuples were listed.
                    var cargo = dataList[i];
                    // The id is read from column 0, the only column of the OUTPUT clause, and
                    // converted through DataHelper.Null2IntMin.
                    int dataId = DataHelper.Null2IntMin(dr[0]);
                    cargo.DataId = dataId;
                    i++;
                }

                Log.TraceExit();
                return;
            } 
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure saving new deadline setup data",e);
                throw;
            }
            finally
            {
                // Closes the reader on success and failure alike; it is null when building or
                // executing the SQL failed.
                dr?.Close();
            }
        }


        /// <summary>
        /// Inserts all notification rows in one statement and writes each new notif_id back onto
        /// its item, in the same way as the data-row insert above.
        /// </summary>
        public void SaveDeadlineSetupNotificationsInList(List<DeadlineSetupNotifItem> notifList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new Object[] {notifList, transaction});
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;


            String insertSql = @"INSERT INTO deadline_setups_notifs (data_id, nr_of_days, notif_type, starts_after_days, send_email, send_wintid_notif) OUTPUT inserted.notif_id
            SELECT * FROM (VALUES {0}) SUB(data_id, nr_of_days, notif_type, starts_after_days, send_email, send_wintid_notif)";
            
            try
            {
                var valueString = new StringBuilder();
                String prefix = "";
                
                notifList.ForEach(cargo =>
                {
                    // Anything other than true becomes 0, so the bit columns always receive 0 or
                    // 1.
                    var sendEmail = (cargo.SendEmail == true) ? 1 : 0;
                    var sendNotif = (cargo.SendNotif == true) ? 1 : 0;
                    // A missing StartsAfterDays is written as the SQL literal NULL rather than an
                    // empty slot, which would break the tuple.
                    String startsAfterDays = cargo.StartsAfterDays.HasValue ? cargo.StartsAfterDays.Value.ToString() : "NULL";
                    // Example: DataId 12, NrOfDays 3, NotificationType with value 2, no
                    // StartsAfterDays, email on, notif off give "12, 3, 2, NULL, 1, 0"; the column
                    // order must match the SUB alias list in insertSql.
                    String valueSet = $"{cargo.DataId}, {cargo.NrOfDays}, {(int)cargo.NotificationType}, {startsAfterDays}, {sendEmail}, {sendNotif}";
                    valueString.Append(prefix + "(" + valueSet + ")");
                    prefix = ",";
                });
                
                // As with the data rows, an empty list yields an empty VALUES list and the
                // resulting error is traced and rethrown.
                var usedSql = String.Format(insertSql, valueString);
                dr = (transaction == null)
                    ? dataHelper.ExecuteReader(CommandType.Text, usedSql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, usedSql);
                var i = 0;
                while (dr.Read())
                {
                    // The ids are assigned by position, so the i-th output row is taken to belong
                    // to the i-th item in notifList.
                    var cargo = notifList[i];
                    int notifId = DataHelper.Null2IntMin(dr[0]);
                    cargo.NotifId = notifId;
                    i++;
                }

                Log.TraceExit();
                return;
            } 
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure saving list of deadline notifs",e);
                throw;
            }
            finally
            {
                dr?.Close();
            }
        }
        
        /// <summary>
        /// Ensure that any application setup that uses a dashboard setup that is about to be deleted,
        /// no longer references that setup.
        /// This method does not clear the cache for all the application setups that have been updated.
        /// This must be done by the caller of this method after/before this method returns.
        /// </summary>
        /// <param name="dashboardSetupId">The setup Id of the dashboard setup to search for</param>
        public void RemoveUsagesOfDashboardSetupFromApplicationSetups(int dashboardSetupId, ITransactionHelper transaction)
        {
            // Clears default_dashboard_setup on every application setup that points to the given
            // dashboard setup; zero matching rows is not treated as an error because the affected
            // count is ignored.
            Log.TraceEntry(new Object[] { dashboardSetupId, transaction });
            
            const String sql = @"UPDATE ApplikasjonOppsett SET default_dashboard_setup = NULL WHERE default_dashboard_setup = "
                               + "{0} ";
            // Only the placeholder name is formatted into the SQL; the id itself is bound through
            // the parameter below.
            var usedSql = string.Format(sql, DataHelper.GetParameterName("dashboardSetupId"));
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("dashboardSetupId", dashboardSetupId)
                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql,
                        param);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql,
                        param);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }
        
        /// <summary>
        /// Update the deadline setup specified by Cargo
        /// </summary>
        /// <param name="setup">The deadline setup cargo specifying which items to update</param>
        /// <param name="transaction">Optional transaction</param>
        public void UpdateDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper transaction)
        {
            // Renames the deadline setup whose SetupId is on the cargo; a non-existent id updates
            // no rows and raises no error, since the row count is not checked.
            Log.TraceEntry(new Object[] {setup, transaction});
            
            const String sqlUpdate = @"UPDATE deadline_setups SET setup_name = "
                + "{0} WHERE setup_id = {1}";
   
            // Both values are bound as parameters; the format step only inserts their placeholder
            // names.
            var usedSql = string.Format(sqlUpdate, 
                DataHelper.GetParameterName("SetupName"),
                DataHelper.GetParameterName("SetupId"));
            
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("SetupName", setup.SetupName),
                    DataHelper.GetParameter("SetupId", setup.SetupId)
                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql,
                        param);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql,
                        param);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure updating deadline setup", e);
                throw;
            }
        }
        

        /// <summary>
        /// Delete a deadline setup from the database
        /// </summary>
        /// <param name="setupId">ID of the deadline detup row to delete</param>
        /// <param name="transaction">Optional transaction</param>
        public void DeleteDeadlineSetup(Int32 setupId, ITransactionHelper transaction)
        {
            // Removes only the deadline_setups row itself; rows in the related deadline tables are
            // handled by the separate delete methods below.
            Log.TraceEntry(new Object[] {setupId, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            //Delete Deadline setups
            const String sqlDelete = @"DELETE FROM deadline_setups WHERE setup_id = "
                                     +"{0}";
            
            try
            {
                // The placeholder name comes from DataHelper so it matches the parameter created
                // on the next line.
                var usedSql = string.Format(sqlDelete, DataHelper.GetParameterName("setupId"));
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("setupId", setupId)
                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql,
                        param);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql,
                        param);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setup", e);
                throw;
            }
        }

        public void DeleteDataForDeadlineSetupType(Int32 typeId, ITransactionHelper transaction)
        {
            // Deletes every data row belonging to one setup type, selected by type_id through a
            // bound parameter.
            Log.TraceEntry(new Object[] {typeId, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            const String sqlDelete = @"DELETE FROM deadline_setups_data WHERE type_id = "
                                     +"{0}";
            
            try
            {
                var usedSql = string.Format(sqlDelete, DataHelper.GetParameterName("typeId"));
                IDataParameter[] param = new IDataParameter[]
                {
                    DataHelper.GetParameter("typeId", typeId)
                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql,
                        param);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql,
                        param);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setups data", e);
                throw;
            }
        }

        public void DeleteDeadlineSetupsTypes(List<Int32> dataIds, ITransactionHelper transaction)
        {
            // Deletes every type row whose setup_id is in the given list; the ids are expanded
            // into the SQL by SQLHelper, so no parameters are passed.
            Log.TraceEntry(new Object[] {dataIds, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            const String sqlDelete = @"DELETE FROM deadline_setups_type WHERE ({0})";
            
            try
            {
                // The filter column here is setup_id, so the ids given must be setup ids.
                var inClause = SQLHelper.ExpandInClause("setup_id IN ({0})", dataIds);
                var usedSql = string.Format(sqlDelete, inClause);
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setups types in list", e);
                throw;
            }
        }
        
        public void DeleteDeadlineSetupsTypeMsgsByTypeIds(List<Int32> typeIds, ITransactionHelper transaction)
        {
            // Deletes all messages whose type_id is in the list, using the same IN-clause
            // expansion with no bound parameters.
            Log.TraceEntry(new Object[] {typeIds, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            const String sqlDelete = @"DELETE FROM deadline_setups_type_msgs WHERE ({0})";
            
            try
            {
                var inClause = SQLHelper.ExpandInClause("type_id IN ({0})", typeIds);
                var usedSql = string.Format(sqlDelete, inClause);
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setups type msgs in list", e);
                throw;
            }
        }
        
        
        
        public void DeleteDeadlineSetupsDataByDataIds(List<Int32> dataIds, ITransactionHelper transaction)
        {
            // Deletes data rows by their own data_id, unlike DeleteDataForDeadlineSetupType, which
            // selects by type_id.
            Log.TraceEntry(new Object[] {dataIds, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            const String sqlDelete = @"DELETE FROM deadline_setups_data WHERE ({0})";
            
            try
            {
                // The expanded IN clause is wrapped in parentheses by the WHERE template and runs
                // without parameters.
                var inClause = SQLHelper.ExpandInClause("data_id IN ({0})", dataIds);
                var usedSql = string.Format(sqlDelete, inClause);
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setups data items in list", e);
                throw;
            }
        }
        
        
        
        
        public void DeleteNotifsDataForDataIdsDeadlineSetup(List<Int32> dataIds, ITransactionHelper transaction)
        {
            // Deletes the notification rows that point at the given data ids, selected through the
            // data_id column of deadline_setups_notifs.
            Log.TraceEntry(new Object[] {dataIds, transaction});
            
            var dataHelper = DataHelper.GetDataHelperObject();
            
            const String sqlDelete = @"DELETE FROM deadline_setups_notifs WHERE ({0})";
            
            try
            {
                // Same expansion as the other list deletes; only the column name in the clause
                // differs.
                var inClause = SQLHelper.ExpandInClause("data_id IN ({0})", dataIds);
                var usedSql = string.Format(sqlDelete, inClause);
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, usedSql);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, usedSql);
                }
                Log.TraceExit();
            }
            catch (System.Exception e)
            {
                Log.TraceCatch("Failure deleting deadline setups notifs for dataIds", e);
                throw;
            }
        }

        
        
        
        
    }
}
