/*
 * Exposes reference data from GrunndataSqlDb: system and per-user settings stored as strings,
 * category and code lists, overtime codes and the list of offered languages. Each public method
 * only forwards to an overload with a null transaction. That overload takes t from
 * DataHelper.GetTransactionObject and wraps its work in try/catch/finally. Only when its own
 * argument was null does it abort t on an exception and finalize it afterwards. Internal overloads
 * hand t to each other, so a chain of reads shares one transaction that only the outermost call
 * closes. Raw setting strings are interpreted by the callers, and category lists are keyed by
 * category number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Sikkerhet;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        #region Fields

        public const string TextMissingForResource = "Text is missing in Resources for given function";

        #endregion
        #region Public methods

        public StringIdOgStringListe ListSpraak()
        {
            // A null transaction makes the inner overload create, abort on error, and finalize its
            // own transaction.
            return ListSpraak(null);
        }
        /// <summary>
        /// Builds the language list with culture code strings as keys and display texts from
        /// WinTid. The licence read runs in transaction t, so a caller can include it in a larger
        /// unit of work.
        /// </summary>
        internal StringIdOgStringListe ListSpraak(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // When a transaction is passed in, the caller owns it: this method never aborts or
            // finalizes it, only rethrows.
            var t = DataHelper.GetTransactionObject(transaction);
            var spraakliste = new StringIdOgStringListe();
            try
            {
                // A new SikkerhetService is created on every call, and t is passed to HentLisens
                // so the licence is read in this method's transaction.
                var sikkerhetService = new SikkerhetService();
                var lisensInfo = sikkerhetService.HentLisens(t);
                spraakliste.Add("nb-No", WinTid.Norwegian);
                spraakliste.Add("sv-SE", WinTid.Swedish);
                // English is offered only when the licence allows it; Norwegian and Swedish are
                // always listed, in that order.
                if (lisensInfo.EngelskVersjon)
                    spraakliste.Add("en-GB", WinTid.English);
            }
            catch (Exception)
            {
                // Only a transaction created here is aborted; a shared one is left for the caller
                // to roll back.
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Runs on success and failure alike; a shared transaction is left open for the
                // caller.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            // Reached only when the try block completes; an exception leaves through the rethrow,
            // so no exit trace is written for a failed call.
            Log.TraceExit(spraakliste);
            return spraakliste;
        }

        public bool IsDepartmentIdAlphaNumeric()
        {
            return IsDepartmentIdAlphaNumeric(null);
        }
       
        /// <summary>
        /// Reads the avdeling_nr_alfa setting through HentWTSystemVerdi with the same t, so that
        /// nested call never finalizes it. The raw string is reduced to a bool here.
        /// </summary>
        internal bool IsDepartmentIdAlphaNumeric(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            bool isAlphaNumeric;
            try
            {
                // The setting is stored as a string; only the exact value "1" counts as true, so
                // "true", " 1" or null all give false.
                isAlphaNumeric = HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, t) == "1";
            }
            catch (Exception ex)
            {
                // The exception is logged first, then an owned transaction is aborted, and the
                // finally block then finalizes it. For an owned transaction, abort always comes
                // before finalize.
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
            Log.TraceExit(isAlphaNumeric);
            return isAlphaNumeric;
        }

        /// <summary>
        /// Forwards to GetUnauthorizedAbsenceCategory with a null transaction. A null result means
        /// the skoft_kode setting is unset or not an integer.
        /// </summary>
        public System.Nullable<int> GetUnathorizedAbsenceCategory()
        {
            return GetUnauthorizedAbsenceCategory(null);
        }

        /// <summary>
        /// Returns the raw stored text for a system key, reading it in a transaction that this call
        /// opens and closes.
        /// </summary>
        public string HentWTSystemVerdi(wtSystemNokkelEnum nokkel)
        {
            return HentWTSystemVerdi(nokkel, null);
        }

        public int GetNumberOfActivePfields()
        {
            return GetNumberOfActivePfields(null);
        }

        /// <summary>
        /// Makes five reads, pfelt1 through pfelt5, in one transaction t; a null value means that
        /// key is not set. If none is set, the result stays 0.
        /// </summary>
        internal int GetNumberOfActivePfields(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var activePfields = 0;

                // Each later field overwrites the count, so the result is the highest configured
                // position, not how many are set: with only the first and third set, this returns
                // 3.
                if (HentWTSystemVerdi(wtSystemNokkelEnum.pfelt1, t) != null)
                    activePfields = 1;
                if (HentWTSystemVerdi(wtSystemNokkelEnum.pfelt2, t) != null)
                    activePfields = 2;
                if (HentWTSystemVerdi(wtSystemNokkelEnum.pfelt3, t) != null)
                    activePfields = 3;
                if (HentWTSystemVerdi(wtSystemNokkelEnum.pfelt4, t) != null)
                    activePfields = 4;
                if (HentWTSystemVerdi(wtSystemNokkelEnum.pfelt5, t) != null)
                    activePfields = 5;

                // The exit trace is inside the try because the return is there. The finally block
                // still finalizes an owned transaction after the return value has been computed.
                Log.TraceExit(activePfields);
                return activePfields;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure getting number of active pfields", ex);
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
        /// Per-user setting read; BrukerID is passed through unchanged to the overload that takes a
        /// transaction.
        /// </summary>
        public string HentWTBrukerSystemVerdi(wtBrukerSystemNokkelenum nokkel, string BrukerID)
        {
            return HentWTBrukerSystemVerdi(nokkel, BrukerID, null);
        }

        /// <summary>
        /// A string verdi selects the string overload, which writes the value exactly as given.
        /// </summary>
        public void RedigerWTSystemVerdi(wtSystemNokkelEnum nokkel, string verdi)
        {
            RedigerWTSystemVerdi(nokkel, verdi, null);
        }

        /// <summary>
        /// Writes through the string overload in the same transaction, so a caller's t covers the
        /// converted write as well.
        /// </summary>
        internal void RedigerWTSystemVerdi(wtSystemNokkelEnum nokkel, bool verdi, ITransactionHelper transaction)
        {
            // The bool is stored as an integer string, read back elsewhere by comparing with "1".
            RedigerWTSystemVerdi(nokkel, DataHelper.Bool2Int(verdi).ToString(), transaction);
        }

        /// <summary>
        /// A bool verdi with a null transaction resolves to the internal bool overload. That
        /// overload converts the value and then reaches the string overload, so a single write is
        /// made in a transaction opened there.
        /// </summary>
        public void RedigerWTSystemVerdi(Calmeria.Cargo.wtSystemNokkelEnum nokkel, bool verdi)
        {
            RedigerWTSystemVerdi(nokkel, verdi, null);
        }

        public int HentOvertidskode(int otKodeNr)
        {
            return HentOvertidskode(otKodeNr, null);
        }

        public StringIdOgStringListe ListVariableTillegg()
        {
            return ListVariableTillegg(null);
        }

        /// <summary>
        /// Forwards to ListKoder, so a caller can receive null as well as an empty list.
        /// </summary>
        public IdOgStrengListe ListKoder(KodeTypeEnum type)
        {
            return ListKoder(type, null);
        }

        /// <summary>
        /// spraakKode must be a culture name that CultureInfo accepts. Otherwise the call fails
        /// before any category is read.
        /// </summary>
        public KategoriListe ListCategoryForOvertime(string spraakKode)
        {
            return ListCategoryForOvertime(spraakKode, null);
        }

        public KategoriListe ListCategoryUnauthorizedBreak()
        {
            return ListCategoryUnauthorizedBreak(null);
        }

        /// <summary>
        /// Passes t straight to the database layer and returns its list unchanged, with the usual
        /// ownership rule for t.
        /// </summary>
        internal KategoriListe ListCategoryUnauthorizedBreak(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            KategoriListe kategoriListe;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                kategoriListe = GrunndataSqlDb.ListCategoryUnauthorizedBreak(t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }

        public IdOgStrengListe ListCorrectionTypes()
        {
            return ListCorrectionTypes(null);
        }

        /// <summary>
        /// Same pattern as the other list readers: one database call, logged on failure, with an
        /// owned t aborted and finalized.
        /// </summary>
        internal IdOgStrengListe ListCorrectionTypes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IdOgStrengListe korreksjonType;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                korreksjonType = GrunndataSqlDb.ListKorreksjonType(t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while getting Result correction types", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(korreksjonType);
            return korreksjonType;
        }

        /// <summary>
        /// Reads through GrunndataSqlDb.ListCategory, which is a different database call from the
        /// ListKategorierAlle read behind ListKategorier with the Alle type.
        /// </summary>
        public KategoriListe ListCategory()
        {
            return ListCategory(null);
        }

        public KategoriListe ListKategorier(KategoriTypeEnum type)
        {
            return ListKategorier(type, null);
        }

       

        public IdOgStrengListe ListSumKategorier(int kategoriNr)
        {
            return ListSumKategorier(kategoriNr, null);
        }

        public PeriodeCargo HentPeriode(int periodeNr)
        {
            return HentPeriode(periodeNr, null);
        }
        public int HentAntallPfelterForJobbRegistrering()
        {
            return HentAntallPfelterForJobbRegistrering(null);
        }

        /// <summary>
        /// Reads the whole category list in order to return a single entry, so the cost grows with
        /// the number of categories.
        /// </summary>
        public KategoriCargo HentKategoriInfo(int kategoriNr)
        {
            return HentKategoriInfo(kategoriNr, null);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Single path through which the other methods read system settings. Whatever the data
        /// layer returns, including null, is passed back unchanged: GetNumberOfActivePfields treats
        /// null as unset, and the other callers compare the text with "1" or parse it.
        /// </summary>
        internal string HentWTSystemVerdi(wtSystemNokkelEnum nokkel, ITransactionHelper transaction)
        {
            Log.TraceEntry(nokkel, transaction);
            string verdi;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                verdi = GrunndataSqlDb.HentWtSystemVerdi(nokkel, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av system verdi", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(verdi);
            return verdi;
        }


        #endregion

        #region Private methods

        /// <summary>
        /// Like the other methods, a transaction created here from a null argument is aborted on
        /// error and finalized.
        /// </summary>
        [Log]
        internal System.Nullable<int> GetUnauthorizedAbsenceCategory(ITransactionHelper transaction)
        {
            // This method carries the Log attribute and contains no explicit TraceEntry or
            // TraceExit calls.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The setting is read in t, so a caller's transaction also covers it.
                var withoutAuthorization = HentWTSystemVerdi(wtSystemNokkelEnum.skoft_kode, t);

                // Int32.TryParse accepts a leading sign and surrounding whitespace under the
                // current culture. For example, " -12 " gives -12, while "" or "abc" gives null.
                int ret;
                // A missing or non-numeric setting yields null rather than an exception.
                if (Int32.TryParse(withoutAuthorization, out ret))
                    return ret;
                else return null;
            }
            catch (Exception)
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // A return inside the try still runs this finally, so an owned transaction is
                // finalized on both the value path and the null path.
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Per-user counterpart of HentWTSystemVerdi. The key and brukerId go straight to the
        /// database layer, and the stored text is returned as it is.
        /// </summary>
        internal string HentWTBrukerSystemVerdi(wtBrukerSystemNokkelenum nokkel, string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(nokkel, brukerId, transaction);
            String verdi;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                verdi = GrunndataSqlDb.HentWtBrukerSystemVerdi(nokkel, brukerId, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av system verdi", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(verdi);
            return verdi;
        }
        /// <summary>
        /// Every write path in this class ends here. The bool overloads reach this method with the
        /// converted integer text, and the string overload passes the caller's text unchanged.
        /// </summary>
        internal void RedigerWTSystemVerdi(wtSystemNokkelEnum nokkel, string verdi, ITransactionHelper transaction)
        {
            Log.TraceEntry(nokkel, verdi, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                GrunndataSqlDb.RedigerWtSystemVerdi(nokkel, verdi, t);
            }
            catch (Exception ex)
            {
                // Key and value are written into the log text so a failed update can be traced to
                // the exact setting.
                Log.TraceCatch("Oppdatere wtsystem feilet. nøkkel = " + nokkel + " verdi = " + verdi, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Looks up the value for otKodeNr; the int returned comes straight from the database call.
        /// </summary>
        internal int HentOvertidskode(int otKodeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(otKodeNr, transaction);
            // Starts at 0, but an exception is always rethrown, so 0 is returned only if the
            // database call itself returns it.
            var otKodeVerdi = 0;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                otKodeVerdi = GrunndataSqlDb.HentOvertidskode(otKodeNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av overtidekode", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(otKodeVerdi);
            return otKodeVerdi;
        }

        /// <summary>
        /// Any exception, whether from a database read or from the in-memory filters, reaches the
        /// shared catch, and the type is included in the log text.
        /// </summary>
        internal KategoriListe ListKategorier(KategoriTypeEnum type, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, transaction);
            KategoriListe kategoriListe;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                switch (type)
                {
                    case KategoriTypeEnum.Alle:
                        // AllCategories and the two filtered types read the full list; every other
                        // type is filtered in the database.
                        kategoriListe = GrunndataSqlDb.ListKategorierAlle(t);
                        break;
                    case KategoriTypeEnum.UtenEgendefinerteTillegg:
                        kategoriListe = GrunndataSqlDb.ListKategorierAlle(t);
                        // Filtering builds a new list; the one read from the database is not
                        // modified.
                        kategoriListe = FjernEgendefinerteTillegg(kategoriListe);
                        break;
                    case KategoriTypeEnum.UtenFravaer:
                        kategoriListe = GrunndataSqlDb.ListKategorierAlle(t);
                        kategoriListe = FjernFravaer(kategoriListe);
                        break;
                    default:
                        // For types that have no explicit case, the enum value itself is passed to
                        // the database as the filter.
                        kategoriListe = GrunndataSqlDb.ListKategorier(type, t);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste av type:" + type, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }

        public KategoriListe ListKategorierAnsattTillegg(int kategoriNr)
        {
            return ListKategorierAnsattTillegg(kategoriNr, null);
        }

        /// <summary>
        /// Passes kategoriNr to the database layer and returns its list unchanged.
        /// </summary>
        internal KategoriListe ListKategorierAnsattTillegg(int kategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(kategoriNr, transaction);
            KategoriListe kategoriListe;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                kategoriListe = GrunndataSqlDb.ListKategorierAnsattTillegg(kategoriNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategoriliste", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }

        public List<KategoriCargo> ListCategoriesInList(IEnumerable<int> categories)
        {
            return ListCategoriesInList(categories, null);
        }

        /// <summary>
        /// The input is enumerated twice, once by Any and once by the database layer, so a lazily
        /// built sequence is evaluated twice.
        /// </summary>
        internal List<KategoriCargo> ListCategoriesInList(IEnumerable<int> categories, ITransactionHelper transaction)
        {
            Log.TraceEntry(categories, transaction);
            // Created up front so the early return has a non-null list to hand back.
            List<KategoriCargo> kategoriListe = new List<KategoriCargo>();
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Empty or null input returns an empty list before any database call; an owned
                // transaction is still finalized.
                if (categories == null || !categories.Any())
                    return kategoriListe;
                kategoriListe = GrunndataSqlDb.ListCategoriesInList(categories, t);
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
            // The early return above skips this line, so an empty or null input leaves no exit
            // trace.
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }

        public KategoriListe ListKategorierNormaltidOverfaaresTil()
        {
            return ListKategorierNormaltidOverfaaresTil(null);
        }

        /// <summary>
        /// Reads overtime categories in t and copies those numbered 11 to 14 into a new list keyed
        /// by category number. For example, if 9, 12 and 15 are returned, only 12 is kept.
        /// </summary>
        internal KategoriListe ListKategorierNormaltidOverfaaresTil(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var kategoriListe = new KategoriListe();
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Uses the database filter for the overtid type directly, not the in-memory
                // filtering paths of ListKategorier.
                var functionResult = GrunndataSqlDb.ListKategorier(KategoriTypeEnum.overtid, t);
                // An empty result skips the loop and returns an empty list.
                if (functionResult.Count > 0)
                {
                    foreach (var keyvaluepair in functionResult)
                    {
                        KategoriCargo kategoriCargo = keyvaluepair.Value;
                        // Only category numbers 11 through 14 are kept; both bounds are exclusive.
                        if (kategoriCargo.KategoriNr > 10 && kategoriCargo.KategoriNr < 15)
                        {
                            // The new list is keyed by each entry's KategoriNr, not by the key it
                            // had in the source list.
                            kategoriListe.Add(kategoriCargo.KategoriNr, kategoriCargo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste normaltid overføre til.", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }

        /// <summary>
        /// Reads all categories while the UI culture is switched to spraakKode, then renames the
        /// entry with key 0 to WinTid.RegularOvertime. All other entries are left as read.
        /// </summary>
        internal KategoriListe ListCategoryForOvertime(string spraakKode, ITransactionHelper transaction)
        {
            // The language code is not logged on entry, only the transaction.
            Log.TraceEntry(transaction);
            KategoriListe kategoriListe;
            var t = DataHelper.GetTransactionObject(transaction);
            // Captured before the try so the finally block can restore it even when the
            // CultureInfo constructor throws.
            var curr = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Throws CultureNotFoundException for an unknown code, and a null code throws
                // ArgumentNullException; either aborts an owned transaction and rethrows.
                var c = new CultureInfo(spraakKode);
                // Sets the UI culture of the calling thread until the finally block restores it.
                Thread.CurrentThread.CurrentUICulture = c;

                // The database read runs while the requested culture is the thread's UI culture.
                kategoriListe = GrunndataSqlDb.ListKategorierAlle(t);
                // The count is checked first, so an empty list is returned without any indexing.
                if (kategoriListe.Count > 0)
                {
                    // Indexes by key, not position, so this reads the category whose number is 0;
                    // if the list has entries but no key 0, the indexer's missing-key behaviour
                    // applies.
                    var kategoriGrunneCargo = kategoriListe[0];
                    // The WinTid text is read while the requested culture is still set, before the
                    // finally block restores the original.
                    kategoriGrunneCargo.KategoriNavn = WinTid.RegularOvertime;
                    // The renamed label is for display only; clearing the change flags keeps the
                    // rename from being treated as an edit to save.
                    kategoriListe.IsChanged = false;
                    kategoriGrunneCargo.IsChanged = false;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste for overtid", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Restoring the culture is the first step in finally, so it happens on both
                // success and failure, and before an owned transaction is finalized.
                Thread.CurrentThread.CurrentUICulture = curr;
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriListe);
            return kategoriListe;
        }
        /// <summary>
        /// Each call reads the category list afresh; no number is held between calls.
        /// </summary>
        public int GetNextAvailableCategoryId()
        {
            return GetNextAvailableCategoryId(null);
        }

        /// <summary>
        /// Returns the lowest number from 2000 upward that is not a key in the category list,
        /// reading that list in t.
        /// </summary>
        internal int GetNextAvailableCategoryId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // Numbering starts at 2000, matching the bound in FjernEgendefinerteTillegg where
            // custom allowances above 1999 are filtered out.
            var kategoriNr = 2000;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Reads through GrunndataSqlDb.ListCategory, the same call the internal
                // ListCategory makes.
                var cargo = GrunndataSqlDb.ListCategory(t);

                var exit = false;
                // Linear scan upward to the first unused number: with 2000, 2001 and 2003 taken,
                // the result is 2002. Gaps are reused, and the number is not reserved, so two
                // callers in separate transactions can get the same value.
                while (!exit)
                {
                    if (cargo.ContainsKey(kategoriNr))
                        kategoriNr++;
                    else
                        exit = true;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste for overtid", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriNr);
            return kategoriNr;
        }

        /// <summary>
        /// Returns the list from GrunndataSqlDb.ListCategory unchanged; GetNextAvailableCategoryId
        /// scans the same source for free numbers.
        /// </summary>
        internal KategoriListe ListCategory(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            KategoriListe cargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargo = GrunndataSqlDb.ListCategory(t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori liste", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Resolves one category by reading the Alle list through ListKategorier in t and indexing
        /// that list by kategoriNr.
        /// </summary>
        internal KategoriCargo HentKategoriInfo(int kategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(kategoriNr, transaction);
            KategoriCargo kategoriCargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The shared transaction t is passed on, so the nested call does not open or
                // finalize its own.
                var lista = ListKategorier(KategoriTypeEnum.Alle, t);
               // Indexer lookup by category number; an unknown number is not turned into null
               // here, and whatever the indexer throws is logged and rethrown.
               kategoriCargo = lista[kategoriNr];
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kategori ", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kategoriCargo);
            return kategoriCargo;
        }

        /// <summary>
        /// Returns a new list re-keyed by KategoriNr. For example, a tillegg category numbered 2005
        /// is dropped, one numbered 1500 is kept, and a category of another type numbered 2005 is
        /// kept.
        /// </summary>
        internal KategoriListe FjernEgendefinerteTillegg(KategoriListe liste)
        {
            KategoriListe utListe = new KategoriListe();
            foreach (KeyValuePair<int, KategoriCargo> item in liste)
            {
                KategoriCargo cargo = item.Value;
                // Keeps every non-custom category, and custom allowances numbered 1999 or lower;
                // only custom allowances from 2000 up are removed.
                if (cargo.KategoriType != (int)KategoriTypeEnum.tillegg || cargo.KategoriNr <= 1999)
                    utListe.Add(cargo.KategoriNr, cargo);
            }
            return utListe;
        }

        /// <summary>
        /// Returns a new list without fravaer entries, re-keyed by KategoriNr. For example, from
        /// categories of types fravaer, tillegg and overtid, only the tillegg and overtid ones
        /// remain.
        /// </summary>
        internal KategoriListe FjernFravaer(KategoriListe liste)
        {
            KategoriListe utListe = new KategoriListe();
            foreach (KeyValuePair<int, KategoriCargo> item in liste)
            {
                KategoriCargo cargo = item.Value;
                // Removes categories that are only for absence, leaving the rest for registration.
                if (cargo.KategoriType != (int)KategoriTypeEnum.fravaer)
                    utListe.Add(cargo.KategoriNr, cargo);
            }
            return utListe;
        }
        /// <summary>
        /// Reads the sum categories for kategoriNr, and the number is included in the error log
        /// text so a failure can be traced to it.
        /// </summary>
        internal IdOgStrengListe ListSumKategorier(int kategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(kategoriNr, transaction);
            IdOgStrengListe cargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargo = GrunndataSqlDb.ListSumKategorier(kategoriNr, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av sum kategori liste av kategori:" + kategoriNr, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Reads in t and returns the data layer's StringIdOgStringListe unchanged.
        /// </summary>
        internal StringIdOgStringListe ListVariableTillegg(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            StringIdOgStringListe cargo;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                cargo = GrunndataSqlDb.ListVariableTillegg(t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av variable tillegg liste.", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        internal IdOgStrengListe ListKoder(KodeTypeEnum type, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, transaction);
            // Initialised to null because the switch has no default, so the variable must be
            // definitely assigned before it is traced and returned.
            IdOgStrengListe kodeListe = null;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Switches on the enum's hash code, which for an enum is its underlying integer: 0
                // absence codes, 1 overtime codes, 2 overtime codes without attendance or fixed
                // value. Any other value matches no case and the method returns null.
                switch (type.GetHashCode())
                {
                    case 0:
                        kodeListe = GrunndataSqlDb.ListFravaersKoder(t);
                        break;
                    case 1:
                        kodeListe = GrunndataSqlDb.ListOvertidsKoder(t);
                        break;
                   case 2:
                        kodeListe = GrunndataSqlDb.ListOvertidsKoderUtenOppmoteEllerFastVerdi(t);
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kode liste av type" + type, ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(kodeListe);
            return kodeListe;
        }

        #endregion
    }
}
