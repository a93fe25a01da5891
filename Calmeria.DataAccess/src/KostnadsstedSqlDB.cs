/*
 * Reads and writes cost centres (kostnadssted), their setups (ksted_oppsett) and the per-level
 * values that define them (ksted_verdier), and runs a few usage checks against employee
 * assignments and daily results. Each public method follows one pattern: build parameterised SQL
 * with DataHelper.GetParameterName, bind values under the same names with DataHelper.GetParameter,
 * and run it through an IDataHelper, inside the caller's ITransactionHelper or on its own when
 * that is null. Rows then go through a typed reader wrapper into a list, dictionary or scalar.
 * Apart from the static trace logger no state is kept between calls, so methods can be called in
 * any order. Related writes stay atomic only when the caller passes one transaction to all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.DataAccess.Kostnadssted;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data access for cost centres. Each method gets its own IDataHelper, and a transaction, when
    /// given, comes from the caller, so instances carry no connection or per-call state.
    /// </summary>
    public class KostnadsstedSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One static trace logger shared by all instances; every public method brackets its work
        /// with TraceEntry and TraceExit.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KostnadsstedSqlDB));

        /// <summary>
        /// Has no setup of its own; the constructor only writes trace entry and exit records.
        /// </summary>
        public KostnadsstedSqlDB()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        /// <summary>
        /// Hent liste over kostnadssteder for firma
        /// </summary>
        /// <param name="firmaNr">Firmanr</param>
        /// <param name="transaction">Transaksjonshåndterer</param>
        /// <returns>Liste over kostnadsstedsobjekter</returns>
        public LongIdOgStrengListe ListKostnadsstedForFirma(int firmaNr, ITransactionHelper transaction)
        {
            // The firm is never read directly: the subquery looks up the firm's ks_oppsett_nr, so
            // the result holds every cost centre in that setup, sorted by name.
            Log.TraceEntry(firmaNr, transaction);

            LongIdOgStrengListe cargoList = new LongIdOgStrengListe();

            // Declared outside the try so that the using block after the try can take over the
            // reader once the query has run.
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // If the firm number matches no firma row, the subquery yields no value, no
            // kostnadssted row matches, and an empty list comes back rather than an error.
            string sql = "Select  ks_id,ks_navn " +
                         "From kostnadssted " +
                         "Where ks_oppsett_nr = (Select ks_oppsett_nr from firma where firma_nr= " + DataHelper.GetParameterName("firmaNr") + " ) ORDER BY ks_navn";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("firmaNr", firmaNr)
                };

                // A null transaction runs the query on its own; otherwise it joins the caller's
                // transaction so that it sees that transaction's uncommitted changes.
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sql, paras) :
                    dh.ExecuteReader(transaction, CommandType.Text, sql, paras);
            }
            catch (DbException se)
            {
                // Only failures while running the query are wrapped here, with the firm number
                // added to the message. Errors raised later while reading rows propagate
                // unwrapped.
                throw new Exception("Feil oppsto under henting av ksteddata med FirmaNr=" + firmaNr, se);
            }
            catch (Exception err)
            {
                throw new Exception("Feil oppsto under henting av ksteddata med FirmaNr=" + firmaNr, err);
            }

            // Disposes the reader whether or not the read loop throws. Reaching this point means
            // ExecuteReader returned, because any failure before it was rethrown above.
            using (reader)
            {
                // The wrapper is built once over the live reader, and its KsId and KsNavn give the
                // current row's values after each Read call.
                KostnadsstedListeReader ksReader = new KostnadsstedListeReader(reader);

                while (reader.Read())
                {
                    cargoList.Add(ksReader.KsId, ksReader.KsNavn);
                }
            }

            Log.TraceExit(cargoList);

            return cargoList;
        }

        /// <summary>
        /// List alle kostnadssteder for angitt bruker
        /// </summary>
        /// <param name="brukerId">Brukerid</param>
        /// <param name="transaction">Transaksjonshåndterer</param>
        /// <returns>Liste over kostnadsstedsobjekter</returns>
        public LongIdOgStrengListe ListKostnadsstedForBruker(string brukerId, ITransactionHelper transaction)
        {
            // Returns the cost centres linked to the user in bruker_ksted, plus those linked to
            // any user who has delegated authority to this user.
            Log.TraceEntry(brukerId, transaction);

            LongIdOgStrengListe cargoList = new LongIdOgStrengListe();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // A delegation counts when the delegating bruker row names this user in
            // FullmaktBrukerId, its FullmaktFraDato is on or before today, and FullmaktAktiv
            // equals the database form of true. Those users' bruker_ksted links are then merged in
            // through the OR.
            string sql = "Select  ks_id,ks_navn " +
                         "From kostnadssted " +
                         "Where  ks_id in (Select ksted_nr from bruker_ksted where bruker_id =" +
                                           DataHelper.GetParameterName("brukerId") +
                                           " OR bruker_id in (Select bruker_id from bruker where FullmaktBrukerId=" +
                                           DataHelper.GetParameterName("brukerId1") + 
                                           " and FullmaktFraDato<=" + DataHelper.GetParameterName("Today") +
                                           " and FullmaktAktiv=" + DataHelper.GetParameterName("true") +
                                           ")) ORDER BY ks_navn";

            try
            {
                // The same user id is bound twice, as brukerId and brukerId1, because each
                // placeholder in the SQL has its own parameter name. Bool2Int converts true into
                // the integer form that the FullmaktAktiv comparison expects.
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("brukerId", brukerId),
                    DataHelper.GetParameter("brukerId1", brukerId),
                    DataHelper.GetParameter("Today", DataHelper.DateTime2dbDateTimeFormat(DateTime.Today)),
                    DataHelper.GetParameter("true", DataHelper.Bool2Int(true))
                };

                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sql, paras) :
                    dh.ExecuteReader(transaction, CommandType.Text, sql, paras);
            }
            catch (DbException se)
            {
                // Wraps only failures from running the query and adds the user id to the message;
                // errors during the read loop are not wrapped.
                throw new Exception("Feil oppsto under henting av ksteddata med brukerid=" + brukerId, se);
            }
            catch (Exception err)
            {
                throw new Exception("Feil oppsto under henting av ksteddata med brukerid=" + brukerId, err);
            }

            // Same reading pattern as for the firm list: the using block disposes the reader even
            // if building the list fails.
            using (reader)
            {
                KostnadsstedListeReader ksReader = new KostnadsstedListeReader(reader);

                while (reader.Read())
                {
                    cargoList.Add(ksReader.KsId, ksReader.KsNavn);
                }
            }

            Log.TraceExit(cargoList);

            return cargoList;
        }

        /// <summary>
        /// Narrows the user's cost centres, including those reached through delegation, to the ones
        /// the given employee has a daily result row for on the given date.
        /// </summary>
        public LongIdOgStrengListe ListCostCenterForApprovalByUserOnEmployeeOnDate(string brukerId, long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, positionId, date, transaction);

            LongIdOgStrengListe cargoList = new LongIdOgStrengListe();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The join pairs each bruker_ksted row with daglig_resultat rows whose jobb_nr is the
            // negated cost centre number, so ksted_nr 42 matches jobb_nr -42. The delegation date
            // check and the daily result date both use the date argument, not today.
            string sql = @"
            SELECT ks_id,ks_navn
            FROM kostnadssted
            WHERE ks_id IN (
                SELECT ksted_nr
                FROM bruker_ksted
                JOIN daglig_resultat dr ON bruker_ksted.ksted_nr = dr.jobb_nr*-1
                WHERE (bruker_id =" + DataHelper.GetParameterName("brukerId") +
                   " OR bruker_id IN (SELECT bruker_id FROM bruker WHERE FullmaktBrukerId=" + DataHelper.GetParameterName("brukerId1") +
                   " AND FullmaktFraDato<=" + DataHelper.GetParameterName("date") + " AND FullmaktAktiv=" + DataHelper.GetParameterName("true") + "))" +
                @"
	                AND dr.ansatt_nr = " + DataHelper.GetParameterName("positionId") +
                @"
	                AND dr.dato = " + DataHelper.GetParameterName("date1") +
               @"
            )
            ORDER BY ks_navn
        ";

            try
            {
                // The date is bound twice, as date and date1, because it fills two placeholders:
                // the delegation from-date bound and the equality on dr.dato. Both go through
                // DateTime2dbDateTimeFormat, so a time part in the argument takes part in the
                // dr.dato equality.
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("brukerId", brukerId),
                    DataHelper.GetParameter("brukerId1", brukerId),
                    DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date)),
                    DataHelper.GetParameter("true", DataHelper.Bool2Int(true)),
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date1", DataHelper.DateTime2dbDateTimeFormat(date)),
                };

                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sql, paras) :
                    dh.ExecuteReader(transaction, CommandType.Text, sql, paras);

                // Unlike the two lists above, this method reads the rows and returns from inside
                // the try. Errors are not wrapped here, and the finally block closes the reader on
                // both success and failure.
                KostnadsstedListeReader ksReader = new KostnadsstedListeReader(reader);

                while (reader.Read())
                {
                    cargoList.Add(ksReader.KsId, ksReader.KsNavn);
                }

                // TraceExit runs only on success; when an exception is thrown, the finally block
                // closes the reader without an exit trace.
                Log.TraceExit(cargoList);

                return cargoList;
            }
            finally
            {
                // Guards against ExecuteReader failing before it assigned the reader.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Funksjonen lister opp alle kostnadsteder uavhengig av firma
        /// </summary>
        /// <param name="transaction">transaksjon</param>
        /// <returns>liste med id og navn</returns>
        public LongIdOgStrengListe ListKostnadssted(ITransactionHelper transaction)
        {
            // Lists every cost centre in every setup. The SQL has no ORDER BY, so the order is
            // whatever the database returns.
            Log.TraceEntry(transaction);

            LongIdOgStrengListe cargoList = new LongIdOgStrengListe();

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            string sql = "SELECT ks_id, ks_navn FROM kostnadssted";

            try
            {
                // With no parameters, the overloads without a parameter array are used.
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, sql)
                    : dh.ExecuteReader(transaction, CommandType.Text, sql);

                // The same KostnadsstedListeReader as in the other name lists maps ks_id and
                // ks_navn to KsId and KsNavn.
                KostnadsstedListeReader ksReader = new KostnadsstedListeReader(reader);

                while (reader.Read())
                {
                    cargoList.Add(ksReader.KsId, ksReader.KsNavn);
                }
            }
            catch (DbException se)
            {
                // A database error becomes a CouldNotFetchDataException that carries only the
                // original message; the DbException is not attached as an inner exception. Errors
                // of other types propagate unchanged.
                throw new CouldNotFetchDataException("Klarte ikke liste kostnadssted Feilmelding:" + se.Message);
            }
            finally
            {
                // Closing in finally releases the reader on both the normal and the exception
                // path; the null check covers an ExecuteReader that threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargoList);

            return cargoList;
        }

        /// <summary>
        /// Returner liste over kostnadsstedsoppsett (ks_o_nr og ks_o_navn), direkte spørring i tabellen ksted_oppsett. Merk; ingen firma
        /// </summary>
        /// <param name="transaction">transaksjonsobjekt</param>
        /// <returns>GeneriskIdOgVerdiListe med oppsettnummer og navn</returns>
        public GeneriskIdOgVerdiListe<int, string> ListKstedOppsett(ITransactionHelper transaction)
        {
            // Reads every setup row into a dictionary keyed by setup number and wraps it in a
            // GeneriskIdOgVerdiListe. No firm filter is applied.
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, string> kstedDictionary = new Dictionary<int, string>();
            // The columns are aliased to Id and Navn, the names the IdOgNavnReader wrapper is
            // asked for below.
            string sql = "Select ks_o_nr Id,ks_o_navn Navn from ksted_oppsett";

            try
            {
                reader = transaction == null
                        ? dh.ExecuteReader(CommandType.Text, sql)
                        : dh.ExecuteReader(transaction, CommandType.Text, sql);

                IdOgNavnReader kstedReader = new IdOgNavnReader(reader);
                while (reader.Read())
                {
                    // Dictionary.Add throws ArgumentException if two rows carry the same ks_o_nr.
                    // This method does not catch it, so the finally block closes the reader and
                    // the exception reaches the caller.
                    kstedDictionary.Add(kstedReader.Id, kstedReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // The list is built only after the reader is closed, so it does not depend on the data
            // reader; an empty table gives an empty list.
            GeneriskIdOgVerdiListe<int, string> kstedVerdiList = new GeneriskIdOgVerdiListe<int, string>(kstedDictionary);

            Log.TraceExit(kstedVerdiList);

            return kstedVerdiList;
        }

        /// <summary>
        /// Returner setup id for kostnadsted for kostnadstednr(ks_id), direkte spørring i tabellen kostnadssted. Merk; ingen firma
        /// </summary>
        /// <param name="transaction">transaksjonsobjekt</param>
        /// <returns>GeneriskIdOgVerdiListe med  kostnadsted id (ks_id) og kostnadsted oppsettnr (ks_oppsett_nr)</returns>
        public GeneriskIdOgVerdiListe<int, int> ListKstedNrOgOppsett(ITransactionHelper transaction)
        {
            // Maps every cost centre id to its setup number across all setups. Callers can use it
            // to find which setup a ks_id belongs to without one query per id.
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            // The aliases Id and Verdi name the columns that IntIdOgIntReader is read through
            // below.
            string sql = "Select ks_id Id,ks_oppsett_nr Verdi from kostnadssted";

            try
            {
                reader = transaction == null
                        ? dh.ExecuteReader(CommandType.Text, sql)
                        : dh.ExecuteReader(transaction, CommandType.Text, sql);

                IntIdOgIntReader intReader = new IntIdOgIntReader(reader);
                while (reader.Read())
                {
                    // A repeated ks_id would make Dictionary.Add throw ArgumentException; nothing
                    // here catches it apart from the finally block that closes the reader.
                    dictionary.Add(intReader.Id, intReader.Verdi);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<int, int> returnListe = new GeneriskIdOgVerdiListe<int, int>(dictionary);

            Log.TraceExit(returnListe);

            return returnListe;
        }

        /// <summary>
        /// Hent kostnadsstedsid ved angitte verdier fra tabellen ksted_verdier
        /// </summary>
        /// <param name="oppsettNr">ks_v_oppsett_nr</param>
        /// <param name="data">liste med data navn</param>
        /// <param name="transaction">Transaksjonshåndterer</param>
        /// <returns>verdien til felt ks_v_ks_id fra tablellen ksted_verdier</returns>
        public long GetCostCenterIdByValues(int oppsettNr, List<string> data, ITransactionHelper transaction)
        {
            // Finds the cost centre in a setup whose values at each level, in level order, equal
            // the given strings, ignoring case. It returns -1 when none match.
            Log.TraceEntry(oppsettNr, data, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<string> tempSearchList = new List<string>();
            // Sentinel meaning no match. It is returned unchanged when the setup has no rows or no
            // cost centre's values match data.
            long returnardi = -1;
            // Id of the cost centre whose values are being collected; -1 before the first row, so
            // the first row always starts a new group.
            long tempsearchArdi = -1;
            // Sorting by ks_v_ks_id and then by ks_v_nivaa_nr makes each cost centre's rows
            // contiguous and level-ordered. The grouping loop and the positional comparison in
            // ListsAreIdentical both depend on that order, so data must also be in level order.
            string sql = "SELECT * FROM ksted_verdier WHERE ks_v_oppsett_nr = " + DataHelper.GetParameterName("oppsettNr") + " ORDER BY ks_v_ks_id, ks_v_nivaa_nr";
            try
            {
                IDataParameter[] paras =
                    {
                        DataHelper.GetParameter("oppsettNr", oppsettNr)
                    };

                reader = transaction == null
                        ? dh.ExecuteReader(CommandType.Text, sql, paras)
                        : dh.ExecuteReader(transaction, CommandType.Text, sql, paras);

                KostnadsstedVerdierListeReader intReader = new KostnadsstedVerdierListeReader(reader);
                // Rows are read through the wrapper's own Read method here, not through
                // reader.Read as in the other methods.
                while (intReader.Read())
                {
                    // A change of ks_v_ks_id means the previous cost centre's values are complete,
                    // so they are compared before a new group starts.
                    if (intReader.KsvKsId != tempsearchArdi)
                    {
                        // The Count check skips the empty list that exists before the first group.
                        // Example: rows (5,A),(5,B),(7,X),(7,Y) with data [x,y]: at the first 7
                        // row, [A,B] fails the check, and collecting restarts with [X].
                        if ((tempSearchList.Count > 0) && ListsAreIdentical(data, tempSearchList))
                        {
                            returnardi = tempsearchArdi;
                            // Stopping at the first match returns the lowest matching ks_v_ks_id,
                            // because rows arrive sorted by that id.
                            break;
                        }

                        tempSearchList = new List<string>();
                        tempSearchList.Add(intReader.KsvDataNr);
                        tempsearchArdi = intReader.KsvKsId;
                    }
                    else
                    {
                        tempSearchList.Add(intReader.KsvDataNr);
                    }
                }

                // The last group is never followed by an id change, so it is checked here. In the
                // example, [X,Y] matches [x,y] ignoring case, and 7 is returned. After a break the
                // list still holds the matched group, so this check sets the same id again.
                if (ListsAreIdentical(data, tempSearchList) == true)
                {
                    // Only reached with a match, except in one case: with no rows and an empty
                    // data list, two empty lists compare equal, and tempsearchArdi is still -1
                    // then.
                    returnardi = tempsearchArdi;
                }

            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnardi);

            return returnardi;
        }

        /// <summary>
        /// This method is used to get all the cost centre values
        /// </summary>
        /// <param name="transaction">ityransaction.</param>
        /// <returns> return the list</returns>
        public IEnumerable<CostCenterValuesCargo> ListAllCostcenterValues(ITransactionHelper transaction)
        {
            // Returns every ksted_verdier row across all setups as CostCenterValuesCargo, with no
            // ordering.
            Log.TraceEntry();

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var cargolist = new List<CostCenterValuesCargo>();
            string sql = "SELECT * FROM ksted_verdier";
            try
            {
                reader = transaction == null
                        ? dh.ExecuteReader(CommandType.Text, sql)
                        : dh.ExecuteReader(transaction, CommandType.Text, sql);

                CostCenterValuesReader intReader = new CostCenterValuesReader(reader);
                while (reader.Read())
                {
                    // The constructor arguments go in the order setup, level, cost centre, data,
                    // the same order that GetCostCenterValues passes.
                    CostCenterValuesCargo cargo = new CostCenterValuesCargo(intReader.CostCenterSetupID, intReader.CostCenterLevelID, intReader.CostCenterID, intReader.CostCenterDataID);
                    cargolist.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargolist);

            return cargolist;
        }

        /// <summary>
        /// Used to get the Cost center values based on the setupID.
        /// </summary>
        /// <param name="oppsettNr">Cost setup ID.</param>
        /// <param name="transaction">transaction.</param>
        /// <returns>Returns the cost center values</returns>
        public Dictionary<int, List<CostCenterValuesCargo>> GetCostCenterValuesCargoes(int oppsettNr, ITransactionHelper transaction)
        {
            // Reads the value rows of one setup and groups them in a dictionary keyed by the
            // CostCenterSetupID that the reader reports for each row.
            Log.TraceEntry(oppsettNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var cargolist = new Dictionary<int, List<CostCenterValuesCargo>>();
            // The ORDER BY keeps each cost centre's rows together and in level order, so each list
            // in the dictionary holds its rows in that order.
            string sql = $"SELECT * FROM ksted_verdier WHERE ks_v_oppsett_nr = {DataHelper.GetParameterName("oppsettNr")} ORDER BY ks_v_ks_id, ks_v_nivaa_nr";

            try
            {
                IDataParameter[]
                    paras =
                    {
                        DataHelper.GetParameter("oppsettNr", oppsettNr),
                    };

                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, paras)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, paras);

                CostCenterValuesReader intReader = new CostCenterValuesReader(reader);

                while (reader.Read())
                {
                    // On the first row with a given key a new list is created and stored; later
                    // rows with that key are appended to it. A setup with no rows gives an empty
                    // dictionary.
                    if (cargolist.ContainsKey(intReader.CostCenterSetupID))
                    {
                        cargolist[intReader.CostCenterSetupID].Add(new CostCenterValuesCargo(intReader.CostCenterSetupID,
                                intReader.CostCenterLevelID, intReader.CostCenterID, intReader.CostCenterDataID));
                    }
                    else
                    {
                        List<CostCenterValuesCargo>
                            costCenterValuesList = new List<CostCenterValuesCargo>() { new CostCenterValuesCargo(intReader.CostCenterSetupID,
                                intReader.CostCenterLevelID, intReader.CostCenterID, intReader.CostCenterDataID) };
                        cargolist.Add(intReader.CostCenterSetupID, costCenterValuesList);
                    }

                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargolist);

            return cargolist;
        }

        /// <summary>
        /// Compares two string lists position by position, ignoring case through ToUpper, and
        /// returns true only when the lengths are equal and every pair matches. Two empty lists
        /// count as identical. Every entry must be non-null, because ToUpper is called on each.
        /// </summary>
        private static bool ListsAreIdentical(IList<string> data, IList<string> current)
        {
            bool returnValue = false;
            if (data.Count == current.Count)
            {
                bool tempbool = true;
                // The loop keeps going after a mismatch, but once tempbool is false it stays
                // false, so the result is the same as stopping early.
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i].ToUpper() != current[i].ToUpper())
                    {
                        tempbool = false;
                    }
                }

                returnValue = tempbool;
            }

            return returnValue;
        }

        /// <summary>
        /// Hent kostnadsstedid for angitt ansatt
        /// </summary>
        /// <param name="nr">Ansattnr</param>
        /// <param name="time">Dato</param>
        /// <param name="transaction">Transaksjonshåndterer</param>
        /// <returns>Kostnadsstedid</returns>
        public int GetKostnadStedForEmployee(long nr, DateTime time, ITransactionHelper transaction)
        {
            // Returns the cost centre an employee was assigned to on a given date, taken from the
            // ansatt_ksted row with the latest from-date on or before that date.
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The employee number is bound twice, as nr and nr1, because the outer query and the
            // MAX subquery each have their own placeholder.
            IDataParameter[] paras =
            {
                DataHelper.GetParameter("nr", nr), DataHelper.GetParameter("nr1", nr),
                DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time))
            };

            // Example: an employee with rows from-date d1 for cost centre 10 and d2 for 20, with
            // d1 before d2. A time between them makes MAX pick d1 and the result 10; a time before
            // d1 leaves the subquery with no value and returns no row.
            string sql = "SELECT ksted_nr " +
                "FROM ansatt_ksted " +
                "WHERE ansatt_nr = " + DataHelper.GetParameterName("nr") +
                " AND ksted_fradato = " +
                "(SELECT MAX(ksted_fradato) FROM ansatt_ksted WHERE ansatt_nr = " + DataHelper.GetParameterName("nr1") +
                " AND ksted_fradato <= " + DataHelper.GetParameterName("time") + ")";

            object retourtype = transaction == null
                                    ? dh.ExecuteScalar(CommandType.Text, sql, paras)
                                    : dh.ExecuteScalar(transaction, CommandType.Text, sql, paras);

            // A null scalar, meaning no assignment on or before the date, becomes 0, so callers
            // must treat 0 as none. If several rows share the latest from-date, the scalar takes
            // the first one returned.
            int returner = retourtype == null ? 0 : Convert.ToInt32(retourtype);

            Log.TraceExit(returner);

            return returner;
        }

        /// <summary>
        /// Hent kostnadsstedId for ansatt. Merk forskjellig fra GetKostnadStedForEmployee
        /// </summary>
        /// <param name="employeeNr">Ansattnr</param>
        /// <param name="pFelt3">p_felt3 tabellen arbeidssteder verdi som skal søke etter</param>
        /// <param name="transaction">Transaksjonshåndterer</param>
        /// <returns>KostnadsstedsId</returns>
        public int GetKostnadStedForEmployeeWithPfelt3(long employeeNr, string pFelt3, ITransactionHelper transaction)
        {
            // Starts from the employee's firm and its setup, then returns the cost centre whose
            // level-1 value equals pFelt3.
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] paras =
            {
                        DataHelper.GetParameter("employeeNr", employeeNr),
                        DataHelper.GetParameter("pFelt3", pFelt3)
                    };

            // Joins ansatt to firma by firma_nr and firma to ksted_verdier by setup number, so
            // only cost centres in the employee's firm's setup are considered. The level is fixed
            // at 1, and nothing beyond pFelt3 itself is checked.
            string sql = "SELECT k.ks_v_ks_id FROM ansatt a, firma f, ksted_verdier k WHERE a.ansatt_nr = " +
                DataHelper.GetParameterName("employeeNr") + " AND a.firma_nr = f.firma_nr AND f.ks_oppsett_nr = k.ks_v_oppsett_nr " +
                "AND k.ks_v_nivaa_nr = 1 AND k.ks_v_data_nr = " + DataHelper.GetParameterName("pFelt3");

            object retourtype = transaction == null
                                    ? dh.ExecuteScalar(CommandType.Text, sql, paras)
                                    : dh.ExecuteScalar(transaction, CommandType.Text, sql, paras);

            // No match gives 0. When several cost centres in the setup have the same level-1
            // value, the scalar holds the first row's ks_v_ks_id and the others are ignored.
            int returner = retourtype == null ? 0 : Convert.ToInt32(retourtype);

            Log.TraceExit(returner);

            return returner;
        }

        /// <summary>
        /// This method is used to get the Cost Center Values for the given setup ID.
        /// </summary>
        /// <param name="costCenterOppsettID">Cost Center Setup ID.</param>
        /// <param name="costCenterID">The cost center ID.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>list of valued of Cost Center for the given ID.</returns>
        public RelationCargoList<CostCenterValuesCargo> GetCostCenterValues(int costCenterOppsettID, long costCenterID, ITransactionHelper transaction)
        {
            // Returns the level values of one cost centre within one setup as a RelationCargoList.
            Log.TraceEntry(costCenterOppsettID, costCenterID, transaction);

            RelationCargoList<CostCenterValuesCargo> returnvalue;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // No ORDER BY is given, so the levels come back in whatever order the database
            // chooses; callers that need level order must sort on the level field themselves.
            string sql = "Select ks_v_ks_id, ks_v_oppsett_nr , ks_v_nivaa_nr , ks_v_data_nr " +
                " from ksted_verdier where ks_v_oppsett_nr =" + DataHelper.GetParameterName("costCenterOppsettID") + " and ks_v_ks_id=" + DataHelper.GetParameterName("costCenterID");

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterOppsettID", costCenterOppsettID),
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sql, paras) :
                    dh.ExecuteReader(transaction, CommandType.Text, sql, paras);

                KostnadsstedVerdierListeReader Reader = new KostnadsstedVerdierListeReader(reader);

                List<CostCenterValuesCargo> tmp = new List<CostCenterValuesCargo>();

                while (reader.Read())
                {
                    // The wrapper's KsvOppsettNr, KsvNivaaNr, KsvKsId and KsvDataNr are passed in
                    // the constructor's setup, level, cost centre, data order; swapping them would
                    // silently mislabel fields.
                    CostCenterValuesCargo cargo = new CostCenterValuesCargo(Reader.KsvOppsettNr, Reader.KsvNivaaNr, Reader.KsvKsId, Reader.KsvDataNr);
                    tmp.Add(cargo);
                }

                returnvalue = new RelationCargoList<CostCenterValuesCargo>(tmp);
            }
            catch (DbException se)
            {
                // Database errors are wrapped with the setup number in the message; the finally
                // block below still closes the reader first.
                throw new Exception("Failed to retrieve the Cost Center values for the setup ID " + costCenterOppsettID.ToString(), se);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to get the Cost Center for the given setup ID.
        /// </summary>
        /// <param name="costCenterOppsettID">Cost Center Setup ID.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>list of Cost Center for the given ID.</returns>
        public RelationCargoList<CostCenterCargo> GetCostCenter(int costCenterOppsettID, ITransactionHelper transaction)
        {
            // Returns id and name of every cost centre in one setup as a RelationCargoList, in no
            // set order.
            Log.TraceEntry(costCenterOppsettID, transaction);

            RelationCargoList<CostCenterCargo> returnvalue;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string sql = "Select ks_id, ks_navn from kostnadssted where ks_oppsett_nr =" + DataHelper.GetParameterName("costCenterOppsettID");

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterOppsettID", costCenterOppsettID)
                };

                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sql, paras) :
                    dh.ExecuteReader(transaction, CommandType.Text, sql, paras);

                KostnadsstedListeReader Reader = new KostnadsstedListeReader(reader);

                List<CostCenterCargo> tmp = new List<CostCenterCargo>();

                while (reader.Read())
                {
                    // Each row becomes a CostCenterCargo built from the same KsId and KsNavn that
                    // the list methods above read.
                    CostCenterCargo cargo = new CostCenterCargo(Reader.KsId, Reader.KsNavn);
                    tmp.Add(cargo);
                }

                returnvalue = new RelationCargoList<CostCenterCargo>(tmp);
            }
            catch (DbException se)
            {
                // Only DbException is wrapped here; other exceptions propagate unchanged after the
                // reader is closed.
                throw new Exception("Failed to retrieve the Cost Center details for the setup ID " + costCenterOppsettID.ToString(), se);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to check whether the name is in the db.
        /// </summary>
        /// <param name="costCenterID">The cost center id.</param>
        /// <param name="costCenterName">Name of the cost center.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>True if the name is in the db</returns>
        public bool CheckIfCostCenterNameIsInUse(long costCenterID, string costCenterName, ITransactionHelper transaction)
        {
            // Reports whether any other cost centre already uses the given name; the row with the
            // given id is left out, so keeping a centre's own name on update does not count as a
            // clash.
            Log.TraceEntry(costCenterID, costCenterName, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            bool returnvalue = false;

            // The name check is plain equality, so whether case or trailing spaces count depends
            // on the database collation. The check covers every setup, not only the caller's.
            string sql = "SELECT COUNT(*) FROM kostnadssted WHERE ks_navn = " + DataHelper.GetParameterName("costCenterName") + " and ks_id <>" + DataHelper.GetParameterName("costCenterID");

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterName", costCenterName),
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                // COUNT(*) always returns one row, so the scalar is never empty here; any count
                // above zero gives true.
                returnvalue = Convert.ToInt32(transaction == null ?
                                              dh.ExecuteScalar(CommandType.Text, sql, paras) :
                                              dh.ExecuteScalar(transaction, CommandType.Text, sql, paras)) != 0;
            }
            catch (DbException se)
            {
                throw new Exception("Failed to check whether the Cost Center name already exists.", se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to check whether the cost center is in use
        /// </summary>
        /// <param name="costCenterID">The cost center id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>True if the cost center is in use</returns>
        public bool CheckIfCostCenterIsInUse(long costCenterID, ITransactionHelper transaction)
        {
            // Treats a cost centre as in use when at least one ansatt_ksted row points to it,
            // whatever its dates are.
            Log.TraceEntry(costCenterID, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            bool returnvalue = false;

            // Only employee assignments are counted; daily results are checked separately by
            // CheckCostCenterJobInUse.
            string sql = "SELECT COUNT(*) FROM ansatt_ksted WHERE ksted_nr =" + DataHelper.GetParameterName("costCenterID") + " ";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                // Any nonzero count gives true; the scalar is converted with Convert.ToInt32
                // before the comparison.
                returnvalue = Convert.ToInt32(transaction == null ?
                                              dh.ExecuteScalar(CommandType.Text, sql, paras) :
                                              dh.ExecuteScalar(transaction, CommandType.Text, sql, paras)) != 0;
            }
            catch (DbException se)
            {
                throw new Exception("Failed to check whether the Cost Center is in use." + costCenterID.ToString(), se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to insert a new cost center
        /// </summary>
        /// <param name="setupID">The setup ID.</param>
        /// <param name="cargo">The cargo.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>ID of cost center</returns>
        public long NewCostCenter(int setupID, CostCenterCargo cargo, ITransactionHelper transaction)
        {
            // Inserts a cost centre under the given setup and returns the id generated for it; the
            // cargo's own CostCenterID is ignored.
            Log.TraceEntry(setupID, cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            long returnvalue;

            // Insert and identity read run as one batch on the same command. SCOPE_IDENTITY
            // returns the id generated in this scope, and the SELECT assigns it to the output
            // parameter.
            string sql = "insert into kostnadssted (ks_navn,  ks_oppsett_nr) values (" + DataHelper.GetParameterName("CostCenterName") +
                                                "," + DataHelper.GetParameterName("setupID") + ") " +
                            "SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                // The output parameter must stay third in the array, because the new id is read
                // back through paras[2]. It is declared BigInt with size 8 to hold a 64-bit
                // identity.
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("CostCenterName", cargo.CostCenterName),
                    DataHelper.GetParameter("setupID", setupID),
                    DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output)
                };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, paras);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paras);
                }

                // Output parameter values can be read after ExecuteNonQuery returns;
                // Convert.ToInt64 turns the provider value into the returned id.
                returnvalue = Convert.ToInt64(paras[2].Value);
            }
            catch (DbException se)
            {
                throw new Exception("Failed to insert the new Cost Center.", se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to update the cost center
        /// </summary>
        /// <param name="setupID">The setup ID.</param>
        /// <param name="cargo">The cargo.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>ID of cost center</returns>
        public long UpdateCostCenter(int setupID, CostCenterCargo cargo, ITransactionHelper transaction)
        {
            // Renames a cost centre and returns its id from the cargo, not from the database.
            Log.TraceEntry(setupID, cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            long returnvalue;

            // Both setupID and the cargo's id must match. If they do not, no row changes and no
            // error is raised, and the cargo's id is still returned.
            string sql = "update kostnadssted set ks_navn=" + DataHelper.GetParameterName("CostCenterName") + " where ks_oppsett_nr=" + DataHelper.GetParameterName("setupID") + " and ks_id=" + DataHelper.GetParameterName("CostCenterID");

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("CostCenterName", cargo.CostCenterName),
                    DataHelper.GetParameter("setupID", setupID),
                    DataHelper.GetParameter("CostCenterID", cargo.CostCenterID)
                };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, paras);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paras);
                }

                // The affected-row count from ExecuteNonQuery is discarded, so callers cannot tell
                // from the return value whether a row was updated.
                returnvalue = cargo.CostCenterID;
            }
            catch (DbException se)
            {
                throw new Exception("Failed to update the Cost Center the ID " + cargo.CostCenterID.ToString(), se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to insert the cost center values
        /// </summary>
        /// <param name="cargo">The cargo.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>affected rows</returns>
        public int NewCostCenterValues(CostCenterValuesCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one level value for a cost centre; one row per level, so defining a cost
            // centre means one call for each level.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            int returnvalue;

            string sql = "insert into ksted_verdier (ks_v_ks_id, ks_v_oppsett_nr , ks_v_nivaa_nr , ks_v_data_nr " +
                " ) values (" + DataHelper.GetParameterName("CostCenterID") + "," + DataHelper.GetParameterName("CostCenterSetupID") + "," +
                DataHelper.GetParameterName("CostCenterLevelID") + "," +
                DataHelper.GetParameterName("CostCenterDataID") + ")";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("CostCenterID", cargo.CostCenterID),
                    DataHelper.GetParameter("CostCenterSetupID", cargo.CostCenterSetupID),
                    DataHelper.GetParameter("CostCenterLevelID", cargo.CostCenterLevelID),
                    DataHelper.GetParameter("CostCenterDataID", cargo.CostCenterDataID)
                };

                // Returns the affected-row count reported by ExecuteNonQuery, which is 1 when the
                // insert succeeds.
                returnvalue = transaction == null ?
                    dh.ExecuteNonQuery(CommandType.Text, sql, paras) :
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paras);
            }
            catch (DbException se)
            {
                throw new Exception("Failed to insert the Cost Center values for the cost center ID " + cargo.CostCenterID.ToString(), se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to delete the cost center values.
        /// </summary>
        /// <param name="costCenterID">The cost center id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>affected rows</returns>
        public int DeleteCostCenterValues(long costCenterID, ITransactionHelper transaction)
        {
            // Removes every ksted_verdier row for the cost centre id, in every setup and at every
            // level, and returns how many rows were deleted.
            Log.TraceEntry(costCenterID, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            int returnvalue;

            // Calling it for an id that has no values deletes nothing and returns 0 rather than
            // failing.
            string sql = "Delete from ksted_verdier where ks_v_ks_id=" + DataHelper.GetParameterName("costCenterID") + " ";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                returnvalue = transaction == null ?
                    dh.ExecuteNonQuery(CommandType.Text, sql, paras) :
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paras);
            }
            catch (DbException se)
            {
                throw new Exception("Failed to delete the cost center values details", se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to delete the cost center.
        /// </summary>
        /// <param name="costCenterID">The cost center id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>affected rows</returns>
        public int DeleteCostCenter(long costCenterID, ITransactionHelper transaction)
        {
            // Deletes only the kostnadssted row; the cost centre's ksted_verdier rows are removed
            // separately by DeleteCostCenterValues, best under the same transaction.
            Log.TraceEntry(costCenterID, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            int returnvalue;

            string sql = "Delete from kostnadssted where ks_id=" + DataHelper.GetParameterName("costCenterID") + " ";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                // Returns the affected-row count: 0 when no cost centre has that id, otherwise 1
                // if ks_id is unique.
                returnvalue = transaction == null ?
                    dh.ExecuteNonQuery(CommandType.Text, sql, paras) :
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paras);
            }
            catch (DbException se)
            {
                throw new Exception("Failed to delete the cost center details", se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }

        /// <summary>
        /// This method is used to check whether the cost center setup is used by Jobb.
        /// </summary>
        /// <param name="costCenterID">The cost center id.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>True if the cost center setup is in use</returns>
        public bool CheckCostCenterJobInUse(long costCenterID, ITransactionHelper transaction)
        {
            // Checks daglig_resultat for any row whose jobb_nr equals the given id as passed, and
            // returns true if at least one exists.
            Log.TraceEntry(costCenterID, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            bool returnvalue = false;

            // The id is compared as passed, with no negation in this query.
            string sql = "select COUNT(*) FROM daglig_resultat where jobb_nr = " + DataHelper.GetParameterName("costCenterID") + " ";

            try
            {
                IDataParameter[] paras =
                {
                    DataHelper.GetParameter("costCenterID", costCenterID)
                };

                // COUNT(*) yields exactly one value, so the scalar is never null; the conversion
                // and the nonzero test turn it into the boolean result.
                returnvalue = Convert.ToInt32(transaction == null ?
                                              dh.ExecuteScalar(CommandType.Text, sql, paras) :
                                              dh.ExecuteScalar(transaction, CommandType.Text, sql, paras)) != 0;
            }
            catch (DbException se)
            {
                throw new Exception("Failed to check for the cost center setup is used by Jobb.", se);
            }

            Log.TraceExit(returnvalue);

            return returnvalue;
        }
    }
}
