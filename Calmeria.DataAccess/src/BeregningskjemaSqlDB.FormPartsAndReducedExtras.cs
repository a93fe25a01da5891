/*
 * Reads and writes rows of the calculation-scheme tables: rounding, zone categories, static rows,
 * calculation times, reduced extras (reduser_tillegg) and CalculationExtras. Each method gets an
 * IDataHelper, builds SQL text (mostly with named parameters from DataHelper) and runs it either
 * on its own or inside the caller's ITransactionHelper when one is passed. Deletes run through
 * ExecuteReader and report the reader's RecordsAffected. Inserts report ExecuteNonQuery's count or
 * a new identity. List methods walk a reader through a column-mapping reader into cargo objects or
 * nested dictionaries, and close the reader in a finally block.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Calmeria.DataAccess
{
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Removes every ber_skjema_avrunding row for the given scheme number and returns the
        /// number of rows the database reports as deleted. A null transaction runs the statement by
        /// itself. Otherwise the statement joins the caller's transaction, so it commits or rolls
        /// back with the caller's other work.
        /// </summary>
        public int DeleteCalculationRounding(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);
            // A data helper is fetched per call. No helper, reader or command is kept between
            // methods of this class.
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            int RecordsAffected;
            // The placeholder name passed to GetParameterName must be the same string as the one
            // passed to GetParameter below, or the command carries an unbound placeholder.
            string sql = "Delete from ber_skjema_avrunding where skjema_nr="
                + DataHelper.GetParameterName("skjemaNr");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("skjemaNr", skjemaNr)};
                // The two ExecuteReader overloads differ only in whether the transaction is
                // passed. The same null check appears in every method here.
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

                // For a DELETE the reader returns no rows, so only RecordsAffected is used. Zero
                // means the scheme had no rounding rows, and that is returned as a normal result
                // rather than treated as an error.
                RecordsAffected = reader.RecordsAffected;
            }
            finally
            {
                // The reader stays null when ExecuteReader throws, hence the null check. Any
                // exception still propagates after the close.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(RecordsAffected);
            return RecordsAffected;
        }

        /// <summary>
        /// Inserts one ber_sone_kategorier row built from the cargo and returns ExecuteNonQuery's
        /// affected-row count.
        /// </summary>
        public int AddCalculationZone(CalculationZoneCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // SkTillTypeNr and ErstattKategoriNr pass through IntMin2inull before binding. All
            // other fields are bound exactly as the cargo holds them.
            IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                    DataHelper.GetParameter("SkTidssoneNr", cargo.SkTidssoneNr),
                    DataHelper.GetParameter("SkKategori", cargo.SkKategori),
                    DataHelper.GetParameter("SkTillTypeNr",DataHelper.IntMin2inull(cargo.SkTillTypeNr)),
                    DataHelper.GetParameter("SkDagNr", cargo.SkDagNr),
                    DataHelper.GetParameter("SkDagtype",cargo.SkDagtype),
                    DataHelper.GetParameter("SkMandag",cargo.SkMandag),
                    DataHelper.GetParameter("SkTirsdag",cargo.SkTirsdag),
                    DataHelper.GetParameter("SkOnsdag",cargo.SkOnsdag),
                    DataHelper.GetParameter("SkTorsdag",cargo.SkTorsdag),
                    DataHelper.GetParameter("SkFredag",cargo.SkFredag),
                    DataHelper.GetParameter("SkLordag",cargo.SkLordag),
                    DataHelper.GetParameter("SkSondag",cargo.SkSondag),
                    DataHelper.GetParameter("ErstattKategoriNr",DataHelper.IntMin2inull(cargo.ErstattKategoriNr))};
            // Columns and VALUES are matched by position: the fourteen columns line up with the
            // fourteen parameter names below in the same order. A new column must be added at the
            // same position in both lists, with a matching GetParameter entry above.
            string sql = "insert into ber_sone_kategorier(skjema_nr,sk_tidssone_nr,sk_kategori,sk_till_type_nr,sk_dag_nr,sk_dagtype,sk_mandag,sk_tirsdag,sk_onsdag,sk_torsdag,sk_fredag,sk_lordag,sk_sondag,erstatt_kategori_nr) values ("
                + DataHelper.GetParameterName("SkjemaNr")
                + "," + DataHelper.GetParameterName("SkTidssoneNr")
                + "," + DataHelper.GetParameterName("SkKategori")
                + "," + DataHelper.GetParameterName("SkTillTypeNr")
                + "," + DataHelper.GetParameterName("SkDagNr")
                + "," + DataHelper.GetParameterName("SkDagtype")
                + "," + DataHelper.GetParameterName("SkMandag")
                + "," + DataHelper.GetParameterName("SkTirsdag")
                + "," + DataHelper.GetParameterName("SkOnsdag")
                + "," + DataHelper.GetParameterName("SkTorsdag")
                + "," + DataHelper.GetParameterName("SkFredag")
                + "," + DataHelper.GetParameterName("SkLordag")
                + "," + DataHelper.GetParameterName("SkSondag")
                + "," + DataHelper.GetParameterName("ErstattKategoriNr")
                + ")";
            int retVal;
            if (transaction == null)
                retVal = dh.ExecuteNonQuery(
                    CommandType.Text,
                    sql,
                    parameters);
            else
                retVal = dh.ExecuteNonQuery(transaction,
                    CommandType.Text,
                    sql,
                    parameters);
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Same pattern as DeleteCalculationRounding, but against ber_sone_kategorier. The argument
        /// is called schemeNr while the SQL parameter is still named skjemaNr, which is fine
        /// because both helper calls use that same string.
        /// </summary>
        public int DeleteCalculationZone(int schemeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemeNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            int retVal;
            string sql = "Delete from ber_sone_kategorier where skjema_nr="
                + DataHelper.GetParameterName("skjemaNr");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("skjemaNr", schemeNr)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

               // Returns the number of zone-category rows removed, or zero when the scheme had
               // none.
               retVal = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }
        /// <summary>
        /// Clears every reference to the given scheme in ansatt_dato's two corrected-scheme
        /// columns. The rows themselves are kept. No row count is returned.
        /// </summary>
        [LogAttribute]
        public void SetCorrectedSchemesInAnsattDatoToNull(int schemeNr, ITransactionHelper transaction)
        {
            // Two separate UPDATEs null only the column that holds the scheme. Example: a row with
            // ansatt_dato_korr_mskjema 7 and ansatt_dato_korr_pskjema 9, cleared for scheme 7,
            // ends with mskjema NULL and pskjema still 9.
            DapperHelper.Execute("UPDATE ansatt_dato SET ansatt_dato_korr_mskjema = NULL " +
                                 "WHERE ansatt_dato_korr_mskjema = " + DataHelper.GetParameterName("schemeNr"),
                                 new { schemeNr }, transaction);

            // Runs with the same transaction object as the first update, so when a transaction is
            // given both clears commit or roll back together.
            DapperHelper.Execute("UPDATE ansatt_dato SET ansatt_dato_korr_pskjema = NULL " +
                                 "WHERE ansatt_dato_korr_pskjema = " + DataHelper.GetParameterName("schemeNr"),
                                 new { schemeNr }, transaction);
        }

        /// <summary>
        /// Inserts one ber_skjema_statisk row from the cargo and returns the affected-row count.
        /// </summary>
        public int AddCalculationStatic(CalculationStaticCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // FraKlokke and DagNummer are bound as given. TilKlokke goes through
            // DateTime2dbDateTimeFormat, and the remaining numeric fields go through IntMin2inull.
            IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                    DataHelper.GetParameter("FraKlokke", cargo.FraKlokke),
                    DataHelper.GetParameter("BerTidsTypeNr",DataHelper.IntMin2inull(cargo.BerTidsTypeNr)),
                    DataHelper.GetParameter("TilKlokke",DataHelper.DateTime2dbDateTimeFormat(cargo.TilKlokke)),
                    DataHelper.GetParameter("SoneNr", DataHelper.IntMin2inull(cargo.SoneNr)),
                    DataHelper.GetParameter("FravaerSone", DataHelper.IntMin2inull(cargo.FravaerSone)),
                    DataHelper.GetParameter("StartDag",DataHelper.IntMin2inull(cargo.StartDag)),
                    DataHelper.GetParameter("SluttDag",DataHelper.IntMin2inull(cargo.SluttDag)),
                    DataHelper.GetParameter("KaregoriNr",DataHelper.IntMin2inull(cargo.KaregoriNr)),
                    DataHelper.GetParameter("DagNummer", cargo.DagNummer),
                    DataHelper.GetParameter("FleksSoneLor", DataHelper.IntMin2inull(cargo.FleksSoneLor))
                    };
            // Eleven columns matched by position to eleven parameter names. The column and
            // parameter KaregoriNr/karegori_nr are spelled this way in both places and must stay
            // in step.
            string sql = "insert into ber_skjema_statisk(skjema_nr,fra_klokke,ber_tids_type_nr,til_klokke,sone_nr,fravaer_sone,start_dag,slutt_dag,karegori_nr,dag_nummer,fleks_sone_lor) values ("
                + DataHelper.GetParameterName("SkjemaNr")
                + "," + DataHelper.GetParameterName("FraKlokke")
                + "," + DataHelper.GetParameterName("BerTidsTypeNr")
                + "," + DataHelper.GetParameterName("TilKlokke")
                + "," + DataHelper.GetParameterName("SoneNr")
                + "," + DataHelper.GetParameterName("FravaerSone")
                + "," + DataHelper.GetParameterName("StartDag")
                + "," + DataHelper.GetParameterName("SluttDag")
                + "," + DataHelper.GetParameterName("KaregoriNr")
                + "," + DataHelper.GetParameterName("DagNummer")
                + "," + DataHelper.GetParameterName("FleksSoneLor")
                + ")";
            // Holds ExecuteNonQuery's result, which ADO.NET reports as the rows inserted by this
            // statement.
            int retVal;
            if (transaction == null)
                retVal = dh.ExecuteNonQuery(
                    CommandType.Text,
                    sql,
                    parameters);
            else
                retVal = dh.ExecuteNonQuery(transaction,
                    CommandType.Text,
                    sql,
                    parameters);
            Log.TraceExit(retVal);
            return retVal;

        }

        /// <summary>
        /// Removes every ber_skjema_statisk row for the scheme and returns the reported count. It
        /// follows the same reader-based delete pattern as the other Delete methods.
        /// </summary>
        public int DeleteCalculationStatic(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            int RecordsAffected;
            string sql = "Delete from ber_skjema_statisk where skjema_nr="
                + DataHelper.GetParameterName("skjemaNr");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("skjemaNr", skjemaNr)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

                // RecordsAffected is taken before the reader is closed in finally.
                RecordsAffected = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(RecordsAffected);
            return RecordsAffected;
        }

        /// <summary>
        /// Inserts one ber_tider row and returns the affected-row count. The name passes through
        /// EmptyString2Null and both rounding times through DateTime2dbDateTimeFormat; the other
        /// fields are bound as given.
        /// </summary>
        public int AddCalculationTime(CalculationTimesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("SchemaNr", cargo.SchemaNr),
                    DataHelper.GetParameter("CalculationTimeFromTime",cargo.CalculationTimeFromTime),
                    DataHelper.GetParameter("TimeTypeNr", cargo.TimeTypeNr),
                    DataHelper.GetParameter("CalculationTimeDayNumber", cargo.CalculationTimeDayNumber),
                    DataHelper.GetParameter("CategoryNr", cargo.CategoryNr),
                    DataHelper.GetParameter("CalculationTimesName", DataHelper.EmptyString2Null(cargo.CalculationTimesName)),
                    DataHelper.GetParameter("CalculationRoundingBefore", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationRoundingBefore)),
                    DataHelper.GetParameter("CalculationRoundingAfter", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationRoundingAfter))
                    };
            // Eight columns matched by position to the eight parameter names that follow.
            string sql = "insert into ber_tider(skjema_nr,ber_tider_fra_klokke,ber_tids_typer_nr,ber_tider_dag_nr,kategori_nr,ber_tider_navn,ber_tider_avrund_for,ber_tider_avrund_etter) values ("
                + DataHelper.GetParameterName("SchemaNr")
                + "," + DataHelper.GetParameterName("CalculationTimeFromTime")
                + "," + DataHelper.GetParameterName("TimeTypeNr")
                + "," + DataHelper.GetParameterName("CalculationTimeDayNumber")
                + "," + DataHelper.GetParameterName("CategoryNr")
                + "," + DataHelper.GetParameterName("CalculationTimesName")
                + "," + DataHelper.GetParameterName("CalculationRoundingBefore")
                + "," + DataHelper.GetParameterName("CalculationRoundingAfter")
                + ")";
            int retVal;
            if (transaction == null)
                retVal = dh.ExecuteNonQuery(
                    CommandType.Text,
                    sql,
                    parameters);
            else
                retVal = dh.ExecuteNonQuery(transaction,
                    CommandType.Text,
                    sql,
                    parameters);

            Log.TraceExit(retVal);
            return retVal;
        }
        /// <summary>
        /// Returns the reduction categories stored for one extra name in one scheme, one entry per
        /// matching reduser_tillegg row, or an empty list when nothing matches.
        /// </summary>
        public List<int> ListReducedExtraReductionCategoryListe(int skjemaNr, string extraName, ITransactionHelper transaction)
        {

            Log.TraceEntry(skjemaNr, extraName, transaction);
            var reducedExtraCategoryList = new List<int>();
                IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // Aliasing reduksjonskategori as Id and ber_till_navn as Navn lets the generic
            // IdOgNavnReader map the columns. Only Id is read, so the list holds category numbers,
            // not reduser_tillegg_id values.
            string sql =
                "SELECT reduksjonskategori Id,ber_till_navn Navn from reduser_tillegg WHERE ber_till_navn = "
                + DataHelper.GetParameterName("extraName")
                +" and skjema_nr=" + DataHelper.GetParameterName("skjemaNr");
            try
            {
                // Both the name and the scheme number are bound as parameters, so neither value is
                // placed in the SQL text.
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("extraName",extraName),
                    DataHelper.GetParameter("skjemaNr",skjemaNr)};

                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

                // The mapper is created once, before the loop, and read for the current row after
                // each Read.
                var map = new IdOgNavnReader(reader);
                while (reader.Read())
                {
                    // Duplicate categories are added again, not merged. Example: two rows with
                    // category 4 give a list of [4, 4].
                    reducedExtraCategoryList.Add(map.Id);

                }
            }
            catch (Exception e)
            {
                // Any exception, whether from the database or from mapping a row, is replaced by a
                // CouldNotFetchDataException that carries the original exception and a resource
                // key name.
                var ex = new CouldNotFetchDataException("Feil oppsto under henting av ReducedExtra", e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(reducedExtraCategoryList);
            return reducedExtraCategoryList;
        }

        /// <summary>
        /// Loads reduction categories for several schemes in one query and groups them as scheme
        /// number → extra name → list of categories. Schemes with no reduser_tillegg rows get no
        /// key.
        /// </summary>
        public Dictionary<int,Dictionary<string,List<int>>> ListReducedExtraReductionCategoryListForSchemas(IEnumerable<int> schemas,ITransactionHelper transaction)
        {

            Log.TraceEntry(new { schemas, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            var result = new Dictionary<int, Dictionary<string, List<int>>>();
            // The IN list is expanded by SQLHelper.ExpandInClause into the SQL text itself, so
            // this query binds no parameters.
            string where = " WHERE " + Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("skjema_nr IN({0})", schemas);
            // ORDER BY is not needed for the grouping. It fixes the order in which the lists fill,
            // and within one scheme and name, categories appear in the order the database returns
            // them.
            string sql = string.Format("SELECT reduser_tillegg_id, " +
                                        "skjema_nr, " +
                                        "ber_till_navn, " +
                                        "reduksjonskategori " +
                                        "from reduser_tillegg {0} " +
                                        "order by skjema_nr, ber_till_navn ",where);
            try
            {
                // Both overloads are called without a parameter array because nothing is bound.
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql);

                // ReducedExtraReader exposes the four selected columns of the current row by name.
                var map = new ReducedExtraReader(reader);
                while (reader.Read())
                {
                    var cargo = new ReducedExtraCargo(map.ReduserTilleggId, map.SkjemaNr, map.BerTillNavn, map.Reduksjonskategori);

                    // Outer and inner dictionaries are created lazily. Example: rows (5,"A",1),
                    // (5,"A",2), (5,"B",3) produce {5: {"A": [1, 2], "B": [3]}}.
                    if (!result.ContainsKey(cargo.SkjemaNr))
                    {
                        result.Add(cargo.SkjemaNr, new Dictionary<string, List<int>>());
                    }
                    // Name keys use the default string comparer, so names differing only in case
                    // become separate entries.
                    if (!result[cargo.SkjemaNr].ContainsKey(cargo.BerTillNavn))
                    {
                        result[cargo.SkjemaNr].Add(cargo.BerTillNavn,new List<int>());
                    }
                    result[cargo.SkjemaNr][cargo.BerTillNavn].Add(cargo.Reduksjonskategori);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the reduser_tillegg rows with the given extra name whose scheme number is in the
        /// list, keyed by reduser_tillegg_id.
        /// </summary>
        public GeneriskIdOgCargoListe<long, ReducedExtraCargo> ListReduserTillegg(
            string calculationExtraName,List<int> skjemaNr, ITransactionHelper transaction)
        {

            Log.TraceEntry(calculationExtraName, skjemaNr, transaction);
            var reducedExtraMap = new Dictionary<long, ReducedExtraCargo>();
            GeneriskIdOgCargoListe<long, ReducedExtraCargo> retVal;
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The scheme numbers are expanded into the SQL text, while the extra name is bound as
            // a parameter below.
            string where = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("skjema_nr IN({0})", skjemaNr);
            // The IN condition is wrapped in parentheses, so it is combined as one term with the
            // name condition by AND.
            string sql = string.Format("SELECT * FROM reduser_tillegg WHERE ber_till_navn="
                    + DataHelper.GetParameterName("calculationExtraName") + " AND ({0})", where);

            try
            {

                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("calculationExtraName", calculationExtraName)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);
               
                var map = new ReducedExtraReader(reader);
                while (reader.Read())
                {
                    var cargo = new ReducedExtraCargo(map.ReduserTilleggId,map.SkjemaNr, map.BerTillNavn, map.Reduksjonskategori);
                    // Dictionary.Add throws ArgumentException if the same id is read twice. That
                    // exception is not a DbException, so it passes through the catch below
                    // unwrapped.
                    reducedExtraMap.Add(cargo.ReduserTilleggId, cargo);

                }

                retVal = new GeneriskIdOgCargoListe<long, ReducedExtraCargo>(reducedExtraMap, false);

            }
            catch (DbException e)
            {
                // Only DbException is translated into CouldNotFetchDataException, with the same
                // resource key as the single-scheme lookup. Other failures propagate as they are.
                var ex = new CouldNotFetchDataException("Feil oppsto under henting av Reduser_Tillegg", e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // Logs the dictionary that the returned wrapper was built from.
            Log.TraceExit(reducedExtraMap);
            return retVal;
        }

        /// <summary>
        /// Returns every reduser_tillegg row in the table, unfiltered and in whatever order the
        /// database returns them. An empty table gives an empty list.
        /// </summary>
        public List<ReducedExtraCargo> GetReducedExtraList(ITransactionHelper transaction)
        {

            Log.TraceEntry(new { transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            List<ReducedExtraCargo> retVal = new List<ReducedExtraCargo>();
            // Selects exactly the four columns that ReducedExtraReader reads.
            string sql = "SELECT reduser_tillegg_id, skjema_nr, ber_till_navn, reduksjonskategori FROM reduser_tillegg";
            try
            {
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql);
                ReducedExtraReader dr = new ReducedExtraReader(reader);
                while (reader.Read())
                {
                    ReducedExtraCargo cargo = new ReducedExtraCargo(dr.ReduserTilleggId, dr.SkjemaNr, dr.BerTillNavn, dr.Reduksjonskategori);
                    retVal.Add(cargo);
                }

            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts one reduser_tillegg row and returns the identity value the database assigned to
        /// it. The cargo's own id is not sent.
        /// </summary>
        public int NewReducedExtra(ReducedExtraCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The fourth entry is an output int of size 4. It is read back by index after
            // execution, so it must stay at position 3 of this array.
            IDataParameter[] parameters = new IDataParameter[] {
                    DataHelper.GetParameter("SkjemaNr", cargo.SkjemaNr),
                    DataHelper.GetParameter("BerTillNavn", cargo.BerTillNavn),
                    DataHelper.GetParameter("Reduksjonskategori",cargo.Reduksjonskategori),
                    DataHelper.GetParameter("output",GeneralDbType.Int,4,ParameterDirection.Output)
                    };
            // The INSERT and the assignment run as one batch. SCOPE_IDENTITY returns the last
            // identity generated in the current scope, so the value belongs to this insert and not
            // to one made by a trigger.
            string sql = "insert into reduser_tillegg(skjema_nr,ber_till_navn,reduksjonskategori) values ("
                + DataHelper.GetParameterName("SkjemaNr")
                + "," + DataHelper.GetParameterName("BerTillNavn")
                + "," + DataHelper.GetParameterName("Reduksjonskategori")
                + ") " +
                "SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
  
            // The affected-row count from ExecuteNonQuery is discarded. Only the output parameter
            // carries the result.
            if (transaction == null)
            {
                dh.ExecuteNonQuery(
                    CommandType.Text,
                    sql,
                    parameters);
            } else
            {
                dh.ExecuteNonQuery(transaction,
                    CommandType.Text,
                    sql,
                    parameters); 
            }

            // Reads the output value set by the batch. Example: if the new row gets id 42, the
            // method returns 42.
            var retVal = (int)parameters[3].Value;
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Removes every reduser_tillegg row of the scheme, for all extra names, and returns the
        /// reported count.
        /// </summary>
        public int DeleteReducedExtra(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            int RecordsAffected;
            string sql = "Delete from reduser_tillegg where skjema_nr="
                + DataHelper.GetParameterName("skjemaNr");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("skjemaNr", skjemaNr)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

                RecordsAffected = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(RecordsAffected);
            return RecordsAffected;
        }

        /// <summary>
        /// Removes the reduser_tillegg row with the given id and returns the reported count, which
        /// is zero when no row has that id.
        /// </summary>
        public int DeleteReducedExtraOnId(long id, ITransactionHelper transaction)
        {
            Log.TraceEntry(id, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            int RecordsAffected;
            string sql = "Delete from reduser_tillegg where reduser_tillegg_id="
                + DataHelper.GetParameterName("id");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("id", id)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);

                RecordsAffected = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(RecordsAffected);
            return RecordsAffected;
        }

        /// <summary>
        /// Removes the reduction rows named CalculationExtraNewName in every scheme that
        /// ber_tillegg links to the given CalculationExtrasID.
        /// </summary>
        public int DeleteReducedExtraByCalculationExtraId(CalculationExtrasCargo calculationExtras, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationExtras, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Example: if ber_tillegg links CalculationExtrasID 3 to schemes 10 and 12 and the new
            // name is "X", rows with skjema_nr 10 or 12 and ber_till_navn "X" are deleted. Rows of
            // scheme 11, or with another name, stay.
            string sql =
                "Delete from reduser_tillegg where skjema_nr in (Select skjema_nr from ber_tillegg where CalculationExtrasID="
                + DataHelper.GetParameterName("CalculationExtrasID") + ") and ber_till_navn=" + DataHelper.GetParameterName("CalculationExtraNewName");
            try
            {
                IDataParameter[] parameters = new IDataParameter[]{
                    DataHelper.GetParameter("CalculationExtrasID", calculationExtras.CalculationExtrasID),
                    DataHelper.GetParameter("CalculationExtraNewName",calculationExtras.CalculationExtraNewName)};
                if (transaction == null)
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql,
                        parameters);
                else
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql,
                        parameters);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // ADO.NET allows RecordsAffected to be read on a closed reader, so the count is read
            // here after the finally block. A null reader is reported as zero.
            Log.TraceExit(reader == null ? 0 : reader.RecordsAffected);
            if (reader != null)
                return reader.RecordsAffected;
            return 0;
        }

        /// <summary>
        /// Loads CalculationExtras rows keyed by CalculationExtrasID. The ids in idList limit the
        /// rows returned.
        /// </summary>
        public GeneriskIdOgCargoListe<int, CalculationExtrasCargo> ListCalculationExtraCargos(
            List<int> idList, ITransactionHelper transaction)
        {

            Log.TraceEntry(idList, transaction);
            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            var calcExtraMap = new Dictionary<int, CalculationExtrasCargo>();
            string sql = "Select * from CalculationExtras";
            GeneriskIdOgCargoListe<int, CalculationExtrasCargo> retVal;

            try
            {
                // When idList is null or empty no WHERE is added, so every row of
                // CalculationExtras is returned rather than none.
                if (idList != null && idList.Count > 0)
                {
                    // The id list is expanded into the SQL text, so neither ExecuteReader call
                    // below passes parameters.
                    var where = Calmeria.DataAccess.Felles.SQLHelper.ExpandInClause("CalculationExtrasId IN({0})", idList);
                    sql += " WHERE (" + where + ")";
                }
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(
                        CommandType.Text,
                        sql);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction,
                        CommandType.Text,
                        sql);
                }

                // The mapper reads columns from the SELECT * result for the current row after each
                // Read.
                var calculationExtrasReader = new CalculationExtrasReader(reader);

                while (reader.Read())
                {
                    // Constructor arguments are positional and must follow
                    // CalculationExtrasCargo's parameter order. A swapped pair of same-typed
                    // values, such as two times, would still compile.
                    CalculationExtrasCargo cargo = new CalculationExtrasCargo(
                        calculationExtrasReader.CalculationExtrasID,
                        calculationExtrasReader.CalculationExtraName,
                        calculationExtrasReader.CategoryNr,
                        calculationExtrasReader.CalculationExtraParam1,
                        calculationExtrasReader.CalculationExtraParam2,
                        calculationExtrasReader.CalculationExtraParam5,
                        calculationExtrasReader.CalculationExtraFromTime1,
                        calculationExtrasReader.CalculationExtraToTime1,
                        calculationExtrasReader.CalculationExtraFromTime2,
                        calculationExtrasReader.CalculationExtraToTime2,
                        calculationExtrasReader.CalculationExtraFromTime3,
                        calculationExtrasReader.CalculationExtraToTime3,
                        calculationExtrasReader.CalculationExtraFromTime4,
                        calculationExtrasReader.CalculationExtraToTime4,
                        calculationExtrasReader.CalculationExtraFromTime5,
                        calculationExtrasReader.CalculationExtraToTime5,
                        calculationExtrasReader.CalculationExtraDayNr1,
                        calculationExtrasReader.CalculationExtraDayNr2,
                        calculationExtrasReader.CalculationExtraDayNr3,
                        calculationExtrasReader.CalculationExtraDayNr4,
                        calculationExtrasReader.CalculationExtraDayNr5,
                        calculationExtrasReader.CalculationExtraAll,
                        calculationExtrasReader.CalculationExtraDayType,
                        calculationExtrasReader.CalculationExtraMonday,
                        calculationExtrasReader.CalculationExtraTuesday,
                        calculationExtrasReader.CalculationExtraWednesday,
                        calculationExtrasReader.CalculationExtraThursday,
                        calculationExtrasReader.CalculationExtraFriday,
                        calculationExtrasReader.CalculationExtraSaturday,
                        calculationExtrasReader.CalculationExtraSunday,
                        calculationExtrasReader.ReplacedCategoryNr);
                    // Dictionary.Add throws ArgumentException if an id repeats, and the exception
                    // propagates because this method has no catch.
                    calcExtraMap.Add(cargo.CalculationExtrasID, cargo);

                }

                retVal = new GeneriskIdOgCargoListe<int, CalculationExtrasCargo>(calcExtraMap, false);

            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(retVal);
            return retVal;
        }


    }
}
