/*
 * Produces a tab-indented text schedule of employees and their shifts over a manual export period.
 * GetHogiaPersonSchemaCargo loads employees into _anstalldListe and calls GetHogiaAnstalldListe.
 * For each employee, that method calls GetHogiaArbetsPassInUse to fetch scheme days and cache each
 * distinct schema's times in _alleSchemaExportListe. It then calls GetHogiaArbetsPassListe to turn
 * each day into a shift with start and end dates. CreateHogiaPersonSchema renders the result as
 * Filhuvud, PStart/PSlut and Arbetspass blocks. The parameterless constructor leaves the period
 * and cache null, so the schedule-building methods need the ManualExportCargo constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Integration;
using Calmeria.Service.Utlaan;

namespace Calmeria.Service.Integration.Export;

public class SweedishSchemaExportService : AbstractService
{
    public SweedishSchemaExportService()
    {
        Log.TraceEntry();

        Log.TraceExit();
    }

    public SweedishSchemaExportService(ManualExportCargo meCargo)
    {
        Log.TraceEntry();

        // Each instance starts with an empty schema cache, so every export run loads each schema
        // from the database again.
        _alleSchemaExportListe = new List<HogiaSchemaExportCargo>();
        _manualExportCargo = meCargo;

        Log.TraceExit();
    }

    public HogiaPersonSchemaCargo GetHogiaPersonSchemaCargo()
    {
        return GetHogiaPersonSchemaCargo(null);
    }

    internal HogiaPersonSchemaCargo GetHogiaPersonSchemaCargo(ITransactionHelper transaction)
    {
        Log.TraceEntry(transaction);
        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);
        HogiaPersonSchemaCargo hpsCargo = new HogiaPersonSchemaCargo();
        // DateTime.Now gives the server's local time for the header stamp, wrapped as
        // "\tDatumTid=#...#".
        DateTime idag = DateTime.Now;
        hpsCargo.DatumTid = "\tDatumTid=#" + idag.ToString(DATUMTID_DATE_FORMAT) + "#";
        try
        {
            // An empty id list is passed with the export period.
            _anstalldListe = _swedishShemaExportSqlDb.ListEmployeeDetailsForSweedishSchemaExport(new List<long>(), _manualExportCargo.Fromdate, _manualExportCargo.Todate, transObj);
            // The non-null transObj is passed down, so the nested methods never abort or finalize
            // it; only this method does, when it owns the transaction.
            hpsCargo.AnstalldListe = GetHogiaAnstalldListe(transObj);
        }
        catch
        {
            if (transaction == null)
            {
                transObj.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(hpsCargo);

        return hpsCargo;
    }

    private List<HogiaAnstalldCargo> GetHogiaAnstalldListe(ITransactionHelper transaction)
    {
        Log.TraceEntry(transaction);

        List<HogiaAnstalldCargo> hogiaAnstalldListe = new List<HogiaAnstalldCargo>();
        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);
        // Both ends of the period are counted. With Fromdate on the 1st and Todate on the 7th,
        // span.Days is 6 and the length is 7. Days also drops any time-of-day remainder.
        TimeSpan span = _manualExportCargo.Todate - _manualExportCargo.Fromdate;
        var periodLength = span.Days + 1;

        try
        {
            foreach (var anstalld in _anstalldListe)
            {
                var hogiaAnstalldCargo = new HogiaAnstalldCargo
                {
                    AnstallningsNummer = anstalld.ExternalEmployeeId.ToString(),
                    StartDatum = "\tStartDatum=#" + _manualExportCargo.Fromdate.ToString(GENERELL_DATE_FORMAT) + "#",
                    Langd = "\tLängd=" + periodLength.ToString()
                };

                // This lookup fills the shared schema cache that GetHogiaArbetsPassListe reads
                // next, so the two calls must stay in this order.
                var aakCargoList = GetHogiaArbetsPassInUse(anstalld.AnsattNr, transObj);
                // An employee with no scheme days is still added, without shifts assigned here.
                if (aakCargoList != null && aakCargoList.Count > 0)
                {
                    hogiaAnstalldCargo.ArbetsPassListe = GetHogiaArbetsPassListe(aakCargoList, transObj);
                }

                hogiaAnstalldListe.Add(hogiaAnstalldCargo);
            }
        }
        catch
        {
            if (transaction == null)
            {
                transObj.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(hogiaAnstalldListe);

        // Sorting on the number string keeps entries with the same number adjacent, which
        // CreateHogiaAnstalld needs for its blocks. The order is string order, so "10" comes
        // before "9".
        return hogiaAnstalldListe.OrderBy(r => r.AnstallningsNummer).ToList();
    }

    private List<AnsattAvvikKalenderCargo> GetHogiaArbetsPassInUse(long anstalldNr, ITransactionHelper transaction)
    {
        Log.TraceEntry(anstalldNr, transaction);
        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        var anstNrList = new List<long>
        {
            anstalldNr
        };
        // A new UtlaanService and SQL accessor are created for every employee looked up.
        UtlaanService uService = new UtlaanService();
        SweedishSchemaExportSQLDB swedishSchemaExportSqldb = new SweedishSchemaExportSQLDB();
        List<AnsattAvvikKalenderCargo> aakCargoList = null;

        try
        {
            aakCargoList = uService.ListSchemesForPositions(anstNrList, _manualExportCargo.Fromdate, _manualExportCargo.Todate, transObj);

            foreach (var aakCargo in aakCargoList)
            {
                // Once a schema is cached, it is not queried again for the rest of this instance.
                // A schema with no passes is never cached, so it is queried again at each later
                // occurrence, and its days are skipped when shifts are built.
                if (_alleSchemaExportListe.Find(cargo => cargo.SkjemaNr == aakCargo.MSkjemaNr) == null)
                {
                    HogiaSchemaExportCargo tillgSkjema = new HogiaSchemaExportCargo();
                    var listFromHogiaArbetsPass = swedishSchemaExportSqldb.ListHogiaArbetsPass(aakCargo.MSkjemaNr, transObj);

                    if (listFromHogiaArbetsPass.Count > 0)
                    {
                        // The cached time span runs from the first pass's start to the last pass's
                        // end. Work length and DognUtvidelseMinus are taken from the first pass
                        // only.
                        tillgSkjema.FraKlokke = listFromHogiaArbetsPass[0].FraKlokke;
                        tillgSkjema.TilKlokke = listFromHogiaArbetsPass[listFromHogiaArbetsPass.Count - 1].TilKlokke;
                        tillgSkjema.SkjemaArbLengde = listFromHogiaArbetsPass[0].SkjemaArbLengde;
                        tillgSkjema.SkjemaNr = aakCargo.MSkjemaNr;
                        tillgSkjema.DognUtvidelseMinus = listFromHogiaArbetsPass[0].DognUtvidelseMinus;
                        _alleSchemaExportListe.Add(tillgSkjema);
                    }
                }
            }
        }
        catch
        {
            if (transaction == null)
            {
                transObj.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(aakCargoList);

        return aakCargoList;
    }

    private List<HogiaArbetspassCargo> GetHogiaArbetsPassListe(List<AnsattAvvikKalenderCargo> aakcListe, ITransactionHelper transaction)
    {
        Log.TraceEntry(aakcListe, transaction);

        List<HogiaArbetspassCargo> hogiaArbetsPassListe = new List<HogiaArbetspassCargo>();
        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            foreach (var aakCargo in aakcListe)
            {
                var hogiaSchemaExportCargo = _alleSchemaExportListe.Find(cargo => cargo.SkjemaNr == aakCargo.MSkjemaNr);
                if (hogiaSchemaExportCargo == null)
                {
                    continue; //If no match, move on
                }

                var hogiaArbetspassCargo = new HogiaArbetspassCargo();
                var startDag = aakCargo.Dato;
                var skjemaArbLengde = hogiaSchemaExportCargo.SkjemaArbLengde;
                // For a 22:00 to 06:00 schema the difference is -16 hours, so the shift is treated
                // as crossing midnight. For 08:00 to 16:00 it is 8 hours, and both dates stay on
                // Dato.
                var tidsDifferens = hogiaSchemaExportCargo.TilKlokke - hogiaSchemaExportCargo.FraKlokke;
                var slutDag = startDag;

                //Check if shift ends at next day (shift ends after midnight)
                if (tidsDifferens.Hours < 0)
                {
                    // For that 22:00 to 06:00 schema on day D, a DognUtvidelseMinus of 0 gives
                    // StartDag D and SlutDag D+1; any other value gives StartDag D-1 and SlutDag
                    // D.
                    if (hogiaSchemaExportCargo.DognUtvidelseMinus == 0)
                    {
                        //Shift starts this day, and ends next day
                        slutDag = startDag.AddDays(1);
                    }
                    else
                    {
                        //Shift starts previous day, and ends this day
                        startDag = slutDag.AddDays(-1);
                    }
                }

                hogiaArbetspassCargo.SkjemaNr = aakCargo.MSkjemaNr;
                // Dates and times are wrapped in # delimiters, like the header values. Langd is
                // the schema work length written as hours and minutes.
                hogiaArbetspassCargo.StartDag = "#" + startDag.ToString(GENERELL_DATE_FORMAT) + "#";
                hogiaArbetspassCargo.StartTid = "#" + hogiaSchemaExportCargo.FraKlokke.ToString(ARBETSPASS_HOUR_FORMAT) + "#";
                hogiaArbetspassCargo.SlutDag = "#" + slutDag.ToString(GENERELL_DATE_FORMAT) + "#";
                hogiaArbetspassCargo.SlutTid = "#" + hogiaSchemaExportCargo.TilKlokke.ToString(ARBETSPASS_HOUR_FORMAT) + "#";
                hogiaArbetspassCargo.Langd = "#" + skjemaArbLengde.ToString(ARBETSPASS_HOUR_FORMAT) + "#";
                hogiaArbetsPassListe.Add(hogiaArbetspassCargo);
            }
        }
        catch
        {
            if (transaction == null)
            {
                transObj.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(hogiaArbetsPassListe);

        return hogiaArbetsPassListe;
    }

    internal StringBuilder CreateHogiaPersonSchema(HogiaPersonSchemaCargo hpsCargo)
    {
        // The header block is the literal Filhuvud line, then Typ, SkapadAv and DatumTid, each on
        // its own line. Typ and SkapadAv are not set in this service and are written as the cargo
        // holds them.
        StringBuilder skrivVioFil = new StringBuilder("Filhuvud");

        skrivVioFil.Append(Environment.NewLine);

        skrivVioFil.Append(hpsCargo.Typ);
        skrivVioFil.Append(Environment.NewLine);

        skrivVioFil.Append(hpsCargo.SkapadAv);
        skrivVioFil.Append(Environment.NewLine);

        skrivVioFil.Append(hpsCargo.DatumTid);
        skrivVioFil.Append(Environment.NewLine);

        skrivVioFil.Append(CreateHogiaAnstalld(hpsCargo.AnstalldListe));
        return skrivVioFil;
    }

    private string CreateHogiaAnstalld(IEnumerable<HogiaAnstalldCargo> hacListe)
    {
        StringBuilder skrivVioFil = new StringBuilder();
        HogiaAnstalldCargo prevCargo = null;

        foreach (HogiaAnstalldCargo hogiaAnstalldCargo in hacListe)
        {
            // A header is written only when the number differs from the previous entry, so
            // consecutive entries that share a number merge into one PStart block.
            if (prevCargo == null || prevCargo.AnstallningsNummer != hogiaAnstalldCargo.AnstallningsNummer)
            {
                skrivVioFil.Append("PStart");
                skrivVioFil.Append(Environment.NewLine);

                skrivVioFil.Append(hogiaAnstalldCargo.Typ);
                skrivVioFil.Append(Environment.NewLine);

                skrivVioFil.Append("\tAnställningsnummer=");
                skrivVioFil.Append(hogiaAnstalldCargo.AnstallningsNummer);
                skrivVioFil.Append(Environment.NewLine);

                skrivVioFil.Append(hogiaAnstalldCargo.StartDatum);
                skrivVioFil.Append(Environment.NewLine);

                skrivVioFil.Append(hogiaAnstalldCargo.Langd);
                skrivVioFil.Append(Environment.NewLine);
            }

            // Every entry's shifts are appended inside the block that is currently open.
            skrivVioFil.Append(CreateHogiaArbetsPass(hogiaAnstalldCargo.ArbetsPassListe));

            // PSlut closes the block after the last entry with this employee number.
            if (hacListe.Last(cargo => cargo.AnstallningsNummer == hogiaAnstalldCargo.AnstallningsNummer) == hogiaAnstalldCargo)
            {
                skrivVioFil.Append("PSlut");
                skrivVioFil.Append(Environment.NewLine);
            }

            prevCargo = hogiaAnstalldCargo;
        }

        return skrivVioFil.ToString();
    }

    private string CreateHogiaArbetsPass(IEnumerable<HogiaArbetspassCargo> hapcListe)
    {
        StringBuilder skrivVioFil = new StringBuilder();
        // Each shift becomes an Arbetspass line followed by five double-tabbed key=value lines.
        foreach (HogiaArbetspassCargo hogiaArbetspassCargo in hapcListe)
        {
            skrivVioFil.Append("\tArbetspass");
            skrivVioFil.Append(Environment.NewLine);

            skrivVioFil.Append("\t\tStartDag=");
            skrivVioFil.Append(hogiaArbetspassCargo.StartDag);
            skrivVioFil.Append(Environment.NewLine);

            skrivVioFil.Append("\t\tStartTid=");
            skrivVioFil.Append(hogiaArbetspassCargo.StartTid);
            skrivVioFil.Append(Environment.NewLine);

            skrivVioFil.Append("\t\tSlutDag=");
            skrivVioFil.Append(hogiaArbetspassCargo.SlutDag);
            skrivVioFil.Append(Environment.NewLine);

            skrivVioFil.Append("\t\tSlutTid=");
            skrivVioFil.Append(hogiaArbetspassCargo.SlutTid);
            skrivVioFil.Append(Environment.NewLine);

            skrivVioFil.Append("\t\tLängd=");
            skrivVioFil.Append(hogiaArbetspassCargo.Langd);
            skrivVioFil.Append(Environment.NewLine);
        }

        return skrivVioFil.ToString();
    }

    public List<SweedishSchemaEmployeeDataCargo> ListSweedishSchemaEmployeeDataCargo(List<long> ansattNrList, DateTime fromDate, DateTime toDate)
    {
        return ListSweedishSchemaEmployeeDataCargo(ansattNrList, fromDate, toDate, null);
    }

    internal List<SweedishSchemaEmployeeDataCargo> ListSweedishSchemaEmployeeDataCargo(List<long> ansattNrList, DateTime fromDate, DateTime toDate,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(ansattNrList, transaction);

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);
        // This empty list is replaced by the data layer's result when the call succeeds.
        List<SweedishSchemaEmployeeDataCargo> returnCargoList = new List<SweedishSchemaEmployeeDataCargo>();

        try
        {
            SweedishSchemaExportSQLDB swedishSchemaExportSqldb = new SweedishSchemaExportSQLDB();
            returnCargoList = swedishSchemaExportSqldb.ListEmployeeDetailsForSweedishSchemaExport(ansattNrList, fromDate, toDate, transObj);
        }
        catch (Exception ex)
        {
            // Before the abort, the failure is logged through ExportService as well as the trace
            // log.
            _exportService.Logingformat(String.Empty, "Error while retrieving EmployeeDetails of Sweedish Schema.", TraceLogManager.LoggingLevelsEnum.ERROR, false,
                false);
            Log.TraceCatch(ex);

            if (transaction == null)
            {
                transObj.Abort();
            }
            Log.TraceCatch(ex);
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(returnCargoList);

        return returnCargoList;
    }

    private readonly ExportService _exportService = new ExportService();

    private readonly Cargo.Integration.Export.ManualExportCargo _manualExportCargo;
    /// <summary>
    /// Schema times shared by all employees in one export, looked up by SkjemaNr with a linear
    /// Find.
    /// </summary>
    private readonly List<HogiaSchemaExportCargo> _alleSchemaExportListe;
    private readonly SweedishSchemaExportSQLDB _swedishShemaExportSqlDb = new SweedishSchemaExportSQLDB();
    /// <summary>
    /// Set by GetHogiaPersonSchemaCargo and read by GetHogiaAnstalldListe; it stays null until that
    /// first call.
    /// </summary>
    private List<SweedishSchemaEmployeeDataCargo> _anstalldListe;

    /// <summary>
    /// HH is the 24-hour clock, so 22:00 stays 22:00 rather than 10:00.
    /// </summary>
    private const string ARBETSPASS_HOUR_FORMAT = "HH:mm";
    private const string DATUMTID_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
    private const string GENERELL_DATE_FORMAT = "yyyy-MM-dd";
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SweedishSchemaExportService));
}
