/*
 * Builds substitution work-day hour pairs from calculation schemas, checks competence coverage,
 * and manages published shifts and their shift requests: publishing with competences, departments
 * and notified requests; updating; deleting singly or in bulk; and requesting or cancelling.
 * Nearly every public method forwards to an internal overload with a null transaction. The
 * internal overload gets a transaction from DataHelper.GetTransactionObject, and only when the
 * caller passed null does it abort on failure and finalize in finally, so a caller-supplied
 * transaction stays under the caller's control. Compound operations pass their own transaction
 * down so all their writes commit or roll back together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using MethodBoundaryAspect;
using SupportLibrary;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.Beregning;
using SupportLibrary.Exceptions;
using Calmeria.Service.Ansatt;

namespace Calmeria.Service.ShiftService
{
    public partial class ShiftService : AbstractService
    {
        #region Private

        /// <summary>
        /// Picks the schema for one day and, when it is a working schema, appends an hour pair to
        /// the day's WorkHourPairList. A non-working selection falls back to the original schema.
        /// If the fallback is also non-working, no pair is added, but PrimarySchemaOnDay is still
        /// set when isPrimary. Both dictionary lookups by schema number throw KeyNotFoundException
        /// if the key is absent.
        /// </summary>
        private void SetWorkSchemaValuesInWorkDayModel(SubstitutionWorkDayModel workDayModel, int selectedSchemaNr,
            int originalSchemaNr, Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap,
            Dictionary<int, BeregningsskjemaCargo> workSchemaCargoMap, bool isPrimary, ShiftTypeEnum? shiftType)
        {
            var schemaCargo = workSchemaCargoMap[selectedSchemaNr];
            if (!schemaCargo.IsWorkingSchema)
            {
                //user chose a non working schema but the position had a work schema for this work day, so we automatically select that 
                schemaCargo = workSchemaCargoMap[originalSchemaNr]; //get the original schema
            }
            var fromTime = workDayModel.Date;
            var toTime = workDayModel.Date;
            // FirstOrDefault on a dictionary yields a default KeyValuePair when no key matches, so
            // Value is null and the times below stay at midnight of the day's date.
            var workSchemaZoneCargo = workSchemaZonesCargoMap.FirstOrDefault(x => x.Key == schemaCargo.SkjemaNr).Value;
            if (workSchemaZoneCargo != null)
            {
                fromTime = workDayModel.Date.ReplaceTime(workSchemaZoneCargo.FravaerSoneStart);
                toTime = workDayModel.Date.ReplaceTime(workSchemaZoneCargo.FravaerSoneSlutt);                    
            }
            // Only the hour parts are compared to detect a span that crosses midnight. For a zone
            // from 22:00 to 06:00, 6 < 22 on the same date, so the end moves to 06:00 the next
            // day.
            if (toTime.Hour < fromTime.Hour && toTime.Date == fromTime.Date)
            {
                toTime = toTime.AddDays(1);
            }
            // Checked again because the fallback above may still have produced a non-working
            // schema. Such days get no hour pair.
            if (schemaCargo.IsWorkingSchema)
            {              
                var hourPairModel = new SubstitutionWorkHourPairModel()
                {
                    SchemaNr = schemaCargo.SkjemaNr,
                    IsPrimary = isPrimary,
                    Description = WinTid.VanligArbeid,
                    DateWorkHoursStart = new ShiftRequestHourStateModel
                    {
                        DateTime = fromTime,
                        Hours = fromTime.GetHoursAndMinutesAsDouble(),
                        HoursAsText = fromTime.ToShortTimeString(),
                    },
                    DateWorkHoursEnd = new ShiftRequestHourStateModel
                    {
                        DateTime = toTime,
                        Hours = toTime.GetHoursAndMinutesAsDouble(),
                        HoursAsText = toTime.ToShortTimeString(),
                    },
                    ActualWorkHours = schemaCargo.SkjemaArbLengde.GetHoursAndMinutesAsDouble() // we use the actual work hours here and do not consider the actual work time span for the position (fromTime - toTime)
                };
                // A 00:00 to 00:00 span, which results when no zone was found or the zone is zero,
                // is shown as blank hours instead of 0.
                if (hourPairModel.DateWorkHoursStart.Hours == 0 && hourPairModel.DateWorkHoursEnd.Hours == 0)
                {
                    hourPairModel.DateWorkHoursStart.Hours = null;
                    hourPairModel.DateWorkHoursEnd.Hours = null;
                    hourPairModel.DateWorkHoursStart.HoursAsText = "";
                    hourPairModel.DateWorkHoursEnd.HoursAsText = "";
                }
                // When a shift type is given, its shift-plan label replaces the ordinary-work
                // description. PrimaryShift gives the standard label, and any other value gives
                // the additional label.
                if (shiftType != null)
                {
                    hourPairModel.Description = shiftType == ShiftTypeEnum.PrimaryShift ? WinTid.WinTid_ShiftPlan_StandardShift : WinTid.WinTid_ShiftPlan_AdditionalShift;
                }
                workDayModel.WorkHourPairList.Add(
                    hourPairModel                    
                );
            }
            // The primary schema for the day is recorded even when no hour pair was added.
            if (isPrimary)
            {
                workDayModel.PrimarySchemaOnDay = schemaCargo.SkjemaNr;
            }
        }

        /// <summary>
        /// Uses the WinTid minimum date constant as the DateTime of the state model.
        /// </summary>
        public ShiftRequestHourStateModel GetHourStateModel(double currentHour, double? maxAllowedHour)
        {
            return GetHourStateModel(currentHour, maxAllowedHour, PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
        }

        /// <summary>
        /// Zero hours become null so the field shows empty. Warning is true only when a maximum is
        /// given and exceeded. For example, 9 against 7.5 warns, and 9 against null does not. The
        /// null check is needed because GetValueOrDefault turns null into 0, which would otherwise
        /// flag any positive value.
        /// </summary>
        public ShiftRequestHourStateModel GetHourStateModel(double currentHour, double? maxAllowedHour, DateTime dateTime)
        {
            var hourStateModel = new ShiftRequestHourStateModel
            {
                Hours = currentHour == 0 ? null : currentHour,
                Warning = currentHour > maxAllowedHour.GetValueOrDefault() && maxAllowedHour != null,
                DateTime = dateTime
            };
            return hourStateModel;
        }

        /// <summary>
        /// Returns true when nothing is required. Otherwise every required competence must have at
        /// least one existing competence with the same SubGroupId, and the loop stops at the first
        /// missing subgroup. Only SubGroupId is compared. A null existingCompetences list with a
        /// non-empty requirement makes Any throw; the exception is logged and rethrown.
        /// </summary>
        public bool CheckIfCompetencesMatch(List<ShiftCompetenceModel> requiredCompetences,
            List<ShiftCompetenceModel> existingCompetences)
        {
            Log.TraceEntry(requiredCompetences, existingCompetences);
            try
            {
                if (requiredCompetences == null || requiredCompetences.Count == 0)
                {
                    Log.TraceExit(true);
                    return true;
                }
                var match = true;
                //we need one of each during the check - assumes that we will always have one competence for each competence subgroup
                foreach (var req in requiredCompetences)
                {
                    match = existingCompetences.Any(x => x.SubGroupId == req.SubGroupId);
                    if (!match) //This competence subgroup is required, but not supplied by the position, no need to check any further
                    {
                        break;
                    }
                }
                Log.TraceExit(match);
                return match;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure checking competence matching", ex);
                throw;
            }
        }

        #endregion

        #region Published Shifts

        public void UpdatePublishedShift(PublishedShiftCargo shift)
        {
            UpdatePublishedShift(shift, null);
        }

        /// <summary>
        /// Reads the stored shift inside the same transaction before writing. A shift already
        /// approved is rejected with a resource-named application exception, and nothing is
        /// written.
        /// </summary>
        internal void UpdatePublishedShift(PublishedShiftCargo shift, ITransactionHelper transaction)
        {
            Log.TraceEntry(shift, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (GetPublishedShift(shift.ShiftId, t).IsApproved)
                {
                    throw new WinTidApplicationException
                    {
                        ResourceName = "WinTid_ShiftPlan_ShiftApprovedCantChange"                        
                    };
                }
                _shiftSqlDb.UpdatePublishedShift(shift, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        public long PublishShift(ShiftCargo shift)
        {
            return PublishShift(shift, null);
        }

        /// <summary>
        /// Validates the shift's schemas before inserting it. The original schema must exist and be
        /// a working schema, and it must have a work schema zone. The selected schema (Mskjema)
        /// must also be found. Any failed condition throws the same "no work hours" parameter
        /// exception. The new shift id comes from the SQL layer.
        /// </summary>
        internal long PublishShift(ShiftCargo shift, ITransactionHelper transaction)
        {
            Log.TraceEntry(shift, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {

                long shiftId;
                //Check if skjema is valid, we must have an arbeidslengde set, and we should not allow publishing a shift for P schema as working schema
                var originalSchemaCargo = _beregningskjemaService.HentBeregningsskjema(shift.OriginalMskjema, t);
                BeregningsskjemaCargo selectedSchemaCargo = null;
                if (originalSchemaCargo != null)
                {
                    // When the selected schema equals the original, a deep copy of the original is
                    // used instead of a second lookup.
                    selectedSchemaCargo = shift.OriginalMskjema != shift.Mskjema ? _beregningskjemaService.HentBeregningsskjema(shift.Mskjema, t) : originalSchemaCargo.DeepCopy();
                }
                if (originalSchemaCargo != null && selectedSchemaCargo != null && originalSchemaCargo.IsWorkingSchema)
                {
                    //We now trust that the original schema is correct, but the original schema might have the FravarSone set to zero
                    var workSchemaZone = _beregningskjemaService.GetWorkSchemeZone(originalSchemaCargo.SkjemaNr, t);
                    if (workSchemaZone == null)
                    {
                        throw new InvalidParameterException(WinTid.WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                    }
                    // The caller's cargo is changed here. If a different, working schema was
                    // selected, OriginalMskjema is overwritten with it before saving. A
                    // non-working selection keeps the original schema number.
                    if (shift.OriginalMskjema != shift.Mskjema && selectedSchemaCargo.IsWorkingSchema)
                    {
                        shift.OriginalMskjema = shift.Mskjema;
                    }
                    shiftId = _shiftSqlDb.PublishShift(shift, t);                                      
                }
                else // the original schema that is sent to this method is either not working schema(P) or it has worked Minutes == 0 then we have an error!
                {
                    throw new InvalidParameterException(WinTid.WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                }
                Log.TraceExit(shiftId);
                return shiftId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public long PublishShift(ShiftCargo shift, ShiftCompetenceCargo[] competences, ShiftDepartmentCargo[] departments, ShiftNotificationCargo[] notifications)
        {
            return PublishShift(shift, competences, departments, notifications, null);
        }

        /// <summary>
        /// Null competence and department arrays are treated as empty. The shift is inserted first,
        /// and its new id is then stamped onto each competence, department and notification
        /// request. All writes share one transaction, so a failure anywhere rolls back the shift
        /// insert as well when this method owns the transaction.
        /// </summary>
        internal long PublishShift(ShiftCargo shift, ShiftCompetenceCargo[] competences, ShiftDepartmentCargo[] departments, ShiftNotificationCargo[] notifications, ITransactionHelper transaction)
        {
            Log.TraceEntry(shift, competences, departments, notifications, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            competences = competences ?? new ShiftCompetenceCargo[] { };
            departments = departments ?? new ShiftDepartmentCargo[] { };
            long shiftId;
            try
            {
                // Passing t, which is never null, makes the inner overload leave abort and
                // finalize to this method.
                shiftId = PublishShift(shift, t);

                foreach (var c in competences)
                {
                    c.ShiftId = shiftId;
                    _shiftSqlDb.AddShiftCompetence(c, t);
                }
                foreach (var d in departments)
                {
                    d.ShiftId = shiftId;
                    _shiftSqlDb.AddShiftDepartment(d, t);
                }

                // Each notification gets its AcceptUrl formatted with the new id as {0}. For
                // example, id 42 fills the placeholder with 42. Each notification also gets the
                // shift's start and end times. A "notified" request row is then saved for the
                // notification's position, using the shift's M and P schemas.
                if (notifications != null && notifications.Length > 0)
                {
                    foreach (ShiftNotificationCargo notification in notifications)
                    {
                        notification.AcceptUrl = string.Format(notification.AcceptUrl, shiftId);
                        notification.ShiftStartTime = shift.FromTime;
                        notification.ShiftEndTime = shift.ToTime;
                        SaveShiftRequestWithNotificationForNewShift(shiftId, notification.PositionId, shift.Mskjema, shift.Pskjema, notification, "notified", t);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit(shiftId);
            return shiftId;
        }

        public void DeletePublishedShift(long shiftId)
        {
            DeletePublishedShift(shiftId, null);
        }

        /// <summary>
        /// Refuses to delete when any request on the shift is approved. Otherwise it removes the
        /// shift's requests, competences and departments, and only then the published shift row,
        /// all in one transaction.
        /// </summary>
        internal void DeletePublishedShift(long shiftId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var publishedShift = GetPublishedShift(shiftId, t);
                var approvedShift = publishedShift.Requests.Any(x => x.IsApproved);
                if (approvedShift)
                {
                    //Business rule - cannot un-approve a shift, you would have to delete the published shift first
                    ThrowForShiftAlreadyAssigned(false);
                }
                _shiftSqlDb.DeleteShiftRequests(shiftId, t);
                _shiftSqlDb.DeleteShiftCompetences(shiftId, t);
                _shiftSqlDb.DeleteShiftDepartments(shiftId, t);
                _shiftSqlDb.DeletePublishedShift(shiftId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>Deletes the published shifts given and considers that there might be non-approved ones inside the list</summary>
        /// <returns>A list of ids corresponding to shifts that have been approved and therefore are not deleted</returns>
        /// <param name="shiftIds">A list of ids corresponding to published shifts to be deleted</param>
        public List<long> DeletePublishedShiftsInList(List<long> shiftIds)
        {
            return DeletePublishedShiftsInList(shiftIds, null);
        }

        /// <summary>
        /// Splits the given ids into deletable ones, meaning shifts that were found and are not
        /// approved, and the rest. Only the deletable ones are removed. The returned list holds
        /// every input id not deleted, which includes ids with no published shift. For example,
        /// with input [1,2,3], shift 2 approved and shift 3 missing, shift 1 is deleted and [2,3]
        /// is returned. Duplicate input ids are kept in the result.
        /// </summary>
        internal List<long> DeletePublishedShiftsInList(List<long> shiftIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var notApprovedShiftIdList = GetPublishedShiftsByIds(shiftIds, t)
                    .Where(x => x.IsApproved == false).Select(x => x.ShiftId).ToList();

                //shifts that are approved will not be deleted due to problems with the FOREIGN KEYS in the stored procedures. Shifts that cannot be deleted will be selected for reporting
                var assignedShifts = shiftIds.Where(x => !notApprovedShiftIdList.Contains(x)).ToList();

                // No delete calls are made when nothing is deletable. The four deletes run
                // dependents first and the shift rows last.
                if (notApprovedShiftIdList.Count > 0)
                {
                    DeleteShiftRequestsInList(notApprovedShiftIdList, t);
                    _shiftSqlDb.DeleteShiftCompetencesInList(notApprovedShiftIdList, t);
                    _shiftSqlDb.DeleteShiftDepartmentsInList(notApprovedShiftIdList, t);
                    _shiftSqlDb.DeletePublishedShiftsInList(notApprovedShiftIdList, t);
                }
                Log.TraceExit(assignedShifts);
                return assignedShifts;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed deleting published shifts in list", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        /// <summary>This method will delete all the shift request for all the shift ids. If listed IDs are already approved, it will still delete the content</summary>
        /// <param name="shiftIds">A list of ids corresponding to published shifts to delete for all positions</param>
        public void DeleteShiftRequestsInList(List<long> shiftIds)
        {
            DeleteShiftRequestsInList(shiftIds, null);
        }

        /// <summary>
        /// Forwards a null positionId, so requests are not limited to one position.
        /// </summary>
        internal void DeleteShiftRequestsInList(List<long> shiftIds, ITransactionHelper transaction)
        {
            DeleteShiftRequestsInListForPosition(shiftIds, null, transaction);
        }

        /// <summary>This method will delete all the shift requests defined in the list that matches id for determined position that you send as paramater.</summary>
        /// <param name="shiftIds">A list of ids corresponding to published shifts defined in shiftrequest. Will match id that is listed in requests with corresponding position</param>
        /// <param name="positionId">The id of the position id that owns the corresponding shift requests that must be deleted</param>
        public void DeleteShiftRequestsInListForPosition(List<long> shiftIds, long? positionId)
        {
            DeleteShiftRequestsInListForPosition(shiftIds, positionId, null);
        }

        /// <summary>
        /// An empty id list skips the database call entirely. positionId is passed through to the
        /// SQL layer, where null is the value used by the all-positions overload.
        /// </summary>
        internal void DeleteShiftRequestsInListForPosition(List<long> shiftIds, long? positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftIds, transaction);
            var t = DataHelper.GetTransactionObject(transaction); 
            try
            {
                if (shiftIds.Count > 0)
                {
                    _shiftSqlDb.DeleteShiftRequestsInListForPosition(shiftIds, positionId, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed deleting shift requests for position ids in list", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public string CancelOrRequestShiftByIdForPosition(AnsattIdentity authIdentity, long shiftId, long positionId, bool cancelRequest = false)
        {
            return CancelOrRequestShiftByIdForPosition(authIdentity, shiftId, positionId, null, cancelRequest);    
        }

        /// <summary>
        /// Checks run in a fixed order, and each failure throws UnauthorizedAccessException with a
        /// resource message. First, the caller's position must equal positionId. Second, the caller
        /// must pass the staffing check. Third, the shift must exist. Fourth, it must not be
        /// approved. Fifth, the position must already have a request row on it. A request then
        /// becomes "pending", and a cancel becomes "cancelled". The returned message is the
        /// requested text or the generic saved text.
        /// </summary>
        public string CancelOrRequestShiftByIdForPosition(AnsattIdentity authIdentity, long shiftId, long positionId, ITransactionHelper transaction, bool cancelRequest = false)
        {
            Log.TraceEntry(authIdentity, shiftId, positionId, cancelRequest);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var message = WinTid.ChangesSuccessfullySaved;
                if (authIdentity.PositionId != positionId)
                {
                    throw new UnauthorizedAccessException(WinTid.Wintid_General_NotAllowed);
                }
                //Check that position is staffing by checking that one of its earliest EXISTING employee ids is staffing
                if (!_employeeService.CheckIfEmployeeIdsUserIsStaffing(authIdentity.EmployeeId))
                {
                    throw new UnauthorizedAccessException(WinTid.Wintid_General_NotAllowed);
                }
                var shift = GetPublishedShift(shiftId, t);
                if (shift == null)
                {
                    throw new UnauthorizedAccessException(WinTid.WinTid_ShiftPlan_ShiftDoesNotExist);
                }
                if (shift.IsApproved)
                {
                    throw new UnauthorizedAccessException(WinTid.WinTid_ShiftPlan_ShiftAlreadyAssigned);
                }
                // A position can request or cancel only if a request row for it already exists,
                // for example one created as "notified" when the shift was published.
                var existingRequest = shift.Requests.FirstOrDefault(x => x.PositionId == positionId);
                if (existingRequest == null)
                {
                    throw new UnauthorizedAccessException(WinTid.Wintid_General_NotAllowed);
                }
                if (!cancelRequest)
                {
                    if (existingRequest.IsPending)
                    {
                        throw new UnauthorizedAccessException(WinTid.WinTid_ShiftPlan_ShiftAlreadyRequested);
                    }
                    // Only primary shifts are checked for overlap. A non-null result from the date
                    // check means the position already holds a primary shift in that time span.
                    if (shift.Type == ShiftTypeEnum.PrimaryShift && CheckIfPositionAssignedToShiftsOnDate(positionId, shift.FromTime, shift.ToTime, t, ShiftTypeEnum.PrimaryShift, true) != null)
                    {
                        throw new UnauthorizedAccessException(WinTid.WinTid_ShiftPlan_PositionAlreadyAssignedToShift);
                    }
                    // Keeps the existing SmsSent flag when turning the request into "pending".
                    // Cancelling resets the flag to false.
                    SaveShiftRequest(positionId, shiftId, "pending", t, shift.Mskjema, existingRequest.SmsSent);
                    message = WinTid.WinTid_ShiftPlan_ShiftRequested;
                }
                else
                {
                    SaveShiftRequest(positionId, shiftId, "cancelled", t, shift.Mskjema, false);
                }
                Log.TraceExit(message);
                return message;
            }
            catch (Exception ex)
            {
                var action = cancelRequest ? "canceling request for" : "requesting";
                Log.TraceCatch(string.Format("Failure {0} shift with id {1} for position {2}", action, shiftId, positionId), ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SaveShiftRequest(long positionId, long shiftId, string status, int mskjema, bool smsSent = false)
        {
            SaveShiftRequest(positionId, shiftId, status, null, mskjema, smsSent);
        }

        /// <summary>
        /// Stamps the request with the current time in database format and leaves the P schema at
        /// Int32.MinValue. The default mskjema of Int32.MinValue is rejected by the cargo overload,
        /// so callers must pass a real schema.
        /// </summary>
        internal void SaveShiftRequest(long positionId, long shiftId, string status, ITransactionHelper transaction, int mskjema = Int32.MinValue, bool smsSent = false)
        {
            var cargo = new ShiftRequestCargo(shiftId, positionId,
                DataHelper.DateTime2dbDateTimeFormat(DateTime.Now), status, smsSent, mskjema, Int32.MinValue);
            SaveShiftRequest(cargo, transaction);
        }

        public void SaveShiftRequestWithNotificationForNewShift(long shiftId, long positionId, int mSchema, int pSchema, ShiftNotificationCargo notification)
        {
            SaveShiftRequestWithNotificationForNewShift(shiftId, positionId, mSchema, pSchema, notification, "notified", null);
        }

        /// <summary>
        /// Inserts the request row directly instead of going through the cargo overload's upsert
        /// and approval checks. The SMS flag is true only when both a notifier and a notification
        /// exist, and a null status becomes "notified".
        /// </summary>
        internal void SaveShiftRequestWithNotificationForNewShift(long shiftId, long positionId, int mSchema, int pSchema,  ShiftNotificationCargo notification, string status, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, positionId, notification, mSchema, pSchema, transaction, status);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var hasNotifier = (_notifier != null && notification != null);
                var cargo = new ShiftRequestCargo(shiftId, positionId,
                DataHelper.DateTime2dbDateTimeFormat(DateTime.Now), status ?? "notified", hasNotifier, mSchema, pSchema);
                _shiftSqlDb.AddShiftRequest(cargo, t);
                if (notification != null)
                {
                    // The notification is sent after the row insert. If the notifier throws, the
                    // insert is rolled back when this method owns the transaction.
                    _notifier?.NotifyShift(notification);
                }
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed saving shift request with notification for a newly published shift", ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SaveNotifiedShiftRequest(long shiftId, ShiftNotificationCargo notification)
        {
            SaveNotifiedShiftRequest(shiftId, notification, null);
        }

        /// <summary>
        /// Unlike the new-shift variant, this goes through the cargo overload, so the approval
        /// checks and the update-or-insert rule apply. The M schema is taken from the notification.
        /// The SMS flag depends only on whether a notifier is configured.
        /// </summary>
        internal void SaveNotifiedShiftRequest(long shiftId, ShiftNotificationCargo notification, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftId, notification, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var hasNotifier = (_notifier != null);
                var cargo = new ShiftRequestCargo(shiftId, notification.PositionId,
                DataHelper.DateTime2dbDateTimeFormat(DateTime.Now), "notified", hasNotifier, notification.Mschema, Int32.MinValue);
                SaveShiftRequest(cargo, t);
                _notifier?.NotifyShift(notification);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }

        public void SaveShiftRequest(ShiftRequestCargo cargo)
        {
            SaveShiftRequest(cargo, null);
        }

        /// <summary>
        /// Enforces the request rules in order. The schema must be set (not Int32.MinValue). No
        /// other position may already be approved on the shift. The cargo itself must not be
        /// approved, since the exception message points approvals to another method. The save then
        /// updates the position's existing request, or inserts one if the position has none.
        /// </summary>
        internal void SaveShiftRequest(ShiftRequestCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (cargo.Mskjema == System.Int32.MinValue)
                {
                    throw new WinTidApplicationException("A shift request must have a schema set")
                    {
                        ResourceName = "WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours"
                    };
                }
                var publishedShift = GetPublishedShift(cargo.ShiftId, t);

                // check if some other position is already Approved to the requested shift (the one list in request to this method)
                var approvedRequest = publishedShift.Requests.Where(x => x.IsApproved == true && x.PositionId != cargo.PositionId).Any();
                if (approvedRequest)
                {
                    ThrowForShiftAlreadyAssigned(false);
                }
                if (cargo.IsApproved)
                {
                    throw new InvalidParameterException("Dont use this method for approving shift requests - use SaveApprovedShiftRequest");
                }
                var request = publishedShift.Requests.FirstOrDefault(x => x.PositionId == cargo.PositionId);
                if (request != null) 
                {
                    UpdateShiftRequest(cargo, t);
                }
                else
                {
                    _shiftSqlDb.AddShiftRequest(cargo, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        //Internal method should only be called by ShiftService (for now)
        private void SaveCalendarDeviation(long positionId, long shiftId, DateTime publishedShiftDate, int mskjema, int pskjema, ITransactionHelper t)
        {
            var existingAvvikCargo = _ansattTilordningService.HentAvvikKalender(positionId, publishedShiftDate, t);
            if (existingAvvikCargo != null)
            {
                Log.Info(String.Format(@"A calendar deviation (skjema_nr={0}) detected and should be overwritten
                        by a new deviation from approved shift request (shift_id={1}). Saving the present deviation entry into historics table",
                    existingAvvikCargo.MSkjemaNr, shiftId));
                _ansattService.SaveHistoricDeviationCargoOnDateForPosition(positionId, publishedShiftDate,
                        existingAvvikCargo.MSkjemaNr, existingAvvikCargo.PSkjemaNr, existingAvvikCargo.ComingFrom, t);
            }
            var newAvvikCargo = 
                new AnsattAvvikKalenderCargo(positionId, publishedShiftDate, mskjema, pskjema, ComingFromTypeEnum.WorkScheduleOverview)
                        { IsNew = existingAvvikCargo == null, IsChanged = true };
            _ansattTilordningService.SavePositionCalendarDeviation(newAvvikCargo, t);
        }
        #endregion

    }
}
