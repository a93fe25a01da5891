/*
 * Queries accumulated corrected results and employee-date-job rows for cost centers and returns
 * them as cargo objects. A cost center id matches rows whose jobb_nr is its negation, which is why
 * every query filters on -jobb_nr. The single-employee lookup returns one category total and wraps
 * fetch failures in CouldNotFetchDataException. The two period mappers keep only positions from
 * position_assignments_calc for the given user and group cargos into dictionaries keyed first by
 * position, then by job number. Each query method opens its own reader, runs with or without the
 * supplied transaction, and closes the reader in a finally block.
 */
namespace Calmeria.DataAccess
{
    using Calmeria.Cargo;
    using Calmeria.Cargo.Grunndata;
    using Calmeria.Cargo.Konfigurasjon;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
	
	using Calmeria.DataAccess.Felles;

    /// <summary>
    /// Data access object for table KstedResultat
    /// </summary>
    public class KstedResultatSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One static trace logger is shared by all instances, and the methods trace through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KstedResultatSqlDB));

        /// <summary>
        /// Init new instance to DataObject
        /// </summary>
        public KstedResultatSqlDB()
            : base()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Henter akkumulert ksted resultat for ansatt sitt angitte ksted og kategori i perioden.
        /// </summary>
        /// <param name="ansattNr">Sluttbrukerens ansattnr</param>
        /// <param name="ks_id">Ksted for sluttbruker</param>
        /// <param name="kategoriNr">Kategorinr for akkumulerte resultater</param>
        public AkkumulertUtKategoriCargo HentKstedResultater(long ansattNr, long ks_id, int kategoriNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            AkkumulertUtKategoriCargo returnCargo;
            string sSql;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Sums corrected days and hours for one employee, cost center, category and date
            // range, and BETWEEN includes both end dates. With kategori_nr fixed, groups differ
            // only by kategori_navn, and no row comes back when nothing matched. Example: ks_id 42
            // selects rows with jobb_nr -42.
            sSql = @"
            SELECT sum(korrigert_resultat_dager) resultat_dager, sum(korrigert_resultat) resultat_timer, dr.kategori_nr, kategori_navn
            FROM daglig_resultat dr, kategori k
			WHERE dr.ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND -jobb_nr=" + DataHelper.GetParameterName("ks_id") + " AND dato between " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " AND dr.kategori_nr=" + DataHelper.GetParameterName("kategoriNr") + " AND dr.kategori_nr=k.kategori_nr\r\n            GROUP BY kategori_navn, dr.kategori_nr";
            try
            {
                // These parameter names must match the placeholders that GetParameterName produced
                // in the SQL above.
                IDataParameter[] parameterArray = 
				{
					DataHelper.GetParameter("ansattNr", ansattNr),
					DataHelper.GetParameter("ks_id", ks_id),
					DataHelper.GetParameter("fromDate", fromDate),
					DataHelper.GetParameter("toDate", toDate),
					DataHelper.GetParameter("kategoriNr", kategoriNr)
				};
                // A null transaction runs the query on its own. Otherwise it runs inside the
                // caller's transaction and sees that transaction's uncommitted changes.
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sSql, parameterArray);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction,CommandType.Text, sSql, parameterArray);
                }
            }
            catch (DbException e)
            {
                // Database errors and all other errors are rethrown as CouldNotFetchDataException
                // with the category number in the message, so callers handle a single exception
                // type.
                throw new CouldNotFetchDataException("Feil oppsto under henting av akkumulert ksted resultat til kategori:" + kategoriNr.ToString(), e);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av akkumulert ksted resultat til kategori:" + kategoriNr.ToString(), e);
            }
            try
            {
                AkkumulertUtKategoriReader dataReader = new AkkumulertUtKategoriReader(reader);
                // Only the first row is read. With no row, DataNotFoundException is thrown, and
                // the finally block still closes the reader.
                if (reader.Read())
                {
                    // Hours pass through Konverter100Til60deler, and days become text via
                    // double.ToString, which formats with the current culture. The category number
                    // comes from the argument, not the row.
                    returnCargo = new AkkumulertUtKategoriCargo(dataReader.KategoriNavn,
					DataHelper.Konverter100Til60deler(dataReader.ResultatTimer),
					dataReader.ResultatDager.ToString(),
					kategoriNr,
					PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
				}
                else
                {
                    throw new DataNotFoundException("Det fantes ikke akkumulerte resultater i databasen. Ansattnr = " + ansattNr.ToString());
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }


            // This is reached only when a row was found, so returnCargo is always assigned here.
            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        /// <summary>
        /// Henter akkumulerte ut kategoriresultater for alle posisjoner i perioden.
        /// </summary>
        /// <param name="costCenterIds">Ksted</param>
        /// <param name="categories">Akkumulert kategorier</param>
        public Dictionary<long, Dictionary<long, List<AkkumulertUtKategoriCargo>>> MapAccumulatedOutCategoriesForPeriod(string userId, PeriodeCargo period, IList<long> costCenterIds, KategoriOppsettListe categories, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, period, categories, transaction);

            var returnDict = new Dictionary<long, Dictionary<long, List<AkkumulertUtKategoriCargo>>>();
            // With no categories or no cost centers there is nothing to filter on, so an empty map
            // is returned before any SQL is built or run.
            if (categories.Count == 0 || costCenterIds.Count == 0)
            {
                return returnDict;
            }

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            List<IDataParameter> paramList = new List<IDataParameter>();
            // The user id parameter feeds position_assignments_calc, and the join keeps only rows
            // whose ansatt_nr appears as its position_id.
            paramList.Add(DataHelper.GetUserIdParam("userId0", userId));

            // Both IN lists are expanded by SQLHelper.ExpandInClause, one from the category
            // numbers and one from the cost center ids.
            var categoryIdClause = SQLHelper.ExpandInClause("dr.kategori_nr IN ({0})", categories.Values.Select(x => x.KategoriNr));
            var jobClause = SQLHelper.ExpandInClause("-jobb_nr IN ({0})", costCenterIds);
            // String.Format puts the job clause in {0} and the category clause in {1}. The two are
            // ANDed, so their order does not change the result. Grouping by category, position and
            // job gives one summed row per combination within the inclusive date range.
            string sSql = String.Format(@"
            SELECT sum(korrigert_resultat_dager) resultat_dager, sum(korrigert_resultat) resultat_timer, dr.kategori_nr, kategori_navn, dr.ansatt_nr AS position_id, dr.jobb_nr
            FROM daglig_resultat dr
            JOIN kategori k ON dr.kategori_nr=k.kategori_nr
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON dr.ansatt_nr = pac.position_id
			WHERE ({0}) AND
                ({1}) AND
                dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + @"
            GROUP BY kategori_navn, dr.kategori_nr, dr.ansatt_nr, dr.jobb_nr", jobClause, categoryIdClause);

            paramList.Add(DataHelper.GetParameter("FraDato", period.FraDato));
            paramList.Add(DataHelper.GetParameter("TilDato", period.TilDato));

            try
            {
                // There is no catch here, unlike HentKstedResultater, so database exceptions reach
                // the caller unwrapped.
                reader = (transaction == null)
                         ? dataHelper.ExecuteReader(CommandType.Text, sSql, paramList.ToArray())
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sSql, paramList.ToArray());
                // One wrapper is created before the loop, and it reads whichever row reader.Read
                // last moved to.
                var dataReader = new MappedAccumulatedOutCategoriesReader(reader);

                while (reader.Read())
                {
                    var positionId = dataReader.PositionId;
                    var jobNr = dataReader.JobbNr;

                    Dictionary<long, List<AkkumulertUtKategoriCargo>> resultOnJobMap;
                    // Outer and inner maps are created the first time their key is seen. Example:
                    // rows (position 7, job -3, category 1), (7, -3, 2) and (7, -5, 1) give {7:
                    // {-3: [cat 1, cat 2], -5: [cat 1]}}.
                    if (!returnDict.TryGetValue(positionId, out resultOnJobMap))
                    {
                        resultOnJobMap = new Dictionary<long, List<AkkumulertUtKategoriCargo>>();
                        returnDict.Add(positionId, resultOnJobMap);
                    }

                    List<AkkumulertUtKategoriCargo> resultList;
                    // The inner key is JobbNr read from the row. The query returns dr.jobb_nr,
                    // which matched as the negation of a cost center id.
                    if (!resultOnJobMap.TryGetValue(jobNr, out resultList))
                    {
                        resultList = new List<AkkumulertUtKategoriCargo>();
                        resultOnJobMap.Add(jobNr, resultList);
                    }

                    AkkumulertUtKategoriCargo returnCargo;
                    // The cargo is built as in HentKstedResultater, except that the category
                    // number comes from the row.
                    returnCargo = new AkkumulertUtKategoriCargo(
                        dataReader.KategoriNavn,
                        DataHelper.Konverter100Til60deler(dataReader.ResultatTimer),
                        dataReader.ResultatDager.ToString(),
                        dataReader.KategoriNr,
                        PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                    resultList.Add(returnCargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnDict);
            return returnDict;
        }

        /// <summary>
        /// Henter AnsattDatoJobb for alle posisjoner i perioden.
        /// </summary>
        /// <param name="costCenterIds">Ksted</param>
        public Dictionary<long, Dictionary<long, List<AnsattDatoJobbCargo>>> MapAnsattDatoJobForPeriod(string userId, PeriodeCargo period, IList<long> costCenterIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, period, costCenterIds, transaction);

            var returnDict = new Dictionary<long, Dictionary<long, List<AnsattDatoJobbCargo>>>();
            // Only cost centers are filtered here, so an empty list returns an empty map without
            // querying.
            if (costCenterIds.Count == 0)
            {
                return returnDict;
            }

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            List<IDataParameter> paramList = new List<IDataParameter>();
            paramList.Add(DataHelper.GetUserIdParam("userId0", userId));

            string jobClause = SQLHelper.ExpandInClause(" -jobb_nr IN ({0}) ", costCenterIds);
            // SELECT * returns every column of ansatt_dato_jobb and of the
            // position_assignments_calc result. There is no grouping, so each matching
            // employee-date-job row becomes one cargo.
            string sSql = String.Format(@"
            SELECT * FROM ansatt_dato_jobb
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON ansatt_dato_jobb.ansatt_nr = pac.position_id
            WHERE ({0}) AND dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato"), jobClause);

            paramList.Add(DataHelper.GetParameter("FraDato", period.FraDato));
            paramList.Add(DataHelper.GetParameter("TilDato", period.TilDato));

            try
            {
                reader = (transaction == null)
                         ? dataHelper.ExecuteReader(CommandType.Text, sSql, paramList.ToArray())
                         : dataHelper.ExecuteReader(transaction, CommandType.Text, sSql, paramList.ToArray());
                var dataReader = new AnsattDatoJobbReader(reader);

                while (reader.Read())
                {
                    // The position key is the row's AnsattNr, which the join matched to
                    // pac.position_id.
                    var positionId = dataReader.AnsattNr;
                    var jobNr = dataReader.JobbNr;

                    Dictionary<long, List<AnsattDatoJobbCargo>> resultOnJobMap;
                    if (!returnDict.TryGetValue(positionId, out resultOnJobMap))
                    {
                        resultOnJobMap = new Dictionary<long, List<AnsattDatoJobbCargo>>();
                        returnDict.Add(positionId, resultOnJobMap);
                    }

                    List<AnsattDatoJobbCargo> resultList;
                    if (!resultOnJobMap.TryGetValue(jobNr, out resultList))
                    {
                        resultList = new List<AnsattDatoJobbCargo>();
                        resultOnJobMap.Add(jobNr, resultList);
                    }

                    // Each cargo copies six fields from the current row, and rows for the same
                    // position and job are appended in reader order.
                    resultList.Add(
                        new AnsattDatoJobbCargo(dataReader.AnsattNr, dataReader.Dato, dataReader.JobbNr, dataReader.Avsluttet, dataReader.Godkjent, dataReader.JobbKommerFra)
                    );
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnDict);
            return returnDict;
        }
    }
}
