using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Resultat.ResultsCorrection;
using Calmeria.Service.Resultat;
using static Calmeria.Cargo.Resultat.CargoFactory;

namespace Calmeria.Service
{
    [Log]
    public partial class ResultatKorreksjonsService : AbstractService
    {

        /// <summary>
        /// Merges the incoming correction into an existing correction record and saves it through
        /// its own data layer, which is disposed as soon as the update is done.
        /// </summary>
        private void HandleAdjustingExistingCorrectionFromCargo(ResultatkorreksjonCargo cargo, ResultatkorreksjonCargo existingCorrectionCargo)
        {
            // The existing record is passed by reference, so the update may replace it, and the
            // record written below is whatever comes back from this call.
            CorrectionCargoUtility.Update(ref existingCorrectionCargo, cargo);

            using (AbstractDataLayer<ResultatkorrData> dataLayer = CreateDataLayer<ResultatkorrData>())
            {
                dataLayer.Update(existingCorrectionCargo);
            }
        }
        
        /// <summary>
        /// Adds one correction's initial and adjusted values to the running totals and returns the
        /// same totals object, so callers can chain it over a set of corrections.
        /// </summary>
        private ResultsCorrectionsData AddResultsCorrectionToCorrections(ResultatkorreksjonCargo cargo, ResultsCorrectionsData lists, double initialValue, VisningsModusEnum displayMode)
        {
            // A correction without a value adds nothing to any total, even when the display mode
            // is not one of the four handled.
            if (cargo.Verdi.HasValue)
            {
                // The initial value and the adjusted value always go to the same pair of totals,
                // chosen by the display mode; for example in hour mode an initial 7.5 and a
                // correction of 8 add 7.5 to HoursInitial and 8 to HoursWithAdjustments.
                switch (displayMode)
                {
                    case VisningsModusEnum.Dager:
                        lists.DaysInitial += initialValue;
                        lists.DaysWithAdjustments += cargo.Verdi.Value;
                        break;
                    case VisningsModusEnum.Timer:
                        lists.HoursInitial += initialValue;
                        lists.HoursWithAdjustments += cargo.Verdi.Value;
                        break;
                    case VisningsModusEnum.DageligTid:
                        lists.TimeInitial += initialValue;
                        lists.TimeWithAdjustments += cargo.Verdi.Value;
                        break;
                    case VisningsModusEnum.Penger:
                        lists.MoneyInitial += initialValue;
                        lists.MoneyWithAdjustments += cargo.Verdi.Value;
                        break;
                    default:
                        // Any other display mode is rejected here, but only when the correction
                        // has a value.
                        throw new ArgumentOutOfRangeException("displayMode", displayMode, null);
                }
            }

            return lists;
        }
        
        /// <summary>
        /// Replaces or adds the given correction on an existing preview row and recomputes only the
        /// total that belongs to the display mode.
        /// </summary>
        private void HandleChangingExistingPreviewCargo(DagligResultatTabellCargo existingPreviewCargo, ResultatkorreksjonCargo cargo, VisningsModusEnum displayMode)
        {
            // A preview row may come without a correction list; creating it here lets the remove,
            // add and sum below run without a null check.
            if (existingPreviewCargo.Resultatkorreksjoner == null)
            {
                existingPreviewCargo.Resultatkorreksjoner = new List<ResultatkorreksjonCargo>();
            }
            // A correction is matched on both result type and connection status, so two
            // corrections of the same type with different statuses stay side by side on one row.
            ResultatkorreksjonCargo correction = existingPreviewCargo.Resultatkorreksjoner.FirstOrDefault(k => k.ResultatarterId == cargo.ResultatarterId && k.HarvestAndMoneyConnectionStatus == cargo.HarvestAndMoneyConnectionStatus);
            // The match already requires equal connection status, so this assignment leaves the
            // cargo's status unchanged.
            if (correction != null) cargo.HarvestAndMoneyConnectionStatus = correction.HarvestAndMoneyConnectionStatus;
            // Removing before adding keeps at most one correction per result type and connection
            // status on a preview row; without the removal a repeated change for the same key
            // would be summed twice in the totals below.
            existingPreviewCargo.Resultatkorreksjoner.RemoveAll(k => k.ResultatarterId == cargo.ResultatarterId && k.HarvestAndMoneyConnectionStatus == cargo.HarvestAndMoneyConnectionStatus);
            existingPreviewCargo.Resultatkorreksjoner.Add(cargo);
            
            // Display modes not listed leave every total unchanged, while the new correction is
            // still kept in the row's list.
            switch (displayMode)
            {
                case VisningsModusEnum.Dager:
                    // Aggregate without a seed throws InvalidOperationException on an empty
                    // sequence, but the list here always holds at least the cargo just added, so
                    // it never runs empty at this point.
                    existingPreviewCargo.DagerMedAltid = existingPreviewCargo.Resultatkorreksjoner.Select(res => res.Verdi).Aggregate((a, b) => a + b) + existingPreviewCargo.DagerMedKorrigeringer;
                    break;
                case VisningsModusEnum.Timer:
                    existingPreviewCargo.TimerMedAltid = existingPreviewCargo.Resultatkorreksjoner.Select(res => res.Verdi).Aggregate((a, b) => a + b) + existingPreviewCargo.TimerMedKorrigeringer;
                    break;
                case VisningsModusEnum.DageligTid:
                    existingPreviewCargo.DagstidMedAltid = existingPreviewCargo.Resultatkorreksjoner.Select(res => res.Verdi).Aggregate((a, b) => a + b) + existingPreviewCargo.DagstidMedKorrigeringer;
                    break;
                case VisningsModusEnum.Penger:
                    existingPreviewCargo.PengerMedAltid = existingPreviewCargo.Resultatkorreksjoner.Select(res => res.Verdi).Aggregate((a, b) => a + b) + existingPreviewCargo.PengerMedKorrigeringer;
                    break;
            }
        }

        /// <summary>
        /// Appends a new preview row for a date that has no row yet in the preview list.
        /// </summary>
        private void HandleAddingNewPreviewCargo(ResultatkorreksjonCargo cargo, double previousCorrectionValue, List<DagligResultatTabellCargo> previewData)
        {
            // With no correction date the row is dated the first day of the correction's year and
            // period, so Periode must be a valid month number (1 to 12) or the DateTime
            // constructor throws.
            DateTime resultatDato = cargo.ResultatkorreksjonsDato.HasValue ? cargo.ResultatkorreksjonsDato.Value.Date : new DateTime(cargo.Ar, cargo.Periode, 1);

            // A new row starts every day, hour, daily-time and money total at the same previous
            // correction value, whatever the display mode, and holds only this correction.
            previewData.Add(new DagligResultatTabellCargo { DagerMedAltid = previousCorrectionValue, DagerMedKorrigeringer = previousCorrectionValue, TimerMedAltid = previousCorrectionValue, TimerMedKorrigeringer = previousCorrectionValue, DagstidMedAltid = previousCorrectionValue, DagstidMedKorrigeringer = previousCorrectionValue, PengerMedAltid = previousCorrectionValue, PengerMedKorrigeringer = previousCorrectionValue, ResultatDato = resultatDato, Resultatkorreksjoner = new List<ResultatkorreksjonCargo> { cargo } });
        }

        

        /// <summary>
        /// Adds the correction to the preview row for its date, or creates that row, and returns
        /// the same list it was given.
        /// </summary>
        private List<DagligResultatTabellCargo> HandleCorrectionCargoInPreviewList(ResultatkorreksjonCargo cargo, List<DagligResultatTabellCargo> previewData, double previousCorrectionValue, VisningsModusEnum displayMode)
        {
            // This date rule must match the one used when adding a new row; otherwise a second
            // correction for the same date would open a duplicate row instead of joining the
            // first.
            DagligResultatTabellCargo existingPreviewCargo = previewData.FirstOrDefault(t => t.ResultatDato.Date == (cargo.ResultatkorreksjonsDato.HasValue ? cargo.ResultatkorreksjonsDato.Value.Date : new DateTime(cargo.Ar, cargo.Periode, 1)));

            if (existingPreviewCargo != null)
            {
                HandleChangingExistingPreviewCargo(existingPreviewCargo, cargo, displayMode);
            }
            else
            {
                HandleAddingNewPreviewCargo(cargo, previousCorrectionValue, previewData);
            }

            return previewData;
        }

        /// <summary>
        /// Gets the display mode based on the parameters.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="categoryList">The category list.</param>
        /// <param name="vacationCountedInDays">if set to <c>true</c> [vacation counted in days].</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="firmNr">The firm nr.</param>
        /// <param name="vacationAbsenceCode">The vacation absence code.</param>
        /// <param name="vacationWithoutPayCode">The vacation without pay code.</param>
        /// <param name="sickChildCode">The sick child code.</param>
        /// <param name="sickChildCaretakerCode">The sick child caretaker code.</param>
        /// <returns></returns>
        public VisningsModusEnum GetDisplayMode(int category, KategoriListe categoryList, bool vacationCountedInDays, int employeeId,
            int firmNr, string vacationAbsenceCode, string vacationWithoutPayCode, string sickChildCode, string sickChildCaretakerCode)
        {
            // The employee setting is found without a transaction, so any data read here happens
            // outside a caller's transaction.
            VacationAndSickchildRegistrationDisplayMode employeeSetting = new VacationDayDisplayMode(vacationAbsenceCode, vacationWithoutPayCode, sickChildCode, sickChildCaretakerCode).GetDisplayMode(employeeId, firmNr);

            // Both overloads end in the same category rule; they differ only in how the employee
            // setting is found.
            return GetDisplayMode(category, categoryList, vacationCountedInDays, employeeSetting);
        }

        /// <summary>
        /// Gets the display mode based on the parameters.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="categoryList">The category list.</param>
        /// <param name="vacationCountedInDays">if set to <c>true</c> [vacation counted in days].</param>
        /// <param name="employeeId">The employee id.</param>
        /// <param name="firmNr">The firm nr.</param>
        /// <param name="ferieKode">The ferie kode.</param>
        /// <param name="vacationWithoutPayCode">The vacation without pay code.</param>
        /// <param name="barkSykKode">The bark syk kode.</param>
        /// <param name="bpassSykKode">The b pass syk kode.</param>
        /// <param name="transaction">The transaction.</param>
        /// <param name="employeeCargo">The employee cargo.</param>
        /// <returns></returns>
        internal VisningsModusEnum GetDisplayMode(int category, KategoriListe categoryList, bool vacationCountedInDays, int employeeId, int firmNr, string ferieKode,
            string vacationWithoutPayCode, string barkSykKode, string bpassSykKode, ITransactionHelper transaction, Calmeria.Cargo.Ansatt.EmployeeCargo employeeCargo = null)
        {
            // This overload runs the setting lookup on the caller's transaction and can reuse an
            // already loaded employee to skip loading it again.
            VacationAndSickchildRegistrationDisplayMode employeeSetting = new VacationDayDisplayMode(ferieKode, vacationWithoutPayCode, barkSykKode, bpassSykKode, transaction).GetDisplayMode(employeeId, firmNr, employeeCargo);

            return GetDisplayMode(category, categoryList, vacationCountedInDays, employeeSetting);
        }

        
        /// <summary>
        /// Copies the out results to new position.
        /// </summary>
        /// <param name="oldpositionId">The oldposition id.</param>
        /// <param name="newPositionId">The new position id.</param>
        /// <param name="transitionDate">The transition date.</param>
        /// <param name="categoryList">The category list.</param>
        public void CopyOutResultsToNewPosition(long oldpositionId, long newPositionId, DateTime transitionDate, KategoriListe categoryList)
        {
            // The firm number in the filter comes from the principal on the current thread, so
            // this must run with a signed-in thread context.
            CurrentThreadData threadData = CurrentThreadData.Get();
            // This layer is used only to build the filter conditions and is not disposed.
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>();
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => !res.Deleted) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { oldpositionId }
            };

            // The rows are loaded through a fresh data layer that is never disposed here, and each
            // insert opens and disposes its own layer.
            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(), request)
                .ForEach(res =>
                {

                    // Each copy is a new record: it is marked as not in result and not
                    // harvest-and-money, dated at the transition date, and given no connection
                    // status, while the year, period, value and links are taken from the source.
                    ResultatkorreksjonCargo cargo = new ResultatkorreksjonCargo
                    {
                        RessursId = res.Ressurs != null ? (int?)res.Ressurs.Id : null,
                        ResultatId = res.Resultat != null ? (int?)res.Resultat.Id : null,
                        ResultatarterId = res.Resultatart != null ? (int?)res.Resultatart.Id : null,
                        PersonId = res.Person != null ? (int?)res.Person.Id : null,
                        Ar = res.Ar,
                        Periode = res.Periode,
                        Verdi = res.Verdi,
                        InResult = false,
                        HarvestAndMoney = false,
                        PaymentCaseId = res.Tidsoppgaveperiode != null ? res.Tidsoppgaveperiode.Id : (int?)null,
                        ResultatkorreksjonsDato = transitionDate,
                        HarvestAndMoneyConnectionStatus = HarvestAndMoneyConnectedStatus.None,
                        Skattekommune = res.Skattekommune != null ? new SkattekommuneCargo { Id = res.Skattekommune.Id, Timestamp = res.Skattekommune.Timestamp, Nr = res.Skattekommune.Number, Navn = res.Skattekommune.Navn } : null
                        
                    };

                    using (AbstractDataLayer<ResultatkorrData> insertLayer = CreateDataLayer<ResultatkorrData>())
                    {
                        insertLayer.Insert(cargo);
                    }
                });
        }

        /// <summary>
        /// Copies the out results to new position.
        /// </summary>
        /// <param name="oldpositionId">The oldposition id.</param>
        /// <param name="newPositionId">The new position id.</param>
        /// <param name="transitionDate">The transition date.</param>
        /// <param name="categoryList">The category list.</param>
        /// <param name="transaction">The transaction.</param>
        internal void CopyOutResultsToNewPosition(long oldpositionId, long newPositionId, DateTime transitionDate, KategoriListe categoryList, ITransactionHelper transaction)
        {
            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>(transaction);
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => !res.Deleted) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { oldpositionId }
            };

            // Every layer in this overload is created on the caller's transaction, so the copies
            // take part in it.
            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(transaction), request)
                .ForEach(res =>
                {

                    ResultatkorreksjonCargo cargo = new ResultatkorreksjonCargo
                    {
                        RessursId = res.Ressurs != null ? (int?)res.Ressurs.Id : null,
                        ResultatId = res.Resultat != null ? (int?)res.Resultat.Id : null,
                        ResultatarterId = res.Resultatart != null ? (int?)res.Resultatart.Id : null,
                        PersonId = res.Person != null ? (int?)res.Person.Id : null,
                        Ar = res.Ar,
                        Periode = res.Periode,
                        Verdi = res.Verdi,
                        InResult = false,
                        HarvestAndMoney = false,
                        PaymentCaseId = res.Tidsoppgaveperiode != null ? res.Tidsoppgaveperiode.Id : (int?)null,
                        ResultatkorreksjonsDato = transitionDate,
                        HarvestAndMoneyConnectionStatus = HarvestAndMoneyConnectedStatus.None,
                        Skattekommune = res.Skattekommune != null ? new SkattekommuneCargo { Id = res.Skattekommune.Id, Timestamp = res.Skattekommune.Timestamp, Nr = res.Skattekommune.Number, Navn = res.Skattekommune.Navn } : null
                    };

                    using (AbstractDataLayer<ResultatkorrData> insertLayer = CreateDataLayer<ResultatkorrData>(transaction))
                    {
                        insertLayer.Insert(cargo);
                    }
                });
        }

        /// <summary>
        /// Deletes the in results from positions.
        /// </summary>
        /// <param name="positionIdList">The position id list.</param>
        public void DeleteInResultsFromPositions(IEnumerable<long> positionIdList)
        {

            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>();
            // The delete filter does not exclude result types marked deleted, unlike the copy
            // filter, so corrections on such types are removed too.
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Column(res => res.PositionId).In(QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { positionIdList }
            };

            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(), request)
                .ForEach(res =>
                {
                    // Each record is deleted through its own short-lived layer, one call per
                    // record.
                    using (AbstractDataLayer<ResultatkorrData> deleteLayer = CreateDataLayer<ResultatkorrData>())
                    {
                        deleteLayer.Delete(res.Id);
                    }
                });
        }

        /// <summary>
        /// Deletes the in results from positions.
        /// </summary>
        /// <param name="positionId">The position id.</param>
        public void DeleteInResultsFromPositions(long positionId)
        {
            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>();
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Position, res => res.Id == QueryParameters.LongParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { positionId }
            };

            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(), request)
                .ForEach(res =>
                {
                    using (AbstractDataLayer<ResultatkorrData> deleteLayer = CreateDataLayer<ResultatkorrData>())
                    {
                        deleteLayer.Delete(res.Id);
                    }
                });
        }

        /// <summary>
        /// Deletes the in results from positions.
        /// </summary>
        /// <param name="positionId">The position id.</param>
        /// <param name="transaction">The transaction.</param>
        internal void DeleteInResultsFromPositions(long positionId, ITransactionHelper transaction)
        {
            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>(transaction);
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Position, res => res.Id == QueryParameters.LongParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { positionId }
            };

            // Loading and deleting both use the caller's transaction, so the deletes commit or
            // roll back with it.
            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(transaction), request)
                .ForEach(res =>
                {
                    using (AbstractDataLayer<ResultatkorrData> deleteLayer = CreateDataLayer<ResultatkorrData>(transaction))
                    {
                        deleteLayer.Delete(res.Id);
                    }
                });
        }

        /// <summary>
        /// Deletes the in results from positions.
        /// </summary>
        /// <param name="positionIdList">The position id list.</param>
        /// <param name="transaction">The transaction.</param>
        internal void DeleteInResultsFromPositions(IEnumerable<long> positionIdList, ITransactionHelper transaction)
        {
            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatKorrData> dataLayer = CreateDataLayer<ResultatKorrData>(transaction);
            CestraRequest<ResultatKorrData> request = new CestraRequest<ResultatKorrData>(threadData)
            {
                Filter = dataLayer.Conditions.ResultatKorr.Column(res => res.PositionId).In(QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.InResult, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.ResultatKorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.ResultatKorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { positionIdList }
            };

            // Loading and each delete run on the caller's transaction.
            LoadResultatKorr(CreateDataLayer<ResultatKorrData>(transaction), request)
                .ForEach(res =>
                {
                    using (AbstractDataLayer<ResultatkorrData> deleteLayer = CreateDataLayer<ResultatkorrData>(transaction))
                    {
                        deleteLayer.Delete(res.Id);
                    }
                });
        }

        /// <summary>
        /// Lists the in result on positions.
        /// </summary>
        /// <param name="positionIdList">The position id list.</param>
        /// <returns></returns>
        public List<ResultatkorreksjonCargo> ListInResultOnPositions(List<long> positionIdList)
        {
            CurrentThreadData threadData = CurrentThreadData.Get();
            AbstractDataLayer<ResultatkorrData> dataLayer = CreateDataLayer<ResultatkorrData>();
            CestraRequest<ResultatkorrData> request = new CestraRequest<ResultatkorrData>(threadData)
            {
                Filter = dataLayer.Conditions.Resultatkorr.Column(res => res.Posisjon_id).In(QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.Resultatkorr.Reference(res => res.InnResultat, res => !res.HarvestAndMoney, QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.Resultatkorr.Reference(res => res.Ressurs.Utstyr.Person, res => res.Firma.Number == threadData.CestraPrincipal.FirmNr,QueryParameters.IntegerParameter) &
                            dataLayer.Conditions.Resultatkorr.Reference(res => res.Resultatart, res => res.Lonnsart.Number == 161) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultat) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Ressurs) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Ressurs.Utstyr) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Ressurs.Utstyr.Person) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Lonnsart) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Lonnsart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Kategori) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Kategori.Lonnsvariant) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.LonnsartEierskap) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.TilleggsArt) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.TidsoppgavePeriode) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Resultatart.Enhet) &
                            dataLayer.Conditions.Resultatkorr.RelationParent(res => res.Firma),
                Variables = new ArrayList() { positionIdList }
            };

            // The same firm and pay type 161 rules as the delete by list apply, so this lists what
            // that delete would remove.
            return LoadResultatKorrList(CreateDataLayer<ResultatkorrData>(), request);
        }
    }
}
