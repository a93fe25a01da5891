/*
 * Builds a cost-center report as one XML document from result rows, corrections and
 * clock-in/clock-out pairs. HentRapport loads the rows and fills five sort fields on each row from
 * cached cost-center values. It then sorts the rows and flags where groups open, where subtotals
 * close and where detail rows start. One pass over the sorted results turns these flags into
 * display rows: group headers, detail and correction rows, level subtotals and a final grand
 * total. GenerateKstedReportXml then writes those rows as a table. The fields carry this state
 * between the steps, so the steps must run in that order on one instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess;
using Calmeria.Resources;


namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// The report is built in one HentRapport call. Its fields hold the loaded lists, the header
    /// categories, the employee-mode flag and the display rows between the steps of that call. The
    /// properties at the end expose several of them for reading or replacing.
    /// </summary>
    [Serializable]
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, @"Report - we probably don't need transactions")]
    public class KostnadstedRapport : RapportBase
    {
        #region private variables

        /// <summary>
        /// One trace logger for the type. HentRapport, WriteStempPar, SumCategoryGroup,
        /// CreateHeaderCategories and GenerateKstedReportXml log entry and exit through it. Each of
        /// their catch blocks logs the exception and rethrows it unchanged.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KostnadstedRapport));
        /// <summary>
        /// Holds every category that occurs in the results or corrections, as loaded by
        /// CreateHeaderCategories. Its ID-sorted list fixes the order of the category columns in
        /// every row, and a category's position in that list indexes the five subtotal lists. It
        /// stays null when no results are found, and GenerateKstedReportXml then writes no category
        /// columns.
        /// </summary>
        private KategoriListe _headerCategoryList;
        /// <summary>
        /// SettKstedDataIRiktigRekkefoelge sets this to true as soon as any configured level is the
        /// employee level, and nothing in this class sets it back to false. It turns on the
        /// employee checks in the group and summary marking, selects the employee detail path in
        /// HentRapport, and adds the clock, overtime and schedule columns to the XML.
        /// </summary>
        private bool _medAnsatt;
        /// <summary>
        /// Result rows loaded in HentRapport. After sorting, the list order is the report order,
        /// and the Mark methods store their grouping flags on these same objects. SkalLeggeTil and
        /// AddResultRows compare other rows with an entry of this list picked by its index, so the
        /// list must not be reordered after the flags are set.
        /// </summary>
        private List<CostCenterReportResultsCargo> _resultList;
        /// <summary>
        /// Corrections loaded in HentRapport only when results exist, so on a new instance it stays
        /// null when there are no results. Corrections are matched to result rows by AnsattNr, Dato
        /// and the sort fields, and their Korreksjonsverdi values go into correction display rows
        /// and into the sums.
        /// </summary>
        private List<CostCenterReportCorrectionsCargo> _korreksjonerList;
        /// <summary>
        /// Loaded, given sort fields and sorted in HentRapport only when ksrCargo.VisDetaljer is
        /// true.
        /// </summary>
        private RelationCargoList<CostCenterReportStempParCargo> _stemplingParList;
        /// <summary>
        /// Flat list of display rows in output order. HentRapport appends to it and
        /// GenerateKstedReportXml reads it. Each entry is a group header (IsNewGroup), a subtotal
        /// (IsSummary), or a detail, correction or clock row, and the last entry is the grand
        /// total. The list is created once in the constructor and never cleared, so a second
        /// HentRapport call on the same instance keeps the rows of the first.
        /// </summary>
        private readonly List<CostCenterReportDisplayCargo> _displayList;

        #endregion


        #region SortingHandling
        /// <summary>
        /// Running per-category subtotals for levels 1 to 5, with one slot per header category.
        /// CreateHeaderCategories appends the slots, Summer adds each detail value to the lists of
        /// the configured levels, and opening a group in HentRapport resets that level's list to
        /// zeros. The index of a slot is the category's position in the ID-sorted header list.
        /// </summary>
        private List<double> _categorySummaryList1 = new List<double>();
        private List<double> _categorySummaryList2 = new List<double>();
        private List<double> _categorySummaryList3 = new List<double>();
        private List<double> _categorySummaryList4 = new List<double>();
        private List<double> _categorySummaryList5 = new List<double>();

        /// <summary>
        /// Marker written into a sort field when that sort level is the employee level. The
        /// comparers, the Mark methods and MarkDisplayRows test for it and then compare AnsattNr
        /// instead of the text of the field.
        /// </summary>
        private const string AnsattLevel = "NivaaAnsatt";
        /// <summary>
        /// Level id that marks the employee level in KstedNivaaSortListe.
        /// SettKstedDataIRiktigRekkefoelge, SkalLeggeTil, CreateGroupSumName and
        /// CreateGroupHeaderName test for it and take the employee path when it matches.
        /// </summary>
        private const int AnsattSortingId = -1;

        /// <summary>
        /// Two rows at an employee level compare by AnsattNr. Two rows at a cost-center level
        /// compare their data ids ordinally. Which path is taken depends only on the first
        /// argument.
        /// </summary>
        private int CompareCostCenterLevels(long employeeNo1, long employeeNo2, string costCenterLevel1, string costCenterLevel2)
        {
            int compareResult;
            if (costCenterLevel1 == AnsattLevel)
            {
                // For example, AnsattNr 12 against 7 returns 1, so the row for employee 7 sorts
                // first. The second row's field is not checked, so the employee path is taken
                // whenever the first row holds the marker.
                if (employeeNo1 == employeeNo2)
                {
                    compareResult = 0;
                }
                else if (employeeNo1 > employeeNo2)
                {
                    compareResult = 1;
                }
                else
                {
                    compareResult = -1;
                }
            }
            else
            {
                // Ordinal comparison orders by character codes, not by numeric value. For example,
                // data id "100" sorts before "20", and a null field sorts before any string.
                compareResult = string.CompareOrdinal(costCenterLevel1, costCenterLevel2);
            }
            return compareResult;
        }

        /// <summary>
        /// Full sort order for result rows, passed to List.Sort in HentRapport. The class carries
        /// its own copy of the level comparison, because the outer CompareCostCenterLevels is an
        /// instance method that a nested class cannot call without an instance.
        /// </summary>
        public class ResultListComparer : IComparer<CostCenterReportResultsCargo>
        {

            /// <summary>
            /// Sort order is sort field 1, then each further field while x still has one, then
            /// date, then JobbNr. Comparison stops at the first empty sort field of x.
            /// </summary>
            public int Compare(CostCenterReportResultsCargo x, CostCenterReportResultsCargo y)
            {
                int result;
                // Level 1 is always compared, even when x has no value there. Two null fields
                // compare equal under CompareOrdinal, so such rows fall through to the later keys.
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField1, y.SortingField1);

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField2))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField2, y.SortingField2);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField3))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField3, y.SortingField3);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField4))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField4, y.SortingField4);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField5))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField5, y.SortingField5);
                }

                // Inside one group the rows order by date. For example, rows on the 3rd and the
                // 5th of a month keep that order whatever their JobbNr is.
                if (result == 0)
                {
                    if (x.Dato == y.Dato)
                    {
                        result = 0;
                    }
                    else if (x.Dato > y.Dato)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = -1;
                    }
                }

                // JobbNr breaks the last tie, so the rows of one employee, group and date follow
                // each other in job order.
                if (result == 0)
                {
                    if (x.JobbNr == y.JobbNr)
                    {
                        result = 0;
                    }
                    else if (x.JobbNr > y.JobbNr)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = -1;
                    }
                }

                return result;
            }

            /// <summary>
            /// Same rule as the outer CompareCostCenterLevels. The path is chosen from the first
            /// row's field alone. The private constant AnsattLevel can be read here because nested
            /// classes see the private members of the class that contains them.
            /// </summary>
            private int CompareCostCenterLevels(long employeeNo1, long employeeNo2, string costCenterLevel1, string costCenterLevel2)
            {
                int compareResult;
                if (costCenterLevel1 == AnsattLevel)
                {
                    if (employeeNo1 == employeeNo2)
                    {
                        compareResult = 0;
                    }
                    else if (employeeNo1 > employeeNo2)
                    {
                        compareResult = 1;
                    }
                    else
                    {
                        compareResult = -1;
                    }
                }
                else
                {
                    compareResult = string.CompareOrdinal(costCenterLevel1, costCenterLevel2);
                }
                return compareResult;
            }
        }

        /// <summary>
        /// Uses the same level ordering as ResultListComparer, then JobbNr, but without the date
        /// key.
        /// </summary>
        public class CorrectionListComparer : IComparer<CostCenterReportCorrectionsCargo>
        {

            /// <summary>
            /// Sorts _korreksjonerList once each correction has its sort fields. HentRapport later
            /// filters corrections with LINQ Where, which keeps this order. So this order decides
            /// which of two corrections on the same category goes into the main correction row and
            /// which one spills into an extra row.
            /// </summary>
            public int Compare(CostCenterReportCorrectionsCargo x, CostCenterReportCorrectionsCargo y)
            {
                int result;
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField1, y.SortingField1);

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField2))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField2, y.SortingField2);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField3))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField3, y.SortingField3);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField4))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField4, y.SortingField4);
                }

                if (result == 0 && !string.IsNullOrEmpty(x.SortingField5))
                {
                    result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField5, y.SortingField5);
                }

                // With no date key, corrections in the same group with the same JobbNr compare
                // equal even on different dates. List.Sort gives no fixed order among equal items.
                if (result == 0)
                {
                    if (x.JobbNr == y.JobbNr)
                    {
                        result = 0;
                    }
                    else if (x.JobbNr > y.JobbNr)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = -1;
                    }
                }

                return result;
            }

            /// <summary>
            /// Identical to the copy in ResultListComparer.
            /// </summary>
            private int CompareCostCenterLevels(long employeeNo1, long employeeNo2, string costCenterLevel1, string costCenterLevel2)
            {
                int compareResult;
                if (costCenterLevel1 == AnsattLevel)
                {
                    if (employeeNo1 == employeeNo2)
                    {
                        compareResult = 0;
                    }
                    else if (employeeNo1 > employeeNo2)
                    {
                        compareResult = 1;
                    }
                    else
                    {
                        compareResult = -1;
                    }
                }
                else
                {
                    compareResult = string.CompareOrdinal(costCenterLevel1, costCenterLevel2);
                }
                return compareResult;
            }
        }

        /// <summary>
        /// Orders clock pairs by sort levels only. Ties keep an undefined order under List.Sort.
        /// </summary>
        public int StempParListComparer(CostCenterReportStempParCargo x, CostCenterReportStempParCargo y)
        {
            int result;
            // HentRapport passes this method to List.Sort as a Comparison delegate through its
            // method group. It uses the outer CompareCostCenterLevels, which has the same rule as
            // the copies in the nested comparers.
            result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField1, y.SortingField1);

            if (result == 0 && !string.IsNullOrEmpty(x.SortingField2))
            {
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField2, y.SortingField2);
            }

            if (result == 0 && !string.IsNullOrEmpty(x.SortingField3))
            {
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField3, y.SortingField3);
            }

            if (result == 0 && !string.IsNullOrEmpty(x.SortingField4))
            {
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField4, y.SortingField4);
            }

            if (result == 0 && !string.IsNullOrEmpty(x.SortingField5))
            {
                result = CompareCostCenterLevels(x.AnsattNr, y.AnsattNr, x.SortingField5, y.SortingField5);
            }

            return result;
        }

        #endregion

        /// <summary>
        ///     Constructor
        /// </summary>
        public KostnadstedRapport()
        {
            Log.TraceEntry();

            // Sets the inherited report type field to the cost-center report.
            _rapportType = RapportTypeEnum.KostnadstedRapport;
            // The display list is only created here, so it gathers rows across every HentRapport
            // call made on this instance.
            _displayList = new List<CostCenterReportDisplayCargo>();

            Log.TraceExit();
        }

        /// <summary>
        /// Caches cost-center values per (setup, cost center) key, so the service is called once
        /// per distinct key across all three lists.
        /// </summary>
        private RelationCargoList<CostCenterValuesCargo> GetCostCenterValuesFromMapOrAddIfDontExist(int setupId, long costCenterNr, ref Dictionary<Tuple<int, long>, RelationCargoList<CostCenterValuesCargo>> costCenterValuesDictionary, KostnadsstedService costCenterService)
        {
            // Tuple equality compares both items. For example, (setup 5, key -42) and (setup 5,
            // key -43) are separate cache entries.
            Tuple<int, long> setupIdnCostCenterNr = new Tuple<int, long>(setupId, costCenterNr);

            // On a miss the service is called once and its result is stored, even when that result
            // is empty. Later rows with the same key reuse it without a second call.
            if (!costCenterValuesDictionary.ContainsKey(setupIdnCostCenterNr))
            {
                RelationCargoList<CostCenterValuesCargo> costCenterValues = costCenterService.GetCostCenterValues(setupId, costCenterNr);
                costCenterValuesDictionary.Add(setupIdnCostCenterNr, costCenterValues);
            }

            return costCenterValuesDictionary[setupIdnCostCenterNr];
        }


        /// <summary>
        ///     Metoden henter ut informasjon for rapporten
        /// </summary>
        /// <returns>List of XmlDocuments that describes the report.</returns>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();

            // One service instance serves every cost-center value lookup in this run, always
            // through the cache helper below.
            KostnadsstedService service = new KostnadsstedService();
            // Level of the most recent group header written. It carries over from row to row and
            // gives the sort level for the per-day sums of non-employee detail rows. The first row
            // always opens level 1, so the value is at least 1 when those sums are made.
            int nextLevelIndex = 0;

            SettSpraakkode();

            // ksrCargo is built from this report instance. It carries the settings read
            // throughout: setup id, level sort list, the four level data lists and the detail
            // flag.
            KostnadStedRapportCargo ksrCargo = RapportAssembler.CreateCostCenterReportCargo(this);
            RapporteringSqlDB rapSqlDB = new RapporteringSqlDB();

            try
            {
                // Cache keyed by (OppsettId, negated JobbNr). The result, correction and
                // clock-pair loops all share it, so each key reaches the service only once per
                // run.
                Dictionary<Tuple<int, long>, RelationCargoList<CostCenterValuesCargo>> costCenterValuesDictionary = new Dictionary<Tuple<int, long>, RelationCargoList<CostCenterValuesCargo>>();
                _resultList = rapSqlDB.ListCostCenterReportResults(ksrCargo, string.Empty, transaction);
                ResultListComparer resultListComparer = new ResultListComparer();

                // Everything else depends on at least one result. With none, corrections, header
                // categories and display rows are not built, and the XML holds only the header
                // elements and the column title row.
                if (_resultList.Count > 0)
                {
                    RelationCargoList<CostCenterValuesCargo> costCenterValuesCargoList = null;


                    foreach (CostCenterReportResultsCargo rCargo in _resultList)
                    {
                        // Cost-center values are looked up under the negated JobbNr. The same key
                        // is used for results, corrections and clock pairs below.
                        long employeeId = rCargo.JobbNr * -1;

                        // For example, JobbNr 42 gives the key -42, looked up together with the
                        // report's setup id.
                        costCenterValuesCargoList = GetCostCenterValuesFromMapOrAddIfDontExist(ksrCargo.OppsettId, employeeId, ref costCenterValuesDictionary, service);
                        // Sort fields must be filled before sorting, because every comparer orders
                        // rows by them.
                        SettKstedDataIRiktigRekkefoelge(ksrCargo, rCargo, costCenterValuesCargoList);
                    }
                    // Sorting has to come after every row has its sort fields, and before the Mark
                    // methods, which compare each row with the one before it.
                    _resultList.Sort(resultListComparer);


                    // Corrections are loaded only here, inside the branch for a non-empty result
                    // list.
                    _korreksjonerList = rapSqlDB.ListCostCenterReportCorrection(ksrCargo, transaction);
                    if (_korreksjonerList.Count > 0)
                    {
                        foreach (CostCenterReportCorrectionsCargo rCargo in _korreksjonerList)
                        {
                            long employeeId = rCargo.JobbNr * -1;

                            costCenterValuesCargoList = GetCostCenterValuesFromMapOrAddIfDontExist(ksrCargo.OppsettId, employeeId, ref costCenterValuesDictionary, service);
                            // Corrections get their sort fields the same way as results, so
                            // SkalLeggeTil can compare them with result rows level by level.
                            SettKstedDataIRiktigRekkefoelge(ksrCargo, rCargo, costCenterValuesCargoList);
                        }
                        CorrectionListComparer sortListComparer = new CorrectionListComparer();
                        _korreksjonerList.Sort(sortListComparer);
                    }

                    // Clock pairs are loaded only when details are shown.
                    if (ksrCargo.VisDetaljer)
                    {
                        _stemplingParList = rapSqlDB.ListCostCenterReportStempParCargo(ksrCargo, transaction);
                        if (_stemplingParList.Count > 0)
                        {
                            foreach (CostCenterReportStempParCargo rCargo in _stemplingParList)
                            {
                                long employeeId = rCargo.JobbNr * -1;

                                costCenterValuesCargoList = GetCostCenterValuesFromMapOrAddIfDontExist(ksrCargo.OppsettId, employeeId, ref costCenterValuesDictionary, service);
                                SettKstedDataIRiktigRekkefoelge(ksrCargo, rCargo, costCenterValuesCargoList);
                            }
                            // Sort takes the comparer method as a Comparison delegate.
                            _stemplingParList.Sort(StempParListComparer);
                        }
                    }


                    // Order matters here. Header categories size the subtotal lists, and the
                    // grouping and summary flags are set on the sorted list before the display
                    // rows are built from them.
                    _headerCategoryList = CreateHeaderCategories(transaction);
                    // The three Mark methods each write only their own flags (IsSummary,
                    // IsNewGroup and CreateDisplayRow) and read none of the others. Only their
                    // place after sorting matters, not their order among themselves.
                    MarkSummaryGroups();
                    MarkHeaderGroups();
                    MarkDisplayRows();


                    // _resultList is non-empty at this point, so Min and Max do not throw. Clock
                    // pairs are loaded once for the whole date span and then filtered per row.
                    DateTime minDate =
                        _resultList.Select(x => x.Dato).Min();
                    DateTime maxDate =
                        _resultList.Select(x => x.Dato).Max();
                    // The map is keyed by date. WriteStempPar looks up each row's day in it and
                    // then filters the entries by employee and job.
                    Dictionary<DateTime, RelationCargoList<StempParCargo>> registrationPairMap =
                        new RapporteringSqlDB().ListRegistrationPairEntriesInDateInterval(minDate, maxDate, transaction);


                    // One pass in sorted order. For each row it writes headers for the groups the
                    // row opens, then its detail rows, then subtotals for the groups it closes.
                    // The flags set by the Mark methods decide which of these each row produces.
                    for (int rowNo = 0; rowNo < _resultList.Count; rowNo++)
                    {
                        // Group headers are written from the outermost level to the innermost.
                        // Opening a level clears that level's running subtotals. A level only
                        // counts while KstedNivaaSortListe has that many entries.
                        if (_resultList[rowNo].IsNewGroup1)
                        {
                            // Level 1 is never checked against KstedNivaaSortListe.Count, so any
                            // row flagged IsNewGroup1 gets a header.
                            for (int i = 0; i < _categorySummaryList1.Count; i++)
                            {
                                _categorySummaryList1[i] = 0;
                            }

                            // Only the level-1 header carries IsNewGroup1, and
                            // GenerateKstedReportXml uses that flag to make the header bold.
                            CostCenterReportDisplayCargo gCargo = new CostCenterReportDisplayCargo()
                            {
                                GruppeNavn = CreateGroupHeaderName(ksrCargo, 1, _resultList[rowNo].ExternalEmployeeId,
                                    _resultList[rowNo].AnsattNavn, _resultList[rowNo].SortingField1),
                                IsNewGroup = true,
                                IsNewGroup1 = true
                            };

                            // Recorded so that a later non-employee detail row sums at the level
                            // opened last.
                            nextLevelIndex = 1;
                            _displayList.Add(gCargo);
                        }
                        // With only one configured level this block is skipped even when
                        // IsNewGroup2 is set.
                        if (_resultList[rowNo].IsNewGroup2 && ksrCargo.KstedNivaaSortListe.Count > 1)
                        {
                            for (int i = 0; i < _categorySummaryList2.Count; i++)
                            {
                                _categorySummaryList2[i] = 0;
                            }
                            // Deeper headers pass their level number to CreateGroupHeaderName for
                            // indenting, and they are not bold.
                            CostCenterReportDisplayCargo ifCargo = new CostCenterReportDisplayCargo()
                            {
                                GruppeNavn = CreateGroupHeaderName(ksrCargo, 2, _resultList[rowNo].ExternalEmployeeId,
                                    _resultList[rowNo].AnsattNavn, _resultList[rowNo].SortingField2),
                                IsNewGroup = true
                            };

                            nextLevelIndex = 2;
                            _displayList.Add(ifCargo);
                        }
                        if (_resultList[rowNo].IsNewGroup3 && ksrCargo.KstedNivaaSortListe.Count > 2)
                        {
                            for (int i = 0; i < _categorySummaryList3.Count; i++)
                            {
                                _categorySummaryList3[i] = 0;
                            }
                            CostCenterReportDisplayCargo ifCargo = new CostCenterReportDisplayCargo()
                            {
                                GruppeNavn = CreateGroupHeaderName(ksrCargo, 3, _resultList[rowNo].ExternalEmployeeId,
                                    _resultList[rowNo].AnsattNavn, _resultList[rowNo].SortingField3),
                                IsNewGroup = true
                            };

                            nextLevelIndex = 3;
                            _displayList.Add(ifCargo);
                        }
                        if (_resultList[rowNo].IsNewGroup4 && ksrCargo.KstedNivaaSortListe.Count > 3)
                        {
                            for (int i = 0; i < _categorySummaryList4.Count; i++)
                            {
                                _categorySummaryList4[i] = 0;
                            }
                            CostCenterReportDisplayCargo ifCargo = new CostCenterReportDisplayCargo()
                            {
                                GruppeNavn = CreateGroupHeaderName(ksrCargo, 4, _resultList[rowNo].ExternalEmployeeId,
                                    _resultList[rowNo].AnsattNavn, _resultList[rowNo].SortingField4),
                                IsNewGroup = true
                            };

                            nextLevelIndex = 4;
                            _displayList.Add(ifCargo);
                        }
                        if (_resultList[rowNo].IsNewGroup5 && ksrCargo.KstedNivaaSortListe.Count > 4)
                        {
                            for (int i = 0; i < _categorySummaryList5.Count; i++)
                            {
                                _categorySummaryList5[i] = 0;
                            }
                            CostCenterReportDisplayCargo ifCargo = new CostCenterReportDisplayCargo()
                            {
                                GruppeNavn = CreateGroupHeaderName(ksrCargo, 5, _resultList[rowNo].ExternalEmployeeId,
                                    _resultList[rowNo].AnsattNavn, _resultList[rowNo].SortingField5),
                                IsNewGroup = true
                            };

                            nextLevelIndex = 5;
                            _displayList.Add(ifCargo);
                        }

                        // Detail rows are built only when details are shown. Otherwise a row
                        // yields at most group headers and subtotals.
                        if (ksrCargo.VisDetaljer)
                        {

                            // Display "ansatt" detailed lines
                            if (_medAnsatt)
                            {
                                // In employee mode the first row of each employee and date builds
                                // the whole display block for that day. The block uses every
                                // result and correction of that day that matches all configured
                                // levels, not just the current row.
                                if (_resultList[rowNo].CreateDisplayRow)
                                {
                                    // Records whether a correction row already showed the date, so
                                    // the result row below can leave its date cell empty.
                                    bool correctionsAdded = false;
                                    List<CostCenterReportCorrectionsCargo> duplicateCorrectionsList = new List<CostCenterReportCorrectionsCargo>();

                                    // Corrections are matched on the same employee and date, and
                                    // must also match every configured sort level of the current
                                    // row.
                                    List<CostCenterReportCorrectionsCargo> origCorrList = _korreksjonerList.Where(rCargo => _resultList[rowNo].AnsattNr == rCargo.AnsattNr && _resultList[rowNo].Dato == rCargo.Dato).Where(rCargo => SkalLeggeTil(ksrCargo, rCargo, rowNo, ksrCargo.KstedNivaaSortListe.Count - 1)).ToList();
                                    // When no correction matches, nothing is written for
                                    // corrections, and the result row below shows the date itself.
                                    if (origCorrList.Count > 0)
                                    {
                                        CostCenterReportDisplayCargo rdCargo = new CostCenterReportDisplayCargo();
                                        foreach (CostCenterReportCorrectionsCargo rcCargo in origCorrList)
                                        {
                                            // A second correction on a category that already has a
                                            // value in this row goes to the spill list instead of
                                            // overwriting the first value.
                                            if (rdCargo.ResultatListe.FinnesId(rcCargo.KategoriNr))
                                            {
                                                duplicateCorrectionsList.Add(rcCargo);
                                            }
                                            else
                                            {
                                                rdCargo.ResultatListe.Add(rcCargo.KategoriNr, rcCargo.Korreksjonsverdi);
                                                // Every value placed in a row is also added to the
                                                // running subtotals.
                                                Summer(ksrCargo, rcCargo.Korreksjonsverdi, rcCargo.KategoriNr);
                                            }
                                        }
                                        rdCargo.Dato = _resultList[rowNo].Dato;
                                        // The label is the weekday name, a dash and the resource
                                        // text for a correction.
                                        StringBuilder text = new StringBuilder(GetWeekDayName(rdCargo.Dato));
                                        text.Append(" - ");
                                        text.Append(WinTid.WinTid_Generell_Korreksjon);
                                        rdCargo.DatoNavn = text.ToString();
                                        rdCargo.IsCorrection = true;
                                        _displayList.Add(rdCargo);

                                        correctionsAdded = true;

                                        // A display row holds one value per category. Corrections
                                        // that repeat a category are spilled into extra correction
                                        // rows, and each AddCorrectionRows pass takes at most one
                                        // entry per category until the list is empty. For example,
                                        // three corrections on category 7 give one main row plus
                                        // two extra rows.
                                        while (duplicateCorrectionsList.Count > 0)
                                        {
                                            CostCenterReportDisplayCargo reportDisplayCargo = AddCorrectionRows(ksrCargo, duplicateCorrectionsList);
                                            _displayList.Add(reportDisplayCargo);
                                        }
                                    }

                                    // AddResultRows gathers every qualifying result of this
                                    // employee and date, across all jobs and categories, not only
                                    // the current row.
                                    RelationCargoList<DagligResultatTabellCargo> dagListe = AddResultRows(ksrCargo, rowNo);
                                    // When no result qualifies, no result row and no clock rows
                                    // are written for this day.
                                    if (dagListe.Count > 0)
                                    {
                                        // Collects results whose category already has a value in
                                        // the main row. They are placed in spill rows below.
                                        RelationCargoList<DagligResultatTabellCargo> duplicateDagListe = new RelationCargoList<DagligResultatTabellCargo>();
                                        CostCenterReportDisplayCargo kstedRapportDisplayCargo = new CostCenterReportDisplayCargo();

                                        foreach (DagligResultatTabellCargo drCargo in dagListe)
                                        {
                                            // Categories with KategoriDager equal to 0 report
                                            // their result value. All others report the days
                                            // value.
                                            KategoriCargo kCargo = _headerCategoryList[drCargo.KategoriNr];
                                            // The category must be in the header list, because the
                                            // indexer result is read for KategoriDager right away.
                                            if (kstedRapportDisplayCargo.ResultatListe.FinnesId(drCargo.KategoriNr))
                                            {
                                                duplicateDagListe.Add(drCargo);
                                            }
                                            else if (kCargo.KategoriDager == 0)
                                            {
                                                kstedRapportDisplayCargo.ResultatListe.Add(drCargo.KategoriNr, drCargo.DagligResultatResultat);
                                                Summer(ksrCargo, drCargo.DagligResultatResultat, drCargo.KategoriNr);
                                            }
                                            else
                                            {
                                                kstedRapportDisplayCargo.ResultatListe.Add(drCargo.KategoriNr, drCargo.DagligResultatDager);
                                                Summer(ksrCargo, drCargo.DagligResultatDager, drCargo.KategoriNr);
                                            }
                                        }


                                        // A min-value date marks a continuation row, and
                                        // CreateDetailXmlRow leaves its date cell empty. The date
                                        // is already shown on the correction row above when
                                        // corrections were added.
                                        kstedRapportDisplayCargo.Dato = correctionsAdded ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID() : _resultList[rowNo].Dato;
                                        // The weekday name is set even on a continuation row.
                                        // CreateDetailXmlRow does not print it when the date holds
                                        // the min-value marker.
                                        kstedRapportDisplayCargo.DatoNavn = GetWeekDayName(_resultList[rowNo].Dato);
                                        // Schedule and overtime come from the current row only.
                                        // CreateDetailXmlRow prints them only when they are
                                        // greater than 0.
                                        kstedRapportDisplayCargo.Skjema = _resultList[rowNo].AnsattDatoPskjema;
                                        kstedRapportDisplayCargo.Overtid = _resultList[rowNo].AnsattDatoSisteOtKode;
                                        if (ksrCargo.VisDetaljer)
                                        {
                                            // The JobbNr of the current result row selects the
                                            // pairs here. Pairs for other jobs on the same day
                                            // only appear on spill rows, chosen by the job of each
                                            // spill row's first entry.
                                            List<CostCenterReportDisplayCargo> pairs = WriteStempPar(kstedRapportDisplayCargo, _resultList[rowNo].AnsattNr, _resultList[rowNo].Dato, _resultList[rowNo].JobbNr, registrationPairMap);
                                            _displayList.Add(kstedRapportDisplayCargo);

                                            if (pairs.Count > 0)
                                            {
                                                foreach (CostCenterReportDisplayCargo cargo in pairs)
                                                {

                                                    _displayList.Add(cargo);
                                                }

                                                // Clearing the returned list has no effect on
                                                // _displayList, which already holds the row objects.
                                                pairs.RemoveRange(0, pairs.Count);
                                            }
                                        }

                                        // Same spill rule as for corrections: each pass builds a
                                        // row with at most one value per category and removes
                                        // those entries. The job number of the first leftover
                                        // entry picks which clock pairs are attached.
                                        while (duplicateDagListe.Count > 0)
                                        {
                                            // Each pass starts a fresh row. The loop ends once
                                            // every leftover result has been placed in some row.
                                            kstedRapportDisplayCargo = new CostCenterReportDisplayCargo();
                                            int count = duplicateDagListe.Count;
                                            long jobbNr = duplicateDagListe[0].JobbNr;
                                            for (int i = 0; i < count; i++)
                                            {
                                                DagligResultatTabellCargo drCargo = duplicateDagListe[i];
                                                // Entries whose category is already in this pass's
                                                // row stay for a later pass. For example, leftovers
                                                // on categories 7, 7 and 9 give one row with 7 and
                                                // 9, then a row with the last 7.
                                                if (!kstedRapportDisplayCargo.ResultatListe.FinnesId(drCargo.KategoriNr))
                                                {
                                                    if (_headerCategoryList[drCargo.KategoriNr].KategoriDager == 0)
                                                    {
                                                        kstedRapportDisplayCargo.ResultatListe.Add(drCargo.KategoriNr,
                                                            drCargo.DagligResultatResultat);
                                                        Summer(ksrCargo, drCargo.DagligResultatResultat,
                                                            drCargo.KategoriNr);
                                                    }
                                                    else
                                                    {
                                                        kstedRapportDisplayCargo.ResultatListe.Add(drCargo.KategoriNr,
                                                            drCargo.DagligResultatDager);
                                                        Summer(ksrCargo, drCargo.DagligResultatDager,
                                                            drCargo.KategoriNr);
                                                    }
                                                    // Removing shifts the remaining items left, so i and
                                                    // count step back to look at the same index again.
                                                    duplicateDagListe.Remove(drCargo);
                                                    count--;
                                                    i--;
                                                }
                                            }
                                            // Spill rows always get the min-value date and an
                                            // empty day name, so their date cell is empty.
                                            kstedRapportDisplayCargo.Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                            kstedRapportDisplayCargo.DatoNavn = string.Empty;
                                            if (ksrCargo.VisDetaljer)
                                            {
                                                List<CostCenterReportDisplayCargo> pairs = WriteStempPar(kstedRapportDisplayCargo, _resultList[rowNo].AnsattNr, _resultList[rowNo].Dato, jobbNr, registrationPairMap);
                                                _displayList.Add(kstedRapportDisplayCargo);

                                                if (pairs.Count > 0)
                                                {
                                                    foreach (CostCenterReportDisplayCargo cargo in pairs)
                                                    {
                                                        _displayList.Add(cargo);
                                                    }
                                                    pairs.RemoveRange(0, pairs.Count);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (_resultList[rowNo].CreateDisplayRow)
                            {
                                // Without employee levels, a detail row holds one total per
                                // category for this date within the group at the level opened
                                // last. SumCategoryGroup builds these totals instead of Summer, so
                                // they are not added to the running subtotals.
                                CostCenterReportDisplayCargo rdCargo = new CostCenterReportDisplayCargo();

                                // Start and End are both the row's date, so only rows whose Dato
                                // equals that exact value are summed.
                                DateTimeInterval datoer = new DateTimeInterval(_resultList[rowNo].Dato, _resultList[rowNo].Dato, false);
                                // nextLevelIndex minus 1 turns the 1-based level into
                                // SkalLeggeTil's 0-based one. For example, with level 2 opened
                                // last, rows must match sort fields 1 and 2 of this row.
                                SumCategoryGroup(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), datoer, rdCargo, rowNo, nextLevelIndex - 1);

                                rdCargo.Dato = _resultList[rowNo].Dato;
                                rdCargo.DatoNavn = GetWeekDayName(_resultList[rowNo].Dato);

                                _displayList.Add(rdCargo);
                            }
                        }

                        // Summaries are written from the innermost level (5) to the outermost (1),
                        // so inner subtotals close before the outer ones. Only the level-1 summary
                        // is flagged bold.
                        if (_resultList[rowNo].IsSummary5)
                        {

                            // A subtotal is summed over the whole report period for this row's
                            // group. It is recomputed from the result and correction lists, not
                            // taken from the running subtotals.
                            CostCenterReportDisplayCargo gCargo = CreateGroupSumEntryInDisplay(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), rowNo, 5, _resultList[rowNo].SortingField5);
                            _displayList.Add(gCargo);
                        }

                        if (_resultList[rowNo].IsSummary4)
                        {
                            CostCenterReportDisplayCargo gCargo = CreateGroupSumEntryInDisplay(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), rowNo, 4, _resultList[rowNo].SortingField4);
                            _displayList.Add(gCargo);
                        }

                        if (_resultList[rowNo].IsSummary3)
                        {
                            CostCenterReportDisplayCargo gCargo = CreateGroupSumEntryInDisplay(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), rowNo, 3, _resultList[rowNo].SortingField3);
                            _displayList.Add(gCargo);
                        }

                        if (_resultList[rowNo].IsSummary2)
                        {
                            CostCenterReportDisplayCargo gCargo = CreateGroupSumEntryInDisplay(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), rowNo, 2, _resultList[rowNo].SortingField2);
                            _displayList.Add(gCargo);
                        }

                        if (_resultList[rowNo].IsSummary1)
                        {
                            CostCenterReportDisplayCargo gCargo = CreateGroupSumEntryInDisplay(ksrCargo, _headerCategoryList.SortedListOnIDOfKategoriCargos(), rowNo, 1, _resultList[rowNo].SortingField1);
                            // IsSummary1 makes CreateSummaryXmlRow write this row in bold.
                            gCargo.IsSummary1 = true;
                            _displayList.Add(gCargo);
                        }
                    }
                    // The grand total is always the last display row. GenerateKstedReportXml
                    // relies on this when it writes that row separately as the total.
                    CostCenterReportDisplayCargo cCargo = new CostCenterReportDisplayCargo();
                    // The grand total gets the ID-sorted categories, every correction and every
                    // result. No group or date filter is applied to them here.
                    cCargo.SumCategoryGroup(_headerCategoryList.SortedListOnIDOfKategoriCargos(), _korreksjonerList, _resultList);

                    // The summary writer prints GruppeNavn, not DatoNavn. GenerateKstedReportXml
                    // sets GruppeNavn to WinTid.Totalt when it writes this row.
                    cCargo.DatoNavn = WinTid.Totalt.ToUpper();
                    cCargo.SummaryRow = true;
                    _displayList.Add(cCargo);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so the caller sees it and no XML
                // is produced.
                Log.TraceCatch(ex);
                throw;
            }

            // This runs even when there were no results. The XML then holds the header elements
            // and a table with only the column title row.
            XmlDocumentSerializable returnCargo = GenerateKstedReportXml(ksrCargo);
            Log.TraceExit(returnCargo);

            // The report is always returned as a list that holds this single document.
            return new List<XmlDocumentSerializable> {returnCargo};
        }

        /// <summary>
        /// Moves the first entry of each distinct category out of duplicateCorrectionsList into one
        /// new row and adds it to the running subtotals. Removing an item shifts the list left, so
        /// both i and count step back to keep the scan in step. The caller loops until the list is
        /// empty.
        /// </summary>
        protected CostCenterReportDisplayCargo AddCorrectionRows(KostnadStedRapportCargo ksrCargo, List<CostCenterReportCorrectionsCargo> duplicateCorrectionsList)
        {
            CostCenterReportDisplayCargo rdCargo = new CostCenterReportDisplayCargo();
            int count = duplicateCorrectionsList.Count;

            for (int i = 0; i < count; i++)
            {
                CostCenterReportCorrectionsCargo rcCargo = duplicateCorrectionsList[i];
                // For example, the spill list [7:1.5, 7:2.0, 9:0.5] gives one pass that takes
                // 7:1.5 and 9:0.5 and leaves [7:2.0] for the next pass.
                if (!rdCargo.ResultatListe.FinnesId(rcCargo.KategoriNr))
                {
                    rdCargo.ResultatListe.Add(rcCargo.KategoriNr, rcCargo.Korreksjonsverdi);
                    duplicateCorrectionsList.Remove(rcCargo);
                    count--;
                    i--;
                    // Spilled values count in the running subtotals just like the values in the
                    // main row.
                    Summer(ksrCargo, rcCargo.Korreksjonsverdi, rcCargo.KategoriNr);
                }
            }

            // The min-value date keeps the date cell empty. The label is the plain correction
            // text, without a weekday.
            rdCargo.Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            rdCargo.DatoNavn = WinTid.WinTid_Generell_Korreksjon;
            rdCargo.IsCorrection = true;

            return rdCargo;
        }


        /// <summary>
        /// Collects every result for the employee and date of _resultList[rowNo] that has a
        /// positive day or result value and a non-zero corrected result, and that matches all
        /// configured levels of that row. Each call scans the whole list, so matching rows are
        /// found wherever they sit.
        /// </summary>
        protected RelationCargoList<DagligResultatTabellCargo> AddResultRows(KostnadStedRapportCargo ksrCargo, int rowNo)
        {
            RelationCargoList<DagligResultatTabellCargo> dagListe = new RelationCargoList<DagligResultatTabellCargo>();

            foreach (CostCenterReportResultsCargo rCargo in _resultList)
            {
                if (rCargo.AnsattNr == _resultList[rowNo].AnsattNr && rCargo.Dato == _resultList[rowNo].Dato)
                {
                    if (rCargo.DagligResultatDager > 0 || rCargo.DagligResultatResultat > 0)
                    {
                        // A KorrigertResultat within 0.00001 of zero counts as zero. For example,
                        // 0.000004 is skipped while 0.1 is kept.
                        if (Math.Abs(rCargo.KorrigertResultat - 0) > 0.00001 && SkalLeggeTil(ksrCargo, rCargo, rowNo, ksrCargo.KstedNivaaSortListe.Count - 1))
                        {
                            // JobbNr is kept so that spill rows can pick their clock pairs by it.
                            DagligResultatTabellCargo daCargo = new DagligResultatTabellCargo { KategoriNr = rCargo.KategoriNr, DagligResultatResultat = rCargo.DagligResultatResultat, DagligResultatDager = rCargo.DagligResultatDager, JobbNr = rCargo.JobbNr};

                            dagListe.Add(daCargo);
                        }
                    }
                }
            }

            return dagListe;
        }

        /// <summary>
        /// The level number is 1-based, but SkalLeggeTil takes a 0-based level, so 1 is subtracted.
        /// The whole report period is summed.
        /// </summary>
        public CostCenterReportDisplayCargo CreateGroupSumEntryInDisplay(KostnadStedRapportCargo ksrCargo, List<KategoriCargo> categories, int rowNo, int sortingFieldNo, string sortingFieldText)
        {
            CostCenterReportDisplayCargo gCargo = new CostCenterReportDisplayCargo();

            SumCategoryGroup(ksrCargo, categories, DateTimeInterval, gCargo, rowNo, sortingFieldNo - 1);

            // The label comes from the row that closes the group, and that row belongs to the
            // group.
            gCargo.GruppeNavn = CreateGroupSumName(ksrCargo, sortingFieldNo, rowNo, sortingFieldText);
            gCargo.IsSummary = true;

            return gCargo;
        }

        /// <summary>
        /// Builds the clock-in and clock-out rows for one employee, date and job. The first pair
        /// goes onto ccrdCargo itself. Each further pair becomes its own row in the returned list,
        /// and the caller adds those rows straight after ccrdCargo.
        /// </summary>
        internal List<CostCenterReportDisplayCargo> WriteStempPar(CostCenterReportDisplayCargo ccrdCargo, long ansattNr, DateTime dato, long jobbNr, Dictionary<DateTime, RelationCargoList<StempParCargo>> registrationPairMap)
        {
            Log.TraceEntry(ccrdCargo, jobbNr, ansattNr, dato, registrationPairMap);
            // Holds the rows for the second and later merged pairs. It stays empty when there are
            // no pairs or only one.
            List<CostCenterReportDisplayCargo> rdSplittList = new List<CostCenterReportDisplayCargo>();

            try
            {
                // Pairs are looked up by calendar day (dato.Date), so registrationPairMap must be
                // keyed on midnight dates. If the map has no entry for the day, the default pair's
                // Value is null.
                RelationCargoList<StempParCargo> regPairListCargo = new RelationCargoList<StempParCargo>(
                    registrationPairMap
                        .FirstOrDefault(x => x.Key == dato.Date)
                        .Value.Where(x => x.AnsattNr == ansattNr && x.JobbNr == jobbNr).ToList());

                // stCount tracks the list size while pairs are removed below.
                int stCount = regPairListCargo.Count;
                if (regPairListCargo.Count > 0)
                {
                    for (int i = 0; i < stCount; i++)
                    {
                        StempParCargo currentCargo = regPairListCargo[i];
                        DateTime stempParInntid = regPairListCargo[i].StempParInntid;
                        // lengste is the out-time minus the in-time of this pair.
                        TimeSpan lengste = regPairListCargo[i].StempParUttid - stempParInntid;
                        // Pairs lasting exactly one second are dropped before merging, so they
                        // never show as detail rows. Only the hours, minutes and seconds parts are
                        // checked, not whole days.
                        if (lengste.Hours == 0 && lengste.Minutes == 0 && lengste.Seconds == 1)
                        {
                            // After Remove, the next pair moves into index i, so i and stCount
                            // step back so that pair is checked as well.
                            regPairListCargo.Remove(currentCargo);
                            stCount--;
                            i--;
                        }
                    }


                    // Recounted after the filter. If every pair was one second long, nothing is
                    // set on the caller's row and no extra rows are returned.
                    stCount = regPairListCargo.Count;

                    // A single remaining pair is written directly, without any merging.
                    if (stCount == 1)
                    {
                        //med registrering - med stempelpar
                        ccrdCargo.MedStempPar = true;
                        // This branch sets MedStempPar on the caller's row. The branch for several
                        // pairs below sets only the times on that row.
                        ccrdCargo.InnTid = regPairListCargo[0].StempParInntid;
                        ccrdCargo.UtTid = regPairListCargo[0].StempParUttid;
                    }

                    // Only neighbouring entries are compared, so the merge depends on the order of
                    // the list taken from the map.
                    if (regPairListCargo.Count > 1)
                    {

                        // Back-to-back pairs on the same job are joined by blanking both shared
                        // edges with the min-value marker. For example, 08:00-10:00 and
                        // 10:00-12:00 become 08:00-(blank) and (blank)-12:00.
                        for (int i = 1; i < stCount; i++)
                        {
                            if (regPairListCargo[i].JobbNr == regPairListCargo[i - 1].JobbNr)
                            {
                                if (regPairListCargo[i].StempParInntid == regPairListCargo[i - 1].StempParUttid)
                                {

                                    regPairListCargo[i].StempParInntid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                    regPairListCargo[i - 1].StempParUttid = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                                }
                            }
                        }

                        // Only pairs with a real in-time start a row. The index 'an' then walks
                        // forward over pairs whose out-time is blank to find the real end, so the
                        // example above prints as one row, 08:00-12:00.
                        for (int i = 0; i < stCount; i++)
                        {
                            if (regPairListCargo[i].StempParInntid != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                            {
                                // For example, the pairs 08:00-10:00, 10:00-12:00 and 13:00-15:00
                                // become 08:00-(blank), (blank)-12:00 and 13:00-15:00. At i = 0,
                                // an walks to 1, which gives 08:00-12:00. Index 1 is skipped
                                // because its in-time is blank. At i = 2, an stays at 2, which
                                // gives an extra row 13:00-15:00.
                                int an = i;
                                // an stops at the last index or at the first pair with a real
                                // out-time.
                                while (an < regPairListCargo.Count - 1 && regPairListCargo[an].StempParUttid == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && an < stCount)
                                {
                                    an++;
                                }

                                // The first merged pair fills the caller's row. Later pairs go
                                // into separate rows with an empty day name.
                                if (i == 0) //Første rad i tabellen
                                {
                                    // Index 0 equals i here.
                                    ccrdCargo.InnTid = regPairListCargo[0].StempParInntid;
                                    ccrdCargo.UtTid = regPairListCargo[an].StempParUttid;
                                }
                                else //nye rader - inn/ut tid
                                {
                                    // Extra rows set only MedStempPar, the two times and an empty
                                    // day name.
                                    CostCenterReportDisplayCargo cCargo = new CostCenterReportDisplayCargo
                                    {
                                        MedStempPar = true,
                                        InnTid = regPairListCargo[i].StempParInntid,
                                        UtTid = regPairListCargo[an].StempParUttid,
                                        DatoNavn = string.Empty
                                    };

                                    rdSplittList.Add(cCargo);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs and rethrows, so the catch in HentRapport sees the same exception.
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(rdSplittList);
            return rdSplittList;
        }

        /// <summary>
        /// Builds the label of a subtotal row. At the employee level it is the sum text, the
        /// employee text and the row's ExternalEmployeeId. At a cost-center level it searches the
        /// four level data lists in turn for an entry with this level id and data id and uses the
        /// first hit. With no hit the label stays empty.
        /// </summary>
        private string CreateGroupSumName(KostnadStedRapportCargo ksrCargo, int sortingFieldNo, int rowNo, string sortingFieldName)
        {
            string summaryName = string.Empty;

            // sortingFieldNo is 1-based, so level 3 reads IDListe()[2].
            int nivaa = ksrCargo.KstedNivaaSortListe.IDListe()[sortingFieldNo - 1];
            if (nivaa == AnsattSortingId)
            {
                summaryName = WinTid.WinTid_Generell_Sum + " " + WinTid.WinTid_Generell_Ansatt + " " + _resultList[rowNo].ExternalEmployeeId;
            }
            else
            {
                KstedNivaaDataCargo costDataCargo = ksrCargo.KstedNivaaDataListe1.Find(
                    delegate (KstedNivaaDataCargo obj)
                    {
                        return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                    }
                );
                // Lists 2 to 4 are only searched when the earlier lists have no match.
                if (costDataCargo == null)
                {
                    costDataCargo = ksrCargo.KstedNivaaDataListe2.Find(
                        delegate (KstedNivaaDataCargo obj)
                        {
                            return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                        }
                        );
                    if (costDataCargo == null)
                    {
                        costDataCargo = ksrCargo.KstedNivaaDataListe3.Find(
                            delegate (KstedNivaaDataCargo obj)
                            {
                                return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                            }
                        );
                        if (costDataCargo == null)
                        {
                            costDataCargo = ksrCargo.KstedNivaaDataListe4.Find(
                                delegate (KstedNivaaDataCargo obj)
                                {
                                    return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                                }
                                );
                            if (costDataCargo != null)
                                summaryName = WinTid.WinTid_Generell_Sum + " " + ksrCargo.KstedNivaaSortListe[nivaa] + " " +
                                              costDataCargo.LevelDataCargo.CostCenterLevelDataId;
                        }
                        else
                            summaryName = WinTid.WinTid_Generell_Sum + " " + ksrCargo.KstedNivaaSortListe[nivaa] + " " +
                                          costDataCargo.LevelDataCargo.CostCenterLevelDataId;
                    }
                    else
                        summaryName = WinTid.WinTid_Generell_Sum + " " + ksrCargo.KstedNivaaSortListe[nivaa] + " " +
                                      costDataCargo.LevelDataCargo.CostCenterLevelDataId;
                }
                else
                    summaryName = WinTid.WinTid_Generell_Sum + " " + ksrCargo.KstedNivaaSortListe[nivaa] + " " +
                                  costDataCargo.LevelDataCargo.CostCenterLevelDataId;
            }

            return summaryName;
        }
        /// <summary>
        /// Picks the results inside the dates that have a positive day or result value, a corrected
        /// result that is not zero (tolerance 0.00001), and the same group as the given row.
        /// </summary>
        public List<CostCenterReportResultsCargo> CreateSumCategoryResultList(KostnadStedRapportCargo ksrCargo, List<CostCenterReportResultsCargo> resCargoList, DateTimeInterval dates, int rowNo, int sortingLevel)
        {
            // The sorting level goes to SkalLeggeTil unchanged, so 0 means only the first sort
            // level must match.
            List<CostCenterReportResultsCargo> subList = new List<CostCenterReportResultsCargo>();

            for (int i = 0; i < resCargoList.Count; i++)
            {
                CostCenterReportResultsCargo rCargo = resCargoList[i];
                // Both ends of the interval are inclusive.
                if (rCargo.Dato >= dates.Start && rCargo.Dato <= dates.End)
                {
                    if (rCargo.DagligResultatDager > 0 || rCargo.DagligResultatResultat > 0)
                    {
                        if (Math.Abs(rCargo.KorrigertResultat - 0) > 0.00001 && SkalLeggeTil(ksrCargo, rCargo, rowNo, sortingLevel))
                        {
                            subList.Add(rCargo);
                        }
                    }
                }
            }

            return subList;
        }

        /// <summary>
        /// Same selection for corrections, but without the positive-value and non-zero checks. Any
        /// correction inside the dates and the group counts, a zero correction included.
        /// </summary>
        public List<CostCenterReportCorrectionsCargo> CreateSumCorrectedCategoryResultList(KostnadStedRapportCargo ksrCargo, List<CostCenterReportCorrectionsCargo> corrections, DateTimeInterval dates, int rowNo, int sortingLevel)
        {
            List<CostCenterReportCorrectionsCargo> corrSubList = new List<CostCenterReportCorrectionsCargo>();

            for (int i = 0; i < corrections.Count; i++)
            {
                CostCenterReportCorrectionsCargo rCargo = corrections[i];
                if (rCargo.Dato >= dates.Start && rCargo.Dato <= dates.End && SkalLeggeTil(ksrCargo, rCargo, rowNo, sortingLevel))
                {
                    corrSubList.Add(rCargo);
                }
            }

            return corrSubList;
        }


        /// <summary>
        /// Results are matched up to the requested level. Corrections are always matched on every
        /// configured level.
        /// </summary>
        private void SumCategoryGroup(KostnadStedRapportCargo ksrCargo, IEnumerable<KategoriCargo> categories, DateTimeInterval datoer, CostCenterReportDisplayCargo ccrdCargo, int rowNo, int sortingLevel)
        {
            Log.TraceEntry(datoer, ccrdCargo, rowNo, sortingLevel);

            try
            {
                List<CostCenterReportResultsCargo> sumList = CreateSumCategoryResultList(ksrCargo, _resultList,
                    datoer, rowNo, sortingLevel);
                List<CostCenterReportCorrectionsCargo> sumCorrList =
                    CreateSumCorrectedCategoryResultList(ksrCargo, _korreksjonerList, datoer, rowNo,
                        ksrCargo.KstedNivaaSortListe.Count - 1);

                // ccrdCargo's own SumCategoryGroup fills the row from the two filtered lists for
                // the given categories.
                ccrdCargo.SumCategoryGroup(categories, sumCorrList, sumList);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Collects each category number once, from both results and corrections, and then sizes
        /// the five subtotal lists to one slot per header category.
        /// </summary>
        private KategoriListe CreateHeaderCategories(ITransactionHelper t)
        {
            Log.TraceEntry();
            List<int> categoryNrList = new List<int>();
            KategoriListe categoryCargoList;
            RapporteringSqlDB rSqlDB = new RapporteringSqlDB();

            try
            {
                if (_resultList.Count > 0)
                {
                    // List.Find returns 0 when nothing matches, so a category is treated as new
                    // when the lookup gives 0.
                    foreach (var valhalla in from CostCenterReportResultsCargo jrrCargo in _resultList
                                             let cl = new { jrrCargo, funnet = categoryNrList.Find(id => id == jrrCargo.KategoriNr) }
                                             where cl.funnet == 0
                                             select cl)
                    {
                        // For example, results on categories 4, 4 and 9 give [4, 9]. A correction
                        // on 9 then adds nothing, and a correction on 2 is appended.
                        categoryNrList.Add(valhalla.jrrCargo.KategoriNr);
                    }
                }

                // This relies on HentRapport having loaded _korreksjonerList before it calls this
                // method.
                foreach (var valhalla in from CostCenterReportCorrectionsCargo jrkCargo in _korreksjonerList let cm = new { jrkCargo, funnet = categoryNrList.Find(id => id == jrkCargo.KategoriNr) } where cm.funnet == 0 select cm)
                {
                    categoryNrList.Add(valhalla.jrkCargo.KategoriNr);
                }

                // The database call turns the collected numbers into category entries. The
                // subtotal slots follow the ID-sorted list it returns.
                categoryCargoList = rSqlDB.GetReportCategoryHeader(categoryNrList, t);
                List<KategoriCargo> katList = categoryCargoList.SortedListOnIDOfKategoriCargos();
                // Slots are appended, not replaced, so any list that already held values keeps
                // them at the front.
                for (int i = 0; i < katList.Count; i++)
                {
                    _categorySummaryList1.Add(0);
                    _categorySummaryList2.Add(0);
                    _categorySummaryList3.Add(0);
                    _categorySummaryList4.Add(0);
                    _categorySummaryList5.Add(0);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(categoryCargoList);
            return categoryCargoList;
        }

        /// <summary>
        /// Adds a value to the running subtotal of every configured level. The index is the
        /// category's position in the ID-sorted header list, which matches the list sizes set in
        /// CreateHeaderCategories. For example, with 3 levels only lists 1-3 change.
        /// </summary>
        private void Summer(KostnadStedRapportCargo ksrCargo, double verdi, int kategoriNr)
        {
            // The lookup runs on every call. The delegate compares each sorted entry with the
            // entry the indexer returns for the category number.
            int index = _headerCategoryList.SortedListOnIDOfKategoriCargos().FindIndex(
                delegate (KategoriCargo id)
                {
                    return id == _headerCategoryList[kategoriNr];
                }
            );

            // Level 1 is always updated. Deeper lists are updated only while that many levels are
            // configured.
            _categorySummaryList1[index] = _categorySummaryList1[index] + verdi;

            if (ksrCargo.KstedNivaaSortListe.Count > 1)
            {
                _categorySummaryList2[index] = _categorySummaryList2[index] + verdi;
            }

            if (ksrCargo.KstedNivaaSortListe.Count > 2)
            {
                _categorySummaryList3[index] = _categorySummaryList3[index] + verdi;
            }

            if (ksrCargo.KstedNivaaSortListe.Count > 3)
            {
                _categorySummaryList4[index] = _categorySummaryList4[index] + verdi;
            }

            if (ksrCargo.KstedNivaaSortListe.Count > 4)
            {
                _categorySummaryList5[index] = _categorySummaryList5[index] + verdi;
            }
        }

        /// <summary>
        /// Returns true when cargo falls in the same group as _resultList[originalIndex] on every
        /// level from 0 up to sortingLevel. At employee levels AnsattNr must match; at other levels
        /// the sort field value must match.
        /// </summary>
        private bool SkalLeggeTil(KostnadStedRapportCargo ksrCargo, CostCenterReportResultsBaseCargo cargo, int originalIndex, int sortingLevel)
        {
            // Starts as true, and any mismatch turns it false, which skips the later checks. A
            // sortingLevel outside 0 to 4 hits no block and returns true, as with -1 when no level
            // is configured.
            bool skalLeggeTil = true;

            // Level 0 indexes IDListe()[0] without a count check, so at least one level must be
            // configured for this call.
            if (sortingLevel == 0)
            {
                if (ksrCargo.KstedNivaaSortListe.IDListe()[0] == AnsattSortingId)
                {
                    if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                        skalLeggeTil = false;
                }
                else
                {
                    if (cargo.SortingField1 != _resultList[originalIndex].SortingField1)
                        skalLeggeTil = false;
                }
            }

            // Each higher level repeats the earlier checks and adds one more. For example, with
            // levels [Ansatt, region] and sortingLevel 1, AnsattNr must match first and then
            // SortingField2 must match.
            if (sortingLevel == 1)
            {
                if (ksrCargo.KstedNivaaSortListe.IDListe()[0] == AnsattSortingId)
                {
                    if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                        skalLeggeTil = false;
                }
                else
                {
                    if (cargo.SortingField1 != _resultList[originalIndex].SortingField1)
                        skalLeggeTil = false;
                }

                // A check is skipped when fewer levels are configured, so a high sortingLevel
                // still works when the report has fewer levels.
                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 1)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[1] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField2 != _resultList[originalIndex].SortingField2)
                            skalLeggeTil = false;
                    }
                }
            }

            // Level 2 adds a check of the third sort position.
            if (sortingLevel == 2)
            {
                if (ksrCargo.KstedNivaaSortListe.IDListe()[0] == AnsattSortingId)
                {
                    if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                        skalLeggeTil = false;
                }
                else
                {
                    if (cargo.SortingField1 != _resultList[originalIndex].SortingField1)
                        skalLeggeTil = false;
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 1)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[1] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField2 != _resultList[originalIndex].SortingField2)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 2)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[2] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField3 != _resultList[originalIndex].SortingField3)
                            skalLeggeTil = false;
                    }
                }
            }

            // Level 3 adds a check of the fourth sort position.
            if (sortingLevel == 3)
            {
                if (ksrCargo.KstedNivaaSortListe.IDListe()[0] == AnsattSortingId)
                {
                    if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                        skalLeggeTil = false;
                }
                else
                {
                    if (cargo.SortingField1 != _resultList[originalIndex].SortingField1)
                        skalLeggeTil = false;
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 1)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[1] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField2 != _resultList[originalIndex].SortingField2)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 2)
                {

                    if (ksrCargo.KstedNivaaSortListe.IDListe()[2] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField3 != _resultList[originalIndex].SortingField3)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 3)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[3] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField4 != _resultList[originalIndex].SortingField4)
                            skalLeggeTil = false;
                    }
                }
            }

            // Level 4 checks all five sort positions.
            if (sortingLevel == 4)
            {
                if (ksrCargo.KstedNivaaSortListe.IDListe()[0] == AnsattSortingId)
                {
                    if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                        skalLeggeTil = false;
                }
                else
                {
                    if (cargo.SortingField1 != _resultList[originalIndex].SortingField1)
                        skalLeggeTil = false;
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 1)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[1] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField2 != _resultList[originalIndex].SortingField2)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 2)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[2] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField3 != _resultList[originalIndex].SortingField3)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 3)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[3] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField4 != _resultList[originalIndex].SortingField4)
                            skalLeggeTil = false;
                    }
                }

                if (skalLeggeTil && ksrCargo.KstedNivaaSortListe.IDListe().Count() > 4)
                {
                    if (ksrCargo.KstedNivaaSortListe.IDListe()[4] == AnsattSortingId)
                    {
                        if (cargo.AnsattNr != _resultList[originalIndex].AnsattNr)
                            skalLeggeTil = false;
                    }
                    else
                    {
                        if (cargo.SortingField5 != _resultList[originalIndex].SortingField5)
                            skalLeggeTil = false;
                    }
                }
            }
            return skalLeggeTil;
        }

        /// <summary>
        /// Builds the label of a group header. At the employee level it is the employee text, the
        /// external id and the name. Otherwise it is the level's sort-list text, the data id and
        /// the name of the first matching level data entry, searched in lists 1 to 4. With no match
        /// the label is empty, and after padding it is only spaces: level 3 then gives two spaces.
        /// </summary>
        private string CreateGroupHeaderName(KostnadStedRapportCargo ksrCargo, int sortingFieldNo, long extEmployeeId,
                                             string ansattNavn, string sortingFieldName)
        {
            string nikeName = string.Empty;
            // sortingFieldNo is 1-based, so level 1 reads IDListe()[0].
            int nivaa = ksrCargo.KstedNivaaSortListe.IDListe()[sortingFieldNo - 1];
            if (nivaa == AnsattSortingId)
            {
                nikeName = string.Format("{0} {1} {2}", WinTid.WinTid_Generell_Ansatt, extEmployeeId, ansattNavn);
            }
            else
            {
                KstedNivaaDataCargo costCargo = ksrCargo.KstedNivaaDataListe1.Find(
                    delegate (KstedNivaaDataCargo obj)
                    {
                        return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                    }
                );
                if (costCargo == null)
                {
                    costCargo = ksrCargo.KstedNivaaDataListe2.Find(
                        delegate (KstedNivaaDataCargo obj)
                        {
                            return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                        }
                        );
                    if (costCargo == null)
                    {
                        costCargo = ksrCargo.KstedNivaaDataListe3.Find(
                            delegate (KstedNivaaDataCargo obj)
                            {
                                return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                            }
                        );
                        if (costCargo == null)
                        {
                            costCargo = ksrCargo.KstedNivaaDataListe4.Find(
                                delegate (KstedNivaaDataCargo obj)
                                {
                                    return (obj.NivaaId == nivaa && obj.LevelDataCargo.CostCenterLevelDataId == sortingFieldName);
                                }
                                );
                            if (costCargo != null)
                                nikeName = ksrCargo.KstedNivaaSortListe[nivaa] + " " + costCargo.LevelDataCargo.CostCenterLevelDataId + " " + costCargo.Navn;
                        }
                        else
                            nikeName = ksrCargo.KstedNivaaSortListe[nivaa] + " " + costCargo.LevelDataCargo.CostCenterLevelDataId + " " + costCargo.Navn;
                    }
                    else
                        nikeName = ksrCargo.KstedNivaaSortListe[nivaa] + " " + costCargo.LevelDataCargo.CostCenterLevelDataId + " " + costCargo.Navn;
                }
                else
                    nikeName = ksrCargo.KstedNivaaSortListe[nivaa] + " " + costCargo.LevelDataCargo.CostCenterLevelDataId + " " + costCargo.Navn;
            }

            // Indents the group name by one space per level below the top. For example, level 3
            // gets two leading spaces.
            return nikeName.PadLeft(nikeName.Length + (sortingFieldNo - 1));
        }

        /// <summary>
        /// Fills SortingField1..5 in the order of KstedNivaaSortListe. An employee level gets the
        /// AnsattLevel marker and turns on employee mode. A cost-center level gets the matching
        /// data id, or stays unset when no value exists for that level.
        /// </summary>
        private void SettKstedDataIRiktigRekkefoelge(KostnadStedRapportCargo ksrCargo, CostCenterReportResultsBaseCargo resCargo, RelationCargoList<CostCenterValuesCargo> ccvCargoList)
        {
            // Counts the sort positions from 1 to 5. Each configured level moves it on by one,
            // found or not, so a missing value leaves that position's field unset while the later
            // levels keep their positions.
            int sortingLevel = 1;

            foreach (KeyValuePair<int, string> niv in ksrCargo.KstedNivaaSortListe)
            {
                int id = niv.Key;
                // For example, the levels [region, Ansatt] give SortingField1 the region's data id
                // and SortingField2 the AnsattLevel marker.
                if (id == AnsattSortingId)
                {
                    _medAnsatt = true;
                    switch (sortingLevel)
                    {
                        case 1:
                            resCargo.SortingField1 = AnsattLevel;
                            break;
                        case 2:
                            resCargo.SortingField2 = AnsattLevel;
                            break;
                        case 3:
                            resCargo.SortingField3 = AnsattLevel;
                            break;
                        case 4:
                            resCargo.SortingField4 = AnsattLevel;
                            break;
                        case 5:
                            resCargo.SortingField5 = AnsattLevel;
                            break;
                    }
                    sortingLevel++;
                }
                else
                {
                    // The id is passed through the level data lists. An id found in none of them
                    // becomes 0.
                    int tempLevel = HentLevelForKstedDataList(ksrCargo, id);
                    int level = tempLevel;
                    // Takes the first value whose CostCenterLevelID equals the level.
                    CostCenterValuesCargo ccv1Cargo = ccvCargoList.Find(
                        delegate (CostCenterValuesCargo obj)
                        {
                            return obj.CostCenterLevelID == level;
                        }
                    );

                    if (ccv1Cargo != null)
                    {
                        string data = ccv1Cargo.CostCenterDataID;
                        // Positions above 5 match no case and are ignored.
                        switch (sortingLevel)
                        {
                            case 1:
                                resCargo.SortingField1 = data;
                                break;
                            case 2:
                                resCargo.SortingField2 = data;
                                break;
                            case 3:
                                resCargo.SortingField3 = data;
                                break;
                            case 4:
                                resCargo.SortingField4 = data;
                                break;
                            case 5:
                                resCargo.SortingField5 = data;
                                break;
                        }
                    }
                    sortingLevel++;
                }
            }
        }

        /// <summary>
        /// Returns the level id when any of the four level data lists contains it, and 0 otherwise.
        /// </summary>
        private int HentLevelForKstedDataList(KostnadStedRapportCargo ksrCargo, int level)
        {
            int nivaa = 0;

            KstedNivaaDataCargo costCargo = ksrCargo.KstedNivaaDataListe1.Find(
                delegate (KstedNivaaDataCargo obj)
                {
                    return (obj.NivaaId == level);
                }
            );
            if (costCargo == null)
            {
                costCargo = ksrCargo.KstedNivaaDataListe2.Find(
                    delegate (KstedNivaaDataCargo obj)
                    {
                        return (obj.NivaaId == level);
                    }
                    );
                if (costCargo == null)
                {
                    costCargo = ksrCargo.KstedNivaaDataListe3.Find(
                        delegate (KstedNivaaDataCargo obj)
                        {
                            return (obj.NivaaId == level);
                        }
                    );
                    if (costCargo == null)
                    {
                        costCargo = ksrCargo.KstedNivaaDataListe4.Find(
                            delegate (KstedNivaaDataCargo obj)
                            {
                                return (obj.NivaaId == level);
                            }
                            );
                        if (costCargo != null)
                            nivaa = costCargo.NivaaId;
                    }
                    else
                        nivaa = costCargo.NivaaId;
                }
                else
                    nivaa = costCargo.NivaaId;
            }
            else
                nivaa = costCargo.NivaaId;

            return nivaa;
        }

        /// <summary>
        /// The first row opens every used level. On later rows, a change at one level also opens
        /// every deeper used level. With employee levels, a change of AnsattNr opens the employee
        /// level and everything below it.
        /// </summary>
        private void MarkHeaderGroups()
        {
            // Only IsNewGroup flags are set here. No flag is ever cleared, so each row keeps
            // whatever its loaded object held.
            if (_resultList.Count > 0)
            {
                // The first row opens level 1 and every deeper level it has a value for.
                _resultList[0].IsNewGroup1 = true;

                if (!string.IsNullOrEmpty(_resultList[0].SortingField2))
                {
                    _resultList[0].IsNewGroup2 = true;
                }


                if (!string.IsNullOrEmpty(_resultList[0].SortingField3))
                {
                    _resultList[0].IsNewGroup3 = true;
                }


                if (!string.IsNullOrEmpty(_resultList[0].SortingField4))
                {
                    _resultList[0].IsNewGroup4 = true;
                }


                if (!string.IsNullOrEmpty(_resultList[0].SortingField5))
                {
                    _resultList[0].IsNewGroup5 = true;
                }


                for (int i = 1; i < _resultList.Count; i++)
                {
                    // When the employee changes, the level that holds the employee marker opens,
                    // and so does every non-empty level below each set field. For example, with
                    // [region, Ansatt, area] a new employee opens levels 2 and 3 but not level 1.
                    if (_medAnsatt && _resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                    {
                        if (_resultList[i].SortingField1 == AnsattLevel)
                        {
                            _resultList[i].IsNewGroup1 = true;

                            if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                            {
                                _resultList[i].IsNewGroup2 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                            {
                                _resultList[i].IsNewGroup3 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i].IsNewGroup4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i].IsNewGroup5 = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                        {
                            if (_resultList[i].SortingField2 == AnsattLevel)
                            {
                                _resultList[i].IsNewGroup2 = true;

                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                            {
                                _resultList[i].IsNewGroup3 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i].IsNewGroup4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i].IsNewGroup5 = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            if (_resultList[i].SortingField3 == AnsattLevel)
                            {
                                _resultList[i].IsNewGroup3 = true;

                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i].IsNewGroup4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i].IsNewGroup5 = true;
                            }

                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            if (_resultList[i].SortingField4 == AnsattLevel)
                            {
                                _resultList[i].IsNewGroup4 = true;

                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i].IsNewGroup5 = true;
                            }


                        }
                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5) && _resultList[i].SortingField5 == AnsattLevel)
                        {
                            _resultList[i].IsNewGroup5 = true;

                        }

                    }

                    // Level 1 is compared even when it is empty. A change there reopens every
                    // non-empty deeper level.
                    if (_resultList[i].SortingField1 != _resultList[i - 1].SortingField1)
                    {
                        _resultList[i].IsNewGroup1 = true;
                        if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                        {
                            _resultList[i].IsNewGroup2 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            _resultList[i].IsNewGroup3 = true;

                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i].IsNewGroup4 = true;

                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i].IsNewGroup5 = true;

                        }
                    }

                    // Deeper levels count only when this row has a value, and each change cascades
                    // to the levels below it.
                    if (!string.IsNullOrEmpty(_resultList[i].SortingField2) && _resultList[i].SortingField2 != _resultList[i - 1].SortingField2)
                    {
                        _resultList[i].IsNewGroup2 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            _resultList[i].IsNewGroup3 = true;

                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i].IsNewGroup4 = true;

                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i].IsNewGroup5 = true;

                        }
                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField3) && _resultList[i].SortingField3 != _resultList[i - 1].SortingField3)
                    {
                        _resultList[i].IsNewGroup3 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i].IsNewGroup4 = true;

                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i].IsNewGroup5 = true;

                        }
                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField4) && _resultList[i].SortingField4 != _resultList[i - 1].SortingField4)
                    {
                        _resultList[i].IsNewGroup4 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i].IsNewGroup5 = true;

                        }

                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField5) && _resultList[i].SortingField5 != _resultList[i - 1].SortingField5)
                    {
                        _resultList[i].IsNewGroup5 = true;

                    }
                }
            }
        }

        /// <summary>
        /// Flags the row before each change as closing its group, cascading to deeper levels the
        /// same way MarkHeaderGroups opens them. The last row always closes all used levels.
        /// </summary>
        private void MarkSummaryGroups()
        {
            // At least two rows are needed to compare neighbours. A single row only gets the
            // closing flags set at the end.
            if (_resultList.Count > 1)
            {
                for (int i = 1; i < _resultList.Count; i++)
                {
                    // The flags go on row i-1, the last row of the closing group, but the deeper
                    // levels that close are judged from row i's fields.
                    if (_medAnsatt && _resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                    {
                        if (_resultList[i].SortingField1 == AnsattLevel)
                        {
                            _resultList[i - 1].IsSummary1 = true;

                            if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                            {
                                _resultList[i - 1].IsSummary2 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                            {
                                _resultList[i - 1].IsSummary3 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i - 1].IsSummary4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i - 1].IsSummary5 = true;
                            }
                        }

                        // Deeper levels close only from the level that holds the employee marker
                        // downward. For example, with [region, Ansatt, area] a new employee closes
                        // levels 2 and 3 on the previous row, but not level 1.
                        if (_resultList[i].SortingField2 == AnsattLevel)
                        {
                            _resultList[i - 1].IsSummary2 = true;


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                            {
                                _resultList[i - 1].IsSummary3 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i - 1].IsSummary4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i - 1].IsSummary5 = true;
                            }
                        }

                        if (_resultList[i].SortingField3 == AnsattLevel)
                        {
                            _resultList[i - 1].IsSummary3 = true;


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                            {
                                _resultList[i - 1].IsSummary4 = true;
                            }


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i - 1].IsSummary5 = true;
                            }

                        }

                        if (_resultList[i].SortingField4 == AnsattLevel)
                        {
                            _resultList[i - 1].IsSummary4 = true;


                            if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                            {
                                _resultList[i - 1].IsSummary5 = true;
                            }


                        }
                        if (_resultList[i].SortingField5 == AnsattLevel)
                        {
                            _resultList[i - 1].IsSummary5 = true;

                        }

                    }

                    if (_resultList[i].SortingField1 != _resultList[i - 1].SortingField1)
                    {
                        _resultList[i - 1].IsSummary1 = true;
                        if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                        {
                            _resultList[i - 1].IsSummary2 = true;
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            _resultList[i - 1].IsSummary3 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i - 1].IsSummary4 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i - 1].IsSummary5 = true;
                        }
                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField2) && _resultList[i].SortingField2 != _resultList[i - 1].SortingField2)
                    {
                        _resultList[i - 1].IsSummary2 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            _resultList[i - 1].IsSummary3 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i - 1].IsSummary4 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i - 1].IsSummary5 = true;
                        }
                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField3) && _resultList[i].SortingField3 != _resultList[i - 1].SortingField3)
                    {
                        _resultList[i - 1].IsSummary3 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            _resultList[i - 1].IsSummary4 = true;
                        }


                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i - 1].IsSummary5 = true;
                        }

                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField4) && _resultList[i].SortingField4 != _resultList[i - 1].SortingField4)
                    {
                        _resultList[i - 1].IsSummary4 = true;

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            _resultList[i - 1].IsSummary5 = true;
                        }


                    }

                    if (!string.IsNullOrEmpty(_resultList[i].SortingField5) && _resultList[i].SortingField5 != _resultList[i - 1].SortingField5)
                    {
                        _resultList[i - 1].IsSummary5 = true;

                    }
                }
            }

            // The last row closes level 1 and every deeper level it has a value for, so every open
            // group gets a subtotal.
            if (_resultList.Count > 0)
            {
                _resultList[_resultList.Count - 1].IsSummary1 = true;

                if (!string.IsNullOrEmpty(_resultList[_resultList.Count - 1].SortingField2))
                {
                    _resultList[_resultList.Count - 1].IsSummary2 = true;
                }

                if (!string.IsNullOrEmpty(_resultList[_resultList.Count - 1].SortingField3))
                {
                    _resultList[_resultList.Count - 1].IsSummary3 = true;
                }

                if (!string.IsNullOrEmpty(_resultList[_resultList.Count - 1].SortingField4))
                {
                    _resultList[_resultList.Count - 1].IsSummary4 = true;
                }

                if (!string.IsNullOrEmpty(_resultList[_resultList.Count - 1].SortingField5))
                {
                    _resultList[_resultList.Count - 1].IsSummary5 = true;
                }
            }
        }

        /// <summary>
        /// A detail row starts on the first row, on a new date, or when any used level changes
        /// (AnsattNr at employee levels).
        /// </summary>
        private void MarkDisplayRows()
        {
            // Rows without this flag fold into the display row of an earlier row with the same
            // date and groups. AddResultRows and SumCategoryGroup gather all of that day's
            // matching rows for it.
            if (_resultList.Count >= 1)
            {
                _resultList[0].CreateDisplayRow = true;
            }

            if (_resultList.Count > 1)
            {
                for (int i = 1; i < _resultList.Count; i++)
                {
                    // A date change alone starts a display row, even inside the same groups.
                    if (_resultList[i].Dato != _resultList[i - 1].Dato)
                    {
                        _resultList[i].CreateDisplayRow = true;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(_resultList[i].SortingField1))
                        {
                            // At an employee level AnsattNr decides. For example, two employees on
                            // the same date in one cost center give two display rows.
                            if (_resultList[i].SortingField1 == AnsattLevel)
                            {
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i].CreateDisplayRow = true;
                                }
                            }
                            else if (_resultList[i].SortingField1 != _resultList[i - 1].SortingField1)
                            {
                                _resultList[i].CreateDisplayRow = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField2))
                        {
                            if (_resultList[i].SortingField2 == AnsattLevel)
                            {
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i].CreateDisplayRow = true;
                                }
                            }
                            else if (_resultList[i].SortingField2 != _resultList[i - 1].SortingField2)
                            {
                                _resultList[i].CreateDisplayRow = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField3))
                        {
                            if (_resultList[i].SortingField3 == AnsattLevel)
                            {
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i].CreateDisplayRow = true;
                                }
                            }
                            else if (_resultList[i].SortingField3 != _resultList[i - 1].SortingField3)
                            {
                                _resultList[i].CreateDisplayRow = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField4))
                        {
                            if (_resultList[i].SortingField4 == AnsattLevel)
                            {
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i].CreateDisplayRow = true;
                                }
                            }
                            else if (_resultList[i].SortingField4 != _resultList[i - 1].SortingField4)
                            {
                                _resultList[i].CreateDisplayRow = true;
                            }
                        }

                        if (!string.IsNullOrEmpty(_resultList[i].SortingField5))
                        {
                            if (_resultList[i].SortingField5 == AnsattLevel)
                            {
                                if (_resultList[i].AnsattNr != _resultList[i - 1].AnsattNr)
                                {
                                    _resultList[i].CreateDisplayRow = true;
                                }
                            }
                            else if (_resultList[i].SortingField5 != _resultList[i - 1].SortingField5)
                            {
                                _resultList[i].CreateDisplayRow = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the day of the week to its short name from the resources. All seven DayOfWeek
        /// values have a case, so the empty start value is always replaced.
        /// </summary>
        private string GetWeekDayName(DateTime dato)
        {
            string dummy2 = string.Empty;
            switch (dato.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    dummy2 = WinTid.WinTid_Generell_Son;
                    break;
                case DayOfWeek.Monday:
                    dummy2 = WinTid.WinTid_Generell_Man;
                    break;
                case DayOfWeek.Tuesday:
                    dummy2 = WinTid.WinTid_Generell_Tir;
                    break;
                case DayOfWeek.Wednesday:
                    dummy2 = WinTid.WinTid_Generell_Ons;
                    break;
                case DayOfWeek.Thursday:
                    dummy2 = WinTid.WinTid_Generell_Tor;
                    break;
                case DayOfWeek.Friday:
                    dummy2 = WinTid.WinTid_Generell_Fre;
                    break;
                case DayOfWeek.Saturday:
                    dummy2 = WinTid.WinTid_Generell_Lor;
                    break;
            }

            return dummy2;
        }

        #region XML report
        /// <summary>
        /// Each element is inserted before the current first child, so the final order is the
        /// reverse of creation. The level list must not be empty, or trimming the trailing ", "
        /// throws.
        /// </summary>
        protected XmlDocumentSerializable CreateReportXmlHeader(KostnadStedRapportCargo ksrCargo)
        {
            XmlDocumentSerializable xmlDoc = new XmlDocumentSerializable();
            StringBuilder niva = new StringBuilder();

            // Starts from an empty root element. GenerateKstedReportXml later inserts the table
            // ahead of the elements added here.
            xmlDoc.LoadXml("<Rapport></Rapport>");

            XmlElement nextXmlElement = xmlDoc.CreateElement("header");
            nextXmlElement.InnerText = WinTid.KostnadsStedRapport;
            if (xmlDoc.DocumentElement != null)
            {
                // Each insert goes in front, so after GenerateKstedReportXml the child order is
                // Tabell, kvartal, periode, generert, header.
                xmlDoc.DocumentElement.InsertBefore(nextXmlElement, xmlDoc.DocumentElement.FirstChild);
            }

            nextXmlElement = xmlDoc.CreateElement("generert");
            // Uses today's date, not the report period.
            nextXmlElement.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            if (xmlDoc.DocumentElement != null)
            {
                xmlDoc.DocumentElement.InsertBefore(nextXmlElement, xmlDoc.DocumentElement.FirstChild);
            }

            nextXmlElement = xmlDoc.CreateElement("periode");
            // The period comes from the inherited DateTimeInterval, written as the short start
            // date, a dash and the short end date.
            nextXmlElement.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(DateTimeInterval.Start) + "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);
            if (xmlDoc.DocumentElement != null)
            {
                xmlDoc.DocumentElement.InsertBefore(nextXmlElement, xmlDoc.DocumentElement.FirstChild);
            }
            nextXmlElement = xmlDoc.CreateElement("kvartal");
            // Lists the level names in sort order. For example, two levels named A and B give "A,
            // B" once the trailing ", " is removed.
            foreach (KeyValuePair<int, string> nivaaCargo in ksrCargo.KstedNivaaSortListe)
            {
                niva.Append(nivaaCargo.Value);
                niva.Append(", ");
            }
            niva.Remove(niva.Length - 2, 2);
            nextXmlElement.InnerText = niva.ToString();
            if (xmlDoc.DocumentElement != null)
            {
                xmlDoc.DocumentElement.InsertBefore(nextXmlElement, xmlDoc.DocumentElement.FirstChild);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Employee mode with details adds two clock columns before the categories and overtime and
        /// schedule columns after them. Every row writer must add the same columns so the rows line
        /// up.
        /// </summary>
        protected void CreateHeaderXmlRow(XmlNode xmlTable, XmlDocumentSerializable xmlDoc, IEnumerable<KategoriCargo> tempList, bool isRowBold)
        {
            // Title row of the table. Its first cell sits above the date or group-name column and
            // is left empty.
            XmlNode xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");

            if (isRowBold)
            {
                XmlAttribute v = xmlDoc.CreateAttribute("bold");
                v.Value = "1";

                if (xmlRow.Attributes != null)
                {
                    xmlRow.Attributes.Append(v);
                }
            }
            xmlTable.AppendChild(xmlRow);

            XmlNode xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
            xmlRow.AppendChild(xmlColumn);

            if (VisDetaljer && _medAnsatt)
            {
                xmlColumn = CreateColumn(xmlDoc, string.Empty, true);
                xmlRow.AppendChild(xmlColumn);

                xmlColumn = CreateColumn(xmlDoc, string.Empty, true);
                xmlRow.AppendChild(xmlColumn);
            }

            if (tempList != null)
            {
                foreach (KategoriCargo tempCargo in tempList)
                {
                    // Category titles are right-aligned like the values below them.
                    xmlColumn = CreateColumn(xmlDoc, tempCargo.KategoriNavn, true);
                    xmlRow.AppendChild(xmlColumn);
                }
            }

            if (VisDetaljer && _medAnsatt)
            {
                xmlColumn = CreateColumn(xmlDoc, WinTid.Ot, true);
                xmlRow.AppendChild(xmlColumn);

                xmlColumn = CreateColumn(xmlDoc, WinTid.Skjema, true);
                xmlRow.AppendChild(xmlColumn);
            }
        }

        protected void CreateNewGroupXmlRow(XmlNode xmlTable, XmlDocumentSerializable xmlDoc, string groupName, bool isRowBold)
        {
            XmlNode xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");

            if (isRowBold)
            {
                XmlAttribute v = xmlDoc.CreateAttribute("bold");
                v.Value = "1";

                if (xmlRow.Attributes != null)
                {
                    xmlRow.Attributes.Append(v);
                }
            }
            xmlTable.AppendChild(xmlRow);

            // Writes the name, then one empty cell per header category, then four more in detailed
            // employee mode. This gives the same cell count as the title row: N + 5 cells for N
            // categories.
            XmlNode xmlColumn = CreateColumn(xmlDoc, groupName, false);
            xmlRow.AppendChild(xmlColumn);

            if (_headerCategoryList != null)
            {
                for (int i = 0; i < _headerCategoryList.Count; i++)
                {
                    xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                    xmlRow.AppendChild(xmlColumn);
                }
            }

            if (VisDetaljer && _medAnsatt)
            {
                xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                xmlRow.AppendChild(xmlColumn);


                xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                xmlRow.AppendChild(xmlColumn);

                xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                xmlRow.AppendChild(xmlColumn);

                xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                xmlRow.AppendChild(xmlColumn);
            }
        }
        protected void CreateSummaryXmlRow(XmlNode xmlTable, XmlDocumentSerializable xmlDoc, CostCenterReportDisplayCargo ccrdCargo, IEnumerable<KategoriCargo> tempList)
        {
            // Bold only when IsSummary1 is set, which covers level-1 subtotals and the grand
            // total.
            XmlNode xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");

            if (ccrdCargo.IsSummary1)
            {
                XmlAttribute v = xmlDoc.CreateAttribute("bold");
                v.Value = "1";

                if (xmlRow.Attributes != null)
                {
                    xmlRow.Attributes.Append(v);
                }
            }
            xmlTable.AppendChild(xmlRow);

            XmlNode xmlColumn = CreateColumn(xmlDoc, ccrdCargo.GruppeNavn, false);
            xmlRow.AppendChild(xmlColumn);

            // Clock cells are left empty so that the values line up under the category titles.
            if (VisDetaljer && _medAnsatt)
            {
                xmlColumn = CreateColumn(xmlDoc, string.Empty, true);
                xmlRow.AppendChild(xmlColumn);

                xmlColumn = CreateColumn(xmlDoc, string.Empty, true);
                xmlRow.AppendChild(xmlColumn);
            }

            if (tempList != null)
            {
                foreach (KategoriCargo tempCargo in tempList)
                {
                    bool found = false;
                    // Each header category is looked up in the row's values, and a category with
                    // no value gets an empty left-aligned cell. For example, 7.5 prints as 7.50,
                    // with the current culture's decimal separator.
                    foreach (KeyValuePair<int, double> pairCargo in ccrdCargo.ResultatListe)
                    {
                        if (tempCargo.KategoriNr == pairCargo.Key)
                        {
                            string text = string.Format("{0:0.00}", pairCargo.Value);
                            xmlColumn = CreateColumn(xmlDoc, text, true);
                            xmlRow.AppendChild(xmlColumn);
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                        xmlRow.AppendChild(xmlColumn);
                    }
                }
            }
        }
        protected void CreateDetailXmlRow(XmlNode xmlTable, XmlDocumentSerializable xmlDoc, CostCenterReportDisplayCargo ccrdCargo, IEnumerable<KategoriCargo> tempList)
        {
            // Detail rows never get the bold attribute.
            XmlNode xmlRow = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
            xmlTable.AppendChild(xmlRow);

            StringBuilder text = new StringBuilder();

            // The min-value date marks a continuation row, which gets an empty date cell.
            if (ccrdCargo.Dato == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                XmlNode xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                xmlRow.AppendChild(xmlColumn);
            }
            else
            {
                // The cell holds the short date, a space and the day name or correction label.
                text.Append(DataHelper.ConvertToShortDateString(ccrdCargo.Dato));
                text.Append(" ");
                text.Append(ccrdCargo.DatoNavn);

                XmlNode xmlColumn = CreateColumn(xmlDoc, text.ToString(), false);
                xmlRow.AppendChild(xmlColumn);
            }

            // Checked on _medAnsatt alone. GenerateKstedReportXml calls this method only when
            // details are shown.
            if (_medAnsatt)
            {
                // A min-value in-time leaves both clock cells empty, whatever UtTid holds.
                if (ccrdCargo.InnTid == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    XmlNode xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                    xmlRow.AppendChild(xmlColumn);

                    xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                    xmlRow.AppendChild(xmlColumn);
                }
                else
                {
                    string data = DataHelper.ConvertToShortTimeString(ccrdCargo.InnTid);
                    XmlNode xmlColumn = CreateColumn(xmlDoc, data, false);
                    xmlRow.AppendChild(xmlColumn);

                    data = DataHelper.ConvertToShortTimeString(ccrdCargo.UtTid);
                    xmlColumn = CreateColumn(xmlDoc, data, false);
                    xmlRow.AppendChild(xmlColumn);
                }
            }

            if (tempList != null)
            {
                foreach (KategoriCargo tempCargo in tempList)
                {
                    bool found = false;
                    foreach (KeyValuePair<int, double> pairCargo in ccrdCargo.ResultatListe)
                    {
                        if (tempCargo.KategoriNr == pairCargo.Key)
                        {
                            string data = string.Format("{0:0.00}", pairCargo.Value);
                            XmlNode xmlColumn = CreateColumn(xmlDoc, data, true);
                            xmlRow.AppendChild(xmlColumn);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        XmlNode xmlColumn = CreateColumn(xmlDoc, string.Empty, false);
                        xmlRow.AppendChild(xmlColumn);
                    }
                }
            }

            if (_medAnsatt)
            {
                // Overtime and schedule are shown only when positive, formatted in the current
                // culture.
                string data = ccrdCargo.Overtid > 0 ? ccrdCargo.Overtid.ToString(CultureInfo.CurrentCulture) : string.Empty;
                XmlNode xmlColumn = CreateColumn(xmlDoc, data, true);
                xmlRow.AppendChild(xmlColumn);

                data = ccrdCargo.Skjema > 0 ? ccrdCargo.Skjema.ToString(CultureInfo.CurrentCulture) : string.Empty;
                xmlColumn = CreateColumn(xmlDoc, data, true);
                xmlRow.AppendChild(xmlColumn);
            }
        }

        private XmlDocumentSerializable GenerateKstedReportXml(KostnadStedRapportCargo ksrCargo)
        {
            Log.TraceEntry(ksrCargo);

            // cList stays null when there were no results, so the title and summary rows then get
            // no category cells.
            List<KategoriCargo> cList = null;

            if (_headerCategoryList != null)
            {
                cList = _headerCategoryList.SortedListOnIDOfKategoriCargos();
            }

            XmlDocumentSerializable xmlDoc = CreateReportXmlHeader(ksrCargo);

            XmlNode xmlTable = xmlDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
            if (xmlDoc.DocumentElement != null)
            {
                // The table is inserted first, so it ends up before the header elements.
                xmlDoc.DocumentElement.InsertBefore(xmlTable, xmlDoc.DocumentElement.FirstChild);
            }

            // The title row is always bold.
            CreateHeaderXmlRow(xmlTable, xmlDoc, cList, true);

            // The loop stops one row before the end on purpose. The last display row is the grand
            // total and is written after the loop, labelled as the total and in bold.
            for (int i = 0; i < _displayList.Count - 1; i++)
            {
                CostCenterReportDisplayCargo ccrdCargo = _displayList[i];

                // Each display row is written as a header, a summary or a detail row. Detail rows
                // are skipped when this instance's VisDetaljer is false.
                if (ccrdCargo.IsNewGroup)
                {
                    CreateNewGroupXmlRow(xmlTable, xmlDoc, ccrdCargo.GruppeNavn, ccrdCargo.IsNewGroup1);
                }

                if (ccrdCargo.IsSummary)
                {
                    CreateSummaryXmlRow(xmlTable, xmlDoc, ccrdCargo, cList);
                }

                if (!ccrdCargo.IsNewGroup && !ccrdCargo.IsSummary)
                {
                    if (VisDetaljer)
                    {
                        CreateDetailXmlRow(xmlTable, xmlDoc, ccrdCargo, cList);
                    }
                }
            }

            // With an empty display list no total row is written.
            if (_displayList.Count > 0)
            {
                CostCenterReportDisplayCargo ccrdCargo = _displayList[_displayList.Count - 1];
                // The label and the bold flag are set on the stored row object itself.
                ccrdCargo.GruppeNavn = WinTid.Totalt;
                ccrdCargo.IsSummary1 = true;

                CreateSummaryXmlRow(xmlTable, xmlDoc, ccrdCargo, cList);
            }

            Log.TraceExit(xmlDoc);
            return xmlDoc;
        }

        /// <summary>
        /// The numeric attribute marks the cell for right alignment.
        /// </summary>
        private static XmlNode CreateColumn(XmlDocument doc, string text, bool rightJustified)
        {
            // Every cell has the shape Columns > verdi holding the text. The numeric attribute is
            // added only for right-aligned cells.
            XmlNode column = doc.CreateElement("Columns");
            XmlNode value = doc.CreateElement("verdi");

            if (rightJustified)
            {
                XmlAttribute v = doc.CreateAttribute("numeric");
                v.Value = "1";

                if (column.Attributes != null)
                {
                    column.Attributes.Append(v);
                }
            }

            value.InnerText = text;
            column.AppendChild(value);

            return column;
        }
        #endregion


        #region Getters & Setters

        /// <summary>
        /// HentRapport replaces this value whenever results exist.
        /// </summary>
        public KategoriListe HeaderCategoryList
        {
            get { return _headerCategoryList; }
            set { _headerCategoryList = value; }
        }

        /// <summary>
        /// The subtotal lists can be read or replaced. CreateHeaderCategories appends its slots to
        /// whatever list is set here.
        /// </summary>
        public List<double> CategorySummaryList1
        {
            get { return _categorySummaryList1; }
            set { _categorySummaryList1 = value; }
        }

        public List<double> CategorySummaryList2
        {
            get { return _categorySummaryList2; }
            set { _categorySummaryList2 = value; }
        }

        public List<double> CategorySummaryList3
        {
            get { return _categorySummaryList3; }
            set { _categorySummaryList3 = value; }
        }

        public List<double> CategorySummaryList4
        {
            get { return _categorySummaryList4; }
            set { _categorySummaryList4 = value; }
        }

        public List<double> CategorySummaryList5
        {
            get { return _categorySummaryList5; }
            set { _categorySummaryList5 = value; }
        }

        /// <summary>
        /// HentRapport replaces this with the loaded results on each call.
        /// </summary>
        public List<CostCenterReportResultsCargo> ResultList
        {
            get { return _resultList; }
            set { _resultList = value; }
        }

        /// <summary>
        /// HentRapport replaces this only when results exist.
        /// </summary>
        public List<CostCenterReportCorrectionsCargo> KorreksjonerList
        {
            get { return _korreksjonerList; }
            set { _korreksjonerList = value; }
        }

        #endregion
    }
}
