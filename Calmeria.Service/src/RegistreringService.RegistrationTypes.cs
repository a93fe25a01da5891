/*
 * Turns incoming registrations (web, terminal, external system and corrections) into saved
 * registration rows. Each handler first sets the registration time on the cargo as a full
 * date-time plus a time-of-day value on the WinTid base date. It then runs sequence validation and
 * RegistreringsProsessSteg1, lets OppmoeteService adjust attendance codes, saves through the
 * shared _registreringSqlDb, attaches job rows for FE/FD/FB types, and rolls the employee status
 * forward unless the type is CA or CB. RegistrationSequenceValidation resets the shared
 * _firstPartOfErrorMessage field. Helpers find schema numbers from calendars, check schemas and
 * resolve cost centers from company setup, and most calls pass the caller's transaction helper
 * along.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Jobb;
using Calmeria.Cargo.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Cargo.Felles;
using SupportLibrary.Helpers;
using Calmeria.Cargo.Registrering;

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {
        /// <summary>
        /// Used from UnitTests for testing this method
        /// </summary>
        public bool IsFeRegistrationOnSameTimeAsLastFeRegistration(DateTime stempDateTime, long employeeNr, long sequenceNumber)
        {
            // Passing null makes the private overload create its own transaction object and also
            // abort or finalize it.
            return IsFeRegistrationOnSameTimeAsLastFeRegistration(stempDateTime, employeeNr, sequenceNumber, null);
        }

        /// <summary>
        /// Transaction ownership depends on the argument. When transaction is null, t comes from
        /// GetTransactionObject and this method aborts it on failure and finalizes it afterwards.
        /// When a caller's transaction is passed, neither happens here, so commit or rollback stays
        /// with the caller.
        /// </summary>
        private static bool IsFeRegistrationOnSameTimeAsLastFeRegistration(DateTime stempDateTime, long employeeNr, long sequenceNumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(stempDateTime, employeeNr, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            bool hasChangeRegistration;
            try
            {
                RegistreringSqlDB db = new RegistreringSqlDB();
                hasChangeRegistration = db.IsThereChangeJobRegistrationOnSameTime(employeeNr, stempDateTime, sequenceNumber, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Only a transaction created here is aborted; an outer transaction is left to its
                // owner, and the bare throw keeps the original stack trace.
                if (transaction == null) { t.Abort(); }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                // Finalize runs on both paths, including after an abort.
                if (transaction == null) { t.FinalizeTransaction(); }
            }

            Log.TraceExit(hasChangeRegistration);
            return hasChangeRegistration;
        }

        /// <summary>
        /// Stop jobb registrert i kontekst angitt i cargo
        /// </summary>
        /// <param name="cargo">
        /// Inneholder bl.a. RegistrationJobId som er koblet til
        /// den oppgave som skal stoppes, samt informasjon om
        /// selve stopp-stemplingen som skal opprettes.
        /// </param>
        public void StopJob(RegistreringCargo cargo)
        {
            // The null transaction is passed unchanged to every service call made in StopJobg.
            StopJob(cargo, null);
        }

        internal void StopJob(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            var ansattService = new AnsattService();
            var js = new JobbService();
            IJobbRegistrering jobberegCargo = cargo;
            // long.MinValue in RegistrationJobId marks a multi-job registration, so each entry of
            // RegistrationJobs is stopped by its JobNr. An empty list stops nothing. Any other
            // value stops just that one job id.
            if (cargo.RegistrationJobId == long.MinValue)
            {
                jobberegCargo.RegistrationJobs.ForEach(rc =>
                                                       StopJobg(ansattService, js, jobberegCargo, rc.JobNr, transaction));
            }
            else
            {
                StopJobg(ansattService, js, cargo, cargo.RegistrationJobId, transaction);
            }
        }

        /// <summary>
        /// Stops one job of the registration: the employee's status on the job and the job's own
        /// status become Stoppet, unless the setting that prevents lowering a job status stops it.
        /// </summary>
        private void StopJobg(AnsattService ansattService, JobbService js, IJobbRegistrering registration, long jobNr, ITransactionHelper transaction)
        {
            var jobCargo = js.HentJobb(jobNr, transaction);
            // This check runs before either status is written, so the employee row and the job row
            // are touched only after it returns.
            PreventChangingOfJobStatusToLowerStatus((int)JobbStatusEnum.Stoppet, jobCargo, transaction);
            // The employee's link to the job is updated when it exists; otherwise a new link is
            // inserted already carrying status Stoppet.
            if (ansattService.GetEmployeeJobStateCargo(registration.PositionId, jobNr, transaction) != null)
                ansattService.UpdateEmpoyeeJobStatus(registration.PositionId, jobNr, JobbStatusEnum.Stoppet, transaction);
            else
                ansattService.SaveJobbEmployee(new JobEmployeeCargo(jobNr, registration.PositionId, (int)JobbStatusEnum.Stoppet), transaction);
            // The job's own status is written last, after the employee side.
            js.UpdateJobStatus(jobNr, JobbStatusEnum.Stoppet, transaction);
        }

        /// <summary>
        /// Handles an external system registration
        /// </summary>
        RegistreringCargo HandleEksternSystemRegistrering(RegistreringCargo cargo, ITransactionHelper t,
                                                          RegistreringTypeMediumEnum registreringsMedium,
                                                          bool leggTilInnRegistrering, InndataService isr,
                                                          OppmoeteService osrv, out DateTime tid)
        {
            // regTid keeps the full date and time, while tid keeps only the time of day on the
            // WinTid base date. For example, a registration at 14:37:09.500 gives tid = base date
            // + 14:37:09, because only hour, minute and second are added and fractions are
            // dropped.
            DateTime regTid = cargo.RegistrationDateAndTime;

            DateTime regTidForCargo = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            regTidForCargo = regTidForCargo.AddHours(regTid.Hour);
            regTidForCargo = regTidForCargo.AddMinutes(regTid.Minute);
            tid = regTidForCargo.AddSeconds(regTid.Second);

            // The processing step is given only the date part of the registration time.
            RegistreringsProsessSteg1(cargo, regTid.Date, registreringsMedium, t);
            // When requested, an automatic in-registration built from the same times is saved and
            // exported before the external registration itself.
            if (leggTilInnRegistrering)
            {
                RegistreringCargo rc = GetRcAutoInn(cargo, regTid, tid, registreringsMedium);
                _registreringSqlDb.LagreRegistrering(rc, t);
                isr.EksporterInndata(rc, EksportMediumTypeEnum.ASCII);
            }

            // ShRegistration, reached through this validation, throws RegistrationException when
            // the order is invalid. By then the optional auto in-registration above is already
            // written in the transaction.
            RegistrationSequenceValidation(cargo, t);

            // All date fields take regTid's date and all time fields take tid, so date-only and
            // time-only readers agree.
            cargo.Terminal = "XI";
            cargo.RegistrationDateAndTime = regTid;
            cargo.Dato = regTid.Date;
            cargo.Time = tid;
            cargo.RegistrationDate = regTid.Date;
            cargo.RegistrationTimeCountedAs = tid;
            cargo.DateCountedAs = regTid.Date;

            // The adjusted cargo returned by the attendance-code service replaces the local
            // reference, and that instance is the one saved, exported and returned.
            cargo = osrv.JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, RegistreringTypeMediumEnum.EksterntSystem, 0, t);
            _registreringSqlDb.LagreRegistrering(cargo, t);
            isr.EksporterInndata(cargo, EksportMediumTypeEnum.ASCII);

            // CA and CB never touch employee status. Other types overwrite it only when the
            // registration is not older than the stored status, with both compared in database
            // date-time format. For example, status at 08:00 and registration at 07:55 keeps the
            // old status, while a registration at 08:00 replaces it.
            if (cargo.RegistrationType != "CA" && cargo.RegistrationType != "CB")
            {
                // Data må lagres allerede nå for å kunne rullere i ekstra data og ansatt statusfelt
                AnsattStatusCargo newPsc = HentAnsattStatus(cargo.PositionId, t);
                var regTime = DataHelper.DateTime2dbDateTimeFormat(cargo.RegistrationDateAndTime);
                var ansattStatusTime = DataHelper.DateTime2dbDateTimeFormat(newPsc.DatoTid);
                if (regTime.CompareTo(ansattStatusTime) >= 0)
                {
                    newPsc = new AnsattStatusCargo(cargo.PositionId, 0, cargo.RegistrationType,
                                                   cargo.StempKode, cargo.RegistrationReturnDate,
                                                   cargo.RegistrationReturnTime, cargo.RegistrationDateAndTime);
                    LagreAnsattStatus(newPsc, t);
                }
            }

            return cargo;
        }

        /// <summary>
        /// A correction keeps the cargo's own date and time. It has no time normalization, sequence
        /// validation, attendance-code adjustment or export; only B1/B2 core-time rules are checked
        /// first.
        /// </summary>
        void HandleKorreksjon(RegistreringCargo cargo, ITransactionHelper t, EmployeePositionCargo pc, RegistreringTypeMediumEnum registreringsMedium)
        {
            if (cargo.RegistrationType == "B1" || cargo.RegistrationType == "B2")
            {
                ValiderReglerForKjernetidStempling(cargo, pc, cargo.RegistrationDateAndTime, t);
            }

            RegistreringsProsessSteg1(cargo, cargo.Dato, registreringsMedium, t);

            // The id returned by the save is needed to link job rows to this registration.
            long registrationId = _registreringSqlDb.LagreRegistrering(cargo, t);
            HandleJobRegistrationSaving(cargo, registrationId, t);

            if (cargo.RegistrationType != "CA" && cargo.RegistrationType != "CB")
            {
                // Data må lagres allerede nå for å kunne rullere i ekstra data og ansatt statusfelt
                AnsattStatusCargo newPsc = HentAnsattStatus(cargo.PositionId, t);
                var regTime = DataHelper.DateTime2dbDateTimeFormat(cargo.RegistrationDateAndTime);
                var ansattStatusTime = DataHelper.DateTime2dbDateTimeFormat(newPsc.DatoTid);
                if (regTime.CompareTo(ansattStatusTime) >= 0)
                {
                    newPsc = new AnsattStatusCargo(cargo.PositionId, 0, cargo.RegistrationType,
                                                   cargo.StempKode, cargo.RegistrationReturnDate,
                                                   cargo.RegistrationReturnTime, cargo.RegistrationDateAndTime);
                    LagreAnsattStatus(newPsc, t);
                }
            }
        }

        void HandleOnlineWebRegistration(RegistreringCargo cargo, ITransactionHelper t,
                                         EmployeePositionCargo pc, RegistreringTypeMediumEnum registreringsMedium,
                                         OppsettService os, bool leggTilInnRegistrering, out DateTime tid,
                                         InndataService isr, OppmoeteService osrv)
        {
            // Web and online registrations take the current time from TimeProvider, not the
            // cargo's time, adjusted by registration type and application setup.
            var now = TimeProvider.CurrentTime.Now();
            var tidSomSkalLagres = GetRegistrationTimeModifiedByRegistrationTypeAndApplicationSetup(cargo, now, t, os);
            DateTime regTidForCargo = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            regTidForCargo = regTidForCargo.AddHours(tidSomSkalLagres.Hour);
            regTidForCargo = regTidForCargo.AddMinutes(tidSomSkalLagres.Minute);
            tid = regTidForCargo.AddSeconds(tidSomSkalLagres.Second);

            if (cargo.RegistrationType == "B1" || cargo.RegistrationType == "B2")
            {
                ValiderReglerForKjernetidStempling(cargo, pc, tidSomSkalLagres, t);
            }

            RegistreringsProsessSteg1(cargo, tidSomSkalLagres.Date, registreringsMedium, t);
            if (leggTilInnRegistrering)
            {
                RegistreringCargo rc = GetRcAutoInn(cargo, tidSomSkalLagres, tid, registreringsMedium);
                _registreringSqlDb.LagreRegistrering(rc, t);
                isr.EksporterInndata(rc, EksportMediumTypeEnum.ASCII);
            }

            // Unlike the external path, the terminal value here depends on the registration
            // medium.
            cargo.Terminal = GetRegistrationConstant(registreringsMedium);
            cargo.RegistrationDateAndTime = tidSomSkalLagres;
            cargo.Dato = tidSomSkalLagres.Date;
            cargo.Time = tid;
            cargo.RegistrationDate = tidSomSkalLagres.Date;
            cargo.RegistrationTimeCountedAs = tid;
            cargo.DateCountedAs = tidSomSkalLagres.Date;

            // The attendance-code adjustment may return another cargo instance, and it replaces
            // the local reference before saving.
            cargo = osrv.JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, registreringsMedium, 0, t);
            long registrationId = _registreringSqlDb.LagreRegistrering(cargo, t);
            HandleJobRegistrationSaving(cargo, registrationId, t);

            isr.EksporterInndata(cargo, EksportMediumTypeEnum.ASCII);

            // Here status is written without comparing against the stored status time, unlike the
            // terminal, external and correction handlers.
            if (cargo.RegistrationType != "CA" && cargo.RegistrationType != "CB")
            {
                AnsattStatusCargo newPsc = new AnsattStatusCargo(cargo.PositionId, 0, cargo.RegistrationType,
                                                                 cargo.StempKode, cargo.RegistrationReturnDate,
                                                                 cargo.RegistrationReturnTime, cargo.RegistrationDateAndTime);
                LagreAnsattStatus(newPsc, t);
            }

            // Only a B1 with the change-job setting active gets an automatic change-job
            // registration. A RegistrationException while building or saving it is logged and
            // swallowed, so the main registration stays saved, while other exception types
            // propagate.
            if (cargo.RegistrationType == "B1" && GenerateChangeJobbRegistration(pc, t))
            {
                try
                {
                    var rgc = GetRcAutoChangeJobb(cargo, tidSomSkalLagres, tid, registreringsMedium, GetLastJobbNumber(cargo, pc, t));
                    HandleJobRegistrations(rgc, pc, t);
                    long rgcRegId = _registreringSqlDb.LagreRegistrering(rgc, t);
                    HandleJobRegistrationSaving(rgc, rgcRegId, t);
                }
                catch (RegistrationException e)
                {
                    Log.TraceCatch("Error generating automatic change job registration.", e);
                }
            }
        }

        static bool KalenderNrErAngitt(RegistreringCargo cargo)
        {
            // -1 marks "not given", so any calendar number of 0 or more counts as given.
            return cargo.KalenderNr > -1;
        }

        void UpdateSchemasOnAnsattDatoCreateIfNotExists(long positionId, DateTime dato, int skjemaNr, ITransactionHelper transaction)
        {
            // When no AnsattDato row exists for the position and date, a new one keyed by them is
            // built and saved.
            var ansattDatoCargo = HentAnsattDato(positionId, dato, transaction) ?? new AnsattDatoCargo
            {
                AnsattNr = positionId,
                Dato = dato
            };
            // All four schema fields (planned, calculation and both correction variants) get the
            // same number.
            ansattDatoCargo.MSkjema = skjemaNr;
            ansattDatoCargo.PSkjema = skjemaNr;
            ansattDatoCargo.KorrMskjema = skjemaNr;
            ansattDatoCargo.KorrPskjema = skjemaNr;
            LagreAnsattDato(ansattDatoCargo, transaction);
        }
        void UpdateDaysDeviationOrCreateIfDoesntExist(long positionId, DateTime date, int schemaNr, ComingFromTypeEnum comingFrom, ITransactionHelper transaction)
        {
            var tilordningService = new AnsattTilordningService();
            var avvikKalender = tilordningService.HentAvvikKalender(positionId, date, transaction);
            if (avvikKalender == null)
            {
                // A missing deviation is created with IsNew = true and both schema numbers set. An
                // existing one keeps its loaded IsNew value and only has its fields overwritten.
                avvikKalender = new AnsattAvvikKalenderCargo(positionId, date, schemaNr, schemaNr, comingFrom) { IsNew = true };
            }
            else
            {
                avvikKalender.MSkjemaNr = schemaNr;
                avvikKalender.PSkjemaNr = schemaNr;
                avvikKalender.ComingFrom = comingFrom;
            }
            tilordningService.SavePositionCalendarDeviation(avvikKalender, transaction);
        }

        /// <summary>
        /// Only confirms that the schema exists. A lookup exception and a null result both become
        /// RegistrationException with the NotValidSkjemaNr text, and the first keeps the original
        /// exception as inner.
        /// </summary>
        void FinnerBeregningSkjema(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            BeregningsskjemaCargo bc;
            try
            {
                var beregningsskjemaService = new BeregningskjemaService();
                bc = beregningsskjemaService.HentBeregningsskjema(cargo.SkjemaNr, transaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Beregningskjema med nr " + cargo.SkjemaNr + " finnes ikke", e);
                throw new RegistrationException(
                    GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotValidSkjemaNr), e);
            }
            if (bc == null)
            {
                var regException = new RegistrationException(
                    GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotValidSkjemaNr));
                Log.TraceCatch("Beregningskjema med nr " + cargo.SkjemaNr + " finnes ikke", regException);
                throw regException;
            }
        }

        static bool SkalBytteSkjema(RegistreringCargo cargo)
        {
            // Angitt skjemanr = -1 hvis ikke registrert
            return cargo.SkjemaNr > -1;
        }

        void ModifyRegistrationTimeInCargoForTerminal(RegistreringCargo cargo, OppsettService os, ITransactionHelper transaction)
        {
            // The terminal path starts from the time already on the cargo and applies the terminal
            // start-up setup to it before splitting it into date and time-of-day fields.
            var now = cargo.RegistrationDateAndTime;
            var timeForRegistration = GetRegistrationTimeModifiedByTerminalStartUpTime(cargo, now, transaction, os);
            DateTime timeForRegistrationDefaultValue = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            timeForRegistrationDefaultValue = timeForRegistrationDefaultValue.AddHours(timeForRegistration.Hour);
            timeForRegistrationDefaultValue = timeForRegistrationDefaultValue.AddMinutes(timeForRegistration.Minute);

            var tidSomSkalLagresPåCargo = timeForRegistrationDefaultValue.AddSeconds(timeForRegistration.Second);

            cargo.RegistrationDateAndTime = timeForRegistration;
            cargo.Dato = timeForRegistration.Date;
            cargo.Time = tidSomSkalLagresPåCargo;
            cargo.RegistrationDate = timeForRegistration.Date;
            cargo.RegistrationTimeCountedAs = tidSomSkalLagresPåCargo;
            cargo.DateCountedAs = timeForRegistration.Date;
        }

        void HandleTerminalRegistration(RegistreringCargo cargo, EmployeePositionCargo pc, RegistreringTypeMediumEnum registreringsMedium,
                                               OppmoeteService osrv, OppsettService os, bool enableAutoAddRegistrations, ITransactionHelper transaction)
        {
            // B3 (whole-day absence) gets its standard codes before the time is adjusted.
            if (FravaerHelDag(cargo))
            {
                // Hente inn standard kodene for fraværskoder
                SetRegistrationAbsenceHoleDayCodes(cargo, transaction);
            }

            ModifyRegistrationTimeInCargoForTerminal(cargo, os, transaction);

            // For FG and FE, quantity and defects move to the previous job registration before
            // sequence validation runs.
            if (cargo.RegistrationType == "FG" || cargo.RegistrationType == "FE")
            {
                MoveProductPropertiesToPreviousCargo(cargo, transaction);
            }

            // Validation runs after the time adjustment, so a collision shift of seconds applies
            // to the final terminal time.
            RegistrationSequenceValidation(cargo, transaction);

            #region Hvis det dreier seg om en B1/B2-stempling - utfør senary // 
            // Hvis B1-stempling skal evt. endret skjemanr / kalendarnr registreres
            if (B1EllerB2Stempling(cargo))
            {
                // Only B1 changes schemas. When both a calendar number and a schema number are
                // given, the schema-number write runs second and overwrites the calendar-derived
                // value on AnsattDato.
                if (B1Stempling(cargo))
                {
                    //  Kalenderdag registreres ved stempling B1 hvis KalenderNr er angitt
                    if (KalenderNrErAngitt(cargo))
                        UpdateSchemasOnAnsattDatoCreateIfNotExists(cargo.PositionId, cargo.Dato, HentSkjemaNummer(cargo, transaction), transaction);
                        
                    //  Nytt beregningsskjema registreres ved stempling inn B1 hvis SkjemaNr er angitt
                    if (SkalBytteSkjema(cargo))
                    {
                        // The schema must exist before it is written, so an invalid number throws
                        // before either table changes.
                        FinnerBeregningSkjema(cargo, transaction);
                        UpdateSchemasOnAnsattDatoCreateIfNotExists(cargo.PositionId, cargo.Dato, cargo.SkjemaNr, transaction);
                        UpdateDaysDeviationOrCreateIfDoesntExist(cargo.PositionId, cargo.Dato, cargo.SkjemaNr, ComingFromTypeEnum.Terminal, transaction);
                    }
                }
                // Core-time rules apply to both B1 and B2, after any schema change.
                ValiderReglerForKjernetidStempling(cargo, pc, cargo.RegistrationDateAndTime, transaction);
            }
            #endregion

            if (cargo.RegistrationType == "B4" || cargo.RegistrationType == "B5")
            {
                // B4 and B5 go through absence handling before the processing step.
                AbsenceRegistration(cargo, transaction);
            }

            RegistreringsProsessSteg1(cargo, cargo.RegistrationDateAndTime.Date, registreringsMedium, transaction);

            // KS first resolves its cost center, then adds an automatic in-registration when the
            // latest earlier registration shows the employee not stamped out.
            if (cargo.RegistrationType == "KS")
            {
                CostRegistration(cargo, transaction);

                // Generere inn ved kostnad
                if (GenerateInRegistrationWhenCost(cargo, transaction))
                {
                    GeneratetRcAutoInn(cargo, transaction, registreringsMedium);
                }
            }

            // Generere inn ved overtid
            if (cargo.RegistrationType == "B6")
            {
                // For B6 the automatic in-registration is saved, but unlike the KS and web paths
                // it is not exported.
                if (GenerateInRegistrationOvertime(cargo, transaction))
                {
                    RegistreringCargo rc = GetRcAutoInn(cargo, cargo.RegistrationDateAndTime, cargo.RegistrationTimeCountedAs, registreringsMedium);
                    _registreringSqlDb.LagreRegistrering(rc, transaction);
                }
            }

            cargo = osrv.JusterRegistreringerPgaBrukAvOppmoeteKoder(cargo, registreringsMedium, 0, transaction);

            long registrationId = _registreringSqlDb.LagreRegistrering(cargo, transaction);
            HandleJobRegistrationSaving(cargo, registrationId, transaction);

            // Same roll-forward rule as the external and correction paths: status changes only
            // when this registration is not older than the stored status.
            if (cargo.RegistrationType != "CA" && cargo.RegistrationType != "CB")
            {
                // Data må lagres allerede nå for å kunne rullere i ekstra data og ansatt statusfelt
                AnsattStatusCargo newPsc = HentAnsattStatus(cargo.PositionId, transaction);
                var regTime = DataHelper.DateTime2dbDateTimeFormat(cargo.RegistrationDateAndTime);
                var ansattStatusTime = DataHelper.DateTime2dbDateTimeFormat(newPsc.DatoTid);
                if (regTime.CompareTo(ansattStatusTime) >= 0)
                {
                    newPsc = new AnsattStatusCargo(cargo.PositionId, 0, cargo.RegistrationType,
                                                   cargo.StempKode, cargo.RegistrationReturnDate,
                                                   cargo.RegistrationReturnTime, cargo.RegistrationDateAndTime);
                    LagreAnsattStatus(newPsc, transaction);
                }
            }

            // Ev. Jobberegistrering
            bool isBlaastempling = B1EllerFravaerInn(cargo.RegistrationType);
            if (enableAutoAddRegistrations && isBlaastempling && GenerateChangeJobbRegistration(pc, transaction))
            {
                RegistreringCargo rgc = null;
                try
                {
                    rgc = GetRcAutoChangeJobb(cargo, cargo.RegistrationDateAndTime, cargo.RegistrationTimeCountedAs, registreringsMedium, GetLastJobbNumber(cargo, pc, transaction));
                }
                catch (Exception rex)
                {
                    Log.TraceCatch("Error generating automatic change job registration.", rex);
                }
                if (rgc != null)
                {
                    long autoStempleJobbRegId = _registreringSqlDb.LagreRegistrering(rgc, transaction);
                    HandleJobRegistrationSaving(rgc, autoStempleJobbRegId, transaction);
                }
            }
        }

        /// <summary>
        /// Lagrer FE/FD/FB.
        /// </summary>
        void HandleJobRegistrationSaving(RegistreringCargo cargo, long registrationId, ITransactionHelper transaction)
        {
            // Only FE, FD and FB registrations carry job rows; every other type returns at once.
            if (cargo.RegistrationType != "FE" && cargo.RegistrationType != "FD" && cargo.RegistrationType != "FB")
            {
                return;
            }

            // For a multi-job registration every job item gets the new registration id. A new
            // cargo inserts all items, while an existing one updates them one by one.
            if (cargo.RegistrationJobId == long.MinValue)
            {
                // Multiple jobs
                IJobbRegistrering jobRegistering = cargo;
                foreach (var jobItem in jobRegistering.RegistrationJobs)
                {
                    jobItem.RegistrationId = registrationId;
                }
                if (cargo.IsNew)
                {
                    _registreringSqlDb.AddNewRegistrationJobs(jobRegistering.RegistrationJobs, transaction);
                }
                else
                {
                    foreach (var jobItem in jobRegistering.RegistrationJobs)
                    {
                        _registreringSqlDb.UpdateRegistrationJob(jobItem, transaction);
                    }
                }
                return;
            }

            // Single job
            List<RegistrationJobCargo> jobItems = new List<RegistrationJobCargo>();
            // A single job is described by the cargo's own job id, quantity and defects.
            var singleJobItem = new RegistrationJobCargo
            {
                RegistrationId = registrationId,
                JobNr = cargo.RegistrationJobId,
                ItemsSucceeded = cargo.RegistrationQuantity,
                ItemsFailed = cargo.RegistrationDefects
            };

            if (cargo.IsNew)
            {
                jobItems.Add(singleJobItem);
                _registreringSqlDb.AddNewRegistrationJobs(jobItems, transaction);
            }
            else
            {
                // RegistrationId of this object is already set
                _registreringSqlDb.UpdateRegistrationJob(singleJobItem, transaction);
            }
        }

        void MoveProductPropertiesToPreviousCargo(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // Nothing moves unless quantity or defects is positive. A missing earlier job
            // registration throws WinTidApplicationException before any change is made.
            if (cargo.RegistrationQuantity > 0 || cargo.RegistrationDefects > 0)
            {
                // This looks up the employee's job registration before this one, by time and
                // sequence number.
                RegistreringCargo lastJobberModified = GetLastJobRegisteredForEmployee(cargo.PositionId, cargo.RegistrationDateAndTime, cargo.Sekvensnummer, transaction);

                if (lastJobberModified == null)
                {
                    throw new WinTidApplicationException("Previous job registration cargo not found");
                }

                // Copy the values
                lastJobberModified.RegistrationQuantity = cargo.RegistrationQuantity;
                // SetDefaultsForProductPropertiesInNewCargo
                cargo.RegistrationQuantity = Double.MinValue;
                // Each value is copied to the earlier registration, and Double.MinValue is then
                // written on the current cargo as its unset marker. The earlier registration is
                // saved at once; the current one is saved later by the caller.
                lastJobberModified.RegistrationDefects = cargo.RegistrationDefects;
                // SetDefaultsForProductPropertiesInNewCargo
                cargo.RegistrationDefects = Double.MinValue;
                // Save
                _registreringSqlDb.LagreRegistrering(lastJobberModified, transaction);
            }
        }

        static bool B1EllerFravaerInn(string stemplingstype)
        {
            // B4 counts together with B1 as a stamping-in for automatic change-job registrations.
            return stemplingstype == "B1" || stemplingstype == "B4";
        }

        static bool B1EllerB2Stempling(RegistreringCargo cargo)
        {
            return cargo.RegistrationType == "B1" || cargo.RegistrationType == "B2";
        }

        static bool FravaerHelDag(RegistreringCargo cargo)
        {
            return cargo.RegistrationType == "B3";
        }

        static bool B1Stempling(RegistreringCargo cargo)
        {
            return cargo.RegistrationType == "B1";
        }

        /// <summary>
        /// Finds the schema number from the cargo's calendar for the registration date. A lookup
        /// failure, an empty list and no entry at or before the registration time each throw
        /// RegistrationException with the NotValidKalenderNr text.
        /// </summary>
        int HentSkjemaNummer(RegistreringCargo cargo, ITransactionHelper t)
        {
            KalenderService ks = new KalenderService();

            List<KalenderDataCargo> listOfKalenderCargoes;

            try
            {
                // Start and end date are both the registration date, so only that day's calendar
                // data is listed.
                listOfKalenderCargoes = ks.ListKalenderData(cargo.KalenderNr, cargo.Dato.Year, cargo.Dato, cargo.Dato, t);
            }
            catch (Exception e)
            {
                var res = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotValidKalenderNr), e);
                Log.TraceCatch("Skjema finnes ikke for angitt kalender " + cargo.KalenderNr, res);
                throw res;
            }
            if (listOfKalenderCargoes.Count == 0)
            {
                var res = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotValidKalenderNr));
                Log.TraceCatch("Skjema finnes ikke for anngitt kalender " + cargo.KalenderNr, res);
                throw res;
            }
            // Matching uses only the time of day from cargo.Time.
            int skjemaNr = GetSkjemaNrFraKalender(listOfKalenderCargoes, cargo.Time);
            if (skjemaNr == Int32.MinValue)
            {
                var res = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotValidKalenderNr));
                Log.TraceCatch("Skjema finnes ikke for angitt kalender " + cargo.KalenderNr, res);
                throw res;
            }
            return skjemaNr;
        }

        /// <summary>
        /// Finner skjemanr fra kalenderen, basert på stemplingstidspunktet
        /// </summary>
        public int GetSkjemaNrFraKalender(List<KalenderDataCargo> listOfKalenderCargoes, DateTime registrertTid)
        {
            // Picks the entry with the latest time of day at or before the registration time.
            // Distances are calendar time minus registration time, so they are zero or negative,
            // and the largest wins. For example, entries 06:00 (schema 3) and 14:00 (schema 5)
            // with a 15:30 registration give -9:30 and -1:30, so schema 5 is chosen. At 05:00
            // nothing qualifies and Int32.MinValue is returned.
            int funnetSkjemaNr = Int32.MinValue;
            // Both times are moved to one day, so any real difference is above -24 hours and the
            // first qualifying entry always replaces this start value.
            var distanseFraForrigeTid = new TimeSpan(0, -24, 0, 0); // Initialiserer med distanse større enn mulig
            KalenderDataCargo lastKalenderDataBeforeRegTime = null;

            foreach (var cargo in listOfKalenderCargoes)
            {
                if (TidFormat(cargo.KalenderDataTid).CompareTo(TidFormat(registrertTid)) <= 0)
                {
                    TimeSpan distanseFraKalenderData = GetDifferanse(TidFormat(cargo.KalenderDataTid), TidFormat(registrertTid));

                    // The strict comparison means that among entries with the same time the
                    // earliest in the list is kept.
                    if (distanseFraForrigeTid < distanseFraKalenderData)
                    {
                        distanseFraForrigeTid = distanseFraKalenderData;
                        lastKalenderDataBeforeRegTime = cargo;
                    }
                }
            }
            if (lastKalenderDataBeforeRegTime != null)
            {
                funnetSkjemaNr = lastKalenderDataBeforeRegTime.MSkjemaNr;
            }
            return funnetSkjemaNr;
        }

        static TimeSpan GetDifferanse(DateTime kalendertid, DateTime stemplingstid)
        {
            return kalendertid - stemplingstid;
        }

        static DateTime TidFormat(DateTime time)
        {
            // The date is fixed to one day so that comparisons and differences depend only on
            // hour, minute and second.
            return new DateTime(2000, 1, 1, time.Hour, time.Minute, time.Second);
        }

        /// <summary>
        /// This method should update the status - typically when the rest of the transaction FAILS. So it runs in its own transaction
        /// </summary>
        /// <param name="status">New status</param>
        /// <param name="sequenceNumber">Identifai the indata item to update</param>
        /// <param name="readOk">Was the read ok</param>
        [Calmeria.Cargo.Felles.GuidelineBreach(Calmeria.Cargo.Felles.GuidelineBreachEnum.TransactionNotPassed, "This method should update the status - typically when the rest of the transaction FAILS. So it runs in its own transaction")]
        static void UpdateIndataStatusAndReadOk(int status, int readOk, long sequenceNumber)
        {
            // No transaction is passed, so this status update is not tied to the caller's
            // transaction and stays in place when that transaction rolls back.
            var isrv = new InndataService();
            var inndata = isrv.GetInDataCargo(sequenceNumber);
            inndata.Status = status;
            inndata.ReadOk = readOk;
            isrv.UpdateInData(inndata);
        }

        void RegistrationSequenceValidation(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // The field is cleared on each call so that a message from an earlier registration
            // cannot carry over.
            _firstPartOfErrorMessage = string.Empty; // Kan settes i en av de 'undersubrutinene'
            var lastRegistrationD = HentSisteGjeldendeRegistrationIForholdTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);

            // Hvis dateTime er det samme skal det legges til 1 sek
            if (lastRegistrationD != null)
            {
                // A collision means the last registration's time with its seconds removed equals
                // the new time. The new time then becomes one second after the last one. For
                // example, last at 08:15:20 and new at 08:15:00 gives 08:15:21, with every date
                // and time field updated to match.
                if (lastRegistrationD.RegistrationDateAndTime.AddSeconds(-lastRegistrationD.RegistrationDateAndTime.Second) == cargo.RegistrationDateAndTime)
                {
                    cargo.RegistrationDateAndTime = cargo.RegistrationDateAndTime.AddSeconds(lastRegistrationD.RegistrationDateAndTime.Second + 1);
                    cargo.RegistrationDate = cargo.RegistrationDateAndTime.Date;
                    cargo.Dato = cargo.RegistrationDateAndTime.Date;
                    cargo.Time = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Add(cargo.RegistrationDateAndTime.TimeOfDay);
                    cargo.RegistrationTimeCountedAs = cargo.Time;
                    cargo.DateCountedAs = cargo.Dato;
                }
            }

            // F-types (FD, FB, FE, FG, FH, FC, FA) generate their in-registration and skip order
            // checks, and so does KS. A B6 whose overtime code is an attendance code also skips
            // them.
            bool needToGenerateRegistration = JobbRegistrationGenerateInRegistration(cargo, transaction);
            if (!needToGenerateRegistration && cargo.RegistrationType != "KS")
            {
                if (cargo.RegistrationType == "B6" && IsOTkodeOppmoteKode(cargo.RegistrationOvertimeCode, transaction))
                {
                    // Is OverTimeCode an "Oppmote-kode"
                    // If it is, use gyldig sekvensnummer, do not throw exception
                }
                else
                {
                    // SH only copies the stamp code from the last registration, and without a last
                    // registration nothing is checked.
                    if (cargo.RegistrationType == "SH")
                    {
                        if (lastRegistrationD != null)
                        {
                            ShRegistration(lastRegistrationD, cargo);
                        }
                    }
                    else
                    {
                        if (lastRegistrationD != null)
                        {
                            RegistrationSequenceValidation(cargo, lastRegistrationD, transaction);
                            // After a valid order check, a last registration that was added
                            // automatically because of a forgotten out-registration and never
                            // edited (StempVersjon 0) sets the message prefix.
                            if (IsRegistationB2AutoAndNotChanged(lastRegistrationD))
                            {
                                _firstPartOfErrorMessage = Calmeria.Resources.WinTid.ForgottenOutRegistration;
                            }
                        }
                    }
                }
            }
        }

        static bool IsRegistationB2AutoAndNotChanged(RegistreringCargo lastRegistration)
        {
            return lastRegistration.Flagg == RegistreringsFlaggEnum.InnlagtUtPgaGlemtUtRegistrering.GetHashCode() &&
                                         lastRegistration.StempVersjon == 0;
        }

        /// <summary>
        /// Sjekker om det trigges inn avhengihets personregistrering med B1 eller KS
        /// </summary>
        bool JobbRegistrationGenerateInRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // Each listed job type triggers GenerateInRegistration and returns true; every other
            // type returns false without side effects.
            bool needToGenerateRegistration = false;
            switch (cargo.RegistrationType)
            {
                case "FD":
                case "FB":
                case "FE":
                case "FG":
                case "FH":
                case "FC":
                case "FA":
                    {
                        needToGenerateRegistration = true;
                        GenerateInRegistration(cargo, transaction);
                        break;
                    }
            }
            return needToGenerateRegistration;
        }

        public void ShRegistration(RegistreringCargo lastRegistration, RegistreringCargo cargo)
        {
            // SH is allowed only when the last registration has stamp code 1, which is then
            // copied. Any other code throws RegistrationException with the NotInWhenShRegistration
            // text.
            if (lastRegistration.StempKode == 1)
            {
                cargo.StempKode = 1;
            }
            else
            {
                throw new RegistrationException(
                    GetRegistrationOrderValidationFailureReasonText(
                        RegistrationOrderValidationFailureReasonEnum.NotInWhenShRegistration));
            }
        }
        void GeneratetRcAutoInn(RegistreringCargo cargo, ITransactionHelper t, RegistreringTypeMediumEnum registreringsMedium)
        {
            // The automatic in-registration uses the counted-as time, not the raw time field.
            RegistreringCargo rc = GetRcAutoInn(cargo, cargo.RegistrationDateAndTime, cargo.RegistrationTimeCountedAs, registreringsMedium);
            _registreringSqlDb.LagreRegistrering(rc, t);
        }

        public void CostRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            var ks = new KostnadsstedService();
            // Preparer
            int kstedOppsettId = GetKstedOppsettId(cargo.PositionId, ks, transaction);
            if (kstedOppsettId != Int32.MinValue)
            {
                // Find kosstedsgroup no. 
                List<string> kstedGruppNrListe = GetKstedNivaaList(cargo);

                long? costId = ks.GetCostCenterLookupCargo(transaction).LookupCostCenterIdBySetupIdAndCostCenterLevels(kstedOppsettId, kstedGruppNrListe);

                if (costId != null)
                {
                    cargo.RegistrationCostCenterId = (long)costId;
                }
                else
                {
                    throw new RegistrationException(Calmeria.Resources.WinTid.ErrorMessageCouldNotFindCost);
                }
            }
        }

        public bool GenerateInRegistrationWhenCost(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // Hvis nodvendig, sett opp ny registrering vha IN og ev. OT. Velg registrering rett foer.
            bool generateInForKostnad = false;
            // Both checks use the latest registration before this one and are independent. Stamp
            // code 0 (not yet out) asks for an in-registration, and a B4/B5 last registration
            // decides the overtime code.
            RegistreringCargo last = HentSisteGjeldendeRegistrationIForholdTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
            if (last != null)
            {
                if (last.StempKode == 0) // Ikke stemplet ut enda, sett opp inn
                {
                    generateInForKostnad = true;
                }
                if (last.RegistrationType == "B5" || last.RegistrationType == "B4")
                {
                    if (IsOTkodeOppmoteKode(last.RegistrationOvertimeCode, transaction))
                    {
                        // An attendance-type overtime code is carried over from the absence; any
                        // other code is replaced by -1.
                        cargo.RegistrationOvertimeCode = last.RegistrationOvertimeCode;
                    }
                    else
                    {
                        cargo.RegistrationOvertimeCode = -1;
                    }
                }
            }
            return generateInForKostnad;
        }

        public int GetKstedOppsettId(long positionId, KostnadsstedService kostnadsstedService, ITransactionHelper transaction)
        {
            // The setup is found by going from the employee position to its company and then to
            // the company's KstedOppsettNr.
            var positionService = new EmployeeService();
            var pc = positionService.GetEmployeePositionCargo(positionId, transaction);
            var companyService = new FirmaService();
            return companyService.HentFirma(pc.CompanyId, transaction).KstedOppsettNr;
        }
    }
}
