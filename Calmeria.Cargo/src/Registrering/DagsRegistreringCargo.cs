/*
 * Holds one employee's registrations for one date and repairs their timestamps and sequence so
 * that the related types ("B1", "B2", "B4", "B5", "B6", "FE", "KS") end up in a consistent order.
 * The constructor keeps the caller's objects as the working list and their clones as a snapshot of
 * the day before any change. Comparing the working list with the snapshot by Sekvensnummer and the
 * IsNew and IsChanged flags tells which registrations were added, changed or deleted.
 * UpdateAllRegistrerings runs three gated passes in a fixed order: part-day absence, overtime,
 * then job and cost-centre change. Each pass is a chain of private rules that shift registrations
 * by whole seconds, add registrations or delete them, and later rules see what earlier ones did.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SupportLibrary.Logging;

namespace Calmeria.Cargo.Registrering
{
    [Serializable]
    public class DagsRegistreringCargo : IEnumerable<RegistreringCargo>
    {
        /// <summary>
        /// Working list: holds the very objects passed to the constructor, so every Timestamp
        /// change made here is visible through the caller's list too. Sorted by RegistreringCargo's
        /// own comparison whenever Sort() or enumeration runs.
        /// </summary>
        private readonly List<RegistreringCargo> _current = new System.Collections.Generic.List<RegistreringCargo>();
        /// <summary>
        /// Snapshot made of Clone() results at construction. Used to find deleted and moved
        /// registrations by Sekvensnummer. Keeps input order until EncloseFravaerUt... sorts it in
        /// place.
        /// </summary>
        private readonly List<RegistreringCargo> _original = new System.Collections.Generic.List<RegistreringCargo>();
        /// <summary>
        /// The same clones as _original, stored under the same keys the constructor read them from.
        /// Rules look originals up here by sequence number.
        /// </summary>
        private readonly RegistreringsListe _registreringsListeOriginal;
        private readonly long _ansattNr;
        private readonly DateTime _dato;

        public TimeSpan ArbeidstidensStart { get; private set; }
        public TimeSpan ArbeidstidensSlutt { get; private set; }
        public bool IsOvertidSamlet { get; private set; }

        /// <summary>
        /// Reads positions 1 through Count of the input. Each registration is cloned into both
        /// snapshot collections under key i, while the object itself goes into the working list,
        /// which is then sorted. Without the longer overloads, ArbeidstidensStart and
        /// ArbeidstidensSlutt stay TimeSpan.Zero and IsOvertidSamlet stays false.
        /// </summary>
        public DagsRegistreringCargo(RegistreringsListe dagsregistreringer, long ansattNr, DateTime dato)
        {
            _registreringsListeOriginal = new RegistreringsListe();
            for (int i = 1; i <= dagsregistreringer.Count; i++)
            {
                RegistreringCargo r = dagsregistreringer[i];
                RegistreringCargo newRegistrering = r.Clone();
                _original.Add(newRegistrering);
                _registreringsListeOriginal.Add(i, newRegistrering);
                _current.Add(r);
            }
            _current.Sort();
            _ansattNr = ansattNr;
            _dato = dato;
        }

        /// <summary>
        /// Adds the working-day bounds that several part-day absence rules compare against.
        /// </summary>
        public DagsRegistreringCargo(RegistreringsListe dagsregistreringer, long ansattNr, DateTime dato, TimeSpan arbeidstidensStart, TimeSpan arbeidstidensSlutt)
            : this(dagsregistreringer, ansattNr, dato)
        {
            ArbeidstidensStart = arbeidstidensStart;
            ArbeidstidensSlutt = arbeidstidensSlutt;
        }

        /// <summary>
        /// Adds the IsOvertidSamlet flag on top of the working-day bounds; nothing in this class
        /// reads the flag.
        /// </summary>
        public DagsRegistreringCargo(RegistreringsListe dagsregistreringer, long ansattNr, DateTime dato, TimeSpan arbeidstidensStart, TimeSpan arbeidstidensSlutt, bool isOvertidSamlet)
            : this(dagsregistreringer, ansattNr, dato, arbeidstidensStart, arbeidstidensSlutt)
        {
            IsOvertidSamlet = isOvertidSamlet;
        }

        /// <summary>
        /// Get an object representing the work time's initial state before mutation
        /// </summary>
        /// <returns>An object corrosponding to the work time's state before any mutation is done to it</returns>
        public RegistreringsListe RegistreringslisteOriginal { get { return _registreringsListeOriginal; } }

        /// <summary>
        /// Sorts this work time
        /// </summary>
        public void Sort()
        {
            _current.Sort();
        }

        /// <summary>
        /// Add a registration to this time
        /// </summary>
        /// <param name="registrering">A registrering to be added</param>
        public void Ny(RegistreringCargo registrering)
        {
            _current.Add(registrering);
        }

        /// <summary>
        /// Add a registring to this time
        /// </summary>
        /// <param name="registrering">A registrering to be added</param>
        public void Ny(IRegistrering registrering)
        {
            _current.Add((RegistreringCargo)registrering);
        }

        /// <summary>
        /// Removes by position in the working list's current order, so call Sort() first if a
        /// sorted position is meant. Out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public void Slett(int index)
        {
            _current.RemoveAt(index);
        }

        /// <summary>
        /// Returns false when the registration is not in the working list. Removal uses the type's
        /// Equals.
        /// </summary>
        public bool Slett(RegistreringCargo rc)
        {
            return _current.Remove(rc);
        }
        public bool Slett(IRegistrering rc)
        {
            return _current.Remove((RegistreringCargo) rc);
        }

        /// <summary>
        /// Get the number of added registrations
        /// </summary>
        public int Count => _current.Count;

        /// <summary>
        /// Retrieve the persons EmployeeNumber that this work time belongs to
        /// </summary>
        public long AnsattNr => _ansattNr;

        /// <summary>
        /// Retreive the Dato this work time belongs to
        /// </summary>
        public DateTime Dato => _dato;

        /// <summary>
        /// Matches only on Sekvensnummer against the snapshot and returns null when no original has
        /// that number.
        /// </summary>
        public RegistreringCargo FinnOriginalBasertPaaEndret(RegistreringCargo endret)
        {
            return _original.FirstOrDefault(cargo => cargo.Sekvensnummer == endret.Sekvensnummer);
        }

        /// <summary>
        /// Starts from the originals dated on Dato and removes every original whose sequence number
        /// still appears in the working list. Example: originals 1, 2 and 3 with working list 1 and
        /// 3 give [2]. Originals dated on other days never count as deleted.
        /// </summary>
        public List<RegistreringCargo> ListSlettede()
        {
            List<RegistreringCargo> registreringsListe = new List<RegistreringCargo>(_original.Where(x => x.Dato.Date == Dato.Date));
            foreach (var r in _current)
            {
                foreach (RegistreringCargo o in _original)
                {
                    if (o.Sekvensnummer == r.Sekvensnummer)
                    {
                        registreringsListe.Remove(o);
                    }
                }
            }

            return registreringsListe;
        }

        /// <summary>
        /// Copies the working list and keeps only entries that are not new and are flagged changed.
        /// The copy is filtered instead of the list itself, so the loop never changes the
        /// collection it enumerates.
        /// </summary>
        public List<RegistreringCargo> ListEndrede()
        {
            List<RegistreringCargo> registreringsListe = new List<RegistreringCargo>(_current);
            foreach (var r in _current)
            {
                if (r.IsNew || !r.IsChanged)
                {
                    registreringsListe.Remove(r);
                }
            }

            return registreringsListe;
        }

        /// <summary>
        /// Same copy-and-filter approach as ListEndrede, keeping only entries flagged IsNew.
        /// </summary>
        public List<RegistreringCargo> ListNye()
        {
            List<RegistreringCargo> registreringsListe = new List<RegistreringCargo>(_current);
            foreach (var r in _current)
            {
                if (!r.IsNew)
                {
                    registreringsListe.Remove(r);
                }
            }

            return registreringsListe;
        }

        /// <summary>
        /// Position-based access in the working list's current order. A literal int picks this
        /// overload rather than the sequence-number indexer.
        /// </summary>
        public RegistreringCargo this[int index]
        {
            get
            {
                return _current[index];
            }
            set
            {
                _current[index] = value;
            }
        }

        /// <summary>
        /// Returns the first entry of the working list in its current order, or the first deleted
        /// original when the list is empty, or null when neither exists.
        /// </summary>
        public RegistreringCargo FinnEnRegistreringCargo()
        {
            RegistreringCargo regc = null;
            if (Count > 0)
            {
                regc = this[0];
            }
            if (regc == null && ListSlettede().Count > 0)
            {
                regc = ListSlettede()[0];
            }
            return regc;
        }

        /// <summary>
        /// Yields the sequence numbers of snapshot entries dated on Dato, skipping
        /// SequenceNrDefaultValue. The Union drops repeated objects before their numbers are taken.
        /// </summary>
        public IEnumerable<long> SequenceNrsOnDayForBothOriginalAndUpdatedExceptNew()
        {
            IEnumerable<RegistreringCargo> originals = _original.Where(x => x.Dato.Date == Dato.Date);
            IEnumerable<RegistreringCargo> updates = _original.Where(x => x.Dato.Date == Dato.Date);
            return originals.Union(updates).Select(x => x.Sekvensnummer).Where(x => x != RegistreringCargo.SequenceNrDefaultValue);
        }

        /// <summary>
        /// Scans the snapshot first and then the working list, keeping the earliest
        /// RegistrationDateAndTime. The strict &lt; means a tie keeps the entry found first, so an
        /// original wins over its working copy at the same time. Both lists empty gives null.
        /// </summary>
        public RegistreringCargo FinnFoerste()
        {
            DateTime min = DateTime.MaxValue;
            RegistreringCargo minReg = null;
            foreach (var reg in _original)
            {
                if (reg.RegistrationDateAndTime < min)
                {
                    minReg = reg;
                    min = reg.RegistrationDateAndTime;
                }
            }
            foreach (var reg in _current)
            {
                if (reg.RegistrationDateAndTime < min)
                {
                    minReg = reg;
                    min = reg.RegistrationDateAndTime;
                }
            }
            return minReg;
        }

        /// <summary>
        /// Mirror of FinnFoerste for the latest time; on a tie the entry found first is kept, so
        /// again an original wins over a working entry.
        /// </summary>
        public RegistreringCargo FinnSiste()
        {
            DateTime max = DateTime.MinValue;
            RegistreringCargo maxReg = null;
            foreach (var reg in _original)
            {
                if (reg.RegistrationDateAndTime > max)
                {
                    maxReg = reg;
                    max = reg.RegistrationDateAndTime;
                }
            }
            foreach (var reg in _current)
            {
                if (reg.RegistrationDateAndTime > max)
                {
                    maxReg = reg;
                    max = reg.RegistrationDateAndTime;
                }
            }
            return maxReg;
        }

        /// <summary>
        /// Enumerating this sorts the working list first, so each registration is checked against
        /// its sorted predecessor. The first registration has no predecessor and is never reported.
        /// </summary>
        public List<RegistreringCargo> ValiderRegistreringsRekkefoelge()
        {
            RegistreringCargo prevReg = null;
            List<RegistreringCargo> invalidRegs = new List<RegistreringCargo>();
            foreach (var reg in this)
            {
                RegistrationOrderValidationFailureReasonEnum reason;
                if (prevReg != null && !reg.CheckValidityComparedToPreviousRegistration(prevReg, out reason))
                {
                    invalidRegs.Add(reg);
                }
                prevReg = reg;
            }
            return invalidRegs;
        }

        /// <summary>
        /// Lookup by Sekvensnummer rather than position. Returns null when no working registration
        /// has the number.
        /// </summary>
        public RegistreringCargo this[long sekvensnummer]
        {
            get { return _current.FirstOrDefault(cargo => cargo.Sekvensnummer == sekvensnummer); }
        }

        #region IEnumerable<RegistreringCargo Members
        /// <summary>
        /// Both enumerators sort the working list before handing out its enumerator, so a plain
        /// foreach over this reorders the list as a side effect.
        /// </summary>
        IEnumerator<RegistreringCargo> IEnumerable<RegistreringCargo>.GetEnumerator()
        {
            _current.Sort();
            return _current.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            _current.Sort();
            return _current.GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Runs update AllRegistrerings to correct any errors that exist from the registrations only, legacy data are irrelevant.
        /// </summary>
        public void UpdateAllRegistrerings()
        {
            UpdatePartDayAbsence();
            UpdateOvertime();
            UpdateJobAndCostCenterChange();
        }

        /// <summary>
        /// Make sure the registrations are in the correct order
        /// </summary>
        public void UpdatePartDayAbsence()
        {
            // Checks both lists, so the rules still run when every absence registration was
            // deleted. ReplaceDeleted... needs that case.
            if (!HasOrHadPartDayAbsence()) {  return; }
            Sort();


            // The three ordering rules run before the same-second rules. The later rules then only
            // face collisions that remain after these ±3 second groups are spread out.
            OrderInnByttJobbKstedFravUtCorrectlyWhenTheyOccurWithinFourSeconds();
            OrderFravInnOvertidUtCorrectlyWhenTheyOccurWithinThreeSeconds();
            OrderFravUtOvertidInnCorrectlyWhenTheyOccurWithinThreeSeconds();

            // The same-second rules run in this order; FravaerInnAtSameSecondAsUt... documents
            // that it depends on the step before it.
            RemoveInnAtSameTimeAsFravaerInn();
            FravaerUtAtSameSecondAsFravaerInnMoveFravaerUtOneSecondForward();
            FravaerInnAtSameSecondAsUtMoveUtOneSecondForward();
            FravaerUtAtSameSecondAsInnMoveFravaerUtOneSecondForward();
            RemoveUtAtSameTimeAsFravaerUt();

            // The structural rules follow, adding enclosing or missing registrations once the
            // shifting is done.
            EncloseFravaerUtFravaerInnWithAnInnAndUtWhenTheyAreTheLastRegistrationsAndAddedAfterAnOut();
            WhenFravInnIsAddedAfterUtMoveUtToOneSecondAfterFravInn();
            FravaerUtMovedToAfterAnAbsenceRegistrationThenMoveTheAbsenceRegistrationToAfterTheFravaerUt();

            AddUtIfFravaerInnIsLastRegistration();
            AddFravaerInnIfFravaerUtIsFollowedByUt();
            WhenFravUtIsAddedBeforeInnMoveItForwardOneSecondAndMoveTheInnToTheTimeOfTheFravUt();
            AddInnBeforefravaerUtWhenFravaerUtIsTheFirstRegistrationAndIsNew();
            AddInnBeforefravaerUtWhenFravaerUtIsNotTheFirstRegistrationAndUtIsTheRegistrationBeforeFravaerUtAndFravaerUtIsNew();
            FravaerUtAfterPresenceRegistreringChangedToBeBeforeItShouldBeMovedOneSecondAfterPresenceRegistrering();
            ReplaceDeletedFravaerInnAtStartOfDayWithInnRegistration();
        }

        /// <summary>
        /// Looks at the first sorted registration and then at every "B1". Where a "B1", an "FE"
        /// and/or "KS", and a "B5" fall within ±3 seconds of each other, it spreads them one second
        /// apart in that order.
        /// </summary>
        private void OrderInnByttJobbKstedFravUtCorrectlyWhenTheyOccurWithinFourSeconds()
        {
            if (_current.Count > 0)
            {
                Sort();
                IRegistrering firstReg = _current[0];

                // Special case for a day that opens with a "KS" or "FE" at ArbeidstidensStart and
                // has no "B1" or "B5" anywhere. A "B1" and a "B5" are added at that same time.
                // They are appended unsorted, so firstReg below is still the old first entry.
                if (( (firstReg.RegistrationType=="KS") || (firstReg.RegistrationType=="FE") ))
                {
                    if (firstReg.Timestamp == ArbeidstidensStart)
                    {
                        if (_current.Count(x => x.RegistrationType == "B1") == 0)
                        {
                            if (_current.Count(x => x.RegistrationType == "B5") == 0)
                            {
                                RegistreringCargo inn = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(firstReg.PositionId, firstReg.RegistrationDateAndTime, firstReg.Terminal, firstReg.UserId, -1, -1, true);
                                Ny(inn);
                                RegistreringCargo fravUt = (RegistreringCargo)RegistreringCargo.CreateFravaerUtRegistrering(firstReg.PositionId, firstReg.RegistrationDateAndTime, firstReg.Terminal, firstReg.UserId, 30, "", true);
                                Ny(fravUt);
                            }
                        }
                    }
                }

                // Finds an original at ArbeidstidensStart that the working list no longer
                // contains, to detect an opening "B5" that replaced it.
                var oldfirstReg = _original.FirstOrDefault(x => x.Timestamp == ArbeidstidensStart && !_current.Contains(x));
                // The whole difference is compared, so it must lie from 0 up to, but not
                // including, 4 seconds for this test to pass.
                if (oldfirstReg != null && firstReg.RegistrationType.Equals("B5") && !firstReg.IsNew && (firstReg.Timestamp- oldfirstReg.Timestamp).TotalSeconds >= 0 && (firstReg.Timestamp - oldfirstReg.Timestamp).TotalSeconds < 4)
                {
                    // Remove jobb registration beacuse it was merged with Fravaer ut, and made to be a KS or FE.
                    // Only removed if it did not occur before the start of day. (in KostedOgFravaerUtDagsjobb
                    Slett(firstReg);
                }

            }

           
            // The loop only changes Timestamp values and never adds or removes entries, so
            // enumerating the lazy Where over _current stays valid.
            foreach (var r in _current.Where(x=>x.RegistrationType == "B1"))
            {
                // The basis is an innregistration, compare all registrations with eachother
                // Both original list and the updated to make sure all registrations are considered.

                //Registrering
                IEnumerable<RegistreringCargo> ret = ListRegistrationsAt(r.Timestamp, TimeSpan.FromSeconds(3)).ToList();
                IByttJobbRegistrering byttjobb = ret.FirstOrDefault(x=>x.RegistrationType=="FE");
                IByttJobbRegistrering byttkoll = ret.FirstOrDefault(x => x.RegistrationType == "KS");
                IAbsenceOutRegistration fravutr = ret.FirstOrDefault(x => x.RegistrationType == "B5");

                if (fravutr != null)
                {
                    if (byttjobb != null)
                    {
                        // OBS :!!!! ensure these registrations are correctly ordered.
                        TimeSpan pos = (r.Timestamp < fravutr.Timestamp ? r.Timestamp : fravutr.Timestamp);
                        pos = (pos < byttjobb.Timestamp) ? pos : byttjobb.Timestamp;
                        r.Timestamp = pos;   // first innregistration
                        byttjobb.Timestamp = pos + TimeSpan.FromSeconds(1);     // bytt jobb registration
                        fravutr.Timestamp = pos + TimeSpan.FromSeconds(2);   // fravaer ut.
                        Log.Debug("OrderInnByttJobbKstedFravUtCorrectlyWhenTheyOccurWithinFourSeconds");
                        if (byttkoll != null)
                        {
                            Log.Debug("  In registration " + r +
                                " was possibly moved to be first, followed by " + byttjobb +
                                ", finally followed by " + fravutr + " in order to ensure correct ordering.");
                        }

                    }
                    if (byttkoll != null)
                    {
                        // OBS :!!!! ensure these registrations are correctly ordered.
                        TimeSpan pos = (r.Timestamp < fravutr.Timestamp ? r.Timestamp : fravutr.Timestamp);
                        pos = (pos < byttkoll.Timestamp) ? pos : byttkoll.Timestamp;
                        r.Timestamp = pos;   // first innregistration
                        byttkoll.Timestamp = pos + TimeSpan.FromSeconds(1+( byttjobb!=null ?1 :0)  );     // bytt jobb registration
                        fravutr.Timestamp = pos + TimeSpan.FromSeconds(2 + (byttjobb != null ? 1 : 0) );   // fravaer ut.
                        Log.Debug("OrderInnByttJobbKstedFravUtCorrectlyWhenTheyOccurWithinFourSeconds");
                        Log.Debug("  In registration " + r +
                            " was possibly moved to be first, "+(byttjobb==null?" ":"followed by "+byttjobb )+"followed by " + byttkoll +
                            ", finally followed by " + fravutr + " in order to ensure correct ordering.");
                    }

                }
                
            }
        }

        /// <summary>
        /// Handles a "B4" whose edited time is later than its original time. The latest working
        /// registration in the span between the old and new time, ties broken by higher sequence
        /// number, is moved to one second after the "B4" unless it is IsPresent. ToArray takes a
        /// snapshot before any timestamps change.
        /// </summary>
        private void FravaerUtMovedToAfterAnAbsenceRegistrationThenMoveTheAbsenceRegistrationToAfterTheFravaerUt()
        {
            // Assumes every changed "B4" has an original with the same sequence number in the
            // snapshot list.
            foreach (var fravInnReg in ListEndrede().Where(x => x.RegistrationType == "B4" && x.RegistrationDateAndTime > RegistreringslisteOriginal.GetRegistrationWithSequenceNumber(x.Sekvensnummer).RegistrationDateAndTime).ToArray())
            {
                IRegistrering fravInnregOriginal = RegistreringslisteOriginal.GetRegistrationWithSequenceNumber(fravInnReg.Sekvensnummer);
                IRegistrering absenceOutRegistration = _current.OrderByDescending(x => x.RegistrationDateAndTime).ThenByDescending(x => x.Sekvensnummer).FirstOrDefault(x =>
                    x.RegistrationDateAndTime > fravInnregOriginal.RegistrationDateAndTime &&
                    x.RegistrationDateAndTime <= fravInnReg.RegistrationDateAndTime &&
                        !x.Equals(fravInnReg));
                if (absenceOutRegistration != null && !absenceOutRegistration.IsPresent)
                {
                    absenceOutRegistration.Timestamp = fravInnReg.Timestamp + TimeSpan.FromSeconds(1);
                    Log.Debug("FravaerUtMovedToAfterAnAbsenceRegistrationThenMoveTheAbsenceRegistrationToAfterTheFravaerUt");
                    Log.Debug("  Moved registration " + absenceOutRegistration + " to one second after this fravaer inn registration: " + fravInnReg);
                }
            }
        }

        /// <summary>
        /// For each "B6" with both a "B5" and a "B1" within ±3 seconds, the three are laid out as
        /// "B1" at the earliest time, "B6" one second later and "B5" two seconds later.
        /// </summary>
        private void OrderFravUtOvertidInnCorrectlyWhenTheyOccurWithinThreeSeconds()
        {
            foreach (var r in _current.Where(x=>x.RegistrationType == "B6"))
            {
                //Registrering
                IEnumerable<RegistreringCargo> ret = ListRegistrationsAt(r.Timestamp, TimeSpan.FromSeconds(3)).ToList();
                IAbsenceOutRegistration fravut = ret.FirstOrDefault(x=>x.RegistrationType=="B5");
                IInnRegistrering innregg = ret.FirstOrDefault(x=>x.RegistrationType=="B1");

                if (fravut != null && innregg!=null)
                {
                    // OBS :!!!! ensure these registrations are correctly ordered.
                    TimeSpan pos = (r.Timestamp < fravut.Timestamp ? r.Timestamp : fravut.Timestamp);
                    pos = (pos < innregg.Timestamp) ? pos : innregg.Timestamp;
                    innregg.Timestamp = pos;
                    r.Timestamp = pos + TimeSpan.FromSeconds(1);
                    fravut.Timestamp = pos + TimeSpan.FromSeconds(2);
                    Log.Debug("OrderFravUtOvertidInnCorrectlyWhenTheyOccurWithinThreeSeconds");
                    Log.Debug("  In registration " + innregg +
                        " was possibly moved to be first, followed by " + r +
                        ", finally followed by " + fravut + " in order to ensure correct ordering.");
                }
            }
        }

        /// <summary>
        /// For each "B6" with both a "B4" and a "B2" within ±3 seconds, they become "B4", "B6",
        /// "B2" one second apart, starting at the earliest of the three times.
        /// </summary>
        private void OrderFravInnOvertidUtCorrectlyWhenTheyOccurWithinThreeSeconds()
        {
            foreach (var r in _current.Where(x => x.RegistrationType == "B6"))
            {
                //Registrering
                IEnumerable<RegistreringCargo> ret = ListRegistrationsAt(r.Timestamp, TimeSpan.FromSeconds(3)).ToList();
                IAbsenceInRegistration innregg = ret.FirstOrDefault(x => x.RegistrationType == "B4");
                IOutRegistration fravut = ret.FirstOrDefault(x => x.RegistrationType == "B2");

                if (innregg != null && fravut != null)
                {
                    // OBS :!!!! ensure these registrations are correctly ordered.
                    TimeSpan pos = (r.Timestamp < innregg.Timestamp ? r.Timestamp : innregg.Timestamp);
                    pos = (pos < fravut.Timestamp) ? pos : fravut.Timestamp;
                    // A start that falls on second 59 is pushed to the next minute first. Example:
                    // pos 09:59:59 gives "B4" 10:00:00, "B6" 10:00:01 and "B2" 10:00:02.
                    if (pos.Seconds == 59)
                    {
                        pos = pos.Add(new TimeSpan(0, 0, 01));
                    }
                    innregg.Timestamp = pos;
                    r.Timestamp = pos + TimeSpan.FromSeconds(1);
                    fravut.Timestamp = pos + TimeSpan.FromSeconds(2);

                }
            }
        }

        /// <summary>
        /// Deletes at most one "B1": the first, in list order, that has a "B4" within ±2 seconds.
        /// ToArray plus the break keep the removal from disturbing the enumeration.
        /// </summary>
        private void RemoveInnAtSameTimeAsFravaerInn()
        {
            foreach (var r in _current.Where(x=>x.RegistrationType =="B1").ToArray())
            {
                IEnumerable<RegistreringCargo> ret = ListRegistrationsAt(r.Timestamp, TimeSpan.FromSeconds(2));
                if (ret.Any(x=>x.RegistrationType=="B4"))
                {
                    // innregistration is conflanting with absence in registration. Break loop to break out of foreach, because
                    // has the risk of modifying an enumeration
                    Slett(r);
                    Log.Debug("RemoveInnAtSameTimeAsFravaerInn");
                    Log.Debug("  Deleted Inn Registration: "+r);
                    break;
                }
            }
        }

        /// <summary>
        /// Only exact timestamp matches count (zero margin). ToArray fixes the set of "B5" before
        /// any are moved, so a moved entry is not tested again.
        /// </summary>
        private void FravaerUtAtSameSecondAsInnMoveFravaerUtOneSecondForward()
        {
            foreach (var fravUtReg in _current.Where(x => x.RegistrationType == "B5" &&
                ListRegistrationsAt(x.Timestamp).Any(y=>y.RegistrationType =="B1")).ToArray())
            {
                fravUtReg.Timestamp += TimeSpan.FromSeconds(1);
                Log.Debug("FravaerUtAtSameSecondAsInnMoveFravaerUtOneSecondForward");
                Log.Debug("  Moved Fravaer Ut registrering " + fravUtReg + " 1 second forward.");
            }
        }

        /// <summary>
        /// Adds a "B1" before and a "B2" after a trailing "B5", "B4" pair that was added after the
        /// day's last original, which must be a "B2". Does nothing when the snapshot is empty.
        /// Sorting _original here changes the order that later snapshot scans see.
        /// </summary>
        private void EncloseFravaerUtFravaerInnWithAnInnAndUtWhenTheyAreTheLastRegistrationsAndAddedAfterAnOut()
        {
            if (!_original.Any())
            {
                return;
            }
            Sort();
            _original.Sort();
            
            RegistreringCargo utReg = _original.Last();

            // Requires the working copy of that last original, found by sequence number, to sit
            // third from the end, directly before the "B5" and "B4".
            if (utReg.RegistrationType == "B2" && _current.IndexOf(this[utReg.Sekvensnummer]) == _current.Count - 3  &&
                _current[_current.Count - 2].RegistrationType == "B5" && _current[_current.Count - 1].RegistrationType == "B4")
            {
                IRegistrering fravaerUt =  _current[_current.Count - 2];
                IRegistrering fravaerInn = _current[_current.Count -1];
                // The new "B1" takes the "B5"'s time and the "B5" moves one second later; the new
                // "B2" lands one second after the "B4".
                IInnRegistrering inn =  RegistreringCargo.CreateInnRegistrering(utReg.PositionId, fravaerUt.RegistrationDateAndTime,
                    fravaerUt.Terminal, fravaerUt.UserId, -1, -1, true);
                Ny(inn);
                fravaerUt.Timestamp += TimeSpan.FromSeconds(1);

                IOutRegistration ut =  RegistreringCargo.CreateUtRegistrering(utReg.PositionId,
                    fravaerInn.RegistrationDateAndTime.AddSeconds(1), fravaerInn.Terminal, fravaerInn.UserId, true);
                Ny(ut);
                Log.Debug("EncloseFravaerUtFravaerInnWithAnInnAndUtWhenTheyAreTheLastRegistrationsAndAddedAfterAnOut");
                Log.Debug("  Added a new Innregistrering: " + inn);
                Log.Debug("  Added a new UtRegistrering: " + ut);

            }
        }

        /// <summary>
        /// For each new "B4", a "B2" directly before it in sorted order is moved to one second
        /// after it. Example: "B2" 12:00:00 and new "B4" 12:00:05 give "B2" 12:00:06. The list is
        /// not re-sorted inside the loop.
        /// </summary>
        private void WhenFravInnIsAddedAfterUtMoveUtToOneSecondAfterFravInn()
        {
            Sort();
            foreach (var fraInnReg in ListNye().Where(x => x.RegistrationType == "B4" && _current.IndexOf(x) >= 0))
            {
                int pos = _current.IndexOf(fraInnReg);
                if (pos > 0 && _current[pos - 1].RegistrationType == "B2")
                {
                    // before the frainn is an ut, ut needs to be one second after frainn
                    var fraInnReg2 = fraInnReg;
                    var fraUtReg = _current[pos - 1];
                    fraUtReg.Timestamp = fraInnReg2.Timestamp + TimeSpan.FromSeconds(1);
                    Log.Debug("WhenFravInnIsAddedAfterUtMoveUtToOneSecondAfterFravInn");
                    Log.Debug("  Moved Utregistrering " + fraUtReg + " forward one second");
                }
            }
        }

        /// <summary>
        /// Deletes every "B2" with a "B5" within ±1 second. ToList is required because Slett
        /// removes from _current, and removing from a List while enumerating it throws.
        /// </summary>
        private void RemoveUtAtSameTimeAsFravaerUt()
        {
            foreach (RegistreringCargo r in _current.Where(x => x.RegistrationType == "B2" &&
                ListRegistrationsAt(x.Timestamp, TimeSpan.FromSeconds(1)).Any(y=>y.RegistrationType =="B5")).ToList())
            {
                Slett(r);
                Log.Debug("RemoveUtAtSameTimeAsFravaerUt");
                Log.Debug("  Deleted registration: " + r);
            }
        }

        /// <summary>
        /// Zero margin, so only registrations whose Timestamp equals when are returned.
        /// </summary>
        private IEnumerable<RegistreringCargo> ListRegistrationsAt(TimeSpan when)
        {
            return ListRegistrationsAt(when, new TimeSpan());
        }


        /// <summary>
        /// Inclusive window [when − margin, when + margin] over the working list, including any
        /// registration at when itself. Example: when 08:00:00 with 3 seconds matches 07:59:57
        /// through 08:00:03. The result is lazy and reflects later changes until enumerated.
        /// </summary>
        private IEnumerable<RegistreringCargo> ListRegistrationsAt(TimeSpan when, TimeSpan margin)
        {
            return _current.Where(r => r.Timestamp >= when.Add(margin.Negate()) && r.Timestamp <= when.Add(margin));
        }

        /// <summary>
        /// Each "B5" sharing the exact second of a "B4" moves one second later. Only Timestamp
        /// values change, so the nested lazy enumerations stay valid.
        /// </summary>
        private void FravaerUtAtSameSecondAsFravaerInnMoveFravaerUtOneSecondForward()
        {
            foreach (var r in _current.Where(x => x.RegistrationType == "B4"))
            {
                foreach (RegistreringCargo fraUt in ListRegistrationsAt(r.Timestamp).Where(x => x.RegistrationType == "B5"))
                {
                    fraUt.Timestamp = fraUt.Timestamp.Add(TimeSpan.FromSeconds(1));
                    Log.Debug("FravaerUtAtSameSecondAsFravaerInnMoveFravaerUtOneSecondForward");
                    Log.Debug("  Moved fravaerUtRegistrering " + fraUt + " forward one second");
                }
            }
        }

        /// <summary>
        /// Chained convention: FravaerUtAtSameSecondAsFravaerInnMoveFravaerUtOneSecondForward() must be called before this.
        /// </summary>
        private void FravaerInnAtSameSecondAsUtMoveUtOneSecondForward()
        {
            // Each "B2" sharing the exact second of a "B4" moves one second later.
            foreach (var r in _current.Where(x => x.RegistrationType == "B4"))
            {
                foreach (RegistreringCargo fraUt in ListRegistrationsAt(r.Timestamp).Where(x => x.RegistrationType == "B2"))
                {
                    fraUt.Timestamp = fraUt.Timestamp.Add(TimeSpan.FromSeconds(1));
                    Log.Debug("FravaerInnAtSameSecondAsUtMoveUtOneSecondForward");
                    Log.Debug("  Moved utRegistrering " + fraUt + " forward one second");
                }
            }
        }

        /// <summary>
        /// Handles a "B5" whose edited time is earlier than its original time. The latest working
        /// registration between the new time (inclusive) and the old time (exclusive), ties broken
        /// by higher sequence number, is found. If it is IsPresent, the "B5" goes to one second
        /// after it. The "B5" itself falls in that range and can be the one found.
        /// </summary>
        private void FravaerUtAfterPresenceRegistreringChangedToBeBeforeItShouldBeMovedOneSecondAfterPresenceRegistrering()
        {
            foreach (var fravUtReg in ListEndrede().Where(x => x.RegistrationType == "B5" && 
                x.RegistrationDateAndTime < RegistreringslisteOriginal.GetRegistrationWithSequenceNumber(x.Sekvensnummer).RegistrationDateAndTime).ToArray())
            {
                IRegistrering fravUtRegOriginal = RegistreringslisteOriginal.GetRegistrationWithSequenceNumber(fravUtReg.Sekvensnummer);
                IRegistrering presenceRegistration = _current.OrderByDescending(x => x.RegistrationDateAndTime).ThenByDescending(x => x.Sekvensnummer).FirstOrDefault(x =>
                    x.RegistrationDateAndTime < fravUtRegOriginal.RegistrationDateAndTime && 
                    x.RegistrationDateAndTime >= fravUtReg.RegistrationDateAndTime );
                if (presenceRegistration != null && presenceRegistration.IsPresent)
                {
                    fravUtReg.Timestamp = presenceRegistration.Timestamp + TimeSpan.FromSeconds(1);
                    Log.Debug("FravaerUtAfterPresenceRegistreringChangedToBeBeforeItShouldBeMovedOneSecondAfterPresenceRegistrering");
                    Log.Debug("  Moved Fravaer Ut registration " + fravUtReg +" one second forward.");
                }
            }
        }

        /// <summary>
        /// If a deleted "B4" lies before the earliest working registration, a "B1" is added at that
        /// deleted "B4"'s time. It uses the first working registration's PositionId.
        /// </summary>
        private void ReplaceDeletedFravaerInnAtStartOfDayWithInnRegistration()
        {
            IRegistrering firstReg = _current.OrderBy(x => x.RegistrationDateAndTime).ThenBy(x => x.Sekvensnummer).FirstOrDefault();
            if ( firstReg == null) { return;}
            // DefaultIfEmpty yields a single null when nothing matches, so Aggregate returns null
            // instead of throwing. Otherwise it keeps the earliest deleted "B4"; on a tie it keeps
            // the later one in sequence.
            IRegistrering lastdelest = ListSlettede().Where(x=>x.RegistrationType=="B4" && x.RegistrationDateAndTime < firstReg.RegistrationDateAndTime).DefaultIfEmpty().Aggregate((curmin, x) => (curmin.RegistrationDateAndTime < x.RegistrationDateAndTime) ? curmin : x);
            if (lastdelest == null) {return;}
            RegistreringCargo inn = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(firstReg.PositionId, lastdelest.RegistrationDateAndTime, lastdelest.Terminal, lastdelest.UserId, -1, -1, true);
            Ny(inn);
            Log.Debug("ReplaceDeletedFravaerInnAtStartOfDayWithInnRegistration");
            Log.Debug("  Added new Innregistrering: " + inn);
        }

        /// <summary>
        /// When the sorted first registration is a new "B5" and no other shares its exact time, a
        /// "B1" is added at that time and the "B5" moves one second later.
        /// </summary>
        private void AddInnBeforefravaerUtWhenFravaerUtIsTheFirstRegistrationAndIsNew()
        {
            if (_current.Count == 0) { return;}
            Sort();
            IRegistrering firstReg = _current[0];
            if (firstReg.RegistrationType == "B5" && firstReg.IsNew)
            {
                if (!_current.Where(x=>x!=firstReg).Select(x=>x.Timestamp).Contains((firstReg.Timestamp)))
                {
                    RegistreringCargo inn = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(firstReg.PositionId, firstReg.RegistrationDateAndTime, firstReg.Terminal, firstReg.UserId, -1, -1, true);
                    Ny(inn);
                    firstReg.Timestamp += TimeSpan.FromSeconds(1);
                    Log.Debug("AddInnBeforefravaerUtWhenFravaerUtIsTheFirstRegistrationAndIsNew");
                    Log.Debug("  Added new Innregistrering: " + inn);
                    Log.Debug("  Moved the first registration " + firstReg + " one second forward.");
                    // Ny appended the new "B1" at the end without re-sorting. Positions 1 and 2
                    // are therefore still the two registrations that followed the "B5".
                    AddOutAfterAbsenceInIfAbsenceInIsFollowedByIn();
                }
            }
        }

        /// <summary>
        /// Needs at least three entries. When position 1 is a "B4" and position 2 a "B1", a "B2" is
        /// added one second after the "B4".
        /// </summary>
        private void AddOutAfterAbsenceInIfAbsenceInIsFollowedByIn()
        {
            if (_current.Count <= 2) {return;}
            RegistreringCargo firstAbsInReg = _current[1];
            if (firstAbsInReg.RegistrationType != "B4")
            {
                return;
            }
            if (_current[2].RegistrationType != "B1")
            {
                return;
            }
            RegistreringCargo uut = (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(firstAbsInReg.PositionId, firstAbsInReg.RegistrationDateAndTime.AddSeconds(1), firstAbsInReg.Terminal, firstAbsInReg.UserId, true);
            Ny(uut);
            Log.Debug("AddOutAfterAbsenceInIfAbsenceInIsFollowedByOut");
            Log.Debug("  Added new Out Registration one second after the absence out: " + uut);
        }

        /// <summary>
        /// Keeps the last sorted pair where a "B2" is directly followed by a "B5". If that "B5" is
        /// new and no other registration shares its exact time, a "B1" is added at that time and
        /// the "B5" moves one second later.
        /// </summary>
        private void AddInnBeforefravaerUtWhenFravaerUtIsNotTheFirstRegistrationAndUtIsTheRegistrationBeforeFravaerUtAndFravaerUtIsNew()
        {
            if (_current.Count == 0) { return; }
            Sort();
            // find fravaerut
            IRegistrering fravaerutReg = null;
            for (int i = 0; i < (_current.Count - 1); i++)
            {
                if (_current[i].RegistrationType == "B2" && _current[i + 1].RegistrationType == "B5")
                {
                    fravaerutReg = _current[i + 1];
                }
            }
            if (fravaerutReg == null) {return;} // Fravaer ut was not found

            if (fravaerutReg.RegistrationType == "B5" && fravaerutReg.IsNew)
            {
                if (!_current.Where(x => x != fravaerutReg).Select(x => x.Timestamp).Contains((fravaerutReg.Timestamp)))
                {
                    RegistreringCargo inn = (RegistreringCargo)RegistreringCargo.CreateInnRegistrering(fravaerutReg.PositionId, fravaerutReg.RegistrationDateAndTime, fravaerutReg.Terminal, fravaerutReg.UserId, -1, -1, true);
                    Ny(inn);
                    fravaerutReg.Timestamp += TimeSpan.FromSeconds(1);
                    Log.Debug("AddInnBeforefravaerUtWhenFravaerUtIsNotTheFirstRegistrationAndUtIsTheRegistrationBeforeFravaerUtAndFravaerUtIsNew");
                    Log.Debug("  Added new Innregistrering: " + inn);
                }
            }
        }

        /// <summary>
        /// For each new "B5" directly followed by a "B1" in the working list's current order,
        /// acting only if a new "B4" sits later in that order. The list is not re-sorted here, so
        /// registrations appended by earlier steps sit at the end.
        /// </summary>
        private void WhenFravUtIsAddedBeforeInnMoveItForwardOneSecondAndMoveTheInnToTheTimeOfTheFravUt()
        {
            foreach (var fravUtReg in ListNye().Where(x => x.RegistrationType == "B5" && _current.IndexOf(x) >= 0))
            {
                int idx = _current.IndexOf(fravUtReg);
                if (_current.Count > idx + 1 && _current[idx + 1].RegistrationType == "B1")
                {
                    // fravaer ut added before inn 
                    // inn registration is moved to be after fravaerut
                    var innRegistration = _current[idx + 1];
                    var fravaerUtRegistration = fravUtReg;
                    IRegistrering byttJobbReg = null;
                    // An "FE" right after the "B1" is kept between them. Example: "B5" 10:00:00,
                    // "B1" 10:00:05 and "FE" 10:00:06 become "B1" 10:00:00, "FE" 10:00:01 and "B5"
                    // 10:00:02.
                    if (_current.Count > (idx + 2) && _current[idx + 2].RegistrationType == "FE")
                    {
                        byttJobbReg = _current[idx + 2];
                    }

                    if (ListNye().Find(x => x.RegistrationType == "B4" && _current.IndexOf(x) > idx) != null)
                    {
                        Log.Debug("WhenFravUtIsAddedBeforeInnMoveItForwardOneSecondAndMoveTheInnToTheTimeOfTheFravUt");
                        Log.Debug("  Innregistrering " + innRegistration + " moved to " + fravaerUtRegistration.Timestamp);
                        innRegistration.Timestamp = fravaerUtRegistration.Timestamp;
                        if (byttJobbReg != null)
                        {
                            // there is a bytt jobb registration! that should be in between.
                            byttJobbReg.Timestamp = innRegistration.Timestamp + TimeSpan.FromSeconds(1);
                            Log.Debug("  Bytt jobb registrering " + byttJobbReg + " moved to one second after Innregistrering.");
                            fravaerUtRegistration.Timestamp += TimeSpan.FromSeconds(2);
                            Log.Debug("  Fravaer Ut registrering " + fravaerUtRegistration + " moved to one second after bytt jobb registrering.");
                        }
                        else
                        {
                            fravaerUtRegistration.Timestamp += TimeSpan.FromSeconds(1);
                            Log.Debug("  Fravaer Ut registrering " + fravaerUtRegistration + " moved one second forward.");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// For each "B5" directly followed by a "B2", a "B4" is created to close the absence. New
        /// entries are gathered in newRegs and added after the loop, because adding to _current
        /// during the foreach would throw.
        /// </summary>
        private void AddFravaerInnIfFravaerUtIsFollowedByUt()
        {
            List<RegistreringCargo> newRegs = new List<RegistreringCargo>();
            foreach (RegistreringCargo r in _current)
            {
                if (r.RegistrationType == "B5")
                {
                    // find next
                    int pos = _current.IndexOf(r);
                    // Holds when pos + 1 is a valid index. IndexOf returns the first position of a
                    // registration equal to r.
                    if ((_current.Count >= pos + 2))
                    {
                        IRegistrering otherReg = _current[pos + 1];
                        if (otherReg.RegistrationType == "B2")
                        {
                            // Fill in the remainder with an Inngpostering 
                            Log.Debug("AddFravaerInnIfFravaerUtIsFollowedByUt");
                            // Example: ArbeidstidensSlutt 16:00, "B5" 14:00 and "B2" 16:00 give a
                            // new "B4" at 16:00:00 and move the "B2" to 16:00:01. A "B2" after
                            // 16:00 stays where it is. The new "B4" keeps the "B5"'s absence code.
                            if (otherReg.Timestamp >= ArbeidstidensSlutt)
                            {
                                RegistreringCargo afi = (RegistreringCargo)RegistreringCargo.CreateFravaerInnRegistrering(r.PositionId, r.Dato.Add(ArbeidstidensSlutt), r.Terminal, r.UserId, r.RegistrationAbsenceCode, "", true);
                                newRegs.Add(afi);
                                if (otherReg.Timestamp == ArbeidstidensSlutt)
                                {
                                    otherReg.Timestamp = otherReg.Timestamp + TimeSpan.FromSeconds(1);
                                }
                                Log.Debug("  Created new Fravaer Inn registrering: " + afi);

                            }
                            else
                            {
                                //We should really not encounter this, but is here as a fail save
                                RegistreringCargo afi = (RegistreringCargo)RegistreringCargo.CreateFravaerInnRegistrering(r.PositionId, otherReg.RegistrationDateAndTime, r.Terminal, r.UserId, r.RegistrationAbsenceCode, "", true);
                                newRegs.Add(afi);
                                otherReg.Timestamp = otherReg.Timestamp + TimeSpan.FromSeconds(1);
                                Log.Debug("  Added new Fravaer Inn registrering: " + afi);
                                Log.Debug("  Moved this registratoin one second forward: " + otherReg);
                            }
                        }
                    }
                }
            }
            foreach (RegistreringCargo r in newRegs)
            {
                Ny(r);
            }
        }

        /// <summary>
        /// Adds a "B2" when the sorted last registration is a "B4" dated on any day other than the
        /// local DateTime.Today.
        /// </summary>
        private void AddUtIfFravaerInnIsLastRegistration()
        {
            if (_current.Count == 0) { return; }
            Sort();
            IRegistrering lastReg = _current[_current.Count - 1];
            if (lastReg.RegistrationType == "B4")
            {
                if (( lastReg.Dato).Date != DateTime.Today)
                { 
                   RegistreringCargo uut; 
                    // Example with ArbeidstidensSlutt 15:30: an existing "B4" at 13:00 gets a "B2"
                    // at 15:30. A new one, or one at or after 15:30, gets a "B2" one second after
                    // it, e.g. 13:00:01.
                    if (lastReg.Timestamp<ArbeidstidensSlutt && !lastReg.IsNew )
                    {
                        uut = (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(lastReg.PositionId, lastReg.Dato.Add(ArbeidstidensSlutt), lastReg.Terminal, lastReg.UserId, true);
                    }
                    else
                    {
                        uut = (RegistreringCargo)RegistreringCargo.CreateUtRegistrering(lastReg.PositionId, lastReg.RegistrationDateAndTime.Date.Add(lastReg.Timestamp).AddSeconds(1), lastReg.Terminal, lastReg.UserId, true);
                    }

                    Ny(uut);
                    Log.Debug("AddUtIfFravaerInnIsLastRegistration");
                    Log.Debug("  Added new utregistrering: " + uut);
                }
            }
        }

        #region UpdateOvertime()
        #region Public

        #endregion Public
        #region Private

        /// <summary>
        /// Make sure the registrations are in the correct order
        /// </summary>
        private void UpdateOvertime()
        {
            if (!HasOvertime()) { return; }
            this.Sort();

            MoveUtRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsOvertid();
            MoveOvertimeRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsInn();
        }

        /// <summary>
        /// Each "B2" sharing the exact second of a "B6" moves one second later.
        /// </summary>
        private void MoveUtRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsOvertid()
        {
            foreach (IRegistrering x in _current.Cast<IRegistrering>().Where(x => x.RegistrationType == "B2" && ListRegistrationsAt(x.Timestamp).Any(y => y.RegistrationType == "B6")))
            {
                x.Timestamp += TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// Each "B6" sharing the exact second of a "B1" moves one second later.
        /// </summary>
        private void MoveOvertimeRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsInn()
        {
            foreach (IRegistrering x in _current.Cast<IRegistrering>().Where(x => x.RegistrationType == "B6" && ListRegistrationsAt(x.Timestamp).Any(y => y.RegistrationType == "B1")))
            {
                x.Timestamp += TimeSpan.FromSeconds(1);
            }
        }
        #endregion Private
        #endregion UpdateOvertime()
        /// <summary>
        /// Checks both the working list and the snapshot for "B4" or "B5".
        /// </summary>
        public bool HasOrHadPartDayAbsence()
        {
            bool currentpartdayabsence = _current.Exists(x => x.RegistrationType == "B4" || x.RegistrationType == "B5");
            bool originalpartday = _original.Exists(x => x.RegistrationType == "B4" || x.RegistrationType == "B5");
             return currentpartdayabsence || originalpartday;
        }

        /// <summary>
        /// Looks only at the working list, unlike HasOrHadPartDayAbsence.
        /// </summary>
        public bool HasOvertime()
        {
            return _current.Exists(x => x.RegistrationType == "B6");
        }

        #region UpdateJobAndCostCenterChange()
        #region Public

        #endregion Public

        #region Private

        /// <summary>
        /// Make sure the registrations are in the correct order
        /// </summary>
        private void UpdateJobAndCostCenterChange()
        {
            if (!this.HasJobOrCostCenterChange()) { return;  }
            this.Sort();

            MoveJobAndKstedRegistreringOneSecondForwardWhenTheyOccurAtTheSameTimeAsInnRegistration();
            MoveUtRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsCostCenterOrJobbChange();
            MoveJobRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsCostCenterChange();
        }

        /// <summary>
        /// Each "FE" or "KS" sharing the exact second of a "B1" moves one second later.
        /// </summary>
        private void MoveJobAndKstedRegistreringOneSecondForwardWhenTheyOccurAtTheSameTimeAsInnRegistration()
        {
            foreach (IRegistrering x in _current.Cast<IRegistrering>().Where(x => (x.RegistrationType == "FE" || x.RegistrationType == "KS") && ListRegistrationsAt(x.Timestamp).Any(y => y.RegistrationType == "B1")))
            {
                x.Timestamp += TimeSpan.FromSeconds(1);
            }
        }

        /// <summary>
        /// The shift equals the number of "FE" and "KS" at the "B2"'s exact second, leaving one
        /// second per change registration before it.
        /// </summary>
        private void MoveUtRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsCostCenterOrJobbChange()
        {
            foreach (IRegistrering reg in _current.Cast<IRegistrering>().Where(x => x.RegistrationType == "B2" && ListRegistrationsAt(x.Timestamp).Any(y => y.RegistrationType == "FE" || y.RegistrationType == "KS")))
            {
                int nrJobAndKstedChanges =_current.Count(x => x.Timestamp == reg.Timestamp && (x.RegistrationType == "KS" || x.RegistrationType == "FE"));
                reg.Timestamp += TimeSpan.FromSeconds(nrJobAndKstedChanges);
            }
        }

        /// <summary>
        /// An "FE" sharing the exact second of a "KS" moves one second later, so the "KS" comes
        /// first.
        /// </summary>
        private void MoveJobRegistreringOneSecondForwardWhenItOccursAtTheSameTimeAsCostCenterChange()
        {
            foreach (IRegistrering x in _current.Cast<IRegistrering>().Where(x => x.RegistrationType == "FE" && ListRegistrationsAt(x.Timestamp).Any(y => y.RegistrationType == "KS")))
            {
                x.Timestamp += TimeSpan.FromSeconds(1);
            }
        }
        #endregion Private
        #endregion UpdateJobAndCostCenterChange()

        /// <summary>
        /// Looks only at the working list for "FE" or "KS".
        /// </summary>
        public bool HasJobOrCostCenterChange()
        {
            bool infieldjobchange = _current.Exists(x => x.RegistrationType == "FE");
            bool infieldacostcentercchange = _current.Exists(x => x.RegistrationType == "KS");
            return infieldjobchange || infieldacostcentercchange;
        }

        /// <summary>
        /// Header counts come from ListNye, ListEndrede and ListSlettede. Each registration's own
        /// text follows with no separator.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}: {1} registrations. {2} added, {3} changed {4} deleted:", Dato, _current.Count, ListNye().Count, ListEndrede().Count, ListSlettede().Count);
            
            foreach (RegistreringCargo r in _current)
            {
                sb.Append(r);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One static trace logger shared by every instance; each rule writes its name and the
        /// affected registrations at debug level.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(DagsRegistreringCargo));
    }
}
