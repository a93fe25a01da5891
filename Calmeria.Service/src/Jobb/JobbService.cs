using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Jobb
{
    public partial class JobbService : AbstractService
    {
        #region Variabler

		/// <summary>
		/// These service and database helpers are created once per JobbService instance and shared
		/// by its methods. Some methods still create their own JobbSqlDB or GrunndataService
		/// locally.
		/// </summary>
		private readonly JobbSqlDB _jobbSqlDb = new JobbSqlDB();
		private readonly EmployeeService _employeeService = new EmployeeService();
		private readonly GrunndataService _grunndataService = new GrunndataService();
		
		private readonly AnsattService _ansattService = new AnsattService();
		private readonly BrukerService _brukerService = new BrukerService();
		private readonly OppsettService _oppsettService = new OppsettService();
		#endregion

        #region Konstruktør
        public JobbService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Dette metoden finner opsettet for jobbnavn og oppretter et jobbnavn basert på det som er funnet.
        /// </summary>
        /// <param name="cargo">JobbCargo som pfelt verdiene hentes fra.</param>
        /// <param name="pField1Name">Verdien for pfelt 1, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField2Name">Verdien for pfelt 2, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField3Name">Verdien for pfelt 3, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField4Name">Verdien for pfelt 4, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField5Name">Verdien for pfelt 5, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="useProjectSetup">If true, the function uses the project setup, if false, uses wt_system.</param>
        /// <param name="projectSetup"></param>
        /// <returns>Verdien av jobbnavn som skal brukes på jobben.</returns>
        public string CreateJobNameBySetup(JobbCargo cargo, string pField1Name = null, string pField2Name = null, string pField3Name = null, string pField4Name = null, string pField5Name = null, bool useProjectSetup = false, ProsjektOppsettCargo projectSetup = null)
        {
            // The public overload always opens its own transaction by passing null.
            return CreateJobNameBySetup(cargo, null, pField1Name, pField2Name, pField3Name, pField4Name, pField5Name, useProjectSetup, projectSetup);
        }

        /// <summary>
        /// Dette metoden finner opsettet for jobbnavn og oppretter et jobbnavn basert på det som er funnet.
        /// </summary>
        /// <param name="cargo">JobbCargo som pfelt verdiene hentes fra.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <param name="pField1Name">Verdien for pfelt 1, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField2Name">Verdien for pfelt 2, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField3Name">Verdien for pfelt 3, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField4Name">Verdien for pfelt 4, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="pField5Name">Verdien for pfelt 5, denne kan settes om den skal hentes på et annet sted i klienten.</param>
        /// <param name="useProjectSetup">If true, the function uses the project setup, if false, uses wt_system.</param>
        /// <param name="projectSetup"></param>
        /// <returns>Verdien av jobbnavn som skal brukes på jobben.</returns>
        internal string CreateJobNameBySetup(JobbCargo cargo, ITransactionHelper transaction, string pField1Name = null, string pField2Name = null, string pField3Name = null, string pField4Name = null, string pField5Name = null, bool useProjectSetup = false, ProsjektOppsettCargo projectSetup = null)
        {
            Log.TraceEntry(cargo, pField1Name, pField2Name, pField3Name, pField4Name, pField5Name, transaction);
            var grunndataService = new GrunndataService();
            var sb = new StringBuilder();
            // If the caller passes a transaction it owns it. Otherwise a new one is made here and
            // this method must abort it on failure and finalize it in the finally block. The same
            // rule holds in every method below that takes an ITransactionHelper.
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                List<int> opsettList;

                if (useProjectSetup)
                {
                    // With useProjectSetup the sequence comes from the given setup, not from
                    // wt_system, so the setup is required.
                    if (projectSetup == null)
                    {
                        throw new ArgumentNullException("projectSetup");
                    }

                    // A project setup must allow project generation and carry a name construction.
                    // Without both no name can be built, and the resource-named exception lets the
                    // client show a localized message.
                    if (!projectSetup.AllowedToGenerateProjects || string.IsNullOrEmpty(projectSetup.ProjectNameConstruction))
                    {
                        var exp = new NotAllowedToCreateJobException(WinTid.NoSetupForCreatingJobName) { ResourceName = "NoSetupForCreatingJobName" };
                        throw exp;
                    }
                    // GetSequenceIds gives the same code list as the wt_system string below, read
                    // the same way by the switch.
                    opsettList = projectSetup.GetSequenceIds();
                }

                else
                {
                    var jobNameNumber = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.opprette_jobname_cst, th);
                    // No configured sequence means no job name can be built, so this is refused in
                    // the same way as a disabled project setup.
                    if (string.IsNullOrEmpty(jobNameNumber))
                    {
                        var exp = new NotAllowedToCreateJobException(WinTid.NoSetupForCreatingJobName) { ResourceName = "NoSetupForCreatingJobName" };
                        throw exp;
                    }
                    // The wt_system value is a ';'-separated list of integer codes, e.g. "1;2;5"
                    // builds name of pfelt 1, then number of pfelt 2, then name of pfelt 3. A
                    // non-numeric or empty item makes int.Parse throw FormatException, which the
                    // catch below logs and rethrows. Order in the list is the order of the parts
                    // in the name, and a repeated code appends that part again.
                    opsettList = jobNameNumber.Split(';').Select(item => int.Parse(item)).ToList();
                }                

                //Setter sammen jobbnamet av sifrene en etter en.
                foreach (var number in opsettList)
                {
                    PfeltCargo pEl;

                    // Even codes (0, 2, 4, 6, 8) append the pfelt number of fields 1 to 5. Odd
                    // codes (1, 3, 5, 7, 9) append the name of the same field. Any other code adds
                    // nothing. Parts are joined by a single space, and a space is only added once
                    // something is already in the builder, so the name never starts with a space.
                    switch (number)
                    {
                        // Code 0 is the only number part with no separator check. It is expected
                        // first in the sequence.
                        case 0:
                            sb.Append(cargo.Pfelt1Nr);
                            break;
                        case 1:
                            // A name given by the caller wins over the stored one and is used as
                            // is. Only when it is null or empty is the name looked up from the
                            // pfelt table.
                            if (string.IsNullOrEmpty(pField1Name))
                            {
                                if (cargo.Pfelt1Nr != null)
                                {
                                    pEl = HentPfelt(PfeltTypeEnum.pfelt1, cargo.Pfelt1Nr, th);

                                    // A missing pfelt or a blank name adds nothing, not even the
                                    // separator, so the name simply skips this part.
                                    if (pEl != null && !string.IsNullOrWhiteSpace(pEl.Navn))
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(" ");
                                        }
                                        sb.Append(pEl.Navn);
                                    }
                                }
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(pField1Name);
                            }
                            break;
                        case 2:
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }

                            sb.Append(cargo.Pfelt2Nr);
                            break;
                        case 3:
                            if (string.IsNullOrEmpty(pField2Name))
                            {
                                if (cargo.Pfelt2Nr != null)
                                {
                                    pEl = HentPfelt(PfeltTypeEnum.pfelt2, cargo.Pfelt2Nr, th);

                                    if (pEl != null && !string.IsNullOrWhiteSpace(pEl.Navn))
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(" ");
                                        }
                                        sb.Append(pEl.Navn);
                                    }
                                }
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(pField2Name);
                            }
                            break;
                        case 4:
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }

                            sb.Append(cargo.Pfelt3Nr);
                            break;
                        case 5:
                            if (string.IsNullOrEmpty(pField3Name))
                            {
                                if (cargo.Pfelt3Nr != null)
                                {
                                    pEl = HentPfelt(PfeltTypeEnum.pfelt3, cargo.Pfelt3Nr, th);

                                    if (pEl != null && !string.IsNullOrWhiteSpace(pEl.Navn))
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(" ");
                                        }
                                        sb.Append(pEl.Navn);
                                    }
                                }
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(pField3Name);
                            }
                            break;
                        case 6:
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }

                            sb.Append(cargo.Pfelt4Nr);
                            break;
                        case 7:
                            if (string.IsNullOrEmpty(pField4Name))
                            {
                                if (cargo.Pfelt4Nr != null)
                                {
                                    pEl = HentPfelt(PfeltTypeEnum.pfelt4, cargo.Pfelt4Nr, th);

                                    if (pEl != null && !string.IsNullOrWhiteSpace(pEl.Navn))
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(" ");
                                        }
                                        sb.Append(pEl.Navn);
                                    }
                                }
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(pField4Name);
                            }
                            break;
                        case 8:
                            if (sb.Length > 0)
                            {
                                sb.Append(" ");
                            }

                            sb.Append(cargo.Pfelt5Nr);
                            break;
                        case 9:
                            if (string.IsNullOrEmpty(pField5Name))
                            {
                                if (cargo.Pfelt5Nr != null)
                                {
                                    pEl = HentPfelt(PfeltTypeEnum.pfelt5, cargo.Pfelt5Nr, th);

                                    if (pEl != null && !string.IsNullOrWhiteSpace(pEl.Navn))
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(" ");
                                        }
                                        sb.Append(pEl.Navn);
                                    }
                                }   
                            }
                            else
                            {
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ");
                                }
                                sb.Append(pField5Name);
                            }                            
                            break;
                    }
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("En feil oppsto ved oppretting av jobbliste2", exp);
                // Only a transaction made here is aborted. A caller's transaction is left to the
                // caller, who sees the rethrown exception.
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            // The builder is read after the transaction is finalized. The name depends only on
            // data already read inside it.
            var navn = sb.ToString();
            Log.TraceExit(navn);
            return navn;
        }


        /// <summary>
        /// Henter en liste med Jobbnr og Navn for alle aktive jobber i den angitte statusen.
        /// Foreløpig kun optimalisert for klientens søkefelt. 
        /// </summary>
        /// <param name="status">Den gitte statusen som skal listes.</param>
        /// <param name="excludeFinished">Hvorvidt jobber med status AVSLUTTET skal ekskluderes. Om denne er true, settes status lik AKTIV automatisk.</param>
        /// <returns>Returnerer en JobNrOgNavnListe med alle jobbene som oppfyller kriteriene.</returns>
        public LongIdOgStrengListe ListJobber(JobbStatusEnum status, bool excludeFinished = false)
        {
            // The public overload runs in its own transaction.
            return ListJobber(status, null, excludeFinished);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchString">Søkestreng som ev. pfeltet må inneholder.</param>
        /// <param name="count">Antall pfelt som skal listes. Null, false eller fraværende gir alle mulige.</param>
        /// <param name="allowedPfieldIds">List med fprosjektgruppeID'er som stillingen har tilgang til.</param>
        /// <param name="previousSelectedPfieldsList"></param>
        /// <param name="counter"></param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe ListPfelt(PfeltTypeEnum type, string searchString = null, int? count = null, string[] allowedPfieldIds = null, PfeltNrOgVerdiListe previousSelectedPfieldsList = null, int counter = -1)
        {
            // One search string is wrapped in an array and searched on number or name, with
            // no caller transaction.
            return ListPfelt(type, new[] { searchString }, PfeltSearchOptionEnum.nr | PfeltSearchOptionEnum.navn, count, allowedPfieldIds, previousSelectedPfieldsList, null, counter);
        }

        /// <summary>
        /// Henter en liste med alle mulige pfelt ut i fra type. Ingen grenser.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe ListPfeltByType(PfeltTypeEnum type)
        {
            return ListPfeltByType(type, null);
        }

        /// <summary>
        /// Henter en liste med alle mulige pfelt ut i fra type. Ingen grenser.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        internal Calmeria.Cargo.Jobb.PfeltListe ListPfeltByType(PfeltTypeEnum type, ITransactionHelper transaction)
        {            
            // A one-element array holding null passes the null check in ListPfelt, so all pfelts
            // of the type are listed with no search term.
            return ListPfelt(type, new string[1], PfeltSearchOptionEnum.nr | PfeltSearchOptionEnum.navn, null, null, null, transaction);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchStrings">Søkestrenger som ev. pfeltet må inneholde. Kun enten prosjektgruppenr eller navn sjekkes. Søket inkluderer en OG operasjon. så samtlige søkestrenger angitt matcher på ett av feltene er påkrevd.</param>
        /// <param name="count">Antall pfelt som skal listes. Null, false eller fraværende gir alle mulige.</param>
        /// <param name="allowedPfieldIds">List med prosjektgruppeID'er som stillingen har tilgang til.</param>
        /// <param name="previousSelectedPfieldsList"></param>
        /// <param name="counter"></param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelter i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe ListPfelt(PfeltTypeEnum type, string[] searchStrings, int? count = null, string[] allowedPfieldIds = null, PfeltNrOgVerdiListe previousSelectedPfieldsList = null, int counter = -1)
        {
            return ListPfelt(type, searchStrings, PfeltSearchOptionEnum.nr | PfeltSearchOptionEnum.navn, count, allowedPfieldIds, previousSelectedPfieldsList, null, counter);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper (for gitt ansatt når competence filter er på) dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchString">Søkestreng som ev. pfeltet må inneholder.</param>
        /// <param name="count">Antall pfelt som skal listes. Null, false eller fraværende gir alle mulige.</param>
        /// <param name="ansattNr">Ansatt nr for bruker logget for.</param>
        /// <param name="brukerId">Brukerid for bruker logget for.</param>
        /// <param name="searchType">Valg av soketype.</param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe ListPfeltMedFiltrering(PfeltTypeEnum type, string searchString, long ansattNr, string brukerId, PfeltSearchOptionEnum searchType = PfeltSearchOptionEnum.nr | PfeltSearchOptionEnum.navn, int count = -1)
        {
            // The single string is wrapped in an array, and no transaction is passed, so the inner
            // call opens its own.
            return ListPfeltMedFiltrering(type, new[] { searchString }, ansattNr, brukerId, null, searchType, count);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper for gjeldende ansatt dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchStrings">Søkestrenger som ev. pfeltet må inneholde. Kun enten prosjektgruppenr eller navn sjekkes. Søket inkluderer en OG operasjon. så samtlige søkestrenger angitt matcher på ett av feltene er påkrevd.</param>
        /// <param name="ansattNr">Ansatt nr for bruker logget for.</param>
        /// <param name="brukerId">Brukerid for bruker logget for.</param>
        /// <param name="searchType">Valg av soketype.</param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelter i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe ListPfeltMedFiltrering(PfeltTypeEnum type, string[] searchStrings, long ansattNr, string brukerId, PfeltSearchOptionEnum searchType = PfeltSearchOptionEnum.nr | PfeltSearchOptionEnum.navn)
        {
            // count -1 is passed on here, the same value the single-string overload uses by
            // default.
            return ListPfeltMedFiltrering(type, searchStrings, ansattNr, brukerId, null, searchType, -1);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper for gjeldende ansatt dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchString">Søkestreng som ev. pfeltet må inneholde.</param>
        /// <param name="ansattNr">Ansatt nr for bruker logget for.</param>
        /// <param name="projectOptionsId">The project options id.</param>
        /// <param name="take">Antall pfelt som skal listes. nul gir dem som er i hele systemet.</param>
        /// <param name="previousSelectedPfields"></param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe SearchFilteredPfields(PfeltTypeEnum type, string searchString, long ansattNr, int? projectOptionsId, string[] previousSelectedPfields = null, int? take = null)
        {
            // The single string is wrapped in an array, and the inner call gets no transaction, so
            // it opens its own.
            return SearchFilteredPfields(type, new[] { searchString }, ansattNr, projectOptionsId, null, previousSelectedPfields, take);
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper for gjeldende ansatt dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchStrings">Søkestrenger som ev. pfeltet må inneholde.</param>
        /// <param name="ansattNr">Ansatt nr for bruker logget for.</param>
        /// <param name="projectOptionsId">The project options id.</param>
        /// <param name="take">Antall pfelt som skal listes. nul gir dem som er i hele systemet.</param>
        /// <param name="previousSelectedPfields"></param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelt i nevnte kategori som oppfyller kriterierne.</returns>
        public Calmeria.Cargo.Jobb.PfeltListe SearchFilteredPfields(PfeltTypeEnum type, string[] searchStrings, long ansattNr, int? projectOptionsId, string[] previousSelectedPfields = null, int? take = null)
        {
            return SearchFilteredPfields(type, searchStrings, ansattNr, projectOptionsId, null, previousSelectedPfields, take);
        }


        /// <summary>
        /// Henter en liste med jobber med tilhørende pfelt som stemmer med angitt verdier.
        /// </summary>
        /// <param name="pfelt1Nr">Pfelt 1</param>
        /// <param name="pfelt2Nr">Pfelt 2</param>
        /// <param name="pfelt3Nr">Pfelt 3</param>
        /// <param name="pfelt4Nr">Pfelt 4</param>
        /// <param name="pfelt5Nr">Pfelt 5</param>
        /// <returns>En liste med jobbnr, navn og status.</returns>
        public LongIdOgStrengListe ListJobberMed5Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr)
        {
            return ListJobberMed5Pfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, pfelt5Nr, null);
        }

        /// <summary>
        /// Henter en liste med jobber med tilhørende pfelt som stemmer med angitt verdier.
        /// </summary>
        /// <param name="pfelt1Nr">Pfelt 1</param>
        /// <param name="pfelt2Nr">Pfelt 2</param>
        /// <param name="pfelt3Nr">Pfelt 3</param>
        /// <param name="pfelt4Nr">Pfelt 4</param>
        /// <returns>En liste med jobbnr, navn og status.</returns>
        public LongIdOgStrengListe ListJobberMed4Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr)
        {
            return ListJobberMed4Pfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, pfelt4Nr, null);
        }

        /// <summary>
        /// Henter en liste med jobber med tilhørende pfelt som stemmer med angitt verdier.
        /// </summary>
        /// <param name="pfelt1Nr">Pfelt 1</param>
        /// <param name="pfelt2Nr">Pfelt 2</param>
        /// <param name="pfelt3Nr">Pfelt 3</param>
        /// <returns>En liste med jobbnr, navn og status.</returns>
        public LongIdOgStrengListe ListJobberMed3Pfelter(string pfelt1Nr, string pfelt2Nr, string pfelt3Nr)
        {
            return ListJobberMed3Pfelter(pfelt1Nr, pfelt2Nr, pfelt3Nr, null);
        }

        /// <summary>
        /// Henter en liste med jobber med tilhørende pfelt som stemmer med angitt verdier.
        /// </summary>
        /// <param name="pfelt1Nr">Pfelt 1</param>
        /// <param name="pfelt2Nr">Pfelt 2</param>
        /// <returns>En liste med jobbnr, navn og status.</returns>
        public LongIdOgStrengListe ListJobberMed2Pfelter(string pfelt1Nr, string pfelt2Nr)
        {
            return ListJobberMed2Pfelter(pfelt1Nr, pfelt2Nr, null);
        }

        /// <summary>
        /// Henter en liste med jobber med tilhørende pfelt som stemmer med angitt verdier.
        /// </summary>
        /// <param name="pfelt1Nr">Pfelt 1</param>
        /// <returns>En liste med jobbnr, navn og status.</returns>
        public LongIdOgStrengListe ListJobberMedPfelt(string pfelt1Nr)
        {
            return ListJobberMedPfelt(pfelt1Nr, null);
        }

        /// <summary>
        /// Lagrer jobb. 
        /// Hvis insert vil jobben få en ny jobb nr.
        /// </summary>
        /// <param name="cargo">Jobben som skal lagres.</param>
        /// <param name="useProjectSetup">If true, the function uses the project setup, if false, uses wt_system.</param>
        /// <param name="projectSetup"></param>
        public void SaveJob(JobbCargo cargo, bool useProjectSetup = false, ProsjektOppsettCargo projectSetup = null)
        {
            // Passing null lets the inner SaveJob open and close its own transaction.
            SaveJob(cargo, null, useProjectSetup, projectSetup);
        }

        /// <summary>
        /// Lagring av list med jobbass
        /// </summary>
        /// <param name="jobList">Liste med jobber.</param>
        public void SaveJobList(List<JobbCargo> jobList)
        {
            // Passing null makes the batch loop run in a transaction owned by SaveJobList.
            SaveJobList(jobList, null);
        }

        /// <summary>
        /// Lagring av list med jobbass
        /// </summary>
        /// <param name="jobList">Liste med jobber.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        internal void SaveJobList(List<JobbCargo> jobList, ITransactionHelper transaction)
        {

            Log.TraceEntry(new { jobList, transaction });
            var th = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Each job is sent to the database in a batch of one, but all of them run inside
                // the same transaction. A failure on any job aborts an owned transaction, so the
                // earlier jobs in the list are rolled back too.
                foreach (var batch in jobList.Batch(1))
                {
                    _jobbSqlDb.SaveJobList(batch.ToList(), th);
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch(exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Generates a unique job number.
        /// </summary>
        /// <returns>The job number.</returns>
        public long GenererJobbNr()
        {
            Log.TraceEntry();

            // The pattern yields 18 digits: year (4), month, day, hour, minute and second (2
            // each), a literal 0, then milliseconds (3). A job made at 12:34:56.789 ends in
            // ...1234560789. Eighteen digits stay below long.MaxValue (19 digits) for any
            // four-digit year, so long.Parse cannot overflow. Two calls within the same
            // millisecond give the same number. DateTime.Now is local time, so the value follows
            // the server's clock and time zone.
            long jobNr = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss0fff"));

            Log.TraceExit();
            return jobNr;
        }

        /// <summary>
        /// Ttil jobinformasjonssiden
        /// Henter en liste med jobber som matcher angitt søkekriterier.
        /// </summary>
        /// <param name="navn">Navn på jobb som skal hentes.</param>
        /// <param name="pfelt1Navn">Pfelt 1 (prosjektgruppe) som skal hentes.</param>
        /// <param name="pfelt2Navn">Pfelt 2 (prosjektleder) som skal hentes.</param>
        /// <param name="pfelt3Navn">Pfelt 3 (kunde) som skal hentes.</param>
        /// <param name="pfelt4Navn">Pfelt 4 (salgsobjekt) som skal hentes.</param>
        /// <param name="pfelt5Navn">Pfelt 5 (enhet) som skal hentes.</param>
        /// <param name="pfieldNrList">Kodeliste med andre pfelter.</param>
        /// <returns>Liste med jobber som matcher søkekriteriene.</returns>
        public LongIdOgStrengListe ListJobberMedNavnOgPfelter(string navn, string pfelt1Navn, string pfelt2Navn, string pfelt3Navn, string pfelt4Navn, string pfelt5Navn, StringIdOgStringListe pfieldNrList, bool excludeFinished)
        {
            return ListJobberMedNavnOgPfelter(navn, pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, pfieldNrList, excludeFinished, null);
        }

        /// <summary>
        /// Henter en liste med jobber som matcher angitt søkekriterier.
        /// </summary>
        /// <param name="pfeltListe">Pfeltene som skal søkes med.</param>
        /// <param name="checkForNull">Letter etter jobber der pfelter er utelatt</param>
        /// <returns>Liste med jobber som matcher søkekriteriene.</returns>
        public LongIdOgStrengListe ListJobberMedPfeltListe(PfeltNrOgVerdiListe pfeltListe, bool checkForNull = true)
        {
            return ListJobberMedPfeltListe(pfeltListe, checkForNull, null);
        }

        /// <summary>
        /// Henter en liste med den aktive jobben til ansatt.
        /// From Jobbsiden
        /// </summary>
        /// <param name="positionId">ansattId som den aktive jobben skal hentes for.</param>
        /// <returns>Liste med ansattens aktive jobber.</returns>
        public LongIdOgStrengListe HentJobbListeKunAktive(long positionId)
        {
            return HentJobbListeKunAktive(positionId, null);
        }

        /// <summary>
        /// Henter en liste med den aktive jobben til ansatt.
        /// Restricted to five pfields with the new setup.
        /// From webapp
        /// </summary>
        /// <param name="positionId">ansattId som den aktive jobben skal hentes for.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med ansattens aktive jobber.</returns>
        internal LongIdOgStrengListe HentJobbListeKunAktive(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transaction);
            LongIdOgStrengListe jobber;
            var grunndataService = new GrunndataService();
            var ansattService = new AnsattService();
            var th = DataHelper.GetTransactionObject(transaction);
            var jobbDb = new JobbSqlDB();

            try
            {
                // long.MinValue marks "no position". It gives an empty filter list, so all active
                // jobs are returned instead of a filtered list.
                var fieldsList = positionId == long.MinValue ? new StringIdOgStringListe() : ansattService.ListPfieldFiltersForPositionAsStringIdList(positionId, th);
                var projectSearchState = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skjul_ferdig_jobb, th);
                // The setting is on only when its stored text equals the Ja answer's numeric value
                // in invariant text. A missing setting (null) counts as off.
                var searchProjectsAllByStatus = projectSearchState != null && projectSearchState == wtSystemSvar.Ja.GetHashCode().ToString(CultureInfo.InvariantCulture);

                // A position with pfelt filters sees only jobs matching those filters. A position
                // with none sees every active job.
                if (fieldsList.Count > 0)
                {
                    jobber = jobbDb.HentJobbListe(fieldsList, th, searchProjectsAllByStatus);
                }
                else
                {
                    // This passes the setting as excludeFinished, so the same flag that widens the
                    // search by progress also decides whether finished jobs are left out.
                    jobber = ListJobber(JobbStatusEnum.Alle, th, searchProjectsAllByStatus);
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("En feil oppsto ved henting jobbliste av ansatt. position_id: " + positionId, exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(jobber);
            return jobber;
        }

        /// <summary>
        /// Henter en liste med sjobbens historikk - alle versjoner.
        /// From webapp
        /// </summary>
        /// <param name="jobbNr">Jobbens nr som registreringen skal hentes for.</param>
        /// <returns>Liste med registreringens endringshistorikk</returns>
        public RelationCargoList<JobbCargo> ListAllJobs(long jobbNr)
        {
            return ListAllJobs(jobbNr, null);
        }

        /// <summary>
        /// Henter en liste med sjobbens historikk - alle versjoner.
        /// </summary>
        /// <param name="jobbNr">Jobbens nr som registreringen skal hentes for.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med registreringens endringshistorikk</returns>
        internal RelationCargoList<JobbCargo> ListAllJobs(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(jobbNr, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<JobbCargo> result;
            try
            {
                // A fresh JobbSqlDB is made for each call, while the transaction object decides
                // the connection.
                result = new JobbSqlDB().ListAllJobs(jobbNr, th);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("An error occurred while listing jobs", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter en liste med sjobbens historikk - alle versjoner.
        /// </summary>
        /// <param name="jobbNr">Jobbens nr som registreringen skal hentes for.</param>
        /// <returns>Liste med registreringens endringshistorikk</returns>
        public RelationCargoList<JobbCargo> ListTop100Jobs(long jobbNr)
        {
            return ListTop100Jobs(jobbNr, null);
        }

        /// <summary>
        /// Henter en liste med sjobbens historikk - alle versjoner.
        /// </summary>
        /// <param name="jobbNr">Jobbens nr som registreringen skal hentes for.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med registreringens endringshistorikk</returns>
        internal RelationCargoList<JobbCargo> ListTop100Jobs(long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(jobbNr, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<JobbCargo> result;
            try
            {
                // Same ownership rule as ListAllJobs: abort and finalize only a transaction made
                // here.
                result = new JobbSqlDB().ListTop100Jobs(jobbNr, th);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("An error occurred while listing jobs", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }      
        
        /// <summary>
        /// Gets the next set of jobs for paging in the jobs grid.
        /// </summary>
        public RelationCargoList<JobbCargo> GetNextJobs(int start, int count, string orderBy, bool reverse, string search)
        {
            return GetNextJobs(start, count, orderBy, reverse, search, null);
        }

        /// <summary>
        /// Henter en neste sett med jobber til paging i jobbeoversikten
        /// </summary>
        internal RelationCargoList<JobbCargo> GetNextJobs(int start, int count, string orderBy, bool reverse, string search, ITransactionHelper transaction)
        {
            Log.TraceEntry(start, count, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The search text is split on ';' into separate terms. An empty or null text gives
                // null, meaning no filter. "ab;cd" gives the two terms "ab" and "cd".
                var searchFilter = string.IsNullOrEmpty(search) ? null : search.Split(';');

                // The result is logged and returned inside the try so that the finally block still
                // finalizes an owned transaction after the return.
                var result = _jobbSqlDb.GetNextJobs(start, count, orderBy, reverse, searchFilter, th);

                Log.TraceExit(result);
                return result;
            }
            catch (Exception exp)
            {
                Log.TraceCatch("An error occurred while listing jobs", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }
        }
        /// <summary>
        /// Henter alle jobbnumre ogNavn fra Jobb-Tabellen brukes til JobStatusReportbygger
        /// </summary>
        /// <returns>Liste med jobbnumre og -navn som matcher søkekriteriene.</returns>
        public List<JobNrAndName> ListAllJobNumbersAndNames()
        {
            return ListAllJobNumbersAndNames(null);	           
        }

        /// <summary>
        /// Henter alle jobbnumre ogNavn fra Jobb-Tabellen brukes til JobStatusReportbygger
        /// </summary>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med jobbnumre og -navn som matcher søkekriteriene.</returns>
        internal List<JobNrAndName> ListAllJobNumbersAndNames(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            List<JobNrAndName> result;
            try
            {
                // Every job number and name is read with no filter, so the size follows the job
                // table.
                result = new JobbSqlDB().ListAllJobNumbersAndNames(th);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("An error occured while listing all job numbers and names", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// En oversikt over jobbNumre/Navn og eventuelle pfields sortert etter navn i stigende rekkefølge
        /// </summary>
        public List<JobNrAndNameWithPfields> ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(List<List<string>> pfields)
        {
            return ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(pfields, null);
        }

        /// <summary>
        /// Henter alle jobbnumre ogNavn fra Jobb-Tabellen brukes til JobStatusReportbygger
        /// </summary>
        /// <returns>Liste med jobbnumre og -navn som matcher søkekriteriene.</returns>
        public List<JobNrAndNameWithPfields> ListAllJobsWithPfields()
        {
            // A null pfield list asks for every job with its pfields, not a filtered subset.
            return ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(null, null);
        }

        /// <summary>
        /// Henter alle jobbnumre ogNavn fra Jobb-Tabellen brukes til JobStatusReportbygger
        /// </summary>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med jobbnumre og -navn som matcher søkekriteriene.</returns>
        internal List<JobNrAndNameWithPfields> ListAllJobsWithPfields(ITransactionHelper transaction)
        {
            // Same as the public overload but inside the caller's transaction.
            return ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(null, transaction);
        }

        /// <summary>
        /// Henter alle jobbnumre ogNavn fra Jobb-Tabellen brukes til JobStatusReportbygger
        /// </summary>
        /// <param name="pfields"></param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med jobbnumre og -navn som matcher søkekriteriene.</returns>
        internal List<JobNrAndNameWithPfields> ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(List<List<string>> pfields, ITransactionHelper transaction)
        {
            Log.TraceEntry(pfields, transaction);
            var th = DataHelper.GetTransactionObject(transaction);
            List<JobNrAndNameWithPfields> result;
            try
            {
                // A null pfields list is passed straight to the database layer, which decides how
                // that is treated.
                result = new JobbSqlDB().ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(pfields, th);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("An error occured while listing all job numbers and names with pfields", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter en liste med jobber som matcher listen av "velg arbeidshefte"-felter.
        /// Søket foregår som i de andre søkemetodene.            
        /// </summary>
        /// <param name="friTekstListe">Den "velg arbeidshefte"-feltene.</param>
        /// <returns>Liste med jobber som matcher søkekriteriene.</returns>
        public LongIdOgStrengListe HentJobbListe(StringIdOgStringListe friTekstListe)
        {
            return HentJobbListe(friTekstListe, null);
        }

        /// <summary>
        /// Henter en liste med jobber som matcher listen av "velg arbeidshefte"-felter.
        /// Søket foregår som i de andre søkemetodene.            
        /// Transaction object can also be provided.
        /// </summary>
        /// <param name="friTekstListe">Den "velg arbeidshefte"-feltene.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <returns>Liste med jobber som matcher søkekriteriene.</returns>
        internal LongIdOgStrengListe HentJobbListe(StringIdOgStringListe friTekstListe, ITransactionHelper transaction)
        {
            Log.TraceEntry(friTekstListe, transaction);

            var th = DataHelper.GetTransactionObject(transaction);
            LongIdOgStrengListe retval;
            
            try
            {
                var jobbDb = new JobbSqlDB();
                retval = jobbDb.HentJobbListe(friTekstListe, th, false);
            }
            catch
            {
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Henter en liste med jobber med status lik angitt.
        /// </summary>
        /// <param name="status">Status. Angitt status, eller less enn/like Avsluttet.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <param name="excludeFinished">Hvorvidt jobber med status lik AVSLUTTET skal ekskluderes. Hvis true settes status automatisk til AKTIV.</param>
        /// <returns>Liste med jobber som matcher søkekriteriene.</returns>
        internal LongIdOgStrengListe ListJobber(JobbStatusEnum status, ITransactionHelper transaction, bool excludeFinished = false)
        {
            Log.TraceEntry(status, transaction, excludeFinished);
            LongIdOgStrengListe retval;            
            var th = DataHelper.GetTransactionObject(transaction);
            
            try
            {
                var jobbDb = new JobbSqlDB();

                // Alle uses the plain job list, where excludeFinished applies. ActiveAndFuture
                // lists every status greater than or equal to Planlagt. Any other status lists jobs
                // with exactly that status, and excludeFinished is then not used.
                retval = status == JobbStatusEnum.Alle ? jobbDb.ListJobber(th, excludeFinished) : (status == JobbStatusEnum.ActiveAndFuture) ? jobbDb.ListJobberStorreEllerLik(JobbStatusEnum.Planlagt, th) : jobbDb.ListJobberPrStatus(status, th);
            }
            catch (Exception exp)
            {
                Log.TraceCatch("En feil oppsto ved listing av alle jobber. ", exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Henter en liste med prosjektgrupper som fyller kriterierne.
        /// Returnerer samtlige prosjektgrupper dersom ingen kriterier spesifiseres.
        /// </summary>
        /// <param name="type">Type av pfelt som skal listes. PfeltTypeEnum.Prosjektgruppe, Prosjektleder osv.</param>
        /// <param name="searchStrings">Søkestrenger som ev. pfeltet må inneholde. Kun enten prosjektgruppenr eller navn sjekkes. Søket inkluderer en OG operasjon. så samtlige søkestrenger angitt matcher på ett av feltene er påkrevd.</param>
        /// <param name="count">Antall pfelt som skal listes. Null, false eller fraværende gir alle mulige.</param>
        /// <param name="allowedPfieldIds">List med prosjektgruppeID'er som stillingen har tilgang til.</param>
        /// <param name="transaction">TransactionHelper som skal brukes - kan utelates for å lage sin egen.</param>
        /// <param name="searchType">Søketype</param>
        /// <param name="previousSelectedPfieldsList"></param>
        /// <returns>Returnerer en PfeltListe med alle mulige pfelter i nevnte kategori som oppfyller kriterierne.</returns>
        internal Calmeria.Cargo.Jobb.PfeltListe ListPfelt(PfeltTypeEnum type, string[] searchStrings, PfeltSearchOptionEnum searchType, int? count, string[] allowedPfieldIds, PfeltNrOgVerdiListe previousSelectedPfieldsList, ITransactionHelper transaction, int counter = -1, bool hideDisabledPfields = false)
        {
            Log.TraceEntry(type, searchStrings, searchType, count, allowedPfieldIds, previousSelectedPfieldsList,transaction, counter, hideDisabledPfields);

            var th = DataHelper.GetTransactionObject(transaction);

            // searchStrings must be an array, though its items may be null. The overloads that
            // take one string wrap it, so a null string still becomes a one-element array.
            if (searchStrings == null)
            {
                throw new ArgumentNullException("searchStrings");
            }

            Calmeria.Cargo.Jobb.PfeltListe retval;

            try
            {
                var jobbDb = new JobbSqlDB();
                retval = jobbDb.ListPfields(type, searchStrings, searchType, count, allowedPfieldIds, previousSelectedPfieldsList, th, counter, hideDisabledPfields);
            }
            catch (Exception exp)
            {
                // The search terms go into the log so a failing search can be traced. string.Join
                // writes null items as empty.
                Log.TraceCatch("En feil oppsto ved søking på pfelter med navn: " + string.Join(", ", searchStrings), exp);
                if (transaction == null)
                {
                    th.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    th.FinalizeTransaction();
                }
            }

            Log.TraceExit(retval);
            return retval;
        }

        #endregion
    }
}
