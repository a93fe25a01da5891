/*
 * Manages reserve dates for positions and publishes substitution shifts for a set of date
 * intervals. Each operation gets its transaction from DataHelper.GetTransactionObject. When the
 * caller passes a transaction, the method neither aborts nor finalizes it; otherwise it aborts on
 * error and finalizes in finally. Reserve-date changes call ValidatePositionNotApprovedOnDate,
 * then write through the SQL layer and record a data-monitor update, all in that one transaction.
 * Publishing resolves the manager's departments and loads existing shifts, schemas and
 * notifications once for the whole interval. It then publishes one shift per date, collecting
 * per-date failures instead of stopping, and finally sends notifications and saves a shift request
 * for each notified position.
 */
using log4net;
using Newtonsoft.Json;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Service.Approval;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Enhet;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.Assignments;
using Calmeria.Service.Utlaan;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Calmeria.Service.Ansatt;

namespace Calmeria.Service.ShiftService
{
    public partial class ShiftService : AbstractService
    {
        /// <summary>
        /// Public entry point; passing a null transaction makes the internal overload open,
        /// finalize and, on error, abort its own transaction.
        /// </summary>
        public void DeleteShiftReserveDate(long positionId, DateTime date)
        {
            DeleteShiftReserveDate(positionId, date, null);
        }

        internal void DeleteShiftReserveDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
                               {
                                   positionId,
                                   date,
                                   transaction
                               });

            // hvis transaction sendes inn skal den ikke avsluttes her, dette er del av en større transaksjon i kallende funksjon.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Validation runs first, so if it throws nothing is deleted. The data-monitor record
            // is written in the same transaction, so it is kept or rolled back together with the
            // delete.
            try
            {
                _approvalService.ValidatePositionNotApprovedOnDate(positionId, date, t);
                _shiftSqlDb.DeleteShiftReserveDate(positionId, date, t);
                DataMonitorService.SaveDataUpdateForIdentityAndPosition(WinTidDataType.StaffingShiftRequest, new DataMonitorPosition(positionId, date), t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Only a transaction created here is aborted; a caller-supplied one is left for
                // the caller to abort. The bare throw keeps the original stack trace.
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Runs on both the success and failure paths, so an owned transaction is finalized
                // even after Abort has been called.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            // Reached only on success, because the catch block always rethrows.
            Log.TraceExit();
        }


        /// <summary>
        /// fromDate and toDate default to null and are passed on unchanged; a null transaction
        /// makes the internal overload own its transaction.
        /// </summary>
        [Log]
        public void AddShiftReserveDate(long positionId, DateTime date, DateTime? fromDate = null, DateTime? toDate = null)
        {
            AddShiftReserveDate(positionId, date, fromDate, toDate, null);
        }

        [Log]
        internal void AddShiftReserveDate(long positionId, DateTime date, DateTime? fromDate, DateTime? toDate, ITransactionHelper transaction)
        {
            // hvis transaction sendes inn skal den ikke avsluttes her, dette er del av en større transaksjon i kallende funksjon.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _approvalService.ValidatePositionNotApprovedOnDate(positionId, date, t);
                // Unlike the delete, this passes the optional fromDate/toDate range to the SQL
                // layer as given, including null.
                _shiftSqlDb.AddShiftReserveDate(positionId, date, fromDate, toDate, t);
                DataMonitorService.SaveDataUpdateForIdentityAndPosition(WinTidDataType.StaffingShiftRequest, new DataMonitorPosition(positionId, date), t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Returns null when the user has no assigned departments. A non-empty selection is
        /// narrowed to the assigned ids, in selection order; an empty or null selection means all
        /// assigned departments. For example, assigned {3,5,7} and selected {5,9} gives [5].
        /// Selected {9} alone gives an empty array, which the caller treats like null.
        /// </summary>
        private ShiftDepartmentCargo[] GetFilteredDepartmentsFromSelection(string managersUsername, ITransactionHelper t,
            List<int> selectedDepartments)
        {
            var listAssignedDepartments = _assignmentsService.ListAssignedDepartmentsForUser(managersUsername, t).Select(x=>x.DepartmentId).ToList();
            if (listAssignedDepartments.Count == 0)
                return null;

            List<int> managersDepartments;

            if (selectedDepartments != null && selectedDepartments.Count > 0)
            {
                managersDepartments = selectedDepartments.Where(listAssignedDepartments.Contains).ToList();
            }
            else
            {
                managersDepartments = listAssignedDepartments;
            }
            // Each department cargo gets ShiftId -1.
            return managersDepartments.Select(x => new ShiftDepartmentCargo
            {
                DepartmentId = x,
                ShiftId = -1,
               
            }).ToArray();
        }

        public List<ShiftIntervalPublishingFailureModel> PublishSubstitutionShiftsForInterval(ShiftIntervalPublishingModel modelData, string managersUsername, Uri uri, string caller)
        {
            return PublishSubstitutionShiftsForInterval(modelData, managersUsername, uri, caller, null);
        }


        /// <summary>
        /// Returns one failure entry per date that could not be published; successful dates add
        /// nothing. Throws InvalidParameterException when no dates are given.
        /// </summary>
        internal List<ShiftIntervalPublishingFailureModel> PublishSubstitutionShiftsForInterval(ShiftIntervalPublishingModel modelData, string managersUsername, Uri uri, string caller, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
                               {
                                   modelData,
                                   managersUsername,
                                   uri,
                                   caller,
                                   transaction
                               });

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // This throw is inside the try, so an owned transaction is aborted and the
                // exception rethrown by the outer catch.
                if (modelData.DatesOnWhichToPublish == null || modelData.DatesOnWhichToPublish.Count == 0)
                {
                    Log.Info("No dates selected for publishing the shifts");
                    throw new InvalidParameterException();
                }

                List<ShiftIntervalPublishingFailureModel> failures = new List<ShiftIntervalPublishingFailureModel>();

                // Overwrites the caller's modelData.DateInterval. Both ends come from the Start
                // values, so dates starting 3rd 22:00 and 5th 08:00 give the interval 3rd..5th,
                // and the end-day times are not considered.
                modelData.DateInterval = new DateTimeInterval(modelData.DatesOnWhichToPublish.Min(x => x.Start).Date,
                    modelData.DatesOnWhichToPublish.Max(x => x.Start).Date);

                ShiftCompetenceCargo[] competencies = new ShiftCompetenceCargo[0];
                ShiftDepartmentCargo[] departments = GetFilteredDepartmentsFromSelection(managersUsername, t, modelData.SelectedDepartments);

                // With no usable departments, every requested date is reported as a failure and
                // nothing is published. The return is inside the try, so finally still finalizes
                // an owned transaction.
                if (departments == null || (departments.Length == 0))
                {
                    failures =
                        modelData.DatesOnWhichToPublish.Select(
                            x =>
                            new ShiftIntervalPublishingFailureModel()
                                {
                                    FromDate = x.Start,
                                    ToDate = x.End,
                                    ReasonText =
                                        WinTid.WinTid_ShiftPlan_NoDepartmentsAssignedCantPublish
                                })
                            .ToList();

                    Log.TraceExit(failures);
                    return failures;
                }

                // When SelectedSubGroups is null, competencies stays an empty array and
                // selectedCompetencies an empty list.
                var selectedCompetencies = new List<KeyValuePair<int, int>>();
                if ((modelData.SelectedSubGroups != null))
                {
                    competencies = modelData.SelectedSubGroups.Select(
                        competence =>
                        new ShiftCompetenceCargo
                            {
                                ShiftId = -1,
                                GroupId = competence.GroupId,
                                SubGroupId = competence.SubGroupId
                            })
                        .ToArray();

                    selectedCompetencies = competencies.Select(x => new KeyValuePair<int, int>(x.GroupId, x.SubGroupId))
                        .ToList();
                }

                // Loaded once for the whole interval and reused for every per-date check below.
                List<PublishedShiftCargo> existingPublishedShifts =
                    ListPublishedShiftsInInterval(modelData.DateInterval.Start.Date, modelData.DateInterval.End.Date,
                        t);

                // Shifts already published as a substitution for this position whose from and to
                // times exactly match one of the requested intervals.
                var alreadyPublishedShiftsByTheSameSubstitution =
                    existingPublishedShifts.Where(x => x.SubstitutionFor == modelData.PositionId)
                                           .ToList()
                                           .Where(
                                               x => modelData.DatesOnWhichToPublish.Any(y =>
                                                                      x.FromTime == y.Start && x.ToTime == y.End))
                                           .Select(x => new DateTimeInterval(x.FromTime, x.ToTime)).ToList();

                // Calculation-schema dates for the position, fetched once for the interval and
                // matched per date by calendar day.
                var calculationSchemaOnDateList = _utlaanService.ListPositionCalculationSchemaDates(new List<long>() { modelData.PositionId }, modelData.DateInterval.Start,
                   modelData.DateInterval.End, t);
                // Notifications are built once for all dates. They are then split by the flag
                // passed to GetSMSFilteredListOfShiftNotificationCargos: the true list is attached
                // to each shift as it is published, the false list is used after the loop.
                var employeeNotificationsForDatesInList = GetEmployeeNotificationsForDatesInList(managersUsername, caller, modelData.DatesOnWhichToPublish, departments.Select(x => x.DepartmentId).ToList(), selectedCompetencies, uri, t);
                var smsFilteredListOfShiftNotificationCargos = GetSMSFilteredListOfShiftNotificationCargos(employeeNotificationsForDatesInList, true);
                var smsAndEmailNotificationsFilteredListOfShiftNotificationCargos =
                    GetSMSFilteredListOfShiftNotificationCargos(employeeNotificationsForDatesInList, false);

                var shiftIds = new List<ShiftIdDateSchemaModel>();
                // The schema list is loaded once; a date's schema number is accepted only if it
                // appears in this list.
                var beregningSkjemaSonerCargos = _beregningskjemaService.ListBeregningSkjemaSoner(t);

                foreach (DateTimeInterval date in modelData.DatesOnWhichToPublish)
                {
                    // Per-date try/catch: an exception here is logged and recorded as a failure
                    // for this date, and publishing goes on with the next date without aborting
                    // the transaction.
                    try
                    {
                        bool shiftAlreadyPublishedByTheSameSubstitution = alreadyPublishedShiftsByTheSameSubstitution.Any(x => x.End == date.End && x.Start == date.Start);

                        // Matches by calendar day of FromTime only, not exact times, so any
                        // approved published shift that day for this position blocks the date.
                        bool existingPublishedShiftIsApprovedForPosition = existingPublishedShifts.Where(x => x.FromTime.Date == date.Start.Date && x.IsApproved).Where(x => x.IsApprovedFor(modelData.PositionId)).Any();

                        if (shiftAlreadyPublishedByTheSameSubstitution || existingPublishedShiftIsApprovedForPosition)
                        {
                            // When both conditions hold, the already-published reason is reported.
                            string reasonText = shiftAlreadyPublishedByTheSameSubstitution
                                                    ? WinTid.WinTid_ShiftPlan_EmployeeAlreadyHasHisShiftPublishedOnDate
                                                    : WinTid.WinTid_ShiftPlan_PositionAlreadyAssignedToShift;
                            failures.Add(
                                new ShiftIntervalPublishingFailureModel()
                                    {
                                        ReasonText = reasonText,
                                        FromDate =
                                            date.Start,
                                        ToDate = date.End
                                    });
                            continue;
                        }

                        // If no schema row exists for the date, mShiftNumber stays int.MinValue
                        // and the shift is still published. A date is rejected only when a schema
                        // row exists but its SkjemaNr is not in the loaded list.
                        int mShiftNumber = int.MinValue;
                        var calculationSchemaOnDate = calculationSchemaOnDateList.FirstOrDefault(x => x.Dato == date.Start.Date);
                        if (calculationSchemaOnDate != null)
                        {
                            var beregningSkjemaSonerCargo = beregningSkjemaSonerCargos.FirstOrDefault(x => x.SkjemaNr == calculationSchemaOnDate.SkjemaNr);
                            if (beregningSkjemaSonerCargo != null)
                                mShiftNumber = beregningSkjemaSonerCargo.SkjemaNr;
                            else
                            {
                                failures.Add(
                                    new ShiftIntervalPublishingFailureModel()
                                    {
                                        ReasonText =
                                            WinTid.
                                            WinTid_Generell_EmployeeHasNoWorkSchemaOnThatDate,
                                        FromDate = date.Start,
                                        ToDate = date.End
                                    });
                                continue;
                            }
                        }

                        // The schema number is passed in two parameter positions; the shift uses
                        // the exact start and end times of the requested interval.
                        var shift = new ShiftCargo(modelData.DepartmentId, date.Start.Date, mShiftNumber, mShiftNumber, int.MinValue, date.Start, date.End, managersUsername, modelData.PositionId, ShiftTypeEnum.PrimaryShift);

                        // Uses the first notification entry whose FromDate equals date.Start
                        // exactly and has a non-empty list. If there is none, an empty array is
                        // passed.
                        long shiftId = PublishShift(shift, competencies, departments,
                        (smsFilteredListOfShiftNotificationCargos
                                           .FirstOrDefault(x => x.FromDate == date.Start &&
                                                                x.ShiftNotificationCargos != null && x.ShiftNotificationCargos.Count > 0)?.ShiftNotificationCargos?.ToList() ?? new List<ShiftNotificationCargo>()).ToArray(), t);

                        // Only published dates are recorded; the date, id and schema value are
                        // used below to save shift requests.
                        shiftIds.Add(new ShiftIdDateSchemaModel()
                        {
                            Date = date.Start.Date,
                            ShiftId = shiftId,
                            MSchemaValue = mShiftNumber
                        });
                    }
                    catch (Exception ex)
                    {
                        Log.TraceCatch(
                            string.Format("Failed publishing a shift on {0} for {1}",
                                          date.Start.Date.ToShortDateString(),
                                          modelData.PositionId), ex);

                        failures.Add(
                            new ShiftIntervalPublishingFailureModel()
                                {
                                    ReasonText =
                                        WinTid.WinTid_ShiftPlan_FailurePublishingShift,
                                    FromDate =
                                        date.Start,
                                    ToDate = date.End
                                });
                    }
                }

                // Reduces the second notification list to unique cargos per position. Failures are
                // passed in, and it also returns per-date position lists.
                var shiftNotificationDataForPositions =
                                        GetUniquePositionNotificationsForInterval(
                                            uri,
                                            caller,
                                            smsAndEmailNotificationsFilteredListOfShiftNotificationCargos,
                                            failures);

                List<ShiftNotificationCargo> uniqueShiftNotificationCargos =
                    shiftNotificationDataForPositions.UniqueShiftNotificationCargos;
                // Notifications are sent, and shift requests saved, only when at least one unique
                // cargo exists; otherwise no requests are saved for the new shifts.
                if ((uniqueShiftNotificationCargos != null && uniqueShiftNotificationCargos.Count > 0))
                {
                    foreach (ShiftNotificationCargo shiftNotificationCargo in uniqueShiftNotificationCargos)
                    {
                        _notifier.NotifyShift(shiftNotificationCargo);
                    }

                    foreach (var shift in shiftIds)
                    {
                        // Matches the published shift's date to the notification date info; dates
                        // without an entry get no shift requests.
                        var resultList = shiftNotificationDataForPositions.DateInfo.FirstOrDefault(x => x.Date == shift.Date);
                        if (resultList != null)
                        {
                            foreach (var positionId in resultList.PositionIdList)
                            {
                                // Each notified position gets a shift request with status
                                // "notified", written in the same transaction as the published
                                // shifts.
                                SaveShiftRequestWithNotificationForNewShift(shift.ShiftId, positionId,
                                                        shift.MSchemaValue, int.MinValue, null, "notified", t);
                            }
                        }
                    }
                }

                Log.TraceExit(failures);
                return failures;
            }
            catch (Exception ex)
            {
                // Errors outside the per-date loop, such as missing dates, lookups or notification
                // sending, end up here. Any failures already collected are discarded when the
                // exception is rethrown.
                Log.TraceCatch("Failure publishing shifts in list.", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Finalizes only a transaction created by this method, after both the return and
                // the rethrow paths.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }
    }
}
