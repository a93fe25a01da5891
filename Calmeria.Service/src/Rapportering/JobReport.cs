/*
 * Builds a grouped job report from daily results, result corrections, clock pairs and part
 * supplements, and renders it as one XML table. HentRapport loads all rows through
 * RapporteringSqlDB in the order of the chosen sort fields and sizes the per-level sum lists from
 * the header categories. It then runs MarkHeaderGroups, MarkSummaryGroups and MarkDisplayRows,
 * which set flags on each result row by comparing it with its neighbours. One loop over the
 * flagged rows fills _displayList with group headers outermost first, then detail, correction,
 * clock-pair and supplement rows, then subtotals innermost first, and a grand total is appended
 * last. GenerateJobReportXml walks that list to write Row and Columns elements, and because the
 * helpers share the instance fields instead of taking them as parameters, they depend on
 * HentRapport's order of calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The constructor only records the report type, and HentRapport does the whole build. The
    /// private fields below hold one build's working data. Each helper reads them directly, so a
    /// helper called before HentRapport has filled them finds them unset or empty.
    /// </summary>
    [Serializable]
    public class JobReport : RapportBase
    {
        /// <summary>
        /// Static, so every instance writes to the same trace logger for this type. Methods log
        /// entry, exit and caught exceptions through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(JobReport));
        /// <summary>
        /// Categories that get a column in the report, built by CreateHeaderCategories from the
        /// categories found in results and corrections. It stays null when there are no result
        /// rows, which is why GenerateJobReportXml tests it before use.
        /// </summary>
        private KategoriListe _headerCategoryList;
        /// <summary>
        /// Result rows from ListJobReportResults in sort order. The Mark methods write their group
        /// and row flags onto these objects. Every helper that takes a rowNo compares other data
        /// against the values of _resultList[rowNo].
        /// </summary>
        private List<JobReportResultsCargo> _resultList;

        /// <summary>
        /// These six constants serve two roles. As an index into SortingList.IDListe() they name a
        /// sort position, and as a value stored there they name a field: 0 for the employee and 1
        /// to 5 for the five project fields. For example, IDListe()[SortPfield1] is the field
        /// chosen second, and that field may well be the employee.
        /// </summary>
        private const int SortEmployee = 0;
        private const int SortPfield1 = 1;
        private const int SortPfield2 = 2;
        private const int SortPfield3 = 3;
        private const int SortPfield4 = 4;
        private const int SortPfield5 = 5;

        /// <summary>
        /// Ordered output of HentRapport. When there are result rows, its last entry is the grand
        /// total flagged SummaryRow, which GenerateJobReportXml writes apart from the other rows.
        /// </summary>
        private List<JobReportDisplayCargo> _displayList;

        /// <summary>
        /// One running-sum list per sort level, 0 to 5, each holding one slot per header category
        /// in sorted order. CreateHeaderCategories adds the slots, Summer adds values, and
        /// HentRapport zeroes a level's list whenever it writes a group header at that level.
        /// </summary>
        private readonly List<double> _categorySummaryList0 = new List<double>();
        private readonly List<double> _categorySummaryList1 = new List<double>();
        private readonly List<double> _categorySummaryList2 = new List<double>();
        private readonly List<double> _categorySummaryList3 = new List<double>();
        private readonly List<double> _categorySummaryList4 = new List<double>();
        private readonly List<double> _categorySummaryList5 = new List<double>();

        /// <summary>
        /// Part supplements for the period. The empty default is what the supplement lookups see
        /// when ListJobReportTillegg is not called.
        /// </summary>
        private List<JobReportTilleggCargo> _tilleggList = new List<JobReportTilleggCargo>();

        /// <summary>
        /// Clock pairs carrying quantity and scrap, used for the quantity and scrap subtotals and
        /// the grand total. It keeps its empty default unless MedAntallOgVrak is set, so those sums
        /// then come out as zero.
        /// </summary>
        private RelationCargoList<JobReportStempParCargo> _stemplingParList = new RelationCargoList<JobReportStempParCargo>();

        /// <summary>
        /// Result corrections for the period. Detail rows match them by employee and date, and
        /// subtotals match them by date range and sort keys.
        /// </summary>
        private List<JobbReportKorreksjonerCargo> _korreksjonerList = new List<JobbReportKorreksjonerCargo>();

        /// <summary>
        /// Only the report type is set here. No data is loaded until HentRapport runs.
        /// </summary>
        public JobReport()
        {
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.JobReport;
            Log.TraceExit();
        }

        /// <summary>
        /// Funksjonen tar seg av summereingen av kategorier
        /// </summary>
        /// <param name="jrCargo"></param>
        /// <param name="verdi"></param>
        /// <param name="kategoriNr"></param>
        private void Summer(JobReportCargo jrCargo, double verdi, int kategoriNr)
        {
            // Summary lists are indexed by a category's position in the sorted header list, not by
            // its number, so the position is looked up first. This requires CreateHeaderCategories
            // to have filled the lists to the same length.
            var index = _headerCategoryList.SortedListOnIDOfKategoriCargos().FindIndex(id => id == _headerCategoryList[kategoriNr]);
            // Level 0 takes every value, with no condition, since the outermost sort level always
            // exists. For example, a value of 2.5 for the category at sorted position 1 raises
            // _categorySummaryList0[1] by 2.5. With three sort levels, lists 1 and 2 rise by the
            // same amount.
            _categorySummaryList0[index] += verdi;
            // Level N's running sum is only kept when at least N+1 sort levels are chosen. With
            // two sort levels, lists 0 and 1 grow and lists 2 to 5 stay at zero.
            if (jrCargo.SortingList.Count > 1)
            {
                _categorySummaryList1[index] += verdi;
            }
            if (jrCargo.SortingList.Count > 2)
            {
                _categorySummaryList2[index] += verdi;
            }
            if (jrCargo.SortingList.Count > 3)
            {
                _categorySummaryList3[index] += verdi;
            }
            if (jrCargo.SortingList.Count > 4)
            {
                _categorySummaryList4[index] += verdi;
            }
            if (jrCargo.SortingList.Count > 5)
            {
                _categorySummaryList5[index] += verdi;
            }
        }

        /// <summary>
        /// Builds the whole report. It fetches the rows, marks group boundaries on them, and turns
        /// them into an ordered display list of headers, detail rows, supplement rows, subtotals
        /// and a final total. It then renders that list as XML. With no result rows, only the
        /// heading and the column row are produced.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            // A single data-access object serves every load in this build. Each call is passed the
            // caller's transaction, so all reads run inside it.
            var dbRapport = new RapporteringSqlDB();
            // The display list is replaced at the start of each call, so rows from an earlier
            // build on this instance do not reappear.
            _displayList = new List<JobReportDisplayCargo>();

            // Holds the sort position of the most recently written group header and is passed as
            // the filter depth to the supplement and sum lookups for detail rows. It starts at 0,
            // and the first row always carries IsNewGroup1, which sets it to 0 again before any
            // detail row is built.
            int currentSortLevel = 0;
            // The request cargo built from this report's settings carries the language code, the
            // sort list, the period and the option flags that are read throughout the build.
            var jrCargo = RapportAssembler.CreateJobReportCargo(this);
            // The sort order must match the grouping that the Mark methods expect. They compare
            // neighbouring rows, so the rows must arrive sorted by the chosen sort fields in the
            // chosen order.
            string sortOrder = SortOrder(jrCargo);

            // The UI culture is set before any resource string is read, so the title and all
            // labels come out in the report's language.
            var culture = new CultureInfo(jrCargo.Spraakkode);
            Thread.CurrentThread.CurrentUICulture = culture;

            Tittel = WinTid.JobReport;

            // Any exception from loading or building is traced and rethrown unchanged, so no
            // partial XML is produced.
            try
            {
                // Result rows come back ordered by sortOrder. The Mark methods below rely on that
                // order when they compare each row with the one before it.
                _resultList = dbRapport.ListJobReportResults(jrCargo, sortOrder, transaction);

                // With no result rows, everything below is skipped: _headerCategoryList stays
                // null, _displayList stays empty, and no total row is created.
                if (_resultList.Count > 0)
                {
                    // Corrections, clock pairs and supplements are only fetched when there are
                    // result rows. Otherwise the lists keep their empty defaults.
                    _korreksjonerList = dbRapport.ListJobReportKorreksjon(jrCargo, sortOrder, transaction);

                    // Clock pairs are only loaded when quantities and scrap are wanted. Otherwise
                    // the totals below sum over an empty list.
                    if (jrCargo.MedAntallOgVrak)
                    {
                        _stemplingParList = dbRapport.ListJobReportStempParCargo(jrCargo, sortOrder, transaction);
                    }
                    // Supplements are loaded whenever there are results, whatever the quantity and
                    // scrap option is set to.
                    _tilleggList = dbRapport.ListJobReportTillegg(jrCargo, sortOrder, transaction);
                    // Header categories must exist before the marking and summing steps, because
                    // those read _headerCategoryList and the summary lists it sizes.
                    _headerCategoryList = CreateHeaderCategories(jrCargo, transaction);

                    // Header flags, summary flags and display-row flags must all be set before the
                    // loop below, which only reads them.
                    MarkHeaderGroups(jrCargo);
                    MarkSummaryGroups(jrCargo);
                    MarkDisplayRows(jrCargo);

                    // Reused for every display row created in the loop. Each branch assigns a new
                    // object before filling it, so rows already in _displayList are not
                    // overwritten.
                    JobReportDisplayCargo jrdCargo;
                    // For each result row the order is: group headers, then detail rows with their
                    // correction, clock-pair and supplement rows, then subtotals. A row without
                    // CreateDisplayRow adds no detail rows, because the first row of its date and
                    // key run has already gathered every matching result itself.
                    for (int i = 0; i < _resultList.Count; i++)
                    {
                        // Group headers are written from the outermost level inward. A change at
                        // one level has already flagged all deeper levels, so their headers follow
                        // in order.
                        if (_resultList[i].IsNewGroup1)
                        {
                            // A new top-level group restarts the running sums for that level.
                            for (int j = 0; j < _categorySummaryList0.Count; j++)
                            {
                                _categorySummaryList0[j] = 0;
                            }

                            // The header shows the value, taken from this row, of the field chosen
                            // at position 0, for example the employee's external id and name.
                            // IsNewGroup1 makes the XML writer print it in bold.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortEmployee], i, transaction),
                                IsNewGroup = true,
                                IsNewGroup1 = true
                            };
                            // currentSortLevel records the deepest header written so far. The
                            // supplement lookups filter on sort fields up to that level.
                            currentSortLevel = SortEmployee;

                            // Added before any deeper header for the same row, so the outer header
                            // comes first in the display list.
                            _displayList.Add(jrdCargo);
                        }

                        // Deeper levels are only shown when that many sort fields were chosen. A
                        // flag set on a level beyond SortingList.Count is ignored here.
                        if (_resultList[i].IsNewGroup2 && jrCargo.SortingList.Count > 1)
                        {
                            for (int j = 0; j < _categorySummaryList1.Count; j++)
                            {
                                _categorySummaryList1[j] = 0;
                            }

                            // Second-level header for the field chosen at position 1. Without
                            // IsNewGroup1 it is printed in normal weight.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield1], i, transaction),
                                IsNewGroup = true
                            };
                            currentSortLevel = SortPfield1;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsNewGroup3 && jrCargo.SortingList.Count > 2)
                        {
                            for (int j = 0; j < _categorySummaryList2.Count; j++)
                            {
                                _categorySummaryList2[j] = 0;
                            }

                            // Third-level header for the field at position 2. Its sum list is
                            // reset first, like those above.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield2], i, transaction),
                                IsNewGroup = true
                            };
                            currentSortLevel = SortPfield2;
                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsNewGroup4 && jrCargo.SortingList.Count > 3)
                        {
                            for (int j = 0; j < _categorySummaryList3.Count; j++)
                            {
                                _categorySummaryList3[j] = 0;
                            }

                            // Fourth-level header for the field at position 3, written only when
                            // at least four sort fields are chosen.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield3], i, transaction),
                                IsNewGroup = true
                            };
                            currentSortLevel = SortPfield3;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsNewGroup5 && jrCargo.SortingList.Count > 4)
                        {
                            for (int j = 0; j < _categorySummaryList4.Count; j++)
                            {
                                _categorySummaryList4[j] = 0;
                            }

                            // Fifth-level header for the field at position 4, written only when at
                            // least five sort fields are chosen.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield4], i, transaction),
                                IsNewGroup = true
                            };
                            currentSortLevel = SortPfield4;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsNewGroup6 && jrCargo.SortingList.Count > 5)
                        {
                            for (int j = 0; j < _categorySummaryList5.Count; j++)
                            {
                                _categorySummaryList5[j] = 0;
                            }

                            // Deepest header for the field at position 5, written only when all
                            // six sort positions are in use.
                            jrdCargo = new JobReportDisplayCargo
                            {
                                GruppeNavn = CreateGroupName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield5], i, transaction),
                                IsNewGroup = true
                            };
                            currentSortLevel = SortPfield5;

                            _displayList.Add(jrdCargo);
                        }

                        // With clock pairs, detail rows are built per employee and date from the
                        // stored corrections and results. Without them, detail rows are summed per
                        // date through SumCategoryGroup.
                        if (jrCargo.SkrivStemplingspar)
                        {
                            // Detail rows with clock pairs need the employee as a sort field,
                            // because the correction and result matches below always compare
                            // AnsattNr.
                            if (jrCargo.SortingList.FinnesId(SortEmployee))
                            {
                                // Only the first result row of each date and key run builds detail
                                // rows. The scans below then collect every correction and result
                                // of that employee and date from the full lists.
                                if (_resultList[i].CreateDisplayRow)
                                {
                                    // Becomes true once a correction row has taken this date, so
                                    // the ordinary row that follows hides its date.
                                    var isWritten = false;
                                    //Korreksjoner
                                    var notWrittenList = new List<JobbReportKorreksjonerCargo>();
                                    // Collects the corrections for this employee and date that
                                    // also agree on every chosen project field.
                                    var tmpList = new List<JobbReportKorreksjonerCargo>();
                                    // Every correction is scanned for each detail row, because the
                                    // list is not indexed by employee or date.
                                    foreach (var korreksjonsCargo in _korreksjonerList)
                                    {
                                        bool isValid = true;
                                        var jrkCargo = korreksjonsCargo;
                                        // Employee and date must be equal. Dato is compared as a
                                        // full DateTime, so both sides need the same time part to
                                        // match.
                                        if (_resultList[i].AnsattNr == jrkCargo.AnsattNr && _resultList[i].Dato == jrkCargo.Dato)
                                        {
                                            // The employee is already matched above, so only the
                                            // project fields are checked for the levels in use.
                                            for (var j = 0; j < jrCargo.SortingList.Count; j++)
                                            {
                                                // k is the field chosen at position j. A k of
                                                // SortEmployee matches none of the checks below,
                                                // because the employee was already compared above.
                                                int k = jrCargo.SortingList.IDListe()[j];
                                                if (k == SortPfield1 && isValid && jrkCargo.Pfelt1Nr != _resultList[i].Pfelt1Nr)
                                                {
                                                    isValid = false;
                                                }
                                                if (k == SortPfield2 && isValid && jrkCargo.Pfelt2Nr != _resultList[i].Pfelt2Nr)
                                                {
                                                    isValid = false;
                                                }
                                                if (k == SortPfield3 && isValid && jrkCargo.Pfelt3Nr != _resultList[i].Pfelt3Nr)
                                                {
                                                    isValid = false;
                                                }
                                                if (k == SortPfield4 && isValid && jrkCargo.Pfelt4Nr != _resultList[i].Pfelt4Nr)
                                                {
                                                    isValid = false;
                                                }
                                                if (k == SortPfield5 && isValid && jrkCargo.Pfelt5Nr != _resultList[i].Pfelt5Nr)
                                                {
                                                    isValid = false;
                                                }
                                            }
                                            if (isValid)
                                            {
                                                tmpList.Add(jrkCargo);
                                            }
                                        }
                                    }
                                    // A display row holds one value per category. The first
                                    // correction for each category goes on this row, and further
                                    // ones for the same category wait in notWrittenList.
                                    if (tmpList.Count > 0)
                                    {
                                        jrdCargo = new JobReportDisplayCargo();
                                        foreach (var jrkCargo in tmpList)
                                        {
                                            if (!jrdCargo.ResultatListe.FinnesId(jrkCargo.KategoriNr))
                                            {
                                                jrdCargo.ResultatListe.Add(jrkCargo.KategoriNr, jrkCargo.Korreksjonsverdi);
                                                // Summer is called once for each correction placed
                                                // on a row, here or in the follow-on rows below.
                                                // Since the while loop places every remaining
                                                // correction, each matched correction reaches the
                                                // level sums exactly once.
                                                Summer(jrCargo, jrkCargo.Korreksjonsverdi, jrkCargo.KategoriNr);
                                            }
                                            else
                                            {
                                                notWrittenList.Add(jrkCargo);
                                            }
                                        }
                                        // The correction row carries the real date and a weekday
                                        // label, so the date is shown on it rather than on the
                                        // ordinary row.
                                        jrdCargo.Dato = _resultList[i].Dato;
                                        // The correction row is labelled with the weekday followed
                                        // by the localized correction word, for example "Mon -
                                        // Correction".
                                        var strBld = new StringBuilder(GetWeekDayName(jrdCargo.Dato));
                                        strBld.Append(" - ");
                                        strBld.Append(WinTid.WinTid_Generell_Korreksjon);
                                        jrdCargo.DatoNavn = strBld.ToString();
                                        jrdCargo.IsCorrection = true;

                                        _displayList.Add(jrdCargo);
                                        // Once a correction row carries the date, the ordinary row
                                        // below shows the blank sentinel date, so the date is not
                                        // printed twice.
                                        isWritten = true;

                                        // Each pass takes at most one correction per category into
                                        // a new row. Taken items are removed while iterating, so
                                        // count and j are stepped back to avoid skipping the next
                                        // element. Three corrections in one category give three
                                        // rows.
                                        while (notWrittenList.Count > 0)
                                        {
                                            // Each pass of the while loop builds one follow-on
                                            // correction row. The loop ends when every held-back
                                            // correction has been placed.
                                            jrdCargo = new JobReportDisplayCargo();
                                            var count = notWrittenList.Count;
                                            for (int j = 0; j < count; j++)
                                            {
                                                var listCargo = notWrittenList[j];
                                                if (!jrdCargo.ResultatListe.FinnesId(listCargo.KategoriNr))
                                                {
                                                    jrdCargo.ResultatListe.Add(listCargo.KategoriNr, listCargo.Korreksjonsverdi);
                                                    notWrittenList.Remove(listCargo);
                                                    count--;
                                                    j--;
                                                    Summer(jrCargo, listCargo.Korreksjonsverdi, listCargo.KategoriNr);
                                                }
                                            }
                                            // The minimum date is the sentinel for "no date
                                            // shown". The XML writer prints an empty date cell for
                                            // it.
                                            jrdCargo.Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                            // Follow-on rows carry only the correction word.
                                            // Because their date is the sentinel, the XML writer
                                            // prints an empty date cell and does not show DatoNavn
                                            // for them.
                                            jrdCargo.DatoNavn = WinTid.WinTid_Generell_Korreksjon;
                                            jrdCargo.IsCorrection = true;
                                            _displayList.Add(jrdCargo);
                                        }
                                    }

                                    //Vanlige
                                    var tmpRelationList = new RelationCargoList<DagligResultatTabellCargo>();
                                    // Results that repeat a category already on the main row are
                                    // held in printResultsList and written on extra rows below it.
                                    var printResultsList = new RelationCargoList<DagligResultatTabellCargo>();
                                    // Scans every result row, not only the rows after i, so
                                    // results of the same employee and date are gathered wherever
                                    // they stand in the sort order.
                                    foreach (var jrrCargo in _resultList)
                                    {

                                        if (jrrCargo.AnsattNr == _resultList[i].AnsattNr && jrrCargo.Dato == _resultList[i].Dato)
                                        {
                                            // Results with both days and result near zero (within
                                            // 0.00001), or with a near-zero corrected result, are
                                            // left out of the detail rows.
                                            if (Math.Abs(jrrCargo.DagligResultatDager) > 0.00001 ||
                                                Math.Abs(jrrCargo.DagligResultatResultat) > 0.00001)
                                            {
                                                // A near-zero KorrigertResultat drops the row even
                                                // when its days or result are not zero.
                                                if (Math.Abs(jrrCargo.KorrigertResultat) > 0.00001)
                                                {
                                                    bool isValid = true;
                                                    // The same project-field filter as for corrections,
                                                    // with the triggering row as the reference.
                                                    for (var j = 0; j < jrCargo.SortingList.Count; j++)
                                                    {
                                                        int k = jrCargo.SortingList.IDListe()[j];
                                                        if (k == SortPfield1 && isValid &&
                                                            jrrCargo.Pfelt1Nr != _resultList[i].Pfelt1Nr)
                                                        {
                                                            isValid = false;
                                                        }
                                                        if (k == SortPfield2 && isValid &&
                                                            jrrCargo.Pfelt2Nr != _resultList[i].Pfelt2Nr)
                                                        {
                                                            isValid = false;
                                                        }
                                                        if (k == SortPfield3 && isValid &&
                                                            jrrCargo.Pfelt3Nr != _resultList[i].Pfelt3Nr)
                                                        {
                                                            isValid = false;
                                                        }
                                                        if (k == SortPfield4 && isValid &&
                                                            jrrCargo.Pfelt4Nr != _resultList[i].Pfelt4Nr)
                                                        {
                                                            isValid = false;
                                                        }
                                                        if (k == SortPfield5 && isValid &&
                                                            jrrCargo.Pfelt5Nr != _resultList[i].Pfelt5Nr)
                                                        {
                                                            isValid = false;
                                                        }
                                                    }
                                                    if (isValid)
                                                    {
                                                        // The job number is kept so that extra rows built
                                                        // from printResultsList can fetch clock pairs for
                                                        // their own job.
                                                        var tmpCargo = new DagligResultatTabellCargo
                                                        {
                                                            KategoriNr = jrrCargo.KategoriNr,
                                                            DagligResultatResultat = jrrCargo.DagligResultatResultat,
                                                            DagligResultatDager = jrrCargo.DagligResultatDager,
                                                            JobbNr = jrrCargo.JobbNr
                                                        };
                                                        tmpRelationList.Add(tmpCargo);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // When nothing is left after the filters, no main row and no
                                    // clock-pair rows are written. printResultsList then stays
                                    // empty, so the loop below is skipped too.
                                    if (tmpRelationList.Count > 0)
                                    {
                                        jrdCargo = new JobReportDisplayCargo();
                                        foreach (var tmpCargo in tmpRelationList)
                                        {
                                            // Looks up the header category by the result's
                                            // category number. Its KategoriDager decides whether
                                            // the row shows the result value or the days value.
                                            var cargo = _headerCategoryList[tmpCargo.KategoriNr];
                                            if (!jrdCargo.ResultatListe.FinnesId(tmpCargo.KategoriNr))
                                            {
                                                // A category with KategoriDager zero is counted in
                                                // result units. Any other value is counted in days,
                                                // so the days field is shown and summed instead.
                                                if (cargo.KategoriDager == 0) //Vanlig kategori
                                                {
                                                    jrdCargo.ResultatListe.Add(tmpCargo.KategoriNr, tmpCargo.DagligResultatResultat);
                                                    Summer(jrCargo, tmpCargo.DagligResultatResultat, tmpCargo.KategoriNr);
                                                }
                                                else
                                                {
                                                    jrdCargo.ResultatListe.Add(tmpCargo.KategoriNr, tmpCargo.DagligResultatDager);
                                                    Summer(jrCargo, tmpCargo.DagligResultatDager, tmpCargo.KategoriNr);
                                                }
                                            }
                                            else
                                            {
                                                // A second result in a category that already has a
                                                // value goes to printResultsList and is written on
                                                // an extra row below the main row.
                                                printResultsList.Add(tmpCargo);
                                            }
                                        }

                                        jrdCargo.Dato = isWritten ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID() : _resultList[i].Dato;
                                        jrdCargo.DatoNavn = GetWeekDayName(_resultList[i].Dato);
                                        // Form number and overtime code come from the triggering
                                        // result row and print in the last two columns of the
                                        // detail row.
                                        jrdCargo.Skjema = _resultList[i].AnsattDatoPskjema;
                                        jrdCargo.Overtid = _resultList[i].AnsattDatoSisteOtKode;
                                        // This check is always true inside the clock-pair branch,
                                        // so the main row is only added here, together with its
                                        // clock-pair rows.
                                        if (jrCargo.SkrivStemplingspar)
                                        {
                                            // WriteStempPar fills in/out times on jrdCargo and
                                            // returns any extra in/out rows. These must be added
                                            // after the main row to keep them beneath it.
                                            List<JobReportDisplayCargo> appendList = WriteStempPar(jrCargo, jrdCargo, _resultList[i].AnsattNr, _resultList[i].Dato, _resultList[i].JobbNr, transaction);

                                            // The main row is added only after WriteStempPar has
                                            // written its in-time, out-time and, when wanted,
                                            // quantity and scrap onto it.
                                            _displayList.Add(jrdCargo);

                                            if (appendList.Count > 0)
                                            {
                                                foreach (var d in appendList)
                                                {
                                                    _displayList.Add(d);
                                                }
                                                // Clears the local list once its rows are in
                                                // _displayList, because it is not read again.
                                                appendList.RemoveRange(0, appendList.Count);
                                            }
                                        }
                                    }
                                    // Same one-per-category split as for corrections. Each extra
                                    // row keeps the job number of its first item, so its clock
                                    // pairs are looked up for that job.
                                    while (printResultsList.Count > 0)
                                    {
                                        // Each pass builds one extra row holding at most one value
                                        // per category. Items placed on it are removed, so the
                                        // while loop ends once every held-back result has a row.
                                        jrdCargo = new JobReportDisplayCargo();
                                        var count = printResultsList.Count;
                                        long jobbnr = printResultsList[0].JobbNr;
                                        for (int j = 0; j < count; j++)
                                        {
                                            var tmpCargo = printResultsList[j];
                                            if (!jrdCargo.ResultatListe.FinnesId(tmpCargo.KategoriNr))
                                            {
                                                // The day or result choice reads the header
                                                // category, as it does for the main row, and the
                                                // chosen value is summed into the level sums.
                                                if (_headerCategoryList[tmpCargo.KategoriNr].KategoriDager == 0)//Vanlig kategori
                                                {
                                                    jrdCargo.ResultatListe.Add(tmpCargo.KategoriNr, tmpCargo.DagligResultatResultat);
                                                    Summer(jrCargo, tmpCargo.DagligResultatResultat, tmpCargo.KategoriNr);
                                                }
                                                else
                                                {
                                                    jrdCargo.ResultatListe.Add(tmpCargo.KategoriNr, tmpCargo.DagligResultatDager);
                                                    Summer(jrCargo, tmpCargo.DagligResultatDager, tmpCargo.KategoriNr);
                                                }
                                                printResultsList.Remove(tmpCargo);
                                                count--;
                                                j--;
                                            }
                                        }
                                        // Extra rows carry the sentinel date and an empty label,
                                        // so their date cell prints empty.
                                        jrdCargo.Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                        jrdCargo.DatoNavn = string.Empty;
                                        if (jrCargo.SkrivStemplingspar)
                                        {
                                            // Clock pairs are fetched here for the job of the
                                            // first remaining item. That job can differ from the
                                            // triggering row's job.
                                            List<JobReportDisplayCargo> appendList = WriteStempPar(jrCargo, jrdCargo, _resultList[i].AnsattNr, _resultList[i].Dato, jobbnr, transaction);
                                            _displayList.Add(jrdCargo);

                                            if (appendList.Count > 0)
                                            {
                                                foreach (var d in appendList)
                                                {
                                                    _displayList.Add(d);
                                                }
                                                appendList.RemoveRange(0, appendList.Count);
                                            }
                                        }
                                    }
                                    // A supplement line follows the detail rows for this employee
                                    // and date, filtered on the sort levels written so far.
                                    string tilleggText = GetTilleggEmployee(jrCargo, i, currentSortLevel);
                                    if (!string.IsNullOrEmpty(tilleggText))
                                    {
                                        // A supplement row holds only text in DatoNavn and a
                                        // sentinel date. The XML writer prints the text in the
                                        // second column.
                                        jrdCargo = new JobReportDisplayCargo
                                        {
                                            Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                            DatoNavn = tilleggText,
                                            IsTillegg = true
                                        };

                                        _displayList.Add(jrdCargo);
                                    }
                                }
                            }
                            else //List ikke ut summering av ansatte
                            {
                                // Runs when clock pairs are requested but the employee is not a
                                // sort field. With SkrivStemplingspar off, neither this branch nor
                                // the one above runs, so the row then adds only headers and
                                // subtotals.
                                if (_resultList[i].CreateDisplayRow)
                                {
                                    // This detail row is filled by the summing helpers, not from
                                    // individual results.
                                    jrdCargo = new JobReportDisplayCargo();

                                    // A one-day interval restricts the group sums to this row's
                                    // date.
                                    DateTimeInterval dates = new DateTimeInterval(_resultList[i].Dato, _resultList[i].Dato, false);

                                    // SumCategoryGroup is filtered on levels 0 to
                                    // currentSortLevel, so the detail row sums everything that
                                    // shares this row's date and its keys up to the current group.
                                    SumCategoryGroup(jrCargo, dates, jrdCargo, i, currentSortLevel);

                                    // Quantity and scrap for the same date and keys are added only
                                    // when that option is on. They are otherwise left at the
                                    // display cargo's defaults.
                                    if (jrCargo.MedAntallOgVrak)
                                    {
                                        CreateSummaryAntallOgVrak(jrCargo, dates, jrdCargo, i, currentSortLevel);
                                    }

                                    // The detail row shows the row's real date and its weekday
                                    // label.
                                    jrdCargo.Dato = _resultList[i].Dato;
                                    jrdCargo.DatoNavn = GetWeekDayName(_resultList[i].Dato);

                                    _displayList.Add(jrdCargo);

                                    // Supplements are matched over the same one-day interval and
                                    // sort depth as the sums above.
                                    string tilleggText = GetTilleggGroup(jrCargo, dates, i, currentSortLevel);
                                    if (!string.IsNullOrEmpty(tilleggText))
                                    {
                                        jrdCargo = new JobReportDisplayCargo
                                        {
                                            DatoNavn = tilleggText,
                                            Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                            IsTillegg = true
                                        };

                                        _displayList.Add(jrdCargo);
                                    }
                                }
                            }
                        }

                        // Subtotals run from the deepest level outward, so inner sums are printed
                        // before the totals that contain them. Each uses the whole report period.
                        if (_resultList[i].IsSummary6)
                        {
                            // At the deepest level, the supplement lookup and the sums use the
                            // full report period and filter on all six sort positions, so they
                            // cover the group that ends at this row.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortPfield5);
                            // A summary supplement line is only added when the employee is the
                            // sort field at this level and clock pairs are off. With clock pairs,
                            // supplements are already written per day.
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortPfield5] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            // SumCategoryGroup at level 5 compares every sort position, 0 to 5,
                            // against this row.
                            jrdCargo = new JobReportDisplayCargo();
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield5);

                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield5);
                            }

                            // The label uses the field chosen at position 5 and this row's value
                            // for it, for example the sum word, a field header and its number.
                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield5], i);
                            jrdCargo.IsSummary = true;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsSummary5)
                        {
                            // Subtotal for position 4. The supplement lookup and the sums compare
                            // positions 0 to 4 over the whole report period.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortPfield4);
                            // The supplement row is added only when position 4 holds the employee,
                            // clock pairs are off and the text is not empty.
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortPfield4] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            jrdCargo = new JobReportDisplayCargo();
                            // The sums cover every result and correction in the period that agrees
                            // with this row on positions 0 to 4.
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield4);

                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield4);
                            }

                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield4], i);
                            jrdCargo.IsSummary = true;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsSummary4)
                        {
                            // Subtotal for position 3, filtering on positions 0 to 3.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortPfield3);
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortPfield3] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            jrdCargo = new JobReportDisplayCargo();
                            // The row collects category sums first, then quantity and scrap, and
                            // finally its label.
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield3);

                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield3);
                            }

                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield3], i);
                            jrdCargo.IsSummary = true;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsSummary3)
                        {
                            // Subtotal for position 2, filtering on positions 0 to 2.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortPfield2);
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortPfield2] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            jrdCargo = new JobReportDisplayCargo();
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield2);

                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield2);
                            }

                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield2], i);
                            jrdCargo.IsSummary = true;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsSummary2)
                        {
                            // Subtotal for position 1, filtering on positions 0 and 1.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortPfield1);
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortPfield1] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            jrdCargo = new JobReportDisplayCargo();
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield1);

                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortPfield1);
                            }

                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortPfield1], i);
                            jrdCargo.IsSummary = true;

                            _displayList.Add(jrdCargo);
                        }

                        if (_resultList[i].IsSummary1)
                        {
                            // Outermost subtotal. Only position 0 is compared, so it covers the
                            // whole top-level group over the report period.
                            string tilleggText = GetTilleggGroup(jrCargo, jrCargo.DateTimeInterval, i, SortEmployee);
                            // At position 0 the test IDListe()[SortEmployee] == SortEmployee means
                            // the employee is the first sort field, so FinnesId holds as well.
                            if (jrCargo.SortingList.FinnesId(SortEmployee) && !jrCargo.SkrivStemplingspar && jrCargo.SortingList.IDListe()[SortEmployee] == SortEmployee && !string.IsNullOrEmpty(tilleggText))
                            {
                                var tilleggRow = new JobReportDisplayCargo
                                {
                                    DatoNavn = tilleggText,
                                    Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                                    IsTillegg = true,
                                    IsSummary = true
                                };
                                _displayList.Add(tilleggRow);
                            }

                            jrdCargo = new JobReportDisplayCargo();
                            SumCategoryGroup(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortEmployee);
                            if (jrCargo.MedAntallOgVrak)
                            {
                                CreateSummaryAntallOgVrak(jrCargo, jrCargo.DateTimeInterval, jrdCargo, i, SortEmployee);
                            }
                            // Labelled from the field at position 0, with the value taken from
                            // this row, for example the sum word, the employee label and the
                            // external id.
                            jrdCargo.GruppeNavn = CreateGroupSumName(jrCargo, jrCargo.SortingList.IDListe()[SortEmployee], i);
                            jrdCargo.IsSummary = true;
                            // IsSummary1 marks the outermost subtotal so the XML writer prints it
                            // in bold.
                            jrdCargo.IsSummary1 = true;
                            _displayList.Add(jrdCargo);
                        }
                    }

                    //summering av hele totalen
                    jrdCargo = new JobReportDisplayCargo();
                    // The grand total sums every result and correction directly. It does not reuse
                    // the level sums, so it does not depend on grouping.
                    SumCategoryGroupTotal(jrdCargo);

                    if (jrCargo.MedAntallOgVrak)
                    {
                        // The quantity and scrap totals run over every loaded clock pair, without
                        // date or sort-key filters.
                        double totalAntall = 0;
                        double totalVrak = 0;
                        foreach (JobReportStempParCargo stemplingsparCargo in _stemplingParList)
                        {
                            // double.MinValue is treated as "no value" and left out of the sum.
                            if (Math.Abs(stemplingsparCargo.StempParAntall - double.MinValue) > 0.00001)
                            {
                                totalAntall += stemplingsparCargo.StempParAntall;
                            }
                            if (Math.Abs(stemplingsparCargo.StempParVrak - double.MinValue) > 0.00001)
                            {
                                totalVrak += stemplingsparCargo.StempParVrak;
                            }
                        }
                        // Negative totals of quantity or scrap are shown as zero.
                        jrdCargo.Antall = totalAntall > 0 ? totalAntall : 0;
                        jrdCargo.Vrak = totalVrak > 0 ? totalVrak : 0;
                    }

                    // ToUpper uses the thread's CurrentCulture, which this method does not change.
                    // Only the UI culture was set.
                    string totalstring = WinTid.Totalt;
                    jrdCargo.DatoNavn = totalstring.ToUpper();
                    // SummaryRow marks the last entry. GenerateJobReportXml writes it separately
                    // from the other rows.
                    jrdCargo.SummaryRow = true;
                    _displayList.Add(jrdCargo);
                }

            }
            catch (Exception e)
            {
                // Traces the exception and rethrows it with its original stack trace kept.
                Log.TraceCatch(e);
                throw;
            }

            // The XML is built even when there are no results. It then holds only the heading and
            // the column row.
            XmlDocumentSerializable rapportXml = GenerateJobReportXml(jrCargo);

            Log.TraceExit(rapportXml);
            // The report is returned as a list holding one XML document.
            return new List<XmlDocumentSerializable>
            {
                rapportXml
            };
        }

        /// <summary>
        /// Summerer kategoriene for gruppen
        /// </summary>
        /// <param name="jrCargo"></param>
        /// <param name="datoer"></param>
        /// <param name="jrdCargo"></param>
        /// <param name="rowNo"></param>
        /// <param name="sortingLevel"></param>
        private void SumCategoryGroup(JobReportCargo jrCargo, DateTimeInterval datoer, JobReportDisplayCargo jrdCargo, int rowNo, int sortingLevel)
        {
            Log.TraceEntry(new object[] { jrCargo, datoer, jrdCargo, rowNo, sortingLevel });
            // First the results and then the corrections are filtered into temporary lists. Each
            // header category is then summed from them onto jrdCargo.
            var tmpResList = new List<JobReportResultsCargo>();
            foreach (var resCargo in _resultList)
            {
                var jrrCargo = resCargo;
                // The date test is inclusive at both ends. Detail rows pass a one-day interval,
                // and subtotals pass the whole report period.
                if (jrrCargo.Dato >= datoer.Start && jrrCargo.Dato <= datoer.End)
                {
                    // The near-zero tests use the same threshold of 0.00001 as the detail rows, so
                    // subtotals agree with the rows shown.
                    if (Math.Abs(resCargo.DagligResultatDager) > 0.00001 || Math.Abs(resCargo.DagligResultatResultat) > 0.00001)
                    {
                        if (Math.Abs(resCargo.KorrigertResultat) > 0.00001)
                        {
                            bool isValid = true;
                            // The filter is inclusive of sortingLevel. Level 0 compares only the
                            // first sort field, and level 2 compares the first three.
                            for (int i = 0; i <= sortingLevel; i++)
                            {
                                // j is the field at sort position i. For example, with sort [field
                                // 2, employee] and sortingLevel 1, both Pfelt2Nr and AnsattNr must
                                // equal row rowNo's values.
                                int j = jrCargo.SortingList.IDListe()[i];
                                if (j == SortEmployee && isValid && resCargo.AnsattNr != _resultList[rowNo].AnsattNr)
                                {
                                    isValid = false;
                                }
                                if (j == SortPfield1 && isValid && resCargo.Pfelt1Nr != _resultList[rowNo].Pfelt1Nr)
                                {
                                    isValid = false;
                                }
                                if (j == SortPfield2 && isValid && resCargo.Pfelt2Nr != _resultList[rowNo].Pfelt2Nr)
                                {
                                    isValid = false;
                                }
                                if (j == SortPfield3 && isValid && resCargo.Pfelt3Nr != _resultList[rowNo].Pfelt3Nr)
                                {
                                    isValid = false;
                                }
                                if (j == SortPfield4 && isValid && resCargo.Pfelt4Nr != _resultList[rowNo].Pfelt4Nr)
                                {
                                    isValid = false;
                                }
                                if (j == SortPfield5 && isValid && resCargo.Pfelt5Nr != _resultList[rowNo].Pfelt5Nr)
                                {
                                    isValid = false;
                                }
                            }
                            if (isValid)
                            {
                                tmpResList.Add(jrrCargo);
                            }
                        }
                    }
                }
            }

            // Corrections have no zero tests. They pass on date and sort keys only.
            var tmpKorrList = new List<JobbReportKorreksjonerCargo>();
            foreach (var korreksjonsCargo in _korreksjonerList)
            {
                var jrkCargo = korreksjonsCargo;
                if (jrkCargo.Dato >= datoer.Start && jrkCargo.Dato <= datoer.End)
                {
                    bool isValid = true;
                    for (int i = 0; i <= sortingLevel; i++)
                    {
                        int j = jrCargo.SortingList.IDListe()[i];
                        if (j == SortEmployee && isValid && jrkCargo.AnsattNr != _resultList[rowNo].AnsattNr)
                        {
                            isValid = false;
                        }
                        if (j == SortPfield1 && isValid && jrkCargo.Pfelt1Nr != _resultList[rowNo].Pfelt1Nr)
                        {
                            isValid = false;
                        }
                        if (j == SortPfield2 && isValid && jrkCargo.Pfelt2Nr != _resultList[rowNo].Pfelt2Nr)
                        {
                            isValid = false;
                        }
                        if (j == SortPfield3 && isValid && jrkCargo.Pfelt3Nr != _resultList[rowNo].Pfelt3Nr)
                        {
                            isValid = false;
                        }
                        if (j == SortPfield4 && isValid && jrkCargo.Pfelt4Nr != _resultList[rowNo].Pfelt4Nr)
                        {
                            isValid = false;
                        }
                        if (j == SortPfield5 && isValid && jrkCargo.Pfelt5Nr != _resultList[rowNo].Pfelt5Nr)
                        {
                            isValid = false;
                        }
                    }
                    if (isValid)
                    {
                        tmpKorrList.Add(jrkCargo);
                    }
                }
            }

            try
            {
                // Categories are visited in sorted order, the same order as the column row.
                foreach (KategoriCargo kCargo in _headerCategoryList.SortedListOnIDOfKategoriCargos())
                {
                    double tmpDager = 0.0d;
                    double tmpResultat = 0.0d;

                    // Categories already present on the row are kept as they are and not summed
                    // again.
                    if (!jrdCargo.ResultatListe.FinnesId(kCargo.KategoriNr))
                    {
                        //Daglig Resultatkorksjoner. Rekke våre kategorier
                        foreach (var resCargo in tmpResList)
                        {
                            if (resCargo.KategoriNr == kCargo.KategoriNr)
                            {
                                // Here the unit is chosen by KategoriDager on the result row
                                // itself, not on the header category.
                                if (resCargo.KategoriDager == 0)
                                {
                                    // Values equal to double.MinValue mean "no value" and are
                                    // skipped.
                                    if (Math.Abs(resCargo.DagligResultatResultat - double.MinValue) > 0.00001)
                                    {
                                        tmpResultat += resCargo.DagligResultatResultat;
                                    }
                                }
                                else
                                {
                                    if (Math.Abs(resCargo.DagligResultatDager - double.MinValue) > 0.00001)
                                    {
                                        tmpDager += resCargo.DagligResultatDager;
                                    }
                                }
                            }
                        }
                        // Corrections of this category are summed, leaving out the double.MinValue
                        // marker. When nothing matches, the sum is 0.
                        tmpResultat += tmpKorrList.Where(t => t.KategoriNr == kCargo.KategoriNr)
                            .Where(t => Math.Abs(t.Korreksjonsverdi - double.MinValue) > 0.00001)
                            .Sum(t => t.Korreksjonsverdi);
                        // Result units and day units are added into one figure. Per category only
                        // one kind is non-zero from results, while corrections always add as
                        // result units. For example, 1.5 days plus a correction of 0.5 gives 2.00.
                        tmpDager += tmpResultat;
                        // Categories summing to within 0.00001 of zero get no entry, and they
                        // print as an empty cell.
                        if (Math.Abs(tmpDager) > 0.00001)
                        {
                            // A category gets at most one entry per row. The FinnesId test above
                            // keeps a second entry from being added.
                            jrdCargo.ResultatListe.Add(kCargo.KategoriNr, tmpDager);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Summerer kategoriene for gruppen
        /// </summary>
        /// <param name="jrdCargo"></param>
        private void SumCategoryGroupTotal(JobReportDisplayCargo jrdCargo)
        {
            Log.TraceEntry(new object[] { jrdCargo });

            try
            {
                // Sums each header category over all loaded results and corrections, with no date
                // or sort-key filter and no near-zero tests. Rows left out of detail rows and
                // subtotals therefore still count in the grand total.
                foreach (KategoriCargo kCargo in _headerCategoryList.SortedListOnIDOfKategoriCargos())
                {
                    double tmpDager = 0.0d;
                    double tmpResultat = 0.0d;

                    // When called from HentRapport the row is always new, so every header category
                    // is considered.
                    if (!jrdCargo.ResultatListe.FinnesId(kCargo.KategoriNr))
                    {
                        //Daglig Resultatkorksjoner. Rekke våre kategorier
                        foreach (var resCargo in _resultList)
                        {
                            if (resCargo.KategoriNr == kCargo.KategoriNr)
                            {
                                // The unit again follows KategoriDager on the result row. For
                                // example, two results of 3.0 and 4.5 in a result-unit category
                                // plus a correction of -0.5 give 7.00.
                                if (resCargo.KategoriDager == 0)
                                {
                                    if (Math.Abs(resCargo.DagligResultatResultat - double.MinValue) > 0.00001)
                                    {
                                        tmpResultat += resCargo.DagligResultatResultat;
                                    }
                                }
                                else
                                {
                                    if (Math.Abs(resCargo.DagligResultatDager - double.MinValue) > 0.00001)
                                    {
                                        tmpDager += resCargo.DagligResultatDager;
                                    }
                                }
                            }
                        }
                        tmpResultat += _korreksjonerList.Where(jrkCargo => jrkCargo.KategoriNr == kCargo.KategoriNr)
                            .Where(jrkCargo => Math.Abs(jrkCargo.Korreksjonsverdi - double.MinValue) > 0.00001)
                            .Sum(jrkCargo => jrkCargo.Korreksjonsverdi);
                        tmpDager += tmpResultat;
                        // A total within 0.00001 of zero is left out and prints as an empty cell.
                        if (Math.Abs(tmpDager) > 0.00001)
                        {
                            jrdCargo.ResultatListe.Add(kCargo.KategoriNr, tmpDager);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the localized short weekday name. The switch covers all seven days, so the empty
        /// default is never returned for a valid date.
        /// </summary>
        internal static string GetWeekDayName(DateTime dato)
        {
            // The names come from the WinTid resources, so they follow the thread's current UI
            // culture at the time of the call.
            string dayName = string.Empty;
            switch (dato.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    dayName = WinTid.WinTid_Generell_Son;
                    break;
                case DayOfWeek.Monday:
                    dayName = WinTid.WinTid_Generell_Man;
                    break;
                case DayOfWeek.Tuesday:
                    dayName = WinTid.WinTid_Generell_Tir;
                    break;
                case DayOfWeek.Wednesday:
                    dayName = WinTid.WinTid_Generell_Ons;
                    break;
                case DayOfWeek.Thursday:
                    dayName = WinTid.WinTid_Generell_Tor;
                    break;
                case DayOfWeek.Friday:
                    dayName = WinTid.WinTid_Generell_Fre;
                    break;
                case DayOfWeek.Saturday:
                    dayName = WinTid.WinTid_Generell_Lor;
                    break;
            }
            return dayName;
        }

        /// <summary>
        /// Supplement text for one employee and date. Project fields are compared only for sort
        /// levels up to sortingLevel, and the employee and date are always matched.
        /// </summary>
        private string GetTilleggEmployee(JobReportCargo jrCargo, int rowNo, int sortingLevel)
        {
            Log.TraceEntry(new object[] { jrCargo, rowNo, sortingLevel });
            // Stays empty when no supplement matches.
            var tilleggText = string.Empty;
            //Eksterne søk på culture.
            var culture = new CultureInfo(jrCargo.Spraakkode);
            // Sets the report language on the thread again, so the labels in BuildTilleggString
            // are localized even when this method is called outside HentRapport.
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            var tmpList = new List<JobReportTilleggCargo>();

            try
            {
                // Supplements are scanned in list order, and the matches keep that order in the
                // text.
                foreach (JobReportTilleggCargo jrtCargo in _tilleggList)
                {
                    // Employee and date must match the reference row exactly, whatever the sort
                    // fields are.
                    if (jrtCargo.AnsattNr == _resultList[rowNo].AnsattNr && jrtCargo.Dato == _resultList[rowNo].Dato)
                    {
                        //String för tillägg
                        bool isValid = true;
                        // Loops over positions 0 to sortingLevel inclusive, and a position holding
                        // the employee matches no check here. For example, with sort [employee,
                        // field 3] and level 1, only Pfelt3Nr is compared.
                        for (int i = 0; i <= sortingLevel; i++)
                        {
                            int j = jrCargo.SortingList.IDListe()[i];
                            if (j == SortPfield1 && isValid && jrtCargo.Pfelt1Nr != _resultList[rowNo].Pfelt1Nr) { isValid = false; }
                            if (j == SortPfield2 && isValid && jrtCargo.Pfelt2Nr != _resultList[rowNo].Pfelt2Nr) { isValid = false; }
                            if (j == SortPfield3 && isValid && jrtCargo.Pfelt3Nr != _resultList[rowNo].Pfelt3Nr) { isValid = false; }
                            if (j == SortPfield4 && isValid && jrtCargo.Pfelt4Nr != _resultList[rowNo].Pfelt4Nr) { isValid = false; }
                            if (j == SortPfield5 && isValid && jrtCargo.Pfelt5Nr != _resultList[rowNo].Pfelt5Nr) { isValid = false; }
                        }
                        if (isValid) { tmpList.Add(jrtCargo); }
                    }
                }
                if (tmpList.Count > 0)
                {
                    // The text is empty when nothing matches. Callers then skip the supplement
                    // row.
                    tilleggText = BuildTilleggString(tmpList);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit(tilleggText);
            return tilleggText;
        }



        /// <summary>
        /// Supplement text for all entries dated within datoer whose keys match row rowNo for sort
        /// levels 0 to sortingLevel. Unlike GetTilleggEmployee, the employee is matched only when
        /// it is one of those levels.
        /// </summary>
        private string GetTilleggGroup(JobReportCargo jrCargo, DateTimeInterval datoer, int rowNo, int sortingLevel)
        {
            Log.TraceEntry(new object[] { jrCargo, datoer, rowNo, sortingLevel });
            var tilleggText = string.Empty;
            //Eksterne søk på culture.
            var culture = new CultureInfo(jrCargo.Spraakkode);
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            var tmpList = new List<JobReportTilleggCargo>();

            try
            {
                // Supplements are scanned in list order, and the matches keep that order in the
                // text.
                foreach (JobReportTilleggCargo jrtCargo in _tilleggList)
                {
                    // Inclusive range, so a one-day interval matches only that date.
                    if (jrtCargo.Dato >= datoer.Start && jrtCargo.Dato <= datoer.End)
                    {
                        //String för tillägg
                        bool isValid = true;
                        // Positions 0 to sortingLevel are compared, the employee included when it
                        // sits in range. For example, with sort [field 1] and level 0, every
                        // supplement in the period with the same Pfelt1Nr matches, for all
                        // employees.
                        for (int i = 0; i <= sortingLevel; i++)
                        {
                            int j = jrCargo.SortingList.IDListe()[i];
                            if (j == SortEmployee && isValid && jrtCargo.AnsattNr != _resultList[rowNo].AnsattNr) { isValid = false; }
                            if (j == SortPfield1 && isValid && jrtCargo.Pfelt1Nr != _resultList[rowNo].Pfelt1Nr) { isValid = false; }
                            if (j == SortPfield2 && isValid && jrtCargo.Pfelt2Nr != _resultList[rowNo].Pfelt2Nr) { isValid = false; }
                            if (j == SortPfield3 && isValid && jrtCargo.Pfelt3Nr != _resultList[rowNo].Pfelt3Nr) { isValid = false; }
                            if (j == SortPfield4 && isValid && jrtCargo.Pfelt4Nr != _resultList[rowNo].Pfelt4Nr) { isValid = false; }
                            if (j == SortPfield5 && isValid && jrtCargo.Pfelt5Nr != _resultList[rowNo].Pfelt5Nr) { isValid = false; }
                        }
                        if (isValid) { tmpList.Add(jrtCargo); }
                    }
                }
                if (tmpList.Count > 0)
                {
                    tilleggText = BuildTilleggString(tmpList);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit(tilleggText);
            return (tilleggText);
        }

        /// <summary>
        /// Produces "&lt;label&gt;: nr name &lt;qty label&gt;=n; " for each entry. Every item, the
        /// last included, ends with "; ".
        /// </summary>
        private static string BuildTilleggString(IEnumerable<JobReportTilleggCargo> cargoList)
        {
            // Starts with the localized supplement label. With two entries the text reads
            // "<label>: 12 A <qty>=3; 14 B <qty>=1.5; ".
            var tilleggText = new StringBuilder(WinTid.WinTid_Generell_Tillegg);
            tilleggText.Append(": ");
            foreach (JobReportTilleggCargo jrtCargo in cargoList)
            {
                // The part number and name are appended through StringBuilder.Append, separated by
                // single spaces.
                tilleggText.Append(jrtCargo.DelNr);
                tilleggText.Append(" ");
                tilleggText.Append(jrtCargo.DelNavn);
                tilleggText.Append(" ");
                tilleggText.Append(WinTid.WinTid_Generell_Antall);
                tilleggText.Append("=");
                // Quantities use the current culture, so the decimal separator follows the report
                // language set earlier.
                tilleggText.Append(jrtCargo.DelerUttakAntall.ToString(CultureInfo.CurrentCulture));
                tilleggText.Append("; ");
            }

            return tilleggText.ToString();
        }

        /// <summary>
        /// Loads the clock pairs for one employee, date and job. The first span is written onto
        /// jrdCargo, and a new display row is returned for each further span.
        /// </summary>
        internal List<JobReportDisplayCargo> WriteStempPar(JobReportCargo jrCargo, JobReportDisplayCargo jrdCargo, long ansattNr, DateTime dato, long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jrCargo, jrdCargo, jobbNr });

            // A separate data-access object is created for each call, so there is one per display
            // row with clock pairs.
            var dbRapport = new RapporteringSqlDB();
            // Collects one display row for each span after the first. It is returned empty when
            // there are zero or one pairs.
            var stempParRows = new List<JobReportDisplayCargo>();
            try
            {
                // Loads the pairs for one employee, date and job within the caller's transaction.
                RelationCargoList<StempParCargo> stempParCargoList = dbRapport.ListStempPar(ansattNr, dato, jobbNr, transaction);

                // listCount tracks the live count while pairs are removed below.
                int listCount = stempParCargoList.Count;
                if (stempParCargoList.Count > 0)
                {
                    for (int i = 0; i < listCount; i++)
                    {
                        StempParCargo spCargo = stempParCargoList[i];
                        DateTime inn = stempParCargoList[i].StempParInntid;
                        // The duration is the out-time minus the in-time.
                        TimeSpan difference = stempParCargoList[i].StempParUttid.Subtract(inn);
                        // A pair lasting exactly one second is dropped. Only the hour, minute and
                        // second parts are compared, so the test ignores any whole days in the
                        // difference.
                        if (difference.Hours == 0 && difference.Minutes == 0 && difference.Seconds == 1)
                        {
                            // Removing inside the loop moves later items down. listCount and i are
                            // stepped back so the next pair is not skipped.
                            stempParCargoList.Remove(spCargo);
                            listCount--;
                            i--;
                        }
                    }
                    // Recounted after the removals. Every pair left is kept from here on.
                    listCount = stempParCargoList.Count;
                    // A single pair is copied as is. It is the only case that sets MedStempPar on
                    // the main row here.
                    if (listCount == 1)
                    {
                        // The one pair's in-time and out-time, and its quantity and scrap when
                        // wanted, are copied onto the main row.
                        jrdCargo.MedStempPar = true;
                        jrdCargo.InnTid = stempParCargoList[0].StempParInntid;
                        jrdCargo.UtTid = stempParCargoList[0].StempParUttid;
                        if (jrCargo.MedAntallOgVrak)
                        {
                            jrdCargo.Antall = stempParCargoList[0].StempParAntall;
                            jrdCargo.Vrak = stempParCargoList[0].StempParVrak;
                        }
                    }
                    // With two or more pairs, adjoining pairs are first joined and then split into
                    // one row per span.
                    if (stempParCargoList.Count > 1)
                    {
                        // Joins consecutive pairs on the same job where one starts exactly when
                        // the previous ends. The meeting times are set to the sentinel so the two
                        // read as one span. For example, 08:00–10:00 and 10:00–12:00 become
                        // 08:00–12:00.
                        for (int i = 1; i < listCount; i++)//Korriger for brudd
                        {
                            // Pairs are joined only when the job matches and the times meet
                            // exactly, to the tick.
                            if (stempParCargoList[i].JobbNr == stempParCargoList[i - 1].JobbNr &&
                                stempParCargoList[i].StempParInntid == stempParCargoList[i - 1].StempParUttid)
                            {
                                stempParCargoList[i].StempParInntid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                stempParCargoList[i - 1].StempParUttid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                            }
                        }
                        // Example: three pairs on one job, 08:00–10:00, 10:00–12:00 and
                        // 13:00–15:00. After joining, i=0 walks j to 1 and gives the main row
                        // 08:00–12:00, i=1 is skipped for its sentinel in-time, and i=2 adds a row
                        // for 13:00–15:00.
                        for (int i = 0; i < listCount; i++)
                        {
                            // A pair with a sentinel in-time continues the previous one and starts
                            // no row of its own.
                            if (stempParCargoList[i].StempParInntid != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                            {
                                // j starts at the span's first pair.
                                int j = i;
                                // Walks forward to the last pair of the joined span and takes its
                                // out-time. The bound stops at the last pair when every out-time
                                // is a sentinel.
                                while (stempParCargoList[j].StempParUttid == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && j < listCount - 1)
                                {
                                    j++;
                                }
                                // The first span goes onto the main row. Quantity and scrap are
                                // taken from the span's first pair only.
                                if (i == 0)
                                {
                                    // Pair 0 starts the first span, so its in-time is read
                                    // directly.
                                    jrdCargo.InnTid = stempParCargoList[0].StempParInntid;
                                    jrdCargo.UtTid = stempParCargoList[j].StempParUttid;
                                    if (jrCargo.MedAntallOgVrak)
                                    {
                                        jrdCargo.Antall = stempParCargoList[0].StempParAntall;
                                        jrdCargo.Vrak = stempParCargoList[0].StempParVrak;
                                    }
                                }
                                else
                                {
                                    // Each further span gets its own row with an empty label. The
                                    // in-time comes from pair i and the out-time from pair j.
                                    JobReportDisplayCargo stempParRow = new JobReportDisplayCargo
                                    {
                                        MedStempPar = true,
                                        InnTid = stempParCargoList[i].StempParInntid,
                                        UtTid = stempParCargoList[j].StempParUttid,
                                        DatoNavn = string.Empty
                                    };
                                    // The row is added before quantity and scrap are set. It is
                                    // the same object, so the values still appear in the returned
                                    // list.
                                    stempParRows.Add(stempParRow);
                                    if (jrCargo.MedAntallOgVrak)
                                    {
                                        stempParRow.Antall = stempParCargoList[i].StempParAntall;
                                        stempParRow.Vrak = stempParCargoList[i].StempParVrak;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit(stempParRows);
            return stempParRows;
        }

        /// <summary>
        /// Sums quantity and scrap of the clock pairs dated within datoer that match row rowNo on
        /// sort levels 0 to sortingLevel. Pairs holding double.MinValue are skipped.
        /// </summary>
        private void CreateSummaryAntallOgVrak(JobReportCargo jrCargo, DateTimeInterval datoer, JobReportDisplayCargo jrdCargo, int rowNo, int sortingLevel)
        {
            Log.TraceEntry(new object[] { jrCargo, datoer, jrdCargo, rowNo, sortingLevel });
            // The totals start at zero, so a group with no matching pairs shows empty quantity and
            // scrap cells.
            double totalAntall = 0;
            double totalVrak = 0;

            try
            {
                // Scans every loaded clock pair. The list is empty unless MedAntallOgVrak is set.
                foreach (var stempParCargo in _stemplingParList)
                {
                    bool isValid = true;
                    // The date test is inclusive at both ends.
                    if (stempParCargo.Dato >= datoer.Start && stempParCargo.Dato <= datoer.End)
                    {
                        // Positions 0 to sortingLevel are compared, the employee included when it
                        // sits in range.
                        for (int i = 0; i <= sortingLevel; i++)
                        {
                            int j = jrCargo.SortingList.IDListe()[i];
                            if (j == SortEmployee && isValid && stempParCargo.AnsattNr != _resultList[rowNo].AnsattNr) { isValid = false; }
                            if (j == SortPfield1 && isValid && stempParCargo.Pfelt1Nr != _resultList[rowNo].Pfelt1Nr) { isValid = false; }
                            if (j == SortPfield2 && isValid && stempParCargo.Pfelt2Nr != _resultList[rowNo].Pfelt2Nr) { isValid = false; }
                            if (j == SortPfield3 && isValid && stempParCargo.Pfelt3Nr != _resultList[rowNo].Pfelt3Nr) { isValid = false; }
                            if (j == SortPfield4 && isValid && stempParCargo.Pfelt4Nr != _resultList[rowNo].Pfelt4Nr) { isValid = false; }
                            if (j == SortPfield5 && isValid && stempParCargo.Pfelt5Nr != _resultList[rowNo].Pfelt5Nr) { isValid = false; }
                        }

                        if (isValid)
                        {
                            if (Math.Abs(stempParCargo.StempParAntall - double.MinValue) > 0.00001) { totalAntall += stempParCargo.StempParAntall; }
                            if (Math.Abs(stempParCargo.StempParVrak - double.MinValue) > 0.00001) { totalVrak += stempParCargo.StempParVrak; }
                        }
                    }
                }
                // Overwrites any quantity and scrap already on jrdCargo. Negative sums are kept
                // here, and the XML writer prints only values above zero. For example, pairs with
                // quantities 5 and 3 and scrap 1 and 0 give 8 and 1.
                jrdCargo.Antall = totalAntall;
                jrdCargo.Vrak = totalVrak;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Subtotal label. For example, sum + employee label + external id, or sum + field header +
        /// field number.
        /// </summary>
        private string CreateGroupSumName(JobReportCargo jrCargo, int sorting, int rowNo)
        {
            // The header is read with the sort id as key. It names the field for project-field
            // levels.
            var theHeader = jrCargo.SortingList[sorting];

            // Starts with the localized sum word.
            var sumName = new StringBuilder(WinTid.WinTid_Generell_Sum);
            // The switch is on the field id. An id outside 0 to 5 leaves only the sum word.
            switch (sorting)
            {
                case SortEmployee:
                    sumName.Append(" ");
                    sumName.Append(WinTid.WinTid_Generell_Ansatt);
                    sumName.Append(" ");
                    // The employee level shows the external id, not the name.
                    sumName.Append(_resultList[rowNo].ExternalEmployeeId.ToString());
                    break;
                case SortPfield1:
                    sumName.Append(" ");
                    sumName.Append(theHeader);
                    sumName.Append(" ");
                    // Project-field levels show the number only. Unlike the group header, no name
                    // is looked up.
                    sumName.Append(_resultList[rowNo].Pfelt1Nr);
                    break;
                case SortPfield2:
                    sumName.Append(" ");
                    sumName.Append(theHeader);
                    sumName.Append(" ");
                    sumName.Append(_resultList[rowNo].Pfelt2Nr);
                    break;
                case SortPfield3:
                    sumName.Append(" ");
                    sumName.Append(theHeader);
                    sumName.Append(" ");
                    sumName.Append(_resultList[rowNo].Pfelt3Nr);
                    break;
                case SortPfield4:
                    sumName.Append(" ");
                    sumName.Append(theHeader);
                    sumName.Append(" ");
                    sumName.Append(_resultList[rowNo].Pfelt4Nr);
                    break;
                case SortPfield5:
                    sumName.Append(" ");
                    sumName.Append(theHeader);
                    sumName.Append(" ");
                    sumName.Append(_resultList[rowNo].Pfelt5Nr);
                    break;
            }

            return sumName.ToString();
        }

        /// <summary>
        /// Group header text: the field header, then for the employee the external id and name, or
        /// for a project field its number and the name looked up in the database.
        /// </summary>
        private string CreateGroupName(JobReportCargo jrCargo, int sorting, int rowNo, ITransactionHelper transaction)
        {
            // A new data-access object per header, used for the project-field name lookups.
            var dbRapport = new RapporteringSqlDB();
            // The label stored in the sort list for this field id begins the text.
            var header = jrCargo.SortingList[sorting];
            var headtext = new StringBuilder(header);
            switch (sorting)
            {
                case SortEmployee:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].ExternalEmployeeId.ToString());
                    headtext.Append(" ");
                    // The employee name comes from the result row, so no lookup is needed.
                    headtext.Append(_resultList[rowNo].AnsattNavn);
                    break;
                case SortPfield1:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].Pfelt1Nr);
                    headtext.Append(" ");
                    // One database query per project-field header, inside the caller's
                    // transaction. The text then reads header, number and name, separated by
                    // single spaces.
                    header = dbRapport.GetPfelt1Name(_resultList[rowNo].Pfelt1Nr, transaction);
                    headtext.Append(header);
                    break;
                case SortPfield2:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].Pfelt2Nr);
                    headtext.Append(" ");
                    header = dbRapport.GetPfelt2Name(_resultList[rowNo].Pfelt2Nr, transaction);
                    headtext.Append(header);
                    break;
                case SortPfield3:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].Pfelt3Nr);
                    headtext.Append(" ");
                    header = dbRapport.GetPfelt3Name(_resultList[rowNo].Pfelt3Nr, transaction);
                    headtext.Append(header);
                    break;
                case SortPfield4:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].Pfelt4Nr);
                    headtext.Append(" ");
                    header = dbRapport.GetPfelt4Name(_resultList[rowNo].Pfelt4Nr, transaction);
                    headtext.Append(header);
                    break;
                case SortPfield5:
                    headtext.Append(" ");
                    headtext.Append(_resultList[rowNo].Pfelt5Nr);
                    headtext.Append(" ");
                    header = dbRapport.GetPfelt5Name(_resultList[rowNo].Pfelt5Nr, transaction);
                    headtext.Append(header);
                    break;
            }

            return headtext.ToString();
        }

        /// <summary>
        /// A change at one level starts a new group there and at every deeper level. For example,
        /// SortPfield2 sets flags 3 to 6.
        /// </summary>
        private void MarkSortHierarchy(int sortIndex, int rowNo)
        {
            // Flags beyond the number of chosen sort levels may be set here. HentRapport tests
            // SortingList.Count before acting on IsNewGroup2 to IsNewGroup6, so those flags have
            // no effect.
            switch (sortIndex)
            {
                // A change at position 0 reopens all six levels.
                case SortEmployee:
                    _resultList[rowNo].IsNewGroup1 = true;
                    _resultList[rowNo].IsNewGroup2 = true;
                    _resultList[rowNo].IsNewGroup3 = true;
                    _resultList[rowNo].IsNewGroup4 = true;
                    _resultList[rowNo].IsNewGroup5 = true;
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
                case SortPfield1:
                    _resultList[rowNo].IsNewGroup2 = true;
                    _resultList[rowNo].IsNewGroup3 = true;
                    _resultList[rowNo].IsNewGroup4 = true;
                    _resultList[rowNo].IsNewGroup5 = true;
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
                case SortPfield2:
                    _resultList[rowNo].IsNewGroup3 = true;
                    _resultList[rowNo].IsNewGroup4 = true;
                    _resultList[rowNo].IsNewGroup5 = true;
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
                case SortPfield3:
                    _resultList[rowNo].IsNewGroup4 = true;
                    _resultList[rowNo].IsNewGroup5 = true;
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
                case SortPfield4:
                    _resultList[rowNo].IsNewGroup5 = true;
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
                case SortPfield5:
                    _resultList[rowNo].IsNewGroup6 = true;
                    break;
            }
        }

        /// <summary>
        /// Sets the IsNewGroup flags by comparing each row with the one before it. The check at
        /// sort position p uses the field chosen for that position and, when it differs, opens
        /// groups from p inward.
        /// </summary>
        private void MarkHeaderGroups(JobReportCargo jrCargo)
        {
            // There is nothing to mark on an empty list.
            if (_resultList.Count > 0)
            {
                // The first row opens every active level, so the report starts with a full set of
                // headers.
                _resultList[0].IsNewGroup1 = true;
                if (jrCargo.SortingList.Count > 1) { _resultList[0].IsNewGroup2 = true; }
                if (jrCargo.SortingList.Count > 2) { _resultList[0].IsNewGroup3 = true; }
                if (jrCargo.SortingList.Count > 3) { _resultList[0].IsNewGroup4 = true; }
                if (jrCargo.SortingList.Count > 4) { _resultList[0].IsNewGroup5 = true; }
                if (jrCargo.SortingList.Count > 5) { _resultList[0].IsNewGroup6 = true; }
                // The first row always starts a category block.
                _resultList[0].IsNewCategory = true;//Alltid global summerering
                // Example with sort [employee, field 1] and rows (A,10), (A,10), (A,20), (B,20).
                // Row 1 sets nothing. Row 2 changes field 1 and sets IsNewGroup2 to 6. Row 3
                // changes the employee and sets IsNewGroup1 to 6.
                for (int i = 1; i < _resultList.Count; i++)
                {
                    // The position constant passed to MarkSortHierarchy is the sort position,
                    // while the switch value is the field chosen at that position. The two only
                    // coincide when fields are sorted in their natural order.
                    switch (jrCargo.SortingList.IDListe()[SortEmployee])
                    {
                        case SortEmployee:
                            if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                        case SortPfield1:
                            if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                        case SortPfield2:
                            if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                        case SortPfield3:
                            if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                        case SortPfield4:
                            if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                        case SortPfield5:
                            if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                            {
                                MarkSortHierarchy(SortEmployee, i);
                            }
                            break;
                    }
                    // Position 1 is checked only when at least two sort fields are chosen, and
                    // positions 2 to 5 below follow the same pattern.
                    if (jrCargo.SortingList.Count > 1)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield1])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    MarkSortHierarchy(SortPfield1, i);
                                }
                                break;
                        }
                    }
                    if (jrCargo.SortingList.Count > 2)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield2])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    MarkSortHierarchy(SortPfield2, i);
                                }
                                break;
                        }
                    }
                    if (jrCargo.SortingList.Count > 3)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield3])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    MarkSortHierarchy(SortPfield3, i);
                                }
                                break;
                        }
                    }
                    if (jrCargo.SortingList.Count > 4)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield4])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    MarkSortHierarchy(SortPfield4, i);
                                }
                                break;
                        }
                    }
                    if (jrCargo.SortingList.Count > 5)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield5])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    MarkSortHierarchy(SortPfield5, i);
                                }
                                break;
                        }
                    }
                    // IsNewCategory marks a change of employee, date, job or category. The
                    // employee only counts when it is a sort field.
                    if (jrCargo.SortingList.FinnesId(SortEmployee))
                    {
                        // With the employee as a sort field, a change of employee also counts as a
                        // new category block.
                        if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr || _resultList[i].Dato != _resultList[i - 1].Dato || _resultList[i].JobbNr != _resultList[i - 1].JobbNr || _resultList[i].KategoriNr != _resultList[i - 1].KategoriNr)
                        {
                            _resultList[i].IsNewCategory = true;
                        }
                    }
                    else
                    {
                        if (_resultList[i].Dato != _resultList[i - 1].Dato || _resultList[i].JobbNr != _resultList[i - 1].JobbNr || _resultList[i].KategoriNr != _resultList[i - 1].KategoriNr)
                        {
                            _resultList[i].IsNewCategory = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flags the last row of each group for a subtotal by checking whether the next row changes
        /// at each sort position. The final row closes every active level.
        /// </summary>
        private void MarkSummaryGroups(JobReportCargo jrCargo)
        {
            // With a single row, the loop is skipped and only the closing step below applies.
            if (_resultList.Count > 1)
            {
                // Each step compares row i with row i - 1 and, on a change, flags row i - 1 as the
                // end of its group. Example with sort [employee, field 1] and rows (A,10), (A,20),
                // (B,20): step 1 sets IsSummary2 on row 0, and step 2 sets IsSummary1, and through
                // the cascade IsSummary2, on row 1.
                for (int i = 1; i < _resultList.Count; i++)
                {
                    // The outermost position closes when the field chosen first changes.
                    switch (jrCargo.SortingList.IDListe()[SortEmployee])
                    {
                        case SortEmployee:
                            if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                        case SortPfield1:
                            if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                        case SortPfield2:
                            if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                        case SortPfield3:
                            if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                        case SortPfield4:
                            if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                        case SortPfield5:
                            if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                            {
                                _resultList[i - 1].IsSummary1 = true;
                            }
                            break;
                    }
                    // Position 1, and the inner positions below follow the same pattern.
                    if (jrCargo.SortingList.Count > 1)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield1])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    _resultList[i - 1].IsSummary2 = true;
                                }
                                break;
                        }
                        // When an outer group closes, every inner group closes too, so the deeper
                        // summary flag follows the shallower one.
                        if (_resultList[i - 1].IsSummary1)
                        {
                            _resultList[i - 1].IsSummary2 = true;
                        }
                    }
                    if (jrCargo.SortingList.Count > 2)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield2])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    _resultList[i - 1].IsSummary3 = true;
                                }
                                break;
                        }
                        // IsSummary2 passes down to IsSummary3, and the same cascade continues to
                        // level 6.
                        if (_resultList[i - 1].IsSummary2)
                        {
                            _resultList[i - 1].IsSummary3 = true;
                        }
                    }
                    if (jrCargo.SortingList.Count > 3)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield3])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                if (_resultList[i - 1].IsSummary3)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    _resultList[i - 1].IsSummary4 = true;
                                }
                                break;
                        }
                        if (_resultList[i - 1].IsSummary3)
                        {
                            _resultList[i - 1].IsSummary4 = true;
                        }
                    }
                    if (jrCargo.SortingList.Count > 4)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield4])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                if (_resultList[i - 1].IsSummary4)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    _resultList[i - 1].IsSummary5 = true;
                                }
                                break;
                        }
                        if (_resultList[i - 1].IsSummary4)
                        {
                            _resultList[i - 1].IsSummary5 = true;
                        }
                    }
                    if (jrCargo.SortingList.Count > 5)
                    {
                        switch (jrCargo.SortingList.IDListe()[SortPfield5])
                        {
                            case SortEmployee:
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                if (_resultList[i - 1].IsSummary5)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                            case SortPfield1:
                                if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                            case SortPfield2:
                                if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                            case SortPfield3:
                                if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                            case SortPfield4:
                                if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                            case SortPfield5:
                                if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                {
                                    _resultList[i - 1].IsSummary6 = true;
                                }
                                break;
                        }
                        if (_resultList[i - 1].IsSummary5)
                        {
                            _resultList[i - 1].IsSummary6 = true;
                        }
                    }
                }
            }
            if (_resultList.Count > 0)
            {
                // The last row always ends every active group. Without this, the final groups
                // would get no subtotal.
                _resultList[_resultList.Count - 1].IsSummary1 = true;
                if (jrCargo.SortingList.Count > 1) { _resultList[_resultList.Count - 1].IsSummary2 = true; }
                if (jrCargo.SortingList.Count > 2) { _resultList[_resultList.Count - 1].IsSummary3 = true; }
                if (jrCargo.SortingList.Count > 3) { _resultList[_resultList.Count - 1].IsSummary4 = true; }
                if (jrCargo.SortingList.Count > 4) { _resultList[_resultList.Count - 1].IsSummary5 = true; }
                if (jrCargo.SortingList.Count > 5) { _resultList[_resultList.Count - 1].IsSummary6 = true; }
            }
        }

        /// <summary>
        /// A detail row starts wherever the date changes, or the field at any active sort position
        /// changes. Rows that differ only in job or category are merged into the preceding detail
        /// row.
        /// </summary>
        private void MarkDisplayRows(JobReportCargo jrCargo)
        {
            // The first row always gets a detail row.
            if (_resultList.Count >= 1) { _resultList[0].CreateDisplayRow = true; }
            if (_resultList.Count > 1)
            {
                // Example: two rows on one date with the same sort keys but categories 3 and 7.
                // Only the first row is flagged, and HentRapport then gathers both results onto
                // that one row.
                for (var i = 1; i < _resultList.Count; i++)
                {
                    //Dato prioritet først
                    if (_resultList[i].Dato != _resultList[i - 1].Dato)
                    {
                        _resultList[i].CreateDisplayRow = true;
                    }
                    else
                    {
                        // On the same date, a change in the field at any chosen position starts a
                        // new detail row. The six checks differ only in the position they read.
                        if (jrCargo.SortingList.Count > 0)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortEmployee])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                        if (jrCargo.SortingList.Count > 1)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortPfield1])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                        if (jrCargo.SortingList.Count > 2)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortPfield2])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                        if (jrCargo.SortingList.Count > 3)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortPfield3])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                        if (jrCargo.SortingList.Count > 4)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortPfield4])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                        if (jrCargo.SortingList.Count > 5)
                        {
                            switch (jrCargo.SortingList.IDListe()[SortPfield5])
                            {
                                case SortEmployee:
                                    if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield1:
                                    if (_resultList[i].Pfelt1Nr != _resultList[i - 1].Pfelt1Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield2:
                                    if (_resultList[i].Pfelt2Nr != _resultList[i - 1].Pfelt2Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield3:
                                    if (_resultList[i].Pfelt3Nr != _resultList[i - 1].Pfelt3Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield4:
                                    if (_resultList[i].Pfelt4Nr != _resultList[i - 1].Pfelt4Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                                case SortPfield5:
                                    if (_resultList[i].Pfelt5Nr != _resultList[i - 1].Pfelt5Nr)
                                    {
                                        _resultList[i].CreateDisplayRow = true;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lager sorteringsrekkefølgen
        /// </summary>
        /// <param name="jrCargo"></param>
        /// <returns></returns>
        private string SortOrder(JobReportCargo jrCargo)
        {
            // The field id chosen at position 0 gives the first ORDER BY column.
            int sort = jrCargo.SortingList.IDListe()[SortEmployee];
            // An id outside 0 to 5 yields an empty string. Example: sort [field 2, employee] gives
            // "ORDER BY jobb.pfelt2_nr,daglig_resultat.ansatt_nr".
            string tmpStr = sort == SortEmployee ? "ORDER BY daglig_resultat.ansatt_nr" :
                            sort == SortPfield1 ? "ORDER BY jobb.pfelt1_nr" :
                            sort == SortPfield2 ? "ORDER BY jobb.pfelt2_nr" :
                            sort == SortPfield3 ? "ORDER BY jobb.pfelt3_nr" :
                            sort == SortPfield4 ? "ORDER BY jobb.pfelt4_nr" :
                            sort == SortPfield5 ? "ORDER BY jobb.pfelt5_nr" : string.Empty;

            var sortOrder = new StringBuilder(tmpStr);

            // Positions 1 onward are appended as comma-prefixed columns in the same sort order.
            for (int i = 1; i < jrCargo.SortingList.Count; i++)
            {
                // This check is always true given the loop bound.
                if (jrCargo.SortingList.Count > i)
                {
                    sort = jrCargo.SortingList.IDListe()[i];
                    tmpStr = sort == SortEmployee ? ",daglig_resultat.ansatt_nr" :
                        sort == SortPfield1 ? ",jobb.pfelt1_nr" :
                        sort == SortPfield2 ? ",jobb.pfelt2_nr" :
                        sort == SortPfield3 ? ",jobb.pfelt3_nr" :
                        sort == SortPfield4 ? ",jobb.pfelt4_nr" :
                        sort == SortPfield5 ? ",jobb.pfelt5_nr" : string.Empty;

                    sortOrder.Append(tmpStr);
                }
            }

            return sortOrder.ToString();
        }

        /// <summary>
        /// Lager xml-dokumentet som returneres
        /// </summary>
        /// <returns></returns>
        private XmlDocumentSerializable GenerateJobReportXml(JobReportCargo jrCargo)
        {
            Log.TraceEntry(new object[] { jrCargo });
            // A new document per call. Its root is created below with LoadXml.
            var jobrDoc = new XmlDocumentSerializable();
            // cList stays null without results, so no category columns or cells are written.
            List<KategoriCargo> cList = null;
            var textBuilder = new StringBuilder();
            //Eksterne søk på culture.
            var culture = new CultureInfo(jrCargo.Spraakkode);
            // The UI culture is set so the resource labels come out in the report language.
            Thread.CurrentThread.CurrentUICulture = culture;

            if (_headerCategoryList != null) { cList = _headerCategoryList.SortedListOnIDOfKategoriCargos(); }

            var head = WinTid.JobReport;
            // Each heading element is inserted before the current first child. The finished order
            // is therefore the reverse of creation: Tabell, kvartal, periode, generert, header.
            jobrDoc.LoadXml("<Rapport></Rapport>");
            // The report title element. Because later elements are inserted before it, it ends up
            // last among the heading elements.
            XmlElement element = jobrDoc.CreateElement("header");
            element.InnerText = head;
            // The null-conditional guards a missing root. LoadXml has just created one, so the
            // insert runs.
            jobrDoc.DocumentElement?.InsertBefore(element, jobrDoc.DocumentElement.FirstChild);
            element = jobrDoc.CreateElement("generert");
            // The generated line shows today's date in short form.
            element.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            jobrDoc.DocumentElement?.InsertBefore(element, jobrDoc.DocumentElement.FirstChild);
            element = jobrDoc.CreateElement("periode");
            element.InnerText = WinTid.WinTid_Generell_Periode + @" " +
                DataHelper.ConvertToShortDateString(DateTimeInterval.Start) + "-" +
                DataHelper.ConvertToShortDateString(DateTimeInterval.End);

            jobrDoc.DocumentElement?.InsertBefore(element, jobrDoc.DocumentElement.FirstChild);
            element = jobrDoc.CreateElement("kvartal");
            // The sort field labels are joined in the list's iteration order, each followed by ",
            // ".
            foreach (KeyValuePair<int, string> pair in jrCargo.SortingList)
            {
                textBuilder.Append(pair.Value);
                textBuilder.Append(", ");
            }
            // Drops the trailing ", " after the last sort field name. This needs at least one sort
            // field, because an empty list would make the removal throw.
            textBuilder.Remove(textBuilder.Length - 2, 2);
            element.InnerText = textBuilder.ToString();
            jobrDoc.DocumentElement?.InsertBefore(element, jobrDoc.DocumentElement.FirstChild);

            // ************ Row 1 - Category row *************** //

            var tableNode = jobrDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
            // Inserted before the first child, so Tabell ends up as the first element under
            // Rapport.
            jobrDoc.DocumentElement?.InsertBefore(tableNode, jobrDoc.DocumentElement.FirstChild);

            //**************** Kolonner **************************/
            var rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
            // The column heading row is bold.
            var attribute = jobrDoc.CreateAttribute("bold");
            attribute.Value = "1";
            rowNode.Attributes?.Append(attribute);
            tableNode.AppendChild(rowNode);
            //************  Første kolonne datokollonne
            XmlNode newChild = CreateColumn(jobrDoc, string.Empty, false);
            rowNode.AppendChild(newChild);
            //Hvis stempelpar ->***  Første kolonne datokollonne//***** Inn,ut kolonner
            if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
            {
                newChild = CreateColumn(jobrDoc, string.Empty, true);
                rowNode.AppendChild(newChild);
                newChild = CreateColumn(jobrDoc, string.Empty, true);
                rowNode.AppendChild(newChild);
            }
            if (cList != null)
            {
                foreach (var cargo in cList)
                {
                    // One right-aligned column per header category, headed by its short name, in
                    // sorted order.
                    newChild = CreateColumn(jobrDoc, cargo.KategoriKortNavn, true);
                    rowNode.AppendChild(newChild);
                }
            }
            //********** Hvis Antall og vrak skal med
            if (jrCargo.MedAntallOgVrak)
            {
                // Quantity and scrap columns, present only with that option on.
                newChild = CreateColumn(jobrDoc, WinTid.WinTid_Generell_Antall, true);
                rowNode.AppendChild(newChild);
                newChild = CreateColumn(jobrDoc, WinTid.WinTid_Generell_Vrak, true);
                rowNode.AppendChild(newChild);
            }
            //Hvis stempelpar -> Overtid og skjema
            if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
            {
                // Overtime and form-number columns, under the clock-pair condition.
                newChild = CreateColumn(jobrDoc, WinTid.WinTid_Generell_Overtid, true);
                rowNode.AppendChild(newChild);
                newChild = CreateColumn(jobrDoc, WinTid.schemaNumber, true);
                rowNode.AppendChild(newChild);
            }

            // *********** Alle rader som skal med, utenom totalen ***********/
            for (int j = 0; j < _displayList.Count - 1; j++)
            {
                JobReportDisplayCargo jrdCargo = _displayList[j];
                // A group header holds its name in the first column and blanks for every other
                // column.
                if (jrdCargo.IsNewGroup)
                {
                    // Group header row, bold only for the outermost level.
                    rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
                    if (jrdCargo.IsNewGroup1)
                    {
                        attribute = jobrDoc.CreateAttribute("bold");
                        attribute.Value = "1";
                        rowNode.Attributes?.Append(attribute);
                    }
                    tableNode.AppendChild(rowNode);
                    //Første
                    newChild = CreateColumn(jobrDoc, jrdCargo.GruppeNavn, false);
                    rowNode.AppendChild(newChild);

                    // Blank cells fill the rest of the row. With 3 categories and both options, 1
                    // + 3 + 2 + 4 gives 10 cells, matching the column row's 1 + 2 + 3 + 2 + 2.
                    if (_headerCategoryList != null)
                    {
                        for (var i = 0; i < _headerCategoryList.Count; i++)
                        {
                            newChild = CreateColumn(jobrDoc, string.Empty, false);
                            rowNode.AppendChild(newChild);
                        }
                    }

                    if (jrCargo.MedAntallOgVrak)
                    {
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                    }
                    if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
                    {
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                    }
                }
                // A subtotal row shows a supplement as text in the second column, or the category
                // sums formatted with two decimals.
                if (jrdCargo.IsSummary)
                {
                    // A supplement attached to a subtotal has an empty first cell and its text in
                    // the second.
                    if (jrdCargo.IsTillegg)
                    {
                        rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
                        tableNode.AppendChild(rowNode);
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, jrdCargo.DatoNavn, false);
                        rowNode.AppendChild(newChild);
                    }
                    else
                    {
                        // Subtotal row, bold only for the outermost level.
                        rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
                        if (jrdCargo.IsSummary1)
                        {
                            attribute = jobrDoc.CreateAttribute("bold");
                            attribute.Value = "1";
                            rowNode.Attributes?.Append(attribute);
                        }
                        tableNode.AppendChild(rowNode);

                        newChild = CreateColumn(jobrDoc, jrdCargo.GruppeNavn, false);
                        rowNode.AppendChild(newChild);

                        // The blank time cells keep the category values under their headings.
                        if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
                        {
                            newChild = CreateColumn(jobrDoc, string.Empty, true);
                            rowNode.AppendChild(newChild);
                            newChild = CreateColumn(jobrDoc, string.Empty, true);
                            rowNode.AppendChild(newChild);
                        }

                        if (cList != null)
                        {
                            foreach (var cargo in cList)
                            {
                                bool isWritten = false;
                                // A linear search of the row's values for this category. The first
                                // match is formatted.
                                foreach (KeyValuePair<int, double> dataPair in jrdCargo.ResultatListe)
                                {
                                    if (cargo.KategoriNr == dataPair.Key)
                                    {
                                        // The "0.00" format uses the thread's CurrentCulture, so
                                        // 2.5 prints as 2.50 or 2,50 depending on that culture.
                                        string tmpStr = $"{dataPair.Value:0.00}";
                                        newChild = CreateColumn(jobrDoc, tmpStr, true);
                                        rowNode.AppendChild(newChild);
                                        isWritten = true;
                                        break;
                                    }
                                }
                                // A category with no value gets an empty, non-numeric cell.
                                if (!isWritten)
                                {
                                    newChild = CreateColumn(jobrDoc, string.Empty, false);
                                    rowNode.AppendChild(newChild);
                                }
                            }
                        }
                        if (jrCargo.MedAntallOgVrak)
                        {
                            // Quantity and scrap print only when above zero. Zero and negative
                            // values give empty numeric cells.
                            if (jrdCargo.Antall > 0)
                            {
                                string tmpStr = $"{jrdCargo.Antall:0.00}";
                                newChild = CreateColumn(jobrDoc, tmpStr, true);
                            }
                            else
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, true);
                            }
                            rowNode.AppendChild(newChild);
                            if (jrdCargo.Vrak > 0)
                            {
                                string tmpStr = $"{jrdCargo.Vrak:0.00}";
                                newChild = CreateColumn(jobrDoc, tmpStr, true);
                            }
                            else
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, true);
                            }
                            rowNode.AppendChild(newChild);
                        }
                    }
                }
                // Plain detail rows are only written when clock pairs are on. Without them, detail
                // entries get no XML row here.
                if (!jrdCargo.IsNewGroup && !jrdCargo.IsSummary && jrCargo.SkrivStemplingspar)
                {
                    // Detail, correction, extra, clock-pair and supplement rows are all written
                    // here.
                    rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
                    tableNode.AppendChild(rowNode);
                    if (jrdCargo.IsTillegg)
                    {
                        newChild = CreateColumn(jobrDoc, string.Empty, false);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, jrdCargo.DatoNavn, false);
                        rowNode.AppendChild(newChild);
                    }
                    else
                    {
                        // textBuilder, used earlier for the sort names, is cleared for the date
                        // text.
                        textBuilder.Remove(0, textBuilder.Length);
                        // A sentinel date prints as an empty date cell. This is how follow-on and
                        // correction rows hide a repeated date.
                        if (jrdCargo.Dato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                        {
                            newChild = CreateColumn(jobrDoc, string.Empty, false);
                            rowNode.AppendChild(newChild);
                        }
                        else
                        {
                            // The date cell holds the short date, a space and the weekday label.
                            textBuilder.Append(DataHelper.ConvertToShortDateString(jrdCargo.Dato));
                            textBuilder.Append(" ");
                            textBuilder.Append(jrdCargo.DatoNavn);
                            newChild = CreateColumn(jobrDoc, textBuilder.ToString(), false);
                            rowNode.AppendChild(newChild);
                        }
                        if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
                        {
                            // A sentinel in-time leaves both time cells empty.
                            if (jrdCargo.InnTid == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, false);
                                rowNode.AppendChild(newChild);
                                newChild = CreateColumn(jobrDoc, string.Empty, false);
                                rowNode.AppendChild(newChild);
                            }
                            else
                            {
                                // The time is turned into text and parsed back before formatting
                                // as a short time, so the round trip depends on the current
                                // culture.
                                string tmpTime = DataHelper.ConvertToShortTimeString(DateTime.Parse(jrdCargo.InnTid.ToString(CultureInfo.CurrentCulture)));
                                newChild = CreateColumn(jobrDoc, tmpTime, false);
                                rowNode.AppendChild(newChild);
                                // The out-time goes through the same round trip. ToString()
                                // without arguments also uses the current culture.
                                tmpTime = DataHelper.ConvertToShortTimeString(DateTime.Parse(jrdCargo.UtTid.ToString()));
                                newChild = CreateColumn(jobrDoc, tmpTime, false);
                                rowNode.AppendChild(newChild);
                            }
                        }

                        if (cList != null)
                        {
                            foreach (var cargo in cList)
                            {
                                // Category cells are filled the same way as on subtotal rows.
                                bool isWritten = false;
                                foreach (KeyValuePair<int, double> dataPair in jrdCargo.ResultatListe)
                                {
                                    if (cargo.KategoriNr == dataPair.Key)
                                    {
                                        string tmpStr = $"{dataPair.Value:0.00}";
                                        newChild = CreateColumn(jobrDoc, tmpStr, true);
                                        rowNode.AppendChild(newChild);
                                        isWritten = true;
                                        break;
                                    }
                                }
                                if (!isWritten)
                                {
                                    newChild = CreateColumn(jobrDoc, string.Empty, false);
                                    rowNode.AppendChild(newChild);
                                }
                            }
                        }
                        if (jrCargo.MedAntallOgVrak)
                        {
                            if (jrdCargo.Antall > 0)
                            {
                                string tmpStr = $"{jrdCargo.Antall:0.00}";
                                newChild = CreateColumn(jobrDoc, tmpStr, true);
                            }
                            else
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, true);
                            }
                            rowNode.AppendChild(newChild);
                            if (jrdCargo.Vrak > 0)
                            {
                                string tmpStr = $"{jrdCargo.Vrak:0.00}";
                                newChild = CreateColumn(jobrDoc, tmpStr, true);
                            }
                            else
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, true);
                            }
                            rowNode.AppendChild(newChild);
                        }
                        if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
                        {
                            // Overtime and form number of zero or less print as empty cells.
                            newChild = CreateColumn(jobrDoc, jrdCargo.Overtid > 0 ?
                                jrdCargo.Overtid.ToString(CultureInfo.InvariantCulture) :
                                string.Empty, true);
                            rowNode.AppendChild(newChild);
                            newChild = CreateColumn(jobrDoc, jrdCargo.Skjema > 0 ?
                                jrdCargo.Skjema.ToString(CultureInfo.InvariantCulture) :
                                string.Empty, true);
                            rowNode.AppendChild(newChild);
                        }
                    }
                }
            }

            //************ Siste rad ************/
            if (_displayList.Count > 0)
            {
                // The last entry is the only candidate for the total row.
                JobReportDisplayCargo jrdCargo = _displayList[_displayList.Count - 1];
                // Only an entry flagged as the total row is written here. Without results the list
                // is empty and nothing is added.
                if (jrdCargo.SummaryRow)
                {
                    rowNode = jobrDoc.CreateNode(XmlNodeType.Element, "Row", "");
                    attribute = jobrDoc.CreateAttribute("bold");
                    attribute.Value = "1";
                    rowNode.Attributes?.Append(attribute);
                    tableNode.AppendChild(rowNode);

                    // The first cell holds the upper-cased total word.
                    newChild = CreateColumn(jobrDoc, jrdCargo.DatoNavn, false);
                    rowNode.AppendChild(newChild);

                    // Time-column blanks are added only under the same clock-pair condition as the
                    // column row.
                    if (jrCargo.SkrivStemplingspar && jrCargo.SortingList.FinnesId(SortEmployee))
                    {
                        newChild = CreateColumn(jobrDoc, string.Empty, true);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, true);
                        rowNode.AppendChild(newChild);
                    }

                    if (cList != null)
                    {
                        foreach (var cargo in cList)
                        {
                            bool isWritten = false;

                            foreach (KeyValuePair<int, double> dataPair in jrdCargo.ResultatListe)
                            {
                                if (cargo.KategoriNr == dataPair.Key)
                                {
                                    string tmpStr = $"{dataPair.Value:0.00}";
                                    newChild = CreateColumn(jobrDoc, tmpStr, true);
                                    rowNode.AppendChild(newChild);
                                    isWritten = true;
                                    break;
                                }
                            }
                            if (!isWritten)
                            {
                                newChild = CreateColumn(jobrDoc, string.Empty, false);
                                rowNode.AppendChild(newChild);
                            }
                        }
                    }

                    if (jrCargo.MedAntallOgVrak)
                    {
                        if (jrdCargo.Antall > 0)
                        {
                            string tmpStr = $"{jrdCargo.Antall:0.00}";
                            newChild = CreateColumn(jobrDoc, tmpStr, true);
                        }
                        else
                        {
                            newChild = CreateColumn(jobrDoc, string.Empty, true);
                        }
                        rowNode.AppendChild(newChild);
                        if (jrdCargo.Vrak > 0)
                        {
                            string tmpStr = $"{jrdCargo.Vrak:0.00}";
                            newChild = CreateColumn(jobrDoc, tmpStr, true);
                        }
                        else
                        {
                            newChild = CreateColumn(jobrDoc, string.Empty, true);
                        }
                        rowNode.AppendChild(newChild);
                    }
                    else
                    {
                        newChild = CreateColumn(jobrDoc, string.Empty, true);
                        rowNode.AppendChild(newChild);
                        newChild = CreateColumn(jobrDoc, string.Empty, true);
                        rowNode.AppendChild(newChild);
                    }
                    // Two more blank cells, in the positions of the overtime and form columns.
                    newChild = CreateColumn(jobrDoc, string.Empty, true);
                    rowNode.AppendChild(newChild);
                    newChild = CreateColumn(jobrDoc, string.Empty, true);
                    rowNode.AppendChild(newChild);
                }
            }
            Log.TraceExit(jobrDoc);
            return jobrDoc;
        }

        /// <summary>
        /// Wraps text in Columns/verdi. Passing rightJustified as true adds numeric="1", which
        /// marks the cell as a number column.
        /// </summary>
        private static XmlNode CreateColumn(XmlDocument doc, string text, bool rightJustified)
        {
            Log.TraceEntry(new object[] { doc, text, rightJustified });

            // Each cell is a Columns element wrapping one verdi element.
            XmlNode newChild = doc.CreateElement("Columns");
            XmlNode tmpNode = doc.CreateElement("verdi");
            if (rightJustified)
            {
                // The numeric flag goes on the outer Columns element, not on verdi.
                var alignmentAttribute = doc.CreateAttribute("numeric");
                alignmentAttribute.Value = "1";
                newChild.Attributes?.Append(alignmentAttribute);
            }
            // InnerText escapes markup characters, so group names and supplement text go in as
            // plain text.
            tmpNode.InnerText = text;
            newChild.AppendChild(tmpNode);

            Log.TraceExit(newChild);
            return newChild;
        }


        /// <summary>
        /// Lager en liste med overskriftoer på hvilke kategorier som skal med i rapporten
        /// Listen settes sammen av kategoriene som er med i rapporten samt kategoriene som
        /// har korrigeringer i periode.
        /// </summary>
        /// <param name="jrCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private KategoriListe CreateHeaderCategories(JobReportCargo jrCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { jrCargo });
            // Assigned inside the try. On failure the exception is rethrown, so the method never
            // returns it unassigned.
            KategoriListe headerCatList;
            // Distinct category numbers from results and corrections, in first-seen order.
            var tmpKategoriNrList = new List<int>();
            var dbRapport = new RapporteringSqlDB();

            try
            {
                // Guarded, although HentRapport calls this only when there are results.
                if (_resultList.Count > 0)
                {
                    // Collects each distinct category number that appears in the results.
                    foreach (var jrrCargo in _resultList)
                    {
                        // Find yields 0 when nothing matches, so a result of 0 is read as "not yet
                        // listed".
                        if (tmpKategoriNrList.Find(id => id == jrrCargo.KategoriNr) == 0)
                        {
                            tmpKategoriNrList.Add(jrrCargo.KategoriNr);
                        }
                    }
                }

                //Sjekker for korreksjoner
                AbstractIdAndCargoDictionary<int, ResultatkorreksjonCargo> res = dbRapport.GetJobReportResultCorrectionsCategories(jrCargo, transaction);
                foreach (KeyValuePair<int, ResultatkorreksjonCargo> pair in res)
                {
                    var rkCargo = pair.Value;
                    if (tmpKategoriNrList.Find(id => id == rkCargo.KategoriNr) == 0)
                    {
                        tmpKategoriNrList.Add(rkCargo.KategoriNr);
                    }
                }

                // Fetches the header cargos for the collected category numbers.
                headerCatList = dbRapport.GetReportCategoryHeader(tmpKategoriNrList, transaction);
                // Sorted the same way as everywhere else, so slot i in each sum list lines up with
                // column i.
                var kListCargo = headerCatList.SortedListOnIDOfKategoriCargos();

                //Lage summasjonslister
                for (int i = 0; i < kListCargo.Count; i++)
                {
                    _categorySummaryList0.Add(0);
                    _categorySummaryList1.Add(0);
                    _categorySummaryList2.Add(0);
                    _categorySummaryList3.Add(0);
                    _categorySummaryList4.Add(0);
                    _categorySummaryList5.Add(0);
                }

            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }



            Log.TraceExit(headerCatList);
            return (headerCatList);
        }
    }
}
