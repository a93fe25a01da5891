using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using log4net;
using SupportLibrary.Data;
using Calmeria.Service.Ansatt;
using SupportLibrary.Logging;
using DayEnum = SupportLibrary.DateAndTime.DayEnum;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using Newtonsoft.Json;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service
{
    /// <summary>
    /// Tjenestelag for avvikshåndtering. 
    /// </summary>
    [SupportLibrary.Logging.Log]
    public partial class AvvikService : AbstractService
    {
        /// <summary>
        /// 100 percent.
        /// </summary>
        private const int C100Prosent = 100;

        /// <summary>
        /// Denne periodebenevnelsen benyttes av rutinen som skal sikre at en ansatt har minst x hele
        /// kalenderdager med fastsatt arbeidstid som arbeidsgiver plikter å dekke opp hvis
        /// arbeidstakeren blir arbeidsufør, jamfør Arbeidsmiljøloven § 8-7.
        /// 
        /// Default for denne perioden er 16 dager.
        /// </summary>
        private const int DefaultEmployerPeriod = 16;

        /// <summary>
        /// Databehandler for avvik
        /// </summary>
        private readonly AvvikSqlDB _avvikSqlDb;

        private readonly AnsattService _ansattService = new AnsattService();
        private readonly RegistreringService _registreringService = new RegistreringService();
        private readonly SickLeaveService _sickLeaveService = new SickLeaveService();
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly FravaersSjekkService _fravaersSjekkService = new FravaersSjekkService();

        /// <summary>Initialiserer en ny instans av <see cref="AvvikService"/>.</summary>
        public AvvikService()
        {
            _avvikSqlDb = new AvvikSqlDB();
        }

        /// <summary>Initialiserer en ny instans av <see cref="AvvikService"/>.</summary>
        /// <param name="avvikSqlDb">Databehandler for avvik.</param>
        public AvvikService(AvvikSqlDB avvikSqlDb)
        {
            _avvikSqlDb = avvikSqlDb;
        }

        /// <summary>
        /// Hent alle avvik registrert på oppgitt ansatt.
        /// </summary>
        /// <param name="ansattNr">Identifikasjonsnummeret til ansatt.</param>
        /// <returns>En liste med avvik for en ansatt.</returns>
        public AnsattAvvikListe ListAvvik(long ansattNr)
        {
            return ListAvvik(ansattNr, null);
        }

        /// <summary>
        /// Hent alle avvik registrert på oppgitt ansatt.
        /// </summary>
        /// <param name="ansattNr">Identifikasjonsnummeret til ansatt.</param>
        /// <param name="transaction">Transaction scope.</param>
        /// <returns>En liste med avvik for en ansatt.</returns>
        internal AnsattAvvikListe ListAvvik(long ansattNr, ITransactionHelper transaction)
        {
            return _avvikSqlDb.ListAvvik(transaction, ansattNr);
        }

        /// <summary>
        /// Listing av avvik for gjeldende ansatte sortert på ansatt navn.
        /// </summary>
        /// <param name="positionsIdList">Liste med ansattnr.</param>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">Til dato</param>
        /// <returns>Returnerer en sortert liste med avvik for gjeldende ansatte.</returns>
        public List<AnsattAvvikCargo> ListAvvik(AnsattNrListe positionsIdList, DateTime fromDate, DateTime toDate)
        {
            return ListAvvik(positionsIdList, fromDate, toDate, null);
        }

        /// <summary>
        /// Listing av avvik for gjeldende ansatte sortert på ansatt navn.
        /// </summary>
        /// <param name="ansattNrListe">Liste med ansattnr.</param>
        /// <param name="fromDate">Fra dato</param>
        /// <param name="toDate">Til dato</param>
        /// <param name="transaction">Transaction scope.</param>
        /// <returns>Returnerer en sortert liste med avvik for gjeldende ansatte.</returns>
        [Log]
        internal List<AnsattAvvikCargo> ListAvvik(AnsattNrListe ansattNrListe, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            return _avvikSqlDb.ListAvvik(transaction, ansattNrListe, fromDate, toDate);
        }
        
        /// <summary>
        /// Slår sammen registrerte avvik for ansatt som har sammenhengende periode. 
        /// </summary>
        /// <param name="originalList">Liste som skal merges</param>
        /// <returns>Resultatet av merge</returns>
        public List<AnsattAvvikCargo> GroupAbsences(AnsattAvvikListe originalList)
        {
            // Agreed hours per day are fetched once per distinct employee before merging, so a
            // list of many entries for one employee costs only one lookup.
            var hoursPerDayPerEmployee = new Dictionary<long, double>();
            var resultlist = new List<AnsattAvvikCargo>();
            foreach (var avvikCargo in originalList)
            {
                if (!hoursPerDayPerEmployee.ContainsKey(avvikCargo.AnsattNr))
                {
                    hoursPerDayPerEmployee.Add(avvikCargo.AnsattNr, _ansattService.ListAvtaltHoursPerDay(avvikCargo.AnsattNr));
                }
            }

            // Merges only neighbouring entries, so the input must already be ordered by employee
            // and time; an unsorted list leaves entries unmerged. An empty list returns an empty
            // result.
            for (var i = 0; i < originalList.Count; i++)
            {
                var current = originalList[i];
                if (i == 0)
                {
                    resultlist.Add(current);
                    continue;
                }

                var last = resultlist[resultlist.Count - 1];
                // A record that was already changed is identified by its unmodified cargo's id;
                // the next entry only joins it when its DependentAvviksId, or its own Id when that
                // is 0, points to this id.
                var lastTopId = last.NotModifiedCargo() == null ? last.Id : last.NotModifiedCargo().IntId;
                // Any true clause starts a new group. Entries join only when they have the same
                // employee, the previous ToDato equals the current FromDato, and the descriptions
                // match. Type 56 may follow any type, and a TjStartAv entry may be followed by 56;
                // other types must match.
                if (last.AnsattNr != current.AnsattNr || last.ToDato != current.FromDato
                    || (current.AvtType != 56 && last.AvtType != current.AvtType
                    && !(last.AvtType == Constants.TjStartAv && current.AvtType == 56))
                    || last.Beskrivelse != current.Beskrivelse
                    || lastTopId != (current.DependentAvviksId == 0 ? current.Id : current.DependentAvviksId)
                    || (current.AvtType == 21 && last.AvtType == 21 
                        && last.AvtObjNr != Constants.FraktAvObjNrFravaerDelLottArb
                        && current.AvtObjNr == Constants.FraktAvObjNrFravaerDelLottArb)
                    || (
                        // Samme avviksperiode for ulike type redusert hverdager
                        current.AvtType == (int)DayTypeConstants.RedusertHverdag 
                        && last.AvtType == (int)DayTypeConstants.RedusertHverdag 
                        && last.AvtObjNr != current.AvtObjNr 
                        && (current.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertBadeLaereBarnehage || current.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertPlikt)  
                        && !(last.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertUtenHensynTilBarn 
                             || last.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertMedHensynTilBarn))
                    || (
                        last.AvtType == (int)DayTypeConstants.RedusertHverdag
                        && (current.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertPlikt || current.AvtObjNr == Constants.FraktAvObjNrFravaerRedusertBadeLaereBarnehage)
                        && (current.FromTid != last.ToTid))) 
                    resultlist.Add(current);
                else
                {
                    // The merged entry keeps its own start and takes the end, user and change
                    // stamp of the entry it absorbs.
                    last.ToDato = current.ToDato;
                    last.ToTid = current.ToTid;
                    last.Bruker = current.Bruker;
                    last.SistEndret = current.SistEndret;
                    last.SistEndretDato = current.SistEndretDato;
                    last.Endret = true;
                    // Set from the absorbed entry's comment and journal reference; if this is the
                    // first merge into last, its own status is appended further down.
                    last.EndretOpprinneligStatus =
                        new StatusCombinations(current.Kommentar, current.JournalRef).Status;
                    last.SetEndretWasKommentar();
                    last.SetEndretWasFravNav();
                    last.SetEndretWasBeskr();
                    last.EndretOpprinneligBeskrivelse = current.Beskrivelse;
                    last.EndretOpprinneligTilTidspunkt = current.ToTid;
                    last.EndretOpprinneligTilDato = current.ToDato;
                    
                    // The total is recomputed on the first merge into an entry and on later merges
                    // once NoticedIncluded is true. Because NoticedIncluded is set to true just
                    // below, every merge after the first also recomputes it.
                    bool setTotal = false;
                    // A null IncludeNotice marks the first merge into this entry; its original
                    // start and status are captured only here, so later merges keep the first
                    // values.
                    if (last.IncludeNotice == null)
                    {
                        last.IncludeNotice = new IncludeNotice();
                        last.IncludeNotice.NoticedIncluded = false;
                        last.EndretOpprinneligStatus +=
                            new StatusCombinations(last.Kommentar, last.JournalRef).Status;
                        last.EndretOpprinneligDateTimeFrom = last.FromDato + " " + last.FromTid;
                        setTotal = true;
                    }
                    if (last.IncludeNotice.NoticedIncluded)
                        setTotal = true;
                    last.IncludeNotice.NoticedIncluded = true;
                    if (!last.IncludeNotice.IncludedInAbsence)
                        last.IncludeNotice.IncludedInAbsence = true;

                    last.EndretNyStatus = new StatusCombinations(current.Kommentar, current.JournalRef).Status;

                    if (last.EndretOpprinneligStatus != last.EndretNyStatus)
                        last.SetEndretWasStatus();
                    // ToTid and ToDato were already overwritten above, so the two comparisons
                    // below always find them equal.
                    if (last.EndretOpprinneligKommentar != current.Kommentar)
                        last.SetEndretWasKommentar();
                    if (last.ToTid != current.ToTid)
                        last.SetEndretWasTo();
                    if (last.ToDato != current.ToDato)
                        last.SetEndretWasTo();
                    if (setTotal)
                    {
                        // Adds the work durations of both parts; for example 450 + 300 gives 750,
                        // and Minutes2DateTime receives 750 * 60 = 45000.
                        var lastMinutes = GetWorkDuration(last, hoursPerDayPerEmployee, true);
                        var currentMinutes = GetWorkDuration(current, hoursPerDayPerEmployee, true);
                        last.Total = Minutes2DateTime((lastMinutes + currentMinutes) * 60);
                    }
                    last.EndretToDateTime = last.ToDato + " " + last.ToTid;
                    // Written back into the list so the next iteration compares against the
                    // extended entry.
                    resultlist[resultlist.Count - 1] = last;
                }
            }
            return resultlist;
        }

        /// <summary>
        /// Registrer et avvik på oppgitt ansatt.
        /// </summary>
        /// <param name="cargo">Informasjon om fravær og ansatt.</param>
        /// <returns>Returnerer avviket med avviksnummer.</returns>
        public AnsattAvvikListe LagreAvvik(AnsattAvvikCargo cargo)
        {
            return _avvikSqlDb.Lagre(cargo);
        }

        /// <summary>
        /// Sletter et avvik registrert på en person.
        /// </summary>
        /// <param name="cargo">Avvik som skal slettes.</param>
        public void SlettAvvik(AnsattAvvikCargo cargo)
        {
            _avvikSqlDb.Slett(null, cargo);
        }

        private SickLeaveSaveHelper GetInitializedSickLeaveHelper(List<AnsattAvvikCargo> sickLeaves, ITransactionHelper t)
        {
            var helper = new SickLeaveSaveHelper();
            var deleteList = new AnsattAvvikListe();
            deleteList.AddRange(sickLeaves);

            // Existing sick leaves in the list are deleted first, inside the same transaction,
            // before the remaining entries are sorted.
            helper.DeleteResult = _sickLeaveService.DeleteSickLeavesInList(deleteList, t);

            helper.FoundSickLeaves = new AnsattAvvikListe();
            bool atLeastOneInAWeek = false;
            foreach (var cargo in sickLeaves)
            {
                // Counts as old when it starts before midnight six days ago; for example, on the
                // 10th every date before the 4th is old.
                var weekIsOld = cargo.FromDato < DateTime.Now.AddDays(-6).Date;
                // Entries with AvtObjNr 19 or type TjStartAv always go to SelectedList without a
                // sick-leave lookup.
                if (cargo.AvtObjNr == 19 || cargo.AvtType == Constants.TjStartAv)
                {
                    if (!atLeastOneInAWeek)
                    {
                        // SelectedList is created only when the first entry is added to it, and it
                        // is not created again once the flag is set. If nothing is selected it
                        // stays as it was.
                        helper.SelectedList = new AnsattAvvikListe();
                        atLeastOneInAWeek = true;
                    }
                    helper.SelectedList.Add(cargo);
                    continue;
                }
                // Looks for an existing sick leave at the entry's start date and time, within the
                // same transaction.
                var sickleavesFound = _sickLeaveService.ListSickLeave(cargo.AnsattNr, cargo.FromDato, i_tid: cargo.FromTid, transaction: t);
 
                if (sickleavesFound.Count > 0)
                {
                    helper.FoundSickLeaves.Add(cargo);
                    // Also set for old found entries without creating SelectedList, so a later Add
                    // can hit a SelectedList that was never created here.
                    if (weekIsOld) atLeastOneInAWeek = true;
                }
                else if (!weekIsOld)
                {
                    if (!atLeastOneInAWeek)
                    {
                        helper.SelectedList = new AnsattAvvikListe();
                        atLeastOneInAWeek = true;
                    }
                    helper.SelectedList.Add(cargo);
                }
            }

            return helper;
        }

        /// <summary>
        /// Sletter gitte avvik
        /// </summary>
        /// <param name="sickLeaves">Liste med fravær</param>
        /// <returns>Resultat av slettingen, dvs. bekreftelse på og sletting av de riktige avvikene/fraværene</returns>
        public AbsenceSaveResult DeleteSickLeavesInList(List<AnsattAvvikCargo> sickLeaves)
        {
            return DeleteSickLeavesInList(sickLeaves, null);
        }

        /// <summary>
        /// Sletter gitte avvik
        /// </summary>
        /// <param name="sickLeaves">Liste med fravær</param>
        /// <param name="transaction">Transaksjonshjelper</param>
        /// <returns>Resultat av slettingen, dvs. bekreftelse på og sletting av de riktige avvikene/fraværene</returns>
        internal AbsenceSaveResult DeleteSickLeavesInList(List<AnsattAvvikCargo> sickLeaves, ITransactionHelper transaction)
        {
            // Reversing calendar-hour credit entries requires the Kalendertimer parameter to be
            // on; otherwise the whole batch is refused before anything is reversed.
            if (sickLeaves != null && sickLeaves.Any(sl => sl.AvtType == Constants.OmpersonaltypeFravaer && sl.Kommentar != null && sl.Kommentar.StartsWith("Kalendertimer godskrevet")))
            {
                // Reads a single parameter from the employee parameter group.
                var isKalendertimerGCRule = _grunndataService.FetchEnkeltParameter(Constants.ParamGrpAnsatte, Constants.FtEnkeltParameterIsKalendertimerEnabled, 3);
                if (!isKalendertimerGCRule)
                {
                    throw new RuleViolationException("Kalendertimer godskrevet ikke tillatt.");
                }
            }
            var result = new AbsenceSaveResult();
            // Returns a default result with nothing reversed when the list is empty or the first
            // entry has no Identifikator; the other entries' identifiers are not checked.
            if (sickLeaves == null || sickLeaves.Count == 0 || String.IsNullOrEmpty(sickLeaves[0].Identifikator))
                return result;

            result.SavedDayCount = 0;
            result.SavedHourCount = 0;
            result.FailedAbsence = null;
            result.NoSavedAbsences = true;
            foreach (var sickLeave in sickLeaves)
            {
                // SavedDayCount is the sum of what Reverse returns for each entry, truncated to
                // int; SavedHourCount stays 0.
                result.SavedDayCount += (int)_registreringService.Reverse(sickLeave.Id, sickLeave.AnsattNr, transaction);
            }
            // True only when every reversal returned zero days.
            result.NoSavedAbsences = result.SavedDayCount == 0;
            return result;
        }

        /// <summary>
        /// Lagre avvik for alle datoer i en liste
        /// </summary>
        /// <param name="sickLeave">Fraværskargo som ligger til grunn</param>
        /// <param name="selectedDates">De datoene som fraværet skal saves på</param>
        /// <returns>Resultat av lagringen</returns>
        public AbsenceSaveResult CreateSickLeavesForDatesInList(AnsattAvvikCargo sickLeave, List<DateTime> selectedDates)
        {
            return CreateSickLeavesForDatesInList(sickLeave, selectedDates, null);
        }

        /// <summary>
        /// Lagre avvik for alle datoer i en liste
        /// </summary>
        /// <param name="sickLeave">Fraværskargo som ligger til grunn</param>
        /// <param name="selectedDates">De datoene som fraværet skal saves på</param>
        /// <param name="transaction">Transaksjonshjelper</param>
        /// <returns>Resultat av lagringen</returns>
        internal AbsenceSaveResult CreateSickLeavesForDatesInList(AnsattAvvikCargo sickLeave, List<DateTime> selectedDates, ITransactionHelper transaction)
        {
            var result = new AbsenceSaveResult();
            // A missing cargo or a start date on or before 2000-01-01 saves nothing and returns a
            // default result.
            if (sickLeave == null || sickLeave.FromDato <= new DateTime(2000, 1, 1))
                return result;

            result.SavedDayCount = 0;
            result.SavedHourCount = 0;
            result.FailedAbsence = null;
            result.NoSavedAbsences = true;
            foreach (var date in selectedDates)
            {
                // Mutates the caller's cargo once per date, so after the loop it holds the last
                // date; each save gets a one-day period at midnight.
                sickLeave.FromDato = date.Date;
                sickLeave.ToDato = date.Date;
                _sickLeaveService.SaveSickLeave(sickLeave, transaction);
            }
            // Reported as saved whenever the loop finishes, even for an empty date list; the day
            // and hour counts are not updated.
            result.NoSavedAbsences = false;
            return result;
        }
    }
}
