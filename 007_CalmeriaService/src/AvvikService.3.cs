using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SupportLibrary;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kabal;
using SupportLibrary.Logging;


namespace Calmeria.Service;


public partial class AvvikService : AbstractService
{
    /// <summary>
    /// Saves a new sick leave without running the sick leave validation.
    /// </summary>
    internal void SaveNewSickLeaveWithoutValidation(AnsattAvvikCargo cargo, SupportLibrary.Data.ITransactionHelper transaction)
    {
        SupportLib.DateTimeInterval sickInt = null;
        SupportLib.DateTimeInterval sickInt2;
        var ansatt = GetEmployee(cargo.Person_id, transaction);
        if (cargo.EndreDokument != null && cargo.EndreDokument?.Description != "")
        {
            //We create control document with status "Venter"
            SaveDocumentInControlModule(cargo, cargo.EndreDokument.Description, TypeOfChange.New);
        }
        List<AnsattAvvikCargo> sickleavesToCreate = new List<AnsattAvvikCargo>();
        AnsattAvvikCargo startCargo = (AnsattAvvikCargo)cargo.CopyingValuesToNew();
        AnsattAvvikCargo endCargo = (AnsattAvvikCargo)cargo.CopyingValuesToNew();

        //We need to check for lönesats. If it is not there it is Lönedokument otherwise its Lönesatsdokument
        bool isLønesats = false;
        if (sickleavesToCreate.Count == 1)
        {
            AvvikService service = new();
            isLønesats = service.ValidateForLønesatsDocument(GetEmployee(cargo.Person_id, transaction), maxDato);
        }

        //We create avvikdocument with status "Klar". The document is bound to a control document
        var activityType = ansatt.GetFravaerskode(cargo.ParametKode) is ICoreAbsenceCodes ? ActivityType.Absence : ActivityType.Wagecode;
        string desc = isLønesats ? LanguageHandler.Translate(3104, cargo.Language) : (activityType == ActivityType.Absence ? LanguageHandler.Translate(2497, cargo.Language) : LanguageHandler.Translate(3095, cargo.Language));
        if (cargo.AvvikStatusIntern == "301" && (cargo.MedisinskGrunnlag != null || cargo.MedisinskGrunnlag?.Description == ""))
        {
            foreach (var sickLeave in sickleavesToCreate)
            {
                AvvikDocumentHandler.CreateDocument(AvvikDocumentHandler.GetAvvikDocumentsForSickLeaveIdAndStatus(sickLeave.Id).OrderBy(x => x.CreatedDate).Last().OwnerDocument.Id, DateTime.Now.ConvertFromPluginTimezoneToUtc(), DocumentStatus.Ready, sickLeave.MedisinskGrunnlag.Description, desc, cargo.AnsattNr, cargo.SkyldesAnsattNr, sickLeave.Id);
            }
        }

        sickleavesToCreate.Add(startCargo);
        sickleavesToCreate.Add(endCargo);

        foreach (var sickleaveToCreate in sickleavesToCreate)
        {
            AnsattAvvikCargo gammelCargo = null;
            // Matches the first wage row whose end date falls inside the sick-leave interval. A
            // row that ends after the leave's Tom is not matched, and then nothing in this block
            // runs for that cargo.
            var aa = ansatt.Lonnsart.FirstOrDefault(la => la.Tom >= sickleaveToCreate.Fom && la.Tom <= sickleaveToCreate.Tom && la.Fom <= sickleaveToCreate.Tom);
            if (aa != null)
            {
                // From aa onward, this takes the row that is the last non-OFC wage row. That row
                // gets its end date moved below, and it may be aa itself.
                var lastLonnsrt = ansatt.Lonnsart.FirstOrDefault(la => la.Fom >= aa.Fom && la.Tom >= aa.Tom && IsLastNonOFCWageRow(ansatt.Lonnsart, la));
                //Contruct an avvikCargo to restore wage code
                gammelCargo = (AnsattAvvikCargo)sickleaveToCreate.Clone();
                // The restore cargo covers a single day, the day after the sick leave's Fom.
                gammelCargo.Fom = sickleaveToCreate.Fom.AddDays(1);
                gammelCargo.Tom = gammelCargo.Fom;

                // Worked example: for a leave from the 10th to the 14th, the row is cut to end on
                // the 14th when it is aa itself or starts on or after the 10th. When it started
                // earlier, it is cut to end on the 9th, the day before the leave.
                lastLonnsrt.Tom = lastLonnsrt == aa ? sickleaveToCreate.Tom : (lastLonnsrt.Fom >= sickleaveToCreate.Fom ? sickleaveToCreate.Tom : sickleaveToCreate.Fom.AddDays(-1));
                // The previous id is kept before the row's id is set to -1, so the row it replaces
                // can be removed and recorded once the save is done.
                var oldId = lastLonnsrt.Id;
                lastLonnsrt.Id = -1;

                // The wage row is saved on the position whose start-stop range contains the row's
                // new end date.
                AbsenceSaver.SaveLonnsart(ansatt.PersonalInfo.PosisjonCargoList.FirstOrDefault(pl => lastLonnsrt.Tom >= pl.StartTime && lastLonnsrt.Tom <= pl.StopTime).Id, lastLonnsrt, transaction);

                // Only a row that already existed (positive id) is removed and remembered on
                // gammelCargo for the later restore activation.
                if (oldId > 0)
                {
                    gammelCargo.LastLonnsart = oldId;
                    AbsenceSaver.RemoveLonnsart(transaction, oldId);
                }


                SupportLib.DateTimeInterval interval = new SupportLib.DateTimeInterval(sickleaveToCreate.Fom, sickleaveToCreate.Tom);
                DateTime[] extendedInterval = ExtendDatesWithNonFixeddays(interval, ansatt);
                sickInt = new SupportLib.DateTimeInterval(extendedInterval[0], extendedInterval[1]);
                // This walks forward from the day after the leave past plan days that qualify as
                // absence. Example: Tom is the 14th and the 15th and 16th qualify, so newDate
                // becomes the 17th.
                DateTime newDate = sickleaveToCreate.Tom.AddDays(1);
                while (ansatt.Arbeidsplanperioder.Any(p => p.Dato == newDate && p.QualifyAsAbsence))
                {
                    newDate = newDate.AddDays(1);
                }

                // A following working plan day is widened with non-fixed days in the same way as
                // the leave itself. Without such a day, the interval is just that one date.
                if (ansatt.Arbeidsplanperioder.Any(p => p.Dato == newDate && !p.QualifyAsAbsence))
                {
                    SupportLib.DateTimeInterval interval2 = new SupportLib.DateTimeInterval(newDate, newDate);
                    DateTime[] extendedInterval2 = ExtendDatesWithNonFixeddays(interval2, ansatt);
                    sickInt2 = new SupportLib.DateTimeInterval(extendedInterval2[0], extendedInterval2[1]);
                }
                else
                {
                    sickInt2 = new SupportLib.DateTimeInterval(newDate, newDate);
                }

                if (aa != lastLonnsrt)
                    RemoveLonnsart(aa.Id, transaction);

                //Refresh position
                int index2 = ansatt.Positions.FindIndex(p => p.Id == cargo.Position_id);
                var refPosition = ansatt.PosisjonCargoList.FirstOrDefault(p => p.Id == cargo.Position_id);
                var refPos = index2 < 0 ? PositionService.GetPosition(refPosition.Id, userInfo.UserName, "en") : ansatt.Positions[index2];
                var clonedCargo = cargo.Clone() as AnsattAvvikCargo;
                clonedCargo.Position_id = refPos.Id;
                // Changes are approved for the leave interval and for the day after it before the
                // approval change for the cloned cargo is created.
                ChangeManager.ApproveAllChangesForEmployee(ansatt.CommunityNumber.Value, sickInt);
                ChangeManager.ApproveAllChangesForEmployee(ansatt.CommunityNumber.Value, sickInt2);
                ChangeManager.CreateApproveChange(ansatt, clonedCargo, false, refPos, userInfo.UserName, this.currentFirmaNr, "sv-SE", true, transaction: transaction);
            }

            // gammelCargo is only set in the branch that also assigns sickInt, so the activation
            // uses the interval of the same cargo.
            if (gammelCargo != null && sickInt.Start != null)
            {
                SenesteAvvikActivationHandler.CreateAvvikActivation(primaryPos, gammelCargo.Id, cargo.Person_id,
                    sickInt.Start.Value, sickInt.Stop.Value);
            }
        }

        // The state is read at the latest stop time across all positions. The new DateTime built
        // from Ticks has Kind Unspecified.
        PositionStateCode pos1State1 = primaryPos.GetPositionStateCodeValue(new DateTime(ansatt.PersonalInfo.PosisjonCargoList.OrderBy(p => p.StopTime).Last().StopTime.Ticks));
        PositionStateCode pos2State2 = position2 != null ? position2.GetPositionStateCodeValue(new DateTime(ansatt.PersonalInfo.PosisjonCargoList.OrderBy(p => p.StopTime).Last().StopTime.Ticks)) : null;
        // The position state with the higher level is written. With no second position, the
        // primary one is used. When both levels are equal, neither branch runs and nothing is
        // saved.
        if (pos1State1 != null && (pos2State2 == null || pos1State1.GetCompanyPositionState().Level > pos2State2.GetCompanyPositionState().Level))
        {
            PositionState psNew = new PositionState(pos1State1.Name, Position_Services.NewCompanyPositionStateCargo(PositionStateObjectType.Position, pos1State1.Name, pos1State1.Level, pos1State1.CompanyPositionState.FirstHeadOrAssistantFirstHeadPositionDays, pos1State1.CompanyPositionState.TermOfNoticeInMonthsAccordingToTheAct, PositionStateObjectType.Employee));
            // When the save cargo already has every non-null field of the current state, the new
            // state is saved as is. Otherwise, each non-null field of the new state is filled from
            // the current state first.
            if (pos1State1.State.GetAllFieldsNotNull().Length == pos1State1.GetSavePositionStateCargo().GetAllFieldsNotNull().Length)
            {
                // The new state takes effect now and has an open-ended expiry.
                psNew.EffectiveDateTime = DateTime.Now;
                psNew.ExpirationDateTime = DateTimeExtensions.Presentation.Maxdate();
                psNew.Save();
            }
            else
            {
                foreach (var item in psNew.State.GetAllFieldsNotNull())
                {
                    psNew.State.SetField(item.Key, pos1State1.State.GetField(item.Key));
                }
                psNew.EffectiveDateTime = DateTime.Now;
                psNew.ExpirationDateTime = DateTimeExtensions.Presentation.Maxdate();
                psNew.Save();


            }
        }
        else if (pos1State1 != null && pos2State2 != null && pos1State1.GetCompanyPositionState().Level < pos2State2.GetCompanyPositionState().Level)
        {
            PositionState psNew = new PositionState(pos2State2.Name, Position_Services.NewCompanyPositionStateCargo(PositionStateObjectType.Position, pos2State2.Name, pos2State2.Level, pos2State2.CompanyPositionState.FirstHeadOrAssistantFirstHeadPositionDays, pos2State2.CompanyPositionState.TermOfNoticeInMonthsAccordingToTheAct, PositionStateObjectType.Employee));
            if (pos2State2.State.GetAllFieldsNotNull().Length == pos2State2.GetSavePositionStateCargo().GetAllFieldsNotNull().Length)
            {
                psNew.EffectiveDateTime = DateTime.Now;
                psNew.ExpirationDateTime = DateTimeExtensions.Presentation.Maxdate();
                psNew.Save();
            }
            else
            {
                foreach (var item in psNew.State.GetAllFieldsNotNull())
                {
                    psNew.State.SetField(item.Key, pos2State2.State.GetField(item.Key));
                }
                psNew.EffectiveDateTime = DateTime.Now;
                psNew.ExpirationDateTime = DateTimeExtensions.Presentation.Maxdate();
                psNew.Save();

            }

        }

    }

    /// <summary>
    /// Gets the first day that has changed.
    /// </summary>
    /// <param name="editedSickLeave">The edited sick leave.</param>
    /// <param name="originalSickLeave">The original sick leave.</param>
    /// <returns>System.DateTime.</returns>
    public DateTime GetFirstChangedDay(AnsattAvvikCargo editedSickLeave, AnsattAvvikCargo originalSickLeave)
    {
        int index1 = 0;
        while (editedSickLeave.Fom.AddDays(index1) == originalSickLeave.Fom.AddDays(index1))
        {
            index1 += 1;
        }
        return editedSickLeave.Fom.AddDays(index1);
    }

    /// <summary>
    /// Checks if the period of sicknes has days that have been approved by the control module
    /// </summary>
    /// <param name="sickLeave">The sick leave.</param>
    /// <param name="originalCargo"></param>
    /// <param name="editType">Type of the edit.</param>
    /// <param name="helper">The helper.</param>
    private void CheckIfSickLeaveHasApprovedDaysInInterval(AnsattAvvikCargo sickLeave, AnsattAvvikCargo originalCargo, TypeOfChange editType, SickLeaveSaveHelper helper)
    {
        var ansatt = helper.GetEmployee();

        SupportLib.DateTimeInterval extInterval = helper.GetExtendedInterval();
        // Only approvals are checked against days already approved; every other edit type passes
        // through unchanged.
        if (editType == TypeOfChange.Approval)
        {
            // Changes are ordered by date, with the newest id first within each date.
            var changes = helper.GetChanges().OrderBy(c => c.ForDate).ThenByDescending(c => c.Id);
            if (changes != null && changes.Count() >= 1)
            {
                ChangeManager_Data_Access_EF ca = new();
                foreach (ChangeCargo c in changes)
                {
                    if (c.Status == (int)ChangeStatus.Deleted)
                        continue;
                    // A date that has any non-deleted change created in the last two days is
                    // skipped. A change with no created date counts as created now, so it also
                    // skips the date.
                    DateTime twoDaysAgo = DateTime.Now.AddDays(-2);
                    if (changes.Where(s => s.Status != (int)ChangeStatus.Deleted).Any(s => s.ForDate == c.ForDate && (s.CreatedDate ?? DateTime.Now) >= twoDaysAgo))
                        continue;
                    var parentRowsOrderType = new Dictionary<long, string>();
                    ChangeCargoListSpecNew ccls = new ChangeCargoListSpecNew();
                    ccls.ForDateStart = c.ForDate;
                    ccls.ForDateEnd = c.ForDate;
                    ccls.Status = (int)ChangeStatus.New;
                    ModifyUserInfo mui = new ModifyUserInfo();
                    mui.CommunityNumber = c.CommunityNumber;
                    // Lists the pending (New) changes for that single date and community number.
                    var cl = ca.ChangeCargoList(ccls, modifyUserInfo: mui);
                    foreach (var change in cl)
                    {
                        ca.DeleteChange(change.Id);
                        ApplicationVariables av = new ApplicationVariables();
                        PayrollTimingsCalculator ptc = new PayrollTimingsCalculator();
                        long orderId = change.InitChange.RunningPosition.Id;
                        // The wage code is cached per change id. It is looked up in the employee's
                        // own wage rows first, then in the position's wage codes, and last from
                        // the change itself.
                        if (!parentRowsOrderType.ContainsKey(change.Id))
                        {
                            if (ansatt.Lonnsart != null && ansatt.Lonnsart.Any(l => l.Id == change.ParentRowId))
                                parentRowsOrderType[change.Id] = ansatt.Lonnsart.FirstOrDefault(l => l.Id == change.ParentRowId).Lonnsart;
                            else
                            {
                                try
                                {
                                    PositionHandler ph = new PositionHandler();
                                    if (ph.GetWagecodes(ansatt.PersonalInfo, av, orderId, DateTime.Now, DateTime.Now)?.Exists(l => l.Id == change.ParentRowId) ?? false)
                                        parentRowsOrderType[change.Id] = ph.GetWagecodes(ansatt.PersonalInfo, av, orderId, DateTime.Now, DateTime.Now).FirstOrDefault(l => l.Id == change.ParentRowId).Lonnsart;
                                    else
                                        parentRowsOrderType[change.Id] = ptc.GetWagecodeOfChange(change);
                                }
                                catch (Exception ex1)
                                {
                                    ApplicationLogging.LogException(ex1, System.Reflection.MethodBase.GetCurrentMethod());
                                    parentRowsOrderType[change.Id] = ptc.GetWagecodeOfChange(change);
                                }
                            }
                        }

                        // A change on a truncation wage code never blocks the sick leave.
                        if (LonnsartHandler.IsTruncationWagecode(parentRowsOrderType[change.Id], orderId))
                            continue;
                        WorkPlanPeriodCargoListSpecDateRange filter = new WorkPlanPeriodCargoListSpecDateRange();
                        filter.comm_nr = c.CommunityNumber;
                        filter.DateStart = extInterval.Start;
                        filter.DateEnd = extInterval.Stop;
                        filter.IncludeDeleted = false;
                        filter.ActivationStatus = (int)WorkPlanPeriodActivationStatus.Saved;
                        // Only saved, non-deleted plan periods inside the extended interval are
                        // considered, and only on orders the user may register absence for.
                        filter.WithOrderRelation = AccessHandler.OrderPelrimex(userInfo.Ident_str, ActivationModes.AbsenceRegistration, new List<long> { change.InitChange.RunningPosition.Id });
                        ModifyUserInfo m = new ModifyUserInfo();
                        m.version = change.Version;
                        var workPlanPeriods = ca.CustomListSpecialized<WorkPlanPeriodCargo, WorkPlanPeriodCargoListSpecDateRange>(filter, modifyUserInfo: m);
                        workPlanPeriods = workPlanPeriods.Where(s => s.OrderList.Contains(change.InitChange.RunningPosition.Id)).ToList();
                        // The change is also skipped when a plan period's header row for this
                        // order carries a truncation wage code.
                        if (workPlanPeriods.Exists(l => LonnsartHandler.IsTruncationWagecode(LonnsartHandler.GetWagecode(ansatt.Lonnsart.FirstOrDefault(w => w.Id == l.HeaderRefList[change.InitChange.RunningPosition.Id]).Lonnsart, change.InitChange.RunningPosition.Id), orderId)))
                            continue;
                        else if (parentRowsOrderType != null && parentRowsOrderType.ContainsKey(c.Id) && string.Equals(parentRowsOrderType[c.Id], "AVGO", StringComparison.OrdinalIgnoreCase))
                            continue;
                        else
                        {
                            // Any change that is still left stops the save with a message naming
                            // the date. The attestation absence-day wage code gets its own
                            // message.
                            var wagecode = ptc.GetWagecodeOfChange(change);
                            if (wagecode == AppVars.systemConfiguration?.AbsenceAttestationSettingsCargo?.WagecodeForAttestationAbsenceDay)
                                throw GenericError.OtherExceptionCheck(string.Format(LanguageHandler.Translate(3300, sickLeave.Language), c.ForDate));
                            if (helper.IsNotTsAbsence(change.Type, change.ParentRowId ?? long.MinValue, c.ForDate))
                            throw GenericError.OtherExceptionCheck(string.Format(LanguageHandler.Translate(3466, sickLeave.Language), c.ForDate));
                            else
                                throw GenericError.OtherExceptionCheck(string.Format(LanguageHandler.Translate(3467, "en-US"), c.ForDate));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Validates the sick leave entry.
    /// </summary>
    /// <param name="editedCargo">The sick leave.</param>
    /// <param name="editType">Type of the edit.</param>
    /// <param name="helper"></param>
    /// <param name="sickLeavesToCreate"></param>
    /// <param name="originalCargo"></param>
    /// <exception cref="GenericException">
    /// </exception>
    private void ValidateSickLeaveEntry(AnsattAvvikCargo editedCargo, TypeOfChange editType, SickLeaveSaveHelper helper, List<AnsattAvvikCargo> sickLeavesToCreate, ITransactionHelper t, AnsattAvvikCargo? originalCargo = null)
    {
        if (editType == TypeOfChange.Approval)
        {
            CheckIfSickLeaveHasApprovedDaysInInterval(editedCargo, originalCargo, editType, helper);
        }
        ValidateSickLeaveCargo(editedCargo, editType == TypeOfChange.New, helper);
    }

    /// <summary>
    /// Validates the sick leave.
    /// </summary>
    /// <param name="editedCargo">The sick leave.</param>
    /// <param name="editType">Type of the edit.</param>
    /// <param name="helper"></param>
    /// <param name="sickLeavesToCreate"></param>
    /// <param name="originalCargo"></param>
    /// <exception cref="GenericException"></exception>
    public void ValidateSickLeave(AnsattAvvikCargo editedCargo, TypeOfChange editType, SickLeaveSaveHelper helper, List<AnsattAvvikCargo> sickLeavesToCreate, AnsattAvvikCargo? originalCargo = null)
    {
        using (new Calmeria.DApp.Tools.CalmeriaTimingLogCallTracker("ValidateSickLeave:ValidateSickLeaveEntry", "AvvikService"))
        {
            ValidateSickLeaveEntry(editedCargo, editType, helper, sickLeavesToCreate, null, originalCargo);
        }
    }

    /// <summary>
    /// Validates the sick leave cargo.
    /// </summary>
    /// <param name="sickLeave">The sick leave.</param>
    /// <param name="newSickLeave">if set to <c>true</c> [new sick leave].</param>
    /// <param name="helper"></param>
    /// <param name="oldSickLeave"></param>
    /// <exception cref="GenericException"></exception>
    private void ValidateSickLeaveCargo(AnsattAvvikCargo sickLeave, bool newSickLeave, SickLeaveSaveHelper helper, AnsattAvvikCargo? oldSickLeave = null)
    {
        if (sickLeave.OvertiMinutter.HasValue)
        {
            var employee = helper.GetEmployee();
            employee.PersonalInfo.TidligereAvvik = employee.TidligereAvvik;
            if (sickLeave.AnsattAvvikstype == AvvikService.AbsenceCodeQuarterOfAnHourSickNotification)
            {
                var position = employee.PosisjonCargoList.FirstOrDefault(p => p.PositionsId == sickLeave.CurrentEmployeeOrLongTermPosition);
                var stateInOrder = position.PositionStateCargoList.GetWageCodeChecks();
                // Minutes must be whole quarter hours: 45 passes, 50 fails.
                if (sickLeave.OvertiMinutter % 15 != 0)
                {
                    throw GenericError.OtherExceptionCheck(LanguageHandler.Translate(3134, sickLeave.Language));
                }
                // Returning here skips every later check in this method, including period lock,
                // licence, date and minute checks.
                if (stateInOrder == null)
                {
                    return;
                }
                var registerType = LonnsartHandler.GetRegisterType(helper.GetEmployeeAttributes(), stateInOrder.RappKode.Value);
                var maxMinutes = EmployeeHelper.GetAbsenceMinutesForParting(employee, sickLeave, out int minutesTaken);
                // Only register type 4 is limited, and only when maxMinutes is not negative.
                // Example: max 120 and a request of 135 gives -15 and throws.
                if (registerType == 4 && maxMinutes >= 0 && (maxMinutes - sickLeave.OvertiMinutter) < 0)
                {
                    throw GenericError.OtherExceptionCheck(string.Format(LanguageHandler.Translate(3129, sickLeave.Language), LanguageHandler.TranslateTimeFormat(sickLeave.Language, maxMinutes), LanguageHandler.TranslateTimeFormat(sickLeave.Language, minutesTaken)));
                }
            }
            else if (sickLeave.AnsattAvvikstype == QuarterOfAnHourAbsenceCode)
            {
                var absenceCode = helper.GetEmployee().NewVersionOfAbsenceCodes.FirstOrDefault(f => f.Id == sickLeave.AnsattAvvikstype);
                if (absenceCode != null)
                {
                    // Minutes must be a multiple of the code's offset value. With an offset of 30,
                    // 60 passes and 40 leaves 10 and throws.
                    var mod = (decimal)sickLeave.OvertiMinutter % absenceCode.IosOffsetValue;
                    if (mod != 0)
                    {
                        throw GenericError.OtherExceptionCheck(string.Format(LanguageHandler.Translate(3150, sickLeave.Language), LanguageHandler.TranslateTimeFormat(sickLeave.Language, (long)absenceCode.IosOffsetValue)));
                    }
                }
            }
        }
        // These codes must start at least two days ahead, compared by date. Today plus one day
        // fails, and today plus two passes.
        if ((sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag || sickLeave.AnsattAvvikstype == "VOSTAD_MUS") && sickLeave.Fom < DateTime.Now.AddDays(2).Date)
        {
            throw GenericError.OtherExceptionCheck(LanguageHandler.Translate(708, sickLeave.Language));
        }
        if (helper.GetEmployee().CompanySubPost is CompanySubPost cs)
        {
            // An unpaid-day code is rejected when the company reports automatically anywhere in
            // the absence interval.
            if (sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag && cs.CheckIfCompanyHasAutomaticReportingInAbsenceInterval(cs.CompanyCode.ToString(), sickLeave.Fom, sickLeave.Tom, false))
            {
                throw GenericError.OtherExceptionCheck(LanguageHandler.Translate(3290, sickLeave.Language));
            }
        }
        // Text counts as a remark only when it is non-empty and does not contain translation 708
        // in either English or Swedish.
        var hasRemark = sickLeave.AvvikText != null && sickLeave.AvvikText != "" && !sickLeave.AvvikText.Contains(LanguageHandler.Translate(708, "en-US")) && !sickLeave.AvvikText.Contains(LanguageHandler.Translate(708, "sv-SE"));
        // Status 423, and status 422 with the VOSTAD_MUS code, need such a remark.
        if ((sickLeave.AvvikStatusIntern == "423" || (sickLeave.AvvikStatusIntern == "422" && sickLeave.AnsattAvvikstype == "VOSTAD_MUS")) && !hasRemark)
        {
            throw GenericError.OtherExceptionCheck(LanguageHandler.Translate(3215, sickLeave.Language));
        }
        // Partial-illness codes skip the month-period check. For all other codes, a month period
        // with status 1 or 2 blocks the save.
        if (!helper.GetEmployee().GetFravaerskode(sickLeave.ParametKode).IsPartialIllnessCode)
        {
            using var ctx = ConnectionManager.GetConnection();
            var monthPeriod = GetMonthPeriod(sickLeave, ctx);
            if (monthPeriod != null && (monthPeriod.Status == "1" || monthPeriod.Status == "2"))
            {
                throw GenericError.MonthPeriodHandling(LanguageHandler.Translate(3100, sickLeave.Language));
            }
        }
        // A licence result other than OK stops the save, whatever the input is.
        if (nSurvey.GetLicenseResult().ReturnType != LicensingMessageReturnType.OK)
        {
            throw GenericError.AuthorizationFailed(LanguageHandler.Translate(711, sickLeave.Language));
        }
        // Fom after Tom is rejected on the date part alone, so the time of day does not matter.
        if (sickLeave.Fom.Date > sickLeave.Tom.Date || sickLeave.Fom.Date == null || sickLeave.Tom.Date == null)
        {
            throw GenericError.InvalidInput(LanguageHandler.Translate(546, sickLeave.Language));
        }
        if (sickLeave.OvertiMinutter == null)
        {
            throw GenericError.ArgumentNull(LanguageHandler.Translate(549, sickLeave.Language));
        }
        // Null minutes and zero minutes give separate messages. Negative values are not caught
        // here.
        if (sickLeave.OvertiMinutter == 0)
        {
            throw GenericError.ArgumentNull(LanguageHandler.Translate(803, sickLeave.Language));
        }
        // The upper limit comes from the system configuration. If the setting is missing, the
        // lifted comparison is false and no upper limit applies.
        if (sickLeave.OvertiMinutter > AppVars.systemConfiguration?.absenceCloseToHourInMinutes)
        {
            throw GenericError.InvalidInput(string.Format(LanguageHandler.Translate(3046, sickLeave.Language), ((decimal)AppVars.systemConfiguration?.absenceCloseToHourInMinutes).DisplayTimeToString(TimeFormatType.HHmmppGfs, TimeFormatDefaultLanguage.Swedish)));
        }
        if (sickLeave.AnsattAvvikstype == null)
        {
            throw GenericError.ArgumentNull(LanguageHandler.Translate(551, sickLeave.Language));
        }
        // Codes under the severity-degree parent are only accepted when the leave is marked as
        // ended (AvsluttAvvik true).
        if (AbsenceCodeIDConst.GetAbsenceCodeParentId(sickLeave.AnsattAvvikstype) == AbsenceCodeIDConst.NewSeverityDegreeParentId && (!sickLeave.AvsluttAvvik.HasValue || !sickLeave.AvsluttAvvik.Value))
        {
            throw GenericError.InvalidInput(LanguageHandler.Translate(3246, sickLeave.Language));
        }
        // Unpaid-day codes must stay inside the configured minimum and maximum minutes.
        if (sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag && (sickLeave.OvertiMinutter < MinimumAbsenceMinutesOnVakostadIkkeFastbetaldDag || sickLeave.OvertiMinutter > MaximumtAbsenceMinutesOnVakostadIkkeFastbetaldDag))
        {
            throw GenericError.InvalidInput(String.Format(LanguageHandler.Translate(3045, sickLeave.Language), 8));
        }
        // For vacation-without-pay categories, a repeat insert is blocked while the last one is
        // still within the alert time span.
        if (sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag && PayrollTimingsCalculator.TryGetSystemConfigurationAbsenceCodeCategory(sickLeave.AnsattAvvikstype, out int? category) && (category == (int)AbsenceCategory.VacationWithoutPayDaysUnadjusted || category == (int)AbsenceCategory.VacationWithoutPayDaysAdjusted))
        {
            var activationType = category == (int)AbsenceCategory.VacationWithoutPayDaysUnadjusted ? ActivationModes.AbsenceWithoutWorkRegistration : ActivationModes.AdjustedAbsenceWithoutWorkRegistration;
            var lastVacationWithoutPayDay = AbsenceService.GetLastVacationWithoutPayDayInsert(helper.GetEmployee().CommunityNumber.Value, sickLeave.Fom, activationType);
            if (lastVacationWithoutPayDay != null)
            {
                if (lastVacationWithoutPayDay.ServerCreatedDate > (DateTime.Now - VacationWithoutPayAlertTimeSpan))
                {
                    throw GenericError.MaxLimitReached(string.Format(LanguageHandler.Translate(3292, sickLeave.Language), VacationWithoutPayAlertTimeSpan.TotalDays));
                }
            }
        }
    }

    /// <summary>
    /// Creates the sick leaves for models in list.
    /// </summary>
    /// <param name="sickLeavesToCreate">The sick leaves to create.</param>
    /// <param name="helper"></param>
    /// <returns>Calmeria.Cargo.AnsattAvvikCargo.</returns>
    /// <exception cref="GenericException"></exception>
    private AbsenceSaveResult CreateSickLeavesForModelsInList(List<AnsattAvvikCargo> sickLeavesToCreate, SickLeaveSaveHelper helper, SupportLibrary.Data.ITransactionHelper t)
    {
        var firstAvvik = sickLeavesToCreate.FirstOrDefault();
        var ansatt = helper.GetEmployee();
        var originalSickleaveId = helper.GetOriginalSickLeave()?.Id ?? 0;
        // The overlap check runs only when there is no pending absence model. Passing the original
        // id keeps an edited leave from being counted against itself.
        if (firstAvvik != null && helper.PendingAbsenceModel == null)
        {
            ValidateSickLeaveOverlap(firstAvvik, originalSickleaveId);
        }
        var firstIntervalchangeNumber = new List<long>();
        // Finds existing leaves that overlap the first requested interval. Their change pelrimex are
        // collected before saving, so the background notification gets them afterwards.
        var absenceCargosOnOriginalInterval = helper.GetSickLeaves()?.Where(x => x.Fom <= firstAvvik?.Tom && x.Tom >= firstAvvik?.Fom).ToList();
        if (absenceCargosOnOriginalInterval?.IsFilledWithAny() == true)
        {
            var isParent = ansatt.GetFravaerskode(absenceCargosOnOriginalInterval.FirstOrDefault().ParametKode)?.IsParent;
            var activityType = isParent == true ? ActivityType.Absence : ActivityType.Wagecode;
            var changes = AbsenceSaver.GetChange(ansatt.EmployeeNumber, firstAvvik.Fom.Date, ansatt, firstAvvik.Tom.Date, AlwaysApprovalModesConst.WithUniEconomy(), primaryPos.PositionsId, activityType);
            firstIntervalchangeNumber.AddRange(changes.Select(c => c.Id));
        }
        var sickLeaveResult = new List<AbsenceSaveResult?>();
        // Times are converted to UTC for saving and converted back on the results before the
        // results are returned.
        ConvertTimesFromPluginTimeZoneToUtc(sickLeavesToCreate);
        using var tH = ConnectionManager.CreateTransaction();
        try
        {
            int i = 0;
            var position = ansatt.GetOrganisationEmployeePositionsInValidOrder().FirstOrDefault(p => p.PositionsId == sickLeavesToCreate.FirstOrDefault().Position_id);
            position.RunningPosition.AvState.ModifiedDate = null;
            position.ToCargo().Save(firstAvvik.Fom.ConvertFromPluginTimezoneToUtc(), transaction: t);
            // Salaries for the day stay disabled for the whole save loop and are enabled again
            // only if the loop completes.
            ansatt.DisableSalariesForDay = true;
            foreach (var cargo in sickLeavesToCreate)
            {
                // Before every save after the first, the attribute flag is set and the process
                // action cache is cleared.
                if (i > 0)
                {
                    ansatt.HasNoEmployeeAttributes = true;
                    ProcessActionCommands.ClearProcessActionCache();
                }
                sickLeaveResult.Add(SaveEmployeeAbsence(cargo, new EmployeeAbsence(ansatt, cargo, primaryPos), t));
                i++;
            }
            ansatt.DisableSalariesForDay = false;
            tH.Commit();
        }
        catch (Exception e)
        {
            // An optimistic-lock error becomes a Locked error. Every other failure becomes
            // PersistingFailed with a translated message.
            if (GenericError.IsErrorType<GenericError>(e) && e is GenericError ge && ge.CargoError.ToString() == GenericError.EnumErrors.OPT_LOCKED.ToString())
            {
                throw GenericError.Locked(GetExceptionMessageWithTranslation(e));
            }
            throw GenericError.PersistingFailed(GetExceptionMessageWithTranslation(e));
        }
        // The notification is launched in the background only after the commit has succeeded.
        _ = new BGWorkers().Launch(this, new BGWorker<int?>(nameof(AbsenceNotificationHandler.HandleAbsenceNotification_ThreadSafe), userInfo.LanguageCode, null, firstIntervalchangeNumber));
        // Ordering by latest Fom first means the failure that is reported is the failed result
        // that starts latest.
        var sickLeaveResultOrdered = sickLeaveResult.OrderByDescending(s => s.Cargo.Fom).ToList();
        ConvertTimesFromUtcToPluginTimeZone(sickLeaveResultOrdered);
        var fail = sickLeaveResultOrdered.FirstOrDefault(x => !x.Success);
        if (fail != null)
        {
            throw new GenericException("AvvikService.cs" + LineNr.Get() + ": " + fail.Error.GetType(), fail.Error.Message, fail.Error.ErrorTableId, fail.Error.LangCode, fail.Error.ErrorTime, fail.Error.InnerException);
        }
        // Returns the first result in input order, not from the ordered list.
        return sickLeaveResult[0];
    }

    /// <summary>
    /// Gets the exception message with translation.
    /// </summary>
    /// <param name="ex">The ex.</param>
    /// <returns>System.String.</returns>
    private string GetExceptionMessageWithTranslation(Exception ex)
    {
        try
        {
            // If translating the message fails, the raw exception message is returned instead.
            nExceptionMessage.ExceptionMessage exceptionMessage = new nExceptionMessage.ExceptionMessage(ex, this.userInfo.LanguageCode);
            return exceptionMessage.GetMessage();
        }
        catch (Exception e)
        {
            return ex.Message;
        }
    }

    /// <summary>
    /// Validates the and split potential sick leaves by position state.
    /// </summary>
    /// <param name="intervals">The intervals.</param>
    /// <param name="sickLeave">The sick leave.</param>
    /// <param name="positionId"></param>
    /// <param name="failedSickLeaves"></param>
    /// <returns>System.Collections.Generic.List&lt;Calmeria.Cargo.AnsattAvvikCargo&gt;.</returns>
    /// <exception cref="GenericException"></exception>
    private List<AnsattAvvikCargo> ValidateAndSplitPotentialSickLeavesByPositionState(List<SupportLib.DateTimeInterval> intervals, AnsattAvvikCargo sickLeave, SickLeaveSaveHelper helper, long positionId, out List<AbsenceDateIntervalResult> failedSickLeaves)
    {
        failedSickLeaves = new List<AbsenceDateIntervalResult>();
        var ansatt = helper.GetEmployee();

        int tillagringsId = sickLeave.CurrentEmployeeOrLongTermPosition;
        if (positionId != 0)
        {
            tillagringsId = sickLeave.CurrentEmployeeOrLongTermPosition;
        }

        List<AnsattAvvikCargo> sickLeaves = new List<AnsattAvvikCargo>();
        foreach (var interval in intervals)
        {
            // Each interval gets its own cargo, and fields are copied one by one. Anything not
            // listed keeps its default value, including Id.
            AnsattAvvikCargo clonedSickLeave = new AnsattAvvikCargo();
            // For unpaid-day codes this writes the flag onto the source sick leave itself, so each
            // later interval and the caller see the new value.
            if (sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag || sickLeave.AnsattAvvikstype == "VOSTAD_MUS")
            {
                sickLeave.StillingIkkeAktiv = !AccessHandler.CheckIfAbsenceUnPaidCode("GetEmployee", sickLeave.Person_id, sickLeave, userInfo.intTimezone);
            }
            clonedSickLeave.StillingIkkeAktiv = sickLeave.StillingIkkeAktiv;
            clonedSickLeave.EndreDokument = sickLeave.EndreDokument;
            clonedSickLeave.AnsattAvvikstype = sickLeave.AnsattAvvikstype;
            clonedSickLeave.AvvikState = sickLeave.AvvikState;
            clonedSickLeave.AvvikText = sickLeave.AvvikText;
            clonedSickLeave.OvertiMinutter = sickLeave.OvertiMinutter;
            clonedSickLeave.Person_id = sickLeave.Person_id;
            clonedSickLeave.Position_id = tillagringsId;
            clonedSickLeave.LeggTilArbeidsplan = sickLeave.LeggTilArbeidsplan;
            clonedSickLeave.Fom = interval.Start.Value;
            clonedSickLeave.Tom = interval.Stop.Value;
            clonedSickLeave.sMedOvertidArbeidsplan = sickLeave.sMedOvertidArbeidsplan;
            clonedSickLeave.AutomaticRegWanted = sickLeave.AutomaticRegWanted;
            clonedSickLeave.AvsluttArbeidsplan = sickLeave.AvsluttArbeidsplan;
            clonedSickLeave.Comment = sickLeave.Comment;
            clonedSickLeave.GodkjentMinutter = sickLeave.GodkjentMinutter;
            clonedSickLeave.ParametKode = sickLeave.ParametKode;
            clonedSickLeave.AutomatiskRegistrering = sickLeave.AutomatiskRegistrering;
            clonedSickLeave.isNAPWageCode = sickLeave.isNAPWageCode;
            clonedSickLeave.SkyldesAnsattNr = sickLeave.SkyldesAnsattNr;
            clonedSickLeave.AvsluttAvvik = sickLeave.AvsluttAvvik;
            clonedSickLeave.AvvikStatusIntern = sickLeave.AvvikStatusIntern;
            // A percentage is set only for partial-illness codes. It is worked out from the
            // minutes and the employee.
            clonedSickLeave.StillingsandelProsent = ansatt.GetFravaerskode(sickLeave.ParametKode).IsPartialIllnessCode ? ((decimal)sickLeave.OvertiMinutter).ConvertMinutesToPercentage(ansatt).ToString() : null;
            clonedSickLeave.MedisinskGrunnlag = sickLeave.MedisinskGrunnlag;

            // An interval that breaks the minimum or maximum limit goes to the failed list instead
            // of the result. Nothing is thrown.
            var hourAlertResult = nMinAndMaxAbsence.WageAndAbsenceProc.CheckIfPositionStateExceedsAbsenceLimit(clonedSickLeave);
            if (hourAlertResult.ExceedsMax || hourAlertResult.ExceedsMin)
            {
                AddSickLeaveFailureResult(failedSickLeaves, clonedSickLeave);
            }
            else
            {
                sickLeaves.Add(clonedSickLeave);
            }
        }
        return sickLeaves;
    }

    /// <summary>
    /// Validates the sickleave dates for positions multiple.
    /// </summary>
    /// <param name="employee">The employee.</param>
    /// <param name="absenceCargos">The absence cargos.</param>
    /// <exception cref="InvalidOperationException">
    /// The validation period overlaps with employment/s.
    /// or
    /// The sick leave / sick leaves overlap with some other employment/s.
    /// </exception>
    private void ValidateSickleaveDatesForPositionsMultiple(EmployeeCargo employee, List<AnsattAvvikCargo> absenceCargos)
    {
        // The whole validation period must contain employment before each cargo is checked for an
        // earlier registration.
        var validPricampPeriod = GetValidPricampPeriod(absenceCargos);
        if (!PeriodHasEmployment(validPricampPeriod, employee.EmployeeNumber))
        {
            throw new InvalidOperationException(LanguageHandler.Translate(3215, TranslationLanguage.SE));
        }

        foreach (var absenceCargo in absenceCargos)
        {
            // Any cargo that matches an existing earlier absence stops the whole validation.
            if (PeriodHasSickLeaveAlreadyAdded<AnsattAvvikCargo>(employee.TidligereAvvik, absenceCargo))
            {
                throw new InvalidOperationException(LanguageHandler.Translate(3306, TranslationLanguage.SE));
            }
        }
    }

    /// <summary>
    /// Splits multiple sick leaves based on position boundaries.
    /// </summary>
    /// <param name="sickLeaves">The sick leaves.</param>
    /// <param name="employee">The employee.</param>
    /// <param name="failedSickLeaves">The failed sick leaves.</param>
    /// <returns>
    /// List&lt;AnsattAvvikCargo&gt;.
    /// </returns>
    /// <exception cref="InvalidOperationException">The sick leave / sick leaves overlap with some other employment/s.</exception>
    private static List<AnsattAvvikCargo> SplitMultipleSickLeavesBasedOnPositionBoundaries(List<AnsattAvvikCargo> sickLeaves, EmployeeCargo employee, out List<AbsenceDateIntervalResult> failedSickLeaves)
    {
        List<AnsattAvvikCargo> result = new List<AnsattAvvikCargo>();
        failedSickLeaves = new List<AbsenceDateIntervalResult>();

        foreach (var sickLeave in sickLeaves)
        {
            List<SupportLib.DateTimeInterval> intervals = new List<SupportLib.DateTimeInterval>();
            int? currentPositionPostsId = employee.PosisjonCargoList.FirstOrDefault(p => p.PositionsId == sickLeave.CurrentEmployeeOrLongTermPosition)?.PostsId;
            int? currentPositionLocationElementId = employee.PosisjonCargoList.FirstOrDefault(p => p.PositionsId == sickLeave.CurrentEmployeeOrLongTermPosition)?.Location?.Stedelement_id;
            var currentPositionForCurrentSickLeave = employee.PosisjonCargoList.FirstOrDefault(p => p.PositionsId == sickLeave.CurrentEmployeeOrLongTermPosition && p.StartTime.Date <= sickLeave.Tom && p.StopTime.Date >= sickLeave.Fom);

            // Construct intervals where:
            // 1. the intervals are within the current postId
            // 2. the intervals are within the current location
            var intervalGroupsBasedOnPostChanges = EmployeeHelper.GetNonOverlappingIntervalsGroupedBasedOnNonMatchingParentId(sickLeave.Fom, sickLeave.Tom, employee, p => p.PostsId);
            // Keeps only the interval group of the current post. The result is null when no group
            // matches.
            var filteredIntervalGroupsBasedOnPostChanges = intervalGroupsBasedOnPostChanges.Where(p => p.Key == currentPositionPostsId).Select(c => c.Value.OrderBy(a => a.Start).ToList()).FirstOrDefault();
            var intervalGroupsBasedOnLocationChanges = EmployeeHelper.GetNonOverlappingIntervalsGroupedBasedOnNonMatchingParentId(sickLeave.Fom, sickLeave.Tom, employee, p => p.Location?.Stedelement_id);
            // The same filtering is done for location changes, keyed by location element id.
            var filteredIntervalGroupsBasedOnLocationChanges = intervalGroupsBasedOnLocationChanges.Where(p => p.Key == currentPositionLocationElementId).Select(c => c.Value.OrderBy(a => a.Start).ToList()).FirstOrDefault();

            bool overlapsWithOtherEmployments = false;
            SupportLib.DateTimeInterval? earlierDayThatOverlaps = null;
            DateTime? firstValidDateOfSickLeaveIfEmploymentIsValid = null;

            for (int i = 0; i < sickLeave.Fom.Date.DaysDifference(sickLeave.Tom); i++)
            {
                List<int> positions = sickLeave.Fom.Date.AddDays(i).GetValidPositionsIdForDate(employee, telework: false);
                // While in an overlap, each day off the current position is added as a one-day
                // interval. The first overlapping day is added only once.
                if (overlapsWithOtherEmployments && !positions.Contains(sickLeave.CurrentEmployeeOrLongTermPosition))
                {
                    if (!EmployeeHelper.IntervalsContain(intervals, earlierDayThatOverlaps))
                    {
                        intervals.Add(earlierDayThatOverlaps);
                    }
                    intervals.Add(new SupportLib.DateTimeInterval(sickLeave.Fom.Date.AddDays(i), sickLeave.Fom.Date.AddDays(i)));
                    continue;
                }
                else if (overlapsWithOtherEmployments && positions.Contains(sickLeave.CurrentEmployeeOrLongTermPosition))
                {
                    // We have finished investigating the overlap, start from the first date after the overlap
                    overlapsWithOtherEmployments = false;
                    // The first day back on the current position is remembered, and scanning
                    // restarts from that day.
                    firstValidDateOfSickLeaveIfEmploymentIsValid = sickLeave.Fom.Date.AddDays(i);
                }

                // A day with more than one valid position counts as an overlap only when the next
                // day overlaps too, so a single overlapping day is ignored.
                if (positions.Count > 1)
                {
                    // Is it really a day coverage if it's two consecutive days? Lets check the day after!
                    var overlappingDate = sickLeave.Fom.Date.AddDays(i);
                    var secondDayOverlapInterval = new SupportLib.DateTimeInterval(overlappingDate.AddDays(1), overlappingDate.AddDays(1));
                    var secondDayOverlap = employee.GetOverlappingPositions(secondDayOverlapInterval, null, false);
                    if (secondDayOverlap.Intervals.Any()) // there is also overlap the day after
                    {
                        overlapsWithOtherEmployments = true;
                        earlierDayThatOverlaps = new SupportLib.DateTimeInterval(overlappingDate, overlappingDate);
                        continue;
                    }
                }

                // After an overlap, days other than the remembered restart day are skipped,
                // because they were already covered.
                if (firstValidDateOfSickLeaveIfEmploymentIsValid.HasValue && sickLeave.Fom.Date.AddDays(i) != firstValidDateOfSickLeaveIfEmploymentIsValid.Value)
                {
                    // We have finished investigating the overlap, and the current interval is already added, so we skip investigating it
                    continue;
                }

                // Days that fall inside both the current post group and the current location group
                // are not added as split intervals.
                if (EmployeeHelper.IsInsideFilteredIntervalGroup(filteredIntervalGroupsBasedOnPostChanges, sickLeave.Fom.Date.AddDays(i)) && EmployeeHelper.IsInsideFilteredIntervalGroup(filteredIntervalGroupsBasedOnLocationChanges, sickLeave.Fom.Date.AddDays(i)))
                {
                    continue;
                }

                // On the first day, a position in a NotActive state is skipped.
                if (i == 0 && currentPositionForCurrentSickLeave.HasPositionStateOfType(PositionStateCargoListBase.PositionStateCode.NotActive))
                {
                    continue;
                }

                DateTime? lastDateWherePreviousWasOnSamePosition = null;
                // The inner scan runs from day i to the end of the leave and compares each day
                // with the next one.
                for (int j = i; j < sickLeave.Fom.Date.DaysDifference(sickLeave.Tom); j++)
                {
                    // Get the overlapping positions for the valid day
                    var postChangePositions = sickLeave.Fom.Date.AddDays(j).GetValidPositionsIdForDate(employee, telework: false);
                    var nextDatePositions = sickLeave.Fom.Date.AddDays(j + 1).GetValidPositionsIdForDate(employee, telework: false);

                    var employmentOverlapping = nextDatePositions.Contains(sickLeave.CurrentEmployeeOrLongTermPosition) && nextDatePositions.Count > 1;

                    // When a shorter position on the same post starts or ends inside the leave,
                    // both days count as the current position only. When such a position merely
                    // overlaps the edges, only the next day does.
                    if (IsLessLongPositionsSickLeaveScenario(currentPositionPostsId, employee, employee.PosisjonCargoList.FirstOrDefault(p => p.PostsId == currentPositionPostsId && p.PositionsId != sickLeave.CurrentEmployeeOrLongTermPosition && ((p.StartTime.Date > sickLeave.Fom.Date && p.StartTime.Date <= sickLeave.Tom.Date) || (p.StopTime.Date >= sickLeave.Fom.Date && p.StopTime.Date < sickLeave.Tom.Date))), sickLeave, out bool lastSickLeaveDayWithoutOverlap))
                    {
                        postChangePositions = nextDatePositions = new List<int> { sickLeave.CurrentEmployeeOrLongTermPosition };
                    }
                    else if(IsLessLongPositionsSickLeaveScenario(currentPositionPostsId, employee, employee.PosisjonCargoList.FirstOrDefault(p => p.PostsId == currentPositionPostsId && ((p.StartTime.Date <= sickLeave.Fom.Date && p.StopTime.Date >= sickLeave.Fom.Date) || (p.StartTime.Date <= sickLeave.Tom.Date && p.StopTime.Date >= sickLeave.Tom.Date)) && p.Id != sickLeave.CurrentEmployeeOrLongTermPosition), sickLeave, out lastSickLeaveDayWithoutOverlap))
                    {
                        nextDatePositions = new List<int> { sickLeave.CurrentEmployeeOrLongTermPosition };
                    }

                    // The previous same-position day is closed as its own interval. The scan stops
                    // when the code is an unpaid-day code and its position state is active or
                    // unset.
                    if (!employmentOverlapping && lastDateWherePreviousWasOnSamePosition != null) // Do not continue the interval because the last date the day was on another position
                    {
                        if (!EmployeeHelper.IntervalsContain(intervals, new SupportLib.DateTimeInterval(lastDateWherePreviousWasOnSamePosition.Value, lastDateWherePreviousWasOnSamePosition.Value)))
                        {
                            intervals.Add(new SupportLib.DateTimeInterval(lastDateWherePreviousWasOnSamePosition.Value, lastDateWherePreviousWasOnSamePosition.Value));
                        }

                        if (lastSickLeaveDayWithoutOverlap)
                        {
                            PositionState pos = null;
                            if (sickLeave.AnsattAvvikstype == VostadIkkeFastbetaltDag || sickLeave.AnsattAvvikstype == "VOSTAD_MUS")
                            {
                                pos = sickLeave.StillingIkkeAktiv ? sickLeave.CurrentEmployeeOrLongTermPosition.ToPosition().PositionState : sickLeave.CurrentEmployeeOrLongTermPosition.ToPosition().PrimaryPosition.PositionState;
                            }

                            if (pos != null && (pos.State.Active == true || pos.State.Active == null))
                            {
                                // This avoids making absence intervals that include active states combined with not active states if the sickleave enters a valid active state
                                break;
                            }
                        }

                        continue;
                    }

                    // The day after is on our current position -> include the current valid day
                    if (employmentOverlapping && !postChangePositions.Contains(sickLeave.CurrentEmployeeOrLongTermPosition))
                    {
                        if (!EmployeeHelper.IntervalsContain(intervals, new SupportLib.DateTimeInterval(sickLeave.Fom.Date.AddDays(j), sickLeave.Fom.Date.AddDays(j))))
                        {
                            intervals.Add(new SupportLib.DateTimeInterval(sickLeave.Fom.Date.AddDays(j), sickLeave.Fom.Date.AddDays(j)));
                        }
                        continue;
                    }
                    else if (postChangePositions.Contains(sickLeave.CurrentEmployeeOrLongTermPosition))
                    {
                        lastDateWherePreviousWasOnSamePosition = sickLeave.Fom.Date.AddDays(j);
                        continue;
                    }
                    else
                    {
                        // When the current position is left, the last same-position day is closed
                        // off and the inner scan ends.
                        if (lastDateWherePreviousWasOnSamePosition != null)
                        {
                            if (!EmployeeHelper.IntervalsContain(intervals, new SupportLib.DateTimeInterval(lastDateWherePreviousWasOnSamePosition.Value, lastDateWherePreviousWasOnSamePosition.Value)))
                            {
                                intervals.Add(new SupportLib.DateTimeInterval(lastDateWherePreviousWasOnSamePosition.Value, lastDateWherePreviousWasOnSamePosition.Value));
                            }
                        }
                        break;
                    }
                }
                lastDateWherePreviousWasOnSamePosition = null;
            }

            // Intervals are sorted before being split around vacation and citizen applications.
            intervals = intervals.OrderBy(c => c.Start).ToList();
            var intervalsThatDontOverlapWithVacation = WorkPlanPeriod_Helper.SplitIntervalsThatQualifyAsAbsenceOutsideVacation(intervals, employee);
            intervalsThatDontOverlapWithVacation = WorkPlanPeriod_Helper.SplitIntervalsThatQualifyAsAbsenceOutsideCitizenApplication(intervalsThatDontOverlapWithVacation, employee);
            // If the splits remove every interval, the leave is dropped. If none were found at
            // all, the whole leave is used as one interval.
            if (intervalsThatDontOverlapWithVacation.Count == 0 && intervals.Count > 0)
            {
                continue;
            }
            else if (intervalsThatDontOverlapWithVacation.Count == 0 && intervals.Count == 0)
            {
                intervalsThatDontOverlapWithVacation = new List<SupportLib.DateTimeInterval>() { new SupportLib.DateTimeInterval(sickLeave.Fom.Date, sickLeave.Tom.Date) };
            }

            // Any failures from position-state validation are gathered per leave into the shared
            // failed list.
            result.AddRange(ValidateAndSplitPotentialSickLeavesByPositionState(intervalsThatDontOverlapWithVacation, sickLeave, employee, sickLeave.CurrentEmployeeOrLongTermPosition, out var currentFailedSickRegs));
            failedSickLeaves.AddRange(currentFailedSickRegs);
        }

        return result;
    }

    /// <summary>
    /// The debugger steps over this helper.
    /// </summary>
    [DebuggerStepThrough]
    private static void AddSickLeaveFailureResult(List<AbsenceDateIntervalResult> failedSickLeaves, AnsattAvvikCargo sickLeave)
    {
        // A failure records the interval and the person id as text.
        failedSickLeaves.Add(new AbsenceDateIntervalResult(false, new SupportLib.DateTimeInterval(sickLeave.Fom, sickLeave.Tom), sickLeave.Person_id.ToString()));
    }

    /// <summary>
    /// Validates the ansatt avvik.
    /// </summary>
    /// <param name="nyCargo">The ny cargo.</param>
    /// <param name="gmlCargo">The GML cargo.</param>
    /// <param name="sletteOperasjon">The slette operasjon.</param>
    /// <param name="firmaNr">The firma nr.</param>
    /// <returns>Calmeria.Cargo.ReturCargoFravaerSjekk.</returns>
    public ReturCargoFravaerSjekk ValiderAnsattAvvik(AnsattAvvikCargo nyCargo, AnsattAvvikCargo gmlCargo, bool sletteOperasjon, int firmaNr)
    {
        var ver = PriCampApplicationLibGlobals.nVars.GetValue<nVersion>("GlobalVersion").GetActualVersion;
        int i = -1,
            k = -1;
        var returCargo = new ReturCargoFravaerSjekk();
        try
        {
            SjekkValiderAnsatteAvvik(nyCargo, gmlCargo, sletteOperasjon, firmaNr,
                out SjekkOvderlappAnsAvvik ovlAnsAvDato, out i, out string nTypeAV, out k, out string gTypeAV, out SepAvvik[] gammelSepAvvik,
                out SepAvvik sAvU, out SepAvvik[] nyeArbPlaner, out AndresOverlappArrayGlobal andreOverlapp, out Point<string, DateTime> nyDato,
                out Point<string, DateTime> gmlDato, out string personalGroupName);
            // A MaxValue special-overlap date is turned into MinValue before it is returned.
            if (ovlAnsAvDato.speciellOverlappFraDato == DateTime.MaxValue)
            {
                ovlAnsAvDato.speciellOverlappFraDato = DateTime.MinValue;
            }

            // When an index is negative, the org post is -1 and the pegel data is null.
            returCargo = new ReturCargoFravaerSjekk(ver, i >= 0 ? nyeArbPlaner[i].OrgPost
            : -1, nTypeAV, k >= 0 ? gammelSepAvvik[k].PegelData : null, gTypeAV, i >= 0 ? nyeArbPlaner[i].PegelData : null,
            k >= 0 ? gammelSepAvvik[k].OrgPost : -1, ovlAnsAvDato.speciellOverlappFraDato,
            ovlAnsAvDato.speciellOverlappTilDato, ovlAnsAvDato.bUtenDato, gammelSepAvvik, nyeArbPlaner,
            andreOverlapp.andreProsjektOverlapp, personalGroupName);
            return returCargo;
        }
        catch (UnauthorisedException uae)
        {
            string msg = LanguageHandler.Translate(561, userInfo.LanguageCode);
            throw GenericError.ValidationError(msg);
        }
        catch (Exception e)
        {
            throw new GenericException(e.Message, e);
        }
    }

    /// <summary>
    /// Determines whether the specified ansatt nr is sick.
    /// </summary>
    /// <param name="ansattNr">The ansatt nr.</param>
    /// <param name="dato">The dato.</param>
    /// <returns><c>true</c> if the specified ansatt nr is sick; otherwise, <c>false</c>.</returns>
    public bool IsSick(long ansattNr, DateTime dato)
    {
        nKABAL tmpKABAL = new nKABAL();
        return tmpKABAL.VerifiserStatusFravaer(ansattNr, dato);
    }
}
