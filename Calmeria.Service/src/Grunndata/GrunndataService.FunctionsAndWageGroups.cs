/*
 * Reads and saves basic-data settings through GrunndataSqlDb: access functions, system key values,
 * wage groups, conversion codes, OT rule setups and assemble codes. Each public method ends up in
 * an internal overload called with a null transaction. Each internal overload gets a transaction
 * helper from DataHelper and calls the data layer. Only when no transaction was passed in does it
 * abort that helper on error and finalize it afterwards, so several calls can share one
 * transaction owned by the caller. ListFunksjonCargo has logic of its own: it trims the function
 * list by license flags and system values, then gives each remaining function a localized display
 * name under the requested UI culture. Every catch rethrows, most after tracing the error with
 * Log.TraceCatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Service.Fravaer;

namespace Calmeria.Service.Grunndata
{
    public partial class GrunndataService : AbstractService
    {
        /// <summary>
        ///     Henter cargo-liste med alle av alle funksjoner
        /// </summary>
        public GeneriskIdOgCargoListe<int, FunksjonCargo> ListFunksjonCargo(string spraakKode)
        {
            // Passes a null transaction, so the internal overload opens, finalizes and, on error,
            // aborts its own transaction.
            return ListFunksjonCargo(spraakKode, null);
        }

        /// <summary>
        ///     Returns a cargo-list with all the functions
        /// </summary>
        internal GeneriskIdOgCargoListe<int, FunksjonCargo> ListFunksjonCargo(string spraakKode,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // When transaction is null, th is owned by this call: the catch aborts it and the
            // finally finalizes it. A transaction passed in is left for the caller to end. Every
            // read below, including the nested service calls, uses th.
            var th = DataHelper.GetTransactionObject(transaction);
            // The thread's UI culture is captured before the try so the finally block can put it
            // back whether the method returns or throws.
            var curr = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Sets the UI culture on the current thread, so the localized names looked up
                // below follow the requested language. An unknown culture name throws here, before
                // any data is read. The finally block restores the thread's culture.
                var ci = new CultureInfo(spraakKode);
                Thread.CurrentThread.CurrentUICulture = ci;

                // The unfiltered list of functions, addressed by function number, since Remove
                // takes the TilgangsRettigheter value as an int. Everything below only removes
                // entries from it or rewrites their names.
                var retVal = GrunndataSqlDb.ListFunksjonCargo(th);

                var serviceSecurity = new SikkerhetService();
                // License flags are read in the same transaction and decide most of the removals
                // below.
                var license = serviceSecurity.HentLisens(th);

                // A missing WinTidWebUi row gives null, and the comparison with true turns that
                // into false, so a missing row counts the same as a disabled one.
                var webToolsEnabled = GetWtSystemValue(wtSystemNokkelEnum.WinTidWebUi, th)?.Enabled == true;

                GeneriskIdOgCargoListe<int, FunksjonCargo> result;
                // Without the base module the list is emptied and no names are localized; the
                // staffing removals further down then run on an empty list.
                if (!license.BaseModule)
                {
                    retVal.Clear();
                    result = new GeneriskIdOgCargoListe<int, FunksjonCargo>(retVal, false);
                }
                else
                {
                    if (!license.Prosjekt)
                    {
                        // Each Remove takes one function out by its TilgangsRettigheter number. A
                        // function named under several conditions goes as soon as any one of them
                        // holds.
                        retVal.Remove((int) TilgangsRettigheter.Prosjekt);
                    }

                    if (!license.Produksjon)
                    {
                        // The Produksjon removals continue in the registration block further down,
                        // which tests the same flag.
                        retVal.Remove((int) TilgangsRettigheter.Generell_Produksjon);
                        retVal.Remove((int) TilgangsRettigheter.Generell_EgneProduksjonsKoder);
                    }

                    // This group goes only when both Produksjon and Prosjekt are unlicensed; a
                    // license for either one keeps these functions.
                    if (!license.Produksjon && !license.Prosjekt)
                    {
                        retVal.Remove((int) TilgangsRettigheter.Generell_Taktingskoder);
                        retVal.Remove((int) TilgangsRettigheter.Generell_TaktingskodeKonvertering);
                        retVal.Remove((int) TilgangsRettigheter.Generell_Historikk);
                        retVal.Remove((int) TilgangsRettigheter.Generell_Poster);
                        retVal.Remove((int) TilgangsRettigheter.Generell_OppgaveKategorykoder);
                        retVal.Remove((int) TilgangsRettigheter.Generell_UtfoerelsesperiodeKoder);
                        retVal.Remove((int) TilgangsRettigheter.Generell_SkiftIGang);
                        retVal.Remove((int) TilgangsRettigheter.Generell_LeveringsStatus);
                    }

                    // Generell_LeveringsStatus is also removed in the block above. It survives
                    // only when web tools are enabled and Produksjon or Prosjekt is licensed.
                    if (!webToolsEnabled)
                    {
                        retVal.Remove((int) TilgangsRettigheter.Generell_LeveringsStatus);
                    }

                    if (!license.MinTid)
                    {
                        retVal.Remove((int) TilgangsRettigheter.MinTid);
                    }

                    // Without an Import license both manual import and the log view go; without
                    // Export, the two export functions below go.
                    if (!license.Import)
                    {
                        retVal.Remove((int) TilgangsRettigheter.ManualImport);
                        retVal.Remove((int) TilgangsRettigheter.ViewLog);
                    }

                    if (!license.Export)
                    {
                        retVal.Remove((int) TilgangsRettigheter.ManualExport);
                        retVal.Remove((int) TilgangsRettigheter.Generell_VisEksportLogg);
                    }

                    // Generell_TilknyttBruker stays as long as Import or Export is licensed.
                    if (!license.Export && !license.Import)
                    {
                        retVal.Remove((int) TilgangsRettigheter.Generell_TilknyttBruker);
                    }

                    // Self-defined reports need the RapportsystemAktivert value to be exactly "1".
                    // Any other text, including an empty value, removes both report functions.
                    if (HentWTSystemVerdi(wtSystemNokkelEnum.RapportsystemAktivert, th) != "1")
                    {
                        retVal.Remove((int) TilgangsRettigheter.SelfDefinedReports);
                        retVal.Remove((int) TilgangsRettigheter.Generell_EpostRapport);
                    }

                    var accessMobileRapports = HentWTSystemVerdi(wtSystemNokkelEnum.JobbeMedRapporter, th);
                    // This test runs the opposite way from the one above. App reports are removed
                    // only when JobbeMedRapporter is exactly "0", so an empty or different value
                    // keeps them.
                    if (accessMobileRapports == "0")
                        retVal.Remove((int) TilgangsRettigheter.Generell_AppRapporter);

                    // Removed in every licensed case, whatever the flags or system values say.
                    retVal.Remove((int) TilgangsRettigheter.Generell_WebTjenester);

                    // These registration functions go together with the other Produksjon removals
                    // above whenever Produksjon is unlicensed.
                    if (!license.Produksjon)
                    {
                        retVal.Remove((int) TilgangsRettigheter.Registrering_Sjekkliste);
                        retVal.Remove((int) TilgangsRettigheter.Registrering_Produksjonsliste);
                        retVal.Remove((int) TilgangsRettigheter.Registrering_Oppgaveliste);
                        retVal.Remove((int) TilgangsRettigheter.Registrering_Skiftliste);
                        retVal.Remove((int) TilgangsRettigheter.Registrering_Lederavstemming);
                    }

                    // Reads the 11th character (index 10) of the moduler value as a flag. For
                    // example, a value whose 11th character is '0' hides the clock-in folder
                    // function, and any other character keeps it. A value shorter than 11
                    // characters makes the indexer throw, and the call then ends in the catch
                    // below.
                    var showClockInMapForApprovers = HentWTSystemVerdi(wtSystemNokkelEnum.moduler, th)
                        .ToCharArray()[10].ToString();
                    if (showClockInMapForApprovers == "0")
                    {
                        retVal.Remove((int) TilgangsRettigheter.ArbeidsforholdOgArbeidsgivere_MappeForMeldingStempling);
                    }

                    // The customer-name value is passed on with th, so HasCustomerSpecificObject
                    // sees a non-null transaction and leaves finalizing it to this method.
                    var configuration = HentWTSystemVerdi(wtSystemNokkelEnum.kunde_navn, th);
                    if (!HasCustomerSpecificObject(configuration, th))
                    {
                        retVal.Remove((int) TilgangsRettigheter.Configuration);
                    }

                    // The country value is lower-cased before the compare, so "Norge" and "NORGE"
                    // both match. A match removes the two functions here; any other country
                    // removes the six functions in the else branch instead.
                    if (HentWTSystemVerdi(wtSystemNokkelEnum.land, th).ToLower() == "norge")
                    {
                        retVal.Remove((int) TilgangsRettigheter.Generell_Stillingsbeskrivelse_AMA);
                        retVal.Remove((int) TilgangsRettigheter.Generell_FagbrevEllerLedsager);
                    }
                    else
                    {
                        retVal.Remove((int) TilgangsRettigheter.FirmabevisningOsloNorge);
                        retVal.Remove((int) TilgangsRettigheter.FirmabevisningOsloNorge_Konfigurering);
                        retVal.Remove((int) TilgangsRettigheter.InformasjonAnsvarligDeltagerehandling);
                        retVal.Remove((int) TilgangsRettigheter.InformasjonAnsvarligDeltagerehandling_Konfigurerer);
                        retVal.Remove((int) TilgangsRettigheter.Generell_Maskinist_Naeringslivsregisteret_M_Intern_ETL);
                        retVal.Remove((int) TilgangsRettigheter.WtWebshoppBlanketter);
                    }

                    // The rebuilt list is keyed by FunksjonNr. Dictionary.Add throws
                    // ArgumentException if two cargos share a number, which would end the call in
                    // the catch.
                    var customFunctions = new Dictionary<int, FunksjonCargo>();

                    // For each remaining function, the module token in Navn is replaced with its
                    // localized text, and then DisplayNavn is set.
                    foreach (var cargo in retVal)
                    {
                        var moduleNumber = cargo.ApplikasjonNr;
                        // ApplikasjonNr picks which enum names are replaced in Navn. An
                        // ApplikasjonNr not listed in the switch leaves Navn as it was read.
                        switch (moduleNumber)
                        {
                            case (int)Moduls.Alle:
                                cargo.Navn = cargo.Navn.Replace(Moduls.Alle.ToString(), Resources.WinTid.Alle);
                                break;
                            case (int)Moduls.Dashboard:
                            // Dashboard, Management and Configuration share one case, so all three
                            // replacements run for any of them. Each one changes only the text
                            // where its token occurs.
                            case (int)Moduls.Management:
                            case (int)Moduls.Configuration:
                                cargo.Navn = cargo.Navn.Replace(Moduls.Dashboard.ToString(), Resources.WinTid.WinTid_Dashboard);
                                cargo.Navn = cargo.Navn.Replace(Moduls.Configuration.ToString(), Resources.WinTid.ProgramOppsett);
                                cargo.Navn = cargo.Navn.Replace(Moduls.Management.ToString(), Resources.WinTid.WinTid_Leder);
                                break;
                            case (int)Moduls.Web:
                                cargo.Navn = cargo.Navn.Replace(Moduls.Web.ToString(), Resources.WinTid.WinTid_MinTid);
                                break;
                            case (int)Moduls.Wintid:
                                cargo.Navn = cargo.Navn.Replace(Moduls.Wintid.ToString(), Resources.WinTid.ModulWinTid);
                                break;
                            case (int)Moduls.WtKonfig:
                                cargo.Navn = cargo.Navn.Replace(Moduls.WtKonfig.ToString(), Resources.WinTid.WtKonfig);
                                break;
                        }

                        // Strings here come from Resources.WinTid, so they follow the UI culture
                        // set from spraakKode at the start.
                        var functionBaseName = Resources.WinTid.FunctionName;
                        // Report-type functions get their display name by formatting Navn into the
                        // FunctionName_SelfDefinedReports text, without any resource-key lookup.
                        if (cargo.FunksjonType == (int)FunksjonType.Reports)
                        {
                            cargo.DisplayNavn = string.Format(Resources.WinTid.FunctionName_SelfDefinedReports, cargo.Navn);
                        }
                        else
                        {
                            // The key is the FunctionName resource text followed by the enum
                            // member name. For a FunksjonNr equal to TilgangsRettigheter.MinTid,
                            // "MinTid" is appended; a number with no enum member appends its
                            // digits instead.
                            var resourceKey = functionBaseName + ((TilgangsRettigheter) cargo.FunksjonNr);
                            var resource =
                                Resources.WinTid.ResourceManager.GetString(resourceKey);
                            // SelfDefinedReports ignores whatever the lookup found. It is shown as
                            // the general reports text with WinForms special characters stripped,
                            // then " - ", then the SelfDefinedReports text.
                            if (cargo.FunksjonNr == (int)TilgangsRettigheter.SelfDefinedReports)
                            {
                                resource = Resources.WinTid.WinTid_Generell_Rapporter.StripWinFormsSpecialCharacters() +
                                           " - " + Resources.WinTid.SelfDefinedReports;
                            }

                            // ResourceManager.GetString returns null for a missing key. The
                            // display name then becomes TextMissingForResource followed by the
                            // number; for function 42, that is the prefix followed by "42".
                            cargo.DisplayNavn = resource ?? TextMissingForResource + cargo.FunksjonNr;
                        }

                        // Cleared after Navn and DisplayNavn are rewritten above, so the returned
                        // cargo starts out marked as unchanged.
                        cargo.IsChanged = false;
                        customFunctions.Add(cargo.FunksjonNr, cargo);
                    }

                    // The result is built from the rebuilt dictionary rather than from retVal, so
                    // only entries that went through the loop are returned.
                    result = new GeneriskIdOgCargoListe<int, FunksjonCargo>(customFunctions, false);
                }

                // These staffing checks run on result in both branches; when the base module is
                // unlicensed there is nothing left to remove.
                if (!license.Staffing)
                {
                    result.Remove((int) TilgangsRettigheter.Staffing_Resurskabler);
                    result.Remove((int) TilgangsRettigheter.Staffing_Kalender);
                    result.Remove((int) TilgangsRettigheter.Staffing_Hendelsestyper);
                    result.Remove((int) TilgangsRettigheter.Staffing_Resurstyper);
                    result.Remove((int) TilgangsRettigheter.Staffing_Arbeidsstyrkesegmenter);
                    result.Remove((int) TilgangsRettigheter.Staffing_Dekningsgrad);
                    result.Remove((int) TilgangsRettigheter.Staffing_WinTidConnect);
                }

                // Staffing_Resurskabler and Staffing_Kalender depend only on the Staffing license.
                // The other five also need an enable_staffing_2 row with Enabled true, and a
                // missing row counts as disabled.
                var webToolsDisplayScheduler = GetWtSystemValue(wtSystemNokkelEnum.enable_staffing_2, th);
                if (webToolsDisplayScheduler?.Enabled != true)
                {
                    result.Remove((int) TilgangsRettigheter.Staffing_Hendelsestyper);
                    result.Remove((int) TilgangsRettigheter.Staffing_Resurstyper);
                    result.Remove((int) TilgangsRettigheter.Staffing_Arbeidsstyrkesegmenter);
                    result.Remove((int) TilgangsRettigheter.Staffing_Dekningsgrad);
                    result.Remove((int) TilgangsRettigheter.Staffing_WinTidConnect);
                }

                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                // The error is traced first, and the transaction is aborted only when this call
                // owns it. The bare throw rethrows the original exception with its stack trace.
                Log.TraceCatch("En feil oppsto ved henting av Funksjon", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                // The culture is restored before the transaction is finalized. This also runs when
                // the CultureInfo constructor fails, since that call is inside the try.
                Thread.CurrentThread.CurrentUICulture = curr;
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter boolsk om gitt kundenavn finnes
        /// </summary>
        /// <param name="customerName"></param>
        /// <returns></returns>
        public bool HasCustomerSpecificObject(string customerName)
        {
            // Forwards with a null transaction, so the lookup runs in a transaction that the
            // internal overload ends itself.
            return HasCustomerSpecificObject(customerName, null);
        }

        /// <summary>
        ///     Henter boolsk om gitt kundenavn finnes
        /// </summary>
        /// <param name="customerName"></param>
        /// <returns></returns>
        internal bool HasCustomerSpecificObject(string customerName, ITransactionHelper transaction)
        {
            Log.TraceEntry(customerName, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The lookup runs in th. When called from ListFunksjonCargo, th is that method's
                // transaction, so it is neither aborted nor finalized here.
                var retVal = GrunndataSqlDb.HasCustomerSpecificObject(customerName, th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av kunde objekt", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter alle konverterings koder
        /// </summary>
        /// <returns></returns>
        public List<KonversionKoderCargo> ListKonvertingKoder()
        {
            // Null transaction: the static overload manages and ends its own transaction.
            return ListKonvertingKoder(null);
        }

        /// <summary>
        ///     Henter alle konverterings koder
        /// </summary>
        /// <returns></returns>
        internal static List<KonversionKoderCargo> ListKonvertingKoder(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The data-layer list is returned unchanged.
                var retVal = GrunndataSqlDb.ListKonvertingKoder(th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error fetching ListKonvertingKoder", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter liste av OT regel oppsett
        /// </summary>
        /// <returns></returns>
        public GeneriskIdOgVerdiListe<int, string> ListOtRegelOppsett()
        {
            // Null transaction: the static overload ends its own transaction after the read.
            return ListOtRegelOppsett(null);
        }

        /// <summary>
        ///     Henter liste av OT regel oppsett
        /// </summary>
        /// <returns></returns>
        internal static GeneriskIdOgVerdiListe<int, string> ListOtRegelOppsett(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The id/text pairs from the data layer are returned unchanged.
                var retVal = GrunndataSqlDb.ListOtRegelOppsett(th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Grunndata", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter gitt lonnsgruppe
        /// </summary>
        public LonnsgruppeCargo HentLonnsgruppe(int lonnsgruppeNr)
        {
            // Forwards with a null transaction, so the single-group read gets its own transaction.
            return HentLonnsgruppe(lonnsgruppeNr, null);
        }

        /// <summary>
        ///     Henter gitt lonnsgruppe
        /// </summary>
        internal static LonnsgruppeCargo HentLonnsgruppe(int lonnsgruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(lonnsgruppeNr, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                var g = new GrunndataSqlDb();
                // The single number is wrapped in a one-element list for the list-or-all query.
                // FirstOrDefault over the returned values gives the matching group, or the default
                // value when no group has that number.
                var retVal = g.ListWageGroupsInListOrAll(new List<int> {lonnsgruppeNr}, th)
                    .Values.FirstOrDefault();
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Lonnsgruppe, LonnsgruppeNr =" + lonnsgruppeNr, ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }


        /// <summary>
        ///     Henter gitt WTSystem ifra database
        /// </summary>
        public WtSystemCargo GetWtSystemValue(wtSystemNokkelEnum key)
        {
            // Forwards with a null transaction, so the read is finalized inside the internal
            // overload.
            return GetWtSystemValue(key, null);
        }

        /// <summary>
        ///     Henter gitt WTSystem ifra database
        /// </summary>
        internal WtSystemCargo GetWtSystemValue(wtSystemNokkelEnum key, ITransactionHelper transaction)
        {
            Log.TraceEntry(key, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                var g = new GrunndataSqlDb();
                // ListFunksjonCargo reads this result with the null-conditional operator, so a
                // null result there means disabled rather than an error.
                var retVal = g.GetWtSystemValue(key, th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av WtSystem, WtSystem nøkkel =" + key, ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter all WTSystem cargoer for nøklene som er valgt eller alle
        /// </summary>
        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> ListWtSystemValuesByKeysOrAll(List<wtSystemNokkelEnum> values)
        {
            // Forwards the key list as given, with a null transaction.
            return ListWtSystemValuesByKeysOrAll(values, null);
        }

        /// <summary>
        ///     Henter all WTSystem cargoer for nøklene som er valgt eller alle
        /// </summary>
        internal Dictionary<wtSystemNokkelEnum, WtSystemCargo> ListWtSystemValuesByKeysOrAll(
            List<wtSystemNokkelEnum> values, ITransactionHelper transaction)
        {
            Log.TraceEntry(values, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The key list goes to the data layer as given; both ListAllWtSystemCargos
                // overloads pass null here.
                var retVal = GrunndataSqlDb.ListWtSystemValuesByKeysOrAll(values, th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing wt system cargos by keys", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter alle for nøklene som er valgt eller alle
        /// </summary>
        public Dictionary<wtSystemNokkelEnum, WtSystemCargo> ListAllWtSystemCargos()
        {
            // Sends a null key list through the public overload, which then adds the null
            // transaction.
            return ListWtSystemValuesByKeysOrAll(null);
        }

        /// <summary>
        ///     Henter alle for nøklene som er valgt eller alle
        /// </summary>
        internal Dictionary<wtSystemNokkelEnum, WtSystemCargo> ListAllWtSystemCargos(ITransactionHelper transaction)
        {
            // Same null key list, but the read runs inside the caller's transaction.
            return ListWtSystemValuesByKeysOrAll(null, transaction);
        }

        /// <summary>
        ///     Henter liste av alle lonnsgrupper
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListLonnsgruppe()
        {
            // Null transaction: the static overload ends its own transaction after the read.
            return ListLonnsgruppe(null);
        }

        /// <summary>
        ///     Henter liste av alle lonnsgrupper
        /// </summary>
        internal static GeneriskIdOgVerdiListe<int, string> ListLonnsgruppe(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Returns the id/text pairs from the data layer; ListLonnsgruppeCargoListe returns
                // full cargos instead.
                var retVal = GrunndataSqlDb.ListLonnsgruppe(th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Lonnsgruppe", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter liste av alle lonnsgrupper
        /// </summary>
        public GeneriskIdOgCargoListe<int, LonnsgruppeCargo> ListLonnsgruppeCargoListe()
        {
            return ListLonnsgruppeCargoListe(null);
        }

        /// <summary>
        ///     Henter liste av alle lonnsgrupper
        /// </summary>
        internal static GeneriskIdOgCargoListe<int, LonnsgruppeCargo> ListLonnsgruppeCargoListe(
            ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Passes null as the number list, the same query that HentLonnsgruppe calls with a
                // one-element list.
                var retVal = GrunndataSqlDb.ListWageGroupsInListOrAll(null, th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Lonnsgruppe", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Lagrer gitt WTSystem verdi og hvis den ikke finner noe, vil den lage en ny verdi.
        /// </summary>
        public void SaveWtSystemValue(WtSystemCargo cargo)
        {
            // Null transaction: the existence check and the write run in one transaction that the
            // internal overload ends.
            SaveWtSystemValue(cargo, null);
        }

        /// <summary>
        ///     Lagrer gitt WTSystem verdi og hvis den ikke finner noe, vil den lage en ny verdi.
        /// </summary>
        internal void SaveWtSystemValue(WtSystemCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Existence is checked by Key, and the update or insert runs in the same th. A
                // save therefore works whether or not the key row exists yet.
                if (GrunndataSqlDb.CheckIfWtSystemValueExists(cargo.Key, th))
                {
                    GrunndataSqlDb.UpdateWtSystemValue(cargo, th);
                }
                else
                {
                    GrunndataSqlDb.NewWtSystemValue(cargo, th);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av WtSystem, Systemnøkkel = " + cargo.Key, ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Lagrer gitt lonngsruppe.
        /// </summary>
        /// <param name="c"></param>
        public int LagreLonnsgruppe(LonnsgruppeCargo c)
        {
            // Null transaction: the name check, the group write and the deadline setups all run in
            // one transaction that the overload ends.
            return LagreLonnsgruppe(c, null);
        }

        /// <summary>
        ///     Lagrer gitt lonngsruppe.
        /// </summary>
        /// <param name="c"></param>
        internal int LagreLonnsgruppe(LonnsgruppeCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The name check runs before any write, so a duplicate name throws
                // ConstraintException before anything is saved. The catch below then aborts an
                // owned transaction.
                if (GrunndataSqlDb.CheckIfLonnsgruppeNameExist(c.LonnsgruppeNr, c.LonnsgruppeNavn, th))
                {
                    throw new ConstraintException("Error: Lonnsgruppe name=" + c.LonnsgruppeNavn + "  already exist. LonnsgruppeNr=" + c.LonnsgruppeNr + " not saved.");
                }

                int retVal;
                // A new group gets its number from the insert; an existing group keeps its own
                // number.
                if (c.IsNew)
                {
                    retVal = GrunndataSqlDb.NyLonnsgruppe(c, th);
                    // IsNew is cleared so that a later save of the same cargo takes the update
                    // path.
                    c.IsNew = false;
                }
                else
                {
                    GrunndataSqlDb.UpdateWageGroup(c, th);
                    // Existing deadline setups are deleted after the update and written again
                    // below from the cargo, so the stored set follows c.DeadlineSetups. An update
                    // whose cargo has no setups leaves the group with none.
                    GrunndataSqlDb.DeleteDeadlineSetupsFromWageGroup(c.LonnsgruppeNr, th);
                    retVal = c.LonnsgruppeNr;
                }

                // Save deadline setups
                if (!c.DeadlineSetups.IsNullOrEmpty())
                {
                    // For a new group only this insert runs, since there are no earlier setups to
                    // delete.
                    GrunndataSqlDb.SaveDeadlineSetupsForWageGroup(c, th);
                }


                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av Lonnsgruppe, LonnsgruppeNr =" + c.LonnsgruppeNr, ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }


        /// <summary>
        ///     Sletter gitt lonnsgruppe
        /// </summary>
        /// <param name="lonnsgruppeNr"></param>
        public int SlettLonnsgruppe(int lonnsgruppeNr)
        {
            // Null transaction: the in-use check and both deletes share one transaction that the
            // internal overload ends.
            return SlettLonnsgruppe(lonnsgruppeNr, null);
        }

        /// <summary>
        ///     Sletter gitt lonnsgruppe
        /// </summary>
        /// <param name="wageGroupId"></param>
        internal static int SlettLonnsgruppe(int wageGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(wageGroupId, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The in-use check comes first, so a group that is in use throws
                // ConstraintException before anything is deleted.
                if (GrunndataSqlDb.CheckIfLonnsgruppeIdIsInUse(wageGroupId, th))
                {
                    throw new ConstraintException($"Error: Wage group nr {wageGroupId} is in use and can not be removed.");
                }

                // Deadline-setup attachments are removed before the group row, both in th, so the
                // group row is deleted last.
                GrunndataSqlDb.DeleteDeadlineSetupAttachmentsToWageGroup(wageGroupId, th);
                // The data layer's return value is passed back to the caller as it is.
                var retVal = GrunndataSqlDb.SlettLonnsgruppe(wageGroupId, th);
                Log.TraceExit(retVal);

                return retVal;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure deleting wage group", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }


        /// <summary>
        ///     Retrieves next available Id for a wagegroup
        /// </summary>
        public int GetNextAvailableLonngruppeId()
        {
            // Null transaction: the id lookup runs in its own transaction.
            return GetNextAvailableLonngruppeId(null);
        }

        /// <summary>
        ///     Retrieves next available Id for a wagegroup
        /// </summary>
        internal int GetNextAvailableLonngruppeId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            ITransactionHelper th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The catch here does no tracing. It only aborts an owned transaction and
                // rethrows.
                var retVal = GrunndataSqlDb.GetNextAvailableLonnsgruppeId(th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception)
            {
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Henter cargo-liste med alle av alle AssembleCodes
        /// </summary>
        public GeneriskIdOgCargoListe<int, AssembleCodeCargo> ListAssembleCodeCargo()
        {
            // Forwards with a null transaction to the internal overload.
            return ListAssembleCodeCargo(null);
        }

        /// <summary>
        ///     Henter cargo-liste med alle av alle AssembleCodes
        /// </summary>
        [Log]
        internal GeneriskIdOgCargoListe<int, AssembleCodeCargo> ListAssembleCodeCargo(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDb = new GrunndataSqlDb();
                // Delegates to ListAbsenceCode within th and returns its list directly.
                return ListAbsenceCode(th);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av ListAssembleCodeCargo", ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Oppretter eller oppdaterer en assembleCode.
        /// </summary>
        /// <param name="assembleCodeCargo"></param>
        public void SaveAssembleCode(AssembleCodeCargo assembleCodeCargo)
        {
            // Forwards with a null transaction, so the save is committed or aborted inside the
            // internal overload.
            SaveAssembleCode(assembleCodeCargo, null);
        }

        /// <summary>
        ///     Oppretter eller oppdaterer en assembleCode.
        /// </summary>
        /// <param name="assembleCodeCargo"></param>
        [Log]
        internal void SaveAssembleCode(AssembleCodeCargo assembleCodeCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(assembleCodeCargo, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sqlDb = new GrunndataSqlDb();
                // Delegates the create-or-update to SaveAssembleAbsenceCode in the same th, so an
                // owned transaction covers the whole save.
                SaveAssembleAbsenceCode(assembleCodeCargo, th);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved lagring av AssembleCode, AssembleCode Nr =" + assembleCodeCargo.CodeNr,
                    ex);
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }

        /// <summary>
        ///     Slett gitt AssembleCode Cargo
        /// </summary>
        ///     Returnerer AssembleCode nr.
        ///     Denne metoden kaster en error dersom programkoden er i bruk på andre steder.
        /// <param name="c">Cargoen som skal slettes i databasen</param>
        public int DeleteAssembleCode(AssembleCodeCargo c)
        {
            // Forwards with a null transaction, so the deletes and the audit entry run in one
            // transaction owned by the internal overload.
            return DeleteAssembleCode(c, null);
        }

        /// <summary>
        ///     Slett gitt AssembleCode Cargo
        /// </summary>
        ///     Returnerer AssembleCode nr.
        ///     Denne metoden kaster en error dersom programkoden er i bruk på andre steder.
        /// <param name="c">Cargoen som skal slettes i databasen</param>
        /// <param name="transaction"></param>
        internal int DeleteAssembleCode(AssembleCodeCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(c, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            var retVal = -1;
            try
            {
                var s = new FravaerskodeService();

                // Both in-use checks run before any delete, so if either code is in use the method
                // throws and nothing is removed.
                if (CheckIfAbsenceCodeIsInUse(c.CodeNr, th))
                    throw new ConstraintException("Error: Code nr=" + c.CodeNr + "  is in use and can not be removed.");

                // AbsenceTomorrowCode is optional and checked only when set. AbsenceCode is
                // dereferenced without a null check, so it must be present.
                if (c.AbsenceTomorrowCode != null && CheckIfAbsenceCodeIsInUse(c.AbsenceTomorrowCode.FravaerskodeNr, th))
                    throw new ConstraintException("Error: Code nr=" + c.AbsenceTomorrowCode.FravaerskodeNr + "  is in use and can not be removed.");

                // The absence codes are deleted through FravaerskodeService with this th, so they
                // share this method's transaction.
                s.DeleteAbsenceCode(c.AbsenceCode.FravaerskodeNr, th);
                if (c.AbsenceTomorrowCode != null)
                    s.DeleteAbsenceCode(c.AbsenceTomorrowCode.FravaerskodeNr, th);

                // The category number is the absence code number plus 1000; for example, absence
                // code 25 gives category 1025.
                var categoryNr = c.AbsenceCode.FravaerskodeNr + 1000;


                // The category is deleted after both absence codes, still within th.
                DeleteCategory(categoryNr, th);

                // The audit entry is written after the deletes and runs in the same
                // transaction as the deletes.
                SaveAbsenceCodeAuditLogChanges(c, null, th);
                Log.TraceExit(retVal);
                return retVal;
            }
            catch
            {
                // The bare catch does no tracing. It aborts the transaction only when this call
                // owns it, then rethrows.
                if (transaction == null)
                    th.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    th.FinalizeTransaction();
            }
        }
    }
}
