using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.ShiftPlan;
using static Calmeria.Resources.WinTid;
using Calmeria.Service.Beregning;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Utlaan;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.DataAccess;
using System.ServiceModel;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;
using SupportLibrary.Logging;
using Calmeria.Cargo.Felles;

namespace Calmeria.Service.ShiftService
{
    /// <summary>
    /// This class handles Shift Plan.
    /// </summary>
    public partial class ShiftService : AbstractService
    {
        #region Shift logic

        /// <summary>
        /// Performs all checks and saves an approved shift request.
        /// If during the edit of a new shift no changes are made,
        /// the shift request must also be created based on the original shift schema.
        /// </summary>
        /// <param name="positionId">given position id for which a approved shift is being created</param>
        /// <param name="shift">the shift which has been changed</param>
        /// <param name="originalSchema">the original calculation schema of the shift, which may have been changed</param>
        /// <param name="selectedSchema">the calculation schema the employee has selected (same as original if not changed)</param>
        /// <param name="notification">where/to whom to send NotifyShift trigger, is optional</param>
        /// <param name="allowEmptyShiftRequest">Set this flag to true when no shift request is expected, otherwise set it to false</param>
        /// <param name="newShiftType">The new shift type of the shift</param>
        public void SaveApprovedShiftRequest(long positionId, PublishedShiftCargo shift, ShiftSchemaModel originalSchema, ShiftSchemaModel selectedSchema,
            ShiftNotificationCargo notification, bool allowEmptyShiftRequest, ShiftTypeEnum newShiftType = ShiftTypeEnum.PrimaryShift)
        {
            SaveApprovedShiftRequest(positionId, shift, originalSchema, selectedSchema, notification, allowEmptyShiftRequest, null, newShiftType);
        }

        /// <summary>
        /// Performs all checks and saves an approved shift request.
        /// If during the edit of a new shift no changes are made,
        /// the shift request must also be created based on the original shift schema.
        /// </summary>
        /// <param name="positionId">given position id for which a approved shift is being created</param>
        /// <param name="shift">the shift which has been changed</param>
        /// <param name="originalSchema">the original calculation schema of the shift, which may have been changed</param>
        /// <param name="selectedSchema">the calculation schema the employee has selected (same as original if not changed)</param>
        /// <param name="notification">where/to whom to send NotifyShift trigger, is optional</param>
        /// <param name="allowEmptyShiftRequest">Set this flag to true when no shift request is expected, otherwise set it to false</param>
        /// <param name="transaction">The transaction object</param>
        /// <param name="newShiftType">The new shift type of the shift</param>
        /// <param name="bypassNormalValidationAndUpdate">If set evnodexizes the shift, allowing bpassing normal validation rules</param>
        internal void SaveApprovedShiftRequest(long positionId, PublishedShiftCargo shift, ShiftSchemaModel originalSchema, ShiftSchemaModel selectedSchema,
            ShiftNotificationCargo notification, bool allowEmptyShiftRequest, ITransactionHelper transaction, ShiftTypeEnum newShiftType = ShiftTypeEnum.PrimaryShift, bool bypassNormalValidationAndUpdate = false)
        {
            Log.TraceEntry(positionId, shift, originalSchema, selectedSchema, notification, allowEmptyShiftRequest, newShiftType, bypassNormalValidationAndUpdate, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var shiftChanged = false;

                // If the shift is already approved, we dont want to block the shift saving if the position that has been approved is being updated
                // NO REAL EMPLOYEE REPLACEMENT ON SHIFT SHOULD BE DONE HERE
                if (shift.IsApproved)
                {
                    // Stays false when the position lookup throws, so the already-assigned check
                    // is skipped and the stale approved request is deleted instead.
                    var alreadyApprovedForCurrentPosition = false;
                    try
                    {
                        // In the case that position doesnt even exist anymore we get error. This should not happen ever however, but currently
                        // no validation on delete for scheduled employee.
                        alreadyApprovedForCurrentPosition = _employeeService.GetEmployeePositionCargo(shift.Requests.First(x => x.IsApproved).PositionId, trans)?.PositionId == shift.Requests.First(x => x.IsApproved).PositionId;
                    }
                    catch (Exception ex)
                    {
                        Log.TraceCatch("Looks like the shift was assigned to a position that no longer exists, unassigning the shift.", ex);
                        DeleteShiftRequest(shift.Requests.First(x => x.IsApproved).PositionId, shift.ShiftId, trans);
                    }

                    if (alreadyApprovedForCurrentPosition)
                    {
                        // Throws even when the shift is approved for this same position. The
                        // argument only tells the helper which case to report.
                        ThrowForShiftAlreadyAssigned(shift.IsApprovedFor(positionId));
                    }
                }
                else
                {
                    // An unassigned shift's OriginalMskjema must still match the schema the caller
                    // read. If it differs, the shift changed after the caller loaded it, and the
                    // request is refused.
                    if (originalSchema.SchemaCode != shift.OriginalMskjema)
                    {
                        // This is sanity just in case something causes the situation in the short time period when this service method is executed
                        throw new InvalidParameterException(WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                    }

                    // At least one of the two schemas must have work hours, or the shift would
                    // have no times to assign.
                    if (!selectedSchema.HasWorkHours && !originalSchema.HasWorkHours && !bypassNormalValidationAndUpdate)
                    {
                        // You cannot attach a shift with no work hours to an unassigned shift
                        throw new InvalidParameterException(WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                    }
                }

                // With the bypass flag the stored type is kept. The caller then passes the shift's
                // own type anyway.
                if (newShiftType != shift.Type && !bypassNormalValidationAndUpdate)
                {
                    shift.Type = newShiftType;
                    shiftChanged = true;
                }

                // We are allowing calculation schema change only if its an initial shift (no additional or subsitution shifts)
                var alreadyAssignedToInitial = ListPublishedShiftsInIntervalContainingPositionsInList(shift.Date, shift.Date, new List<long>() { positionId }, trans).FirstOrDefault(x => x.IsApprovedFor(positionId) && x.Type == ShiftTypeEnum.PrimaryShift);

                BeregningsskjemaCargo originalCalculationSchema = null;
                var targetedPositionInformation = _utlaanService.ListPositionCalculationSchemaDates(new List<long> { positionId }, shift.Date, shift.Date, trans).FirstOrDefault();
                
                // A schema date from the position's loan or target assignment takes priority over
                // the regular assignment schema for the date.
                if (targetedPositionInformation != null)
                {
                    // Prioritize targeted position information if it exists
                    originalCalculationSchema = _beregningskjemaService.HentBeregningsskjema(targetedPositionInformation.SkjemaNr, trans);
                }
                else
                {
                    var calculationSchemaForEmployee = _ansattTilordningService.GetCalculationSchemesInDateInterval(new List<long>() { positionId }, new DateTimeInterval(shift.Date, shift.Date), trans).FirstOrDefault(x => x.AnsattNr == positionId);
                    if (calculationSchemaForEmployee != null)
                    {
                        originalCalculationSchema = _beregningskjemaService.HentBeregningsskjema(calculationSchemaForEmployee.MSkjemaNr, trans);
                    }
                }

                // With bypassNormalValidationAndUpdate the schema and times are left as they are.
                // The caller is then expected to have written them already, as UpdateShiftsSchema
                // does.
                if (selectedSchema.SchemaCode != originalSchema.SchemaCode && !bypassNormalValidationAndUpdate)
                {
                    shift.Mskjema = selectedSchema.SchemaCode;
                    // Only a schema with work hours moves the shift's times. A schema without work
                    // hours changes only Mskjema and keeps the original times.
                    if (selectedSchema.HasWorkHours)
                    {
                        var workZone = _beregningskjemaService.GetWorkSchemeZone(selectedSchema.SchemaCode, trans);
                        // A working schema with no work zone cannot give the shift times, so the
                        // assignment is refused.
                        if (workZone == null)
                            throw new ValidationException(WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours) { ResourceName = "WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours" };

                        shift.FromTime = selectedSchema.FromTime;
                        shift.ToTime = selectedSchema.ToTime;
                    }
                    shiftChanged = true;
                }

                // A missing calculation schema counts as no work day. An initial shift already
                // approved for the position that day can still make the day a work day through its
                // original schema.
                bool isWorkDay = originalCalculationSchema?.IsWorkingSchema ?? false;
                // Only a shift that is both approved for this position and an initial shift
                // counts, so additional or substitution shifts never set isWorkDay here.
                if (!isWorkDay && alreadyAssignedToInitial != null)
                {
                    var initialShiftCalculationSchema = _beregningskjemaService.HentBeregningsskjema(alreadyAssignedToInitial.OriginalMskjema, trans);
                    isWorkDay = initialShiftCalculationSchema.IsWorkingSchema;
                    if (originalCalculationSchema == null)
                        originalCalculationSchema = initialShiftCalculationSchema;
                }

                // This check uses shift.Type after it may have been changed above. An additional
                // shift can therefore be rejected when the new type is set in the same call.
                if (shift.Type == ShiftTypeEnum.AdditionalShift && !isWorkDay)
                {
                    // Checking if position has work day on shift date.
                    throw new ValidationException("Assigning an additional shift requires the position to have a work schema on the day")
                    { ResourceName = "WinTid_ShiftPlan_AssigningAdditionalShiftWorkDayError" };
                }

                // A position may hold only one approved initial shift per date. Additional shifts
                // may sit next to it.
                if (alreadyAssignedToInitial != null && shift.Type == ShiftTypeEnum.PrimaryShift)
                {
                    ThrowForShiftAlreadyAssigned(true);
                }

                if (!selectedSchema.HasWorkHours && shift.Type != ShiftTypeEnum.AdditionalShift)
                {
                    var selectedBeregningsskjema = _beregningskjemaService.HentBeregningsskjema(selectedSchema.SchemaCode, trans);
                    var maxDayExtensionRequired = 0.0;
                    if (originalSchema.FromTime.Date != originalSchema.ToTime.Date)
                    {
                        // Hours past midnight that the schema's end reaches into the next day.
                        // Example: a schema ending 02:30 on the next day needs 2.5 hours of day
                        // extension; a schema ending on its start date needs 0.
                        maxDayExtensionRequired = (originalSchema.ToTime - originalSchema.ToTime.Date).TotalHours;
                    }

                    // The selected schema must cover at least as much day extension as the
                    // original shift reaches past midnight. Otherwise the shift's end would fall
                    // outside what the position's day can hold.
                    if (DatoHelper.GetHoursAndMinutesAsDouble(selectedBeregningsskjema.DognUtvidelse) < maxDayExtensionRequired)
                    {
                        // Just to prevent proxy firewall from replacing the error mesage to incorrect one
                        throw new ValidationException("Cant assign a schema with larger day extension than employees current day schema has")
                        { ResourceName = "WinTid_ShiftPlan_CantSelectOvertimeSchemaDueToExtension" };
                    }
                }
                else if (shift.Type == ShiftTypeEnum.AdditionalShift && isWorkDay)
                {
                    // For an additional shift the extension is measured on the selected schema
                    // when it has work hours, else on the original one. It is then checked against
                    // the day extension of the position's own calculation schema, not the selected
                    // one.
                    var maxDayExtensionRequired = 0.0;
                    if (selectedSchema.HasWorkHours)
                    {
                        if (selectedSchema.FromTime.Date != selectedSchema.ToTime.Date)
                        {
                            maxDayExtensionRequired = (selectedSchema.ToTime - selectedSchema.ToTime.Date).TotalHours;
                        }
                    }
                    else if (originalSchema.HasWorkHours)
                    {
                        if (originalSchema.FromTime.Date != originalSchema.ToTime.Date)
                        {
                            maxDayExtensionRequired = (originalSchema.ToTime - originalSchema.ToTime.Date).TotalHours;
                        }
                    }

                    // This branch runs only when isWorkDay is true. When the position had no
                    // calculation schema, originalCalculationSchema holds the schema of
                    // alreadyAssignedToInitial.
                    if (DatoHelper.GetHoursAndMinutesAsDouble(originalCalculationSchema.DognUtvidelse) < maxDayExtensionRequired)
                    {
                        throw new ValidationException("Cant assign an additional shift since its end time is larger than current days calculation schema day extension")
                        { ResourceName = "WinTid_ShiftPlan_CantAssignAdditionalDueToExtension" };
                    }
                }

                // Sync Single Published Shift
                if (shiftChanged)
                    _shiftSqlDb.UpdatePublishedShift(shift, trans);

                // Approve Shift Request 
                var request = shift.Requests.FirstOrDefault(x => x.PositionId == positionId);

                // A missing request is created only when the caller allows it. int.MinValue and a
                // null notification are passed because notification is sent once at the end.
                if (request == null)
                {
                    if (!allowEmptyShiftRequest)
                    {
                        throw new ValidationException("No shift request exists for the specified shift and position. Unable to approve.")
                        { ResourceName = "WinTidFM_Generell_KlarteIkkeHenteData" };
                    }

                    // Create Shift Request
                    SaveShiftRequestWithNotificationForNewShift(
                        shift.ShiftId,
                        positionId,
                        shift.Mskjema,
                        int.MinValue,
                        null, // Notification already occurs after all the syncing happens, no matter type
                        "approved",
                        trans);
                }
                else
                {
                    // The request object is changed in place, so the shift's request list shows
                    // the new status for the rejection step below.
                    request.Status = "approved";
                    UpdateShiftRequest(request, trans);
                }

                // Set the rest of the requests to "rejected".
                shift.Requests
                    .Where(x => x.PositionId != positionId && !x.IsCancelled && !x.IsRejected)
                    .ToList()
                    .ForEach(
                        req =>
                        {
                            req.Status = "rejected";
                            UpdateShiftRequest(req, trans);
                        });

                // Only initial shifts write a calendar deviation and cancel the position's other
                // same-day requests. Additional shifts keep those requests open.
                if (shift.Type == ShiftTypeEnum.PrimaryShift)
                {
                    // Save Calendar Deviation
                    SaveCalendarDeviation(positionId, shift.ShiftId, shift.Date, shift.Mskjema, shift.Pskjema, trans);
                    
                    // Cancel the rest of the position's shift requests, when saving a new shift
                    CancelPositionsOtherShiftRequestsOnDate(positionId, shift.Date, shift.Type, trans);
                }

                // Notification is sent last, after every write in the transaction. It still goes
                // out before the outer transaction commits when one was passed in.
                if (notification != null)
                {
                    _notifier?.NotifyShift(notification);
                }
            }
            catch (Exception ex)
            {
                // The transaction is aborted and finalized only when this method created it. A
                // caller's transaction is left for the caller to finish.
                Log.TraceCatch(ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }

        /// <summary>
        /// This function is used to cancel the other shift requests for the specified position on the specified day,
        /// attached to a shift of the GIVEN type
        /// Uses a new transaction
        /// </summary>
        /// <param name="positionId">Affected position</param>
        /// <param name="date">Date to be cancelled on</param>
        /// <param name="shiftTypeToDelete">Shift type to target for deletion</param>
        public void CancelPositionsOtherShiftRequestsOnDate(long positionId, DateTime date, ShiftTypeEnum shiftTypeToDelete)
        {
            CancelPositionsOtherShiftRequestsOnDate(positionId, date, shiftTypeToDelete, null);
        }

        /// <summary>
        /// This function is used to cancel the other shift requests for the specified position on the specified day,
        /// attached to a shift of the GIVEN type
        /// </summary>
        /// <param name="positionId">Affected position</param>
        /// <param name="date">Date to be cancelled on</param>
        /// <param name="shiftTypeToDelete">Shift type to target for deletion</param>
        /// <param name="transaction">The transaction object</param>
        internal void CancelPositionsOtherShiftRequestsOnDate(long positionId, DateTime date, ShiftTypeEnum shiftTypeToDelete, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, shiftTypeToDelete, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                _shiftSqlDb.CancelPositionsOtherShiftRequestsOnDate(positionId, date, shiftTypeToDelete, trans);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure cancelling positions other shift requests on date", ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null) 
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Checks if a position has shifts in date interval
        /// use a new transaction
        /// </summary>
        public PublishedShiftCargo CheckIfPositionAssignedToShiftsOnDate(long positionId, DateTime fromDate, DateTime toDate, ShiftTypeEnum shiftType = ShiftTypeEnum.PrimaryShift, bool checkShiftType = true)
        {
            return CheckIfPositionAssignedToShiftsOnDate(positionId, fromDate, toDate, null, shiftType, checkShiftType);
        }

        /// <summary>
        /// Checks if a position has shifts in date interval
        /// Uses an externally provided transaction
        /// </summary>
        internal PublishedShiftCargo CheckIfPositionAssignedToShiftsOnDate(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, ShiftTypeEnum shiftType = ShiftTypeEnum.PrimaryShift, bool checkShiftType = true)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction, shiftType, checkShiftType);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Dates are cut to midnight, so any time of day on fromDate or toDate still
                // includes the whole day. Returns the first matching shift or null when none.
                var response = ListPublishedShiftsInIntervalContainingPositionsInList(fromDate.Date, toDate.Date, new List<long>() { positionId }, trans)
                    .FirstOrDefault(x => checkShiftType ? x.IsApprovedFor(positionId) && x.Type == shiftType : x.IsApprovedFor(positionId));
                Log.TraceExit(response);
                return response;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if positionId " + positionId + "has any assigned shifts in date interval", ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Checks if positions have shifts in date interval
        /// uses a new transaction
        /// </summary>
        public List<KeyValuePair<long, DateTime>> CheckIfPositionsAreAssignedToShiftsOnDate(List<long> positionIdList, DateTime fromDate, DateTime toDate, ShiftTypeEnum shiftType = ShiftTypeEnum.PrimaryShift)
        {
            return CheckIfPositionsAreAssignedToShiftsOnDate(positionIdList, fromDate, toDate, null, shiftType);
        }

        /// <summary>
        /// Checks if positions have shifts in date interval
        /// Uses an externally provided transaction
        /// Returns position Id
        /// </summary>
        internal List<KeyValuePair<long, DateTime>> CheckIfPositionsAreAssignedToShiftsOnDate(List<long> positionIdList, DateTime fromDate, DateTime toDate,  ITransactionHelper transaction, ShiftTypeEnum shiftType = ShiftTypeEnum.PrimaryShift)
        {
            Log.TraceEntry(positionIdList, fromDate, toDate, transaction, shiftType);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Each shift is paired with every listed position and kept only where approved for
                // that position. Distinct removes repeat position and date pairs when one position
                // has several matching shifts on the same date.
                var response = ListPublishedShiftsInIntervalContainingPositionsInList(fromDate, toDate, positionIdList, trans)
                   .SelectMany(shift => positionIdList, (shift, pos) => new { shift, pos }).Where(a => a.shift.IsApprovedFor(a.pos) && a.shift.Type == shiftType)
                   .Select(a => new KeyValuePair<long, DateTime>(a.pos, a.shift.Date)).Distinct().ToList();
                Log.TraceExit(response);
                return response;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking if position Ids in list have any assigned shifts in date interval", ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Updates a shift request 
        /// Uses a new transaction
        /// </summary>
        /// <param name="shiftCargo">The shift request cargo with updated data</param>
        public void UpdateShiftRequest(ShiftRequestCargo shiftCargo)
        {
            UpdateShiftRequest(shiftCargo, null);
        }

        /// <summary>
        /// Updates a shift request 
        /// </summary>
        /// <param name="shiftCargo">The shift request cargo with updated data</param>
        /// <param name="transaction">The transaction object</param>
        internal void UpdateShiftRequest(ShiftRequestCargo shiftCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftCargo, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                _shiftSqlDb.UpdateShiftRequest(shiftCargo, trans);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failrue updating shift request with shift id " + shiftCargo.ShiftId, ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Updates a published shift's model schema and welp, also updates the shifts schema.
        /// If the upadted shift is synced to employee or approved, the synced data is updated as well
        /// use a new transaction.
        /// </summary>
        public void UpdateShiftsSchema(long shiftId, int newSchemaId)
        {
            UpdateShiftsSchema(shiftId, newSchemaId, null);
        }

        /// <summary>
        /// Updates a published shift's model schema and welp, also updates the shifts schema.
        /// If the upadted shift is synced to employee or approved, the synced data is updated as well
        /// </summary>
        internal void UpdateShiftsSchema(long shiftId, int newSchemaId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, newSchemaId, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var shift = GetPublishedShift(shiftId, trans);

                if (shift == null)
                {
                    throw new ValidationException("You cant update a shift that does not exist")
                    { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                }

                // OriginalMskjema is listed twice and then made distinct. If newSchemaId equals
                // it, one schema is fetched, and the count check below compares against that
                // reduced count.
                var schemaIds = new List<int>() { newSchemaId, shift.OriginalMskjema, shift.OriginalMskjema }.Distinct().ToList();
                var schemas = _beregningskjemaService.ListCalculationSchemes(schemaIds, trans);

                // Fewer schemas than requested means an id is unknown. Building the schema models
                // would then fail, so this stops first.
                if (schemas.Count != schemaIds.Count)
                {
                    throw new ValidationException("Required schemas missing or invalid")
                    { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                }

                var schemaWorkZones = _beregningskjemaService.GetWorkSchemaZonesCargosForSchemas(schemaIds, trans);
                var originalSchemaModel = GetShiftSchemaModel(shift.Date, shift.OriginalMskjema, schemas, schemaWorkZones);
                var newSchemaModel = GetShiftSchemaModel(shift.Date, newSchemaId, schemas, schemaWorkZones);

                long? updatedPositionId = null;
                var updatedInitialSyncedShift = false;
                // An approved shift is unassigned first, together with its calendar deviation for
                // initial shifts. It is re-approved below with the new schema, so the data for the
                // position is rebuilt rather than patched.
                if (shift.IsApproved)
                {
                    var requestCargo = shift.Requests.First(x => x.IsApproved);
                    updatedPositionId = requestCargo.PositionId;
                    DeleteShiftRequest(requestCargo.PositionId, shiftId, trans);

                    if (shift.Type == ShiftTypeEnum.PrimaryShift)
                    {
                        _ansattService.DeleteEmployeeDeviationCalendarDataInInterval(updatedPositionId.Value, shift.Date, shift.Date, trans);
                    }
                    // The request is removed from the in-memory list too. Otherwise
                    // SaveApprovedShiftRequest would find the deleted request and update it
                    // instead of creating a new one.
                    shift.Requests.Remove(requestCargo);
                    updatedInitialSyncedShift = true;
                }
                else if (shift.SubstitutionFor.HasValue)
                {
                    updatedPositionId = shift.SubstitutionFor;
                }

                if (updatedPositionId.HasValue)
                {
                    // Pin the shift data to new schema if it has already been synced to employee data.
                    ValidateShiftPositionDataChange(updatedPositionId.Value, shift, originalSchemaModel, newSchemaModel, null, allowEmptyShiftRequest: false, shift.Type, trans);
                }

                // Mskjema is also rewritten when it drifted from the new schema while
                // OriginalMskjema already matches.
                if (newSchemaModel.SchemaCode != originalSchemaModel.SchemaCode || newSchemaModel.SchemaCode != shift.Mskjema)
                {
                    // Save schema to shift for possible future sync operations
                    shift.Mskjema = newSchemaModel.SchemaCode;
                    // Only a schema with work hours becomes the new original and supplies times. A
                    // schema without work hours keeps the previous original so later syncs still
                    // have working times.
                    if (newSchemaModel.HasWorkHours)
                    {
                        shift.OriginalMskjema = newSchemaModel.SchemaCode;
                        originalSchemaModel = newSchemaModel;
                        shift.FromTime = newSchemaModel.FromTime;
                        shift.ToTime = newSchemaModel.ToTime;
                    }
                }

                // Sync Single Published Shift
                _shiftSqlDb.UpdatePublishedShift(shift, trans);

                if (updatedInitialSyncedShift)
                {
                    // Re-approval runs with the bypass flag and allows an empty request, since the
                    // request was deleted above. The schema, type and times just stored are kept
                    // as they are.
                    SaveApprovedShiftRequest(updatedPositionId.Value, shift, originalSchemaModel, newSchemaModel, null, true, trans, shift.Type, true);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure updating shifts schema to schemaid {newSchemaId} for shiftid {shiftId}", ex);

                // Abort transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.Abort();

                throw;
            }
            finally
            {
                // Finalize transaction in case of error when transaction object isnt provided
                if (transaction == null)
                    trans.FinalizeTransaction();
            }
        }
        #endregion
    }
}
