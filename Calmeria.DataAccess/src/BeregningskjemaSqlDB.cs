/*
 * Reads calculation-scheme data and removes the calculation times stored for a scheme. The data
 * covers absence-zone start times and spans, scheme rows, rounding rules, and absence and flextime
 * calculation settings. Eleven methods follow one pattern: get a data helper, build SQL with
 * provider-specific parameter names, run it standalone or inside the caller's transaction when one
 * is given, map each row through a reader class into a cargo object, and close the reader in a
 * finally block. Three methods instead query through DapperHelper and map columns to cargo
 * properties by name. Error handling differs per method: some wrap failures in
 * CouldNotFetchDataException with a display resource key, and others rethrow or let them
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        #region Constructors (1) 

        ///<summary>
        /// Konstruktør
        ///</summary>
        public BeregningskjemaSqlDB()
        {
            // Nothing is set up here beyond tracing; every method gets its own data helper from
            // DataHelper, so the instance holds no connection or other state between calls.
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion Constructors

        #region Methods (14) 

        /// <summary>
        /// Henter fravere-sone-start for skjema med oppgitt nr
        /// </summary>
        /// <returns>Datetime</returns>
        public DateTime HentFravaerSoneStartFraSkjema(int skjemaNr, ITransactionHelper transaction)
        {
            // The result is the fra_klokke of the absence zone with the lowest sone_nr in the
            // scheme. Example: absence zones 1 at 07:00 and 3 at 15:00 give 07:00; non-absence
            // zones are ignored.
            Log.TraceEntry(new object[] { skjemaNr, transaction });
            DateTime fravaerSoneStart;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The same scheme number appears twice in the SQL, once in the outer filter and once
            // in the min(sone_nr) subquery, so it is bound under two distinct parameter names.
            string SQLVelgSkjema = "SELECT fra_klokke FROM ber_skjema_statisk WHERE skjema_nr = " + DataHelper.GetParameterName("skjemaNr")
                                 + " AND fravaer_sone = 1 AND sone_nr =(SELECT min(sone_nr) FROM ber_skjema_statisk WHERE skjema_nr = " + DataHelper.GetParameterName("skjemaNr1")
                                 + " AND fravaer_sone = 1)";
            try
            {
                // Both parameters carry the same skjemaNr value; their names must match the two
                // placeholders built with GetParameterName above.
                IDataParameter[] parametre = { DataHelper.GetParameter("skjemaNr", skjemaNr), DataHelper.GetParameter("skjemaNr1", skjemaNr) };
                // A null transaction runs the query standalone; otherwise it runs inside the
                // caller's transaction and sees that transaction's uncommitted changes.
                if (transaction == null)
                {
                    // A scheme without absence zones yields no row; the scalar result then goes
                    // through Null2EmptyDateTime instead of being cast directly to DateTime.
                    fravaerSoneStart = DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(CommandType.Text, SQLVelgSkjema, parametre));
                }
                else
                {
                    fravaerSoneStart = DataHelper.Null2EmptyDateTime(dh.ExecuteScalar(transaction, CommandType.Text, SQLVelgSkjema, parametre));
                }
            }
            catch (Exception e)
            {
                // Any failure, including parameter creation, is wrapped with the scheme number in
                // the message and the original exception kept as inner exception.
                CouldNotFetchDataException ex = new CouldNotFetchDataException("Feil oppsto under henting av fraværsone-start for skjema med nr=" + skjemaNr.ToString(), e);
                // ResourceName gives the caller a resource key for a user-facing message separate
                // from the technical text.
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            Log.TraceExit(fravaerSoneStart);
            return fravaerSoneStart;
        }

        /// <summary>
        /// Returns the overall absence-zone span of one scheme, or null when the scheme has no
        /// absence zones; failures propagate unwrapped because there is no catch.
        /// </summary>
        public BeregningSkjemaSonerCargo GetWorkSchemeZone(int schemeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemeNr, transaction });
            IDataReader reader = null;

            IDataHelper dh = DataHelper.GetDataHelperObject();
            
            // frasone takes the earliest fra_klokke among absence zones on the scheme's lowest
            // start_dag; tilsone takes the latest til_klokke among absence zones on each scheme's
            // highest slutt_dag. They are joined on scheme number. Example: absence zones on day 1
            // starting 06:00 and 08:00 and on day 2 ending 14:00 and 16:00 give day 1 06:00 to day
            // 2 16:00.
            string sqlString = "select skjemaNr,fra_klokke, start_dag, til_klokke, slutt_dag " +
                               " from (SELECT MIN(ber_skjema_statisk.fra_klokke) AS fra_klokke, " +
                               "ber_skjema_statisk.start_dag, beregningsskjema.skjema_nr as skjemaNr " +
                               "FROM   ber_skjema_statisk INNER JOIN beregningsskjema " +
                               "ON ber_skjema_statisk.skjema_nr = " + DataHelper.GetParameterName("schemeNr") +
                               " AND ber_skjema_statisk.skjema_nr = beregningsskjema.skjema_nr " +
                               "WHERE (ber_skjema_statisk.fravaer_sone = 1) " +
                               "AND (ber_skjema_statisk.start_dag IN " +
                               "(SELECT     MIN(start_dag) FROM ber_skjema_statisk " +
                               "WHERE (skjema_nr = " + DataHelper.GetParameterName("schemeNr1") + ")" +
                               " AND (fravaer_sone = 1))) " +
                               "GROUP BY ber_skjema_statisk.start_dag, beregningsskjema.skjema_nr) frasone,(SELECT max(ber_skjema_statisk.til_klokke) AS til_klokke, " +
                               "ber_skjema_statisk.slutt_dag, beregningsskjema.skjema_nr as skjemaTilnr " +
                               "FROM ber_skjema_statisk INNER JOIN beregningsskjema " +
                               "ON ber_skjema_statisk.skjema_nr = beregningsskjema.skjema_nr " +
                               "AND ber_skjema_statisk.skjema_nr = beregningsskjema.skjema_nr " +
                               "WHERE (ber_skjema_statisk.fravaer_sone = 1) " +
                               "AND (ber_skjema_statisk.slutt_dag IN " +
                               "(SELECT     max(slutt_dag) FROM ber_skjema_statisk " +
                               "WHERE (skjema_nr = beregningsskjema.skjema_nr) AND (fravaer_sone = 1))) " +
                               "GROUP BY ber_skjema_statisk.slutt_dag, beregningsskjema.skjema_nr) tilsone " +
                               "where frasone.skjemaNr = tilsone.skjemaTilnr";

            try
            {
                // The scheme number is bound twice, once for the join condition and once for the
                // MIN(start_dag) subquery; only frasone is filtered by it, and the final WHERE
                // narrows tilsone to the same scheme.
                IDataParameter[] parametre = { DataHelper.GetParameter("schemeNr", schemeNr), DataHelper.GetParameter("schemeNr1", schemeNr) };
                string sqlStatement = sqlString;
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sqlStatement, parametre);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement, parametre);
                }

                // The wrapper is built once around the reader; its properties are read only after
                // Read() has positioned on a row.
                CalculationSchemeZonesReader csReader = new CalculationSchemeZonesReader(reader);
                BeregningSkjemaSonerCargo returnValue = null;
                // Only the first row is used; no row leaves the result null, so callers must
                // handle a null return.
                if (reader.Read())
                {
                    returnValue = new BeregningSkjemaSonerCargo(csReader.SchemeId, csReader.AbsenceZoneStart, csReader.AbsenceZoneEnd, csReader.StartDay, csReader.EndDay);
                }

                Log.TraceExit(returnValue);
                return returnValue;
            }
            finally
            {
                // The finally block closes the reader on both the return path and any exception
                // path, since the method has no catch.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        ///   This method lists the calculation schemas as defined in the applications database
        /// </summary>
        /// <param name="calculationSchemaCodes">List of calculation schema codes to fetch</param>
        /// <returns> a list of calculation schema codes, an empty list will be returned if none could be found</returns>
        public BeregningsskjemaListe ListCalculationSchemas(List<int> calculationSchemaCodes, ITransactionHelper transaction)
        {
            // A null or empty code list means no filter and all schemes are returned; the result
            // is keyed and ordered by skjema_nr.
            Log.TraceEntry(new object[] { calculationSchemaCodes, transaction });

            BeregningsskjemaListe returnList = new BeregningsskjemaListe();
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The trailing space in the base SQL separates the table name from the WHERE or ORDER
            // BY text appended below.
            string sqlString = "SELECT * from beregningsskjema ";

            try
            {
                string sqlStatement = sqlString;
                // The null-conditional check treats a null list like an empty one, because a null
                // Count compares as false.
                if (calculationSchemaCodes?.Count > 0)
                {
                    // ExpandInClause builds the IN list from the codes; the result is wrapped in
                    // parentheses and appended after WHERE. Example: codes 3 and 7 give a
                    // statement filtering skjema_nr on those two values, ordered by skjema_nr.
                    string whereClause = SQLHelper.ExpandInClause("skjema_nr IN ({0})", calculationSchemaCodes);
                    sqlStatement = sqlStatement + "WHERE (" + whereClause + ")";
                }

                // The ORDER BY is added in both branches, so rows reach the list in ascending
                // scheme-number order.
                sqlStatement += " ORDER By skjema_nr";
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                while (reader.Read())
                {
                    // A new reader wrapper is built per row here, unlike most list methods below,
                    // which build one before the loop.
                    BeregningsskjemaReader customerReader = new BeregningsskjemaReader(reader);

                    BeregningsskjemaCargo cargo = new BeregningsskjemaCargo(customerReader.SkjemaNr,
                        customerReader.SkjemaNavn,
                        customerReader.BerAvrNr,
                        customerReader.BerFrvNr,
                        customerReader.BerFleksNr,
                        customerReader.SkjemaArbLengde,
                        customerReader.DognUtvidelse,
                        customerReader.NydagEtter,
                        customerReader.MinMaksNr,
                        customerReader.DognUtvidelseMinus,
                        customerReader.SkalByttes,
                        customerReader.HelligdagVerdi,
                        customerReader.BrukOtOppsett,
                        customerReader.KortSkjemaNavn,
                        customerReader.PauseNr,
                        customerReader.UseFixedValueForVacation,
                        customerReader.NumberOfHours,
                        customerReader.NumberOfDays,
                        customerReader.SchemaTypeCode);

                    // Each cargo is added under its SkjemaNr as key, which is how callers look up
                    // a scheme in the returned list.
                    returnList.Add(cargo.SkjemaNr, cargo);
                }
            }
            catch (Exception exception)
            {
                // Unlike the other fetch methods this one does not wrap the failure; it logs it
                // and rethrows with throw;, which keeps the original exception type and stack
                // trace.
                Log.TraceCatch("Failure fetching calculation schemas", exception);

                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Lists the absence-zone span of every scheme, with the same meaning as GetWorkSchemeZone
        /// but computed for all schemes at once; no matching schemes gives an empty list.
        /// </summary>
        public List<BeregningSkjemaSonerCargo> ListBeregningSkjemaSoner(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            List<BeregningSkjemaSonerCargo> returnList = new List<BeregningSkjemaSonerCargo>();
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // Both derived tables use correlated subqueries on beregningsskjema.skjema_nr, so each
            // scheme gets its own minimum start_dag and maximum slutt_dag; DISTINCT drops repeated
            // result rows.
            const string sqlString = @"
                SELECT DISTINCT skjemanr, fra_klokke, start_dag, til_klokke, slutt_dag
                FROM   (SELECT beregningsskjema.skjema_nr         AS skjemaNr,
			                   Min(ber_skjema_statisk.fra_klokke) AS fra_klokke,
                               ber_skjema_statisk.start_dag
                        FROM   ber_skjema_statisk
                               INNER JOIN beregningsskjema
                                 ON ber_skjema_statisk.skjema_nr = beregningsskjema.skjema_nr
                        WHERE  ber_skjema_statisk.fravaer_sone = 1
                               AND ber_skjema_statisk.start_dag = (SELECT Min(start_dag)
                                                                      FROM   ber_skjema_statisk
                                                                      WHERE  skjema_nr = beregningsskjema.skjema_nr
												                             AND fravaer_sone = 1)
                        GROUP  BY ber_skjema_statisk.start_dag,
                                  beregningsskjema.skjema_nr) frasone,
                       (SELECT beregningsskjema.skjema_nr         AS skjemaTilnr,
                               Max(ber_skjema_statisk.til_klokke) AS til_klokke,
                               ber_skjema_statisk.slutt_dag       AS slutt_dag
                        FROM   ber_skjema_statisk
                               INNER JOIN beregningsskjema
                                 ON ber_skjema_statisk.skjema_nr = beregningsskjema.skjema_nr
                        WHERE  ber_skjema_statisk.fravaer_sone = 1
                               AND ber_skjema_statisk.slutt_dag = (SELECT Max(slutt_dag)
							                                                   FROM ber_skjema_statisk
							                                                   WHERE skjema_nr = beregningsskjema.skjema_nr
								                                                     AND fravaer_sone = 1)
	                    GROUP BY ber_skjema_statisk.slutt_dag,
		                         beregningsskjema.skjema_nr) tilsone
                WHERE frasone.skjemanr = tilsone.skjematilnr";

            try
            {
                string sqlStatement = sqlString;
                // A null transaction runs the query standalone; otherwise it runs within the
                // supplied transaction.
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                while (reader.Read())
                {
                    // Each row gets its own zone reader wrapper, which supplies the five values
                    // passed to the cargo constructor.
                    CalculationSchemeZonesReader customerReader = new CalculationSchemeZonesReader(reader);

                    BeregningSkjemaSonerCargo cargo = new BeregningSkjemaSonerCargo(
                        customerReader.SchemeId,
                        customerReader.AbsenceZoneStart,
                        customerReader.AbsenceZoneEnd,
                        customerReader.StartDay,
                        customerReader.EndDay);

                    returnList.Add(cargo);
                }
            }
            catch (DbException e)
            {
                CouldNotFetchDataException cdfe = new CouldNotFetchDataException("Hent Beregninskjema Liste feilet", e);
                cdfe.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw cdfe;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Henter skjema cargo fra oppgitt skjemaNr
        /// </summary>
        /// <param name="skjemaNr">Skjemaets nr</param>
        /// <returns>SkjemaCargo</returns>
        public BeregningsskjemaCargo HentBeregningsskjema(int skjemaNr, ITransactionHelper transaction)
        {
            // Returns the full beregningsskjema row for one scheme as a cargo, or null when no row
            // has that number.
            Log.TraceEntry(new object[] { skjemaNr, transaction });
            BeregningsskjemaCargo returnCargo = null;
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            string SQLVelgSkjema = "SELECT * from beregningsskjema WHERE skjema_nr= " + DataHelper.GetParameterName("skjemaNr");
            try
            {
                // The scheme number passes through DataHelper.IntMin2inull before binding, as in
                // the other methods keyed on a scheme number here.
                IDataParameter[] parametre = { DataHelper.GetParameter("skjemaNr", DataHelper.IntMin2inull(skjemaNr)) };

                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, SQLVelgSkjema, parametre);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, SQLVelgSkjema, parametre);
                }
            }
            catch (Exception e)
            {
                CouldNotFetchDataException ex = new CouldNotFetchDataException("Feil oppsto under henting av Beregningskjema med Nr=" + skjemaNr.ToString(), e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }

            // The second try has no catch, so an error while reading or mapping the row propagates
            // unwrapped; the finally still closes the reader.
            try
            {
                // Only the first row is mapped; skjema_nr is expected to pick out at most one
                // scheme.
                if (reader.Read())
                {
                    BeregningsskjemaReader skjemaLeser = new BeregningsskjemaReader(reader);
                    returnCargo = new BeregningsskjemaCargo(skjemaLeser.SkjemaNr,
                        skjemaLeser.SkjemaNavn,
                        skjemaLeser.BerAvrNr,
                        skjemaLeser.BerFrvNr,
                        skjemaLeser.BerFleksNr,
                        skjemaLeser.SkjemaArbLengde,
                        skjemaLeser.DognUtvidelse,
                        skjemaLeser.NydagEtter,
                        skjemaLeser.MinMaksNr,
                        skjemaLeser.DognUtvidelseMinus,
                        skjemaLeser.SkalByttes,
                        skjemaLeser.HelligdagVerdi,
                        skjemaLeser.BrukOtOppsett,
                        skjemaLeser.KortSkjemaNavn,
                        skjemaLeser.PauseNr,
                        skjemaLeser.UseFixedValueForVacation,
                        skjemaLeser.NumberOfHours,
                        skjemaLeser.NumberOfDays,
                        skjemaLeser.SchemaTypeCode);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        /// <summary>
        /// These three Dapper-based methods carry the Log attribute instead of the manual
        /// TraceEntry and TraceExit calls used elsewhere, and they do no error wrapping of their
        /// own.
        /// </summary>
        [Log]
        public RelationCargoList<CalculationRoundingCargo> GetSchemeRoundingBySchemeId(int schemeId, ITransactionHelper t)
        {
            // The SQL string contains embedded line breaks and indentation only for layout. The
            // anonymous object's property schemeId must match the name given to GetParameterName
            // so that Dapper binds it.
            var sql = "SELECT skjema_nr,fra_tid,til_tid,avrundet_tid,type_tid,\r\n                 bsa_dag_nr,fratid_dagnr,tiltid_dagnr\r\n                 FROM ber_skjema_avrunding\r\n                WHERE skjema_nr=" + DataHelper.GetParameterName("schemeId");
            // Dapper maps each column to a CalculationRoundingCargo property by name. AsList
            // materialises the rows before the list is wrapped in a RelationCargoList, so a scheme
            // with no rows gives an empty list rather than null.
            return new RelationCargoList<CalculationRoundingCargo>(DapperHelper.Query<CalculationRoundingCargo>(sql, new { schemeId }, t).AsList());
        }

        [Log]
        public RelationCargoList<CalculationStaticCargo> GetSchemeStaticBySchemeId(int schemeId, ITransactionHelper t)
        {
            var sql = "SELECT skjema_nr,fra_klokke,ber_tids_type_nr,\r\n                 til_klokke,sone_nr,fravaer_sone,start_dag,slutt_dag,karegori_nr,dag_nummer,fleks_sone_lor\r\n                 FROM ber_skjema_statisk WHERE skjema_nr=" + DataHelper.GetParameterName("schemeId");
            // Returns every ber_skjema_statisk row of the scheme in database order, with columns
            // mapped to CalculationStaticCargo properties by name.
            return new RelationCargoList<CalculationStaticCargo>(DapperHelper.Query<CalculationStaticCargo>(sql, new { schemeId }, t).AsList());
        }

        [Log]
        public RelationCargoList<CalculationZoneCargo> GetSchemeZoneBySchemeId(int schemeId, ITransactionHelper t)
        {
            var sql = "SELECT skjema_nr,sk_tidssone_nr,sk_kategori,\r\n                    sk_till_type_nr,sk_dag_nr,sk_dagtype,sk_mandag,sk_tirsdag,sk_onsdag,sk_torsdag,\r\n                    sk_fredag,sk_lordag,sk_sondag,erstatt_kategori_nr\r\n                    FROM ber_sone_kategorier WHERE skjema_nr=" + DataHelper.GetParameterName("schemeId");
            // Returns the zone-category rows of the scheme, including the per-weekday columns,
            // mapped by name onto CalculationZoneCargo.
            return new RelationCargoList<CalculationZoneCargo>(DapperHelper.Query<CalculationZoneCargo>(sql, new { schemeId }, t).AsList());
        }
        /// <summary>
        /// Henter BeregningSkjemaAvrunding med angitt SkjemaNr og TypeTid
        /// </summary>
        /// <param name="skjemaNr">Skjemaets nr</param>
        /// <param name="typeTid">av- eller oppmøte type</param>
        /// <returns>BeregningSkjemaAvrunding</returns>
        public BeregningSkjemaAvrundingCargo HentBeregningSkjemaAvrunding(int skjemaNr, AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            // Returns the first rounding rule matching both scheme number and time type, or null
            // when none matches.
            Log.TraceEntry(new object[] { skjemaNr, typeTid, transaction });
            BeregningSkjemaAvrundingCargo returnCargo = null;
            // The parameters are built before the try block, so a failure here is not wrapped in
            // CouldNotFetchDataException. The time type is cast to char and sent as a
            // one-character string in the parameter named "0".
            IDataParameter[] parametre = { DataHelper.GetParameter("skjemaNr", DataHelper.IntMin2inull(skjemaNr)), DataHelper.GetParameter("0", DataHelper.EmptyString2Null(((char)typeTid).ToString())) };
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            // The SQL placeholder names must match the names used in the parameter array built
            // above.
            string SQLVelgSkjemaAvrunding = "SELECT * FROM ber_skjema_avrunding WHERE skjema_nr = " + DataHelper.GetParameterName("skjemaNr") + " and type_tid = "
                + DataHelper.GetParameterName("0");
            try
            {
                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }

                // Only the first matching row becomes a cargo; further rows with the same scheme
                // and type are ignored here, unlike in ListBeregningSkjemaAvrundingForScheme.
                if (reader.Read())
                {
                    CalculationSchemeRoundingOffReader csrReader = new CalculationSchemeRoundingOffReader(reader);
                    returnCargo = new BeregningSkjemaAvrundingCargo(csrReader.SchemeId, csrReader.FromTime, csrReader.ToTime, csrReader.TimeRoundedOff, csrReader.TimeType,
                        csrReader.BsaDayNumber, csrReader.FromTimeDayNumber, csrReader.ToTimeDayNumber);
                }
            }
            catch (Exception e)
            {
                // The wrapped message names only the scheme number, not the time type used in the
                // filter.
                CouldNotFetchDataException ex = new CouldNotFetchDataException("Feil oppsto under henting av ber_skjema_avrunding. Skjemanr.: " + skjemaNr.ToString(), e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        /// <summary>
        /// Lister all BeregningSkjemaAvrunding hvor skjemaet hører til
        /// </summary>
        /// <param name="skjemaNr">Skjemanr</param>
        /// <returns>List av BeregningSkjemaAvrunding</returns>
        public List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrundingForScheme(
            int skjemaNr, AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            // Returns every rounding rule for the scheme and time type in database order; no match
            // gives an empty list, not null.
            Log.TraceEntry(new object[] { skjemaNr, transaction });
            List<BeregningSkjemaAvrundingCargo> returnList = new List<BeregningSkjemaAvrundingCargo>();
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            // The SQL is the same as in HentBeregningSkjemaAvrunding; the difference is that every
            // row is collected below.
            string SQLVelgSkjemaAvrunding = "SELECT * FROM ber_skjema_avrunding WHERE skjema_nr = " + DataHelper.GetParameterName("skjemaNr") + " and type_tid = "
                + DataHelper.GetParameterName("0");
            try
            {
                // Unlike HentBeregningSkjemaAvrunding, the parameters are built inside the try, so
                // failures creating them are also wrapped.
                IDataParameter[] parametre = { DataHelper.GetParameter("skjemaNr", DataHelper.IntMin2inull(skjemaNr)), DataHelper.GetParameter("0", DataHelper.EmptyString2Null(((char)typeTid).ToString())) };
                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }

                // One reader wrapper is created before the loop and reused; each Read() advances
                // the underlying reader, so its properties then yield the current row's values.
                CalculationSchemeRoundingOffReader csrReader = new CalculationSchemeRoundingOffReader(reader);
                while (reader.Read())
                {
                    BeregningSkjemaAvrundingCargo returnCargo = new BeregningSkjemaAvrundingCargo(csrReader.SchemeId, csrReader.FromTime, csrReader.ToTime, csrReader.TimeRoundedOff, csrReader.TimeType,
                        csrReader.BsaDayNumber, csrReader.FromTimeDayNumber, csrReader.ToTimeDayNumber);
                    returnList.Add(returnCargo);
                }
            }
            catch (Exception e)
            {
                // The message names both the scheme number and the time type, so the two filter
                // values can be seen in the error.
                CouldNotFetchDataException ex = new CouldNotFetchDataException(
                    "Feil oppsto under henting av ber_skjema_avrunding. Skjemanr.: " + skjemaNr.ToString() + " type_tid: "
                    + typeTid.ToString(), e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Lister alle BeregningSkjemaAvrunding hvor typeTid stemmer
        /// </summary>
        /// <param name="typeTid">av- eller oppmøtetype</param>
        /// <returns>List av BeregningSkjemaAvrunding</returns>
        public List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrunding(AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            // Lists rounding rules of all schemes filtered only by time type; the order is
            // whatever the database returns, as there is no ORDER BY.
            Log.TraceEntry(new object[] { typeTid, transaction });
            List<BeregningSkjemaAvrundingCargo> returnList = new List<BeregningSkjemaAvrundingCargo>();
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            string SQLVelgSkjemaAvrunding = "SELECT * FROM ber_skjema_avrunding WHERE type_tid = " + DataHelper.GetParameterName("0");
            try
            {
                // The same char-to-string conversion as above supplies the single parameter named
                // "0".
                IDataParameter[] parametre = { DataHelper.GetParameter("0", DataHelper.EmptyString2Null(((char)typeTid).ToString())) };
                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, SQLVelgSkjemaAvrunding, parametre);
                }

                // A single wrapper is reused across rows, as in
                // ListBeregningSkjemaAvrundingForScheme.
                CalculationSchemeRoundingOffReader csrReader = new CalculationSchemeRoundingOffReader(reader);
                while (reader.Read())
                {
                    BeregningSkjemaAvrundingCargo returnCargo = new BeregningSkjemaAvrundingCargo(csrReader.SchemeId, csrReader.FromTime, csrReader.ToTime, csrReader.TimeRoundedOff, csrReader.TimeType,
                        csrReader.BsaDayNumber, csrReader.FromTimeDayNumber, csrReader.ToTimeDayNumber);
                    returnList.Add(returnCargo);
                }
            }
            catch (Exception e)
            {
                CouldNotFetchDataException ex = new CouldNotFetchDataException("Feil oppsto under henting av ber_skjema_avrunding, type_tid: " + typeTid.ToString(), e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Reads the whole ber_fravaer table with no filter or ordering; an empty table gives an
        /// empty list.
        /// </summary>
        public List<AbsenceCalculationCargo> ListAbsenceCalculationCargoes(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            List<AbsenceCalculationCargo> returnList = new List<AbsenceCalculationCargo>();
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            string selectFravaersSql = "SELECT * FROM ber_fravaer";
            try
            {
                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, selectFravaersSql);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, selectFravaersSql);
                }

                // The wrapper is created once; each loop iteration reads the row the underlying
                // reader is currently on.
                AbsenceCalculationReader fravaerLeser = new AbsenceCalculationReader(reader);
                while (reader.Read())
                {
                    AbsenceCalculationCargo customerCargo = new AbsenceCalculationCargo(fravaerLeser.AbsenceCalculationNr, fravaerLeser.AbsenceCalculationName, fravaerLeser.UseWorkHourLength,
                        fravaerLeser.AbsenceLengthDay, fravaerLeser.AbsenceRestrictions);
                    returnList.Add(customerCargo);
                }
            }
            catch (Exception e)
            {
                // Any failure during execution or mapping is wrapped with a fixed message, since
                // no key values identify the query.
                CouldNotFetchDataException ex = new CouldNotFetchDataException("Feil oppsto under henting av BeregninsFraværsCargo", e);
                ex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Loads every ber_fleksitid row into a dictionary keyed by CalculationFlextimeNr and
        /// returns it wrapped in a GeneriskIdOgCargoListe.
        /// </summary>
        public GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> ListFlexTimeCalculationCargoes(
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            // A plain Dictionary is filled first and wrapped only after the reader is closed, so
            // the returned list never refers to an open reader.
            var returnList = new Dictionary<int, FlextimeCalculationCargo>();
            IDataReader reader = null;
            IDataHelper idh = DataHelper.GetDataHelperObject();
            string SQLVelgFleksitid = "SELECT * FROM ber_fleksitid";
            try
            {
                if (transaction == null)
                {
                    reader = idh.ExecuteReader(CommandType.Text, SQLVelgFleksitid);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, SQLVelgFleksitid);
                }

                FlexTimeCalculationReader fleksiLeser = new FlexTimeCalculationReader(reader);
                while (reader.Read())
                {
                    FlextimeCalculationCargo customerCargo = new FlextimeCalculationCargo(
                        fleksiLeser.CalculationFlextimeNr,
                        fleksiLeser.CalculationFlextimeName,
                        fleksiLeser.CalculationFlextimeWourkHourLength,
                        fleksiLeser.FlextimeBasedOn,
                        fleksiLeser.FlextimeUpdate,
                        fleksiLeser.FlexType);
                    // Dictionary.Add throws ArgumentException on a repeated key, so two rows with
                    // the same number end in the catch below and surface as
                    // CouldNotFetchDataException.
                    returnList.Add(customerCargo.CalculationFlextimeNr, customerCargo);
                }
            }
            catch (Exception ex)
            {
                CouldNotFetchDataException ecomex = new CouldNotFetchDataException("Feil oppsto under henting av BeregningsFleksitidCargo", ex);
                ecomex.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw ecomex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // The dictionary is passed to the GeneriskIdOgCargoListe constructor together with the
            // flag false.
            GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> cargoList =
                new GeneriskIdOgCargoListe<int, FlextimeCalculationCargo>(returnList, false);
            Log.TraceExit(cargoList);
            return cargoList;
        }

        /// <summary>
        /// This method deletes the calculation times of the calculationtimes table. 
        /// </summary>
        public void DeleteCalculationTimesWithSchemaNumber(int schemaNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper idh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The scheme number is the only filter; every ber_tider row with that skjema_nr is
            // deleted.
            string deleteCalculationTimesSQL = "DELETE FROM ber_tider WHERE skjema_nr = " + DataHelper.GetParameterName("schemaNumber");
            try
            {
                // The value goes through IntMin2inull like the other scheme-number parameters in
                // this class.
                IDataParameter[] parametre = { DataHelper.GetParameter("schemaNumber", DataHelper.IntMin2inull(schemaNumber)) };
                // With a transaction given, the delete commits or rolls back with the caller's
                // other work; without one it runs on its own.
                if (transaction == null)
                {
                    // The DELETE is run through ExecuteReader, and the reader it returns is only
                    // closed afterwards, never read.
                    reader = idh.ExecuteReader(CommandType.Text, deleteCalculationTimesSQL, parametre);
                }
                else
                {
                    reader = idh.ExecuteReader(transaction, CommandType.Text, deleteCalculationTimesSQL, parametre);
                }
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

        #endregion Methods
    }
}
