/*
 * Creates calendar reference rows for a year, its twelve months and its weeks, and also holds
 * helpers for assembled absence codes, a payroll cutoff date and a country setting stored as
 * system values. Each Enter method looks up every row by an integer key made from the year and a
 * two-digit month or week number, and inserts only the rows that are missing, so running it again
 * for the same year adds nothing. The public overloads pass a null transaction; the internal ones
 * either join the caller's transaction or open and finish their own. The other helpers run their
 * work through DataHelper.TransactionWrapper with the transaction they are given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Fravaer;

namespace Calmeria.Service.Grunndata
{
    #region GrunndataService

    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Static logger shared by every instance. TraceEntry and TraceExit bracket the Enter
        /// methods, and TraceExit is reached only when no exception escapes.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(GrunndataService));
        /// <summary>
        /// One static data-access object shared by all instances and calls. ListAbsenceCode and
        /// SaveAssembleAbsenceCode use it to read categories and to check category names.
        /// </summary>
        private static readonly GrunndataSqlDb GrunndataSqlDb = new GrunndataSqlDb();

        #region Helper Methods

        public void EnterYear(int year)
        {
            // Passing null makes the internal overload own the transaction: it aborts the
            // transaction on failure and finalizes it in every case.
            EnterYear(year, null);
        }

        internal void EnterYear(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            // With a null argument this yields a new transaction that this method must close.
            // Otherwise the caller's transaction is used, and the caller decides when it is
            // committed or aborted.
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var cargo = GetYear(year, t);

                // A year that already exists is left as it is, so repeated calls do not create
                // duplicates.
                if (cargo == null)
                {
                    cargo = new YearCargo();

                    // The stored name is the resource text WinTid.Aar, a space, and the year
                    // number.
                    var navn = new StringBuilder(WinTid.Aar);
                    navn.Append(" ");
                    navn.Append(year);

                    cargo.AarNr = year;
                    cargo.AarNavn = navn.ToString();

                    SaveYear(cargo, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred while entering year " + year, e);
                // Only a transaction this method opened is aborted here. A caller's transaction is
                // left for the caller to handle, and the exception is rethrown in both cases.
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // Runs after success and also after the abort in the catch block, so a
                    // transaction this method owns is always finalized.
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void EnterMonths(int year)
        {
            EnterMonths(year, null);
        }

        internal void EnterMonths(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Months 1 to 12 are each checked on their own, so a year that is only partly
                // filled gets just its missing months added.
                for (var i = 1; i <= 12; i++)
                {
                    // For example, year 2024 and month 3 give key 202403.
                    var key = BuildKeyForMonthAndYear(year, i);
                    var cargo = GetMonth(key, t);

                    if (cargo == null)
                    {
                        cargo = new MonthCargo();
                        var navn = BuildMonthName(year, i);
                        // BuildMonthName always appends a space and the year, so the name has at
                        // least three characters and Substring cannot fail. For a month text
                        // "March" and year 2024 the short name is "Mar".
                        var kort = navn.Substring(0, 3);

                        cargo.MndNr = key;
                        cargo.MndNavn = navn;
                        cargo.MndNavn3 = kort;

                        SaveMonth(cargo, t);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred while entering months " + year, e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public void EnterWeeks(int year)
        {
            EnterWeeks(year, null);
        }

        internal void EnterWeeks(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            WeekCargo cargo;
            int key;

            var nextYear = year + 1;
            var lastYear = year - 1;

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Weeks 1 to 53 are entered for every year, whatever the year's actual week count.
                // For year 2024 the loop also ensures week 202501 of the next year and weeks
                // 202352 and 202353 of the previous year.
                for (var i = 1; i <= 53; i++)
                {
                    //Only create week 52, 53 of previous year and week 1 of next year if they dont already exist
                    if (i == 1)
                    {
                        // Only runs when i is 1, so week 1 of the following year is checked once
                        // per call.
                        key = BuildKeyForMonthAndYear(nextYear, i);
                        cargo = GetWeek(key, t);

                        if (cargo == null)
                        {
                            cargo = new WeekCargo();
                            // The name is built with nextYear, so it matches the year encoded in
                            // the key.
                            var hozilon = BuildWeekName(nextYear, i);

                            cargo.UkeNr = key;
                            cargo.UkeNavn = hozilon;

                            SaveWeek(cargo, t);
                        }
                    }

                    if (i == 52 || i == 53)
                    {
                        // Only runs when i is 52 or 53, so weeks 52 and 53 of the previous year
                        // exist even if that year was never entered.
                        key = BuildKeyForMonthAndYear(lastYear, i);
                        cargo = GetWeek(key, t);

                        if (cargo == null)
                        {
                            cargo = new WeekCargo();
                            var hozilon = BuildWeekName(lastYear, i);

                            cargo.UkeNr = key;
                            cargo.UkeNavn = hozilon;

                            SaveWeek(cargo, t);
                        }
                    }

                    //Create all weeks of the year
                    key = BuildKeyForMonthAndYear(year, i);
                    // Every pass also checks week i of the requested year itself, after the
                    // optional neighbouring-year week.
                    cargo = GetWeek(key, t);

                    if (cargo == null)
                    {
                        cargo = new WeekCargo();
                        var navn = BuildWeekName(year, i);

                        cargo.UkeNr = key;
                        cargo.UkeNavn = navn;

                        SaveWeek(cargo, t);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("An error occurred while entering weeks", e);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Builds the key as: 
        ///                    Year: YYYY
        ///                    Month MM
        ///                    Extracts out:
        ///                    YYYYMM
        /// </summary>
        /// <param name="year"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private int BuildKeyForMonthAndYear(int year, int value)
        {
            // The number is padded to two digits, so values from 1 to 9 become "01" to "09".
            // Values of 100 or more are not cut and would make the key longer.
            var tmp = value.ToString();
            tmp = tmp.PadLeft(2, '0');

            var buildKey = new StringBuilder(year.ToString());
            buildKey.Append(tmp);

            // A four-digit year and two digits give a six-digit key, for example 2024 and 53 give
            // 202453. A year long enough to push the text past the Int32 range makes int.Parse
            // throw an OverflowException.
            return int.Parse(buildKey.ToString());
        }

        private static string BuildWeekName(int year, int weekNo)
        {
            // Unlike BuildDateName, the week number is not zero-padded here. Week 7 of 2024 gives
            // the WinTid.WinTid_Generell_Uke text, " 7 ", the WinTid.Inside text, and " 2024".
            return WinTid.WinTid_Generell_Uke + " " + weekNo + " " + WinTid.Inside + " " + year;
        }

        private static string BuildDateName(DateTime date, int weekNo)
        {
            var dayOfWeek = date.DayOfWeek;

            var weekNoStr = weekNo.ToString();
            // Pads to two digits, so week 7 shows as "07".
            weekNoStr = weekNoStr.PadLeft(2, '0');

            var day = string.Empty;

            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    day = WinTid.Sunday;
                    break;
                case DayOfWeek.Monday:
                    day = WinTid.Monday;
                    break;
                case DayOfWeek.Tuesday:
                    day = WinTid.Tuesday;
                    break;
                case DayOfWeek.Wednesday:
                    day = WinTid.Wednesday;
                    break;
                case DayOfWeek.Thursday:
                    day = WinTid.Thursday;
                    break;
                case DayOfWeek.Friday:
                    day = WinTid.Friday;
                    break;
                case DayOfWeek.Saturday:
                    day = WinTid.Saturday;
                    break;
            }

            // The result is the localized day name, WinTid.Inside, the week label and the padded
            // week number. The date's year and month do not appear in it.
            return day + " " + WinTid.Inside + " " + WinTid.WinTid_Generell_Uke + " " + weekNoStr;
        }

        private static string BuildMonthName(int year, int monthNo)
        {
            var month = string.Empty;

            // Numbers outside 1 to 12 leave the month text empty, and only the space and the year
            // are returned.
            switch (monthNo)
            {
                case 1:
                    month = WinTid.January;
                    break;
                case 2:
                    month = WinTid.February;
                    break;
                case 3:
                    month = WinTid.March;
                    break;
                case 4:
                    month = WinTid.April;
                    break;
                case 5:
                    month = WinTid.May;
                    break;
                case 6:
                    month = WinTid.June;
                    break;
                case 7:
                    month = WinTid.July;
                    break;
                case 8:
                    month = WinTid.August;
                    break;
                case 9:
                    month = WinTid.September;
                    break;
                case 10:
                    month = WinTid.October;
                    break;
                case 11:
                    month = WinTid.November;
                    break;
                case 12:
                    month = WinTid.December;
                    break;
            }

            var monthYear = new StringBuilder(month);
            monthYear.Append(" ");
            monthYear.Append(year);

            return monthYear.ToString();
        }
        #endregion


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int? GetUnauthorizedAbsenceCode(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                int? unauthorizedAbsenceCode = null;

                // Reads the skoft_kode system value. A missing or empty value gives a null result
                // instead of an error.
                var fravaerkategoriJustering = HentWTSystemVerdi(wtSystemNokkelEnum.skoft_kode, t);

                if (!string.IsNullOrEmpty(fravaerkategoriJustering))
                {
                    // int.Parse throws if the stored text is not a whole number.
                    unauthorizedAbsenceCode = int.Parse(fravaerkategoriJustering);
                    // Adds the same 1000 offset that SaveAssembleAbsenceCode uses to number the
                    // category of a new code. A stored "5" becomes 1005.
                    unauthorizedAbsenceCode = unauthorizedAbsenceCode + 1000;
                }

                return unauthorizedAbsenceCode;
            });
        }


        #region AssembleAbsenceCode

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private GeneriskIdOgCargoListe<int, AssembleCodeCargo> ListAbsenceCode(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var list = new Dictionary<int, AssembleCodeCargo>();
                var absenceDb = new FravaerskodeSqlDB();

                // All categories are loaded once before the loop, and each code's category is
                // looked up in that result.
                var categoryList = GrunndataSqlDb.ListKategorierAlle(t);

                var absenceList = absenceDb.ListAbsenceCodeNotTomorrowCode(t);

                foreach (var absence in absenceList)
                {
                    // Tomorrow codes are excluded from the list and found through their category
                    // number instead, with one query per code.
                    var tomorrowCode = absenceDb.GetTomorrowAbsenceCode(absence.KategoriNr, t);
                    var category = categoryList[absence.KategoriNr];

                    var assembleAbsenceCode = new AssembleCodeCargo(absence.FravaerskodeNr, absence, category, tomorrowCode);

                    // The dictionary is keyed by absence code number, so a duplicated number would
                    // make Add throw an ArgumentException.
                    list.Add(absence.FravaerskodeNr, assembleAbsenceCode);
                }

                return new GeneriskIdOgCargoListe<int, AssembleCodeCargo>(list, false);
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SaveAssembleAbsenceCode(AssembleCodeCargo assembleCodeCargo, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // These two flags, set below, choose which of the save and delete branches run.
                var absenceTomorrow = false;
                var absenceTomorrowChangeRequest = false;
                var absenceService = new FravaerskodeService();


                //Determine if tomorrow is present
                if (assembleCodeCargo.AbsenceTomorrowCode != null && assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr != int.MinValue)
                {
                    // int.MinValue marks a tomorrow code number that has not been set. A tomorrow
                    // code counts as present only if the object exists and its number is set.
                    absenceTomorrow = true;

                    //Check if change request
                    if (assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr != assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr &&
                        assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr != int.MinValue)
                    {
                        // A change request means the tomorrow code had a stored number that
                        // differs from the new one. The old code is deleted further down and
                        // replaced by a new one.
                        absenceTomorrowChangeRequest = true;
                    }
                }

                // This list of existing code numbers is read once and used for every duplicate
                // check in both the new and update branches.
                var absenceCodeList = absenceService.ListAbsenceCode(t);

                //Validate absence and absenect tomorrow 
                if (assembleCodeCargo.AbsenceCode.IsNew)
                {
                    // A new code may not reuse an existing number. All checks in this branch run
                    // before anything is written.
                    if (absenceCodeList.FinnesId(assembleCodeCargo.AbsenceCode.FravaerskodeNr))
                    {
                        throw new ConstraintException("Error: Absence Id=" + assembleCodeCargo.AbsenceCode.FravaerskodeNr + "  already exist." +
                                                      "Fravaerskode =" + assembleCodeCargo.CodeNr + " not saved.");
                    }

                    //Validate absence tomorrow
                    if (absenceTomorrow)
                    {
                        //Absence tomorrow exist
                        if (absenceCodeList.FinnesId(assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr))
                        {
                            throw new ConstraintException("Error: Absence Id=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr +
                                                          "  already exist. Fravaerskode =" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr +
                                                          " not saved.");
                        }

                        //Absence tomorrow Name exist
                        if (absenceService.CheckIfAbsenceNameExist(assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr, assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNavn, t))
                        {
                            throw new ConstraintException("Error: Absence name=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNavn +
                                                          "  already exist. Absence=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr +
                                                          " not saved.");
                        }
                    }

                    // Check if category already exist
                    var categoryList = GrunndataSqlDb.ListKategorierAlle(t);

                    // A new code gets its own category numbered code plus 1000. For example, code
                    // 12 gets category 1012.
                    var categoryNr = assembleCodeCargo.AbsenceCode.FravaerskodeNr + 1000;
                    if (categoryList.ContainsKey(categoryNr))
                    {
                        throw new ConstraintException("Error: already exist a category with nr =" + categoryNr +
                                                      " absence code not saved.");
                    }

                    if (GrunndataSqlDb.CheckIfCategoryNameExist(categoryNr, assembleCodeCargo.AbsenceCode.FravaerskodeNavn, t))
                    {
                        throw new ConstraintException("Error: already exist a category with name =" +
                                                        assembleCodeCargo.AbsenceCode.FravaerskodeNavn + " absence code not saved.");
                    }

                    //Create new category
                    assembleCodeCargo.Category.KategoriNr = categoryNr;
                    // The new category is set up as an absence category that is shown, approved
                    // automatically and included in calculations. It takes the code's name.
                    assembleCodeCargo.Category.KategoriType = (int)KategoriTypeEnum.fravaer;
                    assembleCodeCargo.Category.KategoriNavn = assembleCodeCargo.AbsenceCode.FravaerskodeNavn;
                    assembleCodeCargo.Category.KategoriVis = true;
                    assembleCodeCargo.Category.KategoriAutGodkjen = true;
                    assembleCodeCargo.Category.KategoriBeregn = true;

                    //Associate absence to new parent category
                    assembleCodeCargo.AbsenceCode.KategoriNr = categoryNr;

                    // Both change flags are cleared after the fields are set by hand, before the
                    // objects are saved.
                    assembleCodeCargo.AbsenceCode.IsChanged = false;
                    assembleCodeCargo.Category.IsChanged = false;

                    //Save new category
                    SaveCategory(assembleCodeCargo.Category, t);

                    //Save absence
                    absenceService.SaveAbsenceCode(assembleCodeCargo.AbsenceCode, t);

                    //Save absence tomorrow
                    if (absenceTomorrow)
                    {
                        // Marked as new so that it is saved as an insert. It then copies the main
                        // code's settings before it is saved.
                        assembleCodeCargo.AbsenceTomorrowCode.IsNew = true;
                        assembleCodeCargo.CopyAbsenceCodeSettingsToTomorrowCodeSettings();
                        absenceService.SaveAbsenceCode(assembleCodeCargo.AbsenceTomorrowCode, t);
                    }

                    // The same transaction t is passed on here.
                    SaveAbsenceCodeAuditLogChanges(null, assembleCodeCargo, t);
                }

                else //Update existing codes --Handle update change request
                {
                    var originAbsenceDb = new FravaerskodeSqlDB();
                    // The stored state is read before any update is written, so the audit entry at
                    // the end compares the old values with the new ones.
                    var orginAbsenceCode = absenceService.GetAbsenceCodeCargoById(assembleCodeCargo.AbsenceCode.FravaerskodeNr, t);

                    var originCategoryCode = HentKategoriInfo(assembleCodeCargo.Category.KategoriNr, t);

                    // The existing tomorrow code is found through the category number, the same
                    // way ListAbsenceCode finds it.
                    var originAbsenceTomorrowCode = originAbsenceDb.GetTomorrowAbsenceCode(assembleCodeCargo.Category.KategoriNr, t);

                    var originAssembleCodeCargo = new AssembleCodeCargo(assembleCodeCargo.CodeNr, orginAbsenceCode, originCategoryCode, originAbsenceTomorrowCode);

                    //Update absence
                    if (assembleCodeCargo.AbsenceCode.IsChanged)
                    {
                        absenceService.SaveAbsenceCode(assembleCodeCargo.AbsenceCode, t);
                    }

                    //Update category
                    if (assembleCodeCargo.Category.IsChanged)
                    {
                        // The category name is reset to the code's name before saving, so any
                        // other name given to the category is overwritten.
                        assembleCodeCargo.Category.KategoriNavn = assembleCodeCargo.AbsenceCode.FravaerskodeNavn;
                        UpdateCategoryWithoutCheckForDuplicates(assembleCodeCargo.Category, t);
                    }

                    //Update absence tomorrow
                    if (absenceTomorrow)
                    {
                        //Save new
                        if (assembleCodeCargo.AbsenceTomorrowCode.IsNew || absenceTomorrowChangeRequest)
                        {
                            //New ID Exist
                            if (absenceCodeList.FinnesId(assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr))
                            {
                                throw new ConstraintException("Error: Absence Id=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr + "  already exist." +
                                                              "Fravaerskode =" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr + " not saved.");
                            }

                            //New Name exist
                            if (absenceService.CheckIfAbsenceNameExist(assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr, assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNavn, t))
                            {
                                throw new ConstraintException("Error: Absence name=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNavn +
                                                              "  already exist. Absence=" + assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr +
                                                              " not saved.");
                            }
                        }

                        //Delete old absence code
                        if (absenceTomorrowChangeRequest)
                        {
                            // A tomorrow code that is still in use cannot be renumbered. The check
                            // runs before the delete, so nothing is removed in that case.
                            if (CheckIfAbsenceCodeIsInUse(assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr, t))
                            {
                                throw new ConstraintException("Error: Code nr=" + assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr + "  is in use and can not be changed.");
                            }

                            absenceService.DeleteAbsenceCode(assembleCodeCargo.AbsenceTomorrowCode.OriginalFravaerskodeNr, t);

                            //Delete all "advanced" settings from "absence tomorrow code" and create a new "empty" absence code object to avoid trying to save data that violates referential algorithmic
                            var absenceTomorrowCodeNr = assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNr;
                            var absenceTomorrowCodeName = assembleCodeCargo.AbsenceTomorrowCode.FravaerskodeNavn;

                            // The cargo is replaced by a new object that keeps only the new number
                            // and name. The old object's other settings are not carried over to
                            // the new code, and the copy below fills the settings from the main
                            // code instead.
                            assembleCodeCargo.AbsenceTomorrowCode = new FravaerskodeCargo { FravaerskodeNr = absenceTomorrowCodeNr, FravaerskodeNavn = absenceTomorrowCodeName };
                        }

                        // Runs for both new and existing tomorrow codes, so the tomorrow code
                        // always takes on the main code's current settings before it is saved.
                        assembleCodeCargo.CopyAbsenceCodeSettingsToTomorrowCodeSettings();

                        //Save absence tomorrow
                        absenceService.SaveAbsenceCode(assembleCodeCargo.AbsenceTomorrowCode, t);
                    }

                    //Delete absence tomorrow
                    if (!absenceTomorrow)
                    {
                        // When no tomorrow code is wanted, any existing one for this category is
                        // removed, but only if it is not in use.
                        if (CheckIfTomorrowAbsenceCodeIsInUseByCodeNr(assembleCodeCargo.AbsenceCode.KategoriNr, t))
                        {
                            throw new ConstraintException("Error: Tomorrow code for code =" + assembleCodeCargo.CodeNr + "  is in use and can not be changed.");
                        }

                        absenceService.DeleteAbsenceTomorrowCodeForAbsenceCode(assembleCodeCargo.AbsenceCode.KategoriNr, t);
                    }

                    // Records the difference between the snapshot taken at the start of this
                    // branch and the saved state.
                    SaveAbsenceCodeAuditLogChanges(originAssembleCodeCargo, assembleCodeCargo, t);
                }
            });
        }

        #endregion

        #region Payroll Code Cutoff

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SavePayrollCodeCutoffDate(DateTime? newCutoffDate, ITransactionHelper transaction)
        {
            // The same key is read by GetPayrollcodeCutoffDate, so the two methods stay paired
            // through this system value.
            var snapshotCutoffKey = wtSystemNokkelEnum.snapshot_cutoff_date;

            DataHelper.TransactionWrapper(transaction, t =>
            {
                if (newCutoffDate.HasValue)
                {
                    var value = newCutoffDate.Value;
                    // Stores only the date part, as invariant "yyyy-MM-dd" text, so any time of
                    // day is dropped.
                    var scVerdi = new WtSystemCargo(snapshotCutoffKey, value.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));

                    SaveWtSystemValue(scVerdi, t);
                }
                else
                {
                    // A null date removes the setting. GetPayrollcodeCutoffDate then returns null.
                    DeleteWtSystemValue(snapshotCutoffKey, t);
                }
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private DateTime? GetPayrollcodeCutoffDate(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                //Get System value to determine cutoff DATETIME
                var cutoffDato = GetWtSystemValue(wtSystemNokkelEnum.snapshot_cutoff_date, t);

                //No cutoff date defined, then return null value to indicate cutoff has not yet been performed
                if (cutoffDato == null || string.IsNullOrWhiteSpace(cutoffDato.Value))
                {
                    // A missing row, an empty value or a value of only whitespace all mean that no
                    // cutoff has been set.
                    return (DateTime?)null;
                }
                DateTime cutoffDate;

                //Date exists, then try to parse string to DateTime value
                if (DateTime.TryParse(cutoffDato.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out cutoffDate))
                {
                    // Any time of day in a value that was edited by hand is dropped, so callers
                    // always get midnight.
                    return cutoffDate.Date;
                }
                // A value that is present but cannot be parsed is treated as an error and is not
                // read as "no cutoff".
                throw new WinTidApplicationException("wt_system." + wtSystemNokkelEnum.snapshot_cutoff_date + " exists but is set to invalid value: '" + cutoffDato.Value + "'");
            });
        }
        #endregion

        #region CountryString
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string GetCountryString(ITransactionHelper transaction)
        {
            // Set inside the lambda. The wrapper call here does not return a value, so the result
            // is passed out through this captured variable.
            string countryString = null;

            DataHelper.TransactionWrapper(transaction, t =>
            {
                var language = GetWtSystemValue(wtSystemNokkelEnum.land, t);

                // The stored land value is lowercased. When the setting is missing, the result
                // falls back to "norge".
                countryString = language?.Value.ToLower() ?? "norge";
            });

            return countryString;
        }

        #endregion

    }

    #endregion
}
