/*
 * Reads code tables, periods, wage groups, user groups and the pfelt and fritekst lookups from the
 * database for the GrunndataSqlDb data access class. Each method gets a fresh IDataHelper from
 * DataHelper.GetDataHelperObject and runs one SQL statement. It uses the overload that takes the
 * transaction when one is given and the plain overload otherwise. Each row is mapped through a
 * column reader wrapper into a cargo or a dictionary entry. Readers are closed or disposed in a
 * finally block, and results come back as GeneriskIdOgVerdiListe, GeneriskIdOgCargoListe or a
 * plain List. The methods share no state, so they can be called in any order.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Grunndata {
    public partial class GrunndataSqlDb : AbstractDataAccess {
        #region Methods
        //==================================================================================
        /// <summary>
        /// Henter overtidskode
        /// </summary>
        /// <param name="otKodeNr">Kodenr for riktig overtidskode som skal hentes</param>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Feltet type_kode fra tabellen overtidskode</returns>
        public int HentOvertidskode(int otKodeNr, ITransactionHelper transaction) {
            // Returns type_kode for one overtidskode row, looked up by overtidskode_nr through a
            // named parameter. Errors from running the query are wrapped in
            // CouldNotFetchDataException with the code number in the message. A missing row
            // instead gives DataNotFoundException, which is raised outside the try and so is not
            // wrapped.
            Log.TraceEntry(otKodeNr, transaction);
            object overtidskode;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The placeholder is built by DataHelper.GetParameterName from the same name that
            // DataHelper.GetParameter receives below, so the two names must stay in step.
            string strSql = "SELECT type_kode FROM overtidskode WHERE overtidskode_nr = " + DataHelper.GetParameterName("otKodeNr");
            try {
                IDataParameter[] paraList = {
											DataHelper.GetParameter("otKodeNr", otKodeNr)
											};
                // A null transaction runs the query on its own; otherwise the caller's transaction
                // is passed on so the read runs within it.
                if (transaction == null) {
                    overtidskode = dataHelper.ExecuteScalar(CommandType.Text, strSql, paraList);
                } else {
                    overtidskode = dataHelper.ExecuteScalar(transaction, CommandType.Text, strSql, paraList);
                }
            } catch (Exception ex) {
                throw new CouldNotFetchDataException("Feil oppsto under henting av overtidskode: KodeNrAnsattnr=" + otKodeNr, ex);
            }
            // A null scalar is treated as no matching row. This check must come before the trace
            // call below, which calls ToString on the value.
            if (overtidskode == null)
                throw new DataNotFoundException("Det fantes ikke overtidskode: KodeNr=" + otKodeNr);

            Log.TraceExit(overtidskode.ToString());

            // A non-null value that is not a plain int, such as a DBNull for a NULL type_kode,
            // passes the check above and is handed to DataHelper.Null2IntMin for conversion
            // instead of being cast here.
            return DataHelper.Null2IntMin(overtidskode);
        }

        /// <summary>
        /// Loads one periode row by periode_nr and copies its number, type, name, date range and
        /// the Overfort and Godkjent fields into a PeriodeCargo. Only the first returned row is
        /// read. Unlike the other methods here, it makes no entry trace call.
        /// </summary>
        public Calmeria.Cargo.Grunndata.PeriodeCargo HentPeriode(int periodeNr, ITransactionHelper transaction) {
            PeriodeCargo periodeCargo;
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The placeholder name must match the "periodeNr" parameter created in the list below.
            string strSql = "Select * from periode where periode_nr=" + DataHelper.GetParameterName("periodeNr");
            // The outer try/finally closes the reader on every path, including when
            // DataNotFoundException is thrown for a missing row. The inner try wraps only query
            // execution in CouldNotFetchDataException, so the not-found exception reaches the
            // caller unwrapped.
            try {
                try {
                    IDataParameter[] paraList = {
											DataHelper.GetParameter("periodeNr", periodeNr)
											};
                    if (transaction == null)
                        dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, paraList);
                    else
                        dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql, paraList);
                } catch (Exception ex) {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av periode data med ID=" + periodeNr, ex);
                }
                // Read moves to the first row. With no row the method throws instead of returning
                // null, and any further rows are never looked at.
                if (!dataReader.Read())
                    throw new DataNotFoundException("Ingen data funnet under henting av periode med ID=" + periodeNr);
                // The wrapper is built after Read has placed the data reader on a row, and its
                // properties take their values from that current row.
                PeriodeReader periodeReader = new PeriodeReader(dataReader);
                periodeCargo = new PeriodeCargo(periodeReader.PeriodeNr, periodeReader.PeriodeType, periodeReader.Navn,
                    periodeReader.FraDato, periodeReader.TilDato, periodeReader.Overfort, periodeReader.Godkjent);
            } finally {
                // dataReader is still null if ExecuteReader threw. The check prevents a
                // NullReferenceException here that would replace the original error.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(periodeCargo);
            return periodeCargo;
        }

        //==================================================================================
        /// <summary>
        /// Hent antall pfelter i bruk for jobbregistrering i wtsystem
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int HentAntallPfelterForJobbRegistrering(ITransactionHelper transaction) {
            // Counts the wt_system rows whose wt_system_nokkel is one of the five names pfelt1 to
            // pfelt5 from wtSystemNokkelEnum. The count goes through DataHelper.Null2IntMin. Any
            // failure inside the try, including building the IN clause, is wrapped in
            // CouldNotFetchDataException.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int antall;
            // The {0} slot receives the IN clause built below. The clause's key values travel as
            // parameters in queryWithParameters, not as SQL text.
            string strSql = "SELECT count(*) FROM wt_system WHERE ({0})";
            try {
                //Kan maks spørre med 1000 som blir hvert verdi i wt_system_nokkel inklusiv lik ('')
                QueryWithParameters queryWithParameters = SQLHelper.ExpandInClauseAndParameterList<string>(
                            "wt_system_nokkel IN ({0})",
                            new List<string>(){
                                wtSystemNokkelEnum.pfelt1.ToString(),
                                wtSystemNokkelEnum.pfelt2.ToString(),
                                wtSystemNokkelEnum.pfelt3.ToString(),
                                wtSystemNokkelEnum.pfelt4.ToString(),
                                wtSystemNokkelEnum.pfelt5.ToString()
                            }
                        );
                // The expanded clause replaces {0}, giving SELECT count(*) FROM wt_system WHERE
                // (wt_system_nokkel IN (…)) with the helper's placeholders. The matching parameter
                // array must be passed with exactly this text.
                string sql = string.Format(strSql, queryWithParameters.Query);
                if (transaction == null)
                    antall = DataHelper.Null2IntMin(
                        dataHelper.ExecuteScalar(CommandType.Text, sql, queryWithParameters.Parameters.ToArray()
                        )
                    );
                else
                    antall = DataHelper.Null2IntMin(
                        dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, queryWithParameters.Parameters.ToArray()
                        )
                    );
            } catch (Exception ex) {
                throw new CouldNotFetchDataException("Feil ved henting av antall pfelter i bruk for jobbregistrering i wtsystem", ex);
            }
            Log.TraceExit(antall);
            return antall;
        }

        //==================================================================================
        /// <summary>
        /// Lister alle sjekkpunkter for SykeFravaerkodeSjekkPunkt tabellen
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>List som inneholder sjekkpunktene</returns>
        public List<SykeFravaerkodeSjekkpunktCargo> ListSykefravaerSjekkpunkter(ITransactionHelper transaction) {
            // Reads every SykefravaerkodeSjekkpunkt row, unfiltered, into a list of cargos with
            // the sjekkpunkt id, fravaerskode number and day count, in the order the database
            // returns them. Unlike most methods here, the catch covers row reading as well as
            // query execution, so a failure inside the loop also surfaces as
            // CouldNotFetchDataException. An empty table gives an empty list, not an exception.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var sykeFravaerSjekkpunktList = new List<SykeFravaerkodeSjekkpunktCargo>();
            string strSql = "SELECT * FROM SykefravaerkodeSjekkpunkt";
            try {
                if (transaction == null)
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                else
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql);
                // The wrapper is created once, before the loop. Each property access inside the
                // loop reads the row that the latest Read moved to.
                SykeFravaerkodeSjekkpunktReader sykeFravaerkodeSjekkpunktReader = new SykeFravaerkodeSjekkpunktReader(dataReader);
                while (dataReader.Read()) {
                    var sSjekkpunkCargo = new SykeFravaerkodeSjekkpunktCargo(
                                sykeFravaerkodeSjekkpunktReader.SjekkpunktId,
                                sykeFravaerkodeSjekkpunktReader.FravaerskodeNr,
                                sykeFravaerkodeSjekkpunktReader.AntallDager
                            );
                    sykeFravaerSjekkpunktList.Add(sSjekkpunkCargo);
                }
            } catch (Exception ex) {
                throw new CouldNotFetchDataException("Feil ved henting av SykefravaerSjekkpunkter", ex);
            } finally {
                // The reader is disposed here rather than closed. The finally runs after the catch
                // has wrapped and rethrown any error, so cleanup still happens on failure.
                if (dataReader != null)
                    dataReader.Dispose();
            }
            Log.TraceExit(sykeFravaerSjekkpunktList);
            return sykeFravaerSjekkpunktList;
        }

        //==================================================================================
        /// <summary>
        /// Lister hele lønnsgrupper tabellen, henter fra flere tabeller for å danne en komplett
        /// cargo. 
        /// </summary>
        /// <param name="wageGroupIds">  </param>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste av LonnsgruppeCargo som inneholder lønnsgrupper</returns>

        public GeneriskIdOgCargoListe<int, LonnsgruppeCargo> ListWageGroupsInListOrAll(List<int> wageGroupIds, ITransactionHelper transaction) {
            // Builds one LonnsgruppeCargo per wage group, either for the given ids or, when
            // wageGroupIds is null or empty, for every group. The LEFT JOIN gives one row per
            // deadline setup, so a group can span several rows. The dictionary keeps the cargo
            // built from the first row and later rows only add their deadline ids. There is no
            // catch, so database errors reach the caller in their original form.
            Log.TraceEntry(wageGroupIds, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var lonnsgruppeDict = new Dictionary<int, LonnsgruppeCargo>();

            // Because of the LEFT JOIN, a group with no deadline row still comes back once, with
            // the wage_group_deadlines columns NULL. ORDER BY sorts the rows by group name before
            // they are grouped in the loop.
            string strSql = @"
        SELECT * FROM lonnsgruppe
        LEFT JOIN wage_group_deadlines wgd ON wgd.wage_group_id = lonnsgruppe_nr
        {0}
        ORDER BY lonnsgruppe_navn ASC";
            try {
                string whereClause = "";
                if (!wageGroupIds.IsNullOrEmpty()) {
                    // ExpandInClause returns only a string and no parameters are passed to
                    // ExecuteReader, so the expanded clause carries the integer ids inside the SQL
                    // text.
                    string whereInClause = SQLHelper.ExpandInClause("lonnsgruppe_nr IN ({0})", wageGroupIds);
                    // For example, ids 4 and 7 give a WHERE clause wrapping the expanded
                    // lonnsgruppe_nr IN clause. That clause fills the {0} slot between the join
                    // and ORDER BY.
                    whereClause += "WHERE (" + whereInClause + ")";
                }

                string sql = string.Format(strSql, whereClause);
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        sql
                    );
                }
                LonnsgruppeReader LonnsgruppeReader = new LonnsgruppeReader(dataReader);
                while (dataReader.Read()) {
                    // Only the first row seen for a group number creates the cargo. The
                    // lonnsgruppe columns are the same on every joined row of that group, so it
                    // does not matter which deadline row comes first.
                    if(!lonnsgruppeDict.ContainsKey(LonnsgruppeReader.LonnsgruppeNr)){
                        var lonnsgruppeCargo = new LonnsgruppeCargo(
                            LonnsgruppeReader.LonnsgruppeNr,
                            LonnsgruppeReader.PeriodeTypeNr,
                            LonnsgruppeReader.FravaerskodeNrHelligdag,
                            LonnsgruppeReader.FravaerskodeNrSkoft,
                            LonnsgruppeReader.LonnsgruppeNavn,
                            LonnsgruppeReader.LonnsgruppeOtTastTillatt,
                            LonnsgruppeReader.LonnsgruppeFravTastTillatt,
                            LonnsgruppeReader.LonnsgruppeHalvFravdag,
                            LonnsgruppeReader.LonnsgruppeHelFravdag,
                            LonnsgruppeReader.ProsentsatsForOt1,
                            LonnsgruppeReader.ProsentsatsForOt2,
                            LonnsgruppeReader.ProsentsatsForOt3,
                            LonnsgruppeReader.ProsentsatsForOt4,
                            LonnsgruppeReader.ProsentsatsForOt5,
                            LonnsgruppeReader.KategoriSaldo1,
                            LonnsgruppeReader.KategoriSaldo2,
                            LonnsgruppeReader.KategoriSaldo3,
                            LonnsgruppeReader.KategoriSaldo4,
                            LonnsgruppeReader.SaldoVisning,
                            LonnsgruppeReader.LonnsgruppeFravUtvidet,
                            LonnsgruppeReader.OvertidForEtter,
                            LonnsgruppeReader.SykeavtaleNr,
                            LonnsgruppeReader.OtRegeloppsettNr,
                            LonnsgruppeReader.GodkjennEgneDager,
                            new List<int>()
                        );
                        lonnsgruppeDict.Add(lonnsgruppeCargo.LonnsgruppeNr, lonnsgruppeCargo);
                    }
                   
                   // A NULL DeadlineSetupId comes from a group with no deadline rows, so nothing
                   // is added for that row. Example: group 7 joined to deadlines 3 and 9 gives two
                   // rows. The first creates the cargo and adds 3, the second finds the existing
                   // entry and adds 9, leaving DeadlineSetups with 3 and 9.
                   if(LonnsgruppeReader.DeadlineSetupId != null){
                        lonnsgruppeDict[LonnsgruppeReader.LonnsgruppeNr].DeadlineSetups.Add((int)LonnsgruppeReader.DeadlineSetupId);
                   }
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            // The dictionary is keyed by LonnsgruppeNr. An id list that matches no group gives an
            // empty result rather than an error.
            var rList = new GeneriskIdOgCargoListe<int, LonnsgruppeCargo>(lonnsgruppeDict);
            Log.TraceExit(rList);
            return rList;
        }

        /// <summary>
        /// Returns every wage group as a number-to-name pair. The column aliases Id and Navn are
        /// what IdOgNavnReader reads, so they must be kept if the query changes. Dictionary.Add
        /// throws ArgumentException on a repeated number, which ends the method without a result.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListLonnsgruppe(ITransactionHelper transaction) {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<int, string>();

            string strSql = "Select lonnsgruppe_nr Id,lonnsgruppe_navn Navn from lonnsgruppe";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<int, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        /// <summary>
        /// Follows the same steps as ListLonnsgruppe for overtidskode: overtidskode_nr and
        /// overtidskode_navn are aliased to Id and Navn for IdOgNavnReader and collected by number.
        /// An empty table gives an empty list. With no catch, database errors propagate unwrapped
        /// while the finally still closes the reader.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOvertidskode(ITransactionHelper transaction) {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<int, string>();

            string strSql = "Select overtidskode_nr Id,overtidskode_navn Navn from overtidskode";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<int, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entires for pfelt1-5 fra wt_system
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav for pfeltne som blir brukt i wt_system</returns>
        public GeneriskIdOgVerdiListe<string, string> ListPfelterFraWtSystem(ITransactionHelper transaction) {
            // Returns the wt_system entries whose key is pfelt1 to pfelt5, with the key as id and
            // wt_system_verdi as the value. Keys with no wt_system row are simply absent. Because
            // Dictionary.Add rejects a repeated key, the result holds at most five entries.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            // The five named placeholders are written out one by one here, instead of using the
            // SQLHelper IN expansion; each name must match one entry in the parameter list below.
            string strSql = "Select wt_system_nokkel Id,wt_system_verdi Navn from wt_system where wt_system_nokkel in("
                + DataHelper.GetParameterName("pfelt1") + ", "
                + DataHelper.GetParameterName("pfelt2") + ", "
                + DataHelper.GetParameterName("pfelt3") + ", "
                + DataHelper.GetParameterName("pfelt4") + ", "
                + DataHelper.GetParameterName("pfelt5") + ")";

            try {
                // Each parameter's value is the same literal text as its name. The query therefore
                // matches only wt_system_nokkel values spelled exactly pfelt1 through pfelt5.
                var paraList = new List<IDataParameter>() {

                     DataHelper.GetParameter("pfelt1", "pfelt1" ),
                     DataHelper.GetParameter("pfelt2", "pfelt2" ),
                     DataHelper.GetParameter("pfelt3", "pfelt3" ),
                     DataHelper.GetParameter("pfelt4", "pfelt4" ),
                     DataHelper.GetParameter("pfelt5", "pfelt5" )
                };
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, paraList.ToArray());
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql,
                        paraList.ToArray()
                    );
                }
                // IdNavnOgNavnReader supplies the aliased Id and Navn columns for a dictionary
                // keyed by string. This method, the pfelt lists and the fritekst lookups all use
                // it.
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entires fra pfelt1
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fra pfelt1</returns>

        public GeneriskIdOgVerdiListe<string, string> ListPfelt1(ITransactionHelper transaction) {
            // Reads the whole pfelt1 table as pfelt1_nr to pfelt1_navn pairs with string keys.
            // ListPfelt2 to ListPfelt5 repeat these steps with only the table and column names
            // changed.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            string strSql = "Select pfelt1_nr Id,pfelt1_navn Navn from pfelt1";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entries fra pfelt2
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fra pfelt2</returns>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt2(ITransactionHelper transaction) {
            // Reads pfelt2 the same way. A repeated pfelt2_nr makes Dictionary.Add throw, and the
            // finally still closes the reader before the exception leaves.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            string strSql = "Select pfelt2_nr Id,pfelt2_navn Navn from pfelt2";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entries fra pfelt3
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fra pfelt3</returns>

        public GeneriskIdOgVerdiListe<string, string> ListPfelt3(ITransactionHelper transaction) {
            // Reads pfelt3 into a dictionary keyed by string; an empty table gives an empty list.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            string strSql = "Select pfelt3_nr Id,pfelt3_navn Navn from pfelt3";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entries fra pfelt4
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fra pfelt4</returns>

        public GeneriskIdOgVerdiListe<string, string> ListPfelt4(ITransactionHelper transaction) {
            // Reads pfelt4 with the same Id and Navn aliases, so IdNavnOgNavnReader needs no code
            // specific to this table.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            string strSql = "Select pfelt4_nr Id,pfelt4_navn Navn from pfelt4";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }
        //==================================================================================
        /// <summary>
        /// Henter entries fra pfelt5
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fra pfelt5</returns>

        public GeneriskIdOgVerdiListe<string, string> ListPfelt5(ITransactionHelper transaction) {
            // Reads pfelt5. Together with ListPfelt1 to ListPfelt4, these read the tables named by
            // the five keys that ListPfelterFraWtSystem and ListFritekstPfelt filter on.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();

            string strSql = "Select pfelt5_nr Id,pfelt5_navn Navn from pfelt5";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }
        //==================================================================================
        /// <summary>
        /// Henter entries fra fritekst som peker til pfelt1-5
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav fritekstene som peker til pfelt1-5</returns>
        public GeneriskIdOgVerdiListe<string, string> ListFritekstPfelt(ITransactionHelper transaction) {
            // Returns the fritekst rows whose fritekst_id equals one of the five pfelt key names,
            // as id-to-name pairs. ListFritekstWithoutPfelt selects against the same key list with
            // NOT IN, so the two results never share a row.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();
            //Kan maks spørre med 1000 som blir hvert verdi i wt_system_nokkel inklusiv lik ('')
            QueryWithParameters queryWithParameters = SQLHelper.ExpandInClauseAndParameterList<string>(
                        "fritekst_id IN ({0})",
                        new List<string>(){
                            wtSystemNokkelEnum.pfelt1.ToString(),
                            wtSystemNokkelEnum.pfelt2.ToString(),
                            wtSystemNokkelEnum.pfelt3.ToString(),
                            wtSystemNokkelEnum.pfelt4.ToString(),
                            wtSystemNokkelEnum.pfelt5.ToString()
                        }
                    );
            // The IN clause and its parameters are built before the try, so a failure there
            // propagates directly with no reader to close. The expanded clause sits in parentheses
            // inside WHERE. Its values stay in queryWithParameters.Parameters, which must be
            // passed together with this exact text.
            string strSql = string.Format(
                "Select fritekst_id Id,fritekst_navn Navn from fritekst WHERE ({0})",
                queryWithParameters.Query
            );
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, queryWithParameters.Parameters.ToArray());
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql,
                        queryWithParameters.Parameters.ToArray()
                    );
                }
                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                    idNavnOgNavnReader.Id,
                    idNavnOgNavnReader.Navn);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        //==================================================================================
        /// <summary>
        /// Henter entries fra fritekst som ikke peker til pfelt1-5
        /// </summary>
        /// <param name="transaction">Transaksjonen som skal brukes. Null gir ingen transaksjon.</param>
        /// <returns>Liste med Id og Nav for fritekstene som ikke peker til pfelt1-5</returns>
        public GeneriskIdOgVerdiListe<string, string> ListFritekstWithoutPfelt(ITransactionHelper transaction) {
            // Returns the fritekst rows whose fritekst_id is none of the five pfelt key names, the
            // complement of ListFritekstPfelt. Under standard SQL NOT IN rules, a row with a NULL
            // fritekst_id satisfies neither query, so such a row appears in neither list.
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var dict = new Dictionary<string, string>();
            //Kan maks spørre med 1000 som blir hvert verdi i wt_system_nokkel inklusiv lik ('')
            QueryWithParameters queryWithParameters = SQLHelper.ExpandNotInClauseAndParameterList(
                        "fritekst_id NOT IN ({0})",
                        new List<string>(){
                            wtSystemNokkelEnum.pfelt1.ToString(),
                            wtSystemNokkelEnum.pfelt2.ToString(),
                            wtSystemNokkelEnum.pfelt3.ToString(),
                            wtSystemNokkelEnum.pfelt4.ToString(),
                            wtSystemNokkelEnum.pfelt5.ToString()
                        }
                    );
            string strSql = string.Format(
                "Select fritekst_id Id,fritekst_navn Navn from fritekst where ({0})",
                 queryWithParameters.Query
            );
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, queryWithParameters.Parameters.ToArray());
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql,
                        queryWithParameters.Parameters.ToArray()
                    );
                }

                IdNavnOgNavnReader idNavnOgNavnReader = new IdNavnOgNavnReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(
                        idNavnOgNavnReader.Id,
                        idNavnOgNavnReader.Navn
                    );
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgVerdiListe<string, string>(dict);
            Log.TraceExit(rList);
            return rList;
        }

        /// <summary>
        /// Returns every applikasjon row as an ApplikasjonCargo keyed by applikasjon_nr. Only
        /// applikasjon_nr and navn are selected, so any column ApplikasjonReader reads must be in
        /// this select list.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ApplikasjonCargo> ListModuls(ITransactionHelper transaction) {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            Dictionary<int, ApplikasjonCargo> moduls = new Dictionary<int, ApplikasjonCargo>();

            string strSql = "Select applikasjon_nr,navn from applikasjon";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                ApplikasjonReader ApplikasjonReader = new ApplikasjonReader(dataReader);
                while (dataReader.Read()) {
                    ApplikasjonCargo ApplikasjonCargo = new ApplikasjonCargo(
                        ApplikasjonReader.ApplikasjonNr,
                        ApplikasjonReader.Navn
                    );
                    // The cargo's own ApplikasjonNr is the key. A duplicate number makes
                    // Dictionary.Add throw, and the method then returns nothing.
                    moduls.Add(ApplikasjonCargo.ApplikasjonNr, ApplikasjonCargo);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgCargoListe<int, ApplikasjonCargo>(moduls);
            Log.TraceExit(rList);
            return rList;
        }

        /// <summary>
        /// Listbrukergruppen. 
        /// </summary>
        /// <param name="accessLevel"> Denne parameteren filtrerer brukergruppene baser på selve brukergruppens access level. 
        /// DVS: Om man sender med 2 vil den returnere brusergrupper med access level 1 og 2.
        /// Hvis filteret accessLevel er null eller ikke satt returner den alle, inkludert de som har accessLevel satt til null.
        /// <para>Access level tilsvarer Aktivitetsnivå 0 for lav, 1 for medium og 2 for høy. </para></param>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, BrukerGruppeCargo> ListBrukerGruppeCargo(ITransactionHelper transaction, List<int> idList = null, int? accessLevel = null) {
            // Returns user groups as BrukerGruppeCargo keyed by brukergruppe_nr, filtered by id
            // list or by access level. A non-empty idList wins and accessLevel is then ignored.
            // With neither filter, every group is returned. The entry trace logs transaction and
            // idList but not accessLevel.
            Log.TraceEntry(transaction, idList);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var BrukerGruppeCargoDict = new Dictionary<int, BrukerGruppeCargo>();

            string strSql = "Select brukergruppe_nr,navn,access_level,kanslettes from brukergruppe {0} ORDER BY brukergruppe_nr ASC";
            try {
                string whereClause = "";
                // An empty parameter array is passed when the access-level filter does not apply,
                // so the same ExecuteReader call serves all three filter cases.
                var dataParams = new IDataParameter[0];
                if (!idList.IsNullOrEmpty()) {
                    // The ids go into the SQL text through ExpandInClause, as in
                    // ListWageGroupsInListOrAll, so dataParams stays empty on this branch.
                    whereClause = "WHERE (" + SQLHelper.ExpandInClause("brukergruppe_nr IN ({0})", idList) + ")";
                } else if (accessLevel != null) {
                    // Groups whose access_level is at most the given value are kept, and groups
                    // with a null access_level are always kept under this filter. Example:
                    // accessLevel 1 keeps levels 0 and 1 plus null.
                    whereClause = "WHERE access_level <= " + DataHelper.GetParameterName("accessLevel") + " or access_level is null";
                    dataParams = new IDataParameter[]{
                        DataHelper.GetParameter("accessLevel", accessLevel)
                    };
                }
                string sql = string.Format(strSql, whereClause);
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, dataParams);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        sql,
                        dataParams
                    );
                }
                BrukerGruppeReader BrukerGruppeReader = new BrukerGruppeReader(dataReader);
                while (dataReader.Read()) {
                    // The fifth constructor argument is passed as null. This method fills only the
                    // number, name, access level and the Kanslettes value.
                    BrukerGruppeCargo BrukerGruppeCargo = new BrukerGruppeCargo(
                        BrukerGruppeReader.BrukergruppeNr,
                        BrukerGruppeReader.Navn,
                        BrukerGruppeReader.AccessLevel,
                        BrukerGruppeReader.Kanslettes,
                        null
                    );
                    BrukerGruppeCargoDict.Add(BrukerGruppeCargo.BrukergruppeNr, BrukerGruppeCargo);
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            var rList = new GeneriskIdOgCargoListe<int, BrukerGruppeCargo>(BrukerGruppeCargoDict);
            Log.TraceExit(rList);
            return rList;
        }


        //==================================================================================
        /// <summary>
        /// Listbrukergruppefunksjonen. 
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<Pair<int, int>> ListBrukerGruppeFunksjon(ITransactionHelper transaction) {
            // Returns every brukergruppefunksjon row as a pair in a plain list rather than a
            // dictionary, so a group with several functions appears once per function. Example:
            // group 2 linked to functions 10 and 11 gives the pairs (2, 10) and (2, 11).
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            List<Pair<int, int>> dict = new List<Pair<int, int>>();

            // The aliases Id and Verdi are the column names IntIdOgIntReader reads. Id is passed
            // to the Pair constructor first and Verdi second.
            string strSql = "Select  brukergruppe_nr Id,funksjon_nr Verdi from brukergruppefunksjon";
            try {
                if (transaction == null) {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql);
                } else {
                    dataReader = dataHelper.ExecuteReader(
                        transaction,
                        CommandType.Text,
                        strSql
                    );
                }
                IntIdOgIntReader IntIdOgIntReader = new IntIdOgIntReader(dataReader);
                while (dataReader.Read()) {
                    dict.Add(new Pair<int, int>(IntIdOgIntReader.Id, IntIdOgIntReader.Verdi));
                }
            } finally {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(dict);
            return dict;
        }

        #endregion Methods
    }
}
