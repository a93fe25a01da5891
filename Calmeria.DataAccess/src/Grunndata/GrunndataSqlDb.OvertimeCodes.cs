/*
 * Reads and updates two kinds of setup rows, the deler rows and the overtidskode (overtime code)
 * rows, and checks whether other tables still refer to a given code, category or name. Each method
 * gets its own data helper and runs standalone when transaction is null, or else inside the given
 * transaction. The deler methods and the count checks build parameterized SQL through DataHelper.
 * The overtime-code read methods go through DapperHelper, which maps columns onto
 * OvertidsKodeCargo. The update methods turn cargo values into database values with the DataHelper
 * conversions before binding them. The class keeps no state of its own between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Shared;
using Dapper;

namespace Calmeria.DataAccess.Grunndata
{
    /// <summary>
    /// Retrieves and updates database values
    /// </summary>
    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        #region - methods -

        /// <summary>
        /// Writes every editable column of the single deler row whose del_nr equals cargo.DelNr.
        /// The statement runs through ExecuteReader, and the reader it returns is only closed. If
        /// no row has that del_nr, nothing changes and this method raises no error.
        /// </summary>
        public void UpdateDeler(DelerCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Placeholders come from GetParameterName, so values are bound as parameters and never
            // pasted into the SQL text. Each name given here has to match a name passed to
            // GetParameter below.
            string sql = "UPDATE deler SET del_navn=" + DataHelper.GetParameterName("DelNavn")
                + ",del_tildelt_kategori=" + DataHelper.GetParameterName("DelTildeltKategori")
                + ",oppdater_kategori=" + DataHelper.GetParameterName("OppdaterKategori")
                + ",type_reisetid=" + DataHelper.GetParameterName("TypeReisetid")
                + ",reason_text_mandatory=" + DataHelper.GetParameterName("ReasonTextMandatory")
                + ",use_country_code=" + DataHelper.GetParameterName("UseCountryCode")
                + ",country_code_mandatory=" + DataHelper.GetParameterName("CountryCodeMandatory")
                + ",help_text=" + DataHelper.GetParameterName("HelpText")
                + " WHERE del_nr=" + DataHelper.GetParameterName("DelNr");

            try
            {
                IDataParameter[] parameters = new IDataParameter[9];
                // EmptyString2Null turns an empty name into NULL. The integer categories pass
                // through IntMin2inull, the counterpart of the Null2IntMin conversion used when
                // reading, so the cargo's "no value" marker is stored as NULL.
                parameters[0] = DataHelper.GetParameter("DelNavn", DataHelper.EmptyString2Null(cargo.DelNavn));
                parameters[1] = DataHelper.GetParameter("DelTildeltKategori", DataHelper.IntMin2inull(cargo.DelTildeltKategori));
                parameters[2] = DataHelper.GetParameter("OppdaterKategori", DataHelper.IntMin2inull(cargo.OppdaterKategori));
                // The four flags are stored as integers through Bool2Int rather than bound as
                // booleans.
                parameters[3] = DataHelper.GetParameter("TypeReisetid", DataHelper.Bool2Int(cargo.TypeReisetid));
                parameters[4] = DataHelper.GetParameter("ReasonTextMandatory", DataHelper.Bool2Int(cargo.ReasonTextMandatory));
                parameters[5] = DataHelper.GetParameter("UseCountryCode", DataHelper.Bool2Int(cargo.UseCountryCode));
                parameters[6] = DataHelper.GetParameter("CountryCodeMandatory", DataHelper.Bool2Int(cargo.CountryCodeMandatory));
                parameters[7] = DataHelper.GetParameter("DelNr", cargo.DelNr);
                parameters[8] = DataHelper.GetParameter("HelpText", DataHelper.EmptyString2Null(cargo.HelpText));


                // The transaction overload lets this update commit or roll back together with the
                // caller's other statements. Without a transaction, the update stands on its own.
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                // Closing in finally releases the reader even when execution throws. The reader
                // stays null if ExecuteReader itself failed, hence the null check.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Check to see if any deler_uttak row uses the current delerNr
        /// </summary>
        public bool CheckIfDelerNrIsInUse(string delerNr, ITransactionHelper transaction)
        {
            // Counts the deler_uttak rows whose del_nr matches and reports whether there are any.
            // For example, a count of 3 gives true and a count of 0 gives false.
            Log.TraceEntry(delerNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("delerNr", delerNr);


            string sql = "SELECT COUNT(*) FROM deler_uttak WHERE del_nr = " + DataHelper.GetParameterName("delerNr");

            bool exist;
            // ExecuteScalar returns the single COUNT(*) value as an object. Convert.ToInt32
            // normalizes it, whatever numeric type the provider uses, before the comparison with
            // zero.
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }

        /// <summary>
        /// Proposes the next kategori_nr in the range above 3999 as the highest existing number
        /// plus one. If the highest number there is 4017, the method returns 4018. When no
        /// kategori_nr above 3999 exists, MAX yields NULL and NULL+1 stays NULL, which Null2IntMin
        /// converts, so the caller gets that conversion's marker rather than 4000.
        /// </summary>
        public int GetNextAvailableKategoriIdTillegg(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            string sql = "select max(kategori_nr)+1 from kategori where kategori_nr>3999";

            int result;
            try
            {
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, sql);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, sql);

                // An aggregate query without GROUP BY always returns exactly one row, which is why
                // the result of Read is not checked before column 0 is read.
                dataReader.Read();
                result = DataHelper.Null2IntMin(dataReader[0]);
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(result);

            return result;
        }

        /// <summary> <inheritdoc cref="IGrunndataDb.ListDeler" /> </summary>
        public GeneriskIdOgCargoListe<string, DelerCargo> ListDeler(ITransactionHelper transaction)
        {
            // Loads every deler row into a dictionary keyed by del_nr and wraps it in a
            // GeneriskIdOgCargoListe. If two rows had the same del_nr, Dictionary.Add would throw
            // ArgumentException, and the finally block would still close the reader.
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var regList = new Dictionary<string, DelerCargo>();

            string sql = "SELECT del_nr,del_navn,del_tildelt_kategori,oppdater_kategori,type_reisetid,reason_text_mandatory, use_country_code, country_code_mandatory, help_text FROM deler";
            try
            {
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, sql);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, sql);

                // DelerReader is built once around the same IDataReader. Its properties are read
                // after each Read, so they give the values of whatever row the underlying reader
                // is on at that moment.
                var reader = new DelerReader(dataReader);

                while (dataReader.Read())
                {
                    // Argument order must follow the DelerCargo constructor. The SELECT list has
                    // to include every column that DelerReader reads.
                    var tmpCargo = new DelerCargo(
                        reader.DelNr,
                        reader.DelNavn,
                        reader.DelTildeltKategori,
                        reader.OppdaterKategori,
                        reader.TypeReisetid,
                        reader.ReasonTextMandatory,
                        reader.UseCountryCode,
                        reader.CountryCodeMandatory,
                        reader.HelpText);
                    regList.Add(tmpCargo.DelNr, tmpCargo);
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            // The dictionary itself is handed to the list wrapper, so this method keeps no copy.
            GeneriskIdOgCargoListe<string, DelerCargo> retList = new(regList, false);

            Log.TraceExit(retList);

            return retList;
        }

        public bool CheckIfDelerNameExist(string delerNr, string name, ITransactionHelper transaction)
        {
            // Reports whether some other deler row already uses this name. The del_nr<> condition
            // leaves out the row being edited, so keeping a row's own name does not count as a
            // clash. If "Lager" belongs only to del_nr "A1", the call ("A1", "Lager") returns
            // false and ("B2", "Lager") returns true.
            Log.TraceEntry(delerNr, name, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataHelper.GetParameter("name", name);
            parameters[1] = DataHelper.GetParameter("delerNr", delerNr);


            string sql = "SELECT COUNT(*) FROM deler WHERE del_navn =" + DataHelper.GetParameterName("name") + " and del_nr<>" + DataHelper.GetParameterName("delerNr");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }

        #region - overtime codes -

        /// <summary>
        /// Returns the overtime codes whose type_kode matches the enum. Dapper binds the anonymous
        /// object's property type to the placeholder of the same name. The column list is the same
        /// in all three overtime-code queries, so a new column must be added to each of them for
        /// the cargo to get it.
        /// </summary>
        [LogAttribute]
        public List<OvertidsKodeCargo> ListOvertimeCodeOfType(OvertidskodeTypeEnum type, ITransactionHelper transaction)
        {
            return DapperHelper.Query<OvertidsKodeCargo>(@"SELECT overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,ot_2_timer,ot_vakt,
            ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,oppdat_sum_tid,oppdat_monst,oppdat_ksted,
            oppdat_prod,tilstedetid,fast_kat_tilstede,sone_kat_tilstede,stemp_krav,min_krav_kategori,oppdat_sum_ot_reell,oppdat_sum_tid_reell,type_kode,min_krav,bruk_fleks_sone,
            oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text FROM overtidskode WHERE type_kode=" + DataHelper.GetParameterName("type")
            , new { type }, transaction).AsList();
        }

        [LogAttribute]
        public Dictionary<int, OvertidsKodeCargo> ListOvertimeCodes(ITransactionHelper transaction)
        {
            // Keys the result by OvertidskodeNr. ToDictionary throws ArgumentException if two rows
            // map to the same number. An empty table gives an empty dictionary.
            return DapperHelper.Query<OvertidsKodeCargo>(@"SELECT overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,ot_2_timer,ot_vakt,
            ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,oppdat_sum_tid,oppdat_monst,oppdat_ksted,
            oppdat_prod,tilstedetid,fast_kat_tilstede,sone_kat_tilstede,stemp_krav,min_krav_kategori,oppdat_sum_ot_reell,oppdat_sum_tid_reell,type_kode,min_krav,bruk_fleks_sone,
            oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text FROM overtidskode", transaction).AsList().ToDictionary(x => x.OvertidskodeNr, x => x);
        }

        [LogAttribute]
        public OvertidsKodeCargo GetOvertimeCodeCargo(int otCodeNr, ITransactionHelper transaction)
        {
            // Fetches one overtime code by number. As QuerySingleOrDefault, it returns null when
            // no row matches and throws when more than one row matches.
            return DapperHelper.QuerySingleOrDefault<OvertidsKodeCargo>(@"SELECT overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,ot_2_timer,ot_vakt,
            ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,oppdat_sum_tid,oppdat_monst,oppdat_ksted,
            oppdat_prod,tilstedetid,fast_kat_tilstede,sone_kat_tilstede,stemp_krav,min_krav_kategori,oppdat_sum_ot_reell,oppdat_sum_tid_reell,type_kode,min_krav,bruk_fleks_sone,
            oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text FROM overtidskode WHERE overtidskode_nr="
            + DataHelper.GetParameterName("otCodeNr"), new { otCodeNr }, transaction);
        }

        /// <summary>
        /// Check to see if any stempling already uses the current ot code
        /// </summary>
        public bool CheckIfOvertimeInStemplinger(int overtimeNr, ITransactionHelper transaction)
        {
            // Counts the stemplinger rows whose stemp_ot_kode is this overtime code. Any non-zero
            // count means the code is in use and gives true.
            Log.TraceEntry(overtimeNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("overtimeNr", overtimeNr);


            string sql = "SELECT COUNT(*) FROM stemplinger WHERE stemp_ot_kode = " + DataHelper.GetParameterName("overtimeNr");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfOvertimeInStempKorreksjon(int overtimeNr, ITransactionHelper transaction)
        {
            // Checks both the old code column (gm_) and the new code column (ny_) of
            // stempling_korreksjon. A code used on either side of a correction counts as in use.
            Log.TraceEntry(overtimeNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Each placeholder in the SQL gets its own named parameter carrying the same value,
            // instead of one parameter being referenced twice.
            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataHelper.GetParameter("overtimeNr", overtimeNr);
            parameters[1] = DataHelper.GetParameter("overtimeNr1", overtimeNr);

            // With OR, one row that has the code in either column is enough for a non-zero count.
            // A row that has it in both columns is counted once.
            string sql = "SELECT COUNT(*) FROM stempling_korreksjon WHERE gm_stemp_ot_kode = " + DataHelper.GetParameterName("overtimeNr")
                + " or ny_stemp_ot_kode=" + DataHelper.GetParameterName("overtimeNr1");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }

        public bool CheckIfOvertimeInFastOvertid(int overtimeNr, ITransactionHelper transaction)
        {
            // Reports whether any fast_overtidskode row refers to this overtime code number. Like
            // the other checks, it gives true for any count above zero.
            Log.TraceEntry(overtimeNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("overtimeNr", overtimeNr);

            string sql = "SELECT COUNT(*) FROM fast_overtidskode WHERE overtidskode_nr = " + DataHelper.GetParameterName("overtimeNr");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }


        public bool CheckIfCategoryInSum(int categoryNr, ITransactionHelper transaction)
        {
            // Reports whether the category appears in sum_kategori. It follows the same
            // COUNT(*)-not-zero pattern as the overtime checks above.
            Log.TraceEntry(categoryNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("categoryNr", categoryNr);

            string sql = "SELECT COUNT(*) FROM sum_kategori WHERE kategori_nr = " + DataHelper.GetParameterName("categoryNr");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }



        public bool CheckIfOvertimeCodeNameExist(int overtimeNr, string name, ITransactionHelper transaction)
        {
            // Reports whether a different overtime code already has this name. The
            // overtidskode_nr<> condition leaves out the code's own row, so a code can be saved
            // again with its current name.
            Log.TraceEntry(overtimeNr, name, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataHelper.GetParameter("name", name);
            parameters[1] = DataHelper.GetParameter("overtimeNr", overtimeNr);


            string sql = "SELECT COUNT(*) FROM overtidskode WHERE overtidskode_navn =" + DataHelper.GetParameterName("name") + " and overtidskode_nr<>" + DataHelper.GetParameterName("overtimeNr");

            bool exist;
            if (transaction == null)
                exist = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sql, parameters)) != 0;
            else
                exist = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sql, parameters)) != 0;

            Log.TraceExit(exist);
            return exist;
        }
        #endregion

        #endregion
        /// <summary>
        /// Writes every column of the overtime code identified by cargo.OvertidskodeNr except the
        /// key itself. Its column set mirrors the SELECT lists used by the read methods above.
        /// </summary>
        public void UpdateOvertimeCode(OvertidsKodeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // The verbatim segments carry line breaks and indentation into the SQL text, which SQL
            // treats as whitespace. The commas stay at the ends of the concatenated pieces, so the
            // column list remains well formed.
            string sql = "UPDATE overtidskode SET overtidskode_navn=" + DataHelper.GetParameterName("OvertidskodeNavn") + ",ot_regn_min=" + DataHelper.GetParameterName("OtRegnMin") + @",
                                ot_regn_maks=" + DataHelper.GetParameterName("OtRegnMaks") + ",ot_over_til_kat=" + DataHelper.GetParameterName("OtOverTilKat") + @",
                                ot_multiplisere=" + DataHelper.GetParameterName("OtMultiplisere") + ",ot_nullstill=" + DataHelper.GetParameterName("OtNullstill") + @",
                                ot_2_timer=" + DataHelper.GetParameterName("Ot2Timer") + ",ot_vakt=" + DataHelper.GetParameterName("OtVakt") + ",ot_kode_9=" + DataHelper.GetParameterName("OtKode9") + @",
                                ot_2_antall_timer=" + DataHelper.GetParameterName("Ot2AntallTimer") + ",ot_min_grense=" + DataHelper.GetParameterName("OtMinGrense") + @",
                                ot_deltid=" + DataHelper.GetParameterName("OtDeltid") + ",ot_till_kat=" + DataHelper.GetParameterName("OtTillKat") + @",
                                fast_kategori=" + DataHelper.GetParameterName("FastKategori") + ",sone_kat=" + DataHelper.GetParameterName("SoneKat") + @",
                                kat_i_norm=" + DataHelper.GetParameterName("KatINorm") + ",oppdat_sum_ot=" + DataHelper.GetParameterName("OppdatSumOt") + @",
                                oppdat_sum_tid=" + DataHelper.GetParameterName("OppdatSumTid") + ",oppdat_monst=" + DataHelper.GetParameterName("OppdatMonst") + @",
                                oppdat_ksted=" + DataHelper.GetParameterName("OppdatKsted") + ",oppdat_prod=" + DataHelper.GetParameterName("OppdatProd") + @",
                                tilstedetid=" + DataHelper.GetParameterName("Tilstedetid") + ",fast_kat_tilstede=" + DataHelper.GetParameterName("FastKatTilstede") + @",
                                sone_kat_tilstede=" + DataHelper.GetParameterName("SoneKatTilstede") + ",stemp_krav=" + DataHelper.GetParameterName("StempKrav") + @",
                                min_krav_kategori=" + DataHelper.GetParameterName("MinKravKategori") + ",oppdat_sum_ot_reell=" + DataHelper.GetParameterName("OppdatSumOtReell") + @",
                                oppdat_sum_tid_reell=" + DataHelper.GetParameterName("OppdatSumTidReell") + ",type_kode=" + DataHelper.GetParameterName("TypeKode") + @",
                                min_krav=" + DataHelper.GetParameterName("MinKrav") + ",bruk_fleks_sone=" + DataHelper.GetParameterName("BrukFleksSone") + @",
                                oppdat_tillegg=" + DataHelper.GetParameterName("OppdatTillegg") + ",overskytende=" + DataHelper.GetParameterName("Overskytende") + @",
                                reason_text_mandatory=" + DataHelper.GetParameterName("ReasonTextMandatory") + ",exempt_from_wea_rest_violation=" + DataHelper.GetParameterName("ExemptFromWeaRestViolation")
                                + ",help_text=" + DataHelper.GetParameterName("HelpText") + @"
                                WHERE overtidskode_nr=" + DataHelper.GetParameterName("OvertidskodeNr");
            try
            {
                // Thirty-six SET columns plus the WHERE key give the 37 slots. Adding a column
                // means adding a placeholder in the SQL, enlarging this array and filling the new
                // slot, or the statement will fail for lack of a value for that placeholder.
                IDataParameter[] parameters = new IDataParameter[37];
                parameters[0] = DataHelper.GetParameter("OvertidskodeNavn", DataHelper.EmptyString2Null(cargo.OvertidskodeNavn));
                parameters[1] = DataHelper.GetParameter("OtRegnMin", DataHelper.IntMin2inull(cargo.OtRegnMin));
                parameters[2] = DataHelper.GetParameter("OtRegnMaks", DataHelper.IntMin2inull(cargo.OtRegnMaks));
                parameters[3] = DataHelper.GetParameter("OtOverTilKat", DataHelper.IntMin2inull(cargo.OtOverTilKat));
                parameters[4] = DataHelper.GetParameter("OtMultiplisere", DataHelper.IntMin2inull(cargo.OtMultiplisere));
                parameters[5] = DataHelper.GetParameter("OtNullstill", DataHelper.IntMin2inull(cargo.OtNullstill));
                parameters[6] = DataHelper.GetParameter("Ot2Timer", DataHelper.IntMin2inull(cargo.Ot2Timer));
                parameters[7] = DataHelper.GetParameter("OtVakt", DataHelper.IntMin2inull(cargo.OtVakt));
                parameters[8] = DataHelper.GetParameter("OtKode9", DataHelper.IntMin2inull(cargo.OtKode9));
                // Ot2AntallTimer and, further down, MinKrav are the two values converted with
                // DateTime2dbDateTimeFormat. All the other numeric fields go through IntMin2inull.
                parameters[9] = DataHelper.GetParameter("Ot2AntallTimer", DataHelper.DateTime2dbDateTimeFormat(cargo.Ot2AntallTimer));
                parameters[10] = DataHelper.GetParameter("OtMinGrense", DataHelper.IntMin2inull(cargo.OtMinGrense));
                parameters[11] = DataHelper.GetParameter("OtDeltid", DataHelper.IntMin2inull(cargo.OtDeltid));
                parameters[12] = DataHelper.GetParameter("OtTillKat", DataHelper.IntMin2inull(cargo.OtTillKat));
                parameters[13] = DataHelper.GetParameter("FastKategori", DataHelper.IntMin2inull(cargo.FastKategori));
                parameters[14] = DataHelper.GetParameter("SoneKat", DataHelper.IntMin2inull(cargo.SoneKat));
                parameters[15] = DataHelper.GetParameter("KatINorm", DataHelper.IntMin2inull(cargo.KatINorm));
                parameters[16] = DataHelper.GetParameter("OppdatSumOt", DataHelper.IntMin2inull(cargo.OppdatSumOt));
                parameters[17] = DataHelper.GetParameter("OppdatSumTid", DataHelper.IntMin2inull(cargo.OppdatSumTid));
                parameters[18] = DataHelper.GetParameter("OppdatMonst", DataHelper.IntMin2inull(cargo.OppdatMonst));
                parameters[19] = DataHelper.GetParameter("OppdatKsted", DataHelper.IntMin2inull(cargo.OppdatKsted));
                parameters[20] = DataHelper.GetParameter("OppdatProd", DataHelper.IntMin2inull(cargo.OppdatProd));
                parameters[21] = DataHelper.GetParameter("Tilstedetid", DataHelper.IntMin2inull(cargo.Tilstedetid));
                parameters[22] = DataHelper.GetParameter("FastKatTilstede", DataHelper.IntMin2inull(cargo.FastKatTilstede));
                parameters[23] = DataHelper.GetParameter("SoneKatTilstede", DataHelper.IntMin2inull(cargo.SoneKatTilstede));
                parameters[24] = DataHelper.GetParameter("StempKrav", DataHelper.IntMin2inull(cargo.StempKrav));
                parameters[25] = DataHelper.GetParameter("MinKravKategori", DataHelper.IntMin2inull(cargo.MinKravKategori));
                parameters[26] = DataHelper.GetParameter("OppdatSumOtReell", DataHelper.IntMin2inull(cargo.OppdatSumOtReell));
                parameters[27] = DataHelper.GetParameter("OppdatSumTidReell", DataHelper.IntMin2inull(cargo.OppdatSumTidReell));
                parameters[28] = DataHelper.GetParameter("TypeKode", DataHelper.IntMin2inull(cargo.TypeKode));
                parameters[29] = DataHelper.GetParameter("MinKrav", DataHelper.DateTime2dbDateTimeFormat(cargo.MinKrav));
                parameters[30] = DataHelper.GetParameter("BrukFleksSone", DataHelper.IntMin2inull(cargo.BrukFleksSone));
                parameters[31] = DataHelper.GetParameter("OppdatTillegg", DataHelper.IntMin2inull(cargo.OppdatTillegg));
                parameters[32] = DataHelper.GetParameter("Overskytende", DataHelper.IntMin2inull(cargo.Overskytende));
                // These two flags are bound as they are, without the Bool2Int conversion that
                // UpdateDeler applies to its flags.
                parameters[33] = DataHelper.GetParameter("ReasonTextMandatory", cargo.ReasonTextMandatory);
                parameters[34] = DataHelper.GetParameter("ExemptFromWeaRestViolation", cargo.ExemptFromWeaRestViolation);
                // The key is bound without conversion and picks the row in the WHERE clause. If no
                // row has this number, the update affects nothing.
                parameters[35] = DataHelper.GetParameter("OvertidskodeNr", cargo.OvertidskodeNr);
                parameters[36] = DataHelper.GetParameter("HelpText", DataHelper.EmptyString2Null(cargo.HelpText));

                // Inside a transaction, this update takes effect only with the caller's commit.
                if (transaction == null)
                    dataReader = dh.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dataReader = dh.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                // The reader from the update is closed here even if execution threw. It is null if
                // ExecuteReader never returned.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit();
        }
    }
}
