/*
 * Service methods for reference data: localized registration-type and calculation-method labels,
 * periods, overtime codes, pfelt and free-text lists, modules, and user groups with their function
 * links. Most methods come in pairs: a public overload passes null, and the internal or static
 * overload gets a helper from DataHelper.GetTransactionObject and calls GrunndataSqlDb with it.
 * Only when the caller passed null does a method abort the helper on failure and finalize it in
 * finally; a caller that supplies a transaction keeps that control. Label builders switch the
 * thread's UI culture so WinTid resources resolve in the wanted language, then restore it. Saving
 * and deleting user groups chain several data calls through one helper, so group rows, function
 * links and favourites change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.SupportLib;
using Calmeria.Resources;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Menu;
using SupportLibrary.Data;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Service.Menu;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        /// Maps two-letter registration codes to localized labels. If uiCulture is given and
        /// differs from the thread's current UI culture, the thread is switched so the WinTid
        /// properties resolve in that language. With a null uiCulture the labels follow whatever
        /// culture the calling thread already has.
        /// </summary>
        public Dictionary<string, string> GetRegistrationsMap(System.Globalization.CultureInfo uiCulture = null)
        {
            Log.TraceEntry(uiCulture);
            // Captured before any switch so the finally block can put the caller's culture back.
            var curr = System.Threading.Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Equal cultures skip the assignment, and the finally block then reassigns the
                // same value.
                if (uiCulture != null && !uiCulture.Equals(curr))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
                // The WinTid lookups run while the culture may be switched, and the dictionary
                // stores the resulting strings. Restoring the culture afterwards therefore does
                // not change the returned labels. The keys must stay distinct: a repeated key in
                // this initializer throws ArgumentException when the method runs.
                var ret = new Dictionary<string, string>()
                {
                    { "B1", WinTid.RegistrationIn },
                    { "B2", WinTid.RegistrationOut },
                    { "B3", WinTid.RegistrationAbsenceAllDay },
                    { "B4", WinTid.RegistrationAbsenceIn },
                    { "B5", WinTid.RegistrationAbsenceOut },
                    { "B6", WinTid.RegistrationOvertime },
                    { "CA", WinTid.RegistrationExtraOnJob },
                    { "CB", WinTid.RegistrationExtraOnAttendance },
                    { "FA", WinTid.RegistrationStartJob },
                    { "FB", WinTid.RegistrationEndJob },
                    { "FC", WinTid.RegistrationRestartJob },
                    { "FD", WinTid.RegistrationStopJob },
                    { "FE", WinTid.RegistrationChangeJob },
                    { "FG", WinTid.RegistrationChangeAndEndJob },
                    { "FH", WinTid.RegistrationContinueJob },
                    { "KS", WinTid.RegistrationChangeCostCenter }
                };
                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                // Runs on success and on a rethrown exception alike, so the calling thread never
                // stays in the requested culture.
                System.Threading.Thread.CurrentThread.CurrentUICulture = curr;
            }
        }

        /// <summary>
        /// Copies each entry of GetRegistrationsMap into a StringIdOgStringListe. No culture is
        /// passed, so the labels come out in the calling thread's current UI culture.
        /// </summary>
        public StringIdOgStringListe ListRegistrationTypes()
        {
            Log.TraceEntry();

            var retList = new StringIdOgStringListe();
            foreach (var item in this.GetRegistrationsMap())
            {
                retList.Add(item);
            }

            Log.TraceExit(retList);
            return retList;
        }

        /// <summary>
        /// Reads one period by number. GetTransactionObject supplies the helper, and the caller's
        /// argument decides ownership. With null, this method aborts the helper on failure and
        /// finalizes it in every case. With a real transaction, both steps are left to the caller
        /// so its wider unit of work can continue or roll back.
        /// </summary>
        internal PeriodeCargo HentPeriode(int periodeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(periodeNr, transaction);
            PeriodeCargo retCargo;

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                retCargo = GrunndataSqlDb.HentPeriode(periodeNr, transactionHelper);
            }
            catch (Exception ex)
            {
                // The period number is added to the log text so the failing lookup can be
                // identified. The bare throw below rethrows the same exception with its original
                // stack trace.
                Log.TraceCatch("En feil oppsto ved henting av periode. Periodenr: " + periodeNr, ex);
                // Abort in the catch runs before FinalizeTransaction in the finally block. A
                // failed owned helper is therefore aborted and then finalized, while a successful
                // one is only finalized.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retCargo);
            return retCargo;
        }


        /// <summary>
        /// Returns the count reported by the data layer for pfelt columns used in job registration.
        /// The transaction ownership rules match HentPeriode.
        /// </summary>
        internal int HentAntallPfelterForJobbRegistrering(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            
            int number;

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                number = GrunndataSqlDb.HentAntallPfelterForJobbRegistrering(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av antall pfelter i bruk for jobbregistrering i wt_system", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(number);
            return number;
        }

        /// <summary>
        /// Public, yet it takes the transaction directly. Passing null makes this method own the
        /// helper, with the same abort and finalize handling as the others.
        /// </summary>
        public List<SykeFravaerkodeSjekkpunktCargo> ListSykefravaerSjekkpunkter(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            List<SykeFravaerkodeSjekkpunktCargo> returnvalue;

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnvalue = GrunndataSqlDb.ListSykefravaerSjekkpunkter(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av SykefravaerSjekkpunkter", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Fixed list of three calculation methods with ids 1, 2 and 3. It makes no database call
        /// and uses no transaction. The labels are resolved in the calling thread's current UI
        /// culture.
        /// </summary>
        public List<KeyValuePair<int, string>> GetCalculationMethodList()
        {
            Log.TraceEntry();

            var retList = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(1, WinTid.WinTid_Generell_Resultat),
                new KeyValuePair<int, string>(2, WinTid.Saldo),
                new KeyValuePair<int, string>(3, WinTid.WinTid_Generell_Antall)
            };

            Log.TraceExit(retList);
            return retList;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListOvertidskode()
        {
            // Passes null so the overload below creates its own helper and commits or aborts it
            // itself.
            return ListOvertidskode(null);
        }

        /// <summary>
        /// Static, so other code can call it without a service instance. It returns the overtime
        /// codes as an id-to-text list, with the usual ownership handling when transaction is null.
        /// </summary>
        internal static GeneriskIdOgVerdiListe<int, string> ListOvertidskode(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            GeneriskIdOgVerdiListe<int, string> returnvalue;

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                returnvalue = GrunndataSqlDb.ListOvertidskode(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Overtidskode", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public List<OvertidsKodeCargo> ListOvertimeCodeOfType(OvertidskodeTypeEnum type)
        {
            return ListOvertimeCodeOfType(type, null);
        }

        /// <summary>
        /// Asks the data layer only for overtime codes of the given type. The trace entry records
        /// the transaction but not the type.
        /// </summary>
        internal static List<OvertidsKodeCargo> ListOvertimeCodeOfType(OvertidskodeTypeEnum type, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            List<OvertidsKodeCargo> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListOvertimeCodeOfType(type, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Overtidskode", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public Dictionary<int, OvertidsKodeCargo> ListOvertimeCodes()
        {
            return ListOvertimeCodes(null);
        }

        /// <summary>
        /// Returns the overtime codes as a dictionary keyed by int, built by the data layer.
        /// </summary>
        internal static Dictionary<int, OvertidsKodeCargo> ListOvertimeCodes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            Dictionary<int, OvertidsKodeCargo> returnvalue;

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                returnvalue = GrunndataSqlDb.ListOvertimeCodes(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Overtidskode", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelterFraWTSystem()
        {
            return ListPfelterFraWTSystem(null);
        }

        /// <summary>
        /// Returns the pfelt entries the data layer reads from the wt_system data as string
        /// id-value pairs.
        /// </summary>
        internal GeneriskIdOgVerdiListe<string, string> ListPfelterFraWTSystem(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelterFraWtSystem(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av WTSystem", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt1()
        {
            return ListPfelt1(null);
        }

        /// <summary>
        /// ListPfelt1 to ListPfelt5 differ only in the data call and the log text. Each returns the
        /// id-value list for its own employee pfelt.
        /// </summary>
        internal GeneriskIdOgVerdiListe<string, string> ListPfelt1(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelt1(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattPfelt1", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
       public GeneriskIdOgVerdiListe<string, string> ListPfelt2()
        {
            return ListPfelt2(null);
        }

        /// <summary>
        /// Unlike the overloads for pfelt 1, 3 and 5, this transaction overload is public.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt2(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelt2(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattPfelt2", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt3()
        {
            return ListPfelt3(null);
        }

        /// <summary>
        /// Same shape as ListPfelt1, reading the third pfelt list.
        /// </summary>
        internal GeneriskIdOgVerdiListe<string, string> ListPfelt3(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelt3(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattPfelt3", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt4()
        {
            return ListPfelt4(null);
        }

        /// <summary>
        /// Public like the ListPfelt2 overload. It reads the fourth pfelt list with the usual
        /// ownership handling.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt4(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelt4(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattPfelt4", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListPfelt5()
        {
            return ListPfelt5(null);
        }

        /// <summary>
        /// Same shape as ListPfelt1, reading the fifth pfelt list.
        /// </summary>
        internal GeneriskIdOgVerdiListe<string, string> ListPfelt5(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListPfelt5(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av AnsattPfelt5", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListFritekstPfelt()
        {
            return ListFritekstPfelt(null);
        }

        /// <summary>
        /// Returns the free-text pfelt list from the data layer as string pairs.
        /// </summary>
        internal static GeneriskIdOgVerdiListe<string, string> ListFritekstPfelt(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListFritekstPfelt(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgVerdiListe<string, string> ListFritekstWithoutPfelt()
        {
            return ListFritekstWithoutPfelt(null);
        }

        /// <summary>
        /// Counterpart of ListFritekstPfelt that calls the data layer's ListFritekstWithoutPfelt
        /// query.
        /// </summary>
        internal static GeneriskIdOgVerdiListe<string, string> ListFritekstWithoutPfelt(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<string, string> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListFritekstWithoutPfelt(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ApplikasjonCargo> ListModuls(string spraakKode)
        {
            return ListModuls(spraakKode, null);
        }

        /// <summary>
        /// Loads the modules and replaces the names of known module numbers with WinTid resource
        /// text in the language given by spraakKode. Module numbers not covered by the switch keep
        /// the name read from the data layer.
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, ApplikasjonCargo> ListModuls(string spraakKode, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, ApplikasjonCargo> returnvalue;
            // Saved before the try so the finally block can restore it even if building the
            // culture fails.
            var curr = System.Threading.Thread.CurrentThread.CurrentUICulture;

            try
            {
                // Built inside the try, so an invalid or null spraakKode throws here. That
                // exception is logged, aborts an owned helper and is rethrown.
                var culture = new System.Globalization.CultureInfo(spraakKode);
                // The thread's UI culture is set to spraakKode until the finally block restores
                // it.
                System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                // The data call happens while the thread is in the requested culture. The names
                // set below are read under that same culture.
                returnvalue = GrunndataSqlDb.ListModuls(transactionHelper);
                foreach (var applikasjonCargo in returnvalue)
                {
                    switch (applikasjonCargo.ApplikasjonNr)//Dette må vi gjøre lokalt på grunn av kulturhåndtering for tråder som bruker tjenesten.
                    {
                        case (int)Moduls.Alle:
                            applikasjonCargo.Navn = WinTid.Alle;
                            break;
                        case (int)Moduls.Configuration:
                            applikasjonCargo.Navn = WinTid.ProgramOppsett;
                            break;
                        case (int)Moduls.Dashboard:
                            applikasjonCargo.Navn = WinTid.WinTid_Dashboard;
                            break;
                        case (int)Moduls.Management:
                            applikasjonCargo.Navn = WinTid.WinTid_Leder;
                            break;
                        case (int)Moduls.Web:
                            applikasjonCargo.Navn = WinTid.WinTid_MinTid;
                            break;
                        case (int)Moduls.Wintid:
                            applikasjonCargo.Navn = WinTid.ModulWinTid;
                            break;
                        case (int)Moduls.WtKonfig:
                            applikasjonCargo.Navn = WinTid.WtKonfig;
                            break;
                    }
                    // Reset after the name assignments, so every returned cargo is marked
                    // unchanged, including those whose Navn was replaced.
                    applikasjonCargo.IsChanged = false;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                // Restores the culture before finalizing the helper, on both the success and the
                // failure path.
                System.Threading.Thread.CurrentThread.CurrentUICulture = curr;
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
       public GeneriskIdOgCargoListe<int, BrukerGruppeCargo> ListBrukerGruppeCargo(List<int> idList = null, int? accessLevel = null)
        {
            // Passes null so the internal overload owns the helper that both the group query and
            // the function query run on.
            return ListBrukerGruppeCargo(null, idList, accessLevel);
        }

        /// <summary>
        /// Loads the groups, optionally narrowed by idList and accessLevel, then loads all
        /// group-function pairs once on the same helper. Each group gets the pairs whose First
        /// equals its BrukergruppeNr. For pairs (3,10), (3,12) and (5,10), group 3 gets two pairs,
        /// group 5 gets one, and any other group gets an empty list. Because a non-null helper is
        /// passed on, ListBrukerGruppeFunksjon neither aborts nor finalizes it.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, BrukerGruppeCargo> ListBrukerGruppeCargo(ITransactionHelper transaction, List<int> idList = null, int? accessLevel = null)
        {
            Log.TraceEntry(transaction, idList);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, BrukerGruppeCargo> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListBrukerGruppeCargo(transactionHelper, idList, accessLevel);
                var funksjoner = ListBrukerGruppeFunksjon(transactionHelper);
                foreach (var gruppe in returnvalue)
                {
                    gruppe.BrukerGruppeFunksjonListe = new RelationList<int, int>(funksjoner
                        .Where(x=> x.First == gruppe.BrukergruppeNr).ToList());

                    // A list whose ID is -1 gets the group number. LagreBrukerGruppeFunksjon
                    // deletes existing links by liste.ID, so a later save of this list then
                    // targets the right group.
                    if (gruppe.BrukerGruppeFunksjonListe.ID == -1)
                    {
                        gruppe.BrukerGruppeFunksjonListe.ID = gruppe.BrukergruppeNr;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BrukerGruppe", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public void LagreBrukerGruppe(BrukerGruppeCargo brukerGruppeCargo)
        {
            LagreBrukerGruppe(brukerGruppeCargo, null);
        }

        /// <summary>
        /// Saves one group and its function links on a single helper. With an owned helper, any
        /// failure aborts both the group change and the link changes. New groups get the next free
        /// number first, and the number is written into the caller's cargo. Existing groups are
        /// updated in place. In both cases a name already used by another group raises
        /// ConstraintException before anything is written.
        /// </summary>
        internal void LagreBrukerGruppe(BrukerGruppeCargo brukerGruppeCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerGruppeCargo, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (brukerGruppeCargo.IsNew)
                {
                    // The number is assigned before the name check. If that check throws, the
                    // caller's cargo already carries a number that was never saved.
                    brukerGruppeCargo.BrukergruppeNr = GrunndataSqlDb.GetNextAvailableBrukerGruppeNr(transactionHelper);
                    // Both the number and the name are passed to the check. A true result stops
                    // the save by throwing inside the try, which aborts an owned helper.
                    if (GrunndataSqlDb.CheckIfBrukerGruppeNameExist(brukerGruppeCargo.BrukergruppeNr, brukerGruppeCargo.Navn, transactionHelper))
                    {
                        throw new ConstraintException("Error: BrukerGruppe name=" + brukerGruppeCargo.Navn + "  already exist. BrukekrgruppeNr=" + brukerGruppeCargo.BrukergruppeNr + " not saved.");
                    }
                    GrunndataSqlDb.NyBrukerGruppe(brukerGruppeCargo, transactionHelper);
                    
                    // The function list is rebuilt under the new number because the incoming pairs
                    // were made before that number existed. Only each pair's Second is kept: with
                    // new number 42, pairs (0,10) and (0,12) become (42,10) and (42,12).
                    var funksjonListe = new RelationList<int, int>(brukerGruppeCargo.BrukergruppeNr);
                    foreach (var funksjon in brukerGruppeCargo.BrukerGruppeFunksjonListe)
                    {
                        funksjonListe.Add(brukerGruppeCargo.BrukergruppeNr, funksjon.Second);
                    }
                    // Passing the helper makes the link save join this transaction instead of
                    // committing on its own.
                    this.LagreBrukerGruppeFunksjon(funksjonListe, transactionHelper);
                }
                else
                {
                    if (GrunndataSqlDb.CheckIfBrukerGruppeNameExist(brukerGruppeCargo.BrukergruppeNr, brukerGruppeCargo.Navn, transactionHelper))
                    {
                        throw new ConstraintException("Error: BrukerGruppe name=" + brukerGruppeCargo.Navn + "  already exist. BrukekrgruppeNr=" + brukerGruppeCargo.BrukergruppeNr + " not saved.");
                    }
                    GrunndataSqlDb.EndreBrukerGruppe(brukerGruppeCargo, transactionHelper);
                    // Saved as is, so the list's ID and each pair's First must already equal the
                    // group number, as ListBrukerGruppeCargo arranges.
                    this.LagreBrukerGruppeFunksjon(brukerGruppeCargo.BrukerGruppeFunksjonListe, transactionHelper);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public int DeleteWtSystemValue(wtSystemNokkelEnum key)
        {
            return DeleteWtSystemValue(key, null);
        }

        /// <summary>
        /// Deletes the wt_system value for the key and returns the data layer's integer result.
        /// Failures are not logged here, only aborted when owned and rethrown.
        /// </summary>
        internal static int DeleteWtSystemValue(wtSystemNokkelEnum key, ITransactionHelper transaction)
        {
            Log.TraceEntry(key, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            int retValue;

            try
            {
                retValue = GrunndataSqlDb.DeleteWtSystemValue(key, transactionHelper);
            }
            catch
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public int SlettBrukerGruppe(int brukerGruppeNr)
        {
            return this.SlettBrukerGruppe(brukerGruppeNr, null);
        }

        /// <summary>
        /// Refuses with ConstraintException if the group is in use. Otherwise it removes the
        /// group's function links, then its favourites, and finally the group row, returning the
        /// result of that last delete. Every step shares the helper, so with an owned helper a
        /// failure in any step aborts all of them.
        /// </summary>
        internal int SlettBrukerGruppe(int brukerGruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerGruppeNr, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            int retValue;

            try
            {
                // These calls go through an instance of GrunndataSqlDb, while the other methods
                // use its static members.
                var grunndataSqlDb = new GrunndataSqlDb();
                if (grunndataSqlDb.CheckIfBrukerGruppeIdIsInUse(brukerGruppeNr, transactionHelper))
                {
                    throw new ConstraintException("Error: BrukerGruppe nr=" + brukerGruppeNr + "  is in use and can not be removed.");
                }
                grunndataSqlDb.SlettBrukerGruppeFunksjon(brukerGruppeNr, transactionHelper);
                //Skal slette eventuelle favoritter knyttet til gruppen
                var favoritt = new FavouriteItem();
                // Only SetupId is filled in. MenuService gets the same helper, so the favourite
                // deletion rolls back with the rest if the group delete fails.
                favoritt.SetupId = brukerGruppeNr;
                new MenuService().DeleteAllFavouritesForItem(favoritt,transactionHelper);

                retValue = grunndataSqlDb.SlettBrukerGruppe(brukerGruppeNr, transactionHelper);
            }
            catch
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retValue);
            return retValue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
        public List<Pair<int, int>> ListBrukerGruppeFunksjon()
        {
            return ListBrukerGruppeFunksjon(null);
        }

        /// <summary>
        /// Returns every group-function pair, with First holding the group number and Second the
        /// function. ListBrukerGruppeCargo groups these pairs by First.
        /// </summary>
        internal static List<Pair<int, int>> ListBrukerGruppeFunksjon(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            List<Pair<int, int>> returnvalue;

            try
            {
                returnvalue = GrunndataSqlDb.ListBrukerGruppeFunksjon(transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BrukerGruppeFunksjon", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnvalue);
            return returnvalue;
        }

        /// <summary>
        /// Kan ikke sende med transaksjon, ettersom den kaller andre transaksjoner.
        /// </summary>
       public void LagreBrukerGruppeFunksjon(RelationList<int, int> liste)
        {
            this.LagreBrukerGruppeFunksjon(liste, null);
        }

        /// <summary>
        /// Replaces all links of group liste.ID: existing rows are deleted, then each pair is
        /// inserted. Inserts use item.First rather than liste.ID, so every pair must carry the
        /// group number.
        /// </summary>
        internal void LagreBrukerGruppeFunksjon(RelationList<int, int> liste, ITransactionHelper transaction)
        {
            Log.TraceEntry(liste, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A new, empty list is skipped because it has nothing to delete or insert. An
                // existing list that is empty still runs the delete, which removes all of the
                // group's functions. For ID 5 with pairs (5,10) and (5,12), all rows for 5 are
                // deleted and two are inserted.
                if (liste.IsNew == false || liste.Count > 0)
                {
                    GrunndataSqlDb.SlettBrukerGruppeFunksjon(liste.ID, transactionHelper);
                    foreach (var item in liste)
                    {
                        GrunndataSqlDb.NyBrukerGruppeFunksjon(item.First, item.Second, transactionHelper);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av BrukerGruppeFunksjon", ex);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            return;
        }
    }
}
