/*
 * Reads and writes the overtime rule tables ot_regel, ot_regel_generell, ot_dagtype and
 * ot_regel_soner, and runs lookups against lonnsgruppe, lonnart and funksjon, as one part of the
 * partial GrunndataSqlDb data-access class. Every method gets a fresh helper from
 * DataHelper.GetDataHelperObject and builds SQL with DataHelper.GetParameterName placeholders and
 * matching DataHelper.GetParameter values. It runs the statement on its own, or inside the
 * caller's ITransactionHelper when one is passed, and keeps no state between calls. Inserts into
 * ot_regel_generell, ot_dagtype and ot_regel_soner return the new row's id through an output
 * parameter set by SCOPE_IDENTITY. An ot_regel row instead takes a caller-supplied number, such as
 * one from GetNextAvailableRuleNr, and the Check methods report whether a COUNT(*) is non-zero so
 * callers can test clashes or usage before writing or deleting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Grunndata
{
    /// <summary>
    /// Datatilgangsklassen Grunndata Sql implementasjon.
    /// </summary>
    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Lister alle dag typer for ot regel
        /// </summary>
        /// <param name="ruleNr">Ot regel nr</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <returns>Dag type for den ot regelen</returns>
        public GeneriskIdOgCargoListe<long, OtDayTypeCargo> ListOtDayTypeByRule(int ruleNr,
                                                                                ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{ruleNr,transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Collects rows keyed by OtDagtypeId. Dictionary.Add throws ArgumentException if the
            // query ever yields the same id twice, so a duplicate id aborts the whole call rather
            // than overwriting an entry.
            var foundCargos = new Dictionary<long, OtDayTypeCargo>();
            // The parameter name passed here must be the same string given to GetParameterName in
            // the query below, or the placeholder in the SQL text will have no bound value.
            IDataParameter[] parameters = new[]
                                              { DataHelper.GetParameter("ruleNr", ruleNr), };
            // Filters on ot_regel_nr and sorts by ot_dagtype_id. For a rule with no day types the
            // loop below never runs and an empty list is returned.
            string query = "Select * from ot_dagtype where ot_regel_nr=" + DataHelper.GetParameterName("ruleNr") +" ORDER BY ot_dagtype_id ASC";
            GeneriskIdOgCargoListe<long, OtDayTypeCargo> cargoList;
            try
            {
                // The same choice appears in every method of this class: with a null transaction
                // the standalone overload is used, otherwise the statement runs inside the
                // caller's transaction and sees its uncommitted changes.
                reader = (transaction == null)
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // The wrapper is created once around the reader, and its properties are read again
                // for each row after reader.Read advances. It must therefore not be used before
                // the first Read or after the loop ends.
                var otDayTypeReader = new OtDayTypeReader(reader);

                while (reader.Read())
                {

                    // Each row becomes a new cargo built from the four columns the wrapper
                    // exposes: day type id, rule number, holiday type and name.
                    var cargo = new OtDayTypeCargo(otDayTypeReader.OtDagtypeId,
                                                       otDayTypeReader.OtRegelNr,
                                                       otDayTypeReader.HellType,
                                                       otDayTypeReader.OtDagtypeNavn);
                   
                    // Rows with the same id cannot both be stored. The first Add succeeds and the
                    // second throws, which leaves this method through the finally block.
                    foundCargos.Add(cargo.OtDagtypeId, cargo);
                }
            }
            finally
            {
                // Runs whether the loop finished or threw, so the reader is closed on every path
                // once ExecuteReader has returned it. If ExecuteReader itself throws, reader is
                // still null and nothing is closed.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            
            // The list is built only after the reader is closed and only from the filled
            // dictionary.
            cargoList = new GeneriskIdOgCargoListe<long, OtDayTypeCargo>(foundCargos, false);
            Log.TraceExit(cargoList);
            
            return cargoList;
        }


        /// <summary>
        /// Metoden oppdaterer eksisterende Ot regel informasjon.
        /// </summary>
        /// <param name="cargo"> OtRuleCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public void UpdateOtRule(OtRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Changes only ot_regel_navn, matched on ot_regel_nr, so the rule number itself can
            // never be changed through this method. CheckIfOtRuleNameExist can be used beforehand
            // to test whether the new name clashes with another rule.
            string query = "update ot_regel set ot_regel_navn=" + DataHelper.GetParameterName("OtRegelNavn") +
                                 " where ot_regel_nr=" + DataHelper.GetParameterName("OtRegelNr");


            try
            {
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtRegelNavn", cargo.OtRegelNavn),
                                                      DataHelper.GetParameter("OtRegelNr", cargo.OtRegelNr),
                                                  };

                // The update is sent through ExecuteReader and the reader is only closed, never
                // read. No row count is returned, so an OtRegelNr with no matching row passes
                // without any signal to the caller.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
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
        /// Metoden legger til ny Ot regel informasjon.
        /// </summary>
        /// <param name="cargo"> OtRuleCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public int NewOtRule(OtRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The caller supplies OtRegelNr, because ot_regel is filled with an explicit number
            // rather than an identity value. GetNextAvailableRuleNr gives one past the current
            // maximum for this purpose.
            IDataParameter[] parameters = new[]
                                              {
                                                      DataHelper.GetParameter("OtRegelNr", cargo.OtRegelNr),
                                                      DataHelper.GetParameter("OtRegelNavn", cargo.OtRegelNavn),
                                                  };
            int returnValue;
            // The column order in the insert matches the placeholder order in the VALUES list; the
            // parameter array order does not need to match the SQL.
            string query = "insert into ot_regel(ot_regel_nr,ot_regel_navn) values (" +
                                 DataHelper.GetParameterName("OtRegelNr") + "," +
                                 DataHelper.GetParameterName("OtRegelNavn") + ")";
           
                // There is no try/finally here because no reader is opened. The method passes on
                // whatever dh.ExecuteNonQuery returns for the insert, and any exception propagates
                // unchanged.
                returnValue = transaction == null
                             ? dh.ExecuteNonQuery(CommandType.Text, query, parameters)
                             : dh.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Slett informasjon basert på gitt  ot regel nr.
        /// </summary>
        /// <param name="otRegelNr">Autogenerert verdi som identifiserer hvilken rute som skal slettes.</param>
        /// <param name="transaction">transcaksjon</param>
        /// <returns>Returnerte verdien slettet informasjon.</returns>
        public int DeleteOtRule(int otRegelNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {otRegelNr, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Removes only the ot_regel row with this number. Rows in ot_dagtype that carry the
            // same ot_regel_nr are not touched by this statement.
            string query = "Delete from ot_regel where ot_regel_nr=" + DataHelper.GetParameterName("otRegelNr");

            try
            {
                IDataParameter[] parameters = new[]
                                                  { DataHelper.GetParameter("otRegelNr", otRegelNr), };

                // The delete runs through ExecuteReader so that RecordsAffected can be read from
                // the returned reader.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // RecordsAffected is read before the finally block closes the reader. It gives the
                // number of deleted rows, so a rule number that does not exist yields 0.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        /// <summary>
        /// Metoden oppdaterer eksisterende Ot regel generell informasjon.
        /// </summary>
        /// <param name="cargo"> OtGeneralRuleCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public void UpdateOtGeneralRule(OtGeneralRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Rewrites the day type link, all seven weekday flags and MinMaksRegelNr of one
            // ot_regel_generell row, selected by ot_regel_generell_id. Every column is
            // overwritten, so the cargo must carry the full current state, not only the changed
            // fields.
            string query = "update ot_regel_generell set ot_dagtype_id=" + DataHelper.GetParameterName("OtDagtypeId") +

                                 ",mandag=" +
                                 DataHelper.GetParameterName("Mandag") + ",tirsdag=" +
                                 DataHelper.GetParameterName("Tirsdag") + ",onsdag=" +
                                 DataHelper.GetParameterName("Onsdag") + ",torsdag=" +
                                 DataHelper.GetParameterName("Torsdag") + ",fredag=" +
                                 DataHelper.GetParameterName("Fredag") + ",lordag=" +
                                 DataHelper.GetParameterName("Lordag") + ",sondag=" +
                                 DataHelper.GetParameterName("Sondag") + ",min_maks_regel_nr=" +
                                 DataHelper.GetParameterName("MinMaksRegelNr") +

                                 " where ot_regel_generell_id=" +
                                 DataHelper.GetParameterName("OtRegelGenerellId");

            try
            {
                // Weekday booleans go through DataHelper.Bool2Int before binding, and
                // MinMaksRegelNr goes through DataHelper.IntMin2inull. NewOtGeneralRule applies
                // the same conversions, so inserted and updated rows are stored in the same form.
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtDagtypeId", cargo.OtDagtypeId),

                                                      DataHelper.GetParameter("Mandag", DataHelper.Bool2Int(cargo.Mandag)),
                                                      DataHelper.GetParameter("Tirsdag", DataHelper.Bool2Int(cargo.Tirsdag)),
                                                      DataHelper.GetParameter("Onsdag", DataHelper.Bool2Int(cargo.Onsdag)),
                                                      DataHelper.GetParameter("Torsdag", DataHelper.Bool2Int(cargo.Torsdag)),
                                                      DataHelper.GetParameter("Fredag", DataHelper.Bool2Int(cargo.Fredag)),
                                                      DataHelper.GetParameter("Lordag", DataHelper.Bool2Int(cargo.Lordag)),
                                                      DataHelper.GetParameter("Sondag", DataHelper.Bool2Int(cargo.Sondag)),
                                                      DataHelper.GetParameter("MinMaksRegelNr", DataHelper.IntMin2inull(cargo.MinMaksRegelNr)),
                                                      DataHelper.GetParameter("OtRegelGenerellId", cargo.OtRegelGenerellId)
                                                  };

                // As in UpdateOtRule, the reader is opened only to be closed, and a missing id
                // leaves the table unchanged without an error.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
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
        /// Metoden legger til ny Ot generell regel informasjon.
        /// </summary>
        /// <param name="cargo"> OtGeneralRuleCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public int NewOtGeneralRule(OtGeneralRuleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();


            // The output parameter must remain the tenth element, index 9, because the value is
            // read back by that position after execution. Adding a column parameter before it
            // means the index used below must change as well.
            IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtDagtypeId", cargo.OtDagtypeId),
                                                      DataHelper.GetParameter("Mandag", DataHelper.Bool2Int(cargo.Mandag)),
                                                      DataHelper.GetParameter("Tirsdag", DataHelper.Bool2Int(cargo.Tirsdag)),
                                                      DataHelper.GetParameter("Onsdag", DataHelper.Bool2Int(cargo.Onsdag)),
                                                      DataHelper.GetParameter("Torsdag", DataHelper.Bool2Int(cargo.Torsdag)),
                                                      DataHelper.GetParameter("Fredag", DataHelper.Bool2Int(cargo.Fredag)),
                                                      DataHelper.GetParameter("Lordag", DataHelper.Bool2Int(cargo.Lordag)),
                                                      DataHelper.GetParameter("Sondag", DataHelper.Bool2Int(cargo.Sondag)),
                                                      DataHelper.GetParameter("MinMaksRegelNr", DataHelper.IntMin2inull(cargo.MinMaksRegelNr)),
                                                      DataHelper.GetParameter("output", GeneralDbType.Int, 4, System.Data.ParameterDirection.Output),
                                                  };

            // The INSERT and the SELECT run as one batch. SCOPE_IDENTITY returns the identity
            // created by this insert in the same scope, and the SELECT assigns it to the output
            // placeholder. Triggers on the table therefore do not change the returned id.
            string query = "insert into ot_regel_generell(ot_dagtype_id,mandag,tirsdag,onsdag,torsdag,fredag,lordag,sondag,min_maks_regel_nr) values (" +
                                 DataHelper.GetParameterName("OtDagtypeId") + "," +
                                 DataHelper.GetParameterName("Mandag") + "," +
                                 DataHelper.GetParameterName("Tirsdag") + "," +
                                 DataHelper.GetParameterName("Onsdag") + "," +
                                 DataHelper.GetParameterName("Torsdag") + "," +
                                 DataHelper.GetParameterName("Fredag") + "," +
                                 DataHelper.GetParameterName("Lordag") + "," +
                                 DataHelper.GetParameterName("Sondag") + "," +
                                 DataHelper.GetParameterName("MinMaksRegelNr") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            
                // No reader or try block is used. If ExecuteNonQuery throws, the exception leaves
                // the method before the output value is read.
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, query, parameters);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            

            // The (int) cast needs an Int32 output value. The parameter is declared as
            // GeneralDbType.Int, size 4, to match.
            var returnValue = (int)parameters[9].Value;

            // A DBNull output value would make the preceding cast throw InvalidCastException
            // instead of reaching this trace.
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Slett informasjon  basert på gitt ot generell regel id.
        /// </summary>
        /// <param name="otRegelGenerellId">Autogenerert verdi som identifiserer hvilken rute som skal slettes.</param>
        /// <param name="transaction">transcaksjon</param>
        /// <returns>Returnerte verdien slettet informasjon.</returns>
        public int DeleteOtGeneralRule(long otRegelGenerellId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {otRegelGenerellId, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Deletes one general rule row by its identity id, the same value NewOtGeneralRule
            // returns.
            string query = "Delete from ot_regel_generell where ot_regel_generell_id=" + DataHelper.GetParameterName("otRegelGenerellId");

            try
            {
                IDataParameter[] parameters = new[]
                                                  { DataHelper.GetParameter("otRegelGenerellId", otRegelGenerellId), };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // A non-existent id gives 0 here. The long id is bound directly, while the count
                // returned is an int from the reader.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Metoden oppdaterer eksisterende Ot dag type informasjon.
        /// </summary>
        /// <param name="cargo"> OtDayTypeCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public void UpdateOtDayType(OtDayTypeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Updates rule number, holiday type and name of one day type. Because ot_regel_nr is
            // rewritten too, a day type can be moved to another rule with this call.
            string query = "update ot_dagtype set ot_regel_nr=" + DataHelper.GetParameterName("OtRegelNr") + ",hell_type=" + DataHelper.GetParameterName("HellType")
                                 + ",ot_dagtype_navn=" + DataHelper.GetParameterName("OtDagtypeNavn") +
                                 " where ot_dagtype_id=" + DataHelper.GetParameterName("OtDagtypeId");

            try
            {
                // Before saving, CheckIfWeekOtRuleNameExist can test the same name, holiday type
                // and rule number, with this OtDagtypeId excluded.
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtRegelNr", cargo.OtRegelNr),
                                                      DataHelper.GetParameter("HellType", cargo.HellType),
                                                      DataHelper.GetParameter("OtDagtypeNavn", cargo.OtDagtypeNavn),
                                                      DataHelper.GetParameter("OtDagtypeId", cargo.OtDagtypeId),
                                                  };

                // Executed through ExecuteReader without reading any result. The reader is closed
                // in the finally block on both success and failure.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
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
        /// Metoden legger til ot dag type informasjon.
        /// </summary>
        /// <param name="cargo"> OtDayTypeCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public int NewOtDayType(OtDayTypeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();


                // The output parameter is element index 3, after OtRegelNr, HellType and
                // OtDagtypeNavn. The read below depends on that position.
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtRegelNr", cargo.OtRegelNr),
                                                      DataHelper.GetParameter("HellType", cargo.HellType),
                                                      DataHelper.GetParameter("OtDagtypeNavn", cargo.OtDagtypeNavn),
                                                      
                                                      DataHelper.GetParameter("output", GeneralDbType.Int, 4, System.Data.ParameterDirection.Output),
                                                  };

                // Same insert-then-SELECT SCOPE_IDENTITY batch as NewOtGeneralRule. ot_dagtype_id
                // is not in the column list, because the database generates it.
                string query = "insert into ot_dagtype(ot_regel_nr,hell_type,ot_dagtype_navn) values (" +
                                     DataHelper.GetParameterName("OtRegelNr") + "," +
                                     DataHelper.GetParameterName("HellType") + "," +
                                     DataHelper.GetParameterName("OtDagtypeNavn") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, query, parameters);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            

            // The new ot_dagtype_id is read from the output parameter by position. The same id
            // later keys ListOtDayTypeByRule's dictionary and the zone rows in ot_regel_soner.
            var returnValue = (int)parameters[3].Value;

           
                Log.TraceExit(returnValue);
                return returnValue;
        }

        /// <summary>
        /// Slett informasjon  basert på gitt dag type id.
        /// </summary>
        /// <param name="otDagtypeId">Autogenerert verdi som identifiserer hvilken rute som skal slettes.</param>
        /// <param name="transaction">transcaksjon</param>
        /// <returns>Returnerte verdien slettet informasjon.</returns>
        public int DeleteOtDayType(long otDagtypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {otDagtypeId, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Deletes only the ot_dagtype row. The zones that point to it through ot_dagtype_id
            // are removed separately by DeleteOtRuleZoneByDayType.
            string query = "Delete from ot_dagtype where ot_dagtype_id=" + DataHelper.GetParameterName("otDagtypeId");

            try
            {
                IDataParameter[] parameters = new[]
                                                  { DataHelper.GetParameter("otDagtypeId", otDagtypeId), };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // Read before the reader is closed. For example, deleting an id that was already
                // removed returns 0, not an exception.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Metoden oppdaterer eksisterende Ot rule zone informasjon.
        /// </summary>
        /// <param name="cargo"> OtRuleZoneCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public void UpdateOtRuleZone(OtRuleZoneCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Overwrites all five data columns of one zone, selected by ot_regel_soner_id,
            // including the day type it belongs to.
            string query = "update ot_regel_soner set ot_dagtype_id=" + DataHelper.GetParameterName("OtDagtypeId") + ",fra_klokke=" + DataHelper.GetParameterName("FraKlokke")
                                 + ",dag_nr=" + DataHelper.GetParameterName("DagNr") + ",ber_tids_type_nr=" + DataHelper.GetParameterName("BerTidsTypeNr") + ",kategori_nr=" + DataHelper.GetParameterName("KategoriNr") +
                                 " where ot_regel_soner_id=" + DataHelper.GetParameterName("OtRegelSonerId");

            try
            {
                // FraKlokke goes through DataHelper.DateTime2dbDateTimeFormat, and DagNr,
                // BerTidsTypeNr and KategoriNr go through DataHelper.IntMin2inull. NewOtRuleZone
                // binds the same fields the same way.
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtDagtypeId", cargo.OtDagtypeId ),
                                                      DataHelper.GetParameter("FraKlokke", DataHelper.DateTime2dbDateTimeFormat(cargo.FraKlokke)),
                                                      DataHelper.GetParameter("DagNr", DataHelper.IntMin2inull(cargo.DagNr)),
                                                      DataHelper.GetParameter("BerTidsTypeNr", DataHelper.IntMin2inull(cargo.BerTidsTypeNr)),
                                                      DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                                                      DataHelper.GetParameter("OtRegelSonerId", cargo.OtRegelSonerId),
                                                  };

                // No count is returned; an unknown OtRegelSonerId updates nothing and raises
                // nothing.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);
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
        /// Metoden legger til ot rule zone informasjon.
        /// </summary>
        /// <param name="cargo"> OtRuleZoneCargo objekt som skal oppdatere databasen.</param>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        public int NewOtRuleZone(OtRuleZoneCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {cargo, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();


            
                // Five column parameters followed by the output parameter at index 5. Reordering
                // or inserting elements changes the index that must be read after execution.
                IDataParameter[] parameters = new[]
                                                  {
                                                      DataHelper.GetParameter("OtDagtypeId", cargo.OtDagtypeId),
                                                      DataHelper.GetParameter("FraKlokke", DataHelper.DateTime2dbDateTimeFormat(cargo.FraKlokke)),
                                                      DataHelper.GetParameter("DagNr", DataHelper.IntMin2inull(cargo.DagNr)),
                                                      DataHelper.GetParameter("BerTidsTypeNr", DataHelper.IntMin2inull(cargo.BerTidsTypeNr)),
                                                      DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(cargo.KategoriNr)),
                                                      
                                                      DataHelper.GetParameter("output", GeneralDbType.Int, 4, System.Data.ParameterDirection.Output),
                                                  };

                // The identity column ot_regel_soner_id is omitted from the column list and comes
                // back through SCOPE_IDENTITY into the output parameter.
                string query = "insert into ot_regel_soner(ot_dagtype_id,fra_klokke,dag_nr,ber_tids_type_nr,kategori_nr) values (" +
                                     DataHelper.GetParameterName("OtDagtypeId") + "," +
                                     DataHelper.GetParameterName("FraKlokke") + "," +
                                     DataHelper.GetParameterName("DagNr") + "," +
                                     DataHelper.GetParameterName("BerTidsTypeNr") + "," +
                                     DataHelper.GetParameterName("KategoriNr") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, query, parameters);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, query, parameters);
            

            // Casts the output value to int. The parameter was declared as an Int of size 4 so the
            // boxed value fits this cast.
            var returnValue =(int)parameters[5].Value;
           
                Log.TraceExit(returnValue);
                return returnValue;
        }

        /// <summary>
        /// Slett informasjon  basert på gitt ot rule zone id.
        /// </summary>
        /// <param name="otRegelSonerId">Autogenerert verdi som identifiserer hvilken rute som skal slettes.</param>
        /// <param name="transaction">transcaksjon</param>
        /// <returns>Returnerte verdien slettet informasjon.</returns>
        public int DeleteOtRuleZone(long otRegelSonerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {otRegelSonerId, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Removes a single zone by its own id. DeleteOtRuleZoneByDayType removes every zone of
            // a day type at once.
            string query = "Delete from ot_regel_soner where ot_regel_soner_id=" + DataHelper.GetParameterName("otRegelSonerId");

            try
            {
                IDataParameter[] parameters = new[]
                                                  { DataHelper.GetParameter("otRegelSonerId", otRegelSonerId), };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // The number of deleted zone rows, 0 when the id is absent, read while the reader
                // is still open.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Metoden undersøker om ot regelen er i bruk i lonnsgruppe tabellen
        /// </summary>
        /// <param name="ruleNr">Unike id for ot regel</param>
        /// <param name="transaction">Transaksjonen som metoden kjøres innenfor</param>
        /// <returns>Regelen er i bruk: True/False</returns>
        public bool CheckIfOtRuleIsInUse(int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{ruleNr,transaction});
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParameters = new[]
                                                  {
                                                      DataHelper.GetParameter("ruleNr",
                                                                              ruleNr)
                                                  };
            // Counts lonnsgruppe rows whose ot_regeloppsett_nr equals the rule number. The rule is
            // reported as in use when at least one row refers to it.
            string sql =
                "SELECT COUNT(*) FROM lonnsgruppe WHERE ot_regeloppsett_nr = " + DataHelper.GetParameterName("ruleNr");

            // Convert.ToInt32 turns the COUNT(*) scalar into an int, and any non-zero count
            // becomes true. For example, a count of 3 gives true and 0 gives false.
            bool retValue =
               Convert.ToInt32((transaction == null)
                                          ? dh.ExecuteScalar(CommandType.Text, sql, dataParameters)
                                          : dh.ExecuteScalar(transaction, CommandType.Text, sql, dataParameters)) !=
                0;
            Log.TraceExit(retValue);
            return retValue;

        }

        /// <summary>
        /// Slette ot soneregel på tilhørende dagtype
        /// </summary>
        /// <param name="dayTypeId">Unike id til dag type</param>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <returns>Antall slettet</returns>
        public long DeleteOtRuleZoneByDayType(long dayTypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{dayTypeId,transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Matches on ot_dagtype_id, so one call clears every zone of that day type. For
            // example, a day type with four zones returns 4.
            string query = "Delete from ot_regel_soner where ot_dagtype_id=" + DataHelper.GetParameterName("dayTypeId");

            try
            {
                IDataParameter[] parameters = new[]
                                                  { DataHelper.GetParameter("dayTypeId", dayTypeId), };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, query, parameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, query, parameters);

                // The int row count is returned from a method declared long, so it is widened on
                // return and its value never exceeds the int range.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Henter ot regel nr med max verdi
        /// </summary>
        /// <param name="transaction">Eventuell transaksjon</param>
        /// <returns>Neste tilgjengelige OtRegel nr</returns>
        public int GetNextAvailableRuleNr(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{transaction});
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Computes one more than the highest existing ot_regel_nr. For rules 1, 2 and 5 it
            // returns 6, so gaps left by deleted rules are not reused. On an empty table MAX is
            // NULL, and so is MAX+1.
            const string query = "select max(ot_regel_nr)+1 from ot_regel";

            try
            {
                // This uses the overloads without parameters, because the query has no
                // placeholders.
                reader = transaction == null ? dh.ExecuteReader(CommandType.Text, query) : dh.ExecuteReader(transaction, CommandType.Text, query);

                // An aggregate query without GROUP BY always yields exactly one row, so the return
                // value of Read is not checked before reader[0] is accessed.
                reader.Read();
                // reader[0] is the single column of that row, possibly DBNull when ot_regel is
                // empty, and goes through DataHelper.Null2IntMin.
                returnValue = DataHelper.Null2IntMin(reader[0]);
                // The code treats int.MinValue as the no-value result and replaces it with 0, so
                // the first rule created in an empty table gets number 0.
                if (returnValue == int.MinValue)
                {
                    returnValue = 0;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Sjekker om regel navn er i bruk på en annen ot regel
        /// </summary>
        /// <param name="otRuleNr">Unik ot regel </param>
        /// <param name="otRuleName">OtRegel navn</param>
        /// <param name="transaction">Eventuell transasksjon</param>
        /// <returns>Boolean</returns>
        public bool CheckIfOtRuleNameExist(int otRuleNr, string otRuleName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {otRuleNr, otRuleName, transaction});
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParameters = new[]
                                                  {                                                      
                                                      DataHelper.GetParameter("otRuleName",
                                                                              otRuleName),
                                                      DataHelper.GetParameter("otRuleNr",
                                                                              otRuleNr)
                                                  };
            // Counts other rules with this exact name. The ot_regel_nr <> condition leaves out the
            // rule being edited, so saving a rule under its own unchanged name does not count as a
            // clash.
            string sql =
                "SELECT COUNT(*) FROM ot_regel WHERE ot_regel_navn =" + DataHelper.GetParameterName("otRuleName") +" and ot_regel_nr<>"+DataHelper.GetParameterName("otRuleNr");

            // True when any other rule already uses the name. A number not present in ot_regel,
            // such as a new rule's number, excludes nothing from the count.
            bool retValue =
               Convert.ToInt32((transaction == null)
                                          ? dh.ExecuteScalar(CommandType.Text, sql, dataParameters)
                                          : dh.ExecuteScalar(transaction, CommandType.Text, sql, dataParameters)) !=
                0;
            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Sjekker om ukedag navn er i bruk for dag type på samme ot regel
        /// </summary>
        /// <param name="dayTypeId">Unike id til dag type</param>
        /// <param name="name">Navnet på dag type</param>
        /// <param name="holidayType">Hell_type for dag type</param>
        /// <param name="ruleNr">Ot regel nr</param>
        /// <param name="transaction">Transakjson</param>
        /// <returns>Boolean</returns>
        public bool CheckIfWeekOtRuleNameExist(long dayTypeId, string name, int holidayType,int ruleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]{dayTypeId,holidayType, name, ruleNr, transaction});
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParameters = new[]
                                                  {
                                                      DataHelper.GetParameter("name",name),
                                                      DataHelper.GetParameter("holidayType",
                                                                              holidayType),DataHelper.GetParameter("dayTypeId",
                                                                              dayTypeId),DataHelper.GetParameter("ruleNr",
                                                                              ruleNr)
                                                  };
            // A clash needs all of these to hold: same name, same hell_type and same ot_regel_nr,
            // on a day type other than dayTypeId. For example, two day types with the same name
            // but different holiday types, or in different rules, are not counted.
            string sql =
                "SELECT COUNT(*) FROM ot_dagtype WHERE ot_dagtype_navn =" + DataHelper.GetParameterName("name") + " and hell_type =" + DataHelper.GetParameterName("holidayType")+
                " and ot_dagtype_id<>"+DataHelper.GetParameterName("dayTypeId")+" and ot_regel_nr="+DataHelper.GetParameterName("ruleNr");

            // Any non-zero count means the name is already taken within that rule and holiday
            // type.
            bool retValue =
               Convert.ToInt32((transaction == null)
                                          ? dh.ExecuteScalar(CommandType.Text, sql, dataParameters)
                                          : dh.ExecuteScalar(transaction, CommandType.Text, sql, dataParameters)) != 0;
            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Henter lønnsart for gitt kategori nr.
        ///  Hvis verdien -2147483648 ble returnert betyr det at luka mangler i lønnsartabellen.
        /// </summary>
        /// <param name="lonnsarttabell">Unikt id for lønnsart tabell </param>
        /// <param name="kategoriNr">Unikt kategori nr.</param>
        /// <param name="transaction">Eventuell transaction</param>
        /// <returns>Returnerer lønnsart nr. som ligger i lønnsartookatabell på tilhøørende kategori nr</returns>
        public int GetLonnartForKategori(int lonnsarttabell, int kategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {lonnsarttabell, kategoriNr, transaction});
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParameters = new[]
                                                  {
                                                      DataHelper.GetParameter("lonnsarttabell",
                                                                              lonnsarttabell),
                                                      DataHelper.GetParameter("kategoriNr", kategoriNr),
                                                  };
            // Looks up the lonnart column for one lonnsarttabell_nr and kategori_nr pair.
            string sql = "SELECT lonnart FROM lonnart WHERE lonnsarttabell_nr = " +
                               DataHelper.GetParameterName("lonnsarttabell") + " AND kategori_nr = " +
                               DataHelper.GetParameterName("kategoriNr");
            // The scalar result goes through DataHelper.Null2IntMin. The summary above describes
            // how a missing lookup shows up in the result, so callers must test for that value
            // before using it as a number.
            int retValue =
                DataHelper.Null2IntMin((transaction == null)
                                          ? dh.ExecuteScalar(CommandType.Text, sql, dataParameters)
                                          : dh.ExecuteScalar(transaction, CommandType.Text, sql, dataParameters));
            Log.TraceExit(retValue);
            return retValue;
        }

        #region  FRK felles - Felles Ressurs Kartoteket

        /// <summary>
        /// Metoden henter høyeste funksjon nr.
        /// </summary>
        /// <param name="transaction">Transaksjon som metoden kjøres innenfor.</param>
        /// <returns>Høyeste funksjon nr.</returns>
        public int GetMaxFunksjonNr(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Reads the highest funksjon_nr without any parameters.
            const string selectText = "SELECT MAX(funksjon_nr) FROM funksjon";
            int returnValue;
            try
            {
                // Convert.ToInt32 turns the scalar result of MAX into an int. An empty table gives
                // NULL, which is returned as 0.
                object maxValue = (transaction == null)
                                ? dh.ExecuteScalar(CommandType.Text, selectText)
                                : dh.ExecuteScalar(transaction, CommandType.Text, selectText);
                // Both DBNull and a non-null value are handled here. Convert.ToInt32 also returns
                // 0 for a plain null reference, so a null scalar gives 0 as well.
                returnValue = (maxValue == DBNull.Value) ? 0 : Convert.ToInt32(maxValue);
            }
            catch (DbException ex)
            {
                // Only DbException is caught and wrapped, so database errors reach callers as
                // CouldNotFetchDataException with the original exception inside. Other exception
                // types pass through unchanged.
                var couldNotFetchDataException =
                    new CouldNotFetchDataException("Failed to get max funksjon nr.", ex);
                // The resource name is set before throwing so that code catching the exception can
                // look up its user-facing text by this key.
                couldNotFetchDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData";
                throw couldNotFetchDataException;
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        #endregion
    }
}
