using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Cargo.Maintenance;
using SupportLibrary.Data;

namespace Calmeria.Service
{
    public partial class ResultatKorreksjonsService : AbstractService
    {
        private List<ResultCorrectionsPreviewData> CreatePreviewDataFromCargos(List<DagligResultatTabellCargo> previewDataList, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            List<ResultCorrectionsPreviewData> returnList = new List<ResultCorrectionsPreviewData>();

            foreach (DagligResultatTabellCargo resultCargo in previewDataList)
            {
                var data = new ResultCorrectionsPreviewData();

                List<ResultatkorreksjonCargo> correctionCargos = resultCargo.Korreksjoner;

                if (correctionCargos == null)
                {
                    correctionCargos = new List<ResultatkorreksjonCargo>();
                }

                var corrections = GetCorrectionsDataFromCargos(correctionCargos, resultCargo.PersonId, ref dataMap, t);

                data.Corrections = corrections;

                data.Date = resultCargo.Dato;
                data.AccountingBalance = resultCargo.AccountingBalance;
                data.AvailableFlow = resultCargo.AvailableFlow;
                data.CrewId = resultCargo.CrewId;
                data.Id = resultCargo.Id;
                data.DayOfWeek = (int)resultCargo.Dato.DayOfWeek;
                data.ErPerioden = resultCargo.ErPerioden;
                data.Fra = resultCargo.Fra;
                data.Godkjent = resultCargo.Godkjent;
                data.Innstemplet = resultCargo.Innstemplet;
                data.IsJulaften = resultCargo.IsJulaften;
                data.IsJuleDag = resultCargo.IsJuleDag;
                data.IsNyttAar = resultCargo.IsNyttAar;
                data.IsNyttAarsAften = resultCargo.IsNyttAarsAften;
                data.KontraktsDagerInnlogget = resultCargo.KontraktsDagerInnlogget;
                data.KontraktsDagerOffline = resultCargo.KontraktsDagerOffline;
                data.KontraktsdagerType = resultCargo.KontraktsdagerType;
                data.KontraktsTimerEffektiv = resultCargo.KontraktsTimerEffektiv;
                data.KontraktsTimerNominell = resultCargo.KontraktsTimerNominell;
                data.Kode = resultCargo.Kode;
                data.KreditertTid = resultCargo.KreditertTid;
                data.KreditertTilleggVentetid = resultCargo.KreditertTilleggVentetid;
                data.Kveldstillegg = resultCargo.Kveldstillegg;
                var availablePeriods = from p in resultCargo.AvailablePeriods
                                select new PayrollPeriodLabel()
                                {
                                    FromDate = p.FromDate,
                                    ToDate = p.ToDate,
                                    Label = p.Label
                                };

                data.AvailablePeriods = availablePeriods.ToList();
                data.MaxFlow = resultCargo.MaxFlow;
                data.Merknad = resultCargo.Merknad;
                data.MipTurno = resultCargo.MipTurno;
                data.NattetilleggOffline = resultCargo.NattetilleggOffline;
                data.NattetilleggOnline = resultCargo.NattetilleggOnline;
                data.NattetilleggRedusert = resultCargo.NattetilleggRedusert;                
                data.OpptjentTidEffektiv = resultCargo.OpptjentTidEffektiv;
                data.OpptjentTidNominell = resultCargo.OpptjentTidNominell;
                data.PersonId = resultCargo.PersonId;
                data.RealTimeData = resultCargo.RealTimeData;
                data.ResultatKanEndres = resultCargo.ResultatKanEndres;
                data.ShowEditWarning = resultCargo.VisAdvarselVedEndringAvResultat;
                data.Tidtype = resultCargo.Tidtype;
                data.Til = resultCargo.Til;
                data.TIMEMIP = resultCargo.TIMEMIP;
                data.UtKode = resultCargo.UtKode;
                data.UtstemplingLoendrift = resultCargo.UtstemplingLoendrift;
                data.VentetidOffline = resultCargo.VentetidOffline;
                data.VentetidOnline = resultCargo.VentetidOnline;
                data.UtbetaltKreditertTid = resultCargo.UtbetaltKreditertTid;
                data.UtbetaltKreditertVenteTid = resultCargo.UtbetaltKreditertVenteTid;
                returnList.Add(data);
            }

            return returnList;
        }

        private List<ResultCorrectionsCorrectionData> GetCorrectionsDataFromCargos(List<ResultatkorreksjonCargo> corrections, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            PopulateCostCenterAndJobsMappingsInDataMapIfNeeded(corrections, positionId, ref dataMap, t);
            
            var returnList = new List<ResultCorrectionsCorrectionData>();

            LongIdOgStrengListe jobsMap = dataMap.LongIdOgStrengListe[ResultatkorreksjonCargo.DbEnumJobb];        
            LongIdOgStrengListe costCentersMap = dataMap.LongIdOgStrengListe[ResultatkorreksjonCargo.DbEnumAvdeling];
            
            foreach (ResultatkorreksjonCargo cargo in corrections)
            {
                ResultCorrectionsCorrectionData data = CreateResultCorrectionCorrectionDataFromCargo(cargo, ref dataMap, t);
                
                data.AccDay = cargo.AccDay;
                // Reset corrections applied to day "O" only get the reset text; display mode,
                // time, job and text overrides are skipped for them.
                if (data.KorreksjonGjelderEnum == ResultatkorreksjonCargo.DbEnumNullstilling && cargo.AccDay == "O")
                {
                    string text = dataMap.Text[ResultatkorreksjonCargo.DbEnumNullstilling];
                    data.Text = text;
                    returnList.Add(data);
                    continue;
                }

                data.VisningsModus = GetDisplayModeForEmployeeWithCategoryFromMap(cargo.IndReg, positionId, ref dataMap, t);

                // Tidskode is read as HHMM. For example, 1230 gives 12:30. Codes with minutes
                // above 59 or hours above 99 are shown as 0:00 instead of a malformed time.
                int hours = (int)cargo.Tidskode / 100;
                int min = (int)cargo.Tidskode % 100;
                if (min > 59 || hours > 99)
                {
                    hours = 0;
                    min = 0;
                }

                data.Time = (int)cargo.Tidskode;
                data.Hours = hours + ":" + min.ToString("00");

                data.AccountingRuleId = cargo.Regeltype;
                data.AccountingRuleDescription = cargo.Regelbeskrivelse;

                SetCorrectionDataFromJobNr(data, cargo, jobsMap, costCentersMap);            

                data.TransCode = cargo.IndReg;
                data.TransCodeText = cargo.RegistreringsTekst;
                data.ShowCreateUpdateTransCodeLink = cargo.ShowCreateUpdateTransCodeLink;
                data.CreateUpdateTransCodeLinkText = cargo.CreateUpdateTransCodeLinkText;
                               
                // For corrections of type 5, result type 8 uses the fixed text for type 5. Every
                // other result type picks its text by action, and any action other than "K" or "N"
                // falls back to the "FG" text.
                if (cargo.KorreksjonGjelderEnum == 5 && cargo.ResultatTypeEnum == 8)
                {
                    // tekst
                    data.Text = dataMap.Text[5];
                }
                else if (cargo.KorreksjonGjelderEnum == 5 && cargo.ResultatTypeEnum != 8)
                {                    
                    if (cargo.AccAction == "K")
                    {
                        data.Text = dataMap.Text["K"];
                    }
                    else if (cargo.AccAction == "N")
                    {
                        data.Text = dataMap.Text["N"];
                    }
                    else if (cargo.AccAction == "FG")
                    {
                        data.Text = dataMap.Text["FG"];
                    }
                    else
                    {
                        data.Text = dataMap.Text["FG"];
                    }
                }
                else if (cargo.KorreksjonGjelderEnum == 6 && cargo.ResultatTypeEnum == 4)
                {
                    // tekst
                    data.Text = dataMap.Text[6];
                }
                else if (cargo.KorreksjonGjelderEnum == 6)
                {
                    // For type 6 outside result type 4, the text key is the result-gained type, so
                    // the map needs an entry for every gained type that can appear here.
                    data.Text = dataMap.Text[data.ResultGainedType];
                }
                else if (cargo.KorreksjonGjelderEnum == ResultatkorreksjonCargo.DbEnumNullstilling)
                {
                    data.Text = dataMap.Text[ResultatkorreksjonCargo.DbEnumNullstilling];
                }
                
                returnList.Add(data);
            }

            // This second pass also reaches jobs that were set elsewhere than
            // SetCorrectionDataFromJobNr. Each job with at least one accounting rule in the map
            // takes the first rule found.
            foreach (var item in returnList)
            {
                if (item.Job == null)
                {
                    continue;
                }

                List<LongIdOgStreng> accountingRules;
                if (!jobsMap.TryGetValue(item.Job.Id, out accountingRules))
                { 
                    continue;
                }
                if (accountingRules.Count == 0)
                {
                    continue;
                }

                item.Job.AccountingRuleId            = accountingRules[0].Id;
                item.Job.AccountingRuleDescription   = accountingRules[0].Streng;
            }

            return returnList;
        }

        private void PopulateCostCenterAndJobsMappingsInDataMapIfNeeded(List<ResultatkorreksjonCargo> corrections, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // The job and cost-centre maps are filled once per data map, from the first correction
            // list passed in. Numbers that appear only in later days' corrections get no entry,
            // and lookups for them simply find nothing.
            if (dataMap.LongIdOgStrengListe.Count > 0)
            {
                return;
            }

            // Only positive job and department numbers are sent to the lookup, so 0 or negative
            // numbers never produce a mapping.
            List<long> jobNrs = (from c in corrections
                                 where c.KorreksjonGjelderEnum == ResultatkorreksjonCargo.DbEnumJobb && c.JobNumber > 0
                                 select c.JobNumber).ToList();

            List<long> costCenterNumbers = (from c in corrections
                                            where c.KorreksjonGjelderEnum == ResultatkorreksjonCargo.DbEnumAvdeling && c.DepartmentNumber > 0
                                            select c.DepartmentNumber).ToList();

            var service = GetService<ResultatService>(t);

            LongIdOgStrengListe jobNrMap = service.GetJobsMappings(jobNrs, t);
            LongIdOgStrengListe costCenterNrMap = service.GetCostCenterMappings(costCenterNumbers, t);

            // Add throws on a duplicate key, so this method relies on the early return above to
            // run only while the map is empty.
            dataMap.LongIdOgStrengListe.Add(ResultatkorreksjonCargo.DbEnumJobb, jobNrMap);
            dataMap.LongIdOgStrengListe.Add(ResultatkorreksjonCargo.DbEnumAvdeling, costCenterNrMap);
        }

        private void SetCorrectionDataFromJobNr(ResultCorrectionsCorrectionData correctionData, ResultatkorreksjonCargo cargo, LongIdOgStrengListe jobsMap, LongIdOgStrengListe costCentersMap)
        {
            // Job and cost-centre details are only filled for saved corrections (non-zero id) of
            // type 5 that have a result reference. TimeEmployeeResultat is only set when the cargo
            // id is positive.
            if (correctionData.Id == 0 || cargo.KorreksjonGjelderEnum != 5 || correctionData.TimeEmployeeResultat == null)
            {
                return;
            }

            if (cargo.ResultatTypeEnum == (int)ResultatTyperEnum.Job)
            {
                // A job link needs both a positive job number and a positive target id. If either
                // is missing, the correction is shown without job details.
                if (cargo.JobNumber <= 0 || cargo.KorreksjonGjelderId <= 0)
                {
                    return;
                }

                if (correctionData.Job == null)
                {
                    correctionData.Job = new JobCargo
                    {
                        Id = cargo.KorreksjonGjelderId,
                        OurId = cargo.JobNumber
                    };
                }
                else
                {
                    // An existing job object is brought in line with the cargo, so the cargo's id
                    // and number always win.
                    if (correctionData.Job.Id != cargo.KorreksjonGjelderId)
                    {
                        correctionData.Job.Id = cargo.KorreksjonGjelderId;
                    }

                    if (correctionData.Job.OurId != cargo.JobNumber)
                    {
                        correctionData.Job.OurId = cargo.JobNumber;
                    }
                }

                List<LongIdOgStreng> accountingRules;
                if (!jobsMap.TryGetValue(correctionData.Job.Id, out accountingRules))
                {
                    return;
                }
                if (accountingRules.Count == 0)
                {
                    return;
                }

                correctionData.Job.AccountingRuleId = accountingRules[0].Id;
                correctionData.Job.AccountingRuleDescription = accountingRules[0].Streng;
            }
            else if (cargo.ResultatTypeEnum == (int)ResultatTyperEnum.Avdeling)
            {
                // The same rule as for jobs: a positive department number and a positive target id
                // are both needed.
                if (cargo.DepartmentNumber <= 0 || cargo.KorreksjonGjelderId <= 0)
                {
                    return;
                }

                if (correctionData.CostCenter == null)
                {
                    correctionData.CostCenter = new AvdelingCargo
                    {
                        Id = cargo.KorreksjonGjelderId,
                        OurId = cargo.DepartmentNumber,
                        Description = ""
                    };
                }
                else
                {
                    if (correctionData.CostCenter.Id != cargo.KorreksjonGjelderId)
                    {
                        correctionData.CostCenter.Id = cargo.KorreksjonGjelderId;
                    }

                    if (correctionData.CostCenter.OurId != cargo.DepartmentNumber)
                    {
                        correctionData.CostCenter.OurId = cargo.DepartmentNumber;
                    }
                }

                List<LongIdOgStreng> accountingRules;
                if (!costCentersMap.TryGetValue(correctionData.CostCenter.Id, out accountingRules))
                {
                    return;
                }
                if (accountingRules.Count == 0)
                {
                    return;
                }

                correctionData.CostCenter.AccountingRuleId = accountingRules[0].Id;
                correctionData.CostCenter.AccountingRuleDescription = accountingRules[0].Streng;
            }
        }

        private ResultCorrectionsCorrectionData CreateResultCorrectionCorrectionDataFromCargo(ResultatkorreksjonCargo cargo, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            // The display-mode map is loaded once and keyed by the first correction's AccId. It is
            // then reused for every later correction and category looked up with this data map.
            PopulateResultCorrectionsDataMapIfNeeded(ref dataMap, cargo.AccId, t);

            var data = new ResultCorrectionsCorrectionData
            {
                AccDay = cargo.AccDay,
                AccEmployeeId = cargo.AccId,
                ResultGainedText = dataMap.ResultGainedType[cargo.ResultGainedAs],
                ResultGainedType = cargo.ResultGainedAs
            };

            // Runs before the text lookup below and is passed the shared text map, so it can use
            // the same texts the preview shows.
            cargo.GenererTekstHvisKorreksjonSkalBrukesForATydeggjøreHvaDenHenterTidFra(dataMap.Text);

            if (cargo.ResultatTypeEnum == (int)ResultatTyperEnum.Avdeling)
            {
                data.CostCenter = new AvdelingCargo
                {
                    ResultTypeEnum = cargo.ResultatTypeEnum,
                    FulltName = cargo.AvdelingNavn,
                };
            }

            data.UseExternalEditor = cargo.BrukerEditor;

            // Only corrections that are already stored (positive id) get their id, action, warning
            // and result reference; new ones keep the defaults.
            if (cargo.Id > 0)
            {
                data.Id = cargo.Id;
                data.Type = cargo.Type;
                data.AccAction = cargo.AccAction;

                data.ShowBankAsWarning = cargo.ShowBankAsWarning;
                data.BankAsWarningText = cargo.BankAsWarningText;

                data.TimeEmployeeResultat = new TimeEmployeeResultatCargo
                {
                    Id = cargo.KorreksjonGjelderId,
                    Type = cargo.KorreksjonGjelderEnum
                };

                data.Text = dataMap.Text[cargo.KorreksjonGjelderEnum];
            }

            return data;
        }

        private void PopulateResultCorrectionsDataMapIfNeeded(ref ResultCorrectionsDataMap map, long positionId, ITransactionHelper t)
        {
            // A display mode that is already present means the map was loaded before, so the
            // service is not called again.
            if (map.DisplayMode.Count > 0)
            {
                return;
            }

            ResultatService service = GetService<ResultatService>(t);

            map.DisplayMode = service.FindDisplayModeForEmployeeWithAllCategories(positionId, t);
        }

        private VisningsModusEnum GetDisplayModeForEmployeeWithCategoryFromMap(int categoryNr, long positionId, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            PopulateResultCorrectionsDataMapIfNeeded(ref dataMap, positionId, t);

            // Throws if the category number has no display mode for this employee.
            var visningsModus = dataMap.DisplayMode[categoryNr];

            return visningsModus;
        }

        private ResultsCorrectionsData AddResultToCorrections(long positionId, DateTime date, ResultCorrectionsSaveModel data, string userId, ResultsCorrectionsData lists, double initialValue, ref ResultCorrectionsDataMap dataMap, ITransactionHelper t)
        {
            var resultatkorreksjonCargo = new ResultatkorreksjonCargo
            {
                AccountingRuleId = data.AccountingRuleId,
                AccId = positionId,
                Dato = date,
                EndretNaa = DateTime.Now,
                EndretAv = userId
            };

            switch (data.ResultGainedType)
            {
                case ResultatkorreksjonCargo.DbEnumIndReg:
                    // Falls back to the registration text as the code when the transaction code is
                    // blank.
                    resultatkorreksjonCargo.IndReg = String.IsNullOrWhiteSpace(data.TransCode) ? data.TransCodeText : data.TransCode;
                    resultatkorreksjonCargo.RegistreringsTekst = data.TransCodeText;
                    lists.Add(resultatkorreksjonCargo);
                    break;
                case ResultatkorreksjonCargo.DbEnumNullstilling:
                    // "O" marks a reset correction; the preview uses this value to show only the
                    // reset text.
                    resultatkorreksjonCargo.AccDay = "O";
                    lists.Add(resultatkorreksjonCargo);
                    break;
                default:
                    // For any other gained type the result of the handler is added to the lists as
                    // well. The handler gets the lists and may change them itself.
                    lists.Add(HandleAttachingCorrectionResult(resultatkorreksjonCargo, data, lists, initialValue));
                    break;
            }

            return lists;
        }

        private List<DagligResultatTabellCargo> RemoveResultFromPreview(ResultCorrectionsSaveModel saveModel, List<DagligResultatTabellCargo> previewData)
        {
            foreach (DagligResultatTabellCargo t in previewData)
            {
                if (t.KorreksjonRemoveIndex != saveModel.RemoveIndex)
                {
                    continue;
                }

                string text = null;

                if (saveModel.ResultGainedType == 5 && saveModel.ResultType == 8)
                {
                    text = t.KorreksjonSluttNegativtOvertattFra;
                }

                else if (saveModel.ResultGainedType == 5 && saveModel.ResultType != 8)
                {
                    if (saveModel.Action == "K")
                    {
                        text = t.KorreksjonSluttFleksTimerFraFlytt;
                    }
                    else
                    {
                        text = saveModel.Action == "N"
                            ? t.KorreksjonSluttSkyldigFraKorr
                            : t.KorreksjonSluttFleksTimerFraKorr;
                    }
                }

                else if (saveModel.ResultGainedType == 6 && saveModel.ResultType == 4)
                {
                    text = t.KorreksjonSluttFritidstimerFraFoerstegangsgodskriving;
                }

                else if (saveModel.ResultGainedType == 6)
                {
                    text = t.KorreksjonSluttFlextimerFraFieldSaldo;
                }

                if (text != null)
                {
                    // "$TT" has to be replaced before "$T", because "$T" is a prefix of "$TT". In
                    // the other order, 3 hours would leave "3T" instead of "3:00".
                    text = text.Replace("$TT", saveModel.Hours + ":00");
                    text = text.Replace("$T", saveModel.Hours.ToString());
                }

                var cur = t.KorreksjonSluttTekstOverskrift;

                if (t.KorreksjonSluttStengtKorrigerbare)
                {
                    // When corrections are closed off, the line that says correctable time exists
                    // is removed together with its leading newline before the placeholder is
                    // filled in.
                    cur = cur.Replace("\n" + t.KorreksjonSluttTekstFinnesKorrigerbarTid, "");
                }

                // If no branch above matched, text is still null here. The "$T" placeholder is
                // then replaced with nothing, and the closed-off flag is reset all the same.
                cur = cur.Replace("$T", text);
                cur = cur.Replace("\n", "<br />");
                t.KorreksjonSluttStengtKorrigerbare = false;
                t.KorreksjonSluttTekstOverskrift = cur;

                // Drops the last correction in the day's list and ignores which one was attached
                // first. This assumes the correction being removed is always the most recent one
                // added to that day.
                t.Korreksjoner.RemoveAt(t.Korreksjoner.Count - 1);

                // Only the first day whose remove index matches is changed; later days with the
                // same index are left as they are.
                break;
            }

            return previewData;
        }

        private ResultsCorrectionsData HandleAttachingAttendanceResultToCorrections(ResultatkorreksjonCargo cargo, ResultCorrectionsSaveModel data, ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            if (data.Action == "K")
            {
                // Time codes are stored as hours times 100 plus minutes. For example, with an
                // initial value of 750 and 3 hours taken, the code is |750 - 300| = 450. The delta
                // is the negative of that code, so a "K" action always subtracts.
                cargo.Tidskode = Math.Abs(initialValue - (data.Hours * 100));
                cargo.AccDelta = 0 - cargo.Tidskode;
            }
            else
            {
                // Only whole hours are entered, so 3 hours is stored as 300 and added as a
                // positive delta.
                cargo.Tidskode = data.Hours * 100;
                cargo.AccDelta = cargo.Tidskode;
            }

            cargo.ResultatTypeEnum = (int)ResultatTyperEnum.Attendance;
            cargo.AccAction = data.Action;

            // Opprett korreksjon data og sett verdier
            cargo.Type = ResultatkorreksjonCargo.DbEnumIndReg;

            lists.Add(cargo);
            return lists;
        }

        private ResultsCorrectionsData HandleAttachingCostCenterResultToCorrections(ResultatkorreksjonCargo cargo, ResultCorrectionsSaveModel data, ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            // Splits the initial time code into hours and minutes, so 745 becomes 7 h 45 min.
            // Values with minutes above 59 or hours above 99 are not valid codes and are treated
            // as zero.
            int hours = (int)initialValue / 100;
            int mins = (int)initialValue % 100;
            if (mins > 59 || hours > 99)
            {
                hours = 0;
                mins = 0;
            }

            if (data.Action == "K")
            {
                cargo.Tidskode = Math.Abs(initialValue - (data.Hours * 100));
                cargo.AccDelta = 0 - cargo.Tidskode;
            }

            else if (data.Action == "N")
            {
                // For "N" the whole initial amount is taken back, rebuilt from the hours and
                // minutes checked above. For example, 745 gives a delta of -745, and an invalid
                // code gives 0.
                cargo.Tidskode = hours * 100 + mins;
                cargo.AccDelta = 0 - cargo.Tidskode;
            }

            else
            {
                cargo.Tidskode = data.Hours * 100;
                cargo.AccDelta = cargo.Tidskode;
            }

            cargo.ResultatTypeEnum = (int)ResultatTyperEnum.Avdeling;
            cargo.KorreksjonGjelderId = data.CostCenterId;
            cargo.AccAction = data.Action;

            // Opprett korreksjon data og sett verdier
            cargo.Type = ResultatkorreksjonCargo.DbEnumIndReg;

            lists.Add(cargo);
            return lists;
        }

        private ResultsCorrectionsData HandleAttachingJobResultToCorrections(ResultatkorreksjonCargo cargo, ResultCorrectionsSaveModel data, ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            if (data.Action == "K")
            {
                cargo.Tidskode = Math.Abs(initialValue - (data.Hours * 100));
                cargo.AccDelta = 0 - cargo.Tidskode;
            }
            else
            {
                cargo.Tidskode = data.Hours * 100;
                cargo.AccDelta = cargo.Tidskode;
            }

            cargo.ResultatTypeEnum = (int)ResultatTyperEnum.Job;
            cargo.KorreksjonGjelderId = data.JobId;
            cargo.AccAction = data.Action;

            // Opprett korreksjon data og sett verdier
            cargo.Type = ResultatkorreksjonCargo.DbEnumIndReg;

            lists.Add(cargo);
            return lists;
        }

        private void SaveCorrections(long positionId, DateTime date, List<ResultatkorreksjonCargo> allCorrections, ITransactionHelper t)
        {
            var service = this.GetService<ResultsDataSetService>(t);
            // Deletes every stored correction for this position and date before writing, so the
            // list passed in must be the day's complete set; any correction left out of it is
            // lost.
            service.FjernAlleKorreksjonerForDato(positionId, date);
            foreach (ResultatkorreksjonCargo correctionCargo in allCorrections)
            {
                // Clears the id so each correction is stored as a new row; all rows for the date
                // were deleted just before, so keeping the old id would point at a row that no
                // longer exists.
                correctionCargo.Id = 0;
                service.LagreKorreksjon(correctionCargo);
            }
        }
    }
}
