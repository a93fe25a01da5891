/*
 * Reads and deletes rows of the daglig_resultat table through the SupportLibrary data helper.
 * ListProjectResults fills a SQL template with an ansatt_nr filter and an optional job-number
 * filter and runs it with date parameters. It turns each row into a DagligResultatTabellCargo
 * through DagligResultatTabellReader, keyed by a running counter. SlettResultater removes one
 * employee's unapproved rows for one date. Both methods run inside the given transaction when one
 * is passed, run without one otherwise, and wrap database errors in SupportLibrary exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.Resultat;

namespace Calmeria.DataAccess.Resultat
{
    public class JobbResultatSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobbResultatSqlDB));

        public JobbResultatSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Returns an empty list when no row matches. BETWEEN includes both fraDato and tilDato,
        /// and rows come ordered by jobb_nr then dato, which is the order the counter keys follow.
        /// </summary>
        public DagligResultatTabellListe ListProjectResults(List<long> positionIdList, DateTime fraDato, DateTime tilDato, bool excludeMusteringregistrations, ITransactionHelper transaction)
        {
            DagligResultatTabellListe dagligResultatTabellListe = new DagligResultatTabellListe();
            IDataReader idr = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            // {0} takes the ansatt_nr filter and {1} the optional job filter, both filled by
            // string.Format below, while the two dates are bound as parameters.
            string sql = @"SELECT * FROM daglig_resultat WHERE ({0}) AND dato BETWEEN " + DataHelper.GetParameterName("fraDato")
                + " AND " + DataHelper.GetParameterName("tilDato")
                + " {1} AND daglig_resultat_kommer_fra = 1 ORDER BY jobb_nr, dato";
            try
            {
                // Builds the ansatt_nr IN filter from positionIdList, passing 1000 as the size
                // limit argument.
                var ansattNrWhereFilter = SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionIdList, 1000);
                // With excludeMusteringregistrations true the WHERE reads ... dato BETWEEN fraDato
                // AND tilDato AND jobb_nr > 0 AND daglig_resultat_kommer_fra = 1. With false the
                // filter is empty, so rows with jobb_nr 0 or below are kept.
                var jobbNrWhereFilter = excludeMusteringregistrations ? "AND jobb_nr > 0" : string.Empty;
                string finalSql = string.Format(sql, ansattNrWhereFilter, jobbNrWhereFilter);

                IDataParameter[] parameterList = new IDataParameter[]
                    {
                        DataHelper.GetParameter("fraDato", fraDato),
                        DataHelper.GetParameter("tilDato", tilDato)
                    };
                // A null transaction runs the query through the overload that takes no
                // transaction.
                if (transaction == null)
                {
                    idr = dh.ExecuteReader(CommandType.Text, finalSql, parameterList);
                }
                else
                {
                    idr = dh.ExecuteReader(transaction, CommandType.Text, finalSql, parameterList);
                }
                // The wrapper reads whichever row idr is on, so it is created once and read after
                // each idr.Read().
                DagligResultatTabellReader dagligResultatTabellReader = new DagligResultatTabellReader(idr);

                // Keys start at 1 and rise by one per row, so three rows get keys 1, 2 and 3.
                int index = 1;
                while (idr.Read())
                {
                    DagligResultatTabellCargo dagligResultatTabellCargo = new DagligResultatTabellCargo(
                                                                   dagligResultatTabellReader.AnsattNr,
                                                                   dagligResultatTabellReader.Dato,
                                                                   dagligResultatTabellReader.JobbNr,
                                                                   dagligResultatTabellReader.KategoriNr,
                                                                   dagligResultatTabellReader.DagligResultatInn,
                                                                   dagligResultatTabellReader.DagligResultatResultat,
                                                                   dagligResultatTabellReader.DagligResultatKorreksjon,
                                                                   dagligResultatTabellReader.DagligResultatUt,
                                                                   dagligResultatTabellReader.DagligResultatResultatMin,
                                                                   dagligResultatTabellReader.DagligResultatDager,
                                                                   dagligResultatTabellReader.DagligResultatGodkjent,
                                                                   dagligResultatTabellReader.DagligResultatOverfort,
                                                                   dagligResultatTabellReader.KorrigertResultat,
                                                                   dagligResultatTabellReader.KorrigertResultatMin,
                                                                   dagligResultatTabellReader.KorrigertResultatDager,
                                                                   dagligResultatTabellReader.DagligResultatInnDager,
                                                                   dagligResultatTabellReader.DagligResultatUtDager,
                                                                   dagligResultatTabellReader.KorrTypeNr,
                                                                   dagligResultatTabellReader.DagligResultatKommerFra,
                                                                   dagligResultatTabellReader.FakturaTekst,
                                                                   dagligResultatTabellReader.IsLocked,
                                                                   dagligResultatTabellReader.OkBy,
                                                                   dagligResultatTabellReader.OkDate,
                                                                   dagligResultatTabellReader.IsOk
                                                                   );
                    dagligResultatTabellListe.Add(index++, dagligResultatTabellCargo);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av resultatliste", e);
            }
            catch (Exception e)
            {
                // Any other failure, including one raised while building a cargo, is also reported
                // as CouldNotFetchDataException, with the caught exception as inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av resultatliste", e);
            }
            finally
            {
                // Runs on success and on failure, so the reader is closed before the method
                // returns or throws; idr is still null if ExecuteReader itself failed.
                idr?.Close();
            }

            return dagligResultatTabellListe;
        }

        /// <summary>
        /// Deletes only rows for the given ansattNr and exact dato that have jobb_nr &gt; 0 and
        /// daglig_resultat_godkjent = 0. Approved rows and rows with jobb_nr 0 or below are kept.
        /// The affected row count is not returned.
        /// </summary>
        public void SlettResultater(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql = @"DELETE FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr")
                + " AND dato=" + DataHelper.GetParameterName("dato")
                + " AND jobb_nr > 0 AND daglig_resultat_godkjent=0";
            try
            {
                IDataParameter[] parameterList = new IDataParameter[]{
                       DataHelper.GetParameter("ansattNr", ansattNr),
                       DataHelper.GetParameter("dato", dato)
                       };
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, parameterList);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameterList);
                }
            }
            catch (DbException e)
            {
                // Only DbException is wrapped here, and other exceptions pass through unchanged;
                // the message carries the employee number and the long date form.
                throw new CouldNotDeleteDataException("Sletting av daglige resultater feilet for ansatt nr:" + ansattNr + " på dato: " + dato.ToLongDateString(), e);
            }
            Log.TraceExit();
        }
    }
}
