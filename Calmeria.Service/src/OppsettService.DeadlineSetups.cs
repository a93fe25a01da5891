/*
 * Validates, saves and reads deadline setups, each holding deadline types that carry custom
 * messages and dated data with notification items. Validation descends setup, types, messages,
 * data and notification items, then checks that the setup name is unique. Each public method calls
 * an internal overload with a null transaction. The internal overload then opens its own
 * transaction through DataHelper.GetTransactionObject, aborts it on failure and finalizes it in
 * finally; a transaction passed in by the caller is left alone. Saving for one year loads the
 * stored setup, replaces only that calendar year's data and updates the merged result.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.AnsattTilordning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Resources;
using Calmeria.Service.Configuration;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Reminders;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using static Calmeria.Service.Reminders.ReminderService;

namespace Calmeria.Service
{
    public partial class OppsettService : AbstractService
    {
        /// <summary>
        /// Checks every type in the setup and throws ValidationException on the first broken rule.
        /// Null or empty Types pass without any check.
        /// </summary>
        private void ValidateDeadlineSetupTypes(DeadlineSetupCargo setup, ITransactionHelper t)
        {
            if (setup.Types.IsNullOrEmpty()) return;
            foreach (DeadlineSetupTypeCargo type in setup.Types)
            {
                // Each DeadlineType may appear once. With types A, B, A the count for A is 2, so
                // the check throws while visiting the first A.
                if (setup.Types.Count(x => x.DeadlineType == type.DeadlineType) > 1)
                    throw new ValidationException($"Deadline setup cant contain more than one of the same type!");
                // Only existing types must carry the setup's id; types flagged IsNew skip this
                // match.
                if (!type.IsNew && type.SetupId != setup.SetupId)
                    throw new ValidationException($"Deadline type must be tied to the setup by id");
                if (type.PeriodType == PeriodTypeEnum.Period)
                {
                    // HasValue is tested first, so the short-circuit keeps .Value from being read
                    // on a null PeriodSetupId.
                    if (!type.PeriodSetupId.HasValue || !PeriodService.ListPeriodeType(t).ContainsKey(type.PeriodSetupId.Value))
                        throw new ValidationException($"Period setup id not found while setup has period type set to period");
                    // A known period setup is still rejected when it has no generated periods.
                    PeriodeCargoListe periods = _periodService.GetPeriodForPeriodType(type.PeriodSetupId.Value, t);
                    if (periods == null || periods.Count == 0)
                        throw new ValidationException($"Period setup has no generated periods and cannot be used");
                }
                if (type.CustomMessages != null)
                    foreach (DeadlineSetupTypeMessageCargo message in type.CustomMessages)
                    {
                        ValidateDeadlineSetupCustomMessageCargo(message, type);
                    }
                if (type.Data != null)
                    foreach (DeadlineSetupDataCargo typeData in type.Data)
                    {
                        ValidateDeadlineSetupDataCargo(typeData, type);
                    }
            }
        }

        /// <summary>
        /// The name must be 1 to 80 characters. It is checked before the types, so a bad name is
        /// reported ahead of any type error.
        /// </summary>
        private void ValidateDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper t)
        {
            //Validere setup
            if (string.IsNullOrEmpty(setup.SetupName) || setup.SetupName.Length <= 0 || setup.SetupName.Length > 80)
                throw new ValidationException(WinTid.DeadlineSetupNameMustBeBetween);
            ValidateDeadlineSetupTypes(setup, t);

            // The name comparison trims and lowercases both sides and skips the setup's own id, so
            // " Payroll " collides with another setup named "payroll". Renaming a setup to its own
            // name does not collide.
            List<DeadlineSetupCargoMini> existingSetups = ListDeadlineSetupsMini(t);
            string sanitizedName = setup.SetupName.Trim().ToLowerInvariant();
            if (existingSetups.Where(x => x.SetupId != setup.SetupId).Any(x => x.SetupName.Trim().ToLowerInvariant() == sanitizedName))
                throw new ValidationException(WinTid.DeadlineSetupNameAlreadyExists);
        }

        /// <summary>
        /// An existing message must point at its type's id. The remaining rules come from
        /// ReminderService.
        /// </summary>
        private void ValidateDeadlineSetupCustomMessageCargo(DeadlineSetupTypeMessageCargo message, DeadlineSetupTypeCargo type)
        {
            if (!message.IsNew && message.TypeId != type.TypeId)
                throw new ValidationException($"Deadline type id must match the message object type id");
            // This ReminderService is built with null arguments and only used for validation. The
            // type's whole CustomMessages list is passed so each message is checked against its
            // siblings.
            var reminderService = new ReminderService(null, null);
            reminderService.ValidateDeadlineSetupCustomMessageCargo(message, type.CustomMessages, false);
        }

        private void ValidateDeadlineSetupDataCargo(DeadlineSetupDataCargo dataCargo, DeadlineSetupTypeCargo type)
        {
            if (!dataCargo.IsNew && dataCargo.TypeId != type.TypeId)
                throw new ValidationException($"Deadline type id must match the data object type id");
            // Two data objects in one type may not share a SelectedDate.
            if (type.Data.Count(x => x.SelectedDate == dataCargo.SelectedDate) > 1)
                throw new ValidationException(WinTid.DeadlineSetupUniqueDeadlineTypeOnDate);
            // Data objects without at least one notification item are rejected.
            if (dataCargo.NotificationsOnDay.IsNullOrEmpty())
                throw new ValidationException($"Deadline setups date deadline object must have reminder data associated with it");
            foreach (DeadlineSetupNotifItem notifDay in dataCargo.NotificationsOnDay)
            {
                ValidateDeadlineSetupNotifItem(notifDay, dataCargo);
            }
        }

        /// <summary>
        /// Enforces per-item rules on one notification item: a delivery channel, day ranges and
        /// uniqueness within the data object.
        /// </summary>
        private void ValidateDeadlineSetupNotifItem(DeadlineSetupNotifItem notif, DeadlineSetupDataCargo dataCargo)
        {
            //Validationer
            if (!notif.IsNew && dataCargo.DataId != notif.DataId)
                throw new ValidationException($"Deadline setup id must match its notificationObject id");
            // At least one of email or notification must be selected.
            if (!notif.SendEmail && !notif.SendNotif)
                throw new ValidationException(WinTid.DeadlineSetupMustUseEmailOrNotif);
            // This 30-day cap applies to every notification type. It is the same 30 days the
            // yearly filter adds after the end of the year.
            if (notif.NrOfDays > 30)
                throw new ValidationException(string.Format(WinTid.DeadlineReminderMaxDayNr, 30));
            if (notif.StartsAfterDays.HasValue && notif.NotificationType != DeadlineNotifType.DaysAfterDeadlineRepeating)
                throw new ValidationException(WinTid.OnlyRepeatingRemindersUseStartsAfter);
            // Items are unique by type and day count. For example, two DaysBeforeDeadline items
            // with NrOfDays 3 count 2 and throw.
            if (dataCargo.NotificationsOnDay.Count(x => x.NotificationType == notif.NotificationType && x.NrOfDays == notif.NrOfDays) > 1)
                throw new ValidationException(WinTid.OneOrMoreDaysHaveIssuesTheseMustBeResolvedBeforeSaving);
            switch (notif.NotificationType)
            {
                // Repeating items need StartsAfterDays between 0 and 30, and NrOfDays of at least
                // 1. Together with the cap above, NrOfDays stays in 1..30.
                case DeadlineNotifType.DaysAfterDeadlineRepeating:
                    if (!notif.StartsAfterDays.HasValue)
                        throw new ValidationException(WinTid.RepeatingReminderMustHaveStartDay);
                    if (notif.StartsAfterDays.Value < 0 || notif.StartsAfterDays.Value > 30)
                        throw new ValidationException(string.Format(WinTid.ReminderStartsAfterRange, 0, 30));
                    if (notif.NrOfDays < 1)
                        throw new ValidationException(WinTid.DeadlineSetupRepeatingFromFirstDay);
                    break;
                // Before-deadline items accept NrOfDays from 0 to 30.
                case DeadlineNotifType.DaysBeforeDeadline:
                    if (notif.NrOfDays < 0)
                        throw new ValidationException(WinTid.DeadlineSetupReminderBeforeDeadline);
                    break;
                // After-deadline items accept NrOfDays from 0 to 30.
                case DeadlineNotifType.DaysAfterDeadline:
                    if (notif.NrOfDays < 0)
                        throw new ValidationException(WinTid.DeadlineSetupReminderAfterDeadline);
                    break;
            }
        }

        public int SaveDeadlineSetup(DeadlineSetupCargo setup)
        {
            return SaveDeadlineSetup(setup, null);
        }

        /// <summary>
        /// Returns the setup id. For a new setup this is the id from SaveNewDeadlineSetup, which is
        /// written back onto the cargo.
        /// </summary>
        internal int SaveDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                setup, transaction
            });
            // Abort and FinalizeTransaction run only when transaction is null, meaning t was
            // opened here. Callers that pass their own transaction keep control of commit and
            // rollback.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateDeadlineSetup(setup, t);
                if (setup.IsNew)
                    setup.SetupId = SaveNewDeadlineSetup(setup, t);
                else
                    UpdateDeadlineSetup(setup, t);
                Log.TraceExit(setup.SetupId);
                return setup.SetupId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure saving deadline setup with data.", ex);
                // The owned transaction is aborted before the exception is rethrown. The finally
                // block still finalizes it afterwards.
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

        public int SaveDeadlineSetupOnYear(DeadlineSetupCargo setup, int year)
        {
            return SaveDeadlineSetupOnYear(setup, year, null);
        }

        /// <summary>
        /// Updates a setup using only the given year's data from the cargo and keeps the stored
        /// data of other years.
        /// </summary>
        internal int SaveDeadlineSetupOnYear(DeadlineSetupCargo setup, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                setup, year, transaction
            });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A new setup has no stored data to merge, so it is saved whole. Passing t keeps
                // the inner call from finalizing this method's transaction.
                if (setup.IsNew)
                    return SaveDeadlineSetup(setup, t);
                // Validation runs on the incoming cargo, not on the merged setup that is written.
                ValidateDeadlineSetup(setup, t);
                DeadlineSetupCargo currentSetup = GetDeadlineSetupWithDataCombinedFromYear(setup, year, t);
                UpdateDeadlineSetup(currentSetup, t);
                Log.TraceExit(setup.SetupId);
                return setup.SetupId;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure saving deadline setup with data.", ex);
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
        /// Builds the setup to store. It loads the stored setup, takes the incoming name, drops
        /// stored data dated inside the year and adds incoming data dated inside the year. For
        /// 2024: stored dates 2023-12-20 and 2024-03-01 and incoming dates 2024-05-01 and
        /// 2025-01-10 give 2023-12-20 and 2024-05-01. Incoming data outside the year is discarded.
        /// </summary>
        private DeadlineSetupCargo GetDeadlineSetupWithDataCombinedFromYear(DeadlineSetupCargo yearSetup, int year, ITransactionHelper t)
        {
            DeadlineSetupCargo currentSetup = GetDeadlineSetupWithDataById(yearSetup.SetupId, t);
            DateTime startOf = GetStartOfYearDate(year);
            DateTime endOf = GetEndOfYearDate(year);
            DateTimeInterval matchInterval = new DateTimeInterval(startOf, endOf, false);
            currentSetup.SetupName = yearSetup.SetupName;
            // Only types with data are filtered here, so Where is never called on a null Data
            // list.
            foreach (DeadlineSetupTypeCargo type in currentSetup.Types.Where(x => !x.Data.IsNullOrEmpty()))
            {
                type.Data = type.Data.Where(x => !matchInterval.DateExistsInsideIntervalInclusive(x.SelectedDate)).ToList();
            }
            // Without incoming types, stored types left with no data after the year is removed are
            // dropped from the setup.
            if (yearSetup.Types == null)
            {
                currentSetup.Types = currentSetup.Types.Where(x => x.Data?.Count > 0).ToList();
                return currentSetup;
            }
            foreach (DeadlineSetupTypeCargo type in yearSetup.Types)
            {
                // A null Data list is replaced with an empty one so the year filter can run on it.
                if (type.Data == null)
                    type.Data = new List<DeadlineSetupDataCargo>();
                type.Data = type.Data.Where(x => matchInterval.DateExistsInsideIntervalInclusive(x.SelectedDate)).ToList();
                // Types are matched by DeadlineType. An unmatched incoming type is added as a deep
                // copy. A matched type takes the incoming period settings and messages and appends
                // the in-year data. Stored types missing from the incoming cargo keep their
                // out-of-year data.
                DeadlineSetupTypeCargo currentType = currentSetup.Types.Find(x => x.DeadlineType == type.DeadlineType);
                if (currentType == null)
                {
                    currentType = type.DeepCopy();
                    currentSetup.Types.Add(currentType);
                }
                else
                {
                    currentType.PeriodType = type.PeriodType;
                    currentType.PeriodSetupId = type.PeriodSetupId;
                    currentType.PeriodSetting = type.PeriodSetting;
                    currentType.CustomMessages = type.CustomMessages;
                    currentType.Data.AddRange(type.Data);
                }
            }
            return currentSetup;
        }

        public DeadlineSetupYearlyCargo GetDeadlineSetupYearlyCargo(int setupId, int year)
        {
            return GetDeadlineSetupYearlyCargo(setupId, year, null);
        }

        /// <summary>
        /// Loads the setup with all data and narrows each type's data to the window around the
        /// year. A missing setup throws SetupNotFound.
        /// </summary>
        internal DeadlineSetupYearlyCargo GetDeadlineSetupYearlyCargo(int setupId, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                setupId, year
            });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                DeadlineSetupCargo setup = GetDeadlineSetupWithDataById(setupId, t);
                if (setup == null)
                    throw new ValidationException(WinTid.SetupNotFound);
                DeadlineSetupYearlyCargo result = GetDeadlineSetupWithDataOnYearAndAffectingYear(setup, year);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure filtering deadline setup data by year", ex);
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

        private DateTime GetStartOfYearDate(int year)
        {
            return new DateTime(year, 01, 01);
        }

        /// <summary>
        /// January 1 of the next year minus one day is December 31. For 2024 this gives 2024-12-31
        /// at midnight.
        /// </summary>
        private DateTime GetEndOfYearDate(int year)
        {
            var value = new DateTime(year, 01, 01);
            value = value.AddYears(1);
            return value.AddDays(-1);
        }

        /// <summary>
        /// Get data based on a rather messy check. First we take everything in the specified year, then it's supposed to be everything which is effected by it
        /// due to the notif-items that are created along the year stuff. To not load all data we assume that the maximum of nr days it can be effected by is 30 days.
        /// </summary>
        private DeadlineSetupYearlyCargo GetDeadlineSetupWithDataOnYearAndAffectingYear(DeadlineSetupCargo setup, int year)
        {
            // Per-year deadline counts are built from all data before any filtering. Dates
            // 2023-05-01, 2024-02-01 and 2024-07-01 give 2023:1 and 2024:2.
            List<DeadlineSetupYearDeadlineCount> yearsList = setup.Types.SelectMany(x => x.Data).GroupBy(x => x.SelectedDate.Year).Select(x => new DeadlineSetupYearDeadlineCount()
            {
                Year = x.Key,
                NrOfDeadlines = x.Select(y => y).Count()
            }).ToList();
            // Each type's Data is replaced in place on the loaded setup, which is then returned
            // inside the yearly cargo.
            foreach (DeadlineSetupTypeCargo type in setup.Types)
            {
                type.Data = GetDeadlineSetupTypeDataCargosThatAffectYear(type.Data, year);
            }
            return new DeadlineSetupYearlyCargo()
            {
                Setup = setup,
                YearsAndDeadlineCounts = yearsList
            };
        }

        private List<DeadlineSetupDataCargo> GetDeadlineSetupTypeDataCargosThatAffectYear(List<DeadlineSetupDataCargo> allData, int year)
        {
            DateTime startOf = GetStartOfYearDate(year);
            DateTime endOf = GetEndOfYearDate(year);
            // The window starts 100 days before January 1 and ends 30 days after December 31. For
            // 2024 that is 2023-09-23 through 2025-01-30.
            DateTime extended = startOf.AddDays(-100);
            DateTime extendedEnd = endOf.AddDays(30); //Max day count if 30, so if something is suppported to be scheduled in the year endOf - 30 it would catch it
            DateTimeInterval interval = new DateTimeInterval(extended, extendedEnd, false);
            return allData.Where(x => interval.DateExistsInsideIntervalInclusive(x.SelectedDate)).ToList();
        }

        public void RegenerateDeadlineSetupsUsingPeriodSetupId(int periodSetupId)
        {
            RegenerateDeadlineSetupsUsingPeriodSetupId(periodSetupId, null);
        }

        /// <summary>
        /// Re-saves every setup that has a type using the given period setup, all inside one
        /// transaction. Each save runs full validation again, so a period setup left without
        /// periods makes the whole batch throw and abort.
        /// </summary>
        internal void RegenerateDeadlineSetupsUsingPeriodSetupId(int periodSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                periodSetupId, transaction
            });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<DeadlineSetupCargo> allSetups = ListAllDeadlineSetupsWithData(t).Values.ToList();
                // The filtered list is materialized before the loop, so saving does not iterate a
                // live query over the setups.
                foreach (DeadlineSetupCargo setup in allSetups.Where(x => x.Types.Any(y => y.PeriodSetupId == periodSetupId)).ToList())
                {
                    SaveDeadlineSetup(setup, t);
                }
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch($"Failure regenerating deadline setups using period setup id", ex);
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
        /// Setups without types store nothing here. Saving follows the parent-to-child chain the
        /// validators check: types and their messages first, then data with a TypeId, then
        /// notification items with a DataId.
        /// </summary>
        private void SaveAllDeadlineSetupInfo(DeadlineSetupCargo cargo, ITransactionHelper t)
        {
            if (cargo.Types.IsNullOrEmpty())
                return;
            var reminderService = new ReminderService(null, null);
            SaveDeadlineTypeAndCustomMessages(cargo, t);
            SaveDeadlineDataCargosForSetup(cargo, t, reminderService);
            SaveDeadlineNotifCargosForSetup(cargo, t);
        }
    }
}
