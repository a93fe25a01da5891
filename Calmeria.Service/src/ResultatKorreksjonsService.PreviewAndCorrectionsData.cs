/*
 * Turns stored daily results and result corrections for one position into the view models of a
 * corrections screen, and turns a submitted correction back into correction cargos. A
 * ResultCorrectionsDataMap is passed by ref through most methods:
 * PopulateResultCorrectionsDataMapIfNeeded fills it on first use with the employee, all categories
 * and four system codes, and later calls reuse it. Display mode lookups, category names and job
 * and cost-centre names all read from that map. JobbNr carries the result type throughout: 0 is
 * attendance, a positive value is a job and a negative value is a cost centre whose id is its
 * absolute value. On save, AddResultToCorrections builds one cargo and routes it through the
 * attach handlers into AddResultsCorrectionToCorrections, which merges corrections by category and
 * JobbNr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using MethodBoundaryAspect;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Maintenance;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Resultat;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    [Log]
    public partial class ResultatKorreksjonsService : AbstractService
    {
        /// <summary>
        /// Tar datamappet kodeverk og returnerer en liste med kategorimodeller med visningsmodus og om totaltimer og overtid kan oppdateres.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<ResultCorrectionsCategoryModel> GetInitialResultCorrectionsCategoryModels(ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // Builds one row per entry in dataMap.AllCategories, so the map must already be
            // populated; a null map fails on the loop before any lookup could fill it.
            var viewList = new List<ResultCorrectionsCategoryModel>();
            var grunndataService = new GrunndataService();

            // The keys of each returned sum map are the category numbers that count towards total
            // hours or overtime; a category in both lists gets both flags set.
            var totalHoursCategorieIds = grunndataService.ListSumKategorier(ResultatKonstanter.KAT_SUMTIMER_PERIODE, t).Keys.ToList();
            var totalOvertimeCategoryIds = grunndataService.ListSumKategorier(ResultatKonstanter.KAT_OVERTID, t).Keys.ToList();
            foreach (var category in dataMap.AllCategories.Values)
            {
                // dataMap is passed by ref only into this parameter copy, so any map built inside
                // the call is not seen by this method's caller.
                var displayMode = GetDisplayModeForEmployeeWithCategoryFromMap(category.KategoriNr, dataMap.PositionId, ref dataMap, t);

                var correctionsCategory = new ResultCorrectionsCategoryModel()
                {
                    Nr = category.KategoriNr,
                    Name = category.KategoriNavn,
                    DisplayMode = displayMode,
                    CanUpdateTotalHours = totalHoursCategorieIds.Contains(category.KategoriNr),
                    CanUpdateTotalOvertime = totalOvertimeCategoryIds.Contains(category.KategoriNr),
                };

                viewList.Add(correctionsCategory);

            }

            return viewList;
        }

        /// <summary>
        /// Setter jobb/kostnadsstedstypen for forhåndsvisningen av dagsresultatene.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetPreviewDataType_original(DagligResultatTabellCargo cargo, ResultCorrectionsPreviewData previewData, ResultCorrectionsDataMap dataMap)
        {
            // The sign of JobbNr picks the result type. For example, JobbNr 12 shows job 12's name
            // from JobsMap, or "12" if the job is missing from the map.
            if (cargo.JobbNr == 0)
            {
                previewData.ResultType = MaintenanceAdvancedDayResultType.NormalResults;
                previewData.Type = WinTid.WinTid_Generell_Monstring;
            }
            else if (cargo.JobbNr > 0)
            {
                previewData.ResultType = MaintenanceAdvancedDayResultType.ProjectJobResult;
                previewData.Type = dataMap.JobsMap.ContainsKey(cargo.JobbNr) ? dataMap.JobsMap[cargo.JobbNr] : cargo.JobbNr.ToString();
            }
            else
            {
                previewData.ResultType = MaintenanceAdvancedDayResultType.CostCenterResult;
                // Cost centres are stored as negated job numbers, so JobbNr -42 is looked up as
                // cost centre 42 and falls back to the text "42".
                var costCentreId = (-1 * cargo.JobbNr);
                previewData.Type = dataMap.CostCentersMap.ContainsKey(costCentreId) ? dataMap.CostCentersMap[costCentreId] : costCentreId.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Setter riktig visningsmodus, dagens totaler og korreksjonen.
        /// Dersom visningsmodus ikke er timer brukes dagsverdiene.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetPreviewDataDisplayModeWithCorrectionAndTodaysTotal_original(DagligResultatTabellCargo cargo, ResultCorrectionsPreviewData previewData, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // Hours mode formats values with Konverter100Til60deler; any other mode prints the raw
            // number after ConvertDoubleMinToZero.
            var displayMode = GetDisplayModeForEmployeeWithCategoryFromMap(cargo.KategoriNr, dataMap.PositionId, ref dataMap, t);
            previewData.DisplayMode = displayMode;

            if (displayMode == VisningsModusEnum.Hours)
            {
                previewData.TodaysTotal = cargo.DagligResultatResultat.Konverter100Til60deler();
                previewData.Correction = cargo.DagligResultatKorreksjon.Konverter100Til60deler();
            }
            else
            {
                // In day mode the total comes from DagligResultatDager instead of
                // DagligResultatResultat, while the correction reads DagligResultatKorreksjon in
                // both modes.
                previewData.TodaysTotal = cargo.DagligResultatDager.ConvertDoubleMinToZero().ToString();
                previewData.Correction = cargo.DagligResultatKorreksjon.ConvertDoubleMinToZero().ToString();
            }
        }

        /// <summary>
        /// Konverterer fra cargoobjektet til preview-dataene som vises i korreksjonsskjermen.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<ResultCorrectionsPreviewData> CreatePreviewDataFromCargos(List<DagligResultatTabellCargo> previewDataList, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            var previewDataModelsList = new List<ResultCorrectionsPreviewData>();

            foreach (var cargo in previewDataList)
            {
                var newPreviewData = new ResultCorrectionsPreviewData();
                // Each preview row depends on dataMap for its type text, its category name and its
                // display mode, so JobsMap and CostCentersMap must be set before this is called.
                SetPreviewDataType(cargo, newPreviewData, dataMap);
                newPreviewData.CategoryId = cargo.KategoriNr;
                // An unknown category number still yields a row, labelled with the number itself.
                if (dataMap.AllCategories.ContainsKey(cargo.KategoriNr))
                {
                    newPreviewData.Category = dataMap.AllCategories[cargo.KategoriNr].KategoriNavn;
                }
                else
                {
                    newPreviewData.Category = cargo.KategoriNr.ToString();
                }

                SetPreviewDataDisplayModeWithCorrectionAndTodaysTotal(cargo, newPreviewData, ref dataMap, t);

                // Incoming and outgoing values are formatted as hours text in every case, and the
                // day values are kept as numbers, whatever the category's display mode.
                newPreviewData.IncomingHours = cargo.DagligResultatInn.Konverter100Til60deler();
                newPreviewData.OutgoingHours = cargo.DagligResultatUt.Konverter100Til60deler();
                newPreviewData.OutgoingDays = cargo.DagligResultatUtDager.ConvertDoubleMinToZero();
                newPreviewData.IncomingDays = cargo.DagligResultatInnDager.ConvertDoubleMinToZero();

                previewDataModelsList.Add(newPreviewData);
            }

            return previewDataModelsList;
        }

        /// <summary>
        /// Konverterer korreksjoncargo til korreksjonsdataene som modellen skal inneholde.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<ResultCorrectionsCorrectionData> GetCorrectionsDataFromCargos(List<ResultatkorreksjonCargo> corrections, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // Fills the job and cost-centre lookups before the loop, because
            // SetCorrectionDataFromJobNr calls ContainsKey on both maps without a null check.
            PopulateCostCenterAndJobsMappingsInDataMapIfNeeded(corrections, positionId, ref dataMap, t);

            var correctionDataList = new List<ResultCorrectionsCorrectionData>();

            foreach (var cargo in corrections)
            {
                var correctionData = CreateResultCorrectionCorrectionDataFromCargo(cargo, ref dataMap, t);
                correctionDataList.Add(correctionData);
            }

            return correctionDataList;
        }

        /// <summary>
        /// Denne sjekken har ingen return, oppdaterer datamappets kostnadsstedsliste og jobbliste.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PopulateCostCenterAndJobsMappingsInDataMapIfNeeded(List<ResultatkorreksjonCargo> corrections, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // Builds the base map for positionId when none exists, so the null checks below can
            // read its properties.
            if (dataMap == null)
            {
                PopulateResultCorrectionsDataMapIfNeeded(ref dataMap, positionId, t);
            }

            // Each lookup is filled only while it is null. Once set, even to an empty list, later
            // calls keep it unchanged, whatever corrections they receive.
            if (dataMap.CostCentersMap == null)
            {
                // The full cost-centre list is loaded only when at least one correction has a
                // negative JobbNr; otherwise an empty list avoids the query.
                var anyCorrectionIsCostCentreCorrection = corrections.Any(x => x.JobbNr < 0);
                dataMap.CostCentersMap = anyCorrectionIsCostCentreCorrection ? new KostnadsstedService().ListKostnadssted(t) : new LongIdOgStrengListe();
            }

            if (dataMap.JobsMap == null)
            {
                dataMap.JobsMap = new LongIdOgStrengListe();
                // Only distinct positive job numbers are queried. For example, JobbNr values 0, 5,
                // 5, -3 and 7 give the list [5, 7].
                var allCorrectionJobNrs = corrections.Select(x => x.JobbNr).Where(x => x > 0).Distinct().ToList();
                if (allCorrectionJobNrs.Count > 0)
                {
                    var jobService = new Calmeria.Service.Jobb.JobbService();

                    var jobs = jobService.ListJobsByJobNrs(allCorrectionJobNrs, t);
                    // Each job becomes a number-to-name pair, so jobs that the query does not
                    // return fall back to their number when shown.
                    dataMap.JobsMap = new LongIdOgStrengListe(jobs.Select(x => new KeyValuePair<long, string>(x.Nr, x.Navn)).ToArray());
                }
            }
        }

        /// <summary>
        /// Oppdaterer korreksjonsmodellen med riktig data i henhold til om den er mønstring, kostnadssted eller jobb.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SetCorrectionDataFromJobNr(ResultCorrectionsCorrectionData correctionData, ResultatkorreksjonCargo cargo, LongIdOgStrengListe jobsMap, LongIdOgStrengListe costCentersMap)
        {
            // This follows the same sign rule as the preview rows, and also fills JobNr or
            // CostCentreId as strings so that a later save can identify the row.
            if (cargo.JobbNr == 0)
            {
                correctionData.ResultType = MaintenanceAdvancedDayResultType.NormalResults;
                correctionData.Type = WinTid.WinTid_Generell_Monstring;
                correctionData.JobNr = "0";
            }
            else if (cargo.JobbNr > 0)
            {
                correctionData.ResultType = MaintenanceAdvancedDayResultType.ProjectJobResult;
                correctionData.JobNr = cargo.JobbNr.ToString();
                // JobbNr 8 with no entry in jobsMap shows "8" as its type, and JobNr is set to "8"
                // either way.
                correctionData.Type = jobsMap.ContainsKey(cargo.JobbNr) ? jobsMap[cargo.JobbNr] : cargo.JobbNr.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                correctionData.ResultType = MaintenanceAdvancedDayResultType.CostCenterResult;
                // JobbNr -15 becomes CostCentreId "15", and the type is cost centre 15's name or
                // "15".
                var costCentreId = (-1 * cargo.JobbNr);
                correctionData.CostCentreId = costCentreId.ToString();
                correctionData.Type = costCentersMap.ContainsKey(costCentreId) ? costCentersMap[costCentreId] : costCentreId.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Maps one stored correction to a screen row: the correction type is cast from its number,
        /// the type fields follow the JobbNr sign, the category name falls back to the number, and
        /// the value is formatted by display mode. The caller must have set JobsMap and
        /// CostCentersMap first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultCorrectionsCorrectionData CreateResultCorrectionCorrectionDataFromCargo(ResultatkorreksjonCargo cargo, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            var correctionData = new ResultCorrectionsCorrectionData()
            {
                CorrectionTypeNr = (CorrectionTypeNrEnum)cargo.KorreksjonsTypeNr,
            };

            SetCorrectionDataFromJobNr(correctionData, cargo, dataMap.JobsMap, dataMap.CostCentersMap);

            correctionData.CategoryId = cargo.KategoriNr;
            if (dataMap.AllCategories.ContainsKey(cargo.KategoriNr))
            {
                correctionData.Category = dataMap.AllCategories[cargo.KategoriNr].KategoriNavn;
            }
            else
            {
                correctionData.Category = cargo.KategoriNr.ToString();
            }

            // The display mode decides how Korreksjonsverdi is written: hours text in hours mode,
            // and a plain number in every other mode.
            var displayMode = GetDisplayModeForEmployeeWithCategoryFromMap(cargo.KategoriNr, dataMap.PositionId, ref dataMap, t);
            correctionData.DisplayMode = displayMode;
            if (displayMode == VisningsModusEnum.Hours)
            {
                correctionData.Value = cargo.Korreksjonsverdi.Konverter100Til60deler();
            }
            else
            {
                correctionData.Value = cargo.Korreksjonsverdi.ConvertDoubleMinToZero().ToString();
            }

            correctionData.EditReason = cargo.Aarsaktekst;

            return correctionData;
        }

        /// <summary>
        /// Setter datamappet med informasjon som skal brukes på de påfølgende kallene.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PopulateResultCorrectionsDataMapIfNeeded(ref ResultCorrectionsDataMap map, long positionId, ITransactionHelper t)
        {
            // A map that already exists is returned unchanged, even when positionId differs from
            // the map's PositionId.
            if (map != null)
            {
                // Data skal ikke oppdateres, da kan vi bare hoppe ut av metoden.
                return;
            }
            var grunndataService = new GrunndataService();

            // All four system codes are fetched in one call. A code whose key is missing, or whose
            // entry is null, is stored as null in the map.
            var allWtSystemGrunndata = grunndataService.ListWtSystemValuesByKeysOrAll(
                new List<wtSystemNokkelEnum>
                {
                    wtSystemNokkelEnum.ferie_kode,
                    wtSystemNokkelEnum.vacation_without_pay,
                    wtSystemNokkelEnum.barn_syk_kode,
                    wtSystemNokkelEnum.bpass_syk_kode
                }, t);

            // The employee and the full category list are loaded once here and then shared by
            // every display-mode lookup made with this map.
            map = new ResultCorrectionsDataMap()
            {
                PositionId = positionId,

                Employee = new EmployeeService().GetEmployeeByPositionId(positionId, t, false),
                AllCategories = grunndataService.ListKategorier(KategoriTypeEnum.Alle, t),

                VacationAbsenceCode = allWtSystemGrunndata.ContainsKey(wtSystemNokkelEnum.ferie_kode) ? allWtSystemGrunndata[wtSystemNokkelEnum.ferie_kode]?.Value : null,
                VacationWithoutPayCode = allWtSystemGrunndata.ContainsKey(wtSystemNokkelEnum.vacation_without_pay) ? allWtSystemGrunndata[wtSystemNokkelEnum.vacation_without_pay]?.Value : null,
                SickChildCode = allWtSystemGrunndata.ContainsKey(wtSystemNokkelEnum.barn_syk_kode) ? allWtSystemGrunndata[wtSystemNokkelEnum.barn_syk_kode]?.Value : null,
                SickChildCaretakerCode = allWtSystemGrunndata.ContainsKey(wtSystemNokkelEnum.bpass_syk_kode) ? allWtSystemGrunndata[wtSystemNokkelEnum.bpass_syk_kode]?.Value : null,
            };
        }

        /// <summary>
        /// Henter visningsmodus for en ansatt med datamappet for hånden.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private VisningsModusEnum GetDisplayModeForEmployeeWithCategoryFromMap(int categoryNr, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // Ensures the map exists before its fields are read; on first use this is where the
            // employee and categories are loaded.
            PopulateResultCorrectionsDataMapIfNeeded(ref dataMap, positionId, t);

            // The display mode is derived from the category together with the employee's
            // vacation-in-days setting and the four absence codes, so the same category can show
            // differently for different employees.
            return GetDisplayMode(categoryNr, dataMap.AllCategories, dataMap.Employee.VacationCountedInDays, dataMap.Employee.EmployeeId, dataMap.PositionCargo.CompanyId, dataMap.VacationAbsenceCode,
                dataMap.VacationWithoutPayCode, dataMap.SickChildCode, dataMap.SickChildCaretakerCode, t, dataMap.Employee);

        }

        /// <summary>
        /// Builds one correction cargo from the save model and adds it once for each attach flag
        /// that is set. The flags are independent, so one save can add an attendance correction, a
        /// cost-centre correction and a job correction, each possibly with overtime and total-hours
        /// copies. The same lists object is mutated and returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultsCorrectionsData AddResultToCorrections(

            long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId,
            ResultsCorrectionsData lists, double initialValue, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // JobbNr and Korreksjonsverdi are left unset here; the value is filled below and each
            // attach handler sets JobbNr.
            var cargo = new ResultatkorreksjonCargo()
            {
                Aarsaktekst = data.EditReason,
                AnsattNr = positionId,
                BrukerId = userId,
                Dato = date,
                KategoriNr = data.CategoryId,
                KorreksjonsTypeNr = (int)data.CorrectionTypeNr
            };

            // The category's display mode decides whether the value is read from Hours or from
            // Days.
            VisningsModusEnum displayMode = GetDisplayModeForEmployeeWithCategoryFromMap(cargo.KategoriNr, positionId, ref dataMap, t);

            if (displayMode == VisningsModusEnum.Hours)
            {
                // Hours arrive as text split by ":" and are converted by DataHelper before they
                // are stored.
                double value = SupportLibrary.Data.DataHelper.KonverterTidString2Double100Deler(data.Hours, ":");
                cargo.Korreksjonsverdi = value;
            }
            else
            {
                // Days are parsed with the invariant culture, so "1.5" gives 1.5. Non-numeric text
                // throws FormatException, and a null string throws ArgumentNullException.
                cargo.Korreksjonsverdi = Double.Parse(data.Days, CultureInfo.InvariantCulture);
            }

            // Attendance is handled first because it sets JobbNr on the shared cargo itself. The
            // cost-centre and job handlers work on copies and overwrite JobbNr there.
            if (data.AttachToAttendance)
            {
                lists = HandleAttachingAttendanceResultToCorrections(cargo, data, lists, initialValue, displayMode);
            }

            if (data.AttachToCostCentre)
            {
                lists = HandleAttachingCostCenterResultToCorrections(cargo, data, lists, initialValue, displayMode);
            }

            if (data.AttachToJob)
            {
                lists = HandleAttachingJobResultToCorrections(cargo, data, lists, initialValue, displayMode);
            }

            return lists;
        }

        /// <summary>
        /// Finds the first preview row with the saved category whose JobbNr matches either the job
        /// number or the negated cost-centre id. For example, JobbNr -7 matches CostCentreId "7".
        /// The row is changed in place, and the same list is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<DagligResultatTabellCargo> RemoveResultFromPreview(ResultCorrectionsSaveModel saveModel, List<DagligResultatTabellCargo> previewData)
        {
            //Den lagrede verdien fra tidligere skal nulles ut, og resultat mot korrigert skal settes til rett verdi.
            var resultMatch = previewData
                .FirstOrDefault(item =>
                    (item.KategoriNr == saveModel.CategoryId)
                    && (item.JobbNr.ToString().Equals(saveModel.JobNr) || (item.JobbNr * -1).ToString().Equals(saveModel.CostCentreId)));

            if (resultMatch != null)
            {
                resultMatch.KorrigertResultat = 0;
                resultMatch.DagligResultatKorreksjon = 0;
                // Outgoing is recomputed as incoming plus the day's result. For example, incoming
                // 10 and result 2 give outgoing 12, with DoubleMin2Zero applied to incoming first.
                resultMatch.DagligResultatUt = Convert.ToDouble(DataHelper.DoubleMin2Zero(resultMatch.DagligResultatInn)) + resultMatch.DagligResultatResultat;
                resultMatch.DagligResultatUtDager = Convert.ToDouble(DataHelper.DoubleMin2Zero(resultMatch.DagligResultatInnDager)) + resultMatch.DagligResultatDager;
            }

            return previewData;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultsCorrectionsData HandleAttachingAttendanceResultToCorrections(ResultatkorreksjonCargo cargo,
            ResultCorrectionsSaveModel data,
            ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            // Tilknyttes registreringen..
            cargo.JobbNr = 0; // Dersom dette feltet ikke er 0, lander korreksjonen i jobb/kostnadsstedslista
            // The cargo object itself may be stored in lists here, so the later handlers copy it
            // before changing JobbNr to avoid altering this entry.
            ResultsCorrectionsData overrideLists =
                AddResultsCorrectionToCorrections(cargo, lists, initialValue, displayMode);

            if (data.UpdateTotalOvertime)
            {
                // Each extra copy keeps the JobbNr and value but moves them to the overtime or
                // total-hours category, which gives it its own merge key.
                var originalCopy = cargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_OVERTID;

                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            if (data.UpdateTotalHours)
            {
                var originalCopy = cargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_SUMTIMER_PERIODE;
                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            // Every call returns the same lists instance, so the value reassigned to overrideLists
            // is always that same object.
            return overrideLists;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultsCorrectionsData HandleAttachingCostCenterResultToCorrections(ResultatkorreksjonCargo cargo,
            ResultCorrectionsSaveModel data,
            ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            // Bytt til jobb-nr til kostnadsstedsref
            var newCargo = cargo.Copy();
            // The cost-centre id is negated to match the JobbNr encoding, so "15" becomes -15. A
            // non-numeric or null id throws.
            newCargo.JobbNr = (-1) * long.Parse(data.CostCentreId);
            ResultsCorrectionsData overrideLists = AddResultsCorrectionToCorrections(newCargo, lists, initialValue, displayMode);

            if (data.UpdateTotalOvertime)
            {
                var originalCopy = newCargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_OVERTID;

                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            if (data.UpdateTotalHours)
            {
                var originalCopy = newCargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_SUMTIMER_PERIODE;
                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            return overrideLists;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultsCorrectionsData HandleAttachingJobResultToCorrections(ResultatkorreksjonCargo cargo,
            ResultCorrectionsSaveModel data, ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            // Bytt til jobb-nr korreksjonen kommer fra.
            ResultatkorreksjonCargo newCargo = cargo.Copy();
            // JobNr must parse as a long; a positive value puts the correction in the job list.
            newCargo.JobbNr = long.Parse(data.JobNr);
            ResultsCorrectionsData overrideLists = AddResultsCorrectionToCorrections(newCargo, lists, initialValue, displayMode);

            if (data.UpdateTotalOvertime)
            {
                var originalCopy = newCargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_OVERTID;

                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            if (data.UpdateTotalHours)
            {
                var originalCopy = newCargo.Copy();
                originalCopy.KategoriNr = ResultatKonstanter.KAT_SUMTIMER_PERIODE;
                overrideLists = AddResultsCorrectionToCorrections(originalCopy, lists, initialValue, displayMode);
            }

            return overrideLists;
        }

        /// <summary>
        /// Lagrer alle korreksjonene for den ansatte på gitt dato.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="allCorrections"></param>
        /// <param name="t"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SaveCorrections(long positionId, DateTime date, List<ResultatkorreksjonCargo> allCorrections, ITransactionHelper t)
        {
            // Keys are assigned 0 to n-1 in list order, because the postfix increment hands out 0
            // first.
            var correctionDictionary = new ResultatKorreksjonListe();
            int counter = 0;
            allCorrections.ForEach(correction => correctionDictionary.Add(counter++, correction));

            LagreResultatKorreksjon(correctionDictionary, positionId, date, t);
        }

        /// <summary>
        /// Only the value, the reason text and the correction type are copied; the existing entry
        /// keeps its category, JobbNr, date and user.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void HandleAdjustingExistingCorrectionFromCargo(ResultatkorreksjonCargo cargo, ResultatkorreksjonCargo existingCorrectionCargo)
        {
            existingCorrectionCargo.Korreksjonsverdi = cargo.Korreksjonsverdi;
            existingCorrectionCargo.Aarsaktekst = cargo.Aarsaktekst;
            existingCorrectionCargo.KorreksjonsTypeNr = cargo.KorreksjonsTypeNr;
        }

        /// <summary>
        /// Merges a correction into lists keyed on category and JobbNr. When a match exists its
        /// fields are updated, so that key keeps a single entry. Either way the entry that ends up
        /// in the list is passed with the preview rows to HandleCorrectionCargoInPreviewList.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private ResultsCorrectionsData AddResultsCorrectionToCorrections(
            ResultatkorreksjonCargo cargo, ResultsCorrectionsData lists, double initialValue,
            VisningsModusEnum displayMode)
        {
            ResultatkorreksjonCargo existingCorrectionCargo = lists.CorrectionData.FirstOrDefault(result =>
                (result.KategoriNr == cargo.KategoriNr) && (cargo.JobbNr == result.JobbNr));

            // Updating the existing object keeps the reference already held in CorrectionData;
            // adding the incoming cargo as well would create a duplicate for the same key.
            if (existingCorrectionCargo != null)
            {
                // Oppdater slik at vi bruker rett objektref..
                HandleAdjustingExistingCorrectionFromCargo(cargo, existingCorrectionCargo);

                // Oppdater dagens total..
                HandleCorrectionCargoInPreviewList(existingCorrectionCargo, lists.PreviewData, initialValue, displayMode);
            }
            else
            {
                // Legg til nytt korreksjonselement i lista med korreksjonsdata.
                lists.CorrectionData.Add(cargo);
                // The new cargo object itself is stored, so later changes to it also show in
                // CorrectionData.
                HandleCorrectionCargoInPreviewList(cargo, lists.PreviewData, initialValue, displayMode);
            }

            return lists;
        }
    }
}
