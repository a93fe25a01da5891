/*
 * Validates and removes shift assignments in the shift plan, and wraps lookups of published
 * shifts, all as partial members of the shift service. Validation reads the shift, the position's
 * approved primary shift on that date and the position's calculation schema, then throws
 * exceptions carrying resource names when an assignment breaks a rule. Removal loads the shift,
 * promotes an additional shift to primary or restores the position's calendar deviation, then
 * deletes or marks the request and sends a notification. Most public methods forward to an
 * internal overload with a null transaction. The writing overloads get t from GetTransactionObject
 * and abort and finalize it only when no caller transaction was given; otherwise the caller
 * finishes it.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Utlaan;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using ITransactionHelper = SupportLibrary.Data.ITransactionHelper;
using SupportLibrary.SupportLib;
using Calmeria.Service.Ansatt;
using Calmeria.Resources;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Utlaan;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;

#endregion

namespace Calmeria.Service.ShiftService {
    
    
    public partial class ShiftService : AbstractService {
        
        /// <summary>
        /// Returns normally when every check passes and throws otherwise. Approved shifts are
        /// checked for an existing assignment and unapproved ones for a matching schema with work
        /// hours. The position's calculation schema then decides whether an additional shift and
        /// its reach past midnight are allowed.
        /// </summary>
        internal void ValidateShiftPositionDataChange(long positionId, Calmeria.Cargo.ShiftPlan.PublishedShiftCargo shift, Calmeria.Cargo.ShiftPlan.ShiftSchemaModel originalSchema, Calmeria.Cargo.ShiftPlan.ShiftSchemaModel selectedSchema, Calmeria.Cargo.ShiftPlan.ShiftNotificationCargo notification, bool allowEmptyShiftRequest, Calmeria.Cargo.ShiftPlan.ShiftTypeEnum newShiftType, ITransactionHelper t) {
            if (shift.IsApproved) {
                // Becomes true only when the employee lookup succeeds and returns a cargo whose
                // PositionId equals that of the first approved request. A failed lookup therefore
                // skips the assignment check below.
                var checkFirstApprovedShiftRequestPositionChange = false;
                try {
                    var currentAnsattNr = this._employeeService.GetEmployeePositionCargo(shift.Requests.First(x => x.IsApproved).PositionId, t)?.PositionId;
                    checkFirstApprovedShiftRequestPositionChange = currentAnsattNr == shift.Requests.First(x => x.IsApproved).PositionId;
                } catch (Exception e) {
                    // Any exception from the lookup is treated as the assigned position being
                    // gone. The approved request is deleted within the same transaction and
                    // validation continues.
                    Log.TraceCatch("Looks like the shift was assigned to a position that no longer exists, unassigning the shift.",
                        e);
                    this.DeleteShiftRequest(shift.Requests.First(x => x.IsApproved).PositionId, shift.ShiftId, t);
                }

                if (checkFirstApprovedShiftRequestPositionChange) {
                    // Passes whether the shift is approved for the requested position. The later
                    // clash check for primary shifts passes true instead.
                    ThrowForShiftAlreadyAssigned(shift.IsApprovedFor(positionId));
                }
            } else {
                // For an unapproved shift, the caller's original schema must carry the same code
                // as the shift's OriginalMskjema. A mismatch, or two schemas that both lack work
                // hours, raise the same resource message.
                if (originalSchema.SchemaCode != shift.OriginalMskjema) {
                    throw new SupportLibrary.Exceptions.InvalidParameterException(Calmeria.Resources.WinTid.WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                } else {
                    if (!selectedSchema.HasWorkHours && !originalSchema.HasWorkHours) {
                        throw new SupportLibrary.Exceptions.InvalidParameterException(Calmeria.Resources.WinTid.WinTid_ShiftPlan_CantAssignShiftSchemaNoWorkHours);
                    }
                }
            }

            // Finds the position's approved primary shift on the shift's date, if any. It feeds
            // both the clash check for primary shifts and the fallback schema lookup.
            PublishedShiftCargo overlappedShift = this.ListPublishedShiftsInIntervalContainingPositionsInList(shift.Date, shift.Date, new List<long>(new long[] {
                                positionId}), t).FirstOrDefault(x => (x.IsApprovedFor(positionId) && (x.Type == ShiftTypeEnum.PrimaryShift)));
            BeregningsskjemaCargo ansattCalculationSchemaCargo = null;
            // The position's calculation schema for the day is looked up in order: first the
            // schema dates from _utlaanService, then the calendar date changes whose AnsattNr
            // matches the position. If neither yields a row, the schema stays null.
            var employeeCalculationSchemaDateCargo = this._utlaanService.ListPositionCalculationSchemaDates(new List<long>(new long[] {
                                    positionId}), shift.Date, shift.Date, t).FirstOrDefault();

            if (employeeCalculationSchemaDateCargo != null) {
                ansattCalculationSchemaCargo = this._beregningskjemaService.HentBeregningsskjema(
                    employeeCalculationSchemaDateCargo.SkjemaNr, t);
            } else {
                var employeeCalendarDateChanges = this._ansattTilordningService.GetCalculationSchemesInDateInterval(new List<long>(new long[] {positionId}),
                        new DateTimeInterval(shift.Date, shift.Date, false), t).FirstOrDefault(x => x.AnsattNr == positionId);

                if (employeeCalendarDateChanges != null) {
                    ansattCalculationSchemaCargo =
                        this._beregningskjemaService.HentBeregningsskjema(employeeCalendarDateChanges.MSkjemaNr, t);
                }
            }
            

            // A missing schema counts as not working.
            var isWorkingSchema = ansattCalculationSchemaCargo?.IsWorkingSchema ?? false;

            // When the position's own schema is missing or non-working, the overlapped primary
            // shift's original schema decides instead. That schema also fills in the one used for
            // the day extension check when none was found.
            if (!isWorkingSchema && overlappedShift != null) {
                var overlappedCalculationSchemaCargo = this._beregningskjemaService.HentBeregningsskjema(overlappedShift.OriginalMskjema, t);
                isWorkingSchema = overlappedCalculationSchemaCargo.IsWorkingSchema;
                if (ansattCalculationSchemaCargo == null) {
                    ansattCalculationSchemaCargo = overlappedCalculationSchemaCargo;
                }
            }

            // An additional shift needs a working schema on the day. For example, a position with
            // only a non-working schema and no approved primary shift gets the
            // AssigningAdditionalShiftWorkDayError resource.
            if (shift.Type == ShiftTypeEnum.AdditionalShift && !isWorkingSchema) {
                var assignAdditionalShiftWhenWorkday = new SupportLibrary.Exceptions.ValidationException("Assigning an additional shift requires the position to have a work schema on the day");
                assignAdditionalShiftWhenWorkday.ResourceName = "WinTid_ShiftPlan_AssigningAdditionalShiftWorkDayError";
                throw assignAdditionalShiftWhenWorkday;
            }

            // A primary shift cannot be assigned when the position already holds an approved
            // primary shift on that date.
            if (overlappedShift != null && shift.Type == ShiftTypeEnum.PrimaryShift) {
                ThrowForShiftAlreadyAssigned(true);
            }

            // If my selected day extension is smaller than my current shifts day extension, throw
            if (!selectedSchema.HasWorkHours && shift.Type != ShiftTypeEnum.AdditionalShift) {
                // Holds the hours the original schema reaches past midnight, measured from
                // midnight of its end date, and stays zero when it starts and ends on the same
                // date. For example, 22:00 to 06:30 the next day gives 6.5.
                var currentCalculationSchemaExtensionFromTime = 0.0;
                if (originalSchema.FromTime.Date != originalSchema.ToTime.Date) {
                    currentCalculationSchemaExtensionFromTime =
                        (originalSchema.ToTime - originalSchema.ToTime.Date).TotalHours;  
                }
                

                // Throws when the selected schema's DayExtension is below that value. For example,
                // a DayExtension of 4.0 against 6.5 fails, while 6.5 or more passes.
                if (!(selectedSchema.DayExtension >= currentCalculationSchemaExtensionFromTime)) {
                    var overtimeDueToCalculationSchemaDayExtension = new SupportLibrary.Exceptions.ValidationException("Cant assign a schema with larger day extension than employees current day schema has");
                    overtimeDueToCalculationSchemaDayExtension.ResourceName = "WinTid_ShiftPlan_CantSelectOvertimeSchemaDueToExtension";
                    throw overtimeDueToCalculationSchemaDayExtension;
                }
            }
            // if I have a work schema for the day, and I am adding an additional shift, and the shift ends after my day extension => throw
            else if (shift.Type == ShiftTypeEnum.AdditionalShift & isWorkingSchema) {
             
                // Holds the hours the additional shift reaches past midnight. It is taken from the
                // selected schema if that has work hours, else from the original schema if that
                // has work hours, else left at zero. For example, 18:00 to 01:15 the next day
                // gives 1.25.
                var additionalShiftExtensionFromTime = 0.0;
                if (selectedSchema.HasWorkHours) {
                    if (selectedSchema.FromTime.Date != selectedSchema.ToTime.Date) {
                        additionalShiftExtensionFromTime =
                            (selectedSchema.ToTime - selectedSchema.ToTime.Date).TotalHours;
                    }
                } else if (originalSchema.HasWorkHours) {
                    if (originalSchema.FromTime.Date != originalSchema.ToTime.Date) {
                        additionalShiftExtensionFromTime =
                            (originalSchema.ToTime - originalSchema.ToTime.Date).TotalHours;
                    }
                }

                // The additional shift may reach past midnight only as far as the position's own
                // calculation schema day extension allows. Reaching here means isWorkingSchema is
                // true; when it came from the overlapped shift and no own schema was found,
                // ansattCalculationSchemaCargo holds the overlapped shift's schema.
                if (DatoHelper.GetHoursAndMinutesAsDouble(ansattCalculationSchemaCargo.DognUtvidelse) < additionalShiftExtensionFromTime) {
                    var assignAdditionalDueToDayExtension = new SupportLibrary.Exceptions.ValidationException("Cant assign an additional shift since its end time is larger than current days calculation schema day extension");
                    assignAdditionalDueToDayExtension.ResourceName = "WinTid_ShiftPlan_CantAssignAdditionalDueToExtension";
                    throw assignAdditionalDueToDayExtension;
                }
            }
        }

        /// <summary>
        /// Builds the schema model for one date from preloaded lists. First throws
        /// InvalidOperationException when schemaCargos has no entry with schemaNr. A missing zone
        /// leaves both times at midnight of the date and no zone extension.
        /// </summary>
        private ShiftSchemaModel GetShiftSchemaModel(DateTime date, int schemaNr, BeregningsskjemaListe schemaCargos,
            List<BeregningSkjemaSonerCargo> schemaZoneCargos) {
            BeregningsskjemaCargo schemaCargo = schemaCargos.Values.First(x => x.SkjemaNr == schemaNr);

            var zoneCargo = schemaZoneCargos.FirstOrDefault(x => x.SkjemaNr == schemaNr);
            var fromTime = date;
            var toTime = date;
            double? zoneExtension = null;

            if (zoneCargo != null) {
                fromTime = date.Add(zoneCargo.FravaerSoneStart.TimeOfDay);
                toTime = date.Add(zoneCargo.FravaerSoneSlutt.TimeOfDay);

                // An absence zone that ends earlier in the day than it starts crosses midnight.
                // The end therefore moves to the next day and the zone end time becomes the zone
                // extension. For example, 22:00 to 06:00 gives a toTime of 06:00 on the following
                // day.
                if (toTime < fromTime) {
                    toTime = toTime.AddDays(1);
                    zoneExtension = zoneCargo.FravaerSoneSlutt.GetHoursAndMinutesAsDouble();
                }
            }

            // The day extension comes from the calculation schema itself and does not depend on
            // the zone.
            return new ShiftSchemaModel(fromTime, toTime, schemaCargo.IsWorkingSchema, schemaCargo.DognUtvidelse.GetHoursAndMinutesAsDouble(), zoneExtension, schemaCargo.SkjemaNr, schemaCargo.SkjemaNavn);
        }
        
        
        /// <summary>
        /// Converts an additional shift into a primary shift. Updates the calendar deviation of the position unless the position is long.MinValue.
        /// </summary>
        public void UpgradeAdditionalShiftToPrimaryShift(long positionId, PublishedShiftCargo shift) {
            // Forwards with a null transaction, so the internal overload aborts or finalizes its
            // own transaction.
            UpgradeAdditionalShiftToPrimaryShift(positionId, shift, null);
        }
        
        /// <summary>
        /// Converts an additional shift into a primary shift. Updates the calendar deviation of the position unless the position is long.MinValue.
        /// </summary>
        internal void UpgradeAdditionalShiftToPrimaryShift(long positionId, PublishedShiftCargo shift, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] {
                    positionId,
                    shift,
                    transaction});
            // Without a caller transaction this method owns t, aborting it on failure and
            // finalizing it in the finally block. With one, both steps are left to the caller, so
            // the change commits together with the caller's other work.
            ITransactionHelper t = transaction.GetTransactionObject();
            try {
                // The type is changed on the passed cargo before saving, so the caller's object
                // shows the upgrade even if a later step fails.
                shift.Type = ShiftTypeEnum.PrimaryShift;
                this._shiftSqlDb.UpdatePublishedShift(shift, t);
                // long.MinValue skips the calendar step; RemoveApprovedShiftRequest passes it when
                // the removed shift is itself an additional shift.
                if ((positionId != long.MinValue)) {
                    // Reuses the stored calendar deviation for the date, or creates a new one
                    // flagged IsNew. Either way, MSkjemaNr becomes the shift's schema and
                    // PSkjemaNr is cleared to int.MinValue before saving.
                    var avvikKalender =
                        _ansattTilordningService.HentAvvikKalender(positionId, shift.Date, t) ??
                        new AnsattAvvikKalenderCargo(positionId, shift.Date, shift.Mskjema, int.MinValue,
                            ComingFromTypeEnum.WorkScheduleOverview) { IsNew = true };
                    avvikKalender.MSkjemaNr = shift.Mskjema;
                    avvikKalender.PSkjemaNr = int.MinValue;
                    this._ansattTilordningService.SavePositionCalendarDeviation(avvikKalender, t);
                }
                // The finally block still runs after this return.
                return;
            }
            catch (Exception e) {
                Log.TraceCatch("Failure upgrading an additional shift to primary", e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }
        
        /// <summary>
        /// Removes an approved shift request in the given shift and positionid, which will remove it form the calendar
        /// if approved, and notify the position. Will upgrade additional shift to primary shift, and change the calendar
        /// deviation to the next additional shift if any are found.
        /// </summary>
        public void RemoveApprovedShiftRequest(long positionId, long shiftId, ShiftNotificationCargo notification) {
            // Forwards with a null transaction, so the whole removal runs in a transaction owned
            // by the internal overload.
            RemoveApprovedShiftRequest(positionId, shiftId, notification, null);
        }
        
        /// <summary>
        /// Removes an approved shift request in the given shift and positionid, which will remove it form the calendar
        /// if approved, and notify the position. Will upgrade additional shift to primary shift, and change the calendar
        /// deviation to the next additional shift if any are found.
        /// </summary>
        internal void RemoveApprovedShiftRequest(long positionId, long shiftId, ShiftNotificationCargo notification, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] {
                    positionId,
                    shiftId,
                    notification,
                    transaction});
            // Passing t to the nested calls keeps the promotion, the calendar change and the
            // request deletion in one transaction.
            ITransactionHelper t = transaction.GetTransactionObject();
            try {
                PublishedShiftCargo publishedShift = this.GetPublishedShift(shiftId, t);
                // Only the request of the given position matters. No request at all raises an
                // InvalidParameterException, and an unapproved request raises a
                // ValidationException.
                ShiftRequestCargo shiftRequestCargo = publishedShift.Requests.FirstOrDefault(x => x.PositionId == positionId);
                
                if (shiftRequestCargo != null) {
                    if (!shiftRequestCargo.IsApproved) {
                        var onlyApprovedCanBeDeleted = new SupportLibrary.Exceptions.ValidationException("Only approved shift request can be removed.");
                        onlyApprovedCanBeDeleted.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                        throw onlyApprovedCanBeDeleted;
                    }

                    // Removing a primary shift promotes the first of the position's other approved
                    // additional shifts found for that date, ordered by Date, and moves the
                    // calendar deviation to its schema. Without such a shift, _ansattService
                    // replaces or deletes the deviation for the date.
                    if (publishedShift.Type == ShiftTypeEnum.PrimaryShift) {
                        var nextAdditional = this.ListPublishedShiftsInIntervalContainingPositionsInList(
                                publishedShift.Date, publishedShift.Date, new List<long>(new long[] { positionId }), t)
                            .Where(
                                x => x.Type == ShiftTypeEnum.AdditionalShift && x.IsApprovedFor(positionId)).ToList();

                        if (nextAdditional.Count > 0) {
                            var additionalShift = nextAdditional.OrderBy(x => x.Date).First();
                            UpgradeAdditionalShiftToPrimaryShift(positionId, additionalShift, t);
                        } else {
                            // Remove the published shift from the possible employee calendar deviation
                            _ansattService.
                                ReplaceEmployeeDeviationCalendarFromHistoricOrDeleteIfNotFound(positionId,
                                    publishedShift.Date, t);
                        }
                    }
                    
                    // A removed additional shift is turned into a primary shift with
                    // long.MinValue, so its type changes without touching any position calendar.
                    if (publishedShift.Type == ShiftTypeEnum.AdditionalShift) {
                        this.UpgradeAdditionalShiftToPrimaryShift(long.MinValue, publishedShift, t);
                    }
                   
                    // if sms has been sent for the request, the request should be marked as notified.
                    if (shiftRequestCargo.SmsSent) {
                        // The request is kept with status notified instead of being deleted;
                        // requests without a sent SMS are deleted outright.
                        shiftRequestCargo.Status = "notified";
                        this.UpdateShiftRequest(shiftRequestCargo, t);
                    } else {
                        this._shiftSqlDb.DeleteShiftRequest(positionId, shiftId, t);
                    }
                } else {
                    var positionDoestHaveShiftNotFound = new SupportLibrary.Exceptions.InvalidParameterException("The employee for whom you wish to remove an approved shift must have a shift request that is approved");
                    positionDoestHaveShiftNotFound.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                    throw positionDoestHaveShiftNotFound;
                }

                // The notification is sent last and inside the try, so a notifier failure also
                // aborts an owned transaction. A null notification or notifier skips it.
                if (notification != null && this._notifier != null) {
                    this._notifier.NotifyShift(notification);
                }
                return;
            }
            catch (Exception e) {
                Log.TraceCatch(e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Deletes the shift request of the given position in the given shift.
        /// </summary>
        public void DeleteShiftRequest(long positionId, long shiftId) {
            // Forwards with a null transaction, so the deletion commits on its own.
            DeleteShiftRequest(positionId, shiftId, null);
        }
        
        /// <summary>
        /// Deletes the shift request of the given position in the given shift.
        /// </summary>
        internal void DeleteShiftRequest(long positionId, long shiftId, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] {
                    shiftId, positionId, transaction});
            ITransactionHelper t = transaction.GetTransactionObject();
            try {
                this._shiftSqlDb.DeleteShiftRequest(positionId, shiftId, t);
            }
            catch (Exception e) {
                Log.TraceCatch(e);
                if (transaction == null) {
                    t.Abort();
                }
                throw;
            }
            finally {
                if (transaction == null) {
                    t.FinalizeTransaction();
                }
            }
            // Reached only on success, since the catch block rethrows.
            Log.TraceExit();
        }

        public PublishedShiftCargo GetPublishedShift(long shiftId) {
            return this.GetPublishedShift(shiftId, null);
        }

        /// <summary>
        /// Looks up by id through the interval query with no dates and a single-id filter. Returns
        /// null when no shift with that id comes back.
        /// </summary>
        internal PublishedShiftCargo GetPublishedShift(long shiftId, ITransactionHelper transaction) {
            return this.ListPublishedShiftsInInterval(null, null, transaction, null, null, new List<long>(new long[] {
                            shiftId})).FirstOrDefault(x => x.ShiftId == shiftId);
        }

        public List<PublishedShiftCargo> GetPublishedShiftsByIds(List<long> shiftIds) {
            return this.GetPublishedShiftsByIds(shiftIds, null);
        }

        internal List<PublishedShiftCargo> GetPublishedShiftsByIds(List<long> shiftIds, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] {shiftIds, transaction});
            // Returns whatever the interval query yields for the ids, with no check that every id
            // was found.
            return this.ListPublishedShiftsInInterval(null, null, transaction, null, null, shiftIds);
        }
        
        public List<KeyValuePair<DateTime, PublishedShiftStatusForPosition>> ListShiftsAvailableForPosition(
            int employeeId,
            int departmentId,
            long positionId,
            DateTime fromDate, DateTime toDate,
            List<DateTime> reserveDatesForPosition, 
            List<PublishedShiftCargo> shiftsInInterval = null
        ) {
           // Forwards with null inserted before shiftsInInterval, which is passed through
           // unchanged and is null by default.
           return this.ListShiftsAvailableForPosition(employeeId, departmentId, positionId, fromDate, toDate, reserveDatesForPosition, null, shiftsInInterval);
        }
    }
}
