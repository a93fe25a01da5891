/*
 * Builds the project hours report as a single XML document. The report cargo is made from this
 * instance's settings, and the headings for any chosen project fields are looked up. The rows are
 * then fetched as a DataSet, cut down to the jobs set up for the employee or user when there are
 * any, and turned into XML. Two parallel lists are then built: the dataset column keys for the
 * chosen layout and their display headings in the same order. The data is formatted with the keys,
 * and the heading list is applied to the result afterwards.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    /// <summary>
    /// Project hours report: hours per project, with optional detail by department, employee and
    /// category and optional project field columns.
    /// </summary>
    [Serializable]
    public class ProsjektTimerRapport : RapportBase
    {
        public bool NullValuesPfield1 { get; set; }
        public bool NullValuesPfield2 { get; set; }
        public bool NullValuesPfield3 { get; set; }
        public bool NullValuesPfield4 { get; set; }
        public bool NullValuesPfield5 { get; set; }
        /// <summary>
        /// Passed straight to the data query in HentRapport; nothing else in this class reads it.
        /// </summary>
        public bool IsRunFromDashboard { get; set; }

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProsjektTimerRapport));

        public ProsjektTimerRapport()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Always returns a list with exactly one document. Any failure while reading or filtering
        /// the data is logged and rethrown, so no partial report is returned.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(SupportLibrary.Data.ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var rprSql = new RapporteringSqlDB();
            var jobbService = new JobbService();
            var grunndataService = new GrunndataService();
            var pfeltNavn = new List<string>();
            // Kept in step with pfeltNavn: display heading at index i, dataset column name Pfelt1
            // to Pfelt5 at the same index.
            var pfeltNavn2 = new List<string>();

            var timerPrCargo = RapportAssembler.CreateProjectHoursReportCargo(this);
            // The headings are added in the order of PfeltListeListe, so the field columns appear
            // in the report in that same order.
            if (timerPrCargo.VisPfelter)
            {
                foreach (var pfeltListe in timerPrCargo.PfeltListeListe)
                {
                    switch (pfeltListe.PfeltType)
                    {
                        case PfeltTypeEnum.pfelt1:
                            // The heading text for each project field is read from the system
                            // values, so it follows the site's own naming of the field.
                            pfeltNavn.Add(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt1, transaction));
                            pfeltNavn2.Add("Pfelt1");
                            break;
                        case PfeltTypeEnum.pfelt2:
                            pfeltNavn.Add(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt2, transaction));
                            pfeltNavn2.Add("Pfelt2");
                            break;
                        case PfeltTypeEnum.pfelt3:
                            pfeltNavn.Add(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt3, transaction));
                            pfeltNavn2.Add("Pfelt3");
                            break;
                        case PfeltTypeEnum.pfelt4:
                            pfeltNavn.Add(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt4, transaction));
                            pfeltNavn2.Add("Pfelt4");
                            break;
                        case PfeltTypeEnum.pfelt5:
                            pfeltNavn.Add(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.pfelt5, transaction));
                            pfeltNavn2.Add("Pfelt5");
                            break;
                    }
                }
            }
            var jobList = new LongIdOgStrengListe();
            XmlDocumentSerializable rapportData = new XmlDocumentSerializable();

            // Hvilke pfelter skal vises
            long numberOfPfields = timerPrCargo.PfeltListeListe.Count;
            SettSpraakkode();
            Tittel = WinTid.Prosjekt_TimerPrProsjekt;
            try
            {
                // The project field setup is looked up by employee number and user id. When it is
                // empty, jobList stays empty, no filtering happens, and every row from the query
                // is kept.
                StringIdOgStringListe pfeltListe = jobbService.ListPfeltOppsettPaaAnsattEllerBruker(timerPrCargo.AnsattNr, timerPrCargo.BrukerId, transaction);
                if (pfeltListe.Count > 0)
                {
                    jobList = jobbService.HentJobbListe(pfeltListe, transaction);
                }
                var ds = rprSql.TimerPrProsjektRapport(timerPrCargo, transaction, IsRunFromDashboard);
                // Hvis en eller flere jobber er valgt
                if (jobList.Count > 0)
                {
                    // Clone copies only the schema; matching rows are imported and the table
                    // replaced, so ds.Tables[0] then holds only the selected jobs.
                    var temp = ds.Tables[0].Clone();
                    foreach (System.Data.DataRow item in ds.Tables[0].Rows)
                    {
                        // The cast assumes JobNumber is a non-null decimal; DBNull or another
                        // numeric type throws InvalidCastException.
                        var jobNumber = (decimal)item["JobNumber"];
                        // The decimal is truncated to long before lookup, so a JobNumber of 1042
                        // is matched against key 1042.
                        if (jobList.ContainsKey((long)jobNumber))
                        {
                            temp.ImportRow(item);
                        }
                    }
                    ds.Tables.Remove(ds.Tables[0]);
                    ds.Tables.Add(temp);
                }
                // Commits pending row states so GetXml writes the rows as current data.
                ds.Tables[0].AcceptChanges();
                // GetXml writes the DataSet with its table rows as elements, and this becomes the
                // raw data that the formatting below works on.
                rapportData.LoadXml(ds.GetXml());
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            // Only the hours column is formatted as numeric in every layout.
            var fp = new FormatParameters { NumeriskeKolonner = new[] { "Timer" } };

            // Detail mode adds the department, employee and category columns and a total column;
            // summary mode shows only the project, its number, any project fields and the hours.
            if (VisDetaljer)
            {
                if (timerPrCargo.VisPfelter)
                {
                    var kolonner = new List<string>() { "Prosjekt", "JobNumber" };
                    var newNames = new List<string>() { WinTid.WinTid_Generell_Prosjekt, WinTid.WinTid_Generell_Nr };
                    // For example, with two project fields chosen, the keys are Prosjekt,
                    // JobNumber, the two Pfelt keys and then the six detail keys. That gives ten
                    // keys and ten headings, matched by position.
                    for (int i = 0; i < numberOfPfields; i++)
                    {
                        kolonner.Add(pfeltNavn2[i]);
                        newNames.Add(pfeltNavn[i]);
                    }
                    kolonner.AddRange(new[]
                    {
                    "DepartmentNo",
                    "Department",
                    "EmployeeId",
                    "Employee",
                    "KategoriNavn",
                    "Timer"
                });
                    newNames.AddRange(new[]
                    {
                    WinTid.WinTid_Generell_AvdelingNr,
                    WinTid.WinTid_Generell_Avdeling,
                    WinTid.WinTid_Generell_Ansattnr,
                    WinTid.WinTid_Generell_Ansatt,
                    WinTid.WinTid_Generell_Kategori,
                    WinTid.WinTid_Generell_Timer
                });
                    fp.Kolonner = kolonner.ToArray();
                    // pfeltNavn is reused to hold the full heading list, which must line up one to
                    // one with fp.Kolonner for ByttKolonneOverskrifter.
                    pfeltNavn = newNames;
                }
                else
                {
                    fp.Kolonner = new[]
                    {
                        "Prosjekt",
                        "JobNumber",
                        "DepartmentNo",
                        "Department",
                        "EmployeeId",
                        "Employee",
                        "KategoriNavn",
                        "Timer"
                    };
                    // These are the same eight keys as above, with one heading for each in the
                    // same order.
                    pfeltNavn = new List<string>() { WinTid.WinTid_Generell_Prosjekt, WinTid.WinTid_Generell_Nr, WinTid.WinTid_Generell_AvdelingNr, WinTid.WinTid_Generell_Avdeling, WinTid.WinTid_Generell_Ansattnr, WinTid.WinTid_Generell_Ansatt, WinTid.WinTid_Generell_Kategori, WinTid.WinTid_Generell_Timer };
                }

                // Totals are grouped by department when sorted by department, otherwise by
                // project.
                if (Sortering == SorteringTypeEnum.Avdeling)
                {
                    fp.TotalKolonne = "Department";
                }
                else
                {
                    fp.TotalKolonne = "Prosjekt";
                }
            }
            else
            {
                if (timerPrCargo.VisPfelter)
                {
                    var kolonner = new List<string>() { "Prosjekt", "JobNumber" };
                    var colNames = new List<string>() { WinTid.WinTid_Generell_Prosjekt, WinTid.WinTid_Generell_Nr };

                    for (int i = 0; i < numberOfPfields; i++)
                    {
                        kolonner.Add(pfeltNavn2[i]);
                        colNames.Add(pfeltNavn[i]);
                    }
                    // Hours always come last, after any project field columns.
                    kolonner.Add("Timer");
                    colNames.Add(WinTid.WinTid_Generell_Timer);
                    fp.Kolonner = kolonner.ToArray();
                    pfeltNavn = colNames;
                }
                else
                {
                    // In the summary layout without project fields, only three columns remain, so
                    // the report shows one line per project with its number and hours.
                    fp.Kolonner = new[]
                    {
                        "Prosjekt",
                        "JobNumber",
                        "Timer"
                    };
                    pfeltNavn = new List<string>() { WinTid.WinTid_Generell_Prosjekt, WinTid.WinTid_Generell_Nr, WinTid.WinTid_Generell_Timer };
                }
            }
            // The report is formatted with the column keys and numeric and total settings in fp.
            rapportData = GenererRapportXML(rapportData, fp, true, false);
            // At this point pfeltNavn holds the full heading list for the chosen layout, not only
            // the project field names, and it lines up with fp.Kolonner.
            rapportData = ByttKolonneOverskrifter(rapportData, pfeltNavn.ToArray());
            Log.TraceExit(rapportData);
            return new List<XmlDocumentSerializable> { rapportData };
        }
    }
}
