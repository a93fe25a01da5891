/*
 * Reads, creates, updates and deletes rows of the firma table, and answers yes/no questions about
 * firm numbers, firm names and the employees in the ansatt table. Every method fetches a fresh
 * data helper and sends a single SQL statement. It uses the transaction overload when a
 * transaction is passed and the plain overload when it is null. Firm rows are read through a
 * CompanyReader wrapper and turned into FirmaCargo objects with the same twenty values in the same
 * order in three methods, so a new column must be added to all three. Reader-based methods close
 * their reader in a finally block, and the only shared state is the static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;


namespace Calmeria.DataAccess
{
    public class FirmaSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One logger is shared by every instance. Each method logs entry with its arguments and
        /// exit with its result, but an exception skips the exit trace because TraceExit is not in
        /// a finally block.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FirmaSqlDB));

        /// <summary>
        /// The class declares no instance fields, so the constructor only traces entry and exit.
        /// </summary>
        public FirmaSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        ///   Henter firmaet med angitt firmanr.
        /// </summary>
        /// <param name="firmaNr">Firmanr på enheten du vil hente informasjon om.</param>
        /// <param name="transaction"> HElper object ved transaksjon.</param>
        /// <returns>cargo med firmainfo </returns>
        public FirmaCargo HentFirma(int firmaNr, ITransactionHelper transaction)
        {
            // The arguments are boxed into an object array so the trace shows both the firm number
            // and the transaction, which may be null.
            Log.TraceEntry(new object[] {firmaNr, transaction});

            FirmaCargo firmaCargo = null;
            IDataReader reader = null;
            // A data helper is fetched for each call and never kept in a field.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The placeholder name here and the parameter name at the binding below are both
            // firmaNr. They must stay identical or the value is not bound to the statement.
            string sqlString = "SELECT * from firma WHERE firma_nr= " + DataHelper.GetParameterName("firmaNr");

            try
            {
                // Only running the query is wrapped. A DbException or any other exception from
                // ExecuteReader becomes a CouldNotFetchDataException that carries the firm number
                // and the cause, while errors from reading or mapping the row below pass through
                // unchanged.
                try
                {
                    IDataParameter[] parameters = {DataHelper.GetParameter("firmaNr", firmaNr)};
                    reader = transaction == null
                        ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av firma med ID=" + firmaNr, e);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av firma med ID=" + firmaNr, e);
                }

                // A missing firm raises DataNotFoundException instead of returning null. It is
                // thrown inside the outer try, so the finally block still closes the reader. Only
                // the first row is used; any further rows are ignored.
                if (!reader.Read())
                {
                    throw new DataNotFoundException("Angitt firma ikke i databasen. Henting feilet. firmanr = " + firmaNr);
                }

                // The wrapper is created only after Read has returned true, so its properties are
                // read from the first row.
                CompanyReader companyIDataReaderWrapper = new CompanyReader(reader);

                // The arguments are positional and in the same order as in ListFirm and
                // ListFirmsByPositionList. Reordering one call without the FirmaCargo constructor,
                // or without the other two calls, shifts values into the wrong fields.
                firmaCargo = new FirmaCargo(
                    companyIDataReaderWrapper.CompanyId,
                    companyIDataReaderWrapper.Name,
                    companyIDataReaderWrapper.RegistrationNumber,
                    companyIDataReaderWrapper.VisitingAddress,
                    companyIDataReaderWrapper.MailAddress,
                    companyIDataReaderWrapper.ZipCode,
                    companyIDataReaderWrapper.Location,
                    companyIDataReaderWrapper.PhoneNumber,
                    companyIDataReaderWrapper.FaxNumber,
                    companyIDataReaderWrapper.BankAccountNumber,
                    companyIDataReaderWrapper.PostgiroNr,
                    companyIDataReaderWrapper.CostCenterSetupId,
                    companyIDataReaderWrapper.ReasonText,
                    companyIDataReaderWrapper.ExtraDefault,
                    companyIDataReaderWrapper.SelfDeclaredSickAgreement,
                    companyIDataReaderWrapper.SelfDeclaredAgreementFromDate,
                    companyIDataReaderWrapper.SickChildType,
                    companyIDataReaderWrapper.SickChildMaxHours,
                    companyIDataReaderWrapper.SickChildMaxDays,
                    companyIDataReaderWrapper.GuestWorkerId
                );
            }
            finally
            {
                // reader stays null when ExecuteReader threw, so the null check keeps the finally
                // block from raising a second exception that would hide the first.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // firmaCargo is never null here, because the only path that reaches this line has
            // mapped a row.
            Log.TraceExit(firmaCargo);
            return firmaCargo;
        }

        /// <summary>
        /// Henter alle firma
        /// </summary>
        /// <param name="transaction">Transaksjon</param>
        /// <returns>Alle firma</returns>
        public GeneriskIdOgCargoListe<int, FirmaCargo> ListFirm(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Firms are collected by CompanyId before they are handed to GeneriskIdOgCargoListe
            // below.
            var generiskIdOgCargoListe = new Dictionary<int, FirmaCargo>();

            // There is no filter, so every firm is returned, read in ascending firma_nr order.
            const string sqlString = "Select * from firma ORDER BY firma_nr ASC";
            try
            {
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString);
                
                // One wrapper is created before the loop over the same reader. Its properties are
                // read after each successful Read, so each FirmaCargo takes the values of the
                // current row.
                CompanyReader companyReader = new CompanyReader(reader);

                // On an empty table Read returns false at once and the loop body never runs.
                while (reader.Read())
                {
                    FirmaCargo firmaCargo = new FirmaCargo(
                        companyReader.CompanyId,
                        companyReader.Name,
                        companyReader.RegistrationNumber,
                        companyReader.VisitingAddress,
                        companyReader.MailAddress,
                        companyReader.ZipCode,
                        companyReader.Location,
                        companyReader.PhoneNumber,
                        companyReader.FaxNumber,
                        companyReader.BankAccountNumber,
                        companyReader.PostgiroNr,
                        companyReader.CostCenterSetupId,
                        companyReader.ReasonText,
                        companyReader.ExtraDefault,
                        companyReader.SelfDeclaredSickAgreement,
                        companyReader.SelfDeclaredAgreementFromDate,
                        companyReader.SickChildType,
                        companyReader.SickChildMaxHours,
                        companyReader.SickChildMaxDays,
                        companyReader.GuestWorkerId
                    );

                    // Dictionary.Add throws ArgumentException if two rows carry the same
                    // CompanyId. That exception leaves the method after the finally block closes
                    // the reader.
                    generiskIdOgCargoListe.Add(companyReader.CompanyId, firmaCargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // An empty table yields an empty list, never null, and the list is built only after
            // the reader has been closed.
            GeneriskIdOgCargoListe<int, FirmaCargo> retList = new GeneriskIdOgCargoListe<int, FirmaCargo>(generiskIdOgCargoListe, false);
            Log.TraceExit(retList);
            return retList;
        }

        /// <summary>
        /// Lister alle firmaer med best den enkelte posisjon på
        /// </summary>
        /// <param name="positionIdList">Posisjonene som skal sjekkes.</param>
        /// <param name="transaction">Eventuell transaksjon.</param>
        /// <returns>Firmaene som har minst en av posisjonene.</returns>
        public GeneriskIdOgCargoListe<int, FirmaCargo> ListFirmsByPositionList(IEnumerable<long> positionIdList, ITransactionHelper transaction)
        {
            // An anonymous object is traced here, unlike the object arrays used by the other
            // methods.
            Log.TraceEntry(new { positionIdList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // This default is returned as it stands when positionIdList is empty, so callers get
            // an empty list and no query is sent.
            GeneriskIdOgCargoListe<int, FirmaCargo> generiskIdOgCargoListe = new GeneriskIdOgCargoListe<int, FirmaCargo>();

            // The join keeps firms that have at least one employee_position row with a listed
            // position and deleted = 0. DISTINCT collapses duplicates: a firm with rows for
            // positions 10 and 11, queried with {10, 11}, comes back once. The parentheses around
            // the placeholder keep whatever ExpandInClause returns apart from the AND that
            // follows.
            const string sqlString = @"SELECT DISTINCT f.* FROM firma f join employee_position ep on f.firma_nr = ep.company_id WHERE ({0}) AND ep.deleted = 0";

            // positionIdList is enumerated here and again by ExpandInClause. A null list makes Any
            // throw ArgumentNullException.
            if (positionIdList.Any())
            {
                // ExpandInClause receives the list and 1000. No parameters are passed to
                // ExecuteReader, so the position ids reach the database inside the statement text
                // built here.
                var iter = string.Format(sqlString, SQLHelper.ExpandInClause("ep.position_id in ({0})", positionIdList, 1000));
                try
                {
                    reader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, iter)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, iter);

                    CompanyReader companyReader = new CompanyReader(reader);

                    // Because of DISTINCT each firm appears once, which keeps Add below from
                    // meeting a duplicate key for firms with several matching positions.
                    var generiskIdOgCargoListeTmp = new Dictionary<int, FirmaCargo>();

                    while (reader.Read())
                    {
                        FirmaCargo firmaCargo = new FirmaCargo(
                            companyReader.CompanyId,
                            companyReader.Name,
                            companyReader.RegistrationNumber,
                            companyReader.VisitingAddress,
                            companyReader.MailAddress,
                            companyReader.ZipCode,
                            companyReader.Location,
                            companyReader.PhoneNumber,
                            companyReader.FaxNumber,
                            companyReader.BankAccountNumber,
                            companyReader.PostgiroNr,
                            companyReader.CostCenterSetupId,
                            companyReader.ReasonText,
                            companyReader.ExtraDefault,
                            companyReader.SelfDeclaredSickAgreement,
                            companyReader.SelfDeclaredAgreementFromDate,
                            companyReader.SickChildType,
                            companyReader.SickChildMaxHours,
                            companyReader.SickChildMaxDays,
                            companyReader.GuestWorkerId
                        );

                        generiskIdOgCargoListeTmp.Add(companyReader.CompanyId, firmaCargo);
                    }
                    // The result replaces the empty default only after the loop finishes. If
                    // reading fails midway, the exception propagates and nothing partial is
                    // returned.
                    generiskIdOgCargoListe = new GeneriskIdOgCargoListe<int, FirmaCargo>(generiskIdOgCargoListeTmp, false);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            Log.TraceExit(generiskIdOgCargoListe);
            return generiskIdOgCargoListe;
        }


        /// <summary>
        /// Henter ansattnumrene til alle ansatte i de spesifiserte firmaene.
        /// </summary>
        /// <param name="firmList">Listen med firmanr som skal sjekkes.</param>
        /// <param name="transaction">Eventuell transaksjon.</param>
        /// <returns>Alle ansattnr innen den spesifiserte firmalisten.</returns>
        public List<long> ListAllEmployeesInFirms(List<int> firmList, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { firmList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            List<long> employeelist = new List<long>();
            // The IN clause is built before the empty-list check, so ExpandInClause runs even when
            // the query is then skipped.
            string inClause = SQLHelper.ExpandInClause("firma_nr in ({0})", firmList);
            // Employee number -999999 is excluded from the result, here and in
            // CheckIfFirmIdIsInUse.
            string sqlString = String.Format("select ansatt_nr from ansatt where ({0}) AND ansatt.ansatt_nr <> -999999", inClause);

            // An empty firm list returns an empty list without calling the database.
            if (firmList.Count > 0)
            {
                try
                {
                    if (transaction == null)
                    {
                        reader = dataHelper.ExecuteReader(CommandType.Text, sqlString);
                    }
                    else
                    {
                        reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString);
                    }
                    // One employee number per row is appended in the order the database returns
                    // them, and duplicates are not removed.
                    while (reader.Read())
                    {
                        // Convert.ToInt64 accepts whichever numeric type the provider returns for
                        // the column. A DBNull value would throw InvalidCastException.
                        employeelist.Add(Convert.ToInt64(reader[0]));
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            Log.TraceExit(employeelist);
            return employeelist;
        }

        /// <summary>
        /// henter neste ledige firmanr
        /// </summary>
        /// <param name="transaction">helperobject for transaksjon
        /// </param>
        /// <returns>
        /// neste ledige firmanr
        /// </returns>
        public int GetNextAvailableFirmId(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            int sysId;

            // This reads the highest firma_nr plus one: with firms 1, 2 and 41 stored, the result
            // is 42. Gaps below the maximum are not reused.
            const string sqlString = "select max(firma_nr)+1 from firma";
            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlString);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString);
                }
                // An aggregate without GROUP BY always yields exactly one row, so the result of
                // Read is not checked.
                reader.Read();
                sysId = DataHelper.Null2IntMin(reader[0]);
                // On an empty table MAX gives NULL, and NULL plus one stays NULL. An int.MinValue
                // result from the conversion is mapped to 0 here, so the first firm in an empty
                // table would get number 0.
                if (sysId == int.MinValue)
                {
                    sysId = 0;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(sysId);

            return sysId;
        }

        /// <summary>
        /// Oppretter et nytt firma
        /// </summary>
        /// <param name="firmaCargo">FirmaCargo som inneholder derte-informasjonen som skal settes inn i databasen</param>
        /// <param name="transaction">Evnt. transaksjon</param> 
        public void NewFirm(FirmaCargo firmaCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { firmaCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
        
        // Twenty columns are matched by position with twenty placeholders. A column added here
        // needs a placeholder at the same position and a bound parameter of the same name. The
        // firm number comes from the caller and is not generated by this statement;
        // GetNextAvailableFirmId can supply one.
        string sqlString = "Insert Into firma (firma_nr,firma_navn," +
                                                "firma_foretaks_nr,firma_besok_adresse," +
                                                "firma_post_adresse,firma_post_nr," +
                                                "firma_post_sted,firma_telefon_nr,firma_telefax_nr," +
                                                "firma_bankkonto_nr,firma_postgiro_nr," +
                                                "ks_oppsett_nr,bruk_aarsak,var_default,egn_regel,egn_regel_fradato," +
                                                "syktb_sjekktype,syktb_maks_timer,syktb_maks, guest_worker_id)" +
                                                " Values(" + 
                                                    DataHelper.GetParameterName("FirmaNr") + "," +
                                                    DataHelper.GetParameterName("Navn") + "," +
                                                    DataHelper.GetParameterName("ForetaksNr")+ "," +
                                                    DataHelper.GetParameterName("BesokAdresse") + "," +
                                                    DataHelper.GetParameterName("PostAdresse") + "," +
                                                    DataHelper.GetParameterName("PostNr") + "," +
                                                    DataHelper.GetParameterName("PostSted") + "," +
                                                    DataHelper.GetParameterName("TelefonNr") + "," +
                                                    DataHelper.GetParameterName("TelefaxNr") + "," +
                                                    DataHelper.GetParameterName("BankkontoNr") + "," +
                                                    DataHelper.GetParameterName("PostgiroNr") + "," +
                                                    DataHelper.GetParameterName("KstedOppsettNr") + "," +
                                                    DataHelper.GetParameterName("BrukAarsak") + "," +
                                                    DataHelper.GetParameterName("VariabeltDefault") + "," +
                                                    DataHelper.GetParameterName("EgenRegel") + "," +
                                                    DataHelper.GetParameterName("EgenRegelFraDato") + "," +
                                                    DataHelper.GetParameterName("SyktBarnType") + "," +
                                                    DataHelper.GetParameterName("SyktBarnMaksTimer") + "," +
                                                    DataHelper.GetParameterName("SyktBarnMaksDager") + "," +
                                                    DataHelper.GetParameterName("GuestWorkerId") + ")";
            try
            {
                // Navn and FirmaNr are bound as they are. Every other field first passes through a
                // DataHelper conversion chosen by its type: EmptyString2Null for strings,
                // IntMin2inull for integers, EmptyDateTime2Null for the date, DoubleMinToDBNull
                // for the hour limit and NullableLong2Null for GuestWorkerId. The array follows
                // the placeholder order.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("FirmaNr", firmaCargo.FirmaNr),
                        DataHelper.GetParameter("Navn", firmaCargo.Navn),
                        DataHelper.GetParameter("ForetaksNr", DataHelper.EmptyString2Null(firmaCargo.ForetaksNr)),
                        DataHelper.GetParameter("BesokAdresse",
                                                DataHelper.EmptyString2Null(firmaCargo.BesokAdresse)),
                        DataHelper.GetParameter("PostAdresse", DataHelper.EmptyString2Null(firmaCargo.PostAdresse)),
                        DataHelper.GetParameter("PostNr", DataHelper.EmptyString2Null(firmaCargo.PostNr)),
                        DataHelper.GetParameter("PostSted", DataHelper.EmptyString2Null(firmaCargo.PostSted)),
                        DataHelper.GetParameter("TelefonNr", DataHelper.EmptyString2Null(firmaCargo.TelefonNr)),
                        DataHelper.GetParameter("TelefaxNr", DataHelper.EmptyString2Null(firmaCargo.TelefaxNr)),
                        DataHelper.GetParameter("BankkontoNr", DataHelper.EmptyString2Null(firmaCargo.BankkontoNr)),
                        DataHelper.GetParameter("PostgiroNr", DataHelper.EmptyString2Null(firmaCargo.PostgiroNr)),
                        DataHelper.GetParameter("KstedOppsettNr", DataHelper.IntMin2inull(firmaCargo.KstedOppsettNr)),
                        DataHelper.GetParameter("BrukAarsak", DataHelper.IntMin2inull(firmaCargo.BrukAarsak)),
                        DataHelper.GetParameter("VariabeltDefault",
                                                DataHelper.IntMin2inull(firmaCargo.VariabeltDefault)),
                        DataHelper.GetParameter("EgenRegel", DataHelper.IntMin2inull(firmaCargo.EgenRegel)),
                        DataHelper.GetParameter("EgenRegelFraDato",
                                                DataHelper.EmptyDateTime2Null(firmaCargo.EgenRegelFraDato)),
                        DataHelper.GetParameter("SyktBarnType", DataHelper.IntMin2inull(firmaCargo.SyktBarnType)),
                        DataHelper.GetParameter("SyktBarnMaksTimer", DataHelper.DoubleMinToDBNull(firmaCargo.SyktBarnMaksTimer)),
                        DataHelper.GetParameter("SyktBarnMaksDager",
                                                DataHelper.IntMin2inull(firmaCargo.SyktBarnMaksDager)),
                        DataHelper.GetParameter("GuestWorkerId", DataHelper.NullableLong2Null(firmaCargo.GuestWorkerId))
                    };
                // The INSERT is run through ExecuteReader, but no rows are read and the reader is
                // only closed, so the number of inserted rows is not returned.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Oppdaterer et enkelt firmainnslag med de parameterene som er spesifisert.
        /// </summary>
        /// <param name="firmaCargo">FirmaCargo som inneholder all informasjonen som skal oppdateres i entitetsinnslaget</param>
        /// <param name="transaction">ITransactionHelper Helper-objekt som angir en evenetuell transaksjon som innslaget skal oppdateres innen.</param> 
        public void UpdateFirm(FirmaCargo firmaCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { firmaCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

        // FirmaNr appears only in the WHERE clause, so this statement cannot change a firm's
        // number. Every other column written by NewFirm is overwritten, with nulls wherever the
        // conversions below produce them.
        string sqlString = "UPDATE firma SET firma_navn = " + DataHelper.GetParameterName("Navn") + ",firma_foretaks_nr =" + DataHelper.GetParameterName("ForetaksNr") +
                                                 ",firma_besok_adresse =" + DataHelper.GetParameterName("BesokAdresse") +
                                                 ",firma_post_adresse =" + DataHelper.GetParameterName("PostAdresse") +
                                                 ",firma_post_nr =" + DataHelper.GetParameterName("PostNr") +
                                                 ",firma_post_sted =" + DataHelper.GetParameterName("PostSted") +
                                                 ",firma_telefon_nr =" + DataHelper.GetParameterName("TelefonNr") +
                                                 ",firma_telefax_nr =" + DataHelper.GetParameterName("TelefaxNr") +
                                                 ",firma_bankkonto_nr =" + DataHelper.GetParameterName("BankkontoNr") +
                                                 ",firma_postgiro_nr =" + DataHelper.GetParameterName("PostgiroNr") +
                                                 ",ks_oppsett_nr =" + DataHelper.GetParameterName("KstedOppsettNr") +
                                                 ",bruk_aarsak =" + DataHelper.GetParameterName("BrukAarsak") +
                                                 ",var_default =" + DataHelper.GetParameterName("VariabeltDefault") +
                                                 ",egn_regel =" + DataHelper.GetParameterName("EgenRegel") +
                                                 ",egn_regel_fradato =" + DataHelper.GetParameterName("EgenRegelFraDato") +
                                                 ",syktb_sjekktype =" + DataHelper.GetParameterName("SyktBarnType") +
                                                 ",syktb_maks_timer =" + DataHelper.GetParameterName("SyktBarnMaksTimer") +
                                                 ",syktb_maks =" + DataHelper.GetParameterName("SyktBarnMaksDager") +
                                                 ", guest_worker_id = " + DataHelper.GetParameterName("GuestWorkerId") +
                                                 " WHERE firma_nr=" + DataHelper.GetParameterName("FirmaNr");
            try
            {
                // The conversions are the same as in NewFirm, but FirmaNr is moved to the end to
                // follow the placeholder order, where it is the WHERE value.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("Navn", firmaCargo.Navn),
                        DataHelper.GetParameter("ForetaksNr", DataHelper.EmptyString2Null(firmaCargo.ForetaksNr)),
                        DataHelper.GetParameter("BesokAdresse",
                                                DataHelper.EmptyString2Null(firmaCargo.BesokAdresse)),
                        DataHelper.GetParameter("PostAdresse", DataHelper.EmptyString2Null(firmaCargo.PostAdresse)),
                        DataHelper.GetParameter("PostNr", DataHelper.EmptyString2Null(firmaCargo.PostNr)),
                        DataHelper.GetParameter("PostSted", DataHelper.EmptyString2Null(firmaCargo.PostSted)),
                        DataHelper.GetParameter("TelefonNr", DataHelper.EmptyString2Null(firmaCargo.TelefonNr)),
                        DataHelper.GetParameter("TelefaxNr", DataHelper.EmptyString2Null(firmaCargo.TelefaxNr)),
                        DataHelper.GetParameter("BankkontoNr", DataHelper.EmptyString2Null(firmaCargo.BankkontoNr)),
                        DataHelper.GetParameter("PostgiroNr", DataHelper.EmptyString2Null(firmaCargo.PostgiroNr)),
                        DataHelper.GetParameter("KstedOppsettNr", DataHelper.IntMin2inull(firmaCargo.KstedOppsettNr)),
                        DataHelper.GetParameter("BrukAarsak", DataHelper.IntMin2inull(firmaCargo.BrukAarsak)),
                        DataHelper.GetParameter("VariabeltDefault",
                                                DataHelper.IntMin2inull(firmaCargo.VariabeltDefault)),
                        DataHelper.GetParameter("EgenRegel", DataHelper.IntMin2inull(firmaCargo.EgenRegel)),
                        DataHelper.GetParameter("EgenRegelFraDato",
                                                DataHelper.EmptyDateTime2Null(firmaCargo.EgenRegelFraDato)),
                        DataHelper.GetParameter("SyktBarnType", DataHelper.IntMin2inull(firmaCargo.SyktBarnType)),
                        DataHelper.GetParameter("SyktBarnMaksTimer", DataHelper.DoubleMinToDBNull(firmaCargo.SyktBarnMaksTimer)),
                        DataHelper.GetParameter("SyktBarnMaksDager",
                                                DataHelper.IntMin2inull(firmaCargo.SyktBarnMaksDager)),
                        DataHelper.GetParameter("GuestWorkerId", DataHelper.NullableLong2Null(firmaCargo.GuestWorkerId)),
                        DataHelper.GetParameter("FirmaNr", firmaCargo.FirmaNr)
                    };
                // The affected-row count is not checked, so a firm number that matches no row
                // leaves the table unchanged without any error.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter et firmainnslag ut ifra den spesifiserte parameteren.
        /// </summary>
        /// <param name="firmNr">Firmanummeret til firmaet som skal slettes.</param>
        /// <param name="transaction">ITransactionHelper Helper-objekt som angir en eventuell transaksjon som innslaget skal slettes innen.</param>
        /// <returns>Antall innslag som ble slettet.</returns>
        public int DeleteFirm(int firmNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{firmNr, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

        // The placeholder here and the parameter below share the name firmNr. Every row with this
        // firma_nr is removed.
        string sqlString = "Delete from firma where firma_nr=" + DataHelper.GetParameterName("firmNr") ;
            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("firmNr", firmNr)};
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // RecordsAffected is read after Close, which IDataReader permits. It is the number of
            // deleted rows, for example 0 when no firm had that number, and it is also what the
            // method returns.
            Log.TraceExit(reader?.RecordsAffected);

            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Sjekker om det finnes ansatte i firmaet med angitt firmanr.
        /// </summary>
        /// <param name="firmNr">Firmanummeret som skal sjekkes.</param>
        /// <param name="transaction">ITransactionHelper Helper-objekt som angir en eventuell transaksjon.</param>
        /// <returns>Sant hvis firmanummeret er i bruk, ellers usant.</returns>
        public bool CheckIfFirmIdIsInUse(int firmNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{firmNr, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = {DataHelper.GetParameter("firmNr", firmNr)};

            // This counts the employees in the firm, leaving out employee number -999999 as
            // ListAllEmployeesInFirms does.
            string sqlString = "SELECT COUNT(*) FROM ansatt WHERE firma_nr = " + DataHelper.GetParameterName("firmNr") +
                                       " AND ansatt.ansatt_nr <> -999999";

            // ExecuteScalar returns the COUNT as an object, and Convert.ToInt32 turns it into an
            // int whatever numeric type the provider uses.
            int retInt = transaction == null
                           ? Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlString, parameters))
                           : Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters));
            // Any count above zero means the firm is in use: 3 employees gives true, 0 gives
            // false.
            bool ret = retInt != 0;
            Log.TraceExit(ret);

            return ret;
        }

        /// <summary>
        /// Sjekker om navnet på et firmainnslag allerede er i bruk.
        /// </summary>
        /// <param name="firmNr">Firmanummeret innslaget har i databasen - hvis navnet brukes på dette aktuelle innslaget ;ok;ellers ;not ok;</param>
        /// <param name="name">Navnet som skal sjekkes</param>
        /// <param name="transaction">ITransactionHelper Helper-objekt som angir en eventuell transaksjon.</param>
        /// <returns> True hvis navnet allerede er i bruk, ellers false.</returns>
        public bool CheckIfFirmNameExist(int firmNr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{firmNr, name, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Both parameters are named to match the placeholders in the statement below.
            IDataParameter[] parameters = {DataHelper.GetParameter("name", name), DataHelper.GetParameter("firmNr", firmNr)
                                              };

        // Rows with the given firma_nr are excluded, so a firm keeping its own name is not a
        // clash. If firm 5 is named A, checking (5, A) returns false and checking (6, A) returns
        // true. Whether names that differ only in case match is up to the database's comparison.
        string sqlString = @"SELECT COUNT(*) FROM firma WHERE firma_navn =" + DataHelper.GetParameterName("name") + " and firma_nr<>" + DataHelper.GetParameterName("firmNr") ;
            int retInt = transaction == null
                              ? Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlString, parameters))
                              : Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters));
            bool ret = retInt != 0;
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Sjekker om det spesifiserte firmanummeret eksisterer.
        /// </summary>
        /// <param name="firmaNr">Firmanummeret som skal sjekkes hvorvidt eksisterer eller ikke.</param>
        /// <param name="transaction">ITransactionHelper Helper-objekt som angir en eventuell transaksjon.</param>
        /// <returns>Sant hvis angitt firmanr eksisterer, usant ellers.</returns>
        public bool CheckIfFirmaNrExists(int firmaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{firmaNr, transaction});
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = {DataHelper.GetParameter("firmaNr", firmaNr)};

        string sqlString = @"SELECT count(*) FROM firma WHERE firma_nr =" + DataHelper.GetParameterName("firmaNr");

            // The count is converted and compared in one expression, so any row with this firma_nr
            // gives true.
            bool ret = Convert.ToInt32(transaction == null ? 
                                                dataHelper.ExecuteScalar(CommandType.Text, sqlString, parameters) : 
                                                dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlString, parameters)) != 0;
  
            Log.TraceExit(ret);
            return ret;
        }

    }
}
