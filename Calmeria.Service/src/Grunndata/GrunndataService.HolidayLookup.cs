/*
 * Serves calendar and holiday reference data (system settings, the snapshot cutoff date, holidays,
 * years, months, weeks, calendar date names and holiday types) and saves moveable holidays. Most
 * features come in pairs: a public method that passes a null transaction, and an internal overload
 * that takes an ITransactionHelper so callers already inside a transaction can reuse it. Most
 * internal overloads get a working transaction from DataHelper.GetTransactionObject and create a
 * fresh GrunndataSqlDb for one query. They abort and finalize that transaction themselves only
 * when the caller passed none. Exceptions are traced and rethrown unchanged, and successful
 * results are traced on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Service;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;



namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Reads the enable_staffing_2 system value inside the given transaction and reports its
        /// Enabled flag. If the lookup returns null, the ?. and ?? chain yields false instead of
        /// throwing, so a missing setting counts as disabled.
        /// </summary>
        internal bool IsStaffing2Enabled(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
                GetWtSystemValue(wtSystemNokkelEnum.enable_staffing_2, t)?.Enabled ?? false);
        }

        /// <summary>
        /// Public entry point that forwards a null transaction; the internal overload hands it
        /// straight to the repository.
        /// </summary>
        public void SetSnapshotCutoffDate(DateTime? newCutoffDate)
        {
            SetSnapshotCutoffDate(newCutoffDate, transaction: null);
        }

        [Log]
        internal void SetSnapshotCutoffDate(DateTime? newCutoffDate, ITransactionHelper transaction)
        {
            // Unlike the query methods below, this does no GetTransactionObject call and no abort
            // or finalize handling. The transaction, null included, goes to the repository as
            // received, and a null newCutoffDate is forwarded rather than rejected.
            var yearCalendarSnapshotRepository = new YearCalendarSnapshotRepository();
            yearCalendarSnapshotRepository.SaveCutoffDate(newCutoffDate, transaction);
        }

        public DateTime? GetSnapshotCutoffDate()
        {
            return GetSnapshotCutoffDate(transaction: null);
        }

        [Log]
        internal DateTime? GetSnapshotCutoffDate(ITransactionHelper transaction)
        {
            // Same pattern as the setter: a new repository per call, with the caller's
            // transaction, possibly null, passed through untouched.
            var yearCalendarSnapshotRepository = new YearCalendarSnapshotRepository();
            return yearCalendarSnapshotRepository.GetCutoffDate(transaction);
        }

        public string GetCountryFromWtSystem()
        {
            return GetCountryFromWtSystem(transaction: null);
        }

        [Log]
        internal string GetCountryFromWtSystem(ITransactionHelper transaction)
        {
            // When the land value is missing, ?.ToString() gives null and the ?? falls back to the
            // literal "no", so the lambda never yields null.
            return DataHelper.TransactionWrapper(transaction,
                t => HentWTSystemVerdi(wtSystemNokkelEnum.land, t)?.ToString() ?? "no");
        }

        public bool GetBlockLinksInEmail()
        {
            // The setting counts as on only when the value compares equal to "1"; any other value,
            // including null, gives false. Unlike GetCountryFromWtSystem, this calls
            // HentWTSystemVerdi directly with a null transaction instead of going through
            // DataHelper.TransactionWrapper.
            return HentWTSystemVerdi(wtSystemNokkelEnum.block_email_links, transaction: null) == "1";
        }

        public HellidagsTypeCargo HentHellidagsType(int hellTyperType)
        {
            return HentHellidagsType(hellTyperType, transaction: null);
        }

        /// <summary>
        /// Static, so it can be called without a service instance. It and the internal overloads
        /// below share one shape: get a transaction object, run a single GrunndataSqlDb query, and
        /// manage that transaction only when the caller supplied none.
        /// </summary>
        internal static HellidagsTypeCargo HentHellidagsType(int hellTyperType, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { hellTyperType, transaction });

            HellidagsTypeCargo returnValue;
            // t may be a transaction obtained just for this call; the transaction == null checks
            // below decide whether this method owns it.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().HentHellidagsType(hellTyperType, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av HellidagsType, hellTyperType =" + hellTyperType, e);
                // Only a locally obtained transaction is aborted; a caller-supplied one is left
                // alone, so the caller keeps control of its own transaction.
                if (transaction == null)
                    t.Abort();
                // The bare throw rethrows the original exception with its stack trace; the finally
                // block below runs before it leaves the method.
                throw;
            }
            finally
            {
                // Runs on success and after an abort alike, so a locally obtained transaction is
                // finalized once per call either way.
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only on success; a failed call is logged through TraceCatch instead.
            Log.TraceExit(returnValue);

            return returnValue;
        }


        /// <summary>
        /// Public wrapper; the dates interval is passed on unchanged.
        /// </summary>
        public RelationCargoList<HolidaysCargo> GetHolidaysForPeriod(DateTimeInterval dates)
        {
            return GetHolidaysForPeriod(dates, transaction: null);
        }

        internal RelationCargoList<HolidaysCargo> GetHolidaysForPeriod(DateTimeInterval dates,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { dates, transaction });


            RelationCargoList<HolidaysCargo> returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetHolidaysForPeriod(dates, t);
            }
            catch (Exception e)
            {
                // Only dates.Start goes into the message, so a failure log does not show the end
                // of the period.
                Log.TraceCatch("En feil oppsto ved henting av helligdager, fra dato. = " + dates.Start, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public RelationCargoList<HolidaysCargo> GetAllHolidays()
        {
            return GetAllHolidays(transaction: null);
        }

        /// <summary>
        /// Unfiltered counterpart of GetHolidaysForPeriod, with the same transaction handling.
        /// </summary>
        internal RelationCargoList<HolidaysCargo> GetAllHolidays(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            RelationCargoList<HolidaysCargo> returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetAllHolidays(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av helligdager", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Single-day form of GetHolidaysInDateInterval, with no caller transaction.
        /// </summary>
        public HolidaysCargo GetHoliday(DateTime date)
        {
            return GetHoliday(date, transaction: null);
        }

        public List<HolidaysCargo> GetHolidaysInDateInterval(DateTime from, DateTime to)
        {
            return GetHolidaysInDateInterval(from, to, transaction: null);
        }

        internal HolidaysCargo GetHoliday(DateTime date, ITransactionHelper transaction)
        {
            // Queries the interval from date to date and keeps only the first row. A day with no
            // holiday gives an empty list, and FirstOrDefault returns null. If the query returns
            // several rows for that day, the first one listed wins.
            return GetHolidaysInDateInterval(date, date, transaction).FirstOrDefault();
        }

        /// <summary>
        /// Both bounds go to GrunndataSqlDb unchanged; nothing here checks that fromDate is not
        /// after toDate.
        /// </summary>
        internal List<HolidaysCargo> GetHolidaysInDateInterval(DateTime fromDate, DateTime toDate,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fromDate, toDate, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var returnValue = new GrunndataSqlDb().GetHolidaysInDateInterval(fromDate, toDate, t);

                // Exit tracing and the return happen inside try; the finally block still finalizes
                // a local transaction after the return value has been computed.
                Log.TraceExit(returnValue);

                return returnValue;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure getting holidays on dates", e);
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

        public MonthCargo GetMonth(Int32 year)
        {
            return GetMonth(year, transaction: null);
        }

        internal MonthCargo GetMonth(Int32 year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { year, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            // Initialised to null only so the variable is definitely assigned. On failure the
            // method rethrows, so this null is never returned.
            MonthCargo monthCargo = null;
            try
            {
                monthCargo = new GrunndataSqlDb().GetMonth(year, t);
            }
            catch (Exception e)
            {
                // This TraceCatch overload logs the exception without a message, so the failing
                // year is not recorded.
                Log.TraceCatch(e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(monthCargo);

            return monthCargo;
        }

        public YearCalendarCargo GetYearCalendar(DateTime date)
        {
            return GetYearCalendar(date, transaction: null);
        }

        public List<int> ListGeneratedYearsInYearlyCalendar()
        {
            return ListGeneratedYearsInYearlyCalendar(transaction: null);
        }

        /// <summary>
        /// Same own-or-borrow transaction handling as GetHolidaysInDateInterval, with tracing and
        /// the return inside the try block.
        /// </summary>
        internal List<int> ListGeneratedYearsInYearlyCalendar(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var returnValue = new GrunndataSqlDb().ListGeneratedYearsInYearlyCalendar(t);

                Log.TraceExit(returnValue);

                return returnValue;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing generated years in yearly calendar", e);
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
        /// Takes a full DateTime rather than a year number and forwards it unchanged to
        /// GrunndataSqlDb.
        /// </summary>
        internal YearCalendarCargo GetYearCalendar(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { date, transaction });

            YearCalendarCargo returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetYearCalendar(date, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred when getting calendar date = " + date, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public IdOgStrengListe ListYearCalendarDateNames(int year)
        {
            return ListYearCalendarDateNames(year, transaction: null);
        }

        /// <summary>
        /// year is not range-checked here; any int reaches the query as given.
        /// </summary>
        internal IdOgStrengListe ListYearCalendarDateNames(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { year, transaction });

            IdOgStrengListe returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().ListYearCalendarDateNames(year, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred when getting calendar date names  for the year = " + year, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public YearCargo GetYear(Int32 year)
        {
            return GetYear(year, transaction: null);
        }

        /// <summary>
        /// No validation of year happens here; out-of-range values reach the query as they are.
        /// </summary>
        internal YearCargo GetYear(Int32 year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { year, transaction });

            YearCargo returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetYear(year, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred when getting year = " + year, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public WeekCargo GetWeek(int week)
        {
            return GetWeek(week, transaction: null);
        }

        /// <summary>
        /// Only the week number is forwarded, with no year alongside it, and it is not
        /// range-checked.
        /// </summary>
        internal WeekCargo GetWeek(int week, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { week, transaction });

            WeekCargo returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetWeek(week, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred when getting week = " + week, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public MoveableHolidayCargo GetMoveableHoliday(int numberOfDays)
        {
            return GetMoveableHoliday(numberOfDays, transaction: null);
        }

        /// <summary>
        /// numberOfDays is the lookup key. SaveMoveableHoliday runs this same GrunndataSqlDb query
        /// on HellBevForskivning to detect a clash before saving.
        /// </summary>
        internal static MoveableHolidayCargo GetMoveableHoliday(int numberOfDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { numberOfDays, transaction });

            MoveableHolidayCargo returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetMoveableHoliday(numberOfDays, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(
                    "En feil oppsto ved henting av Moveable holiday, number of days. = " + numberOfDays, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public FixedHolidayCargo GetFixedHoliday(Int32 monthNo, Int32 dayNo)
        {
            return GetFixedHoliday(monthNo, dayNo, transaction: null);
        }

        /// <summary>
        /// monthNo and dayNo are forwarded unchecked, so combinations such as day 31 in a 30-day
        /// month reach the query as they are.
        /// </summary>
        internal static FixedHolidayCargo GetFixedHoliday(Int32 monthNo, Int32 dayNo,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { monthNo, dayNo, transaction });

            FixedHolidayCargo returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = new GrunndataSqlDb().GetFixedHoliday(monthNo, dayNo, t);
            }
            catch (Exception e)
            {
                // Both keys go into the message so a failed lookup can be traced to one month and
                // day.
                Log.TraceCatch("En feil oppsto ved henting av Fixed holiday, month no. = " + monthNo +
                               ", day no. = " + dayNo, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }


        public RelationCargoList<MoveableHolidayCargo> ListMoveableHolidaysCargo()
        {
            return ListMoveableHolidaysCargo(transaction: null);
        }

        /// <summary>
        /// Static list query with the same transaction rules as the lookups above.
        /// </summary>
        internal static RelationCargoList<MoveableHolidayCargo> ListMoveableHolidaysCargo(
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<MoveableHolidayCargo> returnValue;
            try
            {
                returnValue = new GrunndataSqlDb().ListMoveableHolidaysCargo(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Bevegelige helligdager", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public RelationCargoList<FixedHolidayCargo> ListFixedHolidaysCargo()
        {
            return ListFixedHolidaysCargo(transaction: null);
        }

        internal static RelationCargoList<FixedHolidayCargo> ListFixedHolidaysCargo(
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<FixedHolidayCargo> returnValue;
            try
            {
                returnValue = new GrunndataSqlDb().ListFixedHolidaysCargo(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Faste helligdager", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }
        public RelationCargoList<PlannedHolidaysCargo> ListPlannedHolidaysCargo(DateTime firstDate, DateTime lastDate)
        {
            return ListPlannedHolidaysCargo(firstDate, lastDate, transaction: null);
        }

        /// <summary>
        /// firstDate and lastDate are forwarded unchanged. Unlike GetHolidaysInDateInterval, this
        /// returns a RelationCargoList of PlannedHolidaysCargo.
        /// </summary>
        internal static RelationCargoList<PlannedHolidaysCargo> ListPlannedHolidaysCargo(DateTime firstDate,
            DateTime lastDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { firstDate, lastDate, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<PlannedHolidaysCargo> returnValue;
            try
            {
                returnValue = new GrunndataSqlDb().ListPlannedHolidaysCargo(firstDate, lastDate, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av Helligdager i systemet", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        public GeneriskIdOgCargoListe<int, HellidagsTypeCargo> ListHellidagsTypeCargo()
        {
            return ListHellidagsTypeCargo(transaction: null);
        }

        /// <summary>
        /// Static list query; the result is an id-to-cargo list keyed by int, built by
        /// GrunndataSqlDb.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, HellidagsTypeCargo> ListHellidagsTypeCargo(
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, HellidagsTypeCargo> returnValue;
            try
            {
                returnValue = new GrunndataSqlDb().ListHellidagsTypeCargo(t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av HellidagsType", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Public wrapper. oldName is the holiday's current name and is required whenever cargo is
        /// not new.
        /// </summary>
        public void SaveMoveableHoliday(MoveableHolidayCargo cargo, string oldName)
        {
            SaveMoveableHoliday(cargo, oldName, transaction: null);
        }

        /// <summary>
        /// Inserts a new moveable holiday or replaces an existing one, and rejects a
        /// HellBevForskivning already used by a different holiday. The lookup, the delete and the
        /// insert all run on the same transaction t, so when this method owns t, the abort on
        /// failure covers the whole save.
        /// </summary>
        internal void SaveMoveableHoliday(MoveableHolidayCargo cargo, string oldName, ITransactionHelper transaction)
        {
            // oldName is not part of the entry trace.
            Log.TraceEntry(new object[] { cargo, transaction });

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var grunndataSqlDb = new GrunndataSqlDb();

                // Update path. Example: editing holiday "A" from 39 to 49 days is rejected if "B"
                // already holds 49. If nothing holds 49, or "A" itself does, "A" is deleted by
                // name and the cargo is inserted.
                if (cargo.IsNew == false)
                {
                    // Without oldName the old row cannot be deleted by name, so the update stops
                    // before any query runs.
                    if (oldName == null)
                        throw new ValidationException("Missing old movable holiday name");

                    var movableHolidayCargo =
                        grunndataSqlDb.GetMoveableHoliday(cargo.HellBevForskivning, t);

                    // string.Equals is ordinal and case-sensitive. A row whose name differs from
                    // oldName only in letter case is therefore treated as a different holiday and
                    // blocks the save.
                    if (movableHolidayCargo != null && !movableHolidayCargo.HellBevNavn.Equals(oldName))
                    {
                        var e = new ValidationException(
                            $"Movable holiday with number {movableHolidayCargo.HellBevForskivning} exists. Movable holiday is not changed.");
                        // ResourceName carries a resource key alongside the message; the insert
                        // path below sets the same key.
                        e.ResourceName = "MoveableHolidayNumberOfDaysAlreadyInUse";
                        throw e;
                    }

                    // The update is a delete of the old name followed by an insert of the cargo,
                    // not an in-place change. A cargo whose name differs from oldName therefore
                    // ends up as a renamed row.
                    grunndataSqlDb.DeleteMoveableHolidayByName(oldName, t);
                    grunndataSqlDb.AddMoveableHoliday(cargo, t);
                }
                else
                {
                    // Insert path: any existing holiday with the same number of days blocks the
                    // save, whatever its name.
                    if (grunndataSqlDb.GetMoveableHoliday(cargo.HellBevForskivning, t) != null)
                    {
                        var e = new ValidationException("Error: Moveable holiday with number of days = " +
                                                        cargo.HellBevForskivning.ToString() +
                                                        " already exists. Moveable holiday is not saved.");
                        e.ResourceName = "MoveableHolidayNumberOfDaysAlreadyInUse";
                        throw e;
                    }

                    grunndataSqlDb.AddMoveableHoliday(cargo, t);
                }
            }
            catch (Exception e)
            {
                // Validation failures thrown above land here too. They are traced and, for a
                // locally owned transaction, aborted before being rethrown to the caller.
                Log.TraceCatch(
                    "Error while saving Moveable holiday with number of days. = " + cargo.HellBevForskivning, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            // Reached only when the save completed without an exception; TraceExit takes no value
            // because nothing is returned.
            Log.TraceExit();
        }
            /// <summary>
            /// Passes a null transaction, the same convention the other public entry points use.
            /// </summary>
            public void SaveFixedHoliday(FixedHolidayCargo cargo)
        {
            SaveFixedHoliday(cargo, transaction: null);
        }
    }
}
