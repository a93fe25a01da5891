/*
 * Part of the master-data service covering absence-code usage checks, categories, Deler records
 * that each own a category, overtime and attendance codes with audit logging, MinMaks and
 * break-rule lists, and localized lists of update methods. Each method that takes an
 * ITransactionHelper runs on the one passed in, or on one obtained from DataHelper when it gets
 * null. It finalizes that transaction only in the second case, and most of these methods also
 * abort it on failure, so the caller keeps control of a transaction it supplies. Public overloads
 * pass null so they manage their own transaction. Internal methods pass their transaction to
 * nested calls so one unit of work covers every step. Methods that take a language code switch the
 * thread's UI culture to read localized WinTid strings and restore the previous culture in their
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Fravaer;
using Calmeria.Resources;

namespace Calmeria.Service.Grunndata {
    public partial class GrunndataService : AbstractService {

        #region Fravaer
        /// <summary>
        /// Looks up the absence code returned by GetTomorrowAbsenceCode for the category number and
        /// reports whether that code is in use. If no such code exists, the result stays false.
        /// </summary>
        internal bool CheckIfTomorrowAbsenceCodeIsInUseByCodeNr(int categoryNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { categoryNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            bool ret = false;
            try {
                FravaerskodeCargo tomorrowAbsenceCode = new FravaerskodeSqlDB().GetTomorrowAbsenceCode(categoryNr, trans);
                if (tomorrowAbsenceCode != null) {
                    // Passing trans, which is never null here, makes the nested check reuse this
                    // transaction and skip finalizing it, because it only finalizes when its own
                    // argument is null.
                    ret = CheckIfAbsenceCodeIsInUse(tomorrowAbsenceCode.FravaerskodeNr, trans);
                }
            } finally {
                // Only a transaction this method obtained for itself is finalized here; a
                // transaction supplied by the caller stays open for the caller to finish.
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Returns true when any of six lookups finds the absence code. Each hit only sets ret and
        /// there is no early return, so all six queries run even after the first match. There is no
        /// catch block, so a failing query propagates without an abort, but an owned transaction is
        /// still finalized.
        /// </summary>
        internal bool CheckIfAbsenceCodeIsInUse(int absenceCodeNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { absenceCodeNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            bool ret = false;
            try {
                FravaerSqlDB fravaerSqlDb = new FravaerSqlDB();
                if (fravaerSqlDb.CheckIfAbsenceInStemplinger(absenceCodeNr, trans)) {
                    ret = true;
                }
                if (fravaerSqlDb.CheckIfAbsenceInStempKorreksjon(absenceCodeNr, trans)) {
                    ret = true;
                }
                if (fravaerSqlDb.CheckIfAbsenceInFravaer(absenceCodeNr, trans)) {
                    ret = true;
                }
                if (fravaerSqlDb.CheckIfAbsenceInPlanlagtFravaer(absenceCodeNr, trans)) {
                    ret = true;
                }
                if (fravaerSqlDb.CheckIfAbsenceInFrvkodeFravsjekk(absenceCodeNr, trans)) {
                    ret = true;
                }
                if (fravaerSqlDb.CheckIfAbsenceInLonnsgruppe(absenceCodeNr, trans)) {
                    ret = true;
                }
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region Kategoriservices
        /// <summary>
        /// Passing null makes the internal overload obtain, finalize and, on failure, abort its own
        /// transaction.
        /// </summary>
        public int SaveCategory(KategoriCargo c) {
            return SaveCategory(c, null);
        }

        /// <summary>
        /// Rejects a name that CheckIfCategoryNameExist reports as taken, given both the number and
        /// the name. The cargo's IsNew flag then chooses between an insert and an update. For a new
        /// category the result is whatever NewCategory returns; for an existing one it is the
        /// cargo's own KategoriNr.
        /// </summary>
        internal int SaveCategory(KategoriCargo c, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { c, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                if (GrunndataSqlDb.CheckIfCategoryNameExist(c.KategoriNr, c.KategoriNavn, trans)) {
                    // Thrown inside the try, so the catch below logs it, aborts an owned
                    // transaction and rethrows it unchanged.
                    throw new ConstraintException("Error: already exist a category with name =" + c.KategoriNavn + " category not saved.");
                }
                if (c.IsNew) {
                    ret = GrunndataSqlDb.NewCategory(c, trans);
                } else {
                    GrunndataSqlDb.UpdateCategory(c, trans);
                    ret = c.KategoriNr;
                }
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved lagring  av Kategori, KategoriNr =" + c.KategoriNr.ToString(), ex);
                if (transaction == null) {
                    trans.Abort();
                }
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        public int UpdateCategoryWithoutCheckForDuplicates(KategoriCargo c) {
            return UpdateCategoryWithoutCheckForDuplicates(c, null);
        }

        /// <summary>
        /// Skips both the duplicate-name check and the IsNew test, so it always calls
        /// UpdateCategory and returns the cargo's own KategoriNr.
        /// </summary>
        internal int UpdateCategoryWithoutCheckForDuplicates(KategoriCargo c, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { c, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                GrunndataSqlDb.UpdateCategory(c, trans);
                ret = c.KategoriNr;
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved lagring av Kategori, KategoriNr =" + c.KategoriNr.ToString(), ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        public int DeleteCategory(int categoryNr) {
            return DeleteCategory(categoryNr, null);
        }

        /// <summary>
        /// Category numbers below 100 are refused as system categories: 99 throws, while 100 goes
        /// on to the in-use check. A category counted as in use also throws. Otherwise the result
        /// is whatever GrunndataSqlDb.DeleteCategory returns.
        /// </summary>
        internal int DeleteCategory(int categoryNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { categoryNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                if (categoryNr < 100) {
                    throw new ConstraintException("Error: Category nr=" + categoryNr.ToString() + "  is a system category and can not be removed.");
                }
                // The in-use check gets trans, so it reads inside this transaction and leaves it
                // open.
                if (CheckIfCategoryIsInUse(categoryNr, trans)) {
                    throw new ConstraintException("Error: Category nr=" + categoryNr.ToString() + "  is in use and can not be removed.");
                }
                ret = GrunndataSqlDb.DeleteCategory(categoryNr, trans);
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved sletting  av Kategori, KategoriNr =" + categoryNr.ToString(), ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region Deler
        public GeneriskIdOgCargoListe<string, DelerCargo> ListDeler() {
            return ListDeler(null);
        }

        /// <summary>
        /// Loads all categories and all Deler rows, then attaches to each Deler the category whose
        /// number matches DelTildeltKategori. A Deler whose category number is missing from the
        /// category set is left out. For example, a Deler pointing at 4001 is dropped when no
        /// category 4001 was loaded. The result is rebuilt keyed by DelNr.
        /// </summary>
        internal GeneriskIdOgCargoListe<string, DelerCargo> ListDeler(ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<string, DelerCargo> ret;
            Dictionary<string, DelerCargo> delerMedKategori = new Dictionary<string, DelerCargo>();
            try {
                AbstractIdAndCargoDictionary<int, KategoriCargo> kategorier = GrunndataSqlDb.ListKategorierAlle(trans);
                ret = GrunndataSqlDb.ListDeler(trans);
                foreach (DelerCargo deler in ret) {
                    if (kategorier.ContainsKey(deler.DelTildeltKategori)) {
                        deler.Category = kategorier[deler.DelTildeltKategori];
                        // Resets IsChanged after the category is attached, so every returned Deler
                        // reads as unmodified.
                        deler.IsChanged = false;
                        // Dictionary.Add throws ArgumentException if two Deler share a DelNr. The
                        // catch below handles that like any other failure.
                        delerMedKategori.Add(deler.DelNr, deler);
                    }
                }
                ret = new GeneriskIdOgCargoListe<string, DelerCargo>(delerMedKategori, false);
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        public void SaveDeler(DelerCargo delerCargo) {
            SaveDeler(delerCargo, null);
        }

        /// <summary>
        /// For a new Deler, it first allocates the next tillegg category number and fills the
        /// Deler's Category from the Deler itself. It then inserts the category and the Deler, in
        /// that order, with DelTildeltKategori set to the new number. For an existing Deler, the
        /// category is renamed to DelNavn and both rows are updated. The Category property must be
        /// non-null on both paths.
        /// </summary>
        internal void SaveDeler(DelerCargo delerCargo, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { delerCargo, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try {
                // The full list is only consulted below, to reject a new Deler whose DelNr already
                // exists.
                GeneriskIdOgCargoListe<string, DelerCargo> deler = GrunndataSqlDb.ListDeler(trans);
                if (GrunndataSqlDb.CheckIfDelerNameExist(delerCargo.DelNr, delerCargo.DelNavn, trans)) {
                    throw new ConstraintException("Error: already exist a Deler with name =" + delerCargo.DelNavn + " code not saved.");
                }
                if (delerCargo.IsNew) {
                    if (deler.FinnesId(delerCargo.DelNr)) {
                        throw new ConstraintException("Error: already exist a Deler with nr =" + delerCargo.DelNr + " code not saved.");
                    }
                    // Uses the internal overload with trans, so number allocation happens inside
                    // the same transaction as the inserts that follow.
                    int kategoriNr = GetNextAvailableKategoriId(KategoriTypeEnum.tillegg, trans);
                    delerCargo.Category.KategoriNr = kategoriNr;
                    delerCargo.Category.KategoriNavn = delerCargo.DelNavn;
                    // Every category created for a Deler is stored as visible, auto-approved and
                    // calculated, and takes the Deler's name.
                    delerCargo.Category.KategoriVis = true;
                    delerCargo.Category.KategoriAutGodkjen = true;
                    delerCargo.Category.KategoriBeregn = true;
                    delerCargo.DelTildeltKategori = kategoriNr;
                    // Both objects are marked unchanged before they are inserted.
                    delerCargo.IsChanged = false;
                    delerCargo.Category.IsChanged = false;
                    GrunndataSqlDb.NewCategory(delerCargo.Category, trans);
                    GrunndataSqlDb.NewDeler(delerCargo, trans);
                } else {
                    delerCargo.Category.KategoriNavn = delerCargo.DelNavn;
                    GrunndataSqlDb.UpdateCategory(delerCargo.Category, trans);
                    GrunndataSqlDb.UpdateDeler(delerCargo, trans);
                }
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved lagring  av Deler, DelerNr =" + delerCargo.DelNr, ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public int DeleteDeler(DelerCargo delerCargo) {
            return DeleteDeler(delerCargo, null);
        }

        /// <summary>
        /// Refuses a Deler reported as in use, then deletes the Deler row and its category within
        /// one transaction. The returned count comes from the Deler delete, not the category
        /// delete. Unlike most methods here, the catch logs nothing.
        /// </summary>
        internal int DeleteDeler(DelerCargo delerCargo, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { delerCargo, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                if (CheckIfDelerNrIsInUse(delerCargo.DelNr, trans)) {
                    throw new ConstraintException("Error: Variable nr=" + delerCargo.DelNr + "  is in use and can not be removed.");
                }
                ret = GrunndataSqlDb.DeleteDeler(delerCargo.DelNr, trans);
                // DeleteCategory applies its own rules: a category number below 100 or one in use
                // throws. That exception reaches the catch here, which aborts an owned transaction
                // that also covers the Deler delete above.
                DeleteCategory(delerCargo.Category.KategoriNr, trans);
            } catch {
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        public int GetNextAvailableKategoriId(KategoriTypeEnum type) {
            return GetNextAvailableKategoriId(type, null);
        }

        /// <summary>
        /// Only KategoriTypeEnum.tillegg is handled, so any other type returns int.MinValue
        /// unchanged. When the tillegg query itself returns int.MinValue, the number 4000 is used
        /// instead.
        /// </summary>
        internal int GetNextAvailableKategoriId(KategoriTypeEnum type, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret = int.MinValue;
            try {
                if (type == KategoriTypeEnum.tillegg) {
                    ret = GrunndataSqlDb.GetNextAvailableKategoriIdTillegg(trans);
                    if (ret == int.MinValue) {
                        ret = 4000;
                    }
                }
            } catch {
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Thin wrapper around the data-layer query. With no catch, a failure propagates without an
        /// abort, while an owned transaction is still finalized.
        /// </summary>
        internal bool CheckIfDelerNrIsInUse(string delerNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { delerNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            bool ret;
            try {
                ret = GrunndataSqlDb.CheckIfDelerNrIsInUse(delerNr, trans);
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region Overtidkoder
        public int DeleteOvertimeCode(int overtimeNr) {
            return DeleteOvertimeCode(overtimeNr, null);
        }

        /// <summary>
        /// Refuses a code that is in use. It reads the stored code before deleting it, because the
        /// audit log needs its old values. The audit is then written with null as the new value to
        /// record the removal. TypeKode 0 goes to the overtime audit, 1 to the attendance audit,
        /// and any other value writes no audit entry.
        /// </summary>
        internal int DeleteOvertimeCode(int overtimeNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { overtimeNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                if (CheckIfOvertimeCodeIsInUse(overtimeNr, trans)) {
                    throw new ConstraintException("Error: Overtime code nr=" + overtimeNr.ToString() + "  is in use and can not be removed.");
                }
                OvertidsKodeCargo oldCargo = GrunndataSqlDb.GetOvertimeCodeCargo(overtimeNr, trans);
                ret = GrunndataSqlDb.DeleteOvertimeCode(overtimeNr, trans);
                // The branch uses the TypeKode of the record read before the delete, since nothing
                // remains in the table afterwards.
                if (oldCargo.TypeKode == 0) {
                    SaveOvertimeCodeAuditLogChanges(oldCargo, null, trans);
                } else if (oldCargo.TypeKode == 1) {
                    SaveAttendanceCodeAuditLogChanges(oldCargo, null, trans);
                }
            } catch {
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// The code counts as in use if any of three lookups finds it. All three run because a hit
        /// only sets ret.
        /// </summary>
        internal bool CheckIfOvertimeCodeIsInUse(int overtimeNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { overtimeNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            bool ret = false;
            try {
                if (GrunndataSqlDb.CheckIfOvertimeInStemplinger(overtimeNr, trans)) {
                    ret = true;
                }
                if (GrunndataSqlDb.CheckIfOvertimeInStempKorreksjon(overtimeNr, trans)) {
                    ret = true;
                }
                if (GrunndataSqlDb.CheckIfOvertimeInFastOvertid(overtimeNr, trans)) {
                    ret = true;
                }
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Usage of a category is judged by a single lookup, CheckIfCategoryInSum. DeleteCategory
        /// relies on this result before it deletes anything.
        /// </summary>
        internal bool CheckIfCategoryIsInUse(int categoryNr, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { categoryNr, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            bool ret = false;
            try {
                if (GrunndataSqlDb.CheckIfCategoryInSum(categoryNr, trans)) {
                    ret = true;
                }
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }

        public int SaveOvertimeCode(OvertidsKodeCargo c) {
            return SaveOvertimeCode(c, null);
        }

        /// <summary>
        /// Unlike SaveCategory, this chooses insert or update by whether a stored code with the
        /// same number exists, not by an IsNew flag. For example, if number 12 is not found,
        /// NewOvertimeCode inserts it and its return value is the result, and the audit receives
        /// null as the old value. The audit type follows the TypeKode of the incoming cargo.
        /// </summary>
        internal int SaveOvertimeCode(OvertidsKodeCargo cargo, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { cargo, transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            int ret;
            try {
                if (GrunndataSqlDb.CheckIfOvertimeCodeNameExist(cargo.OvertidskodeNr, cargo.OvertidskodeNavn, trans)) {
                    throw new ConstraintException("Error: already exist an overtime code with name =" + cargo.OvertidskodeNavn + " code not saved.");
                }
                // Read before the insert or update, so the audit methods receive the previous
                // state, or null for a new code.
                OvertidsKodeCargo oldCargo = GrunndataSqlDb.GetOvertimeCodeCargo(cargo.OvertidskodeNr, trans);
                if (oldCargo == null) {
                    ret = GrunndataSqlDb.NewOvertimeCode(cargo, trans);
                } else {
                    GrunndataSqlDb.UpdateOvertimeCode(cargo, trans);
                    ret = cargo.OvertidskodeNr;
                }
                if (cargo.TypeKode == 0) {
                    SaveOvertimeCodeAuditLogChanges(oldCargo, cargo, trans);
                } else if (cargo.TypeKode == 1) {
                    SaveAttendanceCodeAuditLogChanges(oldCargo, cargo, trans);
                }
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved lagring  av overtime code, Nr =" + cargo.OvertidskodeNr.ToString(), ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region MinMaks
        public GeneriskIdOgCargoListe<int, MinMaksCargo> ListMinMaksOvertime(string spraakKode) {
            return ListMinMaksOvertime(spraakKode, null);
        }

        /// <summary>
        /// Returns the stored MinMaks entries keyed by MinMaksNr, plus two extra entries numbered
        /// -1 and -2. Their names are WinTid strings read under the culture named by spraakKode. If
        /// the stored list already holds -1 or -2, Dictionary.Add throws ArgumentException, which
        /// the catch logs before aborting an owned transaction and rethrowing.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, MinMaksCargo> ListMinMaksOvertime(string spraakKode, ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, MinMaksCargo> ret;
            // Captured before the try, so the finally block can restore the caller's UI culture on
            // both success and failure.
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                // An unknown culture name makes the CultureInfo constructor throw, and a null name
                // throws ArgumentNullException. Both are raised inside the try, so they are logged
                // and rethrown like query failures.
                CultureInfo culture = new CultureInfo(spraakKode);
                // Setting the thread's UI culture makes the WinTid resource lookups below return
                // text in the requested language. The finally block restores the thread's
                // culture.
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = GrunndataSqlDb.ListMinMaks(trans);
                Dictionary<int, MinMaksCargo> minMaksListe = new Dictionary<int, MinMaksCargo>();
                MinMaksCargo ekstraMinMaks;
                foreach (MinMaksCargo minMaks in ret) {
                    minMaksListe.Add(minMaks.MinMaksNr, minMaks);
                }
                // The two extra entries are marked neither new nor changed, so they read like
                // entries loaded with the list.
                ekstraMinMaks = new MinMaksCargo { MinMaksNr = -1, MinMaksNavn = WinTid.UseSchemaRule, IsChanged = false, IsNew = false };
                minMaksListe.Add(ekstraMinMaks.MinMaksNr, ekstraMinMaks);
                ekstraMinMaks = new MinMaksCargo { MinMaksNr = -2, MinMaksNavn = WinTid.NotInUse, IsChanged = false, IsNew = false };
                minMaksListe.Add(ekstraMinMaks.MinMaksNr, ekstraMinMaks);
                ret = new GeneriskIdOgCargoListe<int, MinMaksCargo>(minMaksListe, false);
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av MinMaks", ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                Thread.CurrentThread.CurrentUICulture = curr;
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region Pausereglene
        public GeneriskIdOgCargoListe<int, BreakRestrictionsCargo> ListBreakRestrictions() {
            return ListBreakRestrictions(null);
        }

        /// <summary>
        /// Loads the break rules and rebuilds the list keyed by PauseRegelNr. A repeated
        /// PauseRegelNr makes Dictionary.Add throw, and the catch then logs, aborts an owned
        /// transaction and rethrows.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, BreakRestrictionsCargo> ListBreakRestrictions(ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, BreakRestrictionsCargo> ret;
            try {
                ret = GrunndataSqlDb.ListBreakRestrictions(trans);
                Dictionary<int, BreakRestrictionsCargo> breakRestrictions = new Dictionary<int, BreakRestrictionsCargo>();
                foreach (BreakRestrictionsCargo breakRestriction in ret) {
                    breakRestrictions.Add(breakRestriction.PauseRegelNr, breakRestriction);
                }
                ret = new GeneriskIdOgCargoListe<int, BreakRestrictionsCargo>(breakRestrictions, false);
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av Pauseregel", ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region MinMaks
        public GeneriskIdOgCargoListe<int, MinMaksCargo> ListMinMaks() {
            return ListMinMaks(null);
        }

        /// <summary>
        /// Same keying as ListMinMaksOvertime, but without the two extra entries and without
        /// changing the thread culture.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, MinMaksCargo> ListMinMaks(ITransactionHelper transaction) {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, MinMaksCargo> ret;
            try {
                ret = GrunndataSqlDb.ListMinMaks(trans);
                Dictionary<int, MinMaksCargo> minMaksListe = new Dictionary<int, MinMaksCargo>();
                foreach (MinMaksCargo minMaks in ret) {
                    minMaksListe.Add(minMaks.MinMaksNr, minMaks);
                }
                ret = new GeneriskIdOgCargoListe<int, MinMaksCargo>(minMaksListe, false);
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av MinMaks", ex);
                if (transaction == null) {
                    trans.Abort();
                }
                throw;
            } finally {
                if (transaction == null) {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion

        #region Oppdateringsmetoder
        /// <summary>
        /// Builds a fixed list without touching the database. Each key is the enum member's
        /// GetHashCode, which for an int-backed enum equals its numeric value, and each value is
        /// the WinTid text read under the requested UI culture. An exception, such as an unknown
        /// culture name, is only logged, so the method then returns null instead of throwing.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOppdateringsmetodeKostnadsted(string spraakKode) {
            GeneriskIdOgVerdiListe<int, string> ret = null;
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                CultureInfo culture = new CultureInfo(spraakKode);
                // WinTid strings are read while this culture is current; the finally block puts
                // the caller's culture back.
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string> {
                    { OppdateringsmetodeKostnadsted.OppdatertKstedDagenStarterMed.GetHashCode(), WinTid.OppdatertKstedDagenStarterMed },
                    { OppdateringsmetodeKostnadsted.OppdatertSistBrukteKsted.GetHashCode(), WinTid.OppdatertSistBrukteKsted },
                    { OppdateringsmetodeKostnadsted.OppdatertVaktKsted.GetHashCode(), WinTid.OppdatertVaktKsted }
                });
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av oppdateringsmetode", ex);
            } finally {
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Follows the Kostnadsted pattern with the three production update methods, and it also
        /// returns null after logging any failure.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOppdateringsmetodeProduksjon(string spraakKode) {
            GeneriskIdOgVerdiListe<int, string> ret = null;
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                CultureInfo culture = new CultureInfo(spraakKode);
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string> {
                    { OppdateringsmetodeProdukjson.OppdatertJobbenDagenStarterMed.GetHashCode(), WinTid.OppdatertJobbenDagenStarterMed },
                    { OppdateringsmetodeProdukjson.OppdatertSistBrukteJobb.GetHashCode(), WinTid.OppdatertSistBrukteJobb },
                    { OppdateringsmetodeProdukjson.OppdatertVaktJobb.GetHashCode(), WinTid.OppdatertVaktJobb }
                });
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av oppdateringsmetode", ex);
            } finally {
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Follows the same pattern with only two supplement update methods, so the list has two
        /// entries.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOppdateringsmetodeTillegg(string spraakKode) {
            GeneriskIdOgVerdiListe<int, string> ret = null;
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                CultureInfo culture = new CultureInfo(spraakKode);
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string> {
                    { OppdateringsmetodeTillegg.TilleggresultatLikOppmoteresultat.GetHashCode(), WinTid.TilleggresultatLikOppmoteresultat },
                    { OppdateringsmetodeTillegg.TilleggsresultatLikTilstedetiden.GetHashCode(), WinTid.TilleggsresultatLikTilstedetiden }
                });
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av oppdateringsmetode", ex);
            } finally {
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Follows the same pattern for sum update methods. A failure is logged and null is
        /// returned.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOppdateringsmetodeSum(string spraakKode) {
            GeneriskIdOgVerdiListe<int, string> ret = null;
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                CultureInfo culture = new CultureInfo(spraakKode);
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string> {
                    { OppdateringsmetodeSum.OppdaterUtFraTilstedeTid.GetHashCode(), WinTid.OppdatertUtfraTilstedetid },
                    { OppdateringsmetodeSum.ResultatLikOppmoteresultat.GetHashCode(), WinTid.ResultatLikOppmoteresultat }
                });
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av oppdateringsmetode", ex);
            } finally {
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Uses literal keys 0 and 1 instead of enum members, each paired with a localized WinTid
        /// text.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListResultatOverOppmote(string spraakKode) {
            GeneriskIdOgVerdiListe<int, string> ret = null;
            CultureInfo curr = Thread.CurrentThread.CurrentUICulture;
            try {
                CultureInfo culture = new CultureInfo(spraakKode);
                Thread.CurrentThread.CurrentUICulture = culture;
                ret = new GeneriskIdOgVerdiListe<int, string>(new Dictionary<int, string> {
                    { 0, WinTid.BrukFastkategori },
                    { 1, WinTid.BrukSoneSkifte }
                });
            } catch (Exception ex) {
                Log.TraceCatch("En feil oppsto ved henting av resultat over oppmøte", ex);
            } finally {
                // The previous UI culture is restored even when building the list failed.
                Thread.CurrentThread.CurrentUICulture = curr;
            }
            Log.TraceExit(ret);
            return ret;
        }
        #endregion
    }
}
