/*
 * Reads and writes three settings tables as part of the partial GrunndataSqlDb class:
 * ber_avrunding (rounding-off rows), pause_regel (break restrictions) and min_maks (limits), and
 * also counts references to a rounding-off row in beregningsskjema. Every method follows one
 * pattern: log the arguments, get an IDataHelper, build named parameters whose SQL placeholders
 * come from DataHelper.GetParameterName, and run the statement either directly or through the
 * caller's ITransactionHelper when one is passed. Where a reader is opened it is closed in a
 * finally block. Rows are turned into cargo objects through the RoundingOffReader,
 * BreakRestrictionsReader and MinMaksReader wrappers. The methods keep no state between calls, so
 * steps such as taking the next free rounding-off number and then inserting with it are only tied
 * together if the caller passes the same transaction to both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    /// <summary>
    /// Methods used for different functions like add,delete,get,list and update for the different tables under tbls
    /// </summary>
    public partial class GrunndataSqlDb : AbstractDataAccess
    {

        /// <summary>
        /// Method to save a new Rounding Off in ber_avrunding table and return the count
        /// </summary>
        /// <param name="cargo">= RoundingOffCargo contain the information for ber_avrunding</param>
        /// <param name="transaction"> transaction  can be null</param>
        /// <returns></returns>
        public int NewRoundingOff(RoundingOffCargo cargo, ITransactionHelper transaction)
        {
            // The arguments are traced on entry and the affected-row count is traced on exit, so
            // the log shows both what was asked for and what the database did.
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            int retval;

            // The parameter names here must match, one for one, the names given to
            // GetParameterName in the insert text below. Adding a column means changing the cargo,
            // this array, the column list and the values list together. The number and name are
            // bound as they are, the time fields go through DateTime2dbDateTimeFormat, and the
            // integer settings go through IntMin2inull.
            IDataParameter[] dataParams = new IDataParameter[]
                                              {
                                                  DataHelper.GetParameter("BerAvrNr", cargo.BerAvrNr),
                                                  DataHelper.GetParameter("BerAvrNavn", cargo.BerAvrNavn),                
                                                  DataHelper.GetParameter("BerAvrStemp", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrStemp)),
                                                  DataHelper.GetParameter("BerAvrStempGrense", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrStempGrense)),
                                                  DataHelper.GetParameter("BerAvrGenerell", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrGenerell)),
                                                  DataHelper.GetParameter("BerAvrGenerellGrense", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrGenerellGrense)),
                                                  DataHelper.GetParameter("BerAvrOvertid", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrOvertid)),                      
                                                  DataHelper.GetParameter("BerAvrOvertidGrense", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrOvertidGrense)),
                                                  DataHelper.GetParameter("BerAvrTillegg", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrTillegg)),                      
                                                  DataHelper.GetParameter("BerAvrTilleggGrense", DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrTilleggGrense)),                
                                                  DataHelper.GetParameter("MedRest", DataHelper.IntMin2inull(cargo.MedRest)),
                                                  DataHelper.GetParameter("MertidOvertil", DataHelper.IntMin2inull(cargo.MertidOvertil)),
                                                  DataHelper.GetParameter("Ot1Overtil", DataHelper.IntMin2inull(cargo.Ot1Overtil)),
                                                  DataHelper.GetParameter("Ot2Overtil", DataHelper.IntMin2inull(cargo.Ot2Overtil)),
                                                  DataHelper.GetParameter("Ot3Overtil", DataHelper.IntMin2inull(cargo.Ot3Overtil)),
                                                  DataHelper.GetParameter("Ot4Overtil", DataHelper.IntMin2inull(cargo.Ot4Overtil)),
                                                  DataHelper.GetParameter("MertidSeparat", DataHelper.IntMin2inull(cargo.MertidSeparat)),                                                
                                                  DataHelper.GetParameter("AvrundingMetode", DataHelper.IntMin2inull(cargo.AvrundingMetode)),
                                                  DataHelper.GetParameter("ResultatMetode", DataHelper.IntMin2inull(cargo.ResultatMetode))               
                                              };

            // The column list and the placeholder list are written in the same order: nineteen
            // columns against nineteen placeholders. Each placeholder is built from a parameter
            // name rather than from a value, so no cargo content is pasted into the SQL text.
            string query = "insert into ber_avrunding(ber_avr_nr,ber_avr_navn,ber_avr_stemp,ber_avr_stemp_grense,ber_avr_generell"+
                 ",ber_avr_generell_grense,ber_avr_overtid,ber_avr_overtid_grense,ber_avr_tillegg,ber_avr_tillegg_grense,med_rest,mertid_overtil"+
                 ",ot1_overtil,ot2_overtil,ot3_overtil,ot4_overtil,mertid_separat,avrunding_metode,resultat_metode"+
                 ") values (" + DataHelper.GetParameterName("BerAvrNr") + "," + DataHelper.GetParameterName("BerAvrNavn") + "," +
                 DataHelper.GetParameterName("BerAvrStemp")+  ","  +  DataHelper.GetParameterName("BerAvrStempGrense") + "," +
                 DataHelper.GetParameterName("BerAvrGenerell")+ "," + DataHelper.GetParameterName("BerAvrGenerellGrense") + "," +
                 DataHelper.GetParameterName("BerAvrOvertid")+ "," + DataHelper.GetParameterName("BerAvrOvertidGrense") + "," +
                 DataHelper.GetParameterName("BerAvrTillegg")+ "," + DataHelper.GetParameterName("BerAvrTilleggGrense") + "," +
                 DataHelper.GetParameterName("MedRest")+ "," + DataHelper.GetParameterName("MertidOvertil") + "," +
                 DataHelper.GetParameterName("Ot1Overtil")+ "," + DataHelper.GetParameterName("Ot2Overtil") + "," +
                 DataHelper.GetParameterName("Ot3Overtil")+ "," + DataHelper.GetParameterName("Ot4Overtil") + "," +
                 DataHelper.GetParameterName("MertidSeparat")+ "," + DataHelper.GetParameterName("AvrundingMetode") + "," + DataHelper.GetParameterName("ResultatMetode") +")";

            // With no transaction the insert runs on its own through the data helper. With one, it
            // runs inside the caller's transaction, so it is only kept if that transaction is
            // committed.
            if (transaction == null)
                retval = db.ExecuteNonQuery(CommandType.Text, query, dataParams);
            else
                retval = db.ExecuteNonQuery(transaction, CommandType.Text, query, dataParams);

            // The value returned is the row count from ExecuteNonQuery, which is 1 for a normal
            // single-row insert.
            Log.TraceExit(retval);
            return retval;
        }


        /// <summary>
        /// Delete the data from the database table ber_avrunding and return the count
        /// </summary>
        /// <param name="berAvrNr"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int SlettRoundingOff(int berAvrNr, ITransactionHelper transaction)
        {
            // The number to delete is traced on entry and the count of removed rows on exit.
            Log.TraceEntry(new object[] { berAvrNr, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int retval;

            // Only the row whose ber_avr_nr equals the argument is removed. This method does not
            // check beregningsskjema; CheckIfRoundingOffIsInUse is the separate query for that.
            string query = "Delete from ber_avrunding where ber_avr_nr=" + DataHelper.GetParameterName("berAvrNr");
            try{
                IDataParameter[] dataParams = new IDataParameter[] { DataHelper.GetParameter("berAvrNr", berAvrNr) };

                // The delete is run through ExecuteReader, so the row count has to be read from
                // the reader instead of being returned by the call.
                if (transaction == null)
                {
                    reader = db.ExecuteReader(CommandType.Text, query, dataParams);
                }

                else
                {
                    reader = db.ExecuteReader(transaction, CommandType.Text, query, dataParams);
                }
                // IDataReader.RecordsAffected gives the number of rows the delete removed. For
                // example, deleting a number that no row has gives 0, and deleting an existing
                // number gives 1 when the number is unique.
                retval = reader.RecordsAffected;
            }
            finally
            {
                // The reader is only closed when execution got far enough to create one. If
                // ExecuteReader throws, reader is still null and the exception passes on to the
                // caller.
                if (reader != null) reader.Close();
            }
            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Returns all ROunding off from the costumer
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, RoundingOffCargo> ListRoundingOff(ITransactionHelper transaction)
        {

            Log.TraceEntry(new object[] {transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Rows are collected keyed by ber_avr_nr before the list object is built.
            // Dictionary.Add throws ArgumentException if two rows share a number, so a duplicate
            // number makes the whole call fail instead of silently keeping one of the rows.
            Dictionary<int, RoundingOffCargo> roHash = new Dictionary<int, RoundingOffCargo>();
            // The query has no filter and no ordering, so every row in ber_avrunding is returned,
            // in whatever order the database gives them.
            string query = "Select * from ber_avrunding";
            GeneriskIdOgCargoListe<int, RoundingOffCargo> roListe;
            try{
                if (transaction == null)
                    reader = db.ExecuteReader(CommandType.Text, query);
                else
                    reader = db.ExecuteReader(transaction, CommandType.Text, query);

                // The wrapper is created once, around the open reader. Each reader.Read call below
                // moves the underlying reader to the next row before the wrapper's properties are
                // read for it.
                RoundingOffReader rr = new RoundingOffReader(reader);
                // An empty table means the loop never runs, so an empty dictionary, and thus an
                // empty list, is returned rather than null.
                while (reader.Read())
                {
                    RoundingOffCargo roCargo = new RoundingOffCargo(rr.BerAvrNr,rr.BerAvrNavn,rr.BerAvrStemp,rr.BerAvrStempGrense,rr.BerAvrGenerell
                        ,rr.BerAvrGenerellGrense,rr.BerAvrOvertid,rr.BerAvrOvertidGrense,rr.BerAvrTillegg,rr.BerAvrTilleggGrense,rr.MedRest,rr.MertidOvertil
                        ,rr.Ot1Overtil,rr.Ot2Overtil,rr.Ot3Overtil,rr.Ot4Overtil,rr.MertidSeparat,rr.AvrundingMetode,rr.ResultatMetode);
                    // All nineteen values read from the row go into the cargo in the same order
                    // the constructor is called with. The cargo's own number is used as the
                    // dictionary key.
                    roHash.Add(roCargo.BerAvrNr, roCargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // The list is built only after the reader has been closed in the finally block, from
            // the finished dictionary.
            roListe = new GeneriskIdOgCargoListe<int, RoundingOffCargo>(roHash, false);

            Log.TraceExit(roListe);
            return roListe;
        }

        /// <summary>
        /// Check if the Rounding off name already exist in ber_avrunding for a difference ber_avrnr
        /// </summary>
        /// <param name="berAvrNr"></param>
        /// <param name="name"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool CheckIfRoundingOffNameExist(int berAvrNr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { berAvrNr, name, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            // Two parameters are bound: the name to look for and the number to leave out of the
            // search.
            IDataParameter[] dataParams = new IDataParameter[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("berAvrNr", berAvrNr)};
            // The count ignores the row with the given number, so saving a row under its own
            // current name is not reported as a clash. For example, with rows (1, "A") and (2,
            // "B"), checking (1, "A") gives false and checking (2, "A") gives true. Passing a
            // number that no row has checks the name against every row.
            string query = "SELECT COUNT(*) FROM ber_avrunding WHERE ber_avr_navn =" + DataHelper.GetParameterName("name")+
                " and ber_avr_nr<>" + DataHelper.GetParameterName("berAvrNr");
            bool result;
            // COUNT(*) arrives as whatever numeric type the provider returns, and Convert.ToInt32
            // turns it into an int. Any count above zero means the name is already taken.
            result = Convert.ToInt32((transaction == null
                                       ? db.ExecuteScalar(CommandType.Text, query, dataParams)
                                       : db.ExecuteScalar(transaction, CommandType.Text, query, dataParams))) != 0;

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Gets the next available Rounding Off Id to a costumer
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int GetNextAvailableRoundingOffId(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;            
            // MAX plus one gives one more than the highest number in use; gaps are not reused. For
            // example, with numbers 1, 2 and 5 the result is 6. An aggregate without GROUP BY
            // always yields exactly one row, and on an empty table that row holds NULL, because
            // NULL + 1 stays NULL.
            string query = "select max(ber_avr_nr)+1 from ber_avrunding";
            int retval;
            try
            {
                if (transaction == null)
                    reader = db.ExecuteReader(CommandType.Text, query);
                else
                    reader = db.ExecuteReader(transaction, CommandType.Text, query);
                // The result of Read is not checked, because the aggregate query always returns
                // its single row.
                reader.Read();

                // Null2IntMin reads the single column. Its Int32.MinValue result is treated below
                // as the empty-table case.
                retval = DataHelper.Null2IntMin(reader[0]);
                // When the table is empty the next number becomes 0. Otherwise the computed max +
                // 1 is returned unchanged.
                if (retval == Int32.MinValue)
                {
                    retval = 0;
                }

            }
           
            finally
            {
                // The reader is closed even if reading the value throws, so the connection it
                // holds is not left open.
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(retval);
            return retval;

        }

        /// <summary>
        /// Check if the Rounding off is in use  in beregningskjema
        /// </summary>
        /// <param name="berAvrNr"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public bool CheckIfRoundingOffIsInUse(int berAvrNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { berAvrNr, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParams = new IDataParameter[] { DataHelper.GetParameter("berAvrNr", berAvrNr) };
            // The query counts rows in beregningsskjema that point at this rounding-off number. A
            // count above zero means the row is referenced there.
            string query = "SELECT COUNT(*) FROM beregningsskjema WHERE ber_avr_nr = " + DataHelper.GetParameterName("berAvrNr");
            bool result;
            // Like the name check, the scalar count is converted to an int and compared with zero.
            // With a transaction, the count also sees rows that the same transaction has not yet
            // committed.
            result = Convert.ToInt32((transaction == null
                                       ? db.ExecuteScalar(CommandType.Text, query, dataParams)
                                       : db.ExecuteScalar(transaction, CommandType.Text, query, dataParams))) != 0;

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Method to get break restrictions in table pause_regel by restriction number return a break restriction cargo object
        /// </summary>
        /// <param name="restrictionNr">Restriction number</param>
        /// <param name="transaction">If calling method in transaction mode, send in transaction</param>
        /// <returns>Return a cargo of type BreakRestrictionsCargo for the pause_regel table</returns>
        public BreakRestrictionsCargo GetBreakRestriction(int restrictionNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { restrictionNr, transaction });
            // The cargo stays null unless a matching row is found, so callers get null for an
            // unknown restriction number.
            BreakRestrictionsCargo cargo = null;

            IDataReader reader = null;
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParams;

            // SELECT * is used, so the columns are picked out by the BreakRestrictionsReader
            // wrapper rather than by position in this query.
            string query = "SELECT * FROM pause_regel WHERE pause_regel_nr = " + DataHelper.GetParameterName("restrictionNr");

            try
            {
                dataParams = new IDataParameter[]
                                 {
                                     DataHelper.GetParameter("restrictionNr", restrictionNr)
                                 };
                if (transaction == null)
                {
                    reader = db.ExecuteReader(CommandType.Text, query, dataParams);
                }

                else
                {
                    reader = db.ExecuteReader(transaction, CommandType.Text, query, dataParams);
                }

                // Only the first returned row is used; any further rows with the same
                // pause_regel_nr are ignored.
                if (reader.Read())
                {
                    // The wrapper is built after Read has succeeded, so it is only created when
                    // there is a current row to read from.
                    BreakRestrictionsReader br = new BreakRestrictionsReader(reader);

                    // The eleven values are passed to the cargo constructor in the same order as
                    // the columns of pause_regel, starting with its number and name.
                    cargo = new BreakRestrictionsCargo(br.PauseRegelNr, br.PauseRegelNavn, br.PauseLengde, br.MinimumPause, br.MaksimumPause
                        , br.MinimumForPause, br.PauseFravkode, br.TrekkKategoriUlovlig, br.TrekkMaks, br.BeholdPauseFleksVedOt, br.FastPause);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;

        }

        /// <summary>
        /// Method to get min maks values. From table min_maks by min maks id.
        /// </summary>
        /// <param name="minMaksNr">Min maks id</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Min maks cargo object</returns>
        public MinMaksCargo GetMinMaks(int minMaksNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { minMaksNr, transaction });
            MinMaksCargo cargo = null;

            IDataReader reader = null;
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataParameter[] dataParams;

            // Like GetBreakRestriction, this looks up one min_maks row by its number and returns
            // null when no row matches.
            string query = "SELECT * from min_maks WHERE min_maks_nr = " + DataHelper.GetParameterName("minMaksNr");

            try
            {
                dataParams = new IDataParameter[]
                                {
                                    DataHelper.GetParameter("minMaksNr", minMaksNr)
                                };
                if (transaction == null)
                {
                    reader = db.ExecuteReader(CommandType.Text, query, dataParams);
                }

                else
                {
                    reader = db.ExecuteReader(transaction, CommandType.Text, query, dataParams);
                }

                // Only the first matching row is read; if Read returns false the method returns
                // the null cargo.
                if (reader.Read())
                {
                    MinMaksReader br = new MinMaksReader(reader);

                    // The nineteen values from the min_maks row are passed positionally to the
                    // cargo constructor, so their order here must follow that constructor's
                    // parameter order.
                    cargo = new MinMaksCargo(br.MinMaksNr, br.MinMaksNavn, br.MinBrukArbLengde, br.MaksBrukArbLengde, br.MinNorm
                        , br.MaksNorm, br.MinOt1, br.MaksOt1, br.MinOt2, br.MaksOt2, br.MinOt3, br.MaksOt3, br.MinOt4, br.MaksOt4, br.MinOtGrense
                        , br.MinOtTilKat, br.ForArbtid, br.EtterArbtid, br.NormOverTil);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Updates the breakRestriction in the database
        /// </summary>
        /// <param name="cargo">The breakRestriction that should be updated</param>
        /// <param name="transaction"></param>
        public void UpdateBreakRestriction(BreakRestrictionsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Every column except pause_regel_nr is overwritten. The WHERE clause uses the cargo's
            // own number, so the row that is updated is the one the cargo identifies, and the
            // number itself cannot be changed through this method.
            string query = "update pause_regel set pause_regel_navn=" + DataHelper.GetParameterName("PauseRegelNavn")
                + ",pause_lengde=" + DataHelper.GetParameterName("PauseLengde")+ ",minimum_pause="+DataHelper.GetParameterName("MinimumPause")
                + ",maksimum_pause=" + DataHelper.GetParameterName("MaksimumPause")+ ",minimum_for_pause=" + DataHelper.GetParameterName("MinimumForPause")
                + ",pause_fravkode=" + DataHelper.GetParameterName("PauseFravkode")+ ",trekk_kategori_ulovlig="+DataHelper.GetParameterName("TrekkKategoriUlovlig")
                + ",trekk_maks="+DataHelper.GetParameterName("TrekkMaks")+",behold_pausefleks_ved_ot="+ DataHelper.GetParameterName("BeholdPauseFleksVedOt")
                + ",fast_pause="+ DataHelper.GetParameterName("FastPause")+ " where pause_regel_nr=" + DataHelper.GetParameterName("PauseRegelNr");
            try
            {

                // The name goes through EmptyString2Null, the four time lengths through
                // DateTime2dbDateTimeFormat, and the integer fields through IntMin2inull, matching
                // the conversions NewBreakRestriction uses for the same columns.
                IDataParameter[] dataParams = new IDataParameter[]
                                                  {
                                                      DataHelper.GetParameter("PauseRegelNavn", DataHelper.EmptyString2Null(cargo.PauseRegelNavn)),
                                                      DataHelper.GetParameter("PauseLengde", DataHelper.DateTime2dbDateTimeFormat(cargo.PauseLengde)),
                                                      DataHelper.GetParameter("MinimumPause", DataHelper.DateTime2dbDateTimeFormat(cargo.MinimumPause)),
                                                      DataHelper.GetParameter("MaksimumPause", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksimumPause)),
                                                      DataHelper.GetParameter("MinimumForPause", DataHelper.DateTime2dbDateTimeFormat(cargo.MinimumForPause)),
                                                      DataHelper.GetParameter("PauseFravkode", DataHelper.IntMin2inull(cargo.PauseFravkode)),
                                                      DataHelper.GetParameter("TrekkKategoriUlovlig", DataHelper.IntMin2inull(cargo.TrekkKategoriUlovlig)),
                                                      DataHelper.GetParameter("TrekkMaks", DataHelper.IntMin2inull(cargo.TrekkMaks)),
                                                      DataHelper.GetParameter("BeholdPauseFleksVedOt",DataHelper.IntMin2inull(cargo.BeholdPauseFleksVedOt)),
                                                      DataHelper.GetParameter("FastPause",DataHelper.IntMin2inull(cargo.FastPause)),
                                                      DataHelper.GetParameter("PauseRegelNr", cargo.PauseRegelNr)                                                      
                                                  };
                // The update is run through ExecuteReader. No row count is read or returned, so an
                // update whose number matches no row is not reported to the caller.
                if (transaction == null)
                    reader = db.ExecuteReader(CommandType.Text, query, dataParams);
                else
                    reader = db.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            finally
            {
                // The reader is opened only so that it can be closed here. Closing it in finally
                // releases it even when the update throws.
                if (reader != null)
                    reader.Close();
            }
            // The method returns nothing, so only the entry trace carries the cargo that was
            // written.
            Log.TraceExit();
        }

        /// <summary>
        /// Updates the Min maks in the database
        /// </summary>
        /// <param name="cargo">The min maks that should be updated</param>
        /// <param name="transaction"></param>
        public void UpdateMinMaks(MinMaksCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Every column except min_maks_nr is set from the cargo, and the row is chosen by the
            // cargo's MinMaksNr.
            string query = "update min_maks set min_maks_navn=" + DataHelper.GetParameterName("MinMaksNavn")
                + ",min_bruk_arb_lengde=" + DataHelper.GetParameterName("MinBrukArbLengde") + ",maks_bruk_arb_lengde=" + DataHelper.GetParameterName("MaksBrukArbLengde")
                + ",min_norm=" + DataHelper.GetParameterName("MinNorm") + ",maks_norm=" + DataHelper.GetParameterName("MaksNorm") + ",min_ot1=" + DataHelper.GetParameterName("MinOt1")
                + ",maks_ot1=" + DataHelper.GetParameterName("MaksOt1") + ",min_ot2=" + DataHelper.GetParameterName("MinOt2") + ",maks_ot2=" + DataHelper.GetParameterName("MaksOt2")
                + ",min_ot3=" + DataHelper.GetParameterName("MinOt3") + ",maks_ot3=" + DataHelper.GetParameterName("MaksOt3") + ",min_ot4=" + DataHelper.GetParameterName("MinOt4")
                + ",maks_ot4=" + DataHelper.GetParameterName("MaksOt4") + ",min_ot_grense=" + DataHelper.GetParameterName("MinOtGrense") + ",min_ot_til_kat=" + DataHelper.GetParameterName("MinOtTilKat")
                + ",for_arbtid=" + DataHelper.GetParameterName("ForArbtid") + ",etter_arbtid=" + DataHelper.GetParameterName("EtterArbtid")
                + ",norm_over_til=" + DataHelper.GetParameterName("NormOverTil") + " where min_maks_nr=" + DataHelper.GetParameterName("MinMaksNr");

            try
            {
                // MinBrukArbLengde, MaksBrukArbLengde, MinOtTilKat, ForArbtid, EtterArbtid and
                // NormOverTil are bound as integers through IntMin2inull. The norm, overtime and
                // limit fields are bound as times through DateTime2dbDateTimeFormat. The name goes
                // through EmptyString2Null.
                IDataParameter[] dataParams = new IDataParameter[]
                                                  {
                                                      DataHelper.GetParameter("MinMaksNavn", DataHelper.EmptyString2Null(cargo.MinMaksNavn)),
                                                      DataHelper.GetParameter("MinBrukArbLengde", DataHelper.IntMin2inull(cargo.MinBrukArbLengde)),
                                                      DataHelper.GetParameter("MaksBrukArbLengde", DataHelper.IntMin2inull(cargo.MaksBrukArbLengde)),
                                                      DataHelper.GetParameter("MinNorm", DataHelper.DateTime2dbDateTimeFormat(cargo.MinNorm)),
                                                      DataHelper.GetParameter("MaksNorm", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksNorm)),
                                                      DataHelper.GetParameter("MinOt1", DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt1)),
                                                      DataHelper.GetParameter("MaksOt1", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt1)),
                                                      DataHelper.GetParameter("MinOt2", DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt2)),
                                                      DataHelper.GetParameter("MaksOt2", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt2)),
                                                      DataHelper.GetParameter("MinOt3", DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt3)),
                                                      DataHelper.GetParameter("MaksOt3", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt3)),
                                                      DataHelper.GetParameter("MinOt4", DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt4)),
                                                      DataHelper.GetParameter("MaksOt4", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt4)),
                                                      DataHelper.GetParameter("MinOtGrense", DataHelper.DateTime2dbDateTimeFormat(cargo.MinOtGrense)),
                                                      DataHelper.GetParameter("MinOtTilKat",DataHelper.IntMin2inull(cargo.MinOtTilKat)),
                                                      DataHelper.GetParameter("ForArbtid",DataHelper.IntMin2inull(cargo.ForArbtid)),
                                                      DataHelper.GetParameter("EtterArbtid", DataHelper.IntMin2inull(cargo.EtterArbtid)),
                                                      DataHelper.GetParameter("NormOverTil", DataHelper.IntMin2inull(cargo.NormOverTil)),
                                                      DataHelper.GetParameter("MinMaksNr", cargo.MinMaksNr)
                                                  };
                // As in UpdateBreakRestriction, the statement runs through ExecuteReader and its
                // row count is not checked, so a missing row gives no error here.
                if (transaction == null)
                    reader = db.ExecuteReader(CommandType.Text, query, dataParams);
                else
                    reader = db.ExecuteReader(transaction, CommandType.Text, query, dataParams);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Method to save a break restriction in table pause_regel and return the count
        /// </summary>
        /// <param name="cargo">= Break restriction cargo contain the information for pause_regel</param>
        /// <param name="transaction"> transaction  can be null</param>
        /// <returns></returns>
        public int NewBreakRestriction(BreakRestrictionsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper db = DataHelper.GetDataHelperObject();
            int retval;

            // The restriction number passes through Null2IntMin before binding. The other fields
            // use the same conversions as UpdateBreakRestriction, so a row written here and one
            // updated there store their values in the same form.
            IDataParameter[] dataParams = new IDataParameter[]
                                              {
                                                  DataHelper.GetParameter("PauseRegelNr", DataHelper.Null2IntMin(cargo.PauseRegelNr)),
                                                  DataHelper.GetParameter("PauseRegelNavn",  DataHelper.EmptyString2Null(cargo.PauseRegelNavn)),
                                                  DataHelper.GetParameter("PauseLengde",  DataHelper.DateTime2dbDateTimeFormat(cargo.PauseLengde)),
                                                  DataHelper.GetParameter("MinimumPause",  DataHelper.DateTime2dbDateTimeFormat(cargo.MinimumPause)),
                                                  DataHelper.GetParameter("MaksimumPause", DataHelper.DateTime2dbDateTimeFormat(cargo.MaksimumPause)),
                                                  DataHelper.GetParameter("MinimumForPause", DataHelper.DateTime2dbDateTimeFormat(cargo.MinimumForPause)),
                                                  DataHelper.GetParameter("PauseFravkode",  DataHelper.IntMin2inull(cargo.PauseFravkode)),
                                                  DataHelper.GetParameter("TrekkKategoriUlovlig",  DataHelper.IntMin2inull(cargo.TrekkKategoriUlovlig)),
                                                  DataHelper.GetParameter("TrekkMaks",  DataHelper.IntMin2inull(cargo.TrekkMaks)),
                                                  DataHelper.GetParameter("BeholdPauseFleksVedOt", DataHelper.IntMin2inull(cargo.BeholdPauseFleksVedOt)),
                                                  DataHelper.GetParameter("FastPause", DataHelper.IntMin2inull(cargo.FastPause))                                                                                                     
                                                  
                                              };

            // Eleven columns are paired in order with eleven placeholders, named the same as in
            // the parameter array above. Both lists must be changed together when a column is
            // added.
            string query = "insert into pause_regel(pause_regel_nr,pause_regel_navn,pause_lengde,minimum_pause,maksimum_pause,minimum_for_pause"+
               ",pause_fravkode,trekk_kategori_ulovlig,trekk_maks,behold_pausefleks_ved_ot,fast_pause) values (" + DataHelper.GetParameterName("PauseRegelNr") + "," +
               DataHelper.GetParameterName("PauseRegelNavn") + "," + DataHelper.GetParameterName("PauseLengde") + "," + DataHelper.GetParameterName("MinimumPause") + "," +
               DataHelper.GetParameterName("MaksimumPause")+ "," + DataHelper.GetParameterName("MinimumForPause") + "," +
               DataHelper.GetParameterName("PauseFravkode")+ "," + DataHelper.GetParameterName("TrekkKategoriUlovlig") + "," +
               DataHelper.GetParameterName("TrekkMaks")+ "," + DataHelper.GetParameterName("BeholdPauseFleksVedOt") + "," +
               DataHelper.GetParameterName("FastPause") +")";

            // The insert joins the caller's transaction when one is given; otherwise it runs on
            // its own. The row count from ExecuteNonQuery is what gets returned.
            if (transaction == null)
                retval = db.ExecuteNonQuery(CommandType.Text, query, dataParams);
            else
                retval = db.ExecuteNonQuery(transaction, CommandType.Text, query, dataParams);

            Log.TraceExit(retval);
            return retval;
        }
    }
}
