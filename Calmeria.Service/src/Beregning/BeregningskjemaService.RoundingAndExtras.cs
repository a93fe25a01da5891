/*
 * Turns a calculation form's time rows into rounding rows, copies and deletes calculation forms,
 * saves and deletes calculation extras with their reduced categories, and checks Gantt time
 * entries for overlap. Rounding rows are built by picking input rows by TimeTypeNr through small
 * static predicates. Each match becomes a CalculationRoundingCargo tagged with a one-letter type.
 * Each save or delete has a public overload that passes a null transaction and an internal one
 * that joins a caller's transaction. A method aborts and finalizes its transaction only when it
 * was given null, so nested calls share one unit of work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;

namespace Calmeria.Service.Beregning
{
    /// \ingroup beregning
    /// <summary>
    /// Funksjonalitetsklasse for Beregningsskjema.
    /// </summary>
    public partial class BeregningskjemaService : AbstractService
    {
        #region Logiske metoder

        /// <summary>
        /// Prosesserer en liste avCalculationTimesCargo slik at resultatet blir en liste med 
        /// CalculationRoundingCargo som returneres.
        /// </summary>
        /// <param name="calculationTimeList">Liste med CalculationTimesCargo som skal prosesseres.</param>
        /// <returns>Liste med CalculationRoundingCargo som er resultatet.</returns>
        protected List<CalculationRoundingCargo> CreateRoundingListFromCalculationTimes(List<CalculationTimesCargo> calculationTimeList)
        {
            // The result is filled section by section in a fixed order: core time, breaks,
            // automatic in, automatic out, rounding windows, overtime, absence span, break
            // deduction. An input with none of the matched type numbers yields an empty list.
            List<CalculationRoundingCargo> roundingList = new List<CalculationRoundingCargo>();
            // Håndter kjernetid.
            CalculationTimesCargo coreStartCargo = calculationTimeList.Find(FindCoreStart);
            // Find returns only the first match, so further rows with the same type number are
            // ignored. The core row is written only when both a 110 and a 111 row exist.
            CalculationTimesCargo coreEndCargo = calculationTimeList.Find(FindCoreEnd);
            if ((coreStartCargo!=null) && (coreEndCargo != null))
            {
                // Every day number is shifted down by one, so day 1 becomes 0 and day 2 becomes 1.
                // Start and end keep their own day numbers, so the span may end on a later day
                // than it starts. AvrundetTid comes from the start row's
                // CalculationRoundingBefore.
                CalculationRoundingCargo roundCargo =  new CalculationRoundingCargo
                                                           { 
                                                               SkjemaNr = coreStartCargo.SchemaNr,
                                                               FraTid = coreStartCargo.CalculationTimeFromTime,
                                                               TilTid = coreEndCargo.CalculationTimeFromTime,
                                                               AvrundetTid = coreStartCargo.CalculationRoundingBefore,
                                                               TypeTid = 'K',
                                                               BsaDagNr = coreStartCargo.CalculationTimeDayNumber-1,
                                                               FratidDagnr = coreStartCargo.CalculationTimeDayNumber-1,
                                                               TiltidDagnr= coreEndCargo.CalculationTimeDayNumber-1
                                                           };
                roundingList.Add(roundCargo);
            }
            // Håndter pauser
            List<CalculationTimesCargo> breakList = calculationTimeList.FindAll(FindBreak);
            // FindBreak accepts both 120 and 121, so this list holds opening and closing rows
            // together before they are paired.
            if (breakList.Count > 0)
            {
                // The pairing below takes, for each 120 row, whatever row this sort places
                // directly after it.
                breakList.Sort(CompareCalculationTimesByTimeDate);
                for (int i = 0; i < breakList.Count; i++)
                {
                    var breakFromCargo = breakList[i];
                    // Only a 120 row opens a break. ++i takes the following row as its end and
                    // moves the index past it so it is not read again. Example: sorted rows 120 at
                    // 11:00, 121 at 11:30, 120 at 13:00 and 121 at 13:15 give two 'P' rows, 11:00
                    // to 11:30 and 13:00 to 13:15. A row that is not 120 and was not taken as an
                    // end is skipped.
                    if (breakFromCargo.TimeTypeNr == 120)
                    {
                        var breakToCargo = breakList[++i];
                        var roundCargo = new CalculationRoundingCargo
                                             {
                                                 SkjemaNr = breakFromCargo.SchemaNr,
                                                 FraTid = breakFromCargo.CalculationTimeFromTime,
                                                 TilTid = breakToCargo.CalculationTimeFromTime,
                                                 AvrundetTid = breakFromCargo.CalculationRoundingBefore,
                                                 TypeTid = 'P',
                                                 BsaDagNr = breakFromCargo.CalculationTimeDayNumber - 1,
                                                 FratidDagnr = breakFromCargo.CalculationTimeDayNumber - 1,
                                                 TiltidDagnr = breakToCargo.CalculationTimeDayNumber - 1
                                             };
                        roundingList.Add(roundCargo);

                    }
                }
            }
            // Håndter AutomatiskInn
            CalculationTimesCargo autoInCargo = calculationTimeList.Find(FindAutomaticIn);
            // Automatic in is a single point in time, so FraTid equals TilTid and the from and to
            // day numbers are equal; automatic out below is built the same way.
            if (autoInCargo != null)
            {
                CalculationRoundingCargo roundCargo = new CalculationRoundingCargo
                {
                    SkjemaNr = autoInCargo.SchemaNr,
                    FraTid = autoInCargo.CalculationTimeFromTime,
                    TilTid = autoInCargo.CalculationTimeFromTime,
                    AvrundetTid = autoInCargo.CalculationRoundingBefore,
                    TypeTid = 'I',
                    BsaDagNr = autoInCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = autoInCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = autoInCargo.CalculationTimeDayNumber - 1
                };
                roundingList.Add(roundCargo);
            }
            // Håndter AutomatiskUt
            CalculationTimesCargo autoOutCargo = calculationTimeList.Find(FindAutomaticOut);
            if (autoOutCargo != null)
            {
                CalculationRoundingCargo roundCargo = new CalculationRoundingCargo
                {
                    SkjemaNr = autoOutCargo.SchemaNr,
                    FraTid = autoOutCargo.CalculationTimeFromTime,
                    TilTid = autoOutCargo.CalculationTimeFromTime,
                    AvrundetTid = autoOutCargo.CalculationRoundingBefore,
                    TypeTid = 'U',
                    BsaDagNr = autoOutCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = autoOutCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = autoOutCargo.CalculationTimeDayNumber - 1
                };
                roundingList.Add(roundCargo);
            }
            // Håndter Avrunding
            List<CalculationTimesCargo> roundingBeforeAfterList = calculationTimeList.FindAll(FindRoundingBeforeAfter);
            // Unlike the other sections, every 130 row is kept, each producing its own rounding
            // window.
            if (roundingBeforeAfterList.Count > 0)
            {
                foreach (CalculationTimesCargo roundingBeforeAfterCargo in roundingBeforeAfterList)
                {
                    // The window runs from CalculationTimeFromTime minus CalculationRoundingBefore
                    // to CalculationTimeFromTime plus CalculationRoundingAfter, using only the
                    // hour and minute parts of those two values. Example: FromTime 08:00, before
                    // 00:07 and after 00:08 give FraTid 07:53, TilTid 08:08 and AvrundetTid 08:00.
                    var roundingCargo = new CalculationRoundingCargo
                    {
                        SkjemaNr = roundingBeforeAfterCargo.SchemaNr,
                        FraTid = roundingBeforeAfterCargo.CalculationTimeFromTime.AddHours(-roundingBeforeAfterCargo.CalculationRoundingBefore.Hour).AddMinutes(-roundingBeforeAfterCargo.CalculationRoundingBefore.Minute),
                        TilTid = roundingBeforeAfterCargo.CalculationTimeFromTime.AddHours(roundingBeforeAfterCargo.CalculationRoundingAfter.Hour).AddMinutes(roundingBeforeAfterCargo.CalculationRoundingAfter.Minute),
                        AvrundetTid = roundingBeforeAfterCargo.CalculationTimeFromTime,
                        TypeTid = 'A',
                        BsaDagNr = roundingBeforeAfterCargo.CalculationTimeDayNumber - 1,
                        FratidDagnr = roundingBeforeAfterCargo.CalculationTimeDayNumber - 1,
                        TiltidDagnr = roundingBeforeAfterCargo.CalculationTimeDayNumber - 1
                    };
                    roundingList.Add(roundingCargo);
                }
            }
            // Håndter overtid etter arbeidstid
            CalculationTimesCargo overtimeAfterWorkingTimeEndCargo = calculationTimeList.Find(FindOvertimeAfterWorkingTimeEnd);
            // Only the first 140 row is used, recorded as a single point like automatic in and
            // out.
            if (overtimeAfterWorkingTimeEndCargo != null)
            {
                CalculationRoundingCargo roundCargo = new CalculationRoundingCargo
                {
                    SkjemaNr = overtimeAfterWorkingTimeEndCargo.SchemaNr,
                    FraTid = overtimeAfterWorkingTimeEndCargo.CalculationTimeFromTime,
                    TilTid = overtimeAfterWorkingTimeEndCargo.CalculationTimeFromTime,
                    AvrundetTid = overtimeAfterWorkingTimeEndCargo.CalculationRoundingBefore,
                    TypeTid = 'O',
                    BsaDagNr = overtimeAfterWorkingTimeEndCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = overtimeAfterWorkingTimeEndCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = overtimeAfterWorkingTimeEndCargo.CalculationTimeDayNumber - 1
                };
                roundingList.Add(roundCargo);
            }
            // Håndter Fravær fra-til
            CalculationTimesCargo limitedAbsenceStartCargo = calculationTimeList.Find(FindLimitedAbsenceStart);
            CalculationTimesCargo limitedAbsenceEndCargo = calculationTimeList.Find(FindLimitedAbsenceEnd);
            // As with core time, an absence span is written only when both a 150 start and a 151
            // end row are found; one without the other produces nothing.
            if ((limitedAbsenceStartCargo != null) && (limitedAbsenceEndCargo != null))
            {
                CalculationRoundingCargo roundCargo = new CalculationRoundingCargo
                {
                    SkjemaNr = limitedAbsenceStartCargo.SchemaNr,
                    FraTid = limitedAbsenceStartCargo.CalculationTimeFromTime,
                    TilTid = limitedAbsenceEndCargo.CalculationTimeFromTime,
                    AvrundetTid = limitedAbsenceStartCargo.CalculationRoundingBefore,
                    TypeTid = 'F',
                    BsaDagNr = limitedAbsenceStartCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = limitedAbsenceStartCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = limitedAbsenceEndCargo.CalculationTimeDayNumber - 1
                };
                roundingList.Add(roundCargo);
            }
            // Håndter fratrekk av pauser
            CalculationTimesCargo breakDeductionStartCargo = calculationTimeList.Find(FindBreakDeductionStart);
            // Only a 160 row is looked for here, and the deduction is recorded as a single point
            // at its time.
            if (breakDeductionStartCargo != null)
            {
                CalculationRoundingCargo roundCargo = new CalculationRoundingCargo
                {
                    SkjemaNr = breakDeductionStartCargo.SchemaNr,
                    FraTid = breakDeductionStartCargo.CalculationTimeFromTime,
                    TilTid = breakDeductionStartCargo.CalculationTimeFromTime,
                    AvrundetTid = breakDeductionStartCargo.CalculationRoundingBefore,
                    TypeTid = 'T',
                    BsaDagNr = breakDeductionStartCargo.CalculationTimeDayNumber - 1,
                    FratidDagnr = breakDeductionStartCargo.CalculationTimeDayNumber - 1,
                    TiltidDagnr = breakDeductionStartCargo.CalculationTimeDayNumber - 1
                };
                roundingList.Add(roundCargo);
            }
            return roundingList;
        }

        /// <summary>
        /// Predicates for List.Find and FindAll, each testing TimeTypeNr against fixed numbers. A
        /// new type is handled only once it has a predicate here and a section in
        /// CreateRoundingListFromCalculationTimes.
        /// </summary>
        private static bool FindCoreStart(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 110) { return true; }
            return false;
        }

        private static bool FindCoreEnd(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 111) { return true; }
            return false;
        }

        /// <summary>
        /// Matches both numbers the break pairing uses, 120 and 121.
        /// </summary>
        private static bool FindBreak(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 120) { return true; }
            if (cargo.TimeTypeNr == 121) { return true; }
            return false;
        }

        private static bool FindAutomaticIn(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 123) { return true; }
            return false;
        }

        private static bool FindAutomaticOut(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 125) { return true; }
            return false;
        }

        private static bool FindRoundingBeforeAfter(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 130) { return true; }
            return false;
        }

        private static bool FindOvertimeAfterWorkingTimeEnd(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 140) { return true; }
            return false;
        }

        private static bool FindLimitedAbsenceStart(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 150) { return true; }
            return false;
        }

        private static bool FindLimitedAbsenceEnd(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 151) { return true; }
            return false;
        }

        private static bool FindBreakDeductionStart(CalculationTimesCargo cargo)
        {
            if (cargo.TimeTypeNr == 160) { return true; }
            return false;
        }


        #endregion
        #region Kopier skjema

        /// <summary>
        /// Laster og oppretter en kopi av et beregningsskjema.
        /// </summary>
        /// <param name="original">Skjemaet som skal kopieres.</param>
        /// <param name="spraakKode">Språkkode som skal benyttes i det nye skjemanavnet</param>
        /// <returns>Returnerer en kloning av det opprinnelige skjemaet med ny id.</returns>
        public CalculationFormWithRelationsCargo CopyCalculationFormWithRelations(CalculationFormWithRelationsCargo original, string spraakKode)
        {
            // The clone is produced by the cargo itself with the given language code. This method
            // adds trace logging and rethrows with a bare throw, which keeps the original stack
            // trace.
            Log.TraceEntry(new object[] { original });
            try
            {
                var skjema = original.Clone(spraakKode);
                Log.TraceExit(skjema);
                return skjema;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }

        #endregion

        #region Slett Beregningsskjema

        /// <summary>
        /// Sletter et Beregningsskjema og alle underliggende rader.
        /// </summary>
        /// <param name="calculationFormId">Id for beregningsskjemaet som ska slettes.</param>
        /// <returns>Antalet berörda rader i databasen.</returns>
        public int DeleteCalculationFormWithRelations(int calculationFormId)
        {
            // Passing null lets the inner overload run the whole delete in a transaction it ends
            // itself.
            return this.DeleteCalculationFormWithRelations(calculationFormId, null);
        }

        internal int DeleteCalculationFormWithRelations(int calculationFormId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationFormId, transaction });
            // The catch and finally blocks below abort and finalize t only when transaction was
            // null, so a caller-supplied transaction is left for the caller to end.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The in-use check runs first, so nothing is deleted for a form still referenced.
                // The thrown ValidationException carries ErrorCodeSchemeInUse for callers to
                // recognise.
                if (CalculationFormIsInUse(calculationFormId, t))
                {
                    var exception =
                        new ValidationException("CalculationForm is in use and cannot be delete, CalculationFormId=" +
                                                calculationFormId);
                    exception.ErrorCode = ErrorCodeSchemeInUse;
                    throw exception;
                }

                // The full form is read before any delete because it is the old state handed to
                // the audit log at the end. Read later, its rows would already be gone.
                var calculationFormCargo = GetCalculationSchemeWithListsForAuditLog(calculationFormId, t);

                // Dependent rows are removed first: extras, times, static, rounding and zone rows.
                // Corrected-scheme references in AnsattDato are set to null, and only then is the
                // form row itself deleted.
                DeleteCalculationExtrasWithSchemaNumberGiven(calculationFormId, t);
                DeleteCalculationTimesWithGivenSchemaNumber(calculationFormId, t);
                _beregningskjemaSqlDb.SetCorrectedSchemesInAnsattDatoToNull(calculationFormId, t);
                _beregningskjemaSqlDb.DeleteCalculationStatic(calculationFormId, t);
                _beregningskjemaSqlDb.DeleteCalculationRounding(calculationFormId, t);
                _beregningskjemaSqlDb.DeleteCalculationZone(calculationFormId, t);
                
                //slett selve beregningsskjemaet
                _beregningskjemaSqlDb.DeleteCalculationForm(calculationFormId, t);

                // The audit entry gets the old form and null as the new state, written inside the
                // same transaction t as the deletes.
                CalculationSchemeAuditLogHelper.SaveCalculationSchemeAuditLogChanges(calculationFormCargo, null, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // On any failure, including the in-use ValidationException, an owned transaction
                // is aborted and the exception rethrown unchanged.
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            // On success the method returns the constant -1, not a row count.
            Log.TraceExit(-1);
            return -1;
        }

        /// <summary>
        /// Returns true at the first reference found. The order is: the IsInUse flag on the loaded
        /// form, employees, calendars, holiday profiles, calendar cycles, holiday-shift calendars,
        /// then shift types. It returns false only when every check comes back empty.
        /// </summary>
        private bool CalculationFormIsInUse(int calculationFormId, ITransactionHelper t)
        {
            //We ignore dates here. It can be unchecked if the scheme is not used by anyone at all
            var beregningsskjemaMedRelasjoner = GetCalculationFormWithRelationsById(calculationFormId, t, true, null, 
                                                                                    null, null, null, null, null, null,
                                                                                    null, null, null, null, null, 
                                                                                    null, null, null);

            // A null IsInUse does not count as in use and falls through to the individual checks,
            // as does false.
            if (beregningsskjemaMedRelasjoner.IsInUse.HasValue)   
            if (beregningsskjemaMedRelasjoner.IsInUse.Value)
            {
                return true;
            }

            // The licence's Produksjon flag only chooses which calendar query runs; the employee
            // check is the same in both branches.
            var sikkerhetsservice = new SikkerhetService();
                var c = sikkerhetsservice.HentLisens(t);

                List<SchemeUsedByEmployeeCargo> employees = ListEmployeesUsedBySchemeId(calculationFormId, t);

                if (c.Produksjon)
                {
                        if (employees.Count > 0) { return true; }
                        if (_beregningskjemaSqlDb.ListCalendarsUsedByCalculationForm(calculationFormId, t).Count > 0) { return true; }
                }
                else
                {
                        if (employees.Count > 0) { return true; }
                        if (_beregningskjemaSqlDb.ListCalendarsUsedByCalculationFormNoProduction(calculationFormId, t).Count > 0) { return true; }
                }

                // The remaining checks run whatever the licence says.
                if (_beregningskjemaSqlDb.ListHolidayProfilesUsedByCalculationForm(calculationFormId, t).Count > 0){return true;}
                
                if (_beregningskjemaSqlDb.CheckIfCalculationFormUsedByCalenderCycles(calculationFormId, t)) { return true; }

                if (_beregningskjemaSqlDb.CheckIfCalculationFormUsedByCalenderHolydaysshift(calculationFormId, t)) { return true; }

                if (_beregningskjemaSqlDb.IsSchemaUsedByShiftType(calculationFormId, t)) { return true; }

            return false;
        }

        #endregion

        #region Lagre beregningsskjema bilag/tillegg

        /// <summary>
        /// Lagrer/oppdaterer informasjon om beregningsskjema bilag/tillegg.
        /// </summary>
        /// <param name="cargo"> Cargoobjektet med endringsdatat.</param>
        /// <returns> Id for det nya leggtil bilag/ tillegg.</returns>
        public int SaveCalculationExtras(CalculationExtrasCargo cargo)
        {
            // Null lets the inner overload own the transaction, so the extras row, its reduced
            // rows, the form-level rows and the recalculated forms commit or abort together.
            return SaveCalculationExtras(cargo, null);
        }
        internal int SaveCalculationExtras(CalculationExtrasCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { c, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            int resultat;
            try
            {
                //sjekk om det finnes noen endring med CalculationExtraNewName: kastes hvis det finnes,
                //IKKE lagre
                if(_beregningskjemaSqlDb.CheckIfCalculationExtrasNameExist(c.CalculationExtrasID, c.CalculationExtraNewName, t))
                {
                    // A name clash stops the save before any row is written; the message carries
                    // both the new name and the id.
                    throw new ConstraintException("Error: CalculationExtras name=" + c.CalculationExtraNewName + "  already exist. CalculationExtrasID=" + c.CalculationExtrasID + " not saved.");
                }
                // For a new row the new name also becomes CalculationExtraName. The id returned by
                // the insert is stamped onto every reduced row so they point at the new extras
                // row, and IsChanged is cleared on each.
                if (c.IsNew)
                {
                    c.CalculationExtraName = c.CalculationExtraNewName;
                    resultat= _beregningskjemaSqlDb.NewCalculationExtras(c, t);
                    foreach (CalculationExtraReducedCargo cer in c.ReducedList)
                    {
                        cer.CalculationExtrasID = resultat;
                        cer.IsChanged = false;
                    }
                }
                else
                {
                    //ta vare på/hente alle eksisterende ReducedList fra DB før endring,
                    HentReduserTilleggListe(c,t);
                    
                    //oppdater alle endringer i CalculationExtras tabellen
                    _beregningskjemaSqlDb.UpdateCalculationExtras(c, t);
                    // An existing row keeps its id, which becomes the return value and the id used
                    // to recalculate forms below.
                    resultat = c.CalculationExtrasID;
                }
                //oppdater alle endringer i CalculationExtra for Beregningsskjemaer som bruker denne CalculationExtra
                //og for CalculationExtraReduced som har CalculationExtrasID lik med id for CalculationExtra
                this.SaveCalculationExtraReduced(c.ReducedList, t);
                // These run after the extras row is saved, in this order, all inside t: reduced
                // rows, then renaming of the form-level rows held in ReduserTilleggListe, then a
                // rebuild of form-level rows from ReducedList, and finally recalculation of the
                // forms using the extra.
                UpdateCalculationExtraForCalculationForms(c,t);
                // Runs after the rename step and deletes all form-level reduced rows for this id
                // before reinserting, so the result depends only on the current ReducedList.
                UpdateReduceExtraForCalculationForms(c, t);

                //beregn beregningsskjema som bruker den nåværende CalculationExtra
                ReCreateCalculationFormsUsingExtra(resultat, t);
                
            }
            catch (Exception e)
            {
                // The log text carries the extras id; the transaction is aborted only if this call
                // owns it.
                Log.TraceCatch("En feil oppsto ved lagring  av CalculationExtras, CalculationExtrasID =" +
                               c.CalculationExtrasID, e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            Log.TraceExit(resultat);
            return resultat;
        }

        /// <summary>
        /// Rebuilds the reduced-extra rows for every form using this extra. All rows for its id are
        /// deleted, then one row is inserted per reduced category per form. Example: two categories
        /// in ReducedList and three forms give six inserted rows. An empty ReducedList or no forms
        /// leaves none.
        /// </summary>
        private void UpdateReduceExtraForCalculationForms(CalculationExtrasCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { c, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                //først slettes alle some finnes for denne CalculationExtrasIDen
                this._beregningskjemaSqlDb.DeleteReducedExtraByCalculationExtraId(c, t);

                //hent alle beregningsskjemaer som bruker denne CalculationExtra
                List<int> beregningsskjemaer = _beregningskjemaSqlDb.ListCalculationFormUsedByCalculationExtraId
                    (c.CalculationExtrasID, t);
                foreach (CalculationExtraReducedCargo reduserTillegg in c.ReducedList )
                {
                    foreach (int calcNr in beregningsskjemaer )
                    {
                        //opprett ny cargo for hvert av disse beregningsskjemaene og sett inn rader i reducedExtra tabellen
                        ReducedExtraCargo tilleggCargo = new ReducedExtraCargo
                                                             {
                                                                 BerTillNavn = c.CalculationExtraNewName,
                                                                 Reduksjonskategori = reduserTillegg.CategoryNr,
                                                                 SkjemaNr = calcNr
                                                             };
                        // Each row carries CalculationExtraNewName, so a renamed extra shows its
                        // new name on every form.
                        this._beregningskjemaSqlDb.NewReducedExtra(tilleggCargo, t);                       
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved oppdatering av CalculationExtra for CalculationForms", e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Renames the form-level rows in c.ReduserTilleggListe. Each row is deleted by its
        /// ReduserTilleggId, and a copy is collected with the same category and form but carrying
        /// CalculationExtraNewName. Then the forms are updated and the copies inserted.
        /// </summary>
        private void UpdateCalculationExtraForCalculationForms(CalculationExtrasCargo c, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { c, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Collects the replacement rows, keyed by the id of the row each one replaces, and
            // afterwards becomes c.ReduserTilleggListe.
            GeneriskIdOgCargoListe<long,ReducedExtraCargo> nyGenerisk = new GeneriskIdOgCargoListe<long,ReducedExtraCargo>();
            try
            {
                // A separate BeregningskjemaSqlDB instance is used here rather than
                // _beregningskjemaSqlDb; all its calls still go through t.
                BeregningskjemaSqlDB reskjema = new BeregningskjemaSqlDB();
                //først slettes alle raden som har endret tilhørighet av CalculationExtra
                //sjekk hvilke reduserTilleggListe som riktig er å slettes
                foreach (ReducedExtraCargo reduserTillegg in c.ReduserTilleggListe )
                {
                    ReducedExtraCargo newReducedExtraCargo = new ReducedExtraCargo()
                                                                 {
                                                                     Reduksjonskategori = reduserTillegg.Reduksjonskategori,
                                                                     BerTillNavn = c.CalculationExtraNewName,
                                                                     SkjemaNr = reduserTillegg.SkjemaNr
                                                                 };
                    nyGenerisk.Add(reduserTillegg.ReduserTilleggId, newReducedExtraCargo);
                    reskjema.DeleteReducedExtraOnId(reduserTillegg.ReduserTilleggId, t);
                }
                //erstatt reduserTilleggListe med den nye separert hvilke som skal slettes/
                c.ReduserTilleggListe.Clear();
                c.ReduserTilleggListe = nyGenerisk;

                // Form-level extras are updated with c after its list has been replaced, and only
                // then are the collected copies inserted.
                reskjema.UpdateCalculationExtraForCalculationForms(c, t);

                //oppdater ReducedListen med nye CalculationExtraNewName
                foreach (ReducedExtraCargo reCargo in c.ReduserTilleggListe.ListNye())
                {
                    // Only entries the list reports through ListNye are inserted here.
                    reskjema.NewReducedExtra(reCargo, t);
                }
                
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved oppdatering av CalculationExtra for CalculationForms", e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        #endregion
        #region Slett Bereningsskjema bilag/tillegg

        /// <summary>
        /// Sletter post i CalculationExtra tabellen
        /// </summary>
        /// <param name="calculationExtrasId"> Id for post som skal slettes</param>
        /// <returns>Antall berørte poster</returns>
        public int DeleteCalculationExtras(int calculationExtrasId)
        {
            // Null makes the inner overload own the transaction covering the in-use check and both
            // deletes.
            return DeleteCalculationExtras(calculationExtrasId, null);
        }

        /// <summary>
        /// Sletter post i CalculationExtra og tilhorende CalculationExtraReduced tabellene.
        /// </summary>
        /// <param name="calculationExtrasId"> Id for post som skal slettes</param>
        /// <param name="transaction">Transaksjonen det jobbes i.</param>
        /// <returns>Antall berørte poster</returns>
         internal static int DeleteCalculationExtras(int calculationExtrasId, ITransactionHelper transaction)
        {
            // Being static, this method uses fresh BeregningskjemaSqlDB instances rather than the
            // service's own field.
            Log.TraceEntry(new object[] { calculationExtrasId, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            int resultat;
            try
            {

                // A form still using the extra blocks the delete with ConstraintException, before
                // anything has been deleted.
                if(CheckIfCalculationExtrasIsInUse(calculationExtrasId, t)) 
                {
                    throw new ConstraintException("Error: CalculationExtras ID=" + calculationExtrasId + "  is in use and can not be removed.");
                }

                // Reduced rows for the extra are deleted before the extra itself. The returned
                // count comes only from the CalculationExtras delete.
                BeregningskjemaSqlDB beregSkjema = new BeregningskjemaSqlDB();
                
                //først sjekk om det finnes noen CalculationExtraReduced poster i DB:
                if(beregSkjema.CheckIfCalculationExtrasInCalculationExtraReduced(calculationExtrasId, t))
                {
                    //slett poster fra databasen
                    beregSkjema.DeleteCalculationExtraReducedByCalculationExtraId(calculationExtrasId,t);
                }
                //utfør selve slettingen i CalculationExtras tabellen
                resultat = beregSkjema.DeleteCalculationExtras(calculationExtrasId, t);
            
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av CalculationExtras, CalculationExtrasID =" +
                               calculationExtrasId, e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            Log.TraceExit(resultat);
            return resultat;
        }

        #endregion
        #region Save/Delete bilag/tillegg reduced

        /// <summary>
        /// Lagrer/ oppdaterer bilag/tillegg av beregning skjema på postnivå.
        /// </summary>
         /// <param name="cargoList">Generiskliste med de nye cargoer. 
         /// Alle skal ha ID lik den som de hører til som nå brukes til.</param>
        /// <param name="transaction">Trasksjonen som skjer i.</param>
        internal void SaveCalculationExtraReduced(GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> cargoList, ITransactionHelper transaction)
        {
            // The changed, new and deleted entries are taken from cargoList before any write, then
            // processed in that order: updates, inserts, deletes.
            Log.TraceEntry(new object[] { cargoList, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            var endredeCargoer = cargoList.ListEndrede();
            var nyeCargoer = cargoList.ListNye();
            var slettedeCargoer = cargoList.ListSlettede();
            try
            {
                //først oppdaterer alle allerede eksisterende endrede poster i databasen
                foreach (var calculationExtraReducedEndret in endredeCargoer)
                {
                    // Changed and deleted entries are read through Value, while new entries are
                    // passed as they are.
                    SaveCalculationExtraReduced(calculationExtraReducedEndret.Value, t);
                }
                //nå opprettes nye poster i databasen
                foreach (var calculationExtraReducedNy in nyeCargoer)
                {
                    // The static overload chooses insert or update from IsNew on each cargo.
                    SaveCalculationExtraReduced(calculationExtraReducedNy, t);
                }
                //nå slettes slettede poster i databasen
                foreach (var calculationExtraReducedSlettet in slettedeCargoer)
                {
                    // Deletion goes by the CalculationExtraReducedID held in each deleted entry's
                    // cargo.
                    DeleteCalculationExtraReduced(calculationExtraReducedSlettet.Value.CalculationExtraReducedID, t);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring av CalculationExtraReduced", e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
           
        }

        /// <summary>
        /// Lagrer/oppdaterer informasjon om beregningsskjema bilag/tillegg på postnivå.
        /// </summary>
        /// <param name="cargo"> Cargoobjektet med endringsdatat.</param>
        /// <param name="transaction">Trasksjonen som skjer i.</param>
        /// <returns> Id for det nye leggtil reduksjon for bilag/ tillegg.</returns>
        internal static int SaveCalculationExtraReduced(CalculationExtraReducedCargo cargo, ITransactionHelper transaction)
        {
            // Returns the id from the insert for a new cargo, or the cargo's existing
            // CalculationExtraReducedID after an update.
            Log.TraceEntry(new object[] { cargo, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            int resultat;
            try
            {
                var beregningsskjemaService = new BeregningskjemaSqlDB();
                if (cargo.IsNew)
                {
                    resultat = beregningsskjemaService.NewCalculationExtraReduced(cargo, t);
                }
                else
                {
                    beregningsskjemaService.UpdateCalculationExtraReduced(cargo, t);
                    resultat = cargo.CalculationExtraReducedID;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved lagring  av CalculationExtraReduced, CalculationExtraReducedID =" +
                               cargo.CalculationExtraReducedID, e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            Log.TraceExit(resultat);
            return resultat;
        }

        /// <summary>
        /// Sletter post i CalculationExtraReduced tabellen.
        /// </summary>
        /// <param name="calculationExtraReducedId"> Id for post som skal slettes</param>
        /// <returns>Antall berørte poster</returns>
        public int DeleteCalculationExtraReduced(int calculationExtraReducedId)
        {
            return DeleteCalculationExtraReduced(calculationExtraReducedId, null);
        }
        /// <summary>
        /// Sletter post i CalculationExtraReduced tabellen.
        /// </summary>
        /// <param name="calculationExtraReducedId"> Id for post som skal slettes</param>
        /// <param name="transaction">Transaksjonen det jobbes i.</param>
        /// <returns>Antall berørte poster</returns>
        internal static int DeleteCalculationExtraReduced(int calculationExtraReducedId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationExtraReducedId, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            int resultat;
            try
            {
                // Returns the count reported by the data layer's delete.
                resultat =
                    new BeregningskjemaSqlDB().DeleteCalculationExtraReduced(calculationExtraReducedId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved sletting  av CalculationExtraReduced, calculationExtraReducedId =" +
                               calculationExtraReducedId, e);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            Log.TraceExit(resultat);
            return resultat;
        }
        /// <summary>
        /// Sjekk om angitt CalculationExtras (bilag/tillegg) ID er i bruk, dvs om det finnes noen poster i
        /// CalculationForm tabellen som bruker det.
        /// </summary>
        /// <param name="calculationExtrasId">CalculationExtras_id som skal sjekkes</param>
        /// <param name="transaction">Transaksjonen det jobbes i.</param>
        /// <returns>true hvis angitt bilag/tillegg er i bruk, false ellers</returns>
        internal static bool CheckIfCalculationExtrasIsInUse(int calculationExtrasId, ITransactionHelper transaction)
        {
            // With no catch block, an exception passes straight to the caller without being logged
            // here; finally still finalizes the transaction when this call owns it.
            Log.TraceEntry(new object[] { calculationExtrasId, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            bool resultat;
            try
            {
                resultat = new BeregningskjemaSqlDB().CheckIfCalculationExtrasUsedByCalculationForm(calculationExtrasId, t);

            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
            Log.TraceExit(resultat);
            return resultat;
        }

        #endregion
       

        #region Endring tidsbrukergant

        /// <summary>
        /// Sjekker om endringen kan utføres.
        /// </summary>
        /// <param name="gantList">Sett med eksisterende gantid for konteksten.</param>
        /// <param name="gantCargo">Gant som skal endres.</param>
        /// <returns>True om endringen kan utføres, false om ikke.</returns>
        public bool AllowChangeonGantTimeList(RelationCargoList<CalculationGantTimeCargo> gantList,
            CalculationGantTimeCargo gantCargo)
        {
            // Returns false at the first entry that has the same BerTidsTyperNr and overlaps
            // gantCargo. Entries of other time types never block a change, and an empty gantList
            // allows it.
            foreach (CalculationGantTimeCargo originalGantCargo in gantList)
            {
                // The != check keeps gantCargo from being compared with itself when it is already
                // a member of gantList.
                if (originalGantCargo.TimeType.BerTidsTyperNr == gantCargo.TimeType.BerTidsTyperNr
                    && GantCargoesOverlapped(originalGantCargo, gantCargo) && (originalGantCargo != gantCargo) )
                {
                    return false;
                }
            }
            return true;
        }

        private bool GantCargoesOverlapped(CalculationGantTimeCargo originalGantCargo,
            CalculationGantTimeCargo newGantCargo) 
        {
            // The three tests cover a new start inside the original, a new end inside it, and a
            // new interval enclosing it. Example: original day 1 10:00 to 14:00 and new day 1
            // 06:00 to 10:00. Start 06:00 is before 10:00, end 10:00 is not after 10:00, and the
            // end does not reach 14:00, so all three are false and touching intervals pass.
            return
                NewGantStartOverlappedCurrentGant(originalGantCargo, newGantCargo) ||
                NewGantEndOverlappedCurrentGant(originalGantCargo, newGantCargo) ||
                NewGantOverflowCurrentGant(originalGantCargo, newGantCargo);
        }

        private bool NewGantOverflowCurrentGant(CalculationGantTimeCargo originalGantCargo, 
            CalculationGantTimeCargo newGantCargo)
        {
            // Each clock time is placed on its day by adding day minus one days, so day 1 keeps
            // the stored time and day 2 is one day later. An entry ending on day 2 at 02:00 thus
            // compares after one starting on day 1 at 22:00. Both bounds here are inclusive.
            if (newGantCargo.StartTime.AddDays((int)newGantCargo.StartDay -1) <= originalGantCargo.StartTime.AddDays((int)originalGantCargo.StartDay-1)
                && newGantCargo.EndTime.AddDays((int)newGantCargo.EndDay-1) >= originalGantCargo.EndTime.AddDays((int)originalGantCargo.EndDay-1) )
            {
                return true;
            }
            return false;
        }

        private bool NewGantStartOverlappedCurrentGant(CalculationGantTimeCargo originalGantCargo,
            CalculationGantTimeCargo newGantCargo)
        {
            // The new start must be at or after the original start and strictly before its end, so
            // a new entry starting exactly at the original end is not caught here.
            if (newGantCargo.StartTime.AddDays((int)newGantCargo.StartDay-1) >= originalGantCargo.StartTime.AddDays((int)originalGantCargo.StartDay-1)
                && newGantCargo.StartTime.AddDays((int)newGantCargo.StartDay-1) < originalGantCargo.EndTime.AddDays((int)originalGantCargo.EndDay-1))
            {
                return true;
            }
            return false;
        }

        private bool NewGantEndOverlappedCurrentGant(CalculationGantTimeCargo originalGantCargo,
            CalculationGantTimeCargo newGantCargo)
        {
            // The new end must be strictly after the original start and at or before its end, so a
            // new entry ending exactly at the original start is not caught here.
            if (newGantCargo.EndTime.AddDays((int)newGantCargo.EndDay-1) > originalGantCargo.StartTime.AddDays((int)originalGantCargo.StartDay-1)
                && newGantCargo.EndTime.AddDays((int)newGantCargo.EndDay-1) <= originalGantCargo.EndTime.AddDays((int)originalGantCargo.EndDay-1))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
