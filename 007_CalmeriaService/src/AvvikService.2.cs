using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.AuditLog.Interface;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Avvik;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Funksjon;
using Calmeria.DataAccess.Gps;
using Calmeria.DataAccess.Konfigurasjon;
using Calmeria.DataAccess.Kryss;
using Calmeria.DataAccess.Lonn;
using Calmeria.DataAccess.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using static Calmeria.Service.Utilities.AuditDataInterface.IAuditLogCargoDataFactory;
using static Calmeria.Service.Utilities.GetPeriodsForTreatmentForOrganisation;
using GetDict = Calmeria.Dictionaries.GetDictionaryEntry;

namespace Calmeria.Service
{
    public partial class AvvikService
    {


		[Log]
		private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataMapForAbsence(
			AnsattAvvikCargo absence, TypeOfChange typeOfChange, AnsattAvvikCargo updatedAbsence = null)
		{
			var intialValues = GetInitialValuesBasedOnTypeOfAbsenceChange(updatedAbsence, absence, typeOfChange);
            var dateFormat = GetOrgLevelDateFormat(absence.Virksomhetsnr);
            var dataMap = _auditLogCargoDataFactory.GetAdditionalUpdateInformationBasedOnTypeOfAddingOrUpdatingChange(
				typeOfChange, updatedAbsence, absence, ApplicationUser, intialValues.initialStartTime, intialValues.initialEndTime, dateFormat
				);

            // Machine-generated absences are logged with the base change data only, with no GPS,
            // treatment-day or substitute details. The flag is read from the updated absence when
            // there is one.
            var isMaskineltPart155 = (updatedAbsence ?? absence).IsMaskineltPart155 == 1;

            if (isMaskineltPart155)
            {
                return dataMap;
            }

			dataMap = _auditLogGpsDataFactory.GetAdditionalAuditlogDataBasedOnGpsChanges(updatedAbsence, absence, ApplicationUser.UserGuid, dataMap);
			var expandedAbsencesLogData = _auditLogLikeAbsenceDataFactory.GetAdditionalAuditlogDataBasedOnLikeAbsences(updatedAbsence, absence, ApplicationUser.UserGuid, typeOfChange, dataMap, DataAccessTransaction);
			expandedAbsencesLogData = _auditLogTreatmentDataFactory.GetAdditionalAuditlogDataBasedOnTreatmentDays(absence, updatedAbsence, ApplicationUser.UserGuid);
			// Substitute details are added only when a substitute is called in. For updates the
			// flag is read from updatedAbsence, so it must not be null there. Removals always go
			// through the substitute factory.
			dataMap =
                ((typeOfChange == TypeOfChange.Added && absence.VikarInnkalles == 0)
                || (typeOfChange == TypeOfChange.Updated && updatedAbsence.VikarInnkalles == 0))
                ?
				dataMap
				:
				_auditLogSubstituteDataFactory.GetAdditionalAuditlogDataBasedOnSubstituteChanges(updatedAbsence, absence, ApplicationUser.UserGuid, dataMap);

			return dataMap;
		}

        [Log]
        private AuditEventType GetAuditEventTypeFromTypeOfAbsenceChange(TypeOfChange typeOfChange)
        {
            // Removals are logged as sensitive information. Any other value outside the three
            // handled cases throws.
            return typeOfChange switch
            {
                TypeOfChange.Updated => AuditEventType.Information,
                TypeOfChange.Removed => AuditEventType.InformationSensitive,
                TypeOfChange.Added => AuditEventType.Information,
                _ => throw new ArgumentOutOfRangeException(
                    "Endring av fravær-type " + typeOfChange 
					+ "finnes ikke, prøv Legg Til, Oppdater eller Fjern"
                ),
            };
        }

        [Log]
        private List<PositionSickLeaveUpdateModel> ListFilteredAbsencesForAuditing(List<PositionSickLeaveUpdateModel> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange)
        {
            List<PositionSickLeaveUpdateModel> saveResultAbsences = new List<PositionSickLeaveUpdateModel>();

            // Removals are matched against the deleted guids and every other change against the
            // created guids. First throws if a result guid has no matching absence, and Guid.Parse
            // throws on a malformed result guid.
            foreach (var guid in typeOfChange == TypeOfChange.Removed ? saveResult.AbsencesDeleted : saveResult.AbsencesCreated)
            {
                saveResultAbsences.Add(
					absences.First(abs => Guid.TryParse(abs.Avviksguid, out Guid res) && res == Guid.Parse(guid))
				);
            }

            return saveResultAbsences;
        }

        [Log]
        private void SaveAuditLogEntriesForAbsencesOnAddOrDelete(
			List<AnsattAvvikCargo> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange, ITransactionHelper t)
        {
            var filteredAbsences = ListFilteredAbsencesForAuditing(absences.Select((a) => new PositionSickLeaveUpdateModel(a)).ToList(), saveResult, typeOfChange);

            foreach (var absence in filteredAbsences)
            {
                // Machine-generated absences keep whatever basket info they already have.
                if (absence.IsMaskineltPart155 == 1)
                {
                    continue;
                }

                // The basket id is looked up only when the absence does not already carry one.
                absence.Basketinfo = absence.Basketinfo != null ? absence.Basketinfo : GetSickLeaveBasketId(absence.Avviksguid);
            }

            SaveAuditLogEntriesForAbsences(filteredAbsences, saveResult, typeOfChange, t);
        }

        [Log]
        private void SaveAuditLogEntriesForAbsences(
			List<PositionSickLeaveUpdateModel> absences, AbsenceSaveResult saveResult, TypeOfChange typeOfChange, ITransactionHelper t)
        {
            _auditLogSickLeaveDataService.SaveAuditLog(ApplicationUser.UserGuid, CreateAuditLogsFromFilteredAbsences(absences, typeOfChange));
        }

        [Log]
        private List<AuditLogCargo> CreateAuditLogsFromFilteredAbsences(List<PositionSickLeaveUpdateModel> filteredAbsences, TypeOfChange typeOfChange)
        {
            List<AuditLogCargo> logs = new List<AuditLogCargo>();

            // When there are any absences, this summary entry is added first, so it becomes
            // logs[0].
            if(filteredAbsences.Count > 0)
            {
                logs.Add(new AuditLogCargo(
                    ApplicationUser.UserGuid,
                    GetAuditEventTypeFromTypeOfAbsenceChange(typeOfChange),
                    typeOfChange == TypeOfChange.Removed ? AuditLogEventSentence.DeletedPositionEndringEvent : AuditLogEventSentence.AddtedPositionEndringEvent,
                    typeOfChange == TypeOfChange.Removed ? AuditLogEventSentence.DeletedPositionEndringEvent : AuditLogEventSentence.AddtedPositionEndringEvent,
                    ApplicationUser.Fullname,
                    filteredAbsences.First().RegistrertAv,
                    0,
                    filteredAbsences.First().LonnsartGuid.ToString(),
                    filteredAbsences.First().Basketinfo)
                    .Context(filteredAbsences.First().Virksomhetsnr)
                    .Data(_auditLogCargoDataFactory.GetAbsenceStaticDataCargos(filteredAbsences, true),
                AuditLogCategory.Avviksregistrering));

            }
            


            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> ligningDataKeys = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

            foreach (var absence in filteredAbsences)
            {
                AnsattAvvikCargo absenceCargo = absence;

                //LigningsKyss?
                if (absenceCargo.IsLigningsKyss == 1)
                {
                    // Ligning absences get no entry of their own. Their data is merged into one
                    // map and logged together after the loop.
                    ligningDataKeys = _mergeDictionaries(ligningDataKeys, GetAuditLogDataMapForAbsence(
                            absenceCargo, typeOfChange
                    ));

                    continue;
                }

                logs.Add(new AuditLogCargo(
                    ApplicationUser.UserGuid,
                    GetAuditEventTypeFromTypeOfAbsenceChange(typeOfChange),
                    typeOfChange == TypeOfChange.Removed ? AuditLogEventSentence.DeleteAbsenceEndringEvent : AuditLogEventSentence.AddAbsenceEndringEvent,
                    typeOfChange == TypeOfChange.Removed 
                        ? AuditLogEventSentence.DeleteAbsenceEndringEvent 
                        : AuditLogEventSentence.AddAbsenceEndringEvent,
                    ApplicationUser.Fullname,
                    absenceCargo.RegistrertAv,
                    0,
                    absenceCargo.LonnsartGuid.ToString(),
                    absence.Basketinfo
                )
                    .Context(absenceCargo.Virksomhetsnr)
                    .Data(_auditLogCargoDataFactory.GetAbsenceStaticDataCargos(filteredAbsences), 
                    AuditLogCategory.Avviksregistrering)
                    .Data(GetAuditLogDataMapForAbsence(absenceCargo, typeOfChange)));

                // A separate period audit entry is produced only for additions and updates.
                if (typeOfChange == TypeOfChange.Added || typeOfChange == TypeOfChange.Updated)
                {
                    GetOrgLevelDateFormat(absenceCargo.Virksomhetsnr);
                    logs.Add(_auditLogAbsencePeriodFactory.GetAbsencePeriodAudits(absenceCargo, typeOfChange));
                }
            }

            //LigningsKyss?
            if(ligningDataKeys.Count > 0)
            {
                // One combined entry for all ligning absences, built from the first absence's
                // fields. UpdatedBy falls back to an empty string.
                logs.Add(new AuditLogCargo(
                    ApplicationUser.UserGuid,
                    AuditEventType.Information,
                    AuditLogEventSentence.UpdateLigningEndringEvent,
                    AuditLogEventSentence.AddtedPositionEndringEvent,
                    ApplicationUser.Fullname,
                    filteredAbsences.First().UpdatedBy ?? "",
                    0,
                    filteredAbsences.First().LonnsartGuid.ToString(),
                    filteredAbsences.First().Basketinfo)
                    .Context(filteredAbsences.First().Virksomhetsnr)
                    .Data(ligningDataKeys));

                // This entry is non-empty only if filteredAbsences had items, so logs[0] is always
                // the summary entry. It also receives the ligning data.
                logs[0].Data(ligningDataKeys);
            }
            

            return logs;
        }

        [Log]
        private string GetInfoMessageForAbsenceSaveResult(List<AbsenceDateIntervalResult> intervalGuidKvp)
        {
            // Without any interval results, no message is produced and an empty string is
            // returned.
            if (intervalGuidKvp.Count < 1)
            {
                return "";
            }

            string result = "Følgende Avviksbrudd oppdaget:<br/><br/>";

            result += "<table class=\"table fane-body vikarosInfoMessages\"><tr><th>Ansatt</th><th>Violation</th><th>Dates</th><th>Comment</th></tr>";

            foreach (AbsenceDateIntervalResult res in intervalGuidKvp)
            {
                // Equal guids on both sides mean an absence with the same duration. Otherwise the
                // absence lies inside another absence's duration.
                var comment = res.FirstAvvikGuid == res.SecondAvvikGuid ? 
							"Avvik med samme varighet som annet avvik på ansatt." : "Avviket er innenfor varigheten til annet avvik på ansatt.";

				var violation = "<span class=\"text-danger\"><i class=\"fa fa-exclamation-triangle\"></i></span>";

				foreach(int v in res.AbsenceViolationCodes)
				{
					var dict = Dictionaries.GetDictionaryEntry.Get(ApplicationUser, "AbsenceViolationsKoder", v);
					var str = (String)dict.GetLocalizedKolonneVerdi("Kode");
					// Keeps the text after the first '.'. For example, "3. Overlap" becomes
					// "Overlap". When there is no '.', IndexOf gives -1 and the whole string is
					// kept.
					violation += ("&nbsp&nbsp" + str.Substring(str.IndexOf(".") + 1).Trim());
				}

				result += "<tr><td>" + Convert.ToString(res.EmployeeDisplayName ?? "") + "</td>" + 

							"<td>" + violation + "</td>" +

							"<td>" + Convert.ToDateTime(res.StartinnIntervall).ToString("dd.MM.yyyy") + " - " + 
							Convert.ToDateTime(res.SluttIntervall).ToString("dd.MM.yyyy") + "</td>" +

							"<td>" + comment + "</td></tr>";
            }

			result += "</table>";

			return result;
        }

        [Log]
        private void CheckIfMoreThanOneTreatmentDayWithinTheWeek(AnsattAvvikCargo addedSickLeave, List<AnsattAvvikCargo> absencesToCreate, int treatmentDayCode, SickLeaveSaveHelper helper)
        {
            // Only machine-generated absences with the temp absence code are checked.
            if (addedSickLeave.Kode != helper.ApplicationSettings.TempAbsenceCode || addedSickLeave.IsMaskineltPart155 == 0)
            {
                return;
            }

            // Exactly one matching treatment-day setting must be valid today, and treatmentDayCode
            // must be 1. A setting with no end date counts as valid through today.
            var orgSettingsForWeekIsTreatmentDays = helper
                .AbsenceCodeSettings.Where(ac => ac.IsBehandlingsdag == 1
                && treatmentDayCode == 1
                && ac.Virksomhetsnr == addedSickLeave.Virksomhetsnr
                && ac.GyldigFraTidspunkt <= DateTime.Today
                && DateTime.Today <= (ac.GyldigTilTidspunkt != null ? ac.GyldigTilTidspunkt.Value : DateTime.Today)).Count() == 1;

            if (!orgSettingsForWeekIsTreatmentDays)
            {
                return;
            }

            var hasCollectoveAgreementSettings = _ytelserDataAccess.HasMainSettingsForOrganisation(addedSickLeave.Virksomhetsnr);
            var isOrgWithTreatmentDays = _ytelserDataAccess.IsOrgHasTreatmentDays(
                new int[] { addedSickLeave.Virksomhetsnr }, DataAccessTransaction
            ).Length == 1;

             // Both the collective agreement main settings and treatment days must exist for the
             // organisation. Otherwise nothing is checked.
             if (!hasCollectoveAgreementSettings || !isOrgWithTreatmentDays)
            {
                return;
            }

            var periods = GetPeriods(
                addedSickLeave.FomDato, 
                addedSickLeave.TomDato, 
                addedSickLeave.Virksomhetsnr,
                helper.NeededAbsenceTypes
            );

            // Week key "0" is excluded. The check goes on only if some other week has a period
            // with the added absence's code.
            if (!periods.Weeks.Any(w => w.Key != "0"
                && w.Value.Periods.Any(p => p.Kode == addedSickLeave.Kode)))
            {
                return;
            }

            // Sorting by start date makes the pairs below come out in date order.
            absencesToCreate = absencesToCreate.OrderBy(f => f.FomDato).ToList();

            var sickLeavePelrimex = new List<string>();
            var existingTempAbsences = absencesToCreate.Where(t => t.Kode == helper.ApplicationSettings.TempAbsenceCode
                && t.Avviksguid != addedSickLeave.Avviksguid).ToList();

             foreach (var existingTempAbsence in existingTempAbsences)
            {
                // Each later-or-equal temp absence adds a pair, so the added absence's guid can
                // appear several times.
                if (addedSickLeave.FomDato <= existingTempAbsence.FomDato)
                {
                    sickLeavePelrimex.Add(addedSickLeave.Avviksguid);
                    sickLeavePelrimex.Add(existingTempAbsence.Avviksguid);
                }
            }

            if (!sickLeavePelrimex.Any())
            {
                return;
            }

            // The week is found by a period whose Id equals the joined guids. If none matches, the
            // default pair's null key ends up in the message.
            throw new MoreThanOneTreatmentDayWithinWeekOfPeriodException($"Flere enn en dato for behandling er satt innen uke {periods.Weeks.FirstOrDefault(d => d.Value.Periods.Any(p => p.Id == string.Join(";", sickLeavePelrimex))).Key}", sickLeavePelrimex);
        }

        [Log]
        public AbsenceSaveResult UpdateSickLeavesInListForPosition(List<PositionSickLeaveUpdateModel> sickLeavesToUpdate)
        {
            _performanceLogService.StartManual(nameof(UpdateSickLeavesInListForPosition));

            // Every step below shares this transaction and is rolled back together on any
            // exception.
            using (var t = DataAccessTransaction.GetTransaction())
            {
                try
                {
					_performanceLogService.StartManual("initAbsenceCodeSave");

					var saveResult = new AbsenceSaveResult();
                    var helper = InitAbsenceCodeSave(sickLeavesToUpdate);

                    _performanceLogService.EndManual();

					// Missing end dates are filled in before any processing reads them.
					if (sickLeavesToUpdate.Count > 0)
						ValidateSickLeaveEndDatesArePresent(sickLeavesToUpdate);

					if (!sickLeavesToUpdate.Any()) return saveResult;

					AnsattAvvikCargo firstSickLeaveCargo = sickLeavesToUpdate.First();
                    
					// The employee is validated once, using the first absence's employee and
					// employment numbers.
					if (!_ansattDataAccess.ValidateEmployee(ApplicationUser.VirksomhetsId, firstSickLeaveCargo.AnsattNr, firstSickLeaveCargo.AnsettelsesNr, t))
					{
						throw new Exception("Validation failed. Ask administration for help.");
					}

					// Because the list is non-empty, this is the last element. The copy is used
					// only if that element is null.
					AnsattAvvikCargo newestSickLeaveCargo = sickLeavesToUpdate.LastOrDefault() ?? new AnsattAvvikCargo(firstSickLeaveCargo);

                    _gpsRuleService.UpdateGPSRulesAccordingToSickLeaves(sickLeavesToUpdate, GpsTjenesteStatus.Aktiv);

                    _performanceLogService.StartManual("addInjuryOrdningFlag");
					_absenceDataAccess.addInjuryOrdningFlagToNewSickLeaves(sickLeavesToUpdate, t, ApplicationUser.UserGuid);
					_performanceLogService.EndManual();

					// Process single new sick leave
				    if (sickLeavesToUpdate.Count == 1 && sickLeavesToUpdate.First().Avviksguid.Length != 36)
				    {
                        // A guid of length 36 marks an already stored absence. Anything shorter is
                        // treated as new.
                        _performanceLogService.StartManual("ProcessSingleNewSickLeave");
                        ProcessSingleNewSickLeave(firstSickLeaveCargo, saveResult, helper, t);
                        CreateAbsenceStatistics(null, helper);
                        _performanceLogService.EndManual();

                        var editedSickLeave = sickLeavesToUpdate.First();
						// For a new absence the guid is shorter than 36, so originalSickLeave is
						// null here.
						var originalSickLeave = editedSickLeave.Avviksguid.Length == 36
							? GetSickLeaveByGuid(new Guid(editedSickLeave.Avviksguid), t)
							: null;

                        _auditLogStatisticUpdateDataFactory.AuditStatsForSingleAbsenceLogUpdate(
                           editedSickLeave,
                           originalSickLeave,
                           helper,
                           TypeOfChange.Updated,
                           ApplicationUser,
                           t,
                           DataAccessTransaction
						);
					}

					if (sickLeavesToUpdate.Count > 1 && sickLeavesToUpdate.First().Avviksguid.Length != 36)
					{
						_performanceLogService.StartManual("ProcessMultipleNewSickLeaves");
						saveResult = ProcessMultipleNewSickLeaves(newestSickLeaveCargo, saveResult, helper, t);
                        CreateAbsenceStatistics(null, helper, saveResult.DayCountOnlyForstNewSickLeaveCargo);
                        _performanceLogService.EndManual();
					}

					// Edits are processed only in SPECIFIED_INTERVAL mode. Other edit modes skip
					// all four branches.
					if (sickLeavesToUpdate.Count == 1 && sickLeavesToUpdate.First().Avviksguid.Length == 36 && sickLeavesToUpdate.First().EditMode == "SPECIFIED_INTERVAL")
                    {
                        _performanceLogService.StartManual("ProcessSingleEditedSickLeave");
                        ProcessEditedSickLeaveWithSpecifiedRange(firstSickLeaveCargo, saveResult, helper, t);
                        CreateAbsenceStatistics(null, helper);
                        _performanceLogService.EndManual();
						CreateAuditloElementForAnsattYtelsestyringBasketProcesses(saveResult.NextAnsattAvvikListCreated, saveResult.PreILOGafterFirstDelete);
					}

					if (sickLeavesToUpdate.Count > 1 && sickLeavesToUpdate.First().Avviksguid.Length == 36 && sickLeavesToUpdate.First().EditMode == "SPECIFIED_INTERVAL")
				    {
                        _performanceLogService.StartManual("ProcessMultipleEditedSickLeavesWithSpecifiedRange");
                        saveResult = ProcessEditedSickLeavesWithSpecifiedRangeList(newestSickLeaveCargo, saveResult, helper, t);
                        CreateAbsenceStatistics(null, helper, saveResult.DayCountOnlyForstNewSickLeaveCargo);
                        _performanceLogService.EndManual();
					}

					// The stored absence is re-read inside the transaction after processing, so it
					// reflects the changes above.
					var firstSickLeaveOriginal = sickLeavesToUpdate.First().Avviksguid.Length == 36
						? GetSickLeaveByGuid(new Guid(sickLeavesToUpdate.First().Avviksguid), t)
						: null;
					
					saveResult.AnsattYtelseBasket = _handleAnsattYtelseBasket.GetLonnOrdningBasketList(firstSickLeaveOriginal?.Basketinfo);

                    if (sickLeavesToUpdate.Count > 0)
                    {
                        _performanceLogService.StartManual("SetNewSickLeaveInfoMessages");
                        SetNewSickLeaveInfoMessages(sickLeavesToUpdate, saveResult, helper, t);
                        _performanceLogService.EndManual();
                    }

					if (sickLeavesToUpdate.First().Avviksguid.Length == 36)
					{
						_performanceLogService.StartManual("UpdateSickLeavesInListForPosition->UpdateAnsattYtelseBasket");
						// Only the first absence's basket is updated, and only for an existing
						// absence.
						UpdateAnsatYtelseBasket(
							GetSickLeaveByGuid(new Guid(sickLeavesToUpdate.First().Avviksguid), t), t, TypeOfChange.Updated
						);
						_performanceLogService.EndManual();
					}

					_performanceLogService.StartManual("UpdateSickLeavesInListForPosition->HandleOrganisationSettings");
					HandleOrganisationSettingsOnAbsenceChanges(newestSickLeaveCargo, t, helper);
					_performanceLogService.EndManual();

					_performanceLogService.StartManual("UpdateSickLeavesInListForPosition->AfterSaveSectionNoTransAction");
					AfterSaveSectionNoTransAction(newestSickLeaveCargo, saveResult);
					_performanceLogService.EndManual();

					_performanceLogService.StartManual("UpdateSickLeavesInListForPosition->CreateAuditloElementForSickLeaveUpdate");
					CreateAuditloElementForSickLeaveUpdate(new SickLeaveSection(sickLeavesToUpdate), ApplicationUser.UserGuid);
					_performanceLogService.EndManual();

					if (saveResult.InfoIntervalResults.Count > 0)
					{
						// The overlap table replaces any earlier general error message.
						saveResult.GeneralErrorMessage = GetInfoMessageForAbsenceSaveResult(saveResult.InfoIntervalResults);
					}

					// The commit happens before the pay recalculation, which runs outside the
					// transaction and is not rolled back on failure.
					t.Save();
					t.finishTransaction();

					if(saveResult.EditMode != 0) {
						// Uses the first absence's employee number, or 0 when it is null.
						_lonnDataAccess.UpdateLonnberegningResult(sickLeavesToUpdate.Select(i => i.AnsattNr ?? 0).FirstOrDefault());
					}

					return saveResult;
                }
                catch (Exception ex)
                {
                    // Rolls back before rethrowing so that no partial save is kept.
                    t.rollBack();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Runs inside the caller's transaction and never commits or rolls back itself. It also
        /// skips the employee validation, audit logging and pay recalculation done by the public
        /// overload.
        /// </summary>
        internal AbsenceSaveResult UpdateSickLeavesInListForPosition(
			List<PositionSickLeaveUpdateModel> sickLeavesToUpdate, ITransactionHelper transaction)
		{
			var saveResult = new AbsenceSaveResult();
			var helper = InitAbsenceCodeSave(sickLeavesToUpdate, transaction);

			if (sickLeavesToUpdate.Count > 0)
				ValidateSickLeaveEndDatesArePresent(sickLeavesToUpdate);

			if (!sickLeavesToUpdate.Any()) return saveResult;

			AnsattAvvikCargo firstSickLeaveCargo = sickLeavesToUpdate.First();
			var ansatt = _ansattDataAccess.GetAnsatt(firstSickLeaveCargo.AnsattNr, DataAccessTransaction);

            // Without an employment relationship, the result is returned with nothing saved.
            if (!hasEmploymentRelationship(sickLeavesToUpdate, ansatt, saveResult))
            {
                return saveResult;
            }

            AnsattAvvikCargo newestSickLeaveCargo = sickLeavesToUpdate.LastOrDefault() ?? new AnsattAvvikCargo(firstSickLeaveCargo);

			_gpsRuleService.UpdateGPSRulesAccordingToSickLeaves(sickLeavesToUpdate, GpsTjenesteStatus.Aktiv);
            _absenceDataAccess.addInjuryOrdningFlagToNewSickLeaves(sickLeavesToUpdate, DataAccessTransaction, ApplicationUser.UserGuid);

            // Process single new sick leave
			if (sickLeavesToUpdate.Count == 1 && sickLeavesToUpdate.First().Avviksguid.Length != 36)
			{
				ProcessSingleNewSickLeave(firstSickLeaveCargo, saveResult, helper);
                CreateAbsenceStatistics(null, helper);

                // In this overload, info messages are set only when VisKryss is on.
                if (sickLeavesToUpdate.Count > 0 && helper.ApplicationSettings.VisKryss)
                {
                    SetNewSickLeaveInfoMessages(sickLeavesToUpdate, saveResult, helper);
                }
			}

			if (sickLeavesToUpdate.Count > 1 && sickLeavesToUpdate.First().Avviksguid.Length != 36)
			{
				saveResult = ProcessMultipleNewSickLeaves(newestSickLeaveCargo, saveResult, helper);
                CreateAbsenceStatistics(null, helper, saveResult.DayCountOnlyForstNewSickLeaveCargo);

				if (sickLeavesToUpdate.Count > 0 && helper.ApplicationSettings.VisKryss)
				{
					SetNewSickLeaveInfoMessages(sickLeavesToUpdate, saveResult, helper);
				}
			}

			if (sickLeavesToUpdate.Count == 1 && sickLeavesToUpdate.First().Avviksguid.Length == 36 && sickLeavesToUpdate.First().EditMode == "SPECIFIED_INTERVAL")
            {
                ProcessEditedSickLeaveWithSpecifiedRange(firstSickLeaveCargo, saveResult, helper);
                CreateAbsenceStatistics(null, helper);
				CreateAuditloElementForAnsattYtelsestyringBasketProcesses(saveResult.NextAnsattAvvikListCreated, saveResult.PreILOGafterFirstDelete);
			}

			if (sickLeavesToUpdate.Count > 1 && sickLeavesToUpdate.First().Avviksguid.Length == 36 && sickLeavesToUpdate.First().EditMode == "SPECIFIED_INTERVAL")
            {
                saveResult = ProcessEditedSickLeavesWithSpecifiedRangeList(
                    newestSickLeaveCargo,
                    saveResult,
                    helper,
					transaction
				);

				CreateAuditloElementForAnsattYtelsestyringBasketProcesses(saveResult.NextAnsattAvvikListCreated, saveResult.PreILOGafterFirstDelete);

				CreateAbsenceStatistics(null, helper, saveResult.DayCountOnlyForstNewSickLeaveCargo);
            }

            var firstSickLeaveOriginal = sickLeavesToUpdate.First().Avviksguid.Length == 36
																		? GetSickLeaveByGuid(new Guid(sickLeavesToUpdate.First().Avviksguid))
																		: null;
            saveResult.AnsattYtelseBasket = _handleAnsattYtelseBasket.GetLonnOrdningBasketList(firstSickLeaveOriginal?.Basketinfo);
	
			if (sickLeavesToUpdate.First().Avviksguid.Length == 36)
				UpdateAnsatYtelseBasket(GetSickLeaveByGuid(new Guid(sickLeavesToUpdate.First().Avviksguid), transaction), TypeOfChange.Updated);

			HandleOrganisationSettingsOnAbsenceChanges(newestSickLeaveCargo, transaction, helper);
			AfterSaveSectionNoTransAction(newestSickLeaveCargo, saveResult);

			return saveResult;
		}

		[Log]
		private static void ValidateSickLeaveEndDatesArePresent(IEnumerable<PositionSickLeaveUpdateModel> sickLeaves)
		{
			try
			{
				foreach(var sl in sickLeaves)
				{
					// Some callers, e.g., pernr_templates currently set ToDate to null.
					sl.TomDato = (sl.TomDato == null || sl.TomDato == DateTime.MinValue || sl.TomDato == default) ?
									sl.FomDato : sl.TomDato;

					// Start time is used as the end time when the end time is missing.
					sl.TilDatoTid = (sl.TilDatoTid == null || sl.TilDatoTid == DateTime.MinValue || sl.TilDatoTid == default) ?
									sl.FomDatoTid: sl.TilDatoTid;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Mangle sluttdato på et avvik - Kari", ex);
			}
		}

		[Log]
		private static void ValidateSickLeaveEndDateIsPresent(AnsattAvvikCargo sickLeave)
		{
			try
			{
				// Same rule as the list version: a missing end date or time takes the start value.
				sickLeave.TomDato = (sickLeave.TomDato == null || sickLeave.TomDato == DateTime.MinValue || sickLeave.TomDato == default) ?
									sickLeave.FomDato : sickLeave.TomDato;

				sickLeave.TilDatoTid = (sickLeave.TilDatoTid == null || sickLeave.TilDatoTid == DateTime.MinValue || sickLeave.TilDatoTid == default) ?
									sickLeave.FomDatoTid : sickLeave.TilDatoTid;
			}
			catch (Exception ex)
			{
				throw new Exception("Mangle sluttdato på et avvik - Kari", ex);
			}
		}

		[Log]
		private void HandleEditSickLeavePlugin(AnsattAvvikCargo updatedCargo,
							   AnsattAvvikCargo originalCargo,
							   ITransactionHelper t)
		{
			try
			{
				// A new plugin row is created only when cleanOldPlugins reports a running process
				// for this absence.
				var isProcessRunning = _sysPluginDataAccess.cleanOldPlugins(t, updatedCargo.Avviksguid);

				if (isProcessRunning)
					createSysPlugin(updatedCargo, originalCargo);
			}
			catch (Exception ex) // uses transaction and should throw
			{
				throw new Exception("HandleEditSickLeavePlugin", ex);
			}
		}

		[Log]
		private void UpdateSingleSickLeave(AnsattAvvikCargo editedSickLeave,
							   AnsattAvvikCargo originalSickLeave,
							   SickLeaveSaveHelper helper,
							   ITransactionHelper t)
		{
			var internalTransaction = false;

			// When no transaction is passed, this method owns one and commits or rolls it back
			// itself. A passed transaction is left to the caller.
			if (t == null)
			{
				internalTransaction = true;
				t = DataAccessTransaction;
			}

			try
			{
				RecalculateAbsence(editedSickLeave, helper, originalSickLeave, t);

				var key = EnumConvert.ToCachedAssembly<TransactionKeys>(TransactionKeys.PluginConnector);
				// The plugin row tied to this transaction is removed once the recalculation has
				// run.
				if (t.contains(key))
				{
					_sysPluginDataAccess.deletePluginRad(t.get(key));
				}


				// The guid is uppercased before deleting the memos.
				_absenceDataAccess.DeleteLonnOrdningHistorikkMemos(originalSickLeave.Avviksguid.ToUpper());

				if (internalTransaction)
				{
					SaveChanges(true);
					t.finishTransaction();
				}
			}
			catch (Exception ex)
			{
				if (internalTransaction)
					t.rollBack();

				throw new Exception("UpdateSingleSickLeave, Editing new shit", ex);
			}
		}

         /// <summary>
         /// Exceptions are only logged at info level and are not rethrown, so callers cannot see a
         /// failed save.
         /// </summary>
         [Log]
        public void SaveNewSickLeaveWithoutValidation(AnsattAvvikCargo cargo) {
            try
            {
                var transaction = DataAccessTransaction;

                var ansattAvvik = _ansattDataAccess.GetAnsattAvvik(cargo.Avviksguid, transaction);

                AnsattAvvikCargo updatedSickLeave = (AnsattAvvikCargo)ansattAvvik.ClonePropertiesTo(cargo);

                var helper = InitAbsenceCodeSave(updatedSickLeave);

                helper.ReturnCargo = _absenceDataAccess.SaveNewLonnOrdningSickLeave(
                    helper.ReturnCargo,
                    helper.TransactionHelper
                );

                ProcesAfterSaveNewSickLeaveData(helper.ReturnCargo, helper);

                Logging.Info($"***** UPDATING LONNORDNING - SaveNewSickLeaveWithoutValidation *****");

                var key = EnumConvert.ToCachedAssembly(TransactionKeys.PluginConnector);

                // The plugin row tied to this transaction is removed once the new sick leave is
                // saved.
                if (transaction.contains(key))
                {
                    Logging.Info($" **** DELETING TRANSACTION PLUGIN ROW! ***");
                    _sysPluginDataAccess.deletePluginRad(transaction.get(key));
                }

                _absenceDataAccess.DeleteLonnOrdningHistorikkMemos(helper.ReturnCargo.Avviksguid.ToUpper());

                // Changes are saved only after the memos are deleted, so both happen in one save.
                SaveChanges(true);
            }
            catch (Exception e)
            {
                Logging.Info($"SaveNewSickLeaveWithoutValidation FAIL: "+ e.Message);
            }

        }
    }
}
