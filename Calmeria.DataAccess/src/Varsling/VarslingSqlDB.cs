using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Varsling;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Varsling
{
    /// <summary>
    /// Reads what the follow-up warnings are built from (absence check results in
    /// net_fravaerssjekk, forgotten registrations, days not approved, category results and
    /// corrections) and stores handled warnings in behandletvarsling. The id lists go through
    /// SqlInPartHelper, so the transaction must not be null.
    /// </summary>
    public class VarslingSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(VarslingSqlDB));

        private const string BehandletVarslingColumns = "varslingid, ansattnr, kategorinr, verdi, utsatttil, sistendret, sistendretav";

        /// <summary>
        /// Removes handled warnings postponed to a date inside the interval, both ends included; a
        /// null position removes them for all positions.
        /// </summary>
        public void DeleteHandledWarningsInDateRange(long? positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, dates, transaction);
            var sql = new StringBuilder("DELETE FROM behandletvarsling WHERE utsatttil BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End"));
            var parameters = new DynamicParameters(new { Start = dates.Start, End = dates.End });
            if (positionId != null)
            {
                parameters.Add("PositionId", positionId.Value);
                sql.Append(" AND ansattnr=" + DataHelper.GetParameterName("PositionId"));
            }

            DapperHelper.Execute(sql.ToString(), parameters, transaction);
            Log.TraceExit();
        }

        /// <summary>
        /// Stores the handled flag of one absence check result, found by employee, absence code and
        /// absence start date.
        /// </summary>
        public void OppdaterFravaersSjekkBehandlet(FravaerVarslingCargo fvc, ITransactionHelper transaction)
        {
            Log.TraceEntry(fvc, transaction);
            DapperHelper.Execute("UPDATE net_fravaerssjekk SET behandlet=" + DataHelper.GetParameterName("Behandlet") +
                                 " WHERE ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") +
                                 " AND fravaerskode=" + DataHelper.GetParameterName("Fravaerskode") +
                                 " AND fravaer_fradato=" + DataHelper.GetParameterName("FravaerFraDato"),
                new { Behandlet = DataHelper.Bool2Int(fvc.Behandlet), AnsattNr = fvc.AnsattNr, Fravaerskode = fvc.Fravaerskode, FravaerFraDato = fvc.FravaerFraDato },
                transaction);
            Log.TraceExit();
        }

        /// <summary>
        /// Sets the absence check results that failed on the date back to not handled, for the
        /// employee that holds the position (the results are stored by employee id).
        /// </summary>
        public void SetFravaersSjekkResultaterUbehandletForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);
            DapperHelper.Execute("UPDATE net_fravaerssjekk SET behandlet=" + DataHelper.GetParameterName("Ubehandlet") +
                                 " WHERE feilet_dato >= " + DataHelper.GetParameterName("Start") + " AND feilet_dato < " + DataHelper.GetParameterName("End") +
                                 " AND ansatt_nr IN (SELECT employee_id FROM employee_position WHERE position_id=" + DataHelper.GetParameterName("PositionId") + ")",
                new { Ubehandlet = (int)FravaersSjekkResultatTypeEnum.Ubehandlet, Start = date.Date, End = date.Date.AddDays(1), PositionId = positionId },
                transaction);
            Log.TraceExit();
        }

        /// <summary>
        /// All absence check results of the employees, keyed 1..n in employee and date order. The
        /// results are stored by employee id, not position id.
        /// </summary>
        public FravaerVarslingListe HentAlleFravaersSjekkResultater(EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
        {
            return ListFravaersSjekkResultater(ansatte, null, transaction);
        }

        /// <summary>
        /// As HentAlleFravaersSjekkResultater, for the results whose handled flag is the given
        /// status (0 not handled, 1 handled).
        /// </summary>
        public FravaerVarslingListe HentFravaersSjekkResultaterMedAngittBehandlingsstatus(EmployeeAssignmentCargoDictionaryList ansatte, FravaersSjekkResultatTypeEnum behandletStatus, ITransactionHelper transaction)
        {
            return ListFravaersSjekkResultater(ansatte, (int)behandletStatus, transaction);
        }

        private FravaerVarslingListe ListFravaersSjekkResultater(EmployeeAssignmentCargoDictionaryList ansatte, int? behandlet, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansatte, behandlet, transaction);
            var liste = new FravaerVarslingListe();
            var employeeIds = ansatte.Values.Select(x => x.EmployeeId).Distinct().ToList();
            if (employeeIds.Count == 0)
            {
                Log.TraceExit(liste);
                return liste;
            }

            using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(ListFravaersSjekkResultater)))
            {
                var sql = "SELECT ansatt_nr, fravaerskode, fravaer_fradato, ansatt_navn, feiltekst, feilet_dato, behandlet FROM net_fravaerssjekk WHERE (" +
                          inPartHelper.GetInPart(employeeIds, "ansatt_nr") + ")";
                var parameters = new List<IDataParameter>();
                if (behandlet != null)
                {
                    sql += " AND behandlet=" + DataHelper.GetParameterName("Behandlet");
                    parameters.Add(DataHelper.GetParameter("Behandlet", behandlet.Value));
                }
                sql += " ORDER BY ansatt_nr, fravaer_fradato";

                IDataReader reader = null;
                try
                {
                    reader = DataHelper.GetDataHelperObject().ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
                    var resultReader = new FravaersSjekkResultatReader(reader);
                    int key = 1;
                    while (reader.Read())
                    {
                        liste.Add(key++, new FravaerVarslingCargo(resultReader.AnsattNr, resultReader.FravaersKodeNr, resultReader.FravaerFraDato,
                            resultReader.AnsattNavn, resultReader.FeilTekst, resultReader.FeiletDato, resultReader.Behandlet));
                    }
                }
                finally
                {
                    reader?.Close();
                }
            }

            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// The dates from fraDato to tilDato, both included, on which a position got an out
        /// registration inserted because it forgot to register out (flag
        /// InnlagtUtPgaGlemtUtRegistrering, stamp version 0), per position.
        /// </summary>
        public LongIdOgDatoCargoListe HentGlemtUt(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, ansatte, transaction);
            var result = ListPositionDates(ansatte, transaction, nameof(HentGlemtUt), inPart =>
                "SELECT DISTINCT ansatt_nr, dato FROM stemplinger WHERE (" + inPart + ")" +
                " AND dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") +
                " AND flagg=" + DataHelper.GetParameterName("Flagg") + " AND stemp_versjon = 0",
                new { FraDato = fraDato.Date, TilDato = tilDato.Date, Flagg = (int)RegistreringsFlaggEnum.InnlagtUtPgaGlemtUtRegistrering });
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// The dates from fraDato to tilDato, both included, on which a position forgot to register
        /// both in and out: the day has a result other than zero but no registration and no
        /// positive attendance result (category below 2000), and its scheme has a working length.
        /// mintimerAutaUt, the minimum-hours setting the service reads for this check, does not
        /// change which days are found here.
        /// </summary>
        public LongIdOgDatoCargoListe HentGlemtUtInn(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte, int mintimerAutaUt, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, ansatte, mintimerAutaUt, transaction);
            var result = ListPositionDates(ansatte, transaction, nameof(HentGlemtUtInn), inPart =>
                @"SELECT DISTINCT dr.ansatt_nr, dr.dato FROM daglig_resultat dr
                  WHERE (" + inPart + @")
                  AND dr.dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + @"
                  AND dr.daglig_resultat_resultat <> 0
                  AND NOT EXISTS (SELECT 1 FROM stemplinger s WHERE s.ansatt_nr = dr.ansatt_nr AND s.dato = dr.dato)
                  AND NOT EXISTS (SELECT 1 FROM daglig_resultat dr2 WHERE dr2.ansatt_nr = dr.ansatt_nr AND dr2.dato = dr.dato
                                  AND dr2.daglig_resultat_resultat > 0 AND dr2.kategori_nr < 2000)
                  AND NOT EXISTS (SELECT 1 FROM ansatt_dato ad JOIN beregningsskjema b ON ad.ansatt_dato_mskjema = b.skjema_nr
                                  WHERE ad.ansatt_nr = dr.ansatt_nr AND ad.dato = dr.dato
                                  AND DATEPART(HH, b.skjema_arb_lengde) = 0 AND DATEPART(mi, b.skjema_arb_lengde) = 0)",
                new { FraDato = fraDato.Date, TilDato = tilDato.Date });
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// The days from fraDato up to yesterday that are not approved (ansatt_dato_godkjent is
        /// NotApproved), per position.
        /// </summary>
        public LongIdOgDatoCargoListe HentIkkeGodkjenteDager(DateTime fraDato, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, ansatte, transaction);
            var result = ListPositionDates(ansatte, transaction, nameof(HentIkkeGodkjenteDager), inPart =>
                "SELECT ansatt_nr, dato FROM ansatt_dato WHERE (" + inPart + ")" +
                " AND dato >= " + DataHelper.GetParameterName("FraDato") + " AND dato < " + DataHelper.GetParameterName("Today") +
                " AND ansatt_dato_godkjent=" + DataHelper.GetParameterName("NotApproved"),
                new { FraDato = fraDato.Date, Today = TimeProvider.Now.Date, NotApproved = (int)ApprovalStatusEnum.NotApproved });
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Runs a query of (ansatt_nr, dato) rows for the positions and groups the dates per
        /// position, in date order. No positions give an empty list without a query.
        /// </summary>
        private LongIdOgDatoCargoListe ListPositionDates(EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction, string callingMethodName,
            Func<string, string> buildSql, object parameters)
        {
            var result = new LongIdOgDatoCargoListe();
            var positionIds = ansatte.Values.Select(x => x.PositionId).Distinct().ToList();
            if (positionIds.Count == 0)
            {
                return result;
            }

            using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, callingMethodName))
            {
                var sql = buildSql(inPartHelper.GetInPart(positionIds, "ansatt_nr")) + " ORDER BY ansatt_nr, dato";
                foreach (var row in DapperHelper.Query<(long AnsattNr, DateTime Dato)>(sql, parameters, transaction))
                {
                    if (!result.ContainsKey(row.AnsattNr))
                    {
                        result.Add(row.AnsattNr, new List<DateTime>());
                    }
                    result[row.AnsattNr].Add(row.Dato);
                }
            }

            return result;
        }

        /// <summary>
        /// The daily results on fromDate in the given categories (kategoriNrs is a comma-separated
        /// list of category numbers), the positions' own rows (jobb_nr 0) only, ordered by category,
        /// keyed 1..n. Null positions give the results of all positions.
        /// </summary>
        public DagligResultatTabellListe HentKategoriResulatater(DateTime fromDate, EmployeeAssignmentCargoDictionaryList positions, string kategoriNrs, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, positions, kategoriNrs, transaction);
            var liste = new DagligResultatTabellListe();
            var categories = kategoriNrs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).Distinct().ToList();
            var positionIds = positions?.Values.Select(x => x.PositionId).Distinct().ToList();
            if (categories.Count == 0 || positionIds?.Count == 0)
            {
                Log.TraceExit(liste);
                return liste;
            }

            using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(HentKategoriResulatater)))
            {
                QueryWithParameters categoryClause = SQLHelper.ExpandInClauseAndParameterList("kategori_nr IN ({0})", categories);
                var sql = "SELECT * FROM daglig_resultat WHERE dato=" + DataHelper.GetParameterName("FromDate") + " AND jobb_nr=0 AND (" + categoryClause.Query + ")";
                if (positionIds != null)
                {
                    sql += " AND (" + inPartHelper.GetInPart(positionIds, "ansatt_nr") + ")";
                }
                sql += " ORDER BY kategori_nr, ansatt_nr";
                var parameters = new List<IDataParameter>(categoryClause.Parameters) { DataHelper.GetParameter("FromDate", fromDate.Date) };

                IDataReader reader = null;
                try
                {
                    reader = DataHelper.GetDataHelperObject().ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());
                    var r = new DagligResultatTabellReader(reader);
                    int key = 1;
                    while (reader.Read())
                    {
                        liste.Add(key++, new DagligResultatTabellCargo(r.AnsattNr, r.Dato, r.JobbNr, r.KategoriNr, r.DagligResultatInn, r.DagligResultatResultat,
                            r.DagligResultatKorreksjon, r.DagligResultatUt, r.DagligResultatResultatMin, r.DagligResultatDager, r.DagligResultatGodkjent,
                            r.DagligResultatOverfort, r.KorrigertResultat, r.KorrigertResultatMin, r.KorrigertResultatDager, r.DagligResultatInnDager,
                            r.DagligResultatUtDager, r.KorrTypeNr, r.DagligResultatKommerFra, r.FakturaTekst, r.IsLocked, r.OkBy, r.OkDate, r.IsOk));
                    }
                }
                finally
                {
                    reader?.Close();
                }
            }

            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// The number of registration corrections per position on dates from fraDato to tilDato,
        /// both included. Positions without corrections are not in the map.
        /// </summary>
        public IDictionary<long, int> HentAntallKorreksjoner(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansatte, ITransactionHelper transaction)
        {
            Log.TraceEntry(fraDato, tilDato, ansatte, transaction);
            var result = new Dictionary<long, int>();
            var positionIds = ansatte.Values.Select(x => x.PositionId).Distinct().ToList();
            if (positionIds.Count > 0)
            {
                using (var inPartHelper = new SqlInPartHelper(transaction, 200, 1000, nameof(HentAntallKorreksjoner)))
                {
                    var sql = "SELECT korr_ansatt_nr, COUNT(*) FROM stempling_korreksjon WHERE (" + inPartHelper.GetInPart(positionIds, "korr_ansatt_nr") + ")" +
                              " AND korr_dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") +
                              " GROUP BY korr_ansatt_nr";
                    foreach (var row in DapperHelper.Query<(long AnsattNr, int Antall)>(sql, new { FraDato = fraDato.Date, TilDato = tilDato.Date }, transaction))
                    {
                        result[row.AnsattNr] = row.Antall;
                    }
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// The handled warning of the position in the category, or null when there is none.
        /// </summary>
        public BehandletVarslingCargo GetBehandletVarslingByPositionAndCategory(long ansattNr, int kategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, kategoriNr, transaction);
            var result = ListBehandletVarsling(
                " WHERE ansattnr=" + DataHelper.GetParameterName("AnsattNr") + " AND kategorinr=" + DataHelper.GetParameterName("KategoriNr") + " ORDER BY varslingid DESC",
                new[] { DataHelper.GetParameter("AnsattNr", ansattNr), DataHelper.GetParameter("KategoriNr", kategoriNr) }, transaction).FirstOrDefault();
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// The handled warning of the position in the category that is postponed to fromDate or
        /// later (the latest one), or null when there is none.
        /// </summary>
        public BehandletVarslingCargo GetBehandletVarsling(long ansattNr, int kategoriNr, DateTime fromDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, kategoriNr, fromDate, transaction);
            var result = ListBehandletVarsling(
                " WHERE ansattnr=" + DataHelper.GetParameterName("AnsattNr") + " AND kategorinr=" + DataHelper.GetParameterName("KategoriNr") +
                " AND utsatttil >= " + DataHelper.GetParameterName("FromDate") + " ORDER BY utsatttil DESC",
                new[] { DataHelper.GetParameter("AnsattNr", ansattNr), DataHelper.GetParameter("KategoriNr", kategoriNr), DataHelper.GetParameter("FromDate", fromDate) },
                transaction).FirstOrDefault();
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// All handled warnings, grouped by position.
        /// </summary>
        public Dictionary<long, List<BehandletVarslingCargo>> ListAllHandledCategoryWarnings(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var map = ListBehandletVarsling(" ORDER BY ansattnr, kategorinr", new IDataParameter[0], transaction)
                .GroupBy(x => x.AnsattNr)
                .ToDictionary(x => x.Key, x => x.ToList());
            Log.TraceExit(map);
            return map;
        }

        private List<BehandletVarslingCargo> ListBehandletVarsling(string whereAndOrder, IDataParameter[] parameters, ITransactionHelper transaction)
        {
            var result = new List<BehandletVarslingCargo>();
            IDataReader reader = null;
            try
            {
                reader = DataHelper.GetDataHelperObject().ExecuteReader(transaction, CommandType.Text,
                    "SELECT " + BehandletVarslingColumns + " FROM behandletvarsling" + whereAndOrder, parameters);
                var r = new BehandletVarslingReader(reader);
                while (reader.Read())
                {
                    result.Add(new BehandletVarslingCargo(r.VarslingId, r.AnsattNr, r.KategoriNr, r.Verdi, r.UtsattTil, r.SistEndret, r.SistEndretAv));
                }
            }
            finally
            {
                reader?.Close();
            }

            return result;
        }

        /// <summary>
        /// Stores a new handled warning and returns its id (varslingid).
        /// </summary>
        public int AddBehandletVarsling(BehandletVarslingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var id = DapperHelper.ExecuteScalar<int>(
                "INSERT INTO behandletvarsling (ansattnr, kategorinr, verdi, utsatttil, sistendret, sistendretav) OUTPUT inserted.varslingid VALUES (" +
                DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("KategoriNr") + "," + DataHelper.GetParameterName("Verdi") + "," +
                DataHelper.GetParameterName("UtsattTil") + "," + DataHelper.GetParameterName("SistEndret") + "," + DataHelper.GetParameterName("SistEndretAv") + ")",
                BehandletVarslingParameters(cargo), transaction);
            Log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// Stores the value, postponement and change stamp of the handled warning with the
        /// cargo's VarslingId.
        /// </summary>
        public void UpdateBehandletVarsling(BehandletVarslingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            DapperHelper.Execute(
                "UPDATE behandletvarsling SET ansattnr=" + DataHelper.GetParameterName("AnsattNr") + ", kategorinr=" + DataHelper.GetParameterName("KategoriNr") +
                ", verdi=" + DataHelper.GetParameterName("Verdi") + ", utsatttil=" + DataHelper.GetParameterName("UtsattTil") +
                ", sistendret=" + DataHelper.GetParameterName("SistEndret") + ", sistendretav=" + DataHelper.GetParameterName("SistEndretAv") +
                " WHERE varslingid=" + DataHelper.GetParameterName("VarslingId"),
                BehandletVarslingParameters(cargo), transaction);
            Log.TraceExit();
        }

        private static object BehandletVarslingParameters(BehandletVarslingCargo cargo)
        {
            return new
            {
                cargo.VarslingId,
                cargo.AnsattNr,
                cargo.KategoriNr,
                Verdi = DataHelper.DbNullToNull(DataHelper.DoubleMin2dnull(cargo.Verdi)),
                UtsattTil = DataHelper.DbNullToNull(DataHelper.EmptyDateTime2Null(cargo.UtsattTil)),
                SistEndret = DataHelper.DbNullToNull(DataHelper.EmptyDateTime2Null(cargo.SistEndret)),
                cargo.SistEndretAv
            };
        }
    }
}
