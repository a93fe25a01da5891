/*
 * Maintains holiday master data (fixed holidays, moveable holidays, holiday types and the holiday
 * list) and builds the per-day yearly calendar, with every read and write delegated to
 * GrunndataSqlDb. Each operation has a public overload that passes a null transaction and an
 * internal overload that does the work. The internal overload gets a transaction object from
 * DataHelper.GetTransactionObject. Only when the caller passed null does that overload abort the
 * object on failure and finalize it in finally. Composite operations such as PlanHolidayForYear
 * hand their own transaction object to every step, so those steps skip the abort and finalize
 * branches and the outermost call settles the whole run. Planning a year clears that year's
 * planned holidays and writes fixed and then moveable holidays, and only then fills the year,
 * month, week and day rows, because day rows copy their holiday type and name from the holiday
 * list.
 */
using System;
using System.Data;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.DataAccess.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Validates and stores one fixed holiday inside the given transaction. Two checks run
        /// before any write: a name clash for the current month and day, then, for new records
        /// only, an existing holiday on the target month and day held in the ...New properties.
        /// </summary>
        internal void SaveFixedHoliday(FixedHolidayCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            // When transaction is null, the abort and finalize branches below treat this object as
            // belonging to this call; otherwise the caller keeps control of finishing it.
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                // The name check uses the current month and day numbers together with the name, so
                // it runs for inserts and updates alike and throws ConstraintException before
                // anything is written.
                if (dao.CheckIfFixedHolidayNameExists(cargo.HellFasteMndNr, cargo.HellFasteDagNummer, cargo.HellFasteNavn,
                    trToUseForDao))
                {
                    throw new ConstraintException("Error: Fixed holiday name = " + cargo.HellFasteNavn + "  already exist. Fixed holiday day no. = " + cargo.HellFasteDagNummer + ", month no. = " + cargo.HellFasteMndNr + " not saved.");
                }

                // IsNew alone decides insert versus update; an update goes to dao.SaveFixedHoliday
                // without the day-and-month duplicate check below.
                if (cargo.IsNew)
                {
                    // For a new record the duplicate check uses HellFasteMndNrNew and
                    // HellFasteDagNummerNew, not the fields used by the name check; a hit throws
                    // ValidationException carrying a ResourceName key instead of inserting a
                    // second holiday on the same day.
                    if (dao.GetFixedHoliday(cargo.HellFasteMndNrNew, cargo.HellFasteDagNummerNew, trToUseForDao) != null)
                    {
                        throw new ValidationException("Error: Fixed holiday month no. = " + cargo.HellFasteMndNrNew + ", day no. = " + cargo.HellFasteDagNummerNew + " already exists. Fixed holiday is not saved.") { ResourceName = "FixedHolidayDayAndMonthAlreadyExists" };
                    }
                    dao.AddFixedHoliday(cargo, trToUseForDao);
                }
                else
                {
                    dao.SaveFixedHoliday(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                // The log message uses the current month and day fields even when it was a new
                // record's target day that clashed.
                Log.TraceCatch("Error while saving Fixed holiday, month no. = " +
                cargo.HellFasteMndNr + ", day no. = " + cargo.HellFasteDagNummer, ex);
                // Only a call that owns its transaction object aborts it; the exception is
                // rethrown either way so an outer caller can abort its own.
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                // Runs on success and on failure alike, after Abort on the failure path, so a
                // transaction object owned by this call is finalized here exactly once.
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The null transaction makes the internal overload responsible for aborting and finalizing
        /// the object it obtains.
        /// </summary>
        public void SaveHoliday(HolidaysCargo cargo)
        {
            SaveHoliday(cargo, null);
        }
        /// <summary>
        /// Inserts or updates one entry in the holiday list, choosing by cargo.IsNew, with no
        /// duplicate check of its own; the planning routines below call it once per generated
        /// holiday date.
        /// </summary>
        internal void SaveHoliday(HolidaysCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (cargo.IsNew)
                {
                    dao.AddHoliday(cargo, trToUseForDao);
                }
                else
                {
                    dao.SaveHoliday(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error while saving  holiday, date = " +
                cargo.HellDato, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void SaveMonth(MonthCargo cargo)
        {
            SaveMonth(cargo, null);
        }
        /// <summary>
        /// Follows the same IsNew insert-or-update pattern as SaveHoliday for month rows; nothing
        /// is validated at this level, so any constraint failure comes from the DAO and is rethrown
        /// after the abort.
        /// </summary>
        internal void SaveMonth(MonthCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (cargo.IsNew)
                {
                    dao.AddMonth(cargo, trToUseForDao);
                }
                else
                {
                    dao.SaveMonth(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void SaveYearCalendar(YearCalendarCargo cargo)
        {
            SaveYearCalendar(cargo, null);
        }
        /// <summary>
        /// Unlike the other savers this one ignores IsNew. It passes cargo.Dato to
        /// IsYearAddedInAarskal and calls dao.SaveYearCalendar when that returns true, otherwise
        /// dao.AddYearCalendar. Running CreateMonth again for dates that check already reports
        /// therefore takes the update path.
        /// </summary>
        internal void SaveYearCalendar(YearCalendarCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (dao.IsYearAddedInAarskal(cargo.Dato,trToUseForDao))
                {
                    dao.SaveYearCalendar(cargo, trToUseForDao);
                }
                else
                {
                    dao.AddYearCalendar(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void SaveYear(YearCargo cargo)
        {
            SaveYear(cargo, null);
        }
        /// <summary>
        /// Inserts or updates one year row by IsNew; on failure the log names AarNr before
        /// rethrowing.
        /// </summary>
        internal void SaveYear(YearCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (cargo.IsNew)
                {
                    dao.AddYear(cargo, trToUseForDao);
                }
                else
                {
                    dao.SaveYear(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error while saving year = " + cargo.AarNr, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void SaveWeek(WeekCargo cargo)
        {
            SaveWeek(cargo, null);
        }
        /// <summary>
        /// Inserts or updates one week row by IsNew; on failure the log names UkeNr before
        /// rethrowing.
        /// </summary>
        internal void SaveWeek(WeekCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (cargo.IsNew)
                {
                    dao.AddWeek(cargo, trToUseForDao);
                }
                else
                {
                    dao.SaveWeek(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error while saving week = " + cargo.UkeNr, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public Boolean IsDateInAarskal(DateTime dato)
        {
            return IsDateInAarskal(dato, null);
        }
        /// <summary>
        /// Strips the time with dato.Date before asking the DAO, so 15 March at 10:30 and 15 March
        /// at 00:00 get the same answer. A DAO failure is rethrown after logging rather than turned
        /// into false.
        /// </summary>
        internal Boolean IsDateInAarskal(DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(dato, transaction);
            var resultat = false;
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                resultat = dao.IsYearAddedInAarskal(dato.Date, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        public DateTime GetMaximumDateInYearlyCalendar()
        {
            return GetMaximumDateInYearlyCalendar(null);
        }
        /// <summary>
        /// Returns from inside try; the finally block still runs after the return value is
        /// computed, so a self-owned transaction object is finalized before the caller receives the
        /// date.
        /// </summary>
        internal DateTime GetMaximumDateInYearlyCalendar(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                var resultat = dao.GetMaximumDateInYearlyCalendar(trToUseForDao);
                Log.TraceExit(resultat);
                return resultat;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching max date in yearly calendar", ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }
        }

        public void LagreHellidagsType(HellidagsTypeCargo c)
        {
            LagreHellidagsType(c, null);
        }
        /// <summary>
        /// Static, so it reaches only static helpers. The order matters: the name check runs first
        /// for new and existing types, then a new type gets its number from the DAO, that number is
        /// checked against the current list, and only then is the type inserted.
        /// </summary>
        internal static void LagreHellidagsType(HellidagsTypeCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();

                // The check receives HellTyperNr as well as the name; for a new record that is
                // whatever number the caller set, because the real number is assigned only
                // afterwards.
                if (dao.CheckIfHellidagsTypeNameExist(c.HellTyperNr, c.HellTyperNavn, trToUseForDao))
                {
                    throw new ConstraintException("Error: Hellidagstype name=" + c.HellTyperNavn + "  already exist. HellidagsTypeNr=" + c.HellTyperNr + " not saved.");
                }

                if (c.IsNew)
                {
                    // Overwrites any number the caller put on a new type with the one the DAO
                    // offers.
                    c.HellTyperNr = dao.GetNextAvailableHellidagsTypeNr(trToUseForDao);
                    // Second guard: if the proposed number already appears among the listed types,
                    // FinnesId is true and ConstraintException is thrown instead of inserting a
                    // duplicate id.
                    if (ListHellidagsTypeCargo(trToUseForDao).FinnesId(c.HellTyperNr))
                    {
                        throw new ConstraintException("Error: Helligdagstype Id=" + c.HellTyperNr + "  already exist. Id=" + c.HellTyperNr + " not saved.");
                    }
                    dao.NyHellidagsType(c, trToUseForDao);
                }
                else
                {
                    dao.LagreHellidagsType(c, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av HelligdagsType, HellTyperType =" +
                        c.HellTyperNr, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public int DeleteMoveableHoliday(int numberOfDays)
        {
            return DeleteMoveableHoliday(numberOfDays, null);
        }
        /// <summary>
        /// Passes numberOfDays straight to the DAO and returns the count it reports; the
        /// parameter's meaning is defined by GrunndataSqlDb.DeleteMoveableHoliday.
        /// </summary>
        internal static int DeleteMoveableHoliday(int numberOfDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(numberOfDays, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var resultat = 0;
            try
            {
                var dao = new GrunndataSqlDb();
                resultat = dao.DeleteMoveableHoliday(numberOfDays, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while deleting Moveable holiday, number of days. =" +
                    numberOfDays, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        public int DeleteFixedHoliday(int monthNo, int dayNo)
        {
            return DeleteFixedHoliday(monthNo, dayNo, null);
        }
        /// <summary>
        /// Deletes by month and day number, for example monthNo 12 and dayNo 25, and returns the
        /// DAO's result; unlike SlettHellidagsType it makes no in-use check first.
        /// </summary>
        internal static int DeleteFixedHoliday(int monthNo, int dayNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(monthNo, dayNo, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var resultat = 0;
            try
            {
                var dao = new GrunndataSqlDb();
                resultat = dao.DeleteFixedHoliday(monthNo, dayNo, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while deleting Fixed holiday, month no. =" +
                    monthNo + ", day no. = " + dayNo, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        public int SlettHellidagsType(int hellTyperNr)
        {
            return SlettHellidagsType(hellTyperNr, null);
        }
        /// <summary>
        /// Refuses deletion with ConstraintException while any table still refers to the type, as
        /// decided by CheckIfHellidagsTypeIsInUse.
        /// </summary>
        internal static int SlettHellidagsType(int hellTyperNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellTyperNr, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var resultat = 0;
            try
            {
                var dao = new GrunndataSqlDb();

                // The check receives this method's transaction object rather than the caller's
                // argument, so its own transaction == null branch is skipped and the object stays
                // usable for the delete that follows.
                if (CheckIfHellidagsTypeIsInUse(hellTyperNr, trToUseForDao))
                {
                    throw new ConstraintException("Error: hellidagstype nr=" + hellTyperNr + "  is in use and can not be removed.");
                }
                resultat = dao.SlettHellidagsType(hellTyperNr, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av HellidagsType, HellTyperType =" +
                        hellTyperNr, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        /// <summary>
        /// Returns true at the first of seven DAO lookups that finds the type number in use,
        /// checking fixed holidays first and calculation extras last. There is no catch block, so a
        /// DAO failure propagates without Abort. The finally block runs on the early true returns
        /// too, but finalizes only when the caller passed null.
        /// </summary>
        internal static Boolean CheckIfHellidagsTypeIsInUse(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsTypeNr, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var dao = new GrunndataSqlDb();
                if (dao.CheckIfHellidagsTypeInHellFaste(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInKalHell(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInKalHellSkift(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInOtDagtype(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInHellBevegelige(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInHell(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
                if (dao.CheckIfHellidagsTypeInCalculationExtras(hellidagsTypeNr, trToUseForDao))
                {
                    return true;
                }
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            // Reached only when every lookup returned false; the early true returns leave before
            // this trace.
            Log.TraceExit(false);
            return false;
        }

        public void PlanHolidayForYear(int year)
        {
            PlanHolidayForYear(year, null);
        }
        /// <summary>
        /// Rebuilds one calendar year from 1 January to 31 December using a single transaction
        /// object, so a failure in any step can be aborted as a whole when this call owns it.
        /// </summary>
        internal void PlanHolidayForYear(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var firstDate = new DateTime(year, 1, 1);
                var lastDate = new DateTime(year, 12, 31);
                // Runs before the holiday passes, so their GetHoliday and SaveHoliday calls see
                // the year as it stands after this delete rather than the previous plan.
                DeleteFromPlannedHoliday(firstDate, lastDate, trToUseForDao);

                HolidayPlanningFixed(year, trToUseForDao);
                // Moveable holidays run after fixed ones. When a moveable date falls on a fixed
                // holiday's date, GetHoliday in that pass finds the fixed entry and SaveHoliday is
                // then called with the moveable name and type.
                HolidayPlanningMoveable(year, trToUseForDao);

                // Must come last: CreateMonth reads each day's holiday with GetHoliday to set
                // HellType and DatoNavn, so the holiday list has to be complete first.
                YearPlanning(year, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while planning holiday", ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Computes Easter Sunday with integer division and remainders only; the month is always 3
        /// or 4. For 2024: jahr1 is 20 and jahr2 is 10. fOstern is 2 + 202 - 110 = 94, and 94 mod
        /// 30 is 4, so bOstern is 25. div is 6 and k is 0. (24 + 6) mod 7 is 2, and (20 - 6 - 0 -
        /// 2) mod 7 is 5, so tOstern is 6. jOstern is then 31, giving 31 March 2024.
        /// </summary>
        internal static DateTime CalculateEasterSundayForYear(int year)
        {
            var bOstern = 0;
            var hOstern = 0;
            var jOstern = 0;
            var tOstern = 0;
            int fOstern;
            var jahr1 = year / 100;
            int jahr2;
            // Math.DivRem is used here and below only for its remainder; the quotient it returns
            // is discarded.
            Math.DivRem(year, 19, out jahr2);
            
            fOstern = (jahr1 - 15) / 2;
            fOstern = fOstern + 202;
            fOstern = fOstern - 11 * jahr2;
            // These corrections apply only when jahr1 exceeds 26 or 38, that is from the year 2700
            // or 3900, and the switch subtracts one more for the listed centuries; for 2024 none
            // of them applies.
            if (jahr1 > 26)
            {
                fOstern = fOstern - 1;
            }
            if (jahr1 > 38)
            {
                fOstern = fOstern - 1;
            }

            switch (jahr1)
            {
                case 21:
                case 24:
                case 25:
                case 33:
                case 36:
                case 37:
                    {
                        fOstern = fOstern - 1;
                    }
                    break;

            }
            Math.DivRem(fOstern, 30, out fOstern);

            bOstern = (21 + fOstern);
            // The base day is reduced by one whenever fOstern is 29, and when fOstern is 28 only
            // if jahr2 is above 10.
            if (fOstern == 29)
            {
                bOstern = bOstern - 1;
            }

            if (fOstern == 28 && jahr2 > 10)
            {
                bOstern = bOstern - 1;
            }
            int div;
            Math.DivRem((bOstern - 19), 7, out div);


            int k;
            // k is (40 - jahr1) mod 4; a 3 becomes 4, and any value above 1 gains one more, so for
            // jahr1 up to 40, k ends as 0, 1, 3 or 5. For jahr1 = 20 it stays 0.
            Math.DivRem((40 - jahr1), 4, out k);

            if (k == 3)
            {
                k = 4;
            }
            if (k > 1)
            {
                k = k + 1;
            }

            // fOstern is reused: it now holds year mod 100, then that value plus its quarter, for
            // example 24 + 6 = 30 for 2024.
            Math.DivRem(year, 100, out fOstern);

            fOstern = fOstern + fOstern / 4;
            int modulo;
            Math.DivRem(fOstern, 7, out modulo);
            fOstern = (20 - div - k - modulo);
            Math.DivRem(fOstern, 7, out fOstern);

            fOstern = fOstern + 1;
            tOstern = fOstern;
            // jOstern counts days from the start of March; a value above 31 rolls into April, so
            // 36 would become 5 April.
            jOstern = bOstern + tOstern;
            if (jOstern > 31)
            {
                jOstern = jOstern - 31;
                hOstern = 4;
            }
            else
            {
                hOstern = 3;
            }
            return new DateTime(year, hOstern, jOstern);
        }

        public void HolidayPlanningMoveable(int year)
        {
            HolidayPlanningMoveable(year, null);
        }
        /// <summary>
        /// Places every moveable holiday for the year by adding its HellBevForskivning day count to
        /// the start date from FindMoveableHolidayStartDate. For example, an offset of 4 on a start
        /// date of 27 March 2024 gives 31 March 2024.
        /// </summary>
        internal void HolidayPlanningMoveable(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var startDate = FindMoveableHolidayStartDate(year, trToUseForDao);
                var moveablesCargos = ListMoveableHolidaysCargo(trToUseForDao);
                // Records are processed in list order; a failure on any one of them stops the loop
                // and is rethrown, leaving earlier SaveHoliday calls in the same transaction
                // object for its owner to abort.
                foreach (MoveableHolidayCargo moveableHolidayCargo in moveablesCargos)
                {
                    var hellDate = startDate.AddDays(moveableHolidayCargo.HellBevForskivning);
                    var calendarCargo=GetHoliday(hellDate, trToUseForDao);
                    // With no entry on that date, the cargo is built through the object
                    // initializer; otherwise the three-argument constructor is used. In both cases
                    // SaveHoliday picks insert or update from the cargo's IsNew, so the value each
                    // construction leaves there decides which DAO call runs.
                    if (calendarCargo == null)
                    {
                        calendarCargo=new HolidaysCargo
                        {
                            HellDato = hellDate,
                            HellNavn = moveableHolidayCargo.HellBevNavn,
                            HellTyperType = moveableHolidayCargo.HellTyperType
                        };
                    }
                    else
                    {
                        calendarCargo=new HolidaysCargo(hellDate, moveableHolidayCargo.HellTyperType, moveableHolidayCargo.HellBevNavn);
                    }
                    SaveHoliday(calendarCargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while adding holidays for year " + year, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }
        }

        public DateTime FindMoveableHolidayStartDate(int year)
        {
            return FindMoveableHolidayStartDate(year, null);
        }
        /// <summary>
        /// The start date is Easter Sunday minus three days when the land system value is
        /// "sverige", and minus four days for any other value, including a missing one. For 2024,
        /// with Easter on 31 March, that gives 28 March or 27 March respectively.
        /// </summary>
        internal DateTime FindMoveableHolidayStartDate(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var yearsAstronomicalEasterDate = CalculateEasterSundayForYear(year);
            var minusDayInterval = new TimeSpan();
            var result = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

            try
            {
                var isSweden = GetWtSystemValue(wtSystemNokkelEnum.land, trToUseForDao);
                String ost;
                // A null value falls back to "norge". The comparison below is exact and
                // case-sensitive, so only the lowercase string "sverige" selects the three-day
                // interval.
                if (isSweden.Value == null)
                {
                    ost = "norge";
                }
                else
                {
                    ost = isSweden.Value;
                }

                if (ost == "sverige")
                {
                    minusDayInterval = new TimeSpan(3, 0, 0, 0);
                }
                else
                {
                    minusDayInterval = new TimeSpan(4, 0, 0, 0);
                }
                result = yearsAstronomicalEasterDate.Subtract(minusDayInterval);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while finding start date for holiday", ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }
        
        public void HolidayPlanningFixed(int year)
        {
            HolidayPlanningFixed(year, null);
        }
        /// <summary>
        /// Writes one holiday per fixed-holiday record for the given year, in the order
        /// ListFixedHolidaysCargo returns them; each date's type comes from BuildHolidayCargo's
        /// weekday lookup.
        /// </summary>
        internal void HolidayPlanningFixed(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                var fixedHolidayCargos = ListFixedHolidaysCargo(trToUseForDao);
                foreach (FixedHolidayCargo fixedHolidayCargo in fixedHolidayCargos)
                {
                    
                    // check if the date is 29.2 but not a leap year
                    if (fixedHolidayCargo.HellFasteDagNummer == 29 && fixedHolidayCargo.HellFasteMndNr == 2)
                    {
                        // 29 February is skipped in non-leap years, because new DateTime(year, 2,
                        // 29) in BuildHolidayCargo would throw ArgumentOutOfRangeException and
                        // stop the whole planning run.
                        if (DateTime.IsLeapYear(year))
                        {
                            var calendarCargo=BuildHolidayCargo(year, fixedHolidayCargo);
                            SaveHoliday(calendarCargo, trToUseForDao);
                        }
                        
                    }
                    // all other than 29.2 just go ahead
                    else
                    {
                        var calendarCargo=BuildHolidayCargo(year, fixedHolidayCargo);
                        SaveHoliday(calendarCargo, trToUseForDao);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while planning fixed holidays for year " + year, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Turns one fixed-holiday record into a holiday-list entry. The month and day numbers
        /// become a date in the given year, and the type comes from the record's column for that
        /// weekday: 25 December 2024 is a Wednesday, so HellTyperOnsdag is used. A month and day
        /// pair that is not a real date, such as 31 April, makes the DateTime constructor throw.
        /// </summary>
        private static HolidaysCargo BuildHolidayCargo(int year, FixedHolidayCargo cargo)
        {
            // The switch covers all seven DayOfWeek values, so this 0 is always replaced for a
            // real date.
            var type = 0;
            var helligdagsdato = new DateTime(year, cargo.HellFasteMndNr, cargo.HellFasteDagNummer);
            switch (helligdagsdato.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    type = cargo.HellTyperMandag;
                    break;
                case DayOfWeek.Tuesday:
                    type = cargo.HellTyperTirsdag;
                    break;
                case DayOfWeek.Wednesday:
                    type = cargo.HellTyperOnsdag;
                    break;
                case DayOfWeek.Thursday:
                    type = cargo.HellTyperTorsdag;
                    break;
                case DayOfWeek.Friday:
                    type = cargo.HellTyperFredag;
                    break;
                case DayOfWeek.Saturday:
                    type = cargo.HellTyperLordag;
                    break;
                case DayOfWeek.Sunday:
                    type = cargo.HellTyperSondag;
                    break;
                    
            }
            return new HolidaysCargo
            {
                HellDato = helligdagsdato,
                HellTyperType = type,
                HellNavn = cargo.HellFasteNavn
            };
        }

        public int DeleteFromPlannedHoliday(DateTime firstDate, DateTime lastDate)
        {
            return DeleteFromPlannedHoliday(firstDate, lastDate, null);
        }
        /// <summary>
        /// Removes planned holidays between the two dates and returns the DAO's count; whether the
        /// bounds are inclusive is defined by DeleteFromPlannedHolidays. PlanHolidayForYear passes
        /// 1 January and 31 December at midnight.
        /// </summary>
        internal static int DeleteFromPlannedHoliday(DateTime firstDate, DateTime lastDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(firstDate, lastDate, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var resultat = 0;
            try
            {
                var dao = new GrunndataSqlDb();
                resultat = dao.DeleteFromPlannedHolidays(firstDate, lastDate, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while deleting from planned holiday, first date " +
                    firstDate + ", last date " + lastDate, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        public int DeleteFromYearCalendar(int year)
        {
            return DeleteFromYearCalendar(year, null);
        }
        /// <summary>
        /// Returns the DAO's result for deleting one year's calendar rows. PlanHolidayForYear does
        /// not call it; day rows that already exist are handled there by the existence check in
        /// SaveYearCalendar.
        /// </summary>
        internal static int DeleteFromYearCalendar(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            var resultat = 0;
            try
            {
                var dao = new GrunndataSqlDb();
                resultat = dao.DeleteFromYearCalendar(year, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while deleting from year calendar, year " +
                    year, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit(resultat);
            return resultat;
        }

        public void YearPlanning(int year)
        {
            YearPlanning(year, null);
        }
        /// <summary>
        /// The four steps run in this order with one transaction object. A failure in any step
        /// skips the rest, and the whole sequence is aborted here only when this call owns the
        /// transaction.
        /// </summary>
        internal void YearPlanning(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                EnterYear(year, trToUseForDao);
                EnterMonths(year, trToUseForDao);
                EnterWeeks(year, trToUseForDao);
                CreateYearCalendar(year, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while planning year " +
                    year, ex);
                if (transaction == null)
                    trToUseForDao.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void CreateYearCalendar(int year)
        {
            CreateYearCalendar(year, null);
        }
        /// <summary>
        /// Month lengths are fixed here rather than derived. February gets 29 days only when
        /// DateTime.IsLeapYear is true (2024, for example) and 28 otherwise (2023), so CreateMonth
        /// never receives a day that DateTime rejects.
        /// </summary>
        internal void CreateYearCalendar(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            try
            {
                //check helligdager - sjekk om dagen er rødt i Hellidagskalender, isahfall : hvilken type
                CreateMonth(year, 1, 31, trToUseForDao);
                if (DateTime.IsLeapYear(year))
                {
                    CreateMonth(year, 2, 29, trToUseForDao);
                }
                else
                {
                    CreateMonth(year, 2, 28, trToUseForDao);
                }
                CreateMonth(year, 3, 31, trToUseForDao);
                CreateMonth(year, 4, 30, trToUseForDao);
                CreateMonth(year, 5, 31, trToUseForDao);
                CreateMonth(year, 6, 30, trToUseForDao);
                CreateMonth(year, 7, 31, trToUseForDao);
                CreateMonth(year, 8, 31, trToUseForDao);
                CreateMonth(year, 9, 30, trToUseForDao);
                CreateMonth(year, 10, 31, trToUseForDao);
                CreateMonth(year, 11, 30, trToUseForDao);
                CreateMonth(year, 12, 31, trToUseForDao);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while creating year calendar for year" +
                    year, ex);
                if (transaction == null)
                    trToUseForDao.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void CreateMonth(int year, int month, int numberOfDays)
        {
            CreateMonth(year, month, numberOfDays, null);
        }
        /// <summary>
        /// Writes one day-calendar row for each day from 1 to numberOfDays. A numberOfDays larger
        /// than the month makes new DateTime throw partway through, after the earlier days were
        /// already saved in the same transaction object.
        /// </summary>
        internal void CreateMonth(int year, int month, int numberOfDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, month, numberOfDays, transaction);
           
            var trToUseForDao = DataHelper.GetTransactionObject(transaction);
            // The month key is built once per call; later the same builder gets a week number in
            // place of the month to form the week key, and yearForWeek starts as the calendar
            // year.
            var monthKey = BuildKeyForMonthAndYear(year, month);
            //Year to use for key for weeks.
            var yearForWeek = year;
            try
            {
                
                //first day of a 52 week year. appears in december
                //29/12 2014, 30/12 2014, 31/12 2014
                //last day of a 52 week year: appears in january
                //1/1 2016, 2/1 2016,3/1 2016, 4/1 2016
                for (var i = 1; i <= numberOfDays; i++)
                {
                    var thisDate = new DateTime(year, month, i);
                    var cargo = new YearCalendarCargo();
                    
                    // yearForWeek is adjusted only in January and December; for all other months
                    // it keeps its initial value, the calendar year.
                    var numberOfWeek = DateTimeHelper.GetWeekNumber(thisDate);
                    //We need to check if the first days of the month are of week 52 or 53 in the previous year always!
                    //if so then use the previous year for the weeknumber
                    //30/12 2014, 31/12 2014.
                    if(month==1)
                    {
                        //thisdates weeknumber is in previous year
                        //fetch year where the week number can exist.
                        if(numberOfWeek==52 ||numberOfWeek==53)
                        {
                            // For example, if 1 January returns week 53, the week key is built
                            // from year - 1 and 53, tying the day to the week that began in the
                            // previous December.
                            yearForWeek = year - 1;
                        }
                        else
                        {
                            yearForWeek = year;
                        }
                    }
                    //We need to check if the last days of the month are of week 1 in the next year always!
                    //if so then use the next year for the weeknumber
                    //1/1 2016, 2/1 2016
                    else if(month==12)
                    {
                        if(numberOfWeek==1)
                        {
                            // For example, if 30 December returns week 1, the key uses year + 1
                            // and 1, so it matches the key of the next year's January days in that
                            // same week.
                            yearForWeek = year + 1;
                            
                        }
                        else
                        {
                            yearForWeek = year;
                        }
                    }
                    
                    cargo.UkeNr = BuildKeyForMonthAndYear(yearForWeek, numberOfWeek);
                    cargo.Dato = thisDate;
                    cargo.AarNr = year;
                    cargo.MndNr = monthKey;
                    // UkedagNr comes from DatoHelper, not DayOfWeek. DagNr is the day of the year,
                    // so 1 March 2024 gives 61 because 2024 is a leap year.
                    cargo.UkedagNr = DatoHelper.GetDayNumberOfWeek(thisDate);
                    cargo.DagNr = thisDate.DayOfYear;

                    // Holidays written by the fixed and moveable passes decide the row: a hit
                    // copies its type and name, and no hit gives type 0 and a name from
                    // BuildDateName using the week number.
                    var hellidag = GetHoliday(thisDate, trToUseForDao);
                    if (hellidag == null)
                    {
                        cargo.HellType = 0;
                        cargo.DatoNavn = BuildDateName(thisDate, numberOfWeek);
                    }
                    else
                    {
                        cargo.HellType = hellidag.HellTyperType;
                        cargo.DatoNavn = hellidag.HellNavn;
                    }
                    // Each day is saved on its own through SaveYearCalendar, which receives this
                    // call's transaction object, so the month is written day by day inside one
                    // transaction.
                    SaveYearCalendar(cargo, trToUseForDao);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error ocurred while creating month " +
                    month, ex);
                if (transaction == null)
                {
                    trToUseForDao.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trToUseForDao.FinalizeTransaction();
                }
            }
        }
    }
}
