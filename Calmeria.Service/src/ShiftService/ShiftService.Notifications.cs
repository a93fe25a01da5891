/*
 * Builds the SMS notification lists for published shifts and the links those messages carry.
 * GetEmployeeNotificationsForDatesInList narrows departments to the user's assignments and loads
 * phone-bearing subscriptions for each date interval. It keeps employees whose position is
 * assigned to the user, who have the selected competences, who are in a selected department and
 * who are available that day, and gives each a per-position request link.
 * GetSMSFilteredListOfShiftNotificationCargos then splits the per-date lists into positions seen
 * on one date or on several. GetUniquePositionNotificationsForInterval folds the multi-date ones
 * into one offer per position. Database calls create their own transaction when none is passed,
 * and only then abort or finalize it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.ShiftPlan;
using Calmeria.Service.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.ShiftService
{
    // ReSharper disable once InconsistentNaming
    public partial class ShiftService : AbstractService
    {
        /// <summary>
        /// The first cargo of each position group is changed in place rather than copied, so the
        /// caller's input lists also see the new Type, AcceptUrl and times.
        /// </summary>
        private ShiftNotificationDataForIntervals GetUniquePositionNotificationsForInterval(Uri uri, string caller, List<ShiftNotificationCargoListForDate> inputList,
            List<ShiftIntervalPublishingFailureModel> failedDateList)
        {
            // The link carried by grouped multi-day offers is the base URL plus the WorkSchedule
            // menu path, with no position or shift id, unlike the one-day link.
            var baseUrl = GetBaseUrlFromUriAndCaller(caller, uri, ConfigurationManager.AppSettings["BaseUrl"]) + WebHovedMenyEnum.WorkSchedule.ToString();
            // Distinct create a random value, so even a list of structs will not work.
            var dateUnregisteredWithoutFailures = new List<ShiftNotificationCargo>();
            foreach (var dateObj in inputList)
            {
                // Dates are matched on calendar day only, so any failure entry on the same day
                // drops the whole date; with an empty failure list every date is kept.
                if (failedDateList.All(x => x.FromDate.Date != dateObj.FromDate.Date))
                {
                    dateUnregisteredWithoutFailures.AddRange(dateObj.ShiftNotificationCargos);
                }
            }

            // GroupBy keeps source order within each group, so First below is the cargo from the
            // earliest date in inputList.
            var grouping = dateUnregisteredWithoutFailures.GroupBy(x => x.PositionId);

            var uniqueResponseObject = new ShiftNotificationDataForIntervals
            {
                DateInfo = new List<PositionIdListOnDate>(),
                UniqueShiftNotificationCargos = new List<ShiftNotificationCargo>()
            };

            foreach (var item in grouping)
            {
                var query = item.Select(x => x).ToList();

                var p = query.First();

                p.Type = ShiftSmsNotification.AvailableShiftsInInterval;

                p.AcceptUrl = baseUrl;
                // Example: cargos of 08:00–16:00 on Monday and 14:00–22:00 on Wednesday give one
                // offer from Monday 08:00 to Wednesday 22:00.
                p.ShiftStartTime = query.Select(x => x.ShiftStartTime).Min();
                p.ShiftEndTime = query.Select(x => x.ShiftEndTime).Max();

                uniqueResponseObject.UniqueShiftNotificationCargos.Add(p);

                foreach (var temp in query)
                {
                    // DateInfo gets one entry per calendar day of shift start, listing every
                    // position that had a cargo that day; two cargos for the same position on one
                    // day add its id twice.
                    if (uniqueResponseObject.DateInfo.All(x => x.Date.Date != temp.ShiftStartTime.Date))
                    {
                        uniqueResponseObject.DateInfo.Add(new PositionIdListOnDate
                        {
                            Date = temp.ShiftStartTime.Date,
                            PositionIdList = new List<long> { temp.PositionId }
                        });
                    }
                    else
                    {
                        uniqueResponseObject.DateInfo.First(x => x.Date == temp.ShiftStartTime.Date).PositionIdList.Add(temp.PositionId);
                    }
                }
            }
            return uniqueResponseObject;
        }

        /// <summary>
        /// Keeps the FromDate/ToDate of every input date, even when its filtered cargo list ends up
        /// empty.
        /// </summary>
        private List<ShiftNotificationCargoListForDate> GetSMSFilteredListOfShiftNotificationCargos(List<ShiftNotificationCargoListForDate> inputList,
            bool returnOneDayNotifications)
        {
            var responseList = new List<ShiftNotificationCargoListForDate>();

            // Make a list, where everyone, who has 2 or more days notifications on it.
            var dateList = inputList.SelectMany(dateObj => dateObj.ShiftNotificationCargos, (dateObj, shiftObj) => shiftObj.PositionId).ToList();


            // Counts are cargos, not dates. Example: position 7 on two dates and position 9 on
            // one: true keeps only 9, false keeps only 7. A position with two cargos on the same
            // date counts as multi-date.
            var positionIdsToAdd = returnOneDayNotifications
                ? dateList.GroupBy(x => x).Where(x => x.Count() == 1).Select(x => x.Key).ToList()
                : dateList.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();

            responseList.AddRange(
                inputList.Select(dateObj => new ShiftNotificationCargoListForDate
                {
                    FromDate = dateObj.FromDate,
                    ToDate = dateObj.ToDate,
                    ShiftNotificationCargos = dateObj.ShiftNotificationCargos.Where(x => positionIdsToAdd.Contains(x.PositionId)).ToList()
                })
            );

            return responseList;
        }

        public List<ShiftNotificationCargoListForDate> GetEmployeeNotificationsForDatesInList(string username, string caller, List<DateTimeInterval> dateIntervalList, 
            List<int> selectedDepartments, List<KeyValuePair<int, int>> selectedCompetences, Uri uri)
        {
            // Passing null makes the internal overload open, abort and finalize its own
            // transaction.
            return GetEmployeeNotificationsForDatesInList(username, caller, dateIntervalList, selectedDepartments, selectedCompetences, uri, null);
        }

        internal List<ShiftNotificationCargoListForDate> GetEmployeeNotificationsForDatesInList(string username, string caller, List<DateTimeInterval> dateIntervalList,
            List<int> selectedDepartments, List<KeyValuePair<int, int>> selectedCompetences, Uri uri, ITransactionHelper transaction)
        {
            Log.TraceEntry(username, caller, dateIntervalList, selectedDepartments, selectedCompetences, uri, transaction);
            // The null check on transaction in catch and finally decides whether this method owns
            // the transaction object returned here.
            var trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                var responseList = new List<ShiftNotificationCargoListForDate>();
                // Check departments for logged on user.
                var assignments = _assignmentsService.ListAssignedDepartmentsForUser(username, trans)?.Select(x => x.DepartmentId).ToList();

                // A user with no assigned departments gets an empty list without any further
                // queries.
                if (assignments == null || assignments.Count == 0)
                {
                    return responseList;
                }

                // Check for selected departments being part of the total departments for user.
                if (selectedDepartments != null && selectedDepartments.Count > 0)
                {
                    // Example: selected {1, 2, 5} with assignments {1, 2, 3} gives {1, 2}; if
                    // nothing overlaps the list becomes empty.
                    assignments = selectedDepartments.Where(assignments.Contains).ToList();
                }
                else
                {
                    var listDeps = _enhetService.ListDepartment(trans)?.Select(x => x.AvdelingNr).ToList();

                    // Treated as a set match: every listed department is assigned and the counts
                    // agree. Only then is the list replaced by an empty one before it goes to the
                    // notification and availability queries.
                    if (listDeps != null && listDeps.All(assignments.Contains) && listDeps.Count == assignments.Count)
                    {
                        assignments = new List<int>();
                    }
                }

                // Only SMSOnPublishedShift subscriptions are read, and entries without a phone
                // number are dropped. A date whose list empties this way still stays in the list.
                var employeeNotificationDateList =
                    _employeeService.ListEmployeeNotificationsForDateList(EmployeeNotificationTypes.SMSOnPublishedShift, dateIntervalList, assignments, trans)
                        .Select(x => new NotificationCargoListForDate
                        {
                            FromDate = x.FromDate,
                            ToDate = x.ToDate,
                            NotificationCargos = x.NotificationCargos.Where(y => !string.IsNullOrEmpty(y.Phone)).ToList()
                        })
                        .ToList();
                if (employeeNotificationDateList.Count == 0)
                {
                    return responseList;
                }

                var employeeAvailabilityForRange = new List<DateListEmployeeAvailability>();

                // Get employees availability for the planned dates interval
                var dates = dateIntervalList.Select(x => x.Start.Date).ToList();

                // Min and Max throw on an empty sequence, so an empty dateIntervalList fails here
                // unless the count check above has already returned.
                var availabilitiesForRange = _shiftPlanService.GetEmployeeAvailabilityInTimeRange(dates.Min(), dates.Max(), assignments, trans);


                foreach (var date in dates)
                {
                    // Availability is matched by calendar day, and only days with at least one
                    // entry are stored.
                    var daylist = availabilitiesForRange.Values.Where(x => x.Date.Date == date.Date).ToList();
                    if (daylist.Count > 0)
                    {
                        employeeAvailabilityForRange.Add(new DateListEmployeeAvailability { Date = date, Availabilities = daylist });
                    }
                }


                // Get the positions assigned to my user
                var userPositionList = _assignmentsService.ListUserAssignedPositions(username, null, trans).Values.ToList();

                // Get Base URL..
                var baseUrl = ConfigurationManager.AppSettings["BaseUrl"];


                foreach (var dateObj in employeeNotificationDateList)
                {
                    // Remove all employees without assignment responsibility..
                    var availabilityForThisDate =
                        employeeAvailabilityForRange.FirstOrDefault(x => x.Date == dateObj.FromDate.Date)?.Availabilities.FirstOrDefault();

                    if (availabilityForThisDate != null)
                    {
                        var newNotificationCargo = new List<ShiftNotificationCargo>();
                        foreach (var emp in dateObj.NotificationCargos)
                        {
                            // The position must be among the user's assigned positions and not
                            // resigned on the shift date.
                            var positionIsAssigned = userPositionList.FirstOrDefault(x =>
                                    x.PositionId == emp.PositionId && !x.IsResignedOn(dateObj.FromDate.Date, false))
                                != null;

                            if (positionIsAssigned)
                            {
                                // Key maps to SubGroupId and Value to GroupId on both sides, so
                                // the selected competences and the employee's skills compare field
                                // for field in CheckIfCompetencesMatch.
                                var competences = selectedCompetences?.Select(x => new ShiftCompetenceModel
                                {
                                    GroupId = x.Value,
                                    SubGroupId = x.Key
                                }).ToList() ?? new List<ShiftCompetenceModel>();

                                var comps = emp.SkillKeyValuePairs?.Select(x => new ShiftCompetenceModel
                                {
                                    GroupId = x.Value,
                                    SubGroupId = x.Key
                                }).ToList() ?? new List<ShiftCompetenceModel>();

                                var hasCompetence = CheckIfCompetencesMatch(competences, comps);

                                // Check if employees is available for this shift..
                                // The difference between fra and til has been checked in SQL already..
                                var isAvailableForThisShift = availabilityForThisDate.Positions.Any(y =>
                                    y.Key == emp.PositionId && !y.Value.IsAbsent && !y.Value.IsSick);

                                // Check if Planned/Only on work days
                                if (isAvailableForThisShift && availabilityForThisDate.Positions.First(y => y.Key == emp.PositionId).Value.IsPlanned && !emp.SendNotifsOnWorkDays)
                                {
                                    isAvailableForThisShift = false;
                                }

                                // With no department selection every department passes; otherwise
                                // the employee's own department must be selected.
                                var departmentIsSelected = selectedDepartments == null || selectedDepartments.Count == 0 ||
                                                           selectedDepartments.Contains(emp.DepartmentId);
                                if (hasCompetence && departmentIsSelected && isAvailableForThisShift)
                                {
                                    // The link keeps a literal {0} placeholder for the shift id
                                    // (see GetPublishedShiftSmsMessageUrl).
                                    newNotificationCargo.Add(new ShiftNotificationCargo
                                    {
                                        PositionId = emp.PositionId,
                                        Phone = emp.Phone,
                                        Type = ShiftSmsNotification.OptIn,
                                        AcceptUrl = GetPublishedShiftSmsMessageUrl(caller, emp.PositionId, uri, baseUrl),
                                        ShiftStartTime = dateObj.FromDate,
                                        ShiftEndTime = dateObj.ToDate
                                    });
                                }
                            }
                        }

                        // Added even when no employee qualified, so each date with availability
                        // appears with a possibly empty cargo list.
                        responseList.Add(new ShiftNotificationCargoListForDate
                        {
                            FromDate = dateObj.FromDate,
                            ToDate = dateObj.ToDate,
                            ShiftNotificationCargos = newNotificationCargo
                        });
                    }
                }

                Log.TraceExit(responseList);
                return responseList;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure getting employees' notifications", e);
                // A transaction passed in by the caller is left for the caller to abort; the
                // exception is rethrown either way.
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // Runs after both success and failure, but only for a transaction created
                    // here.
                    trans.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Example: a resolved base B and positionId 42 give B +
        /// "WorkSchedule/RequestShift?positionId=42&amp;shiftId={0}". The doubled braces in the
        /// format string leave {0} in the result.
        /// </summary>
        public string GetPublishedShiftSmsMessageUrl(string caller, long positionId, Uri uri, string baseUrl = null)
        {
            Log.TraceEntry(caller, positionId, uri, baseUrl);
            try
            {
                baseUrl = GetBaseUrlFromUriAndCaller(caller, uri, baseUrl);
                baseUrl += WebHovedMenyEnum.WorkSchedule.ToString();

                var shiftUrl = string.Format("{0}/RequestShift?positionId={1}&shiftId={{0}}", baseUrl, positionId);

                Log.TraceExit(shiftUrl);
                return shiftUrl;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure getting shift messages URL", e);
                throw;
            }
        }

        public string GetBaseUrlFromUriAndCaller(string caller, Uri uri, string baseUrl = null)
        {
            Log.TraceEntry(caller, uri, baseUrl);
            try
            {
                // With no base URL, everything in the absolute URI before the first occurrence of
                // caller is kept. Otherwise the path between the leading slash and caller is
                // appended to the given base. Example: path "/app/Service/Get" with caller
                // "Service" gives IndexOf 5, so "app/" is appended. If caller is absent, IndexOf
                // returns -1, Substring throws, and the exception is logged and rethrown.
                if (string.IsNullOrEmpty(baseUrl))
                {
                    baseUrl = uri.AbsoluteUri.Substring(0, uri.AbsoluteUri.IndexOf(caller, StringComparison.Ordinal));
                }
                else
                {
                    baseUrl += uri.AbsolutePath.Substring(1, uri.AbsolutePath.IndexOf(caller, StringComparison.Ordinal) - 1);
                }

                Log.TraceExit(baseUrl);
                return baseUrl;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure creating baseUrl", e);
                throw;
            }
        }

        public HashSet<long> MapShiftReservePositionsForDate(DateTime date)
        {
            // Passing null makes the internal overload manage its own transaction.
            return MapShiftReservePositionsForDate(date, null);
        }

        internal HashSet<long> MapShiftReservePositionsForDate(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(date, transaction);
            var trans = DataHelper.GetTransactionObject(transaction);
            HashSet<long> response;
            try
            {
                // The set comes straight from the data layer; it is traced and returned only after
                // the finally block has finalized an owned transaction.
                response = _shiftSqlDb.MapShiftReservePositionsForDate(date, trans);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    trans.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }

            Log.TraceExit(response);
            return response;
        }
    }
} // ReSharper restore InconsistentNaming
