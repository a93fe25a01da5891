/*
 * Writes calculation forms to the database: rows of beregningsskjema, their extras in ber_tillegg
 * and their rounding rules in ber_skjema_avrunding. Every method follows one pattern. It obtains
 * an IDataHelper, builds SQL text whose placeholders come from DataHelper.GetParameterName, and
 * builds a parameter array under the same names. It then runs the statement either standalone or
 * inside the ITransactionHelper the caller passes. No state is kept between calls, so when several
 * calls must succeed or fail together, the caller has to pass the same transaction to each.
 * Exceptions are not caught; they reach the caller after any open reader has been closed.
 */
using System;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;


namespace Calmeria.DataAccess
{
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Removes every ber_tillegg row whose skjema_nr equals schemaNumber; a DELETE that matches
        /// no rows simply changes nothing. The statement runs through ExecuteReader rather than a
        /// non-query call, and the reader exists only so it can be closed: nothing is read from it
        /// and no row count is returned.
        /// </summary>
        public void DeleteCalculationExtrasWithSchemaNumber(ITransactionHelper transaction, int schemaNumber)
        {
            // The entry is logged before any database work, but TraceExit sits after the finally
            // block, so a failing statement leaves an entry in the log with no matching exit.
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;

            // Only the placeholder is spliced into the text; the value travels as a parameter, so
            // the name given to GetParameterName must match the one given to GetParameter below.
            string strSql = "DELETE FROM ber_tillegg WHERE skjema_nr = " + DataHelper.GetParameterName("schemaNumber");
            try
            {
                // The schema number is passed through IntMin2inull here, whereas
                // AddCalculationExtras binds its SkjemaNr unchanged.
                IDataParameter[] dataParameterArray = new IDataParameter[] 
			        {
                        DataHelper.GetParameter("schemaNumber", DataHelper.IntMin2inull(schemaNumber))
                    };
                // A null transaction runs the delete on its own through the overload without a
                // transaction; otherwise the delete becomes part of the caller's transaction.
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, dataParameterArray);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql, dataParameterArray);
                }
            }
            finally
            {
                // The null check covers the case where ExecuteReader threw before assigning, so
                // the cleanup does not replace the original exception with a
                // NullReferenceException.
                if (null != dataReader)
                    dataReader.Close();
            }
            // Reached only when the delete completed without an exception.
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one ber_tillegg row built from calculationExtraCargo, including the
        /// CalculationExtrasID the cargo carries, so the key value is supplied by the caller rather
        /// than produced here. As with the delete above, the statement runs through ExecuteReader,
        /// its reader is only closed, and the method reports no row count.
        /// </summary>
        public void AddCalculationExtras(CalculationExtraCargo calculationExtraCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;

            // The column list and the VALUES list are written in the same order, one placeholder
            // per column. Adding or removing a column means editing this text and the parameter
            // array below and keeping both sequences aligned. A placeholder with no matching
            // parameter is only detected when the statement runs.
            string strSql = "INSERT INTO ber_tillegg (skjema_nr, ber_till_navn,kategori_nr,ber_till_param_1, " +
    "ber_till_param_2, ber_till_param_3,ber_till_param_4,ber_till_param_5,ber_till_fra_klokke_1,ber_till_til_klokke_1," +
    "ber_till_fra_klokke_2,ber_till_til_klokke_2, ber_till_fra_klokke_3,ber_till_til_klokke_3,ber_till_fra_klokke_4,ber_till_til_klokke_4,ber_till_fra_klokke_5,ber_till_til_klokke_5,ber_till_typer_nr, ber_till_dagnr_1, ber_till_dagnr_2," +
    "ber_till_dagnr_3,ber_till_dagnr_4,ber_till_dagnr_5,kategori_reduser,ber_till_alle,ber_till_dagtype,ber_till_mandag,ber_till_tirsdag,ber_till_onsdag,ber_till_torsdag, " +
    "ber_till_fredag,ber_till_lordag, ber_till_sondag,erstatt_kategori_nr,CalculationExtrasID) " +
    "VALUES(" + DataHelper.GetParameterName("SkjemaNr") + "," + DataHelper.GetParameterName("BerTillNavn") + "," + DataHelper.GetParameterName("KategoriNr") + "," +
    DataHelper.GetParameterName("BerTillParam1") + "," + DataHelper.GetParameterName("BerTillParam2") + "," + DataHelper.GetParameterName("BerTillParam3") + "," + DataHelper.GetParameterName("BerTillParam4") + "," +
    DataHelper.GetParameterName("BerTillParam5") + "," + DataHelper.GetParameterName("BerTillFraKlokke1") + "," + DataHelper.GetParameterName("BerTillTilKlokke1") + "," +
    DataHelper.GetParameterName("BerTillFraKlokke2") + "," + DataHelper.GetParameterName("BerTillTilKlokke2") + "," + DataHelper.GetParameterName("BerTillFraKlokke3") + "," + DataHelper.GetParameterName("BerTillTilKlokke3") + "," +
    DataHelper.GetParameterName("BerTillFraKlokke4") + "," + DataHelper.GetParameterName("BerTillTilKlokke4") + "," + DataHelper.GetParameterName("BerTillFraKlokke5") + "," + DataHelper.GetParameterName("BerTillTilKlokke5") + "," +
    DataHelper.GetParameterName("BerTillTyperNr") + "," + DataHelper.GetParameterName("BerTillDagnr1") + "," + DataHelper.GetParameterName("BerTillDagnr2") + "," + DataHelper.GetParameterName("BerTillDagnr3") + "," +
    DataHelper.GetParameterName("BerTillDagnr4") + "," + DataHelper.GetParameterName("BerTillDagnr5") + "," + DataHelper.GetParameterName("KategoriReduser") + "," + DataHelper.GetParameterName("BerTillAlle") + "," +
    DataHelper.GetParameterName("BerTillDagtype") + "," + DataHelper.GetParameterName("BerTillMandag") + "," + DataHelper.GetParameterName("BerTillTirsdag") + "," + DataHelper.GetParameterName("BerTillOnsdag") + "," +
    DataHelper.GetParameterName("BerTillTorsdag") + "," + DataHelper.GetParameterName("BerTillFredag") + "," + DataHelper.GetParameterName("BerTillLordag") + "," + DataHelper.GetParameterName("BerTillSondag") + "," +
    DataHelper.GetParameterName("ErstattKategoriNr") + "," + DataHelper.GetParameterName("CalculationExtrasId") + ")";
            try
            {

                // Each value goes through a helper chosen by its kind: the name through
                // EmptyString2Null, the five parameters through DoubleMinToDBNull, the five
                // from/to clock pairs through EmptyDateTime2Null, and all remaining integer
                // fields, CalculationExtrasId included, through IntMin2inull. SkjemaNr alone is
                // bound as given, so whatever the cargo holds is written to skjema_nr.
                IDataParameter[] dataParameterArray = new IDataParameter[]
			        {
    		            DataHelper.GetParameter("SkjemaNr", calculationExtraCargo.SkjemaNr),
                        DataHelper.GetParameter("BerTillNavn", DataHelper.EmptyString2Null(calculationExtraCargo.BerTillNavn)),
                        DataHelper.GetParameter("KategoriNr", DataHelper.IntMin2inull(calculationExtraCargo.KategoriNr)),
                        DataHelper.GetParameter("BerTillParam1", DataHelper.DoubleMinToDBNull(calculationExtraCargo.BerTillParam1)),
                        DataHelper.GetParameter("BerTillParam2", DataHelper.DoubleMinToDBNull(calculationExtraCargo.BerTillParam2)),
                        DataHelper.GetParameter("BerTillParam3", DataHelper.DoubleMinToDBNull(calculationExtraCargo.BerTillParam3)),
                        DataHelper.GetParameter("BerTillParam4", DataHelper.DoubleMinToDBNull(calculationExtraCargo.BerTillParam4)),
                        DataHelper.GetParameter("BerTillParam5", DataHelper.DoubleMinToDBNull(calculationExtraCargo.BerTillParam5)),
                        DataHelper.GetParameter("BerTillFraKlokke1", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillFraKlokke1)),
                        DataHelper.GetParameter("BerTillTilKlokke1", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillTilKlokke1)),
                        DataHelper.GetParameter("BerTillFraKlokke2", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillFraKlokke2)),
                        DataHelper.GetParameter("BerTillTilKlokke2", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillTilKlokke2)),
                        DataHelper.GetParameter("BerTillFraKlokke3", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillFraKlokke3)),
                        DataHelper.GetParameter("BerTillTilKlokke3", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillTilKlokke3)),
                        DataHelper.GetParameter("BerTillFraKlokke4", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillFraKlokke4)),
                        DataHelper.GetParameter("BerTillTilKlokke4", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillTilKlokke4)),
                        DataHelper.GetParameter("BerTillFraKlokke5", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillFraKlokke5)),
                        DataHelper.GetParameter("BerTillTilKlokke5", DataHelper.EmptyDateTime2Null(calculationExtraCargo.BerTillTilKlokke5)),
                        DataHelper.GetParameter("BerTillTyperNr", DataHelper.IntMin2inull(calculationExtraCargo.BerTillTyperNr)),
                        DataHelper.GetParameter("BerTillDagnr1", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagnr1)),
                        DataHelper.GetParameter("BerTillDagnr2", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagnr2)),
                        DataHelper.GetParameter("BerTillDagnr3", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagnr3)),
                        DataHelper.GetParameter("BerTillDagnr4", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagnr4)),
                        DataHelper.GetParameter("BerTillDagnr5", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagnr5)),
                        DataHelper.GetParameter("KategoriReduser", DataHelper.IntMin2inull(calculationExtraCargo.KategoriReduser)),
                        DataHelper.GetParameter("BerTillAlle", DataHelper.IntMin2inull(calculationExtraCargo.BerTillAlle)),
                        DataHelper.GetParameter("BerTillDagtype", DataHelper.IntMin2inull(calculationExtraCargo.BerTillDagtype)),
                        DataHelper.GetParameter("BerTillMandag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillMandag)),
                        DataHelper.GetParameter("BerTillTirsdag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillTirsdag)),
                        DataHelper.GetParameter("BerTillOnsdag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillOnsdag)),
                        DataHelper.GetParameter("BerTillTorsdag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillTorsdag)),
                        DataHelper.GetParameter("BerTillFredag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillFredag)),
                        DataHelper.GetParameter("BerTillLordag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillLordag)),
                        DataHelper.GetParameter("BerTillSondag", DataHelper.IntMin2inull(calculationExtraCargo.BerTillSondag)),
                        DataHelper.GetParameter("ErstattKategoriNr", DataHelper.IntMin2inull(calculationExtraCargo.ErstattKategoriNr)),
                        DataHelper.GetParameter("CalculationExtrasId", DataHelper.IntMin2inull(calculationExtraCargo.CalculationExtrasId))
                    };
                // This is the same branch as in the delete: the insert runs standalone when
                // transaction is null and is enlisted in the transaction otherwise, which lets a
                // caller group it with other writes.
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, dataParameterArray);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql, dataParameterArray);
                }
            }
            finally
            {
                // An insert that violates a constraint surfaces as an exception from
                // ExecuteReader; the reader is then still null, and this check skips the close.
                if (null != dataReader)
                    dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns true when some other calculation form already uses name. Rows whose skjema_nr
        /// equals id are excluded from the count, so a form can keep its own name. Example:
        /// renaming form 5 to "Night" while form 7 is called "Night" counts 1 and returns true; if
        /// only form 5 has that name, the count is 0 and the result is false. For a form not yet
        /// stored, an id that matches no row makes every form with that name count.
        /// </summary>
        public bool CheckIfCalculationFormNameExist(int id, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(id, name, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The array lists name and then id, the same order in which their placeholders appear
            // in the text below.
            IDataParameter[] dataParameterArray = new IDataParameter[]
			        {
                        DataHelper.GetParameter("name", name),
                        DataHelper.GetParameter("id", id)
                    };
            // The database, not C#, compares skjema_navn with the parameter, so case and
            // trailing-space handling follow the database's collation rather than C# string rules.
            string strSql = "SELECT COUNT(*) FROM beregningsskjema WHERE skjema_navn =" + DataHelper.GetParameterName("name") +
                " and skjema_nr<>" + DataHelper.GetParameterName("id");
            int result;
            // ExecuteScalar returns the single COUNT(*) value, and Convert.ToInt32 turns it into
            // an int whatever numeric type the provider uses for it.
            if (transaction == null)
            {
                result = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, strSql, dataParameterArray));
            }
            else
            {
                result = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, strSql, dataParameterArray));
            }
            // Any positive count means a clash; duplicates already in the table only raise the
            // count without changing the answer.
            bool CheckRecord = result != 0;
            Log.TraceExit(CheckRecord);
            return CheckRecord;
        }

        /// <summary>
        /// Overwrites every listed column of the beregningsskjema row whose skjema_nr equals
        /// cargo.SkjemaNr; skjema_nr itself serves only as the key and is not changed. All columns
        /// are written, so the cargo must carry the form's complete state, not just the edited
        /// values. If no row matches, nothing changes and no error is raised here, because the
        /// reader's RecordsAffected is not read.
        /// </summary>
        public void UpdateCalculationForm(BeregningsskjemaCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;

            // Several property names differ from their columns: KortSkjemaNavn goes to kort_snavn,
            // UseFixedValueForVacation to fast_ferie, NumberOfHours to ferie_verdi_timer and
            // NumberOfDays to ferie_verdi_dager. The embedded line breaks and indentation only add
            // whitespace to the SQL.
            string strSql = "update beregningsskjema set skjema_navn=" + DataHelper.GetParameterName("SkjemaNavn") + ",ber_avr_nr=" + DataHelper.GetParameterName("BerAvrNr") + ",\r\n" +
                            "                            ber_frv_nr=" + DataHelper.GetParameterName("BerFrvNr") + ",ber_fleks_nr=" + DataHelper.GetParameterName("BerFleksNr") + ",\r\n" +
                            "                            skjema_arb_lengde=" + DataHelper.GetParameterName("SkjemaArbLengde") + ",dogn_utvidelse=" + DataHelper.GetParameterName("DognUtvidelse") + ",\r\n" +
                            "                            nydag_etter=" + DataHelper.GetParameterName("NydagEtter") + ",min_maks_nr=" + DataHelper.GetParameterName("MinMaksNr") + ",\r\n" +
                            "                            dogn_utvidelse_minus=" + DataHelper.GetParameterName("DognUtvidelseMinus") + ",skal_byttes=" + DataHelper.GetParameterName("SkalByttes") + ",\r\n" +
                            "                            helligdag_verdi=" + DataHelper.GetParameterName("HelligdagVerdi") + ",bruk_ot_oppsett=" + DataHelper.GetParameterName("BrukOtOppsett") + ",\r\n" +
                            "                            kort_snavn=" + DataHelper.GetParameterName("KortSkjemaNavn") + ",pause_nr=" + DataHelper.GetParameterName("PauseNr") + ",\r\n" +
                            "                            auto_generert=" + DataHelper.GetParameterName("AutoGenerert") + ", fast_ferie=" + DataHelper.GetParameterName("UseFixedValueForVacation") + ",\r\n" +
                            "                            ferie_verdi_timer=" + DataHelper.GetParameterName("NumberOfHours") + ", ferie_verdi_dager=" + DataHelper.GetParameterName("NumberOfDays") + ",\r\n" +
                           "                            schema_type_code=" + DataHelper.GetParameterName("SchemaTypeCode") + " where skjema_nr=" + DataHelper.GetParameterName("SkjemaNr");

            try
            {

                // SkjemaArbLengde, DognUtvidelse, NydagEtter, HelligdagVerdi and NumberOfHours
                // pass through DateTime2dbDateTimeFormat; the flags SkalByttes, BrukOtOppsett and
                // UseFixedValueForVacation go through Bool2Int; NumberOfDays goes through
                // DoubleMinToDBNull. SkjemaNavn is bound as given, while only KortSkjemaNavn goes
                // through EmptyString2Null. The trailing comma after the last element is legal C#.
                IDataParameter[] dataParameterArray = new IDataParameter[] 
			        {
    		            DataHelper.GetParameter("SkjemaNavn", cargo.SkjemaNavn),
                        DataHelper.GetParameter("BerAvrNr", DataHelper.IntMin2inull(cargo.BerAvrNr)),
                        DataHelper.GetParameter("BerFrvNr", DataHelper.IntMin2inull(cargo.BerFrvNr)),
                        DataHelper.GetParameter("BerFleksNr", DataHelper.IntMin2inull(cargo.BerFleksNr)),
                        DataHelper.GetParameter("SkjemaArbLengde",DataHelper.DateTime2dbDateTimeFormat(cargo.SkjemaArbLengde)),
                        DataHelper.GetParameter("DognUtvidelse", DataHelper.DateTime2dbDateTimeFormat(cargo.DognUtvidelse)),
                        DataHelper.GetParameter("NydagEtter", DataHelper.DateTime2dbDateTimeFormat(cargo.NydagEtter)),
                        DataHelper.GetParameter("MinMaksNr", DataHelper.IntMin2inull(cargo.MinMaksNr)),
                        DataHelper.GetParameter("DognUtvidelseMinus", DataHelper.IntMin2inull(cargo.DognUtvidelseMinus)),
                        DataHelper.GetParameter("SkalByttes", DataHelper.Bool2Int(cargo.SkalByttes)),
                        DataHelper.GetParameter("HelligdagVerdi", DataHelper.DateTime2dbDateTimeFormat(cargo.HelligdagVerdi)),
                        DataHelper.GetParameter("BrukOtOppsett", DataHelper.Bool2Int(cargo.BrukOtOppsett)),
                        DataHelper.GetParameter("KortSkjemaNavn", DataHelper.EmptyString2Null(cargo.KortSkjemaNavn)),
                        DataHelper.GetParameter("PauseNr", DataHelper.IntMin2inull(cargo.PauseNr)),
                        DataHelper.GetParameter("AutoGenerert", DataHelper.IntMin2inull(cargo.AutoGenerert)),
                        DataHelper.GetParameter("UseFixedValueForVacation", DataHelper.Bool2Int(cargo.UseFixedValueForVacation)),
                        DataHelper.GetParameter("NumberOfHours",DataHelper.DateTime2dbDateTimeFormat(cargo.NumberOfHours)),
                        DataHelper.GetParameter("NumberOfDays", DataHelper.DoubleMinToDBNull(cargo.NumberOfDays)),
                        DataHelper.GetParameter("SchemaTypeCode", DataHelper.EmptyString2Null(cargo.SchemaTypeCode)),
                        DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                    };
                // The update runs standalone or within the caller's transaction as in the other
                // writers. If a caller passes one transaction to this update and to the extras
                // calls, a failure in any of them can be rolled back together.
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, dataParameterArray);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql, dataParameterArray);
                }
            }
            finally
            {
                // The reader only serves to execute the update and is closed unread.
                if (null != dataReader)
                    dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts a new beregningsskjema row and returns the value ExecuteNonQuery reports.
        /// skjema_nr is not generated here but taken from cargo.SkjemaNr. The insert writes the
        /// same columns UpdateCalculationForm sets, plus skjema_nr, using the same helper
        /// conversions. Keeping the two statements in step avoids a column that the insert writes
        /// but the update never changes, or the reverse.
        /// </summary>
        public int NewCalculationForm(BeregningsskjemaCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The parameters follow the column order of the insert below and start with SkjemaNr;
            // the update binds SkjemaNr last because there it belongs to the WHERE clause.
            IDataParameter[] dataParameterArray = new IDataParameter[]
			        {
    		            DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                        DataHelper.GetParameter("SkjemaNavn", cargo.SkjemaNavn),
                        DataHelper.GetParameter("BerAvrNr", DataHelper.IntMin2inull(cargo.BerAvrNr)),
                        DataHelper.GetParameter("BerFrvNr", DataHelper.IntMin2inull(cargo.BerFrvNr)),
                        DataHelper.GetParameter("BerFleksNr", DataHelper.IntMin2inull(cargo.BerFleksNr)),
                        DataHelper.GetParameter("SkjemaArbLengde",DataHelper.DateTime2dbDateTimeFormat(cargo.SkjemaArbLengde)),
                        DataHelper.GetParameter("DognUtvidelse", DataHelper.DateTime2dbDateTimeFormat(cargo.DognUtvidelse)),
                        DataHelper.GetParameter("NydagEtter", DataHelper.DateTime2dbDateTimeFormat(cargo.NydagEtter)),
                        DataHelper.GetParameter("MinMaksNr", DataHelper.IntMin2inull(cargo.MinMaksNr)),
                        DataHelper.GetParameter("DognUtvidelseMinus", DataHelper.IntMin2inull(cargo.DognUtvidelseMinus)),
                        DataHelper.GetParameter("SkalByttes", DataHelper.Bool2Int(cargo.SkalByttes)),
                        DataHelper.GetParameter("HelligdagVerdi", DataHelper.DateTime2dbDateTimeFormat(cargo.HelligdagVerdi)),
                        DataHelper.GetParameter("BrukOtOppsett", DataHelper.Bool2Int(cargo.BrukOtOppsett)),
                        DataHelper.GetParameter("KortSkjemaNavn", DataHelper.EmptyString2Null(cargo.KortSkjemaNavn)),
                        DataHelper.GetParameter("PauseNr", DataHelper.IntMin2inull(cargo.PauseNr)),
                        DataHelper.GetParameter("AutoGenerert", DataHelper.IntMin2inull(cargo.AutoGenerert)),
                        DataHelper.GetParameter("UseFixedValueForVacation", DataHelper.Bool2Int(cargo.UseFixedValueForVacation)),
                        DataHelper.GetParameter("NumberOfHours",DataHelper.DateTime2dbDateTimeFormat(cargo.NumberOfHours)),
                        DataHelper.GetParameter("NumberOfDays", DataHelper.DoubleMinToDBNull(cargo.NumberOfDays)),
                        DataHelper.GetParameter("SchemaTypeCode", DataHelper.EmptyString2Null(cargo.SchemaTypeCode))
                    };
            // The column list and the placeholders are in matching order; the \r\n and indentation
            // inside the literal only add whitespace to the SQL.
            string strSql = "insert into beregningsskjema(skjema_nr,skjema_navn,ber_avr_nr,ber_frv_nr,ber_fleks_nr,skjema_arb_lengde,dogn_utvidelse,\r\n" +
                            "                            nydag_etter,min_maks_nr,dogn_utvidelse_minus,skal_byttes,helligdag_verdi,bruk_ot_oppsett,kort_snavn,pause_nr,auto_generert,\r\n" +
                            "                            fast_ferie,ferie_verdi_timer,ferie_verdi_dager,schema_type_code) values (\r\n" +
                            "                            " + DataHelper.GetParameterName("SkjemaNr") + "," + DataHelper.GetParameterName("SkjemaNavn") + "," + DataHelper.GetParameterName("BerAvrNr") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("BerFrvNr") + "," + DataHelper.GetParameterName("BerFleksNr") + "," + DataHelper.GetParameterName("SkjemaArbLengde") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("DognUtvidelse") + "," + DataHelper.GetParameterName("NydagEtter") + "," + DataHelper.GetParameterName("MinMaksNr") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("DognUtvidelseMinus") + "," + DataHelper.GetParameterName("SkalByttes") + "," + DataHelper.GetParameterName("HelligdagVerdi") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("BrukOtOppsett") + "," + DataHelper.GetParameterName("KortSkjemaNavn") + "," + DataHelper.GetParameterName("PauseNr") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("AutoGenerert") + "," + DataHelper.GetParameterName("UseFixedValueForVacation") + "," + DataHelper.GetParameterName("NumberOfHours") + ",\r\n" +
                            "                            " + DataHelper.GetParameterName("NumberOfDays") + "," + DataHelper.GetParameterName("SchemaTypeCode") + ")";


            int result;
            // Unlike the writers that open a reader, this path uses ExecuteNonQuery and keeps its
            // result, which is logged and returned unchanged. Nothing here checks that result, so
            // a caller has to inspect it or rely on the exception a failed statement raises.
            if (transaction == null)
            {
                result = dataHelper.ExecuteNonQuery(CommandType.Text, strSql, dataParameterArray);
            }
            else
            {
                result = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSql, dataParameterArray);
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Deletes the beregningsskjema row with the given skjema_nr and returns the count taken
        /// from the reader's RecordsAffected, for example 1 when one row matches and 0 when none
        /// does. The statement names only beregningsskjema; rows in ber_tillegg or
        /// ber_skjema_avrunding are not part of it.
        /// </summary>
        public int DeleteCalculationForm(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;

            int recordsAffected;

            // The lowercase parameter name skjemaNr only has to match the GetParameter call below,
            // not the names used in the other methods.
            string strSql = "Delete from beregningsskjema where skjema_nr=" + DataHelper.GetParameterName("skjemaNr");
            try
            {
                IDataParameter[] dataParameterArray = new IDataParameter[] 
			        {
    		            DataHelper.GetParameter("skjemaNr", skjemaNr)
                    };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, strSql, dataParameterArray);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, strSql, dataParameterArray);
                }

                // RecordsAffected is read while the reader is still open, before the finally block
                // closes it.
                recordsAffected = dataReader.RecordsAffected;
            }
            finally
            {
                if (null != dataReader)
                    dataReader.Close();
            }
            Log.TraceExit(recordsAffected);
            // A returned zero lets the caller tell a form that did not exist from one that was
            // deleted, without relying on an exception.
            return recordsAffected;
        }

        /// <summary>
        /// Inserts one rounding rule into ber_skjema_avrunding for form cargo.SkjemaNr and, like
        /// NewCalculationForm, returns the value ExecuteNonQuery reports.
        /// </summary>
        public int AddCalculationRounding(CalculationRoundingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // SkjemaNr, FraTid, TypeTid and BsaDagNr are bound as given; TilTid and AvrundetTid
            // pass through DateTime2dbDateTimeFormat, and the two day numbers pass through
            // IntMin2inull.
            IDataParameter[] dataParameterArray = new IDataParameter[]
			        {
    		            DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                        DataHelper.GetParameter("FraTid", cargo.FraTid),
                        DataHelper.GetParameter("TilTid", DataHelper.DateTime2dbDateTimeFormat(cargo.TilTid)),
                        DataHelper.GetParameter("AvrundetTid", DataHelper.DateTime2dbDateTimeFormat(cargo.AvrundetTid)),
                        DataHelper.GetParameter("TypeTid", cargo.TypeTid),
                        DataHelper.GetParameter("BsaDagNr", cargo.BsaDagNr),
                        DataHelper.GetParameter("FratidDagnr", DataHelper.IntMin2inull(cargo.FratidDagnr)),
                        DataHelper.GetParameter("TiltidDagnr", DataHelper.IntMin2inull(cargo.TiltidDagnr))
                    };
            // The empty string literals at the start of each line only join the pieces; the
            // resulting SQL lists columns and placeholders in the same order.
            string strSql = "insert into ber_skjema_avrunding(skjema_nr,fra_tid,til_tid,avrundet_tid,type_tid,bsa_dag_nr,fratid_dagnr,tiltid_dagnr) values (" +
                            "" + DataHelper.GetParameterName("SkjemaNr") + "," + DataHelper.GetParameterName("FraTid") + "," + DataHelper.GetParameterName("TilTid") + "," +
                            "" + DataHelper.GetParameterName("AvrundetTid") + "," + DataHelper.GetParameterName("TypeTid") + "," + DataHelper.GetParameterName("BsaDagNr") + "," +
                            "" + DataHelper.GetParameterName("FratidDagnr") + "," + DataHelper.GetParameterName("TiltidDagnr") + ")";


            int result;
            // Each rounding rule is a separate call, so several rules for one form succeed or fail
            // together only when they share a transaction.
            if (transaction == null)
            {
                result = dataHelper.ExecuteNonQuery(CommandType.Text, strSql, dataParameterArray);
            }
            else
            {
                result = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSql, dataParameterArray);
            }
            Log.TraceExit(result);
            // The returned value is logged and passed back unchanged.
            return result;
        }
    }
}
