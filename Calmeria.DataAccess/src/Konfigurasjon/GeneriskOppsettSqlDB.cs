/*
 * Reads and writes generic settings, each a header row in GeneriskOppsett plus key/value rows in
 * GeneriskOppsettVerdier, and turns them into typed cargo objects. The fetch methods join the two
 * tables and fold repeated keys into list values. LagGeneriskOppsettcargo then creates the
 * concrete cargo subclass by reflection from the stored type name. HentRelasjonsLister runs after
 * the reader is closed: it fills descriptions for attributed list fields from related tables and
 * deletes stored values whose keys no longer match a related row. Insert methods return the new
 * identity through an output parameter, update methods demand exactly one affected row, and each
 * public method runs without a transaction when given null and inside the caller's transaction
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Calmeria.DataAccess.Konfigurasjon
{
    /// <summary>
    /// Implementasjonsklasse for DataAccessklasse av GeneriskOppsett.
    /// </summary>
    public class GeneriskOppsettSqlDB : AbstractDataAccess
    {

        #region Constructors
        //--------------------------------------------------
        /// <summary>
        /// Dataaccessklasse for aa haandtere operasjoner vedroerende generisk oppsett.
        /// </summary>
        public GeneriskOppsettSqlDB()
        {
            // The class holds no instance state: every method fetches its own data helper on each
            // call, and only the static Log is shared.
            Log.TraceEntry();

            Log.TraceExit();
        }
        #endregion

        #region Public Methods
        //--------------------------------------------------
        /// <summary>
        /// Henter GeneriskOppsett-objekt med ønsket id.
        /// </summary>
        /// <param name="generiskOppsettId">Ønsket id.</param>
        /// <returns>Generisk oppsett med verdier, eller null om oppsettet ikke finnes.</returns>
        /// <param name="transaction">Evt transaksjonsobjekt</param>
        /// <example>
        ///		HentGeneriskOppsett(12); // Henter generisk oppsett med id 12
        /// </example>
        public Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo HentGeneriskOppsett(int generiskOppsettId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Returns null when no row matches the id. Otherwise it returns one cargo built from
            // the header columns of the first row and the key/value columns of all rows, with its
            // relation lists already filled by HentRelasjonsLister.
            Log.TraceEntry(new object[] { generiskOppsettId, transaction });

            // The data helper chooses provider-specific parameter syntax through GetParameterName
            // and GetParameter, so the SQL below never hard-codes a placeholder prefix.
            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            System.Data.IDataReader reader = null;

            // These locals keep the header columns from the first row. Their initial values are
            // never used for a result, because with zero rows the method returns null.
            Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsettCargo;
            GeneriskOppsettReader oppsettReaderForFoersteRad = null;
            int oppsettId = 0;
            string oppsettType = "";
            string navn = "";
            string brukerId = "";
            bool kanBrukesAvAndre = false;
            DateTime sistEndret = DateTime.MinValue;
            string lastModifiedBy = "";

            // Maps each value key either to a single value or, once the same key has appeared
            // twice, to a list value holding all of them.
            System.Collections.Generic.Dictionary<string, Cargo.Konfigurasjon.IGeneriskOppsettVerdi> oppsettVerdier = new System.Collections.Generic.Dictionary<string, Cargo.Konfigurasjon.IGeneriskOppsettVerdi>();

            // The LEFT join keeps a setting that has no values: such a setting still yields one
            // row, with empty value columns. The query has no ORDER BY, so the order of values
            // inside a list follows whatever order the database returns.
            string sqlString = "select " +
                                " GeneriskOppsett.OppsettID, " +
                                " GeneriskOppsett.OppsettType, " +
                                " navn, " +
                                " BrukerID, " +
                                " KanBrukesAvAndre, " +
                                " SistEndret, " +
                                " SistEndretAv, " +
                                " OppsettVerdiId, " +
                                " Noekkel, " +
                                " Verdi " +
                                " from GeneriskOppsett " +
                                "LEFT join GeneriskOppsettVerdier " +
                                " on GeneriskOppsett.OppsettID = GeneriskOppsettVerdier.OppsettId " +
                                " where GeneriskOppsett.oppsettID = " + SupportLibrary.Data.DataHelper.GetParameterName("generiskOppsettId");

            try
            {
                // The id is bound as a parameter under the same name that GetParameterName put
                // into the SQL text.
                System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("generiskOppsettId", generiskOppsettId)};

                // Only the overload differs: with a transaction the reader runs inside it, so it
                // also sees rows the caller has written but not yet committed in that transaction.
                reader = (null == transaction) ? dataHelper.ExecuteReader(System.Data.CommandType.Text, sqlString, dbParams)
                                            : dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sqlString, dbParams);

                // Every row carries the same header columns, because of the join; each row adds at
                // most one value.
                while (reader.Read())
                {
                    // The wrapper is created once, on the first row, and its value properties are
                    // read again on every later row. The header fields are copied from the first
                    // row only.
                    if (null == oppsettReaderForFoersteRad)
                    {
                        oppsettReaderForFoersteRad = new GeneriskOppsettReader(reader);
                        oppsettId = oppsettReaderForFoersteRad.OppsettID;
                        oppsettType = oppsettReaderForFoersteRad.OppsettType;
                        navn = oppsettReaderForFoersteRad.Navn;
                        brukerId = oppsettReaderForFoersteRad.BrukerId;
                        kanBrukesAvAndre = oppsettReaderForFoersteRad.KanBrukesAvAndre;
                        sistEndret = oppsettReaderForFoersteRad.SistEndret;
                        lastModifiedBy = oppsettReaderForFoersteRad.SistEndretAv;

                    }

                    // Example: setting 12 with three value rows passes this test three times. A
                    // setting with no values gives a single joined row that is skipped, so the
                    // cargo gets an empty dictionary.
                    if (oppsettReaderForFoersteRad.Noekkel.Length > 0) // hvis dette er 0 så har det ikke lagret noen oppsettverdier.
                    {
                        // Only this method turns a null or empty value into the text "False".
                        // ListGeneriskOppsett passes the stored value on unchanged, so the same
                        // data can differ between the two fetch paths.
                        string verdi = string.IsNullOrEmpty(oppsettReaderForFoersteRad.Verdi) ? "False" : oppsettReaderForFoersteRad.Verdi; //denne returnerer true hvis strengen er null eller empty
                        Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi enVerdi = new Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi(oppsettReaderForFoersteRad.VerdiId,
                                                                                                            oppsettReaderForFoersteRad.Noekkel,
                                                                                                            verdi,
                                                                                                            oppsettReaderForFoersteRad.OppsettID);


                        // Repeated keys are folded into a list. Example for rows A=1, A=2, A=3:
                        // after the first row A is a single value, after the second it is a list
                        // [1, 2], after the third it is [1, 2, 3].
                        if (!oppsettVerdier.ContainsKey(enVerdi.Noekkel))
                        {
                            oppsettVerdier.Add(enVerdi.Noekkel, enVerdi); //hvis denne nøkkelen ikke finnes, legg til verdien.
                        }
                        else if (oppsettVerdier[enVerdi.Noekkel].ErListe)
                        {
                            ((Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe)oppsettVerdier[enVerdi.Noekkel]).Add(enVerdi); //hvis verdi er i listeform, legg enverdi til i listen.
                        }
                        else //nøkkelen finnes i oppsettverdier, men er ikke et liste objekt:
                        {
                            // ErListe was false here, so the stored entry is cast as a single
                            // value.
                            Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi eksisterendeVerdi = (Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi)oppsettVerdier[enVerdi.Noekkel];
                            // The entry must be removed before the list is added under the same
                            // key, because Dictionary.Add throws when the key already exists.
                            oppsettVerdier.Remove(eksisterendeVerdi.Noekkel); //fjern det som er der fra før, det skal erstattes med en listeverdi som heter det samme.

                            // The list takes its setting id and key from the new value. Both
                            // values share that key, and the old value is added first, so the row
                            // order is kept.
                            Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe e = new Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe(enVerdi.OppsettId, enVerdi.Noekkel);
                            e.Add(eksisterendeVerdi);
                            e.Add(enVerdi);
                            oppsettVerdier.Add(e.Noekkel, e);

                        }
                    }
                    //else : ingen verdier, så er.. vel ingether. ingen objekter.
                }

            }
            finally
            {
                // The reader is closed before any relation lookup runs, including when reading
                // throws, so the follow-up queries and deletes never overlap an open reader.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // A null wrapper means the query returned no row, so the id does not exist.
            if (null != oppsettReaderForFoersteRad) // returner tilbake kun dersom det har vært definert minst på rad
            {
                // The concrete cargo type is taken from the stored OppsettType text, and the cargo
                // gets the dictionary built above.
                oppsettCargo = LagGeneriskOppsettcargo(oppsettId, oppsettType, navn, brukerId, kanBrukesAvAndre, sistEndret, oppsettVerdier, lastModifiedBy);
                // Relation lookups may delete stale values from the database. They run in the same
                // transaction as the read when one was given.
                HentRelasjonsLister(oppsettCargo, transaction);
            }
            else
            {
                oppsettCargo = null;
            }

            Log.TraceExit(oppsettCargo);
            return oppsettCargo;

        }

        //--------------------------------------------------
        /// <summary>
        /// Sletter et generisk oppsett m/oppsettverdier fra databasen.
        /// </summary>
        /// <param name="oppsettId">Id til oppsettet som skal slettes.</param>
        /// <param name="transaction">Evt transaction som bruker vil at sletteoperasjonen skal v ære med som en del av.</param>
        public void SlettGeneriskOppsett(int oppsettId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });

            // The same id is bound twice, under two names, so that each statement in the batch has
            // its own parameter.
            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("oppsettId", oppsettId),
											SupportLibrary.Data.DataHelper.GetParameter("oppsettId1", oppsettId)};

            // Values are deleted before the setting itself, so no value row is left pointing at a
            // setting that is gone. The affected-row count is not checked, so an unknown id raises
            // no error.
            string sql = "BEGIN delete from GeneriskOppsettVerdier where oppsettid = " + SupportLibrary.Data.DataHelper.GetParameterName("oppsettId") + "; " +
                          "delete from GeneriskOppsett where oppsettid = " + SupportLibrary.Data.DataHelper.GetParameterName("oppsettId1") + "; " +
                          "END;";
            // Both statements go in one command, so with a transaction they commit or roll back
            // together with the caller's other work.
            if (null == transaction)
            {
                dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }

            Log.TraceExit();

        }

        //--------------------------------------------------
        /// <summary>
        /// Henter alle oppsett av angitt type. Enten de oppsettene som er tilhører en bruker og som ikke kan brukes av andre, eller de som er tilgjengelige for alle.
        /// </summary>
        /// <param name="brukerId">BrukerId Et er null eller tom : alle oppsett uansett kvalitetsflagg vil bli hentet</param>
        /// <param name="OppsettType">Typen til oppsettene som skal hentes.</param>
        /// <returns>Oppsettene, med oppsettid som nøkkel.</returns>
        public System.Collections.Generic.Dictionary<int, Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo> ListGeneriskOppsett(string brukerId, Type OppsettType, SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Returns a dictionary keyed by setting id, which is empty when nothing matches. With
            // a non-empty brukerId the result holds only settings owned by that user or marked
            // KanBrukesAvAndre; with null or empty it holds every setting of the type.
            Log.TraceEntry(new object[] { brukerId, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            System.Data.IDataReader reader = null;
            // The cargo objects are collected here while the reader is open; their relation lists
            // are filled only after it is closed.
            System.Collections.Generic.Dictionary<int, Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo> returnCollection = new System.Collections.Generic.Dictionary<int, Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo>();
            // A non-zero KanBrukesAvAndre makes a setting visible to every user, whoever owns it.
            string brukerSjekkString = " and (o.BrukerID = " + SupportLibrary.Data.DataHelper.GetParameterName("brukerId") + " or o.kanbrukesavandre <> 0) ";
            // The loop below groups rows by noticing a change of setting id, so the rows of one
            // setting must arrive together. Without this ordering, a setting whose rows came apart
            // would be built twice, and the second Add into returnCollection would throw.
            string orderBy = " order by o.OppsettId";

            // OppsettType is compared with the full name of the given Type. This is the same form
            // that LagGeneriskOppsettcargo later resolves into a concrete class.
            string sqlString = "select * " +
                " from GeneriskOppsett o " +
                " left join GeneriskOppsettVerdier v" +
                " on o.OppsettID = v.OppsettID " +
                " where OppsettType = " + SupportLibrary.Data.DataHelper.GetParameterName("FullName") + " ";

            // The flag stays true when only the type filter applies. When a user filter is
            // appended, the parameter array must also carry brukerId.
            bool brukOppsetType = true;
            if (!string.IsNullOrEmpty(brukerId))
            {
                sqlString += brukerSjekkString;
                brukOppsetType = false;
            }
            sqlString += orderBy;



            try
            {

                System.Data.IDataParameter[] dbParams;

                // The parameter array has to match the placeholders in the SQL: one parameter
                // without the user clause, two with it.
                if (brukOppsetType)
                {
                    dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("FullName", OppsettType.FullName)};
                }
                else
                {
                    dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("FullName", OppsettType.FullName),
											SupportLibrary.Data.DataHelper.GetParameter("brukerId", brukerId)};
                }

                // The same reader pattern as HentGeneriskOppsett: the transaction decides only
                // which overload runs.
                reader = (null == transaction) ? dataHelper.ExecuteReader(System.Data.CommandType.Text, sqlString, dbParams)
                                            : dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sqlString, dbParams);

                // These locals hold the header of the setting that is being collected. They are
                // overwritten each time a new id starts.
                int oppsettId = 0;
                string oppsettType = "";
                string navn = "";
                string oppsettBrukerId = "";
                bool kanBrukesAvAndre = false;
                DateTime sistEndret = DateTime.MinValue;
                string lastModifiedBy = "";

                // One wrapper is created before the loop and read again after each Read, so its
                // properties always show the current row.
                GeneriskOppsettReader row = new GeneriskOppsettReader(reader);
                // This stays null until the first row starts a group. A new dictionary is then
                // made per setting, so values never carry over from one setting to the next.
                System.Collections.Generic.Dictionary<string, Cargo.Konfigurasjon.IGeneriskOppsettVerdi> oppsettVerdier = null;
                Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsettCargo;
                // Zero means no group has been started yet, so the loop expects real setting ids
                // to be non-zero.
                int fjorigOppsettId = 0;
                while (reader.Read())
                {
                    // A change of id closes the previous group and opens a new one.
                    if (fjorigOppsettId != row.OppsettID)
                    {
                        // On the very first row there is no previous group to finish.
                        if (fjorigOppsettId != 0)
                        {
                            // The finished group is built with the header and values collected for
                            // the previous id, before those locals are overwritten below.
                            oppsettCargo = LagGeneriskOppsettcargo(oppsettId, oppsettType, navn, oppsettBrukerId, kanBrukesAvAndre, sistEndret, oppsettVerdier, lastModifiedBy);
                            returnCollection.Add(oppsettCargo.OppsettId, oppsettCargo);
                        }

                        // Both ids are updated: fjorigOppsettId drives the grouping, and oppsettId
                        // is what gets built.
                        fjorigOppsettId = row.OppsettID;
                        oppsettId = row.OppsettID;
                        navn = row.Navn;
                        oppsettType = row.OppsettType;
                        oppsettBrukerId = row.BrukerId;
                        kanBrukesAvAndre = row.KanBrukesAvAndre;
                        sistEndret = row.SistEndret;
                        oppsettVerdier = new System.Collections.Generic.Dictionary<string, Cargo.Konfigurasjon.IGeneriskOppsettVerdi>();
                        lastModifiedBy = row.SistEndretAv;
                    }
                    // Trace for rows (1,A), (1,B), (2,no value), (3,C): row one starts group 1
                    // with A, row two adds B, row three closes group 1 with {A,B} and starts group
                    // 2, row four closes group 2 with {} and starts group 3 with C, and group 3 is
                    // added after the loop.
                    if (row.Noekkel.Length > 0) // hvis dette er 0 så har det ikke lagret noen oppsettverdier.
                    {
                        // The value text goes in unchanged here; null or empty values are not
                        // replaced.
                        Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi enVerdi = new Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi(row.VerdiId,
                                                                                                                                    row.Noekkel,
                                                                                                                                    row.Verdi,
                                                                                                                                    row.OppsettID);


                        //hvis oppsettVerdier er null, er queryen antakeligvis skrevet feil
                        if (null == oppsettVerdier)
                        {
                            // skriv om queryen til en slik query at rekkefølgen alltid blir riktig
                            throw new InvalidOperationException("The mapping must exist - is the query order wrong" + SupportLibrary.Data.DataHelper.GetParameterName("brukerId"));
                        }

                        // Same folding as in HentGeneriskOppsett: the second occurrence of a key
                        // turns the single value into a list holding both, and later occurrences
                        // are appended to that list.
                        if (!oppsettVerdier.ContainsKey(enVerdi.Noekkel))
                        {
                            oppsettVerdier.Add(enVerdi.Noekkel, enVerdi); //hvis denne nøkkelen ikke finnes, legg til verdien.
                        }
                        else if (oppsettVerdier[enVerdi.Noekkel].ErListe)
                        {
                            ((Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe)oppsettVerdier[enVerdi.Noekkel]).Add(enVerdi); //hvis verdi er i listeform, legg enverdi til i listen.
                        }
                        else //nøkkelen finnes i oppsettverdier, men er ikke et liste objekt:
                        {

                            // The existing single value is taken out and re-added inside a new
                            // list under the same key.
                            Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi eksisterendeVerdi = (Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi)oppsettVerdier[enVerdi.Noekkel];
                            oppsettVerdier.Remove(eksisterendeVerdi.Noekkel); //fjern det som er der fra før, det skal erstattes med en listeverdi som heter det samme.

                            Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe e = new Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe(enVerdi.OppsettId, enVerdi.Noekkel);
                            e.Add(eksisterendeVerdi);
                            e.Add(enVerdi);
                            oppsettVerdier.Add(e.Noekkel, e);

                        }
                    }
                    //else : ingen verdier, så er.. vel ingether. Objektene blir laget når neste oppsettid leses.
                }

                //legg den siste inn i dictionary-en om det er minst én rad i dataene.
                if (oppsettId != 0 && !returnCollection.ContainsKey(oppsettId))
                {
                    // The last group is still pending when the loop ends. An oppsettId of zero
                    // means no row was read, and the ContainsKey check keeps an id from being
                    // added twice.
                    oppsettCargo = LagGeneriskOppsettcargo(oppsettId, oppsettType, navn, oppsettBrukerId, kanBrukesAvAndre, sistEndret, oppsettVerdier, lastModifiedBy);
                    returnCollection.Add(oppsettCargo.OppsettId, oppsettCargo);
                }




            }
            finally
            {
                // The reader is closed before the relation lookups below, which run their own
                // queries and may delete rows.
                if (reader != null)
                {
                    reader.Close();
                }
            }


            // Each cargo gets its relation lists filled separately, so this issues extra queries
            // per setting, all in the given transaction.
            foreach (System.Collections.Generic.KeyValuePair<int, Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo> kvp in returnCollection)
            {
                HentRelasjonsLister(kvp.Value, transaction);
            }

            Log.TraceExit(returnCollection);
            return returnCollection;
        }

        //--------------------------------------------------
        /// <summary>
        /// Oppretter et nytt GeneriskOppsett i databasen. 
        /// </summary>
        /// <param name="oppsett">Et oppsettobjekt. Fastsettes av subklassene.</param>
        /// <param name="brukerId">Eier av oppsettet.</param>
        /// <param name="transaction">Evt transaction som GeneriskOppsettet skal jobbe innenfor</param>
        /// <returns>Returnerer oppsettId på det nye oppsettet</returns>
        public int NyGeneriskOppsett(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsett, string brukerId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsett, brukerId, transaction });

            // Only a cargo whose IsNew flag is set may be inserted; LagreGeneriskOppsett handles
            // existing ones. The cargo's own OppsettId is not updated here, so the caller must use
            // the returned id.
            if (!oppsett.IsNew)
            {
                throw new ArgumentException("Forsøk på å legge inn et nytt oppsett hvor .IsNew = false. ID = " + oppsett.OppsettId.ToString() + ". Lagring avbrutt");
            }


            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();


            // Empty strings are stored as NULL through EmptyString2Null and the flag is stored as
            // an integer. SistEndret is set to the current time rather than taken from the cargo.
            // The output parameter is the seventh entry, at index 6.
            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("Navn", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.Navn)),
											SupportLibrary.Data.DataHelper.GetParameter("OppsettType", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.OppsettType)),
											SupportLibrary.Data.DataHelper.GetParameter("BrukerId", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.BrukerId)),
											SupportLibrary.Data.DataHelper.GetParameter("KanBrukesAvAndre", SupportLibrary.Data.DataHelper.Bool2Int(oppsett.KanBrukesAvAndre)),
											SupportLibrary.Data.DataHelper.GetParameter("Now", SupportLibrary.Data.DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
											SupportLibrary.Data.DataHelper.GetParameter("LastModifiedBy", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.LastModifiedBy)),
											SupportLibrary.Data.DataHelper.GetParameter("output", SupportLibrary.Data.GeneralDbType.Int, 4, System.Data.ParameterDirection.Output)};

            // The SELECT after the INSERT assigns SCOPE_IDENTITY(), the identity produced by this
            // insert in the same scope, to the output parameter, so a concurrent insert elsewhere
            // does not change the returned id.
            string sql = "INSERT INTO GeneriskOppsett (Navn, OppsettType,BrukerID, KanBrukesAvAndre, SistEndret,SistEndretAv) values (" + SupportLibrary.Data.DataHelper.GetParameterName("Navn") + ", " +
                          SupportLibrary.Data.DataHelper.GetParameterName("OppsettType") + ", " +
                          SupportLibrary.Data.DataHelper.GetParameterName("BrukerId") + ", " +
                          SupportLibrary.Data.DataHelper.GetParameterName("KanBrukesAvAndre") + ", " +
                          SupportLibrary.Data.DataHelper.GetParameterName("Now") + "," +
                          SupportLibrary.Data.DataHelper.GetParameterName("LastModifiedBy") + ") " +
                          "SELECT " + SupportLibrary.Data.DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            // After either call, dbParams[6], the output parameter, carries the new id, which is
            // cast to int. Reordering the parameter array means changing that index too.
            if (null == transaction)
            {
                dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }
            // Retrieve id created by database
            int id = (int)dbParams[6].Value;
            Log.TraceExit(id);
            return id;
        }

        //--------------------------------------------------
        /// <summary>
        /// Endrer på et generisk oppsett.
        /// </summary>
        /// <param name="oppsett">Oppsettobjekt til oppsettet som skal endres.</param>
        /// <param name="brukerId">Id til brukeren som endrer oppsettet (for å håndtere editeringsrettigheter).</param>
        /// <param name="transaction">TransactionObjektet som GeneriskOppsettet jobber innenfor.</param>
        public void LagreGeneriskOppsett(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsett, string brukerId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsett, brukerId, transaction });

            // An existing row is required: a cargo still marked IsNew must go through
            // NyGeneriskOppsett instead.
            if (oppsett.IsNew)
            {
                throw new ArgumentException("Forsøk på å endre et oppsett som er nytt. Skulle kalt .NyGeneriskOppsett i stedet");
            }


            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();


            // SistEndret is taken from the cargo, unlike the insert, which stamps the current
            // time. OppsettType is not part of the update, so a setting's type cannot change after
            // it is created.
            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("Navn", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.Navn)),
											SupportLibrary.Data.DataHelper.GetParameter("BrukerId", SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.BrukerId)),
											SupportLibrary.Data.DataHelper.GetParameter("KanBrukesAvAndre", SupportLibrary.Data.DataHelper.Bool2Int(oppsett.KanBrukesAvAndre)),
											SupportLibrary.Data.DataHelper.GetParameter("SistEndret", SupportLibrary.Data.DataHelper.DateTime2dbDateTimeFormat(oppsett.SistEndret)),
											SupportLibrary.Data.DataHelper.GetParameter("LastModifiedBy",SupportLibrary.Data.DataHelper.EmptyString2Null(oppsett.LastModifiedBy)),
											SupportLibrary.Data.DataHelper.GetParameter("OppsettId", oppsett.OppsettId)};

            // Only the header row changes. Values are written separately through the
            // GeneriskOppsettCargoVerdi methods.
            string sql = "UPDATE GeneriskOppsett set Navn = " + SupportLibrary.Data.DataHelper.GetParameterName("Navn") + ", " +
                          "BrukerID = " + SupportLibrary.Data.DataHelper.GetParameterName("BrukerId") + ", " +
                          "KanBrukesAvAndre = " + SupportLibrary.Data.DataHelper.GetParameterName("KanBrukesAvAndre") + ", " +
                          "SistEndret = " + SupportLibrary.Data.DataHelper.GetParameterName("SistEndret") + ", " +
                          "SistEndretAv = " + SupportLibrary.Data.DataHelper.GetParameterName("LastModifiedBy") + " " +
                          "where OppsettID = " + SupportLibrary.Data.DataHelper.GetParameterName("OppsettId");

            int rowCount;
            //execute SQL
            if (null == transaction)
            {
                // ExecuteNonQuery returns the number of rows the UPDATE touched, and the checks
                // below use that count.
                rowCount = dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                rowCount = dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }

            // Zero rows means the id does not exist and raises DataNotFoundException. More than
            // one raises DataException after the update has already been applied, since this
            // method performs no rollback itself.
            if (rowCount < 1)
            {
                SupportLibrary.Exceptions.DataNotFoundException exc =
                    new SupportLibrary.Exceptions.DataNotFoundException("Forventet å finne innslag i GeneriskOppsett med id = " + oppsett.OppsettId.ToString() +
                    ", men ingen rader ble oppdatert. Oppdatering feilet.");
                Log.TraceThrow(exc);
                throw (exc);
            }
            else if (rowCount > 1)
            {
                System.Data.DataException exc = new System.Data.DataException("Forventet å oppdatere 1 og kun 1 rad, men oppdateringen " +
                                                            "oppdaterte " + rowCount.ToString() + " rader. Dette skal ikke forekomme.");
                Log.TraceThrow(exc);
                throw exc;
            }
            Log.TraceExit();
        }

        //--------------------------------------------------
        /// <summary>
        /// Lagrer ned minste informajsonsbit i et generisk oppsett i databasen.
        /// </summary>
        /// <param name="verdi">GeneriskOppsettCargoVerdi-objekt med verdien som ønskes lagret ned.</param>
        /// <param name="oppsettId">Id til GeneriskOppsettet som verdien tilhører.</param>
        /// <param name="transaction">Evt transaction som denne operasjonen skal "være med på"</param>
        /// <returns>Databaseldentiteten (PK) til den nye GeneriskOppsettCargoVerdien i databasen.</returns>
        public int NyGeneriskOppsettCargoVerdi(Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi verdi, int oppsettId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { verdi, oppsettId, transaction });

            // Values that already have a database identity must go through
            // LagreGeneriskOppsettCargoVerdi instead.
            if (!verdi.IsNew)
            {
                throw new ArgumentException("Forsøk på å lagre en DagligOppfoelgingOppsettVerdi som " +
                                "har .IsNew = false. Da skal heller LagreDagligOppfoelgingOppsettVerdi kalles. ID =" +
                                verdi.VerdiId.ToString());
            }

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            // The owning setting comes from the oppsettId argument, not from the value object. Key
            // and value are bound as they are, without the empty-to-NULL conversion used for the
            // header columns.
            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("oppsettId", oppsettId),
											SupportLibrary.Data.DataHelper.GetParameter("Noekkel", verdi.Noekkel),
											SupportLibrary.Data.DataHelper.GetParameter("Verdi", verdi.Verdi),
											SupportLibrary.Data.DataHelper.GetParameter("output", SupportLibrary.Data.GeneralDbType.Int, 4, System.Data.ParameterDirection.Output)};

            // The same insert-then-SCOPE_IDENTITY batch as NyGeneriskOppsett, here writing into
            // the fourth parameter.
            string sql = "INSERT INTO GeneriskOppsettVerdier (OppsettId, noekkel, verdi) values (" +
                          SupportLibrary.Data.DataHelper.GetParameterName("oppsettId") + "," +
                          SupportLibrary.Data.DataHelper.GetParameterName("Noekkel") + "," +
                          SupportLibrary.Data.DataHelper.GetParameterName("Verdi") + ") " +
                          "SELECT " + SupportLibrary.Data.DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            // After either call, dbParams[3], the output parameter, holds the new OppsettVerdiId,
            // which is read back and returned.
            if (null == transaction)
            {
                dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }

            // Hent ut id som er generert for å returnere til bruker
            int id = (int)dbParams[3].Value;
            Log.TraceExit(id);
            return id;
        }

        //--------------------------------------------------
        /// <summary>
        /// Endrer en verdi som finnes i databasen.
        /// </summary>
        /// <param name="verdi">Verdien som skal endres i databasen, med endringen.</param>
        /// <param name="transaction">Evt transaction som denne operasjonen skal være med på.</param>
        public void LagreGeneriskOppsettCargoVerdi(Cargo.Konfigurasjon.GeneriskOppsettCargoVerdi verdi, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { verdi, transaction });

            // A value without a database identity cannot be updated and must be inserted with
            // NyGeneriskOppsettCargoVerdi instead.
            if (verdi.IsNew)
            {
                throw new ArgumentException("Forsøk på å lagre en DagligOppfoelgingOppsettCargoVerdi som " +
                                    "har .IsNew = true. Da må man heller kalle NyGeneriskOppsettCargoVerdi().");
            }


            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();


            // Only the value text changes. The key and the owning setting stay as stored, and the
            // row is found by its own id.
            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("Verdi", verdi.Verdi),
											SupportLibrary.Data.DataHelper.GetParameter("VerdiId", verdi.VerdiId)};

            string sql = "UPDATE GeneriskOppsettVerdier set Verdi = " + SupportLibrary.Data.DataHelper.GetParameterName("Verdi") + " where OppsettVerdiId = " + SupportLibrary.Data.DataHelper.GetParameterName("VerdiId");

            //execute SQL
            int rowCount;
            if (null == transaction)
            {
                // The returned count is checked below, with the same exactly-one rule as
                // LagreGeneriskOppsett.
                rowCount = dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                rowCount = dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }

            // Zero rows raises DataNotFoundException and more than one raises DataException. In
            // both cases the exception is traced before it is thrown.
            if (rowCount < 1)
            {
                SupportLibrary.Exceptions.DataNotFoundException exc =
                    new SupportLibrary.Exceptions.DataNotFoundException("Forventet å finne innslag i GeneriskOppsettVerdier med id = " +
                    verdi.VerdiId.ToString() + ", men ingen rader ble oppdatert. Oppdatering feilet.");
                Log.TraceThrow(exc);
                throw (exc);
            }
            else if (rowCount > 1)
            {
                System.Data.DataException exc = new System.Data.DataException("Forventet å oppdatere 1 og kun 1 rad i GeneriskOppsettVerdier, men oppdateringen " +
                                        "oppdaterte " + rowCount.ToString() + " rader. Dette skal ikke forekomme.");
                Log.TraceThrow(exc);
                throw exc;

            }
            Log.TraceExit();
        }

        //--------------------------------------------------
        /// <summary>
        /// Sletter en nøkkelverdi gitt nøkkelverdi.
        /// </summary>
        /// <param name="verdiId">Nøkkelen for verdien som skal slettes.</param>
        /// <param name="transaction">Evt transaction som denne operasjonen skal være med på.</param>
        /// <returns>Antall rader som endret seg</returns>
        public int SlettGeneriskOppsettCargoVerdi(int verdiId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { verdiId, transaction });

            // Unlike the update methods, no row-count rule applies here: an unknown id simply
            // returns 0. HentRelasjonsLister relies on this method to remove values whose keys no
            // longer exist.
            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
										SupportLibrary.Data.DataHelper.GetParameter("verdiId", verdiId)};

            string sql = "DELETE FROM GeneriskOppsettVerdier WHERE oppsettVerdiId = " + SupportLibrary.Data.DataHelper.GetParameterName("verdiId");

            int returnInt;
            if (null == transaction)
            {
                returnInt = dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                returnInt = dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, dbParams);
            }
            Log.TraceExit(returnInt);
            return returnInt;
        }

        //--------------------------------------------------
        public int FinnAntallBrukereMedAngittGeneriskOppsett(int oppsettId, SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Counts the rows in the bruker table whose DagligOppfoelgingsOppsettId equals the
            // given setting id.
            Log.TraceEntry(new object[] { oppsettId, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();

            System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
											SupportLibrary.Data.DataHelper.GetParameter("oppsettId", oppsettId)};

            // The count is returned as a scalar. ToString is called on it for the trace, and
            // Null2IntMin performs the conversion to int.
            string sql = "SELECT count(*) FROM bruker " +
                          "WHERE DagligOppfoelgingsOppsettId= " + SupportLibrary.Data.DataHelper.GetParameterName("oppsettId") + " ";

            object returnObj;
            if (null == transaction)
            {
                returnObj = dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, dbParams);
            }
            else
            {
                returnObj = dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, dbParams);
            }
            Log.TraceExit(returnObj.ToString());
            return SupportLibrary.Data.DataHelper.Null2IntMin(returnObj);
        }

        #endregion

        #region Private Methods

        //--------------------------------------------------
        private Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo LagGeneriskOppsettcargo(int oppsettId, string oppsettType, string navn, string brukerId, bool kanBrukesAvAndre, DateTime sistEndret, System.Collections.Generic.Dictionary<string, Cargo.Konfigurasjon.IGeneriskOppsettVerdi> verdier, string lastModifiedBy)
        {
            Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsettCargo;
            // A setting without a stored type cannot be mapped to a class, so it is reported as
            // CouldNotFetchDataException instead of producing a cargo.
            if (string.IsNullOrEmpty(oppsettType))
            {
                SupportLibrary.Exceptions.CouldNotFetchDataException e = new SupportLibrary.Exceptions.CouldNotFetchDataException(string.Format(
                                "Ved henting av oppsett med id={0} fra databasen fikk vi en " +
                                "tom oppsettype - og kan ikke returnere oppsettet. Dataene i databasen er gale.", oppsettId));
                Log.TraceThrow(e);

                throw e;
            }

            try
            {
                // The assembly-qualified name of the abstract base keeps its assembly part, and
                // only its full class name is replaced by the stored OppsettType. Concrete cargo
                // types therefore have to live in the same assembly as the base class.
                string cargoTypePath = typeof(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo).AssemblyQualifiedName;
                string cargoTypeNamepsaceAndClass = typeof(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo).FullName;
                // If GetType finds no such type, it returns null and CreateInstance throws. The
                // concrete class needs a constructor that takes exactly these seven arguments in
                // this order.
                oppsettCargo = (Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo)System.Activator.CreateInstance(System.Type.GetType(cargoTypePath.Replace
                    (cargoTypeNamepsaceAndClass, oppsettType)), 
                    new object[] { oppsettId, navn, brukerId, kanBrukesAvAndre, sistEndret, verdier, lastModifiedBy });
            }

            catch (Exception e)
            {
                // The failure is logged with the type name, and then rethrown with throw; so the
                // original exception and its stack trace reach the caller.
                Log.Warn(string.Format(
                    "Noe gikk galt under opprettelse av et oppsett objekt gjennom reflection. OppsettType = {0}", 
                    oppsettType), e);

                throw;
            }
            return oppsettCargo;
        }

        /// <summary>
        /// Does the same field-driven relation lookup as HentRelasjonsLister. The difference is
        /// that here the reader is still open while stale values are deleted, and it is closed only
        /// in the finally block.
        /// </summary>
        public void HentRelasjonsListerOld(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsettCargo, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettCargo, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            System.Data.IDataReader dataReader = null;

            // A null cargo is rejected before any reflection or query takes place.
            if (null == oppsettCargo)
            {
                ArgumentException exception =
                    new ArgumentException("OppsettCargo kan ikke være NULL.");
                Log.TraceThrow(exception);
                throw (exception);
            }


            Type cargoType = oppsettCargo.GetType();
            string sqlString = "Select {0} as ID, {1} as Verdi FROM {2} where {0} IN ({3})"; //markøren blir erstattet av denne strengen nedenfor.

            foreach (System.Reflection.FieldInfo f in
                cargoType.GetFields(System.Reflection.BindingFlags.Instance |
                                    System.Reflection.BindingFlags.DeclaredOnly |
                                    System.Reflection.BindingFlags.NonPublic))
            {
                foreach (System.Attribute attribute in Attribute.GetCustomAttributes(f))
                {

                    Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute attr =
                        attribute as Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute;

                    if (null != attr)
                    {
                        string tabell = attr.Tabell;
                        string noekkelKolonne = attr.NoekkelKolonne;
                        string verdiKolonne = attr.VerdiKolonne;
                        Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe verdiListe = (Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe)f.GetValue(oppsettCargo);
                        // The same limit of 1000 keys as in HentRelasjonsLister; it is checked
                        // before any SQL is built.
                        if (verdiListe.Count > 1000)
                        {
                            NotSupportedException exception =
                                new NotSupportedException(
                                    string.Format(
                                        "OppsettCargo av typen {0} har en GeneriskOppsettCargoVerdiListe ({1}) som skal hente relasjoner fra databasetabell {2}. Antallet relasjoner den skal hente er {3} - mens det maksimale støttede antallet er 1000.", 
                                        cargoType.Name, 
                                        f.Name, 
                                        tabell, 
                                        verdiListe.Count));
                            Log.TraceThrow(exception);
                            throw (exception);
                        }

                        if (verdiListe.Count != 0)
                        {
                            StringBuilder bindValuesStringBuilder = new StringBuilder();
                            List<string> bindValuesKeyList = verdiListe.GetBindValuesList();
                            List<System.Data.IDataParameter> dataParameterList = new List<System.Data.IDataParameter>();
                            for (int i = 0; i < bindValuesKeyList.Count; i++)
                            {
                                bindValuesStringBuilder.Append(SupportLibrary.Data.DataHelper.GetParameterName(string.Format("bindValue{0},", i)));
                                dataParameterList.Add(SupportLibrary.Data.DataHelper.GetParameter(string.Format("bindValue{0}", i), bindValuesKeyList[i]));
                            }
                            string bindValues = bindValuesStringBuilder.Remove(bindValuesStringBuilder.Length - 1, 1).ToString();
                            System.Data.IDataParameter[] dbParams = dataParameterList.ToArray();

                            string sql = string.Format(sqlString, noekkelKolonne, verdiKolonne, tabell, bindValues);
                            try
                            {
                                dataReader = (null == transaction) ? dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, dbParams)
                                                                : dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, dbParams);

                                System.Collections.Generic.Dictionary<string, string> nokkelVerdiDict = new Dictionary<string, string>();

                                if (attr.Ernoekkeltall)
                                {
                                    while (dataReader.Read())
                                    {
                                        GeneriskOppsettRelasjonsReader row = new GeneriskOppsettRelasjonsReader(dataReader);
                                        nokkelVerdiDict.Add(row.ID.ToString(), row.Verdi);
                                    }
                                }
                                else
                                {
                                    while (dataReader.Read())
                                    {
                                        GeneriskOppsettRelasjonsStringReader row = new GeneriskOppsettRelasjonsStringReader(dataReader);
                                        nokkelVerdiDict.Add(row.ID, row.Verdi);
                                    }
                                }
                                // The delete calls in this loop run before dataReader is closed.
                                System.Collections.Generic.List<int> feilNokkelListe = verdiListe.OppdaterBeskrivelser(nokkelVerdiDict);
                                foreach (int verdiId in feilNokkelListe)
                                {
                                    Log.Debug(string.Format(
                                        "Oppsettet inneholdt en verdi som ikke finnes i relasjonstabellen. " + 
                                        "nøkkelen er: {0}. Denne slettes fra oppsettet",
                                        verdiId));
                                    SlettGeneriskOppsettCargoVerdi(verdiId, transaction);
                                }
                            }
                            finally
                            {
                                if (dataReader != null)
                                {
                                    dataReader.Close();
                                }
                            }
                        }
                        else
                        {
                            // An empty list still gets OppdaterBeskrivelser, with an empty
                            // dictionary and no query.
                            System.Collections.Generic.Dictionary<string, string> rettVerdier =
                                new Dictionary<string, string>();
                            verdiListe.OppdaterBeskrivelser(rettVerdier);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each attributed list field on the cargo, this looks up the list's keys in the table
        /// and columns named by the attribute. It hands the found descriptions back to the list,
        /// then deletes every stored value that the list reports as having no matching row.
        /// </summary>
        public void HentRelasjonsLister(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo oppsettCargo, SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettCargo, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            System.Data.IDataReader dataReader = null;

            // A null cargo raises ArgumentException, which is traced before it is thrown.
            if (null == oppsettCargo)
            {
                ArgumentException exception =
                    new ArgumentException("OppsettCargo kan ikke være NULL.");
                Log.TraceThrow(exception);
                throw (exception);
            }


            // GetType gives the runtime subclass. Because of DeclaredOnly, only fields declared on
            // that exact class are inspected, so fields inherited from an intermediate base class
            // are skipped.
            Type cargoType = oppsettCargo.GetType();
            // In the template, {0} is the key column, used twice, {1} is the value column, {2} is
            // the table and {3} is the list of bound parameters. Only the keys are bound; the
            // table and column names from the attribute are inserted as text.
            string sqlString = "Select {0} as ID, {1} as Verdi FROM {2} where {0} IN ({3})"; //markøren blir erstattet av denne strengen nedenfor.

            foreach (System.Reflection.FieldInfo f in
                cargoType.GetFields(System.Reflection.BindingFlags.Instance |
                                    System.Reflection.BindingFlags.DeclaredOnly |
                                    System.Reflection.BindingFlags.NonPublic))
            {
                // A field may carry several attributes, and only
                // KonfigurasjonsFeltDBRelasjonAttribute triggers a lookup.
                foreach (System.Attribute attribute in Attribute.GetCustomAttributes(f))
                {

                    Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute attr =
                        attribute as Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute;

                    if (null != attr)
                    {
                        string tabell = attr.Tabell;
                        string noekkelKolonne = attr.NoekkelKolonne;
                        string verdiKolonne = attr.VerdiKolonne;
                        // A field with the relation attribute has to hold a
                        // GeneriskOppsettCargoVerdiListe. A different type makes the cast throw,
                        // and a null field makes the Count check throw.
                        Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe verdiListe = (Cargo.Konfigurasjon.GeneriskOppsettCargoVerdiListe)f.GetValue(oppsettCargo);
                        // Lists are capped at 1000 keys. For example, 1001 keys raises
                        // NotSupportedException naming the cargo type, field, table and count,
                        // before any SQL runs.
                        if (verdiListe.Count > 1000)
                        {
                            NotSupportedException exception =
                                new NotSupportedException(
                                    string.Format(
                                        "OppsettCargo av typen {0} har en GeneriskOppsettCargoVerdiListe ({1}) som skal hente relasjoner fra databasetabell {2}. Antallet relasjoner den skal hente er {3} - mens det maksimale støttede antallet er 1000.",
                                        cargoType.Name,
                                        f.Name,
                                        tabell,
                                        verdiListe.Count));
                            Log.TraceThrow(exception);
                            throw (exception);
                        }

                        // Only a non-empty list is queried, which also guarantees the builder
                        // below has at least one character to trim.
                        if (verdiListe.Count != 0)
                        {
                            //bindevariabler for verdiene i IN-listen
                            StringBuilder bindValuesStringBuilder = new StringBuilder();
                            // The list supplies the key strings to look up, and each becomes its
                            // own bound parameter.
                            List<string> bindValuesKeyList = verdiListe.GetBindValuesList();
                            List<System.Data.IDataParameter> dataParameterList = new List<System.Data.IDataParameter>();
                            for (int i = 0; i < bindValuesKeyList.Count; i++)
                            {
                                // Example with three keys: parameters bindValue0, bindValue1 and
                                // bindValue2 are bound. The comma is passed inside the text given
                                // to GetParameterName, and after the loop the last character of
                                // the built text is removed.
                                bindValuesStringBuilder.Append(SupportLibrary.Data.DataHelper.GetParameterName(string.Format("bindValue{0},", i)));
                                dataParameterList.Add(SupportLibrary.Data.DataHelper.GetParameter(string.Format("bindValue{0}", i), bindValuesKeyList[i]));
                            }
                            // This trims the final character left after the last appended name.
                            string bindValues = bindValuesStringBuilder.Remove(bindValuesStringBuilder.Length - 1, 1).ToString();
                            System.Data.IDataParameter[] dbParams = dataParameterList.ToArray();

                            string sql = string.Format(sqlString, noekkelKolonne, verdiKolonne, tabell, bindValues);
                            try
                            {
                                dataReader = (null == transaction) ? dataHelper.ExecuteReader(System.Data.CommandType.Text, sql, dbParams)
                                                                : dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, sql, dbParams);

                                // Keys are kept as text so they compare with the key strings taken
                                // from the list. A repeated ID in the result would make Add throw.
                                System.Collections.Generic.Dictionary<string, string> nokkelVerdiDict = new Dictionary<string, string>();

                                // Ernoekkeltall selects the reader for numeric key columns. Its ID
                                // is turned into text with ToString so both branches fill the same
                                // dictionary.
                                if (attr.Ernoekkeltall)
                                {
                                    while (dataReader.Read())
                                    {
                                        GeneriskOppsettRelasjonsReader row = new GeneriskOppsettRelasjonsReader(dataReader);
                                        nokkelVerdiDict.Add(row.ID.ToString(), row.Verdi);
                                    }
                                }
                                else
                                {
                                    while (dataReader.Read())
                                    {
                                        GeneriskOppsettRelasjonsStringReader row = new GeneriskOppsettRelasjonsStringReader(dataReader);
                                        nokkelVerdiDict.Add(row.ID, row.Verdi);
                                    }
                                }
                                // OppdaterBeskrivelser receives the found descriptions and returns
                                // the value ids whose keys had no row in the table.
                                System.Collections.Generic.List<int> feilNokkelListe = verdiListe.OppdaterBeskrivelser(nokkelVerdiDict);
                                // Setting the reader to null after closing it keeps the finally
                                // block from closing it a second time.
                                dataReader.Close();
                                dataReader = null;
                                // Each stale value is removed by its own id. If one delete throws,
                                // the loop stops and the later ids stay stored.
                                foreach (int verdiId in feilNokkelListe)
                                {
                                    Log.Debug(string.Format(
                                        "Oppsettet inneholdt en verdi som ikke finnes i relasjonstabellen. " + 
                                        "nøkkelen er: {0}. Denne slettes fra oppsettet",
                                        verdiId));
                                    // The delete runs after the reader is closed; it uses the
                                    // same transaction when one was given.
                                    SlettGeneriskOppsettCargoVerdi(verdiId, transaction);
                                }
                            }
                            finally
                            {
                                // This close runs only when an exception left the reader open
                                // before it could be closed above.
                                if (dataReader != null)
                                {
                                    dataReader.Close();
                                }
                            }
                        }
                        else
                        {
                            // An empty list still goes through OppdaterBeskrivelser, with an empty
                            // dictionary. Its result is not used on this path, so nothing is
                            // deleted.
                            System.Collections.Generic.Dictionary<string, string> rettVerdier =
                                new Dictionary<string, string>();
                            verdiListe.OppdaterBeskrivelser(rettVerdier);
                        }
                    }
                }
            }
        }

        //--------------------------------------------------
        private System.Collections.Generic.Dictionary<string, string> FinnGeneriskOppsettCargoMedRelasjonTilTabell(string tabellNavn)
        {
            // Returns a map from subclass full name to configuration key, for every field whose
            // relation attribute names tabellNavn. The table-name comparison is an exact,
            // case-sensitive string match.
            Type generiskOppsettCargoBase = typeof(Cargo.Konfigurasjon.AbstractGeneriskOppsettCargo);
            System.Collections.Generic.Dictionary<string, string> nodvendigeDictionaryNoekler = new Dictionary<string, string>();

            // Only types in the assembly of the abstract base are scanned. The same assembly rule
            // applies in LagGeneriskOppsettcargo.
            foreach (Type subType in generiskOppsettCargoBase.Assembly.GetTypes())
            {
                // IsSubclassOf also accepts indirect subclasses, so cargo types more than one
                // level below the base are found.
                if (subType.IsSubclassOf(generiskOppsettCargoBase) && subType != generiskOppsettCargoBase)
                {
                    foreach (System.Reflection.FieldInfo fInfo in subType.GetFields(System.Reflection.BindingFlags.Instance |
                                                                System.Reflection.BindingFlags.DeclaredOnly |
                                                                System.Reflection.BindingFlags.NonPublic))
                    {
                        Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute db = null;
                        Cargo.Konfigurasjon.KonfigurasjonsFeltAttribute cf = null;
                        // Both attributes must be present on the same field. If either kind occurs
                        // more than once, the last one seen wins.
                        foreach (Attribute attr in Attribute.GetCustomAttributes(fInfo))
                        {
                            if (attr is Cargo.Konfigurasjon.KonfigurasjonsFeltAttribute)
                                cf = (Cargo.Konfigurasjon.KonfigurasjonsFeltAttribute)attr;
                            if (attr is Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute)
                                db = (Cargo.Konfigurasjon.KonfigurasjonsFeltDBRelasjonAttribute)attr;
                        }

                        // A subclass with two qualifying fields would reach Add twice with the
                        // same type name, and the second Add throws.
                        if (cf != null && db != null && db.Tabell == tabellNavn)
                        {
                            // The full name is the same form stored in OppsettType, so it can be
                            // bound directly in the SjekkOmIdErBrukt queries.
                            nodvendigeDictionaryNoekler.Add(subType.FullName, cf.Noekkel);
                        }
                    }
                }
            }
            return nodvendigeDictionaryNoekler;
        }

        //--------------------------------------------------
        public bool SjekkOmIdErBruktAvGeneriskOppsett(int id, string tabellNavn, SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Returns true when a stored value of any matching type and key equals the id as text.
            // For example, with two matching cargo types it runs up to two COUNT queries and stops
            // at the first non-zero count. With no matching types it runs no query and returns
            // false.
            Log.TraceEntry(new object[] { id, tabellNavn, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            int testVariable = 0;
            // The set of cargo types and keys to check is worked out by reflection on every call.
            System.Collections.Generic.Dictionary<string, string> nodvendigeDictionaryNoekler = FinnGeneriskOppsettCargoMedRelasjonTilTabell(tabellNavn);

            // Verdi is compared as text. Each element of a list value is stored as its own row, so
            // a single element match is enough to count.
            string sql = "SELECT COUNT(*) FROM GeneriskOppsett g JOIN " +
                "GeneriskOppsettVerdier gv ON g.oppsettId = gv.oppsettId WHERE OppsettType = " +
                SupportLibrary.Data.DataHelper.GetParameterName("Key") + " " +
                "AND gv.Noekkel= " + SupportLibrary.Data.DataHelper.GetParameterName("pair") + " " +
                "AND gv.Verdi = " + SupportLibrary.Data.DataHelper.GetParameterName("id");
            foreach (System.Collections.Generic.KeyValuePair<string, string> typeverdi in nodvendigeDictionaryNoekler)
            {
                // The id is turned into text with ToString to match how values are stored.
                System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
                                            SupportLibrary.Data.DataHelper.GetParameter("Key", typeverdi.Key),
                                            SupportLibrary.Data.DataHelper.GetParameter("pair", typeverdi.Value),
                                            SupportLibrary.Data.DataHelper.GetParameter("id", id.ToString())};
                // The scalar count is converted with Convert.ToInt32, whichever overload produced
                // it.
                testVariable = Convert.ToInt32((null == transaction) ? dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, dbParams)
                                                                                    : dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, dbParams));
                if (testVariable > 0) { break; } //stop så fort vi vet om brukt.
            }

            // testVariable holds the last count read, which is non-zero only if the loop stopped
            // early.
            bool returnValue = (testVariable > 0);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        //--------------------------------------------------
        public bool SjekkOmIdErBruktAvGeneriskOppsettStringId(string id, string tabellNavn, SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Same check as SjekkOmIdErBruktAvGeneriskOppsett, for tables whose keys are text. The
            // id is bound as given, without conversion.
            Log.TraceEntry(new object[] { id, tabellNavn, transaction });

            SupportLibrary.Data.IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            int testVariable = 0;
            // The same reflection lookup of the cargo types and keys that refer to tabellNavn.
            System.Collections.Generic.Dictionary<string, string> nodvendigeDictionaryNoekler = FinnGeneriskOppsettCargoMedRelasjonTilTabell(tabellNavn);

            string sql = "SELECT COUNT(*) FROM GeneriskOppsett g JOIN " +
                "GeneriskOppsettVerdier gv ON g.oppsettId = gv.oppsettId WHERE OppsettType = " +
                SupportLibrary.Data.DataHelper.GetParameterName("Key") + " " +
                "AND gv.Noekkel= " + SupportLibrary.Data.DataHelper.GetParameterName("pair") + " " +
                "AND gv.Verdi = " + SupportLibrary.Data.DataHelper.GetParameterName("id");
            foreach (System.Collections.Generic.KeyValuePair<string, string> typeverdi in nodvendigeDictionaryNoekler)
            {
                System.Data.IDataParameter[] dbParams = new System.Data.IDataParameter[]{
                                            SupportLibrary.Data.DataHelper.GetParameter("Key", typeverdi.Key),
                                            SupportLibrary.Data.DataHelper.GetParameter("pair", typeverdi.Value),
                                            SupportLibrary.Data.DataHelper.GetParameter("id", id)};
                // Each query runs in the given transaction when there is one, so values written
                // but not yet committed in it are counted too.
                testVariable = Convert.ToInt32((null == transaction) ? dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, dbParams)
                                                                                    : dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, dbParams));
                if (testVariable > 0) { break; } //stop så fort vi vet om brukt.
            }

            // True only if one of the queries found at least one matching value row.
            bool returnValue = (testVariable > 0);
            Log.TraceExit(returnValue);
            return returnValue;
        }

        #endregion
        //--------------------------------------------------

        #region Private Variables

        private static readonly SupportLibrary.Logging.ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(GeneriskOppsettSqlDB));

        #endregion
    }
}
