/*
 * Reads and writes rows of the overtidskode, pause_regel, min_maks, sum_kategori, lonntill and
 * ber_avrunding tables as one part of the partial GrunndataSqlDb class. Each method gets an
 * IDataHelper from DataHelper and runs its SQL either on its own or inside the caller's
 * ITransactionHelper, choosing the overload by whether transaction is null. Placeholders in the
 * SQL text come from DataHelper.GetParameterName, so each name must match the one given to
 * DataHelper.GetParameter. List and get methods wrap the raw IDataReader in a typed reader that
 * exposes the current row's columns for a cargo constructor. Every reader that is opened is closed
 * in a finally block, and each method traces its entry and exit through Log.
 */
using System.Collections.Generic;
using System.Data;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Grunndata;

namespace Calmeria.DataAccess.Grunndata
{
    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Inserts one overtidskode row built from the cargo and returns the affected-row count
        /// reported by ExecuteNonQuery. It does no existence check, so whatever happens with an
        /// existing overtidskode_nr is left to the database.
        /// </summary>
        public int NewOvertimeCode(OvertidsKodeCargo cargo,  ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // The helper is fetched per call and not kept, so nothing is carried over between
            // calls of this class.
            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The array holds 37 parameters, one per column in the INSERT list below. Most integer
            // fields go through IntMin2inull and the two time fields through
            // DateTime2dbDateTimeFormat. OvertidskodeNr, ReasonTextMandatory and
            // ExemptFromWeaRestViolation are passed as they are. The name goes through
            // EmptyString2Null while HelpText goes through Null2EmptyString, so the two string
            // columns are converted differently.
            IDataParameter[] parameters =  {
                                            DataHelper.GetParameter("OvertidskodeNr",           cargo.OvertidskodeNr),
                                            DataHelper.GetParameter("OvertidskodeNavn",         DataHelper.EmptyString2Null(cargo.OvertidskodeNavn)),
                                            DataHelper.GetParameter("OtRegnMin",                DataHelper.IntMin2inull(cargo.OtRegnMin)),
                                            DataHelper.GetParameter("OtRegnMaks",               DataHelper.IntMin2inull(cargo.OtRegnMaks)),
                                            DataHelper.GetParameter("OtOverTilKat",             DataHelper.IntMin2inull(cargo.OtOverTilKat)),
                                            DataHelper.GetParameter("OtMultiplisere",           DataHelper.IntMin2inull(cargo.OtMultiplisere)),
                                            DataHelper.GetParameter("OtNullstill",              DataHelper.IntMin2inull(cargo.OtNullstill)),
                                            DataHelper.GetParameter("Ot2Timer",                 DataHelper.IntMin2inull(cargo.Ot2Timer)),
                                            DataHelper.GetParameter("OtVakt",                   DataHelper.IntMin2inull(cargo.OtVakt)),
                                            DataHelper.GetParameter("OtKode9",                  DataHelper.IntMin2inull(cargo.OtKode9)),
                                            DataHelper.GetParameter("Ot2AntallTimer",           DataHelper.DateTime2dbDateTimeFormat(cargo.Ot2AntallTimer)),
                                            DataHelper.GetParameter("OtMinGrense",              DataHelper.IntMin2inull(cargo.OtMinGrense)),
                                            DataHelper.GetParameter("OtDeltid",                 DataHelper.IntMin2inull(cargo.OtDeltid)),
                                            DataHelper.GetParameter("OtTillKat",                DataHelper.IntMin2inull(cargo.OtTillKat)),
                                            DataHelper.GetParameter("FastKategori",             DataHelper.IntMin2inull(cargo.FastKategori)),
                                            DataHelper.GetParameter("SoneKat",                  DataHelper.IntMin2inull(cargo.SoneKat)),
                                            DataHelper.GetParameter("KatINorm",                 DataHelper.IntMin2inull(cargo.KatINorm)),
                                            DataHelper.GetParameter("OppdatSumOt",              DataHelper.IntMin2inull(cargo.OppdatSumOt)), 
                                            DataHelper.GetParameter("OppdatSumTid",             DataHelper.IntMin2inull(cargo.OppdatSumTid)),
                                            DataHelper.GetParameter("OppdatMonst",              DataHelper.IntMin2inull(cargo.OppdatMonst)),
                                            DataHelper.GetParameter("OppdatKsted",              DataHelper.IntMin2inull(cargo.OppdatKsted)),
                                            DataHelper.GetParameter("OppdatProd",               DataHelper.IntMin2inull(cargo.OppdatProd)),
                                            DataHelper.GetParameter("Tilstedetid",              DataHelper.IntMin2inull(cargo.Tilstedetid)),
                                            DataHelper.GetParameter("FastKatTilstede",          DataHelper.IntMin2inull(cargo.FastKatTilstede)),
                                            DataHelper.GetParameter("SoneKatTilstede",          DataHelper.IntMin2inull(cargo.SoneKatTilstede)),
                                            DataHelper.GetParameter("StempKrav",                DataHelper.IntMin2inull(cargo.StempKrav)),
                                            DataHelper.GetParameter("MinKravKategori",          DataHelper.IntMin2inull(cargo.MinKravKategori)),
                                            DataHelper.GetParameter("OppdatSumOtReell",         DataHelper.IntMin2inull(cargo.OppdatSumOtReell)),
                                            DataHelper.GetParameter("OppdatSumTidReell",        DataHelper.IntMin2inull(cargo.OppdatSumTidReell)),
                                            DataHelper.GetParameter("TypeKode",                 DataHelper.IntMin2inull(cargo.TypeKode)),
                                            DataHelper.GetParameter("MinKrav",                  DataHelper.DateTime2dbDateTimeFormat(cargo.MinKrav)),
                                            DataHelper.GetParameter("BrukFleksSone",            DataHelper.IntMin2inull(cargo.BrukFleksSone)),
                                            DataHelper.GetParameter("OppdatTillegg",            DataHelper.IntMin2inull(cargo.OppdatTillegg)),
                                            DataHelper.GetParameter("Overskytende",             DataHelper.IntMin2inull(cargo.Overskytende)),
                                            DataHelper.GetParameter("ReasonTextMandatory",      cargo.ReasonTextMandatory),
                                            DataHelper.GetParameter("ExemptFromWeaRestViolation", cargo.ExemptFromWeaRestViolation),
                                            DataHelper.GetParameter("HelpText",                DataHelper.Null2EmptyString(cargo.HelpText))
                                  };

            // The column list and the VALUES list are positional: the n-th column receives the
            // n-th placeholder. Adding a column means adding it to both lists in the same position
            // and adding a matching GetParameter entry above. The parameter array's order does not
            // have to follow, because placeholders are matched by name.
            string myPreparedSQL = @"INSERT INTO overtidskode(overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,ot_2_timer,
                                ot_vakt,ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,oppdat_sum_tid,
                                oppdat_monst,oppdat_ksted,oppdat_prod,tilstedetid,fast_kat_tilstede,sone_kat_tilstede,stemp_krav,min_krav_kategori,oppdat_sum_ot_reell,
                                oppdat_sum_tid_reell,type_kode,min_krav,bruk_fleks_sone,oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text)
                                VALUES (" + DataHelper.GetParameterName("OvertidskodeNr") + "," + DataHelper.GetParameterName("OvertidskodeNavn") + "," + DataHelper.GetParameterName("OtRegnMin") + @",
                                " + DataHelper.GetParameterName("OtRegnMaks") + "," + DataHelper.GetParameterName("OtOverTilKat") + "," + DataHelper.GetParameterName("OtMultiplisere") + @",
                                " + DataHelper.GetParameterName("OtNullstill") + "," + DataHelper.GetParameterName("Ot2Timer") + "," + DataHelper.GetParameterName("OtVakt") + "," + DataHelper.GetParameterName("OtKode9") + @",
                                " + DataHelper.GetParameterName("Ot2AntallTimer") + "," + DataHelper.GetParameterName("OtMinGrense") + "," + DataHelper.GetParameterName("OtDeltid") + @",
                                " + DataHelper.GetParameterName("OtTillKat") + "," + DataHelper.GetParameterName("FastKategori") + "," + DataHelper.GetParameterName("SoneKat") + @",
                                " + DataHelper.GetParameterName("KatINorm") + "," + DataHelper.GetParameterName("OppdatSumOt") + "," + DataHelper.GetParameterName("OppdatSumTid") + @",
                                " + DataHelper.GetParameterName("OppdatMonst") + "," + DataHelper.GetParameterName("OppdatKsted") + "," + DataHelper.GetParameterName("OppdatProd") + @",
                                " + DataHelper.GetParameterName("Tilstedetid") + "," + DataHelper.GetParameterName("FastKatTilstede") + "," + DataHelper.GetParameterName("SoneKatTilstede") + @",
                                " + DataHelper.GetParameterName("StempKrav") + "," + DataHelper.GetParameterName("MinKravKategori") + "," + DataHelper.GetParameterName("OppdatSumOtReell") + @",
                                " + DataHelper.GetParameterName("OppdatSumTidReell") + "," + DataHelper.GetParameterName("TypeKode") + "," + DataHelper.GetParameterName("MinKrav") + @",
                                " + DataHelper.GetParameterName("BrukFleksSone") + "," + DataHelper.GetParameterName("OppdatTillegg") + "," + DataHelper.GetParameterName("Overskytende") + @",
                                " + DataHelper.GetParameterName("ReasonTextMandatory") + "," + DataHelper.GetParameterName("ExemptFromWeaRestViolation") + @",
                                " + DataHelper.GetParameterName("HelpText") + ")";

            // With a null transaction the statement runs on its own. Otherwise it runs within the
            // caller's transaction, and committing or rolling back is left to the caller.
            int count = transaction == null ? helper.ExecuteNonQuery(CommandType.Text, myPreparedSQL, parameters) : helper.ExecuteNonQuery(transaction, CommandType.Text, myPreparedSQL, parameters);

            Log.TraceExit(count);

            // For a single-row INSERT this is normally 1. The caller gets the raw count and no new
            // key, since overtidskode_nr is supplied by the cargo.
            return count;
        }
        /// <summary>
        /// Deletes the overtidskode row with the given number and returns how many rows were
        /// removed: 0 if the number does not exist.
        /// </summary>
        public int DeleteOvertimeCode(int overtimecodeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(overtimecodeNr, transaction);

            IDataHelper helper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            int count;

            // The WHERE value is a bound parameter, not text spliced into the SQL, so the number
            // is never parsed as SQL.
            string myPreparedSQL = @"Delete from overtidskode where overtidskode_nr="
                                  + DataHelper.GetParameterName("overtimecodeNr");

            try
            {

                // The parameter name "overtimecodeNr" must match the one passed to
                // GetParameterName in the SQL above, or the placeholder stays unbound.
                IDataParameter[] parameters =  {DataHelper.GetParameter("overtimecodeNr", overtimecodeNr)};

                // The DELETE is run through ExecuteReader rather than ExecuteNonQuery. The number
                // of deleted rows is therefore read from the reader's RecordsAffected.
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, myPreparedSQL, parameters) :
                helper.ExecuteReader(transaction, CommandType.Text,myPreparedSQL, parameters);

                // RecordsAffected is read before the finally block closes the reader. If
                // ExecuteReader throws, count is never assigned, and the exception leaves the
                // method after the finally has run.
                count = reader.RecordsAffected;
            }
            finally
            {
                // The null check covers the case where ExecuteReader threw before assigning
                // reader.
                if (reader != null) reader.Close();
            }
            Log.TraceExit(count);
            return count;
        }

        /// <summary>
        /// Loads every pause_regel row into a dictionary keyed by PauseRegelNr and returns it
        /// wrapped in a GeneriskIdOgCargoListe. An empty table yields an empty wrapper rather than
        /// null.
        /// </summary>
        public GeneriskIdOgCargoListe <int, BreakRestrictionsCargo> ListBreakRestrictions(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            Dictionary<int, BreakRestrictionsCargo> result = new Dictionary<int, BreakRestrictionsCargo>();

            // The rows come back sorted by pause_regel_navn. They are then stored in a Dictionary,
            // so any later ordering depends on how GeneriskIdOgCargoListe enumerates it.
            string sqlCmd = @"SELECT * FROM pause_regel ORDER BY pause_regel_navn";

            try
            {
                dataReader = transaction == null ? iDataHelper.ExecuteReader(System.Data.CommandType.Text, sqlCmd) :
                                                    iDataHelper.ExecuteReader(transaction, System.Data.CommandType.Text,
                                                    sqlCmd);
                // The typed reader is built once, before the loop. Each Read() call advances the
                // underlying dataReader, so the properties read inside the loop always refer to
                // the current row.
                BreakRestrictionsReader reader = new BreakRestrictionsReader(dataReader);

                while (dataReader.Read())
                {
                    // Eleven columns are mapped in constructor order. A new pause_regel column
                    // needs both a BreakRestrictionsReader property and a constructor argument
                    // here.
                    BreakRestrictionsCargo newCargo = new BreakRestrictionsCargo(
                                                reader.PauseRegelNr, reader.PauseRegelNavn,
                                                reader.PauseLengde, reader.MinimumPause,
                                                reader.MaksimumPause, reader.MinimumForPause,
                                                reader.PauseFravkode, reader.TrekkKategoriUlovlig,
                                                reader.TrekkMaks, reader.BeholdPauseFleksVedOt,
                                                reader.FastPause);
                    // Dictionary.Add throws ArgumentException if two rows share a PauseRegelNr.
                    // That exception escapes the method after the finally block has closed the
                    // reader.
                    result.Add(newCargo.PauseRegelNr, newCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            // The dictionary is handed to the wrapper as it is. The meaning of the second
            // argument, false, is defined by GeneriskIdOgCargoListe.
            GeneriskIdOgCargoListe<int, BreakRestrictionsCargo> facade
                = new GeneriskIdOgCargoListe<int, BreakRestrictionsCargo>(result, false);

            Log.TraceExit(facade);
            return facade;
        }

        /// <summary>
        /// Loads every min_maks row into a dictionary keyed by MinMaksNr and returns it wrapped the
        /// same way as ListBreakRestrictions. The same rules apply for an empty table and for
        /// duplicate keys.
        /// </summary>
        public GeneriskIdOgCargoListe<int, MinMaksCargo> ListMinMaks(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            Dictionary<int, MinMaksCargo> result = new Dictionary<int, MinMaksCargo>();

            // The SQL has no parameters, so the ExecuteReader overloads without a parameter array
            // are used.
            string sqlCmd = @"SELECT * FROM min_maks ORDER BY min_maks_navn";

            try
            {
                dataReader = transaction == null ? iDataHelper.ExecuteReader(System.Data.CommandType.Text, sqlCmd) :
                                                    iDataHelper.ExecuteReader(transaction, System.Data.CommandType.Text,
                                                    sqlCmd);
                // MinMaksReader maps the current row's columns. Its nineteen properties are passed
                // positionally to MinMaksCargo, so their order must follow that constructor's
                // signature.
                MinMaksReader reader = new MinMaksReader(dataReader);

                while (dataReader.Read())
                {
                    MinMaksCargo newCargo = new MinMaksCargo(
                                                reader.MinMaksNr, reader.MinMaksNavn,
                                                reader.MinBrukArbLengde, reader.MaksBrukArbLengde,
                                                reader.MinNorm, reader.MaksNorm,
                                                reader.MinOt1, reader.MaksOt1,
                                                reader.MinOt2, reader.MaksOt2,
                                                reader.MinOt3, reader.MaksOt3,
                                                reader.MinOt4, reader.MaksOt4,
                                                reader.MinOtGrense, reader.MinOtTilKat,
                                                reader.ForArbtid, reader.EtterArbtid,
                                                reader.NormOverTil);
                    // A repeated MinMaksNr makes Add throw and ends the load. The finally block
                    // still closes the reader.
                    result.Add(newCargo.MinMaksNr, newCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            GeneriskIdOgCargoListe<int, MinMaksCargo> facade
                = new GeneriskIdOgCargoListe<int, MinMaksCargo>(result, false);

            Log.TraceExit(facade);
            return facade;
        }

        /// <summary>
        /// Returns sum_kategori rows as a RelationCargoList. The default hovedNr of int.MinValue
        /// means no filter and returns all rows. Any other value restricts the result to that
        /// hoved_nr. No ORDER BY is given, so rows arrive in whatever order the database returns
        /// them.
        /// </summary>
        public RelationCargoList<SumKategoriCargo> ListSumKategori(ITransactionHelper transaction, int hovedNr = int.MinValue)
        {
            Log.TraceEntry(transaction);

            List<SumKategoriCargo> result = new List<SumKategoriCargo>();
            // Example: with hovedNr = 5 the command becomes "Select  * from sum_kategori where
            // hoved_nr =" followed by the hovedNr placeholder, and only rows with hoved_nr 5 are
            // read. With the default value the where text is empty, and the command ends after the
            // table name.
            string where = hovedNr == int.MinValue ? "" : "where hoved_nr ="+ DataHelper.GetParameterName("hovedNr");
            var sqlCmd = string.Format("Select  * from sum_kategori {0}", where);

          
            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // The hovedNr parameter is created in both cases, even when the SQL has no placeholder
            // that refers to it.
            IDataParameter[] parameters = { DataHelper.GetParameter("hovedNr", hovedNr) };

            try
            {
                dataReader = transaction == null ? iDataHelper.ExecuteReader(System.Data.CommandType.Text, sqlCmd, parameters) :
                                                    iDataHelper.ExecuteReader(transaction, System.Data.CommandType.Text,
                                                                              sqlCmd,parameters);
                // Rows are collected into a List, not a dictionary, so repeated HovedNr or
                // KategoriNr values are all kept.
                SumKategoriReader reader = new SumKategoriReader(dataReader);

                while (dataReader.Read())
                {
                    SumKategoriCargo newCargo = new SumKategoriCargo(reader.HovedNr, reader.KategoriNr, reader.Trekk, reader.BruktTid);

                    result.Add(newCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            // The wrapper receives the whole list. With no matching rows it is empty rather than
            // null.
            RelationCargoList<SumKategoriCargo> facade = new RelationCargoList<SumKategoriCargo>(result);

            Log.TraceExit(facade);
            return facade;

        }
        /// <summary>
        /// Inserts one sum_kategori row linking a HovedNr to a KategoriNr and returns
        /// ExecuteNonQuery's affected-row count. DeleteSumKategoriListe removes all rows for a
        /// HovedNr, so a caller can replace a category list by deleting and then inserting each
        /// entry in the same transaction.
        /// </summary>
        public int NewSumKategoriListe(SumKategoriCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper helper = DataHelper.GetDataHelperObject();

            // The two key columns are passed as they are. Trekk and BruktTid go through
            // IntMin2inull, as the integer fields of an overtime code do.
            IDataParameter[] parameters =  { DataHelper.GetParameter("HovedNr",cargo.HovedNr),
                                       DataHelper.GetParameter("KategoriNr",cargo.KategoriNr),
                                       DataHelper.GetParameter("Trekk", DataHelper.IntMin2inull(cargo.Trekk)),
                                       DataHelper.GetParameter("BruktTid", DataHelper.IntMin2inull(cargo.BruktTid))
                                   };

            // The column order hoved_nr, kategori_nr, trekk, brukt_tid must match the order of the
            // four placeholders.
            string myPreparedSQL = "insert into sum_kategori(hoved_nr,kategori_nr,trekk,brukt_tid) values ("
                                + DataHelper.GetParameterName("HovedNr") + "," + DataHelper.GetParameterName("KategoriNr") + ","
                                + DataHelper.GetParameterName("Trekk") + "," + DataHelper.GetParameterName("BruktTid") + ")";

            // The transaction choice is the same as in NewOvertimeCode: a null transaction means
            // the insert runs on its own.
            int count = transaction == null ? helper.ExecuteNonQuery(CommandType.Text, myPreparedSQL, parameters) :
                                                helper.ExecuteNonQuery(transaction,CommandType.Text,
                                                myPreparedSQL,parameters); 
            Log.TraceExit(count);

            return count;

        }
        /// <summary>
        /// Deletes every sum_kategori row with the given hoved_nr and returns how many were
        /// removed: 0 when there were none, and possibly several, since hoved_nr alone selects
        /// them.
        /// </summary>
        public int DeleteSumKategoriListe(int hovedNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hovedNr, transaction);

            IDataHelper helper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            int count;

            // Only hoved_nr is in the WHERE clause, so all categories under that number are
            // removed together.
            string myPreparedSQL = @"Delete from sum_kategori where hoved_nr ="
                                  + DataHelper.GetParameterName("hovedNr");

            try
            {

                IDataParameter[] parameters =  {DataHelper.GetParameter("hovedNr", hovedNr)};

                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, myPreparedSQL, parameters) :
                helper.ExecuteReader(transaction, CommandType.Text,myPreparedSQL, parameters);

                // As in DeleteOvertimeCode, the count comes from RecordsAffected of the reader
                // that ExecuteReader returns for the DELETE.
                count = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(count);
            return count;
        }

        /// <summary>
        /// Deletes all lonntill rows for the given employee number. It returns nothing, so a caller
        /// cannot tell whether any rows were removed.
        /// </summary>
        public void SlettAnsattLonntill(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            IDataHelper helper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            // ansattNr is a long here, unlike the int keys of the other methods. It is bound as a
            // parameter with that long value.
            string myPreparedSQL = @"Delete from lonntill where ansatt_nr ="
                                  + DataHelper.GetParameterName("ansattNr");

            try
            {

                IDataParameter[] parameters =  {DataHelper.GetParameter("ansattNr", ansattNr)};

                // The reader is opened only to run the DELETE. Nothing is read from it before the
                // finally block closes it.
                reader = transaction == null ? helper.ExecuteReader(CommandType.Text, myPreparedSQL, parameters) :
                helper.ExecuteReader(transaction, CommandType.Text, myPreparedSQL, parameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Looks up the ber_avrunding row with the given number. It returns null when no row
        /// matches, so callers must check for null before using the result.
        /// </summary>
        public RoundingOffCargo GetRoundingOff(int berAvrNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(berAvrNr, transaction);

            // result stays null unless the first Read() below succeeds.
            RoundingOffCargo result = null;

            IDataReader dataReader = null;

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

            string strSql = @"SELECT * from ber_avrunding WHERE ber_avr_nr = " + DataHelper.GetParameterName("berAvrNr");

            IDataParameter[] parameters = { DataHelper.GetParameter("berAvrNr", berAvrNr) };

            try
            {
                dataReader = transaction == null ? iDataHelper.ExecuteReader(CommandType.Text, strSql, parameters) :
                                                    iDataHelper.ExecuteReader(transaction, CommandType.Text,
                                                    strSql, parameters);

                // Only the first row is read. Any further rows with the same ber_avr_nr are
                // ignored.
                if (dataReader.Read())
                {
                    // Unlike the list methods, the typed reader is created only after Read() has
                    // succeeded, so it is never built for an empty result.
                    RoundingOffReader reader = new RoundingOffReader(dataReader);
                    result = new RoundingOffCargo(reader.BerAvrNr, reader.BerAvrNavn,
                                                  reader.BerAvrStemp, reader.BerAvrStempGrense,
                                                  reader.BerAvrGenerell, reader.BerAvrGenerellGrense,
                                                  reader.BerAvrOvertid, reader.BerAvrOvertidGrense,
                                                  reader.BerAvrTillegg, reader.BerAvrTilleggGrense,
                                                  reader.MedRest, reader.MertidOvertil, reader.Ot1Overtil,
                                                  reader.Ot2Overtil, reader.Ot3Overtil, reader.Ot4Overtil,
                                                  reader.MertidSeparat, reader.AvrundingMetode,
                                                  reader.ResultatMetode);
                }

            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            // On a miss the trace records null, which matches the value returned.
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Overwrites every non-key column of the ber_avrunding row whose ber_avr_nr equals
        /// cargo.BerAvrNr. If no row has that number, nothing changes and no error is raised,
        /// because the affected-row count is not checked.
        /// </summary>
        public void UpdateRoundingOff(RoundingOffCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper myDataHelper = DataHelper.GetDataHelperObject();

            IDataReader myDataReader = null;

            // The SET list contains eighteen assignments and the WHERE clause one key, nineteen
            // placeholders in all. Each placeholder must have a parameter of the same name in
            // preparedParamList below.
            string prepareSQL = @"update ber_avrunding set ber_avr_navn=" + DataHelper.GetParameterName("BerAvrNavn")
                         + ",ber_avr_stemp=" + DataHelper.GetParameterName("BerAvrStemp")
                         + ",ber_avr_stemp_grense=" + DataHelper.GetParameterName("BerAvrStempGrense")
                         + ",ber_avr_generell=" + DataHelper.GetParameterName("BerAvrGenerell")
                         + ",ber_avr_generell_grense=" + DataHelper.GetParameterName("BerAvrGenerellGrense")
                         + ",ber_avr_overtid=" + DataHelper.GetParameterName("BerAvrOvertid")
                         + ",ber_avr_overtid_grense=" + DataHelper.GetParameterName("BerAvrOvertidGrense")
                         + ",ber_avr_tillegg=" + DataHelper.GetParameterName("BerAvrTillegg")
                         + ",ber_avr_tillegg_grense=" + DataHelper.GetParameterName("BerAvrTilleggGrense")
                         + ",med_rest=" + DataHelper.GetParameterName("MedRest")
                         + ",mertid_overtil=" + DataHelper.GetParameterName("MertidOvertil")
                         + ",ot1_overtil=" + DataHelper.GetParameterName("Ot1Overtil")
                         + ",ot2_overtil=" + DataHelper.GetParameterName("Ot2Overtil")
                         + ",ot3_overtil=" + DataHelper.GetParameterName("Ot3Overtil")
                         + ",ot4_overtil=" + DataHelper.GetParameterName("Ot4Overtil")
                         + ",mertid_separat=" + DataHelper.GetParameterName("MertidSeparat")
                         + ",avrunding_metode=" + DataHelper.GetParameterName("AvrundingMetode")
                         + ",resultat_metode=" + DataHelper.GetParameterName("ResultatMetode")
                         + " where ber_avr_nr=" + DataHelper.GetParameterName("BerAvrNr");

            try
            {
                // The eight time columns go through DateTime2dbDateTimeFormat and the integer
                // settings through IntMin2inull. BerAvrNavn and the key are passed as they are,
                // unlike NewOvertimeCode, which converts its name with EmptyString2Null.
                IDataParameter[]  preparedParamList = {
                    	DataHelper.GetParameter("BerAvrNavn",                       cargo.BerAvrNavn),
                        DataHelper.GetParameter("BerAvrStemp",                      DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrStemp)),
                        DataHelper.GetParameter("BerAvrStempGrense",                DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrStempGrense)),
                        DataHelper.GetParameter("BerAvrGenerell",                   DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrGenerell)),
                        DataHelper.GetParameter("BerAvrGenerellGrense",             DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrGenerellGrense)),
                        DataHelper.GetParameter("BerAvrOvertid",                    DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrOvertid)),
                        DataHelper.GetParameter("BerAvrOvertidGrense",              DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrOvertidGrense)),
                        DataHelper.GetParameter("BerAvrTillegg",                    DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrTillegg)),
                        DataHelper.GetParameter("BerAvrTilleggGrense",              DataHelper.DateTime2dbDateTimeFormat(cargo.BerAvrTilleggGrense)),
                        DataHelper.GetParameter("MedRest",                          DataHelper.IntMin2inull(cargo.MedRest)),
                        DataHelper.GetParameter("MertidOvertil",                    DataHelper.IntMin2inull(cargo.MertidOvertil)),
                        DataHelper.GetParameter("Ot1Overtil",                       DataHelper.IntMin2inull(cargo.Ot1Overtil)),
                        DataHelper.GetParameter("Ot2Overtil",                       DataHelper.IntMin2inull(cargo.Ot2Overtil)),
                        DataHelper.GetParameter("Ot3Overtil",                       DataHelper.IntMin2inull(cargo.Ot3Overtil)),
                        DataHelper.GetParameter("Ot4Overtil",                       DataHelper.IntMin2inull(cargo.Ot4Overtil)),
                        DataHelper.GetParameter("MertidSeparat",                    DataHelper.IntMin2inull(cargo.MertidSeparat)),
                        DataHelper.GetParameter("AvrundingMetode",                  DataHelper.IntMin2inull(cargo.AvrundingMetode)),
                        DataHelper.GetParameter("ResultatMetode",                   DataHelper.IntMin2inull(cargo.ResultatMetode)),
                        DataHelper.GetParameter("BerAvrNr",                         cargo.BerAvrNr)};

                
                
                // The UPDATE runs through ExecuteReader. The reader is kept only so that the
                // finally block can close it.
                myDataReader = transaction == null ? myDataHelper.ExecuteReader(CommandType.Text, prepareSQL, preparedParamList) :
                                                    myDataHelper.ExecuteReader(transaction, CommandType.Text,
                                                    prepareSQL, preparedParamList);
            }
            finally
            {
                // Closing here also covers the case where building the parameter array or the call
                // itself throws, since myDataReader then stays null.
                if (myDataReader != null) myDataReader.Close();
            }
            Log.TraceExit();
        }


   }
}
