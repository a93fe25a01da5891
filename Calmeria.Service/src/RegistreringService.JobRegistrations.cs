/*
 * Processes an employee's job registrations, which start, switch or end jobs, and their variable
 * supplement registrations, and also saves registrations in batches. HandleJobRegistrations
 * dispatches on the registration type: FB goes to AvsluttJobb, FD and FE go to ByttJobb, and CA
 * and CB go to the supplement methods. JobbService changes the job statuses, and system values
 * read through _grunndataService decide whether stopped or finished jobs may be re-entered and
 * whether a status may be lowered. Each job touched gets an employee-date-job row through
 * GetansattJobbCreateIfNotExists, which also creates the employee's day row when the day has none.
 * Methods that take an optional transaction get one from DataHelper when given null, and then
 * finalize it themselves.
 */
#region

using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Registrering;

#endregion

namespace Calmeria.Service
{
    public partial class RegistreringService : AbstractService
    {
        /// <summary>
        /// Ends the job named by the employee's previous registration, which must be FE or FG. A
        /// RegistrationJobId of long.MinValue on that registration means the current cargo carries
        /// a list of jobs in RegistrationJobs. A RegistrationJobId of 0 means no job number is set
        /// yet, and one is resolved or created first.
        /// </summary>
        internal void AvsluttJobb(RegistreringCargo cargo, EmployeePositionCargo positionCargo,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, positionCargo, transaction);
            // With a null transaction a new one is obtained and finalized in the finally block
            // below. A transaction passed in by the caller stays open for the caller.
            var t = DataHelper.GetTransactionObject(transaction);
            // The rights check applies only when the position lacks CanFinishJob. It throws only
            // when the ansatt_melde_ferdig system value parses to Ja, so a missing or unparsable
            // value lets the call through.
            if (!positionCargo.CanFinishJob && Enum.TryParse(_grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ansatt_melde_ferdig, t), out wtSystemSvar svar) && svar == wtSystemSvar.Ja)
            {
                throw new RegistrationException("No rights to end job for this employee");
            }
            try
            {
                JobbService js = new JobbService();
                // Finds the employee's last job registration relative to this registration's time
                // and sequence number. The job to end is taken from that registration, not from
                // this cargo.
                RegistreringCargo previousRegistrationCargo = GetLastJobRegisteredForEmployee(cargo.PositionId,
                    cargo.RegistrationDateAndTime, cargo.Sekvensnummer, t);
                if (previousRegistrationCargo == null)
                {
                    throw new WinTidApplicationException("Previous job registration cargo not found");
                }
                // Only a previous FE (change job) or FG (change and end job) registration has a
                // job that can be ended here. Any other type throws.
                if (previousRegistrationCargo.RegistrationType != "FE"
                    && previousRegistrationCargo.RegistrationType != "FG")
                {
                    throw new WinTidApplicationException(
                        $"Previous job registration cargo not change job (FE) or change and end previous job (FG) but : {previousRegistrationCargo.RegistrationType}");
                }
                // Change and end job i rc registrering som skal endre status på mange jobb
                var jobbRegistrering = (IJobbRegistrering) cargo;
                JobbCargo jobCargo = null;
                // For the multi-job case, the loop walks this cargo's job list, not the previous
                // registration's. For each job it runs the reset check first and then finishes the
                // job, so a rejected job throws before its status is written.
                if (previousRegistrationCargo.RegistrationJobId == long.MinValue)
                {
                    foreach (var rc in jobbRegistrering.RegistrationJobs)
                    {
                        jobCargo = js.HentJobb(rc.JobNr, t);
                        PreventChangingOfJobStatusToLowerStatus(jobbRegistrering.JobStatus, jobCargo, t);
                        HandleRegistrationJobStatusForFinishingJob(cargo, jobCargo, t);
                    }
                }
                else
                {
                    if (previousRegistrationCargo.RegistrationJobId == 0)
                    {
                        // Resolves the previous registration's job number and writes it back onto
                        // that cargo. It passes false here, where ByttJobb passes true.
                        previousRegistrationCargo.RegistrationJobId = js.GetJobNrOrCreateJobByPFields(
                            previousRegistrationCargo, false, t);
                    }
                    jobCargo = js.HentJobb(previousRegistrationCargo.RegistrationJobId, t);
                    // In every allowed case the employee's own status on the job becomes
                    // Ferdig before IsJobEndedForAllEmployees is asked, so that the check
                    // sees this employee as done. A planned job is always closed outright. Statuses
                    // that have no case here fall through with no change.
                    switch ((JobbStatusEnum) jobCargo.Status)
                    {
                        case JobbStatusEnum.Planlagt:
                            AddAnsattDatoJobb(previousRegistrationCargo, t);
                            RegisterEmployeeJobStatus(previousRegistrationCargo.PositionId,
                                previousRegistrationCargo.RegistrationJobId, JobbStatusEnum.Ferdig, t);
                            js.FinishJob(jobCargo.Nr, JobbStatusEnum.TotaltFerdige, cargo.RegistrationDateAndTime, t);
                            break;
                        case JobbStatusEnum.Arbeid:
                        case JobbStatusEnum.Stoppet:
                            AddAnsattDatoJobb(previousRegistrationCargo, t);
                            RegisterEmployeeJobStatus(previousRegistrationCargo.PositionId,
                                previousRegistrationCargo.RegistrationJobId, JobbStatusEnum.Ferdig, t);
                            // Example: two employees work on the job and the other one is still
                            // Arbeid, so this returns false and the job becomes Ferdig. When this
                            // employee is the last one, it returns true and the job becomes
                            // TotaltFerdige.
                            bool isJobEndedForAllEmployees =
                                js.IsJobEndedForAllEmployees(previousRegistrationCargo.RegistrationJobId, t);
                            js.FinishJob(jobCargo.Nr,
                                isJobEndedForAllEmployees ? JobbStatusEnum.TotaltFerdige : JobbStatusEnum.Ferdig,
                                cargo.RegistrationDateAndTime, t);
                            break;
                        // This case has the same body as Arbeid and Stoppet, so a job already
                        // marked Ferdig can still move on to TotaltFerdige once every employee is
                        // done.
                        case JobbStatusEnum.Ferdig:
                            AddAnsattDatoJobb(previousRegistrationCargo, t);
                            RegisterEmployeeJobStatus(previousRegistrationCargo.PositionId,
                                previousRegistrationCargo.RegistrationJobId, JobbStatusEnum.Ferdig, t);
                            isJobEndedForAllEmployees =
                                js.IsJobEndedForAllEmployees(previousRegistrationCargo.RegistrationJobId, t);
                            js.FinishJob(jobCargo.Nr,
                                isJobEndedForAllEmployees ? JobbStatusEnum.TotaltFerdige : JobbStatusEnum.Ferdig,
                                cargo.RegistrationDateAndTime, t);
                            break;
                        // Jobs that are totally finished or discontinued cannot be ended again,
                        // and the status appears in the message.
                        case JobbStatusEnum.TotaltFerdige:
                        case JobbStatusEnum.Utgaatt:
                            throw new RegistrationException(string.Format("Not allowed to end job with status  {0}",
                                (JobbStatusEnum) jobCargo.Status));
                    }
                }
            }
            finally
            {
                // Only a transaction created in this method is finalized here. No Abort is issued
                // on failure in this method.
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Runs the job switch in a transaction of its own.
        /// </summary>
        public void ByttJobb(RegistreringCargo cargo)
        {
            ByttJobb(cargo, null);
        }

        /// <summary>
        /// Starts or switches the employee onto the job or jobs of this registration. In the
        /// single-job branch a RegistrationJobId of 0 is resolved or created with the flag true and
        /// stored back on the cargo before the job is fetched. In both branches the reset check
        /// runs before the status is handled, so a rejected reset throws before anything is
        /// written.
        /// </summary>
        internal void ByttJobb(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                JobbService js = new JobbService();

                var jobbRegistrering = (IJobbRegistrering) cargo;
                if (cargo.RegistrationJobId == long.MinValue)
                {
                    foreach (var rc in jobbRegistrering.RegistrationJobs)
                    {
                        JobbCargo jobCargo = js.HentJobb(rc.JobNr, t);
                        PreventChangingOfJobStatusToLowerStatus(jobbRegistrering.JobStatus, jobCargo, t);
                        HandleRegistrationJobStatus(cargo, jobCargo, t);
                    }
                }
                else
                {
                    if (cargo.RegistrationJobId == 0)
                    {
                        cargo.RegistrationJobId = js.GetJobNrOrCreateJobByPFields(cargo, true, t);
                    }

                    JobbCargo jobCargo = js.HentJobb(cargo.RegistrationJobId, t);
                    cargo.LeggTilPelter(jobCargo);
                    PreventChangingOfJobStatusToLowerStatus(jobbRegistrering.JobStatus, jobCargo, t);
                    HandleRegistrationJobStatus(cargo, jobCargo, t);
                }
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(cargo);
        }

        /// <summary>
        /// Applies a job registration according to the job's current status. Statuses without a
        /// case, and Stoppet after a successful resume, leave the method with no further action.
        /// </summary>
        private void HandleRegistrationJobStatus(RegistreringCargo cargo, JobbCargo jobCargo, ITransactionHelper t)
        {
            JobbService js = new JobbService();
            switch ((JobbStatusEnum) jobCargo.Status)
            {
                case JobbStatusEnum.Planlagt:
                    // A start date counts as unset when it equals DateTime.MinValue or the WinTid
                    // minimum date. In that case the registration time becomes the start date
                    // together with the status Arbeid. Otherwise only the status changes, so the
                    // first start date is kept.
                    if (jobCargo.Startet == DateTime.MinValue ||
                        jobCargo.Startet == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        js.UpdateJobStartDateAndStatus(jobCargo.Nr, (int) JobbStatusEnum.Arbeid,
                            cargo.RegistrationDateAndTime, t);
                    }
                    else
                    {
                        js.UpdateJobStatus(jobCargo.Nr, JobbStatusEnum.Arbeid, t);
                    }

                    AddAnsattDatoJobb(cargo, t);
                    RegisterEmployeeJobStatus(cargo.PositionId, jobCargo.Nr, JobbStatusEnum.Arbeid, t);
                    return;
                case JobbStatusEnum.Arbeid:
                    AddAnsattDatoJobb(cargo, t);
                    RegisterEmployeeJobStatus(cargo.PositionId, jobCargo.Nr, JobbStatusEnum.Arbeid, t);
                    return;
                case JobbStatusEnum.Stoppet:
                    // Resuming a stopped job needs the jobb_reg_stoppet system value to be 1. A
                    // null value refuses the change, and a value that is not numeric makes
                    // int.Parse throw a FormatException.
                    var stopEndring =
                        _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.jobb_reg_stoppet, t);
                    if (stopEndring != null && int.Parse(stopEndring) == 1)
                    {
                        js.UpdateJobStatus(jobCargo.Nr, JobbStatusEnum.Arbeid, t);
                        AddAnsattDatoJobb(cargo, t);
                        RegisterEmployeeJobStatus(cargo.PositionId, jobCargo.Nr, JobbStatusEnum.Arbeid, t);
                    }
                    else
                    {
                        RegistrationException registrationException = new RegistrationException("Changing a job of stopped status is not allowed")
                        {
                            ResourceName = "WinTid_Generell_ChangingJobOfStoppedNotAllowed"
                        };
                        throw registrationException;
                    }
                    break;
                // Continue job of finished status
                case JobbStatusEnum.Ferdig:
                    // When jobb_reg_ferdig is 1, only the employee-date-job row is ensured. The
                    // job status and the employee's job status stay as they are.
                    string strReStart = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.jobb_reg_ferdig, t);
                    if (strReStart != null && int.Parse(strReStart) == 1)
                    {
                        AddAnsattDatoJobb(cargo, t);
                        return;
                    }
                    throw new RegistrationException("Changing a job of finished status is not allowed")
                    {
                        ResourceName = "WinTid_Generell_ChangingJobOfFinishedNotAllowed"
                    };
                // Totally finished and discontinued jobs can never be changed.
                case JobbStatusEnum.TotaltFerdige:
                case JobbStatusEnum.Utgaatt:
                    throw new RegistrationException(
                        "Not allowed to change job status on a job that is totally finished or discontinued.");
            }
        }

        // Change and end job
        private void HandleRegistrationJobStatusForFinishingJob(RegistreringCargo cargo, JobbCargo jobCargo,
            ITransactionHelper t)
        {
            // Finishes one job of a multi-job registration. The job always gets Ferdig, never
            // TotaltFerdige, because no all-employees check is made on this path. The in-memory
            // status is set too, so the caller's JobbCargo reflects the change.
            JobbService js = new JobbService();
            if (jobCargo.Status == (int) JobbStatusEnum.TotaltFerdige || jobCargo.Status == (int) JobbStatusEnum.Utgaatt)
            {
                throw new RegistrationException(
                    "Not allowed to change job status on a job that is totally finished or discontinued.");
            }

            jobCargo.Status = (int) JobbStatusEnum.Ferdig;
            AddAnsattDatoJobb(cargo, t);
            RegisterEmployeeJobStatus(cargo.PositionId, jobCargo.Nr, JobbStatusEnum.Ferdig, t);
            js.UpdateJobStatus(jobCargo.Nr, JobbStatusEnum.Ferdig, t);
        }

        /// <summary>
        /// Job statuses are ordered Planlagt &lt; Arbeid &lt; Stoppet &lt; Ferdig. This returns
        /// true only when status is strictly below statusComparedTo. A null status, or a comparison
        /// against Planlagt, TotaltFerdige or Utgaatt, always gives false.
        /// </summary>
        private bool IsJobStatusOfLowerValue(int? status, int statusComparedTo)
        {
            Log.TraceEntry(status, statusComparedTo);
            bool isLowerValue;
            // Example: status Arbeid compared to Ferdig gives true. Status Ferdig compared to
            // Arbeid gives false, since the Arbeid case only matches Planlagt.
            switch (statusComparedTo)
            {
                case (int) JobbStatusEnum.Arbeid:
                    isLowerValue = status == (int) JobbStatusEnum.Planlagt;
                    break;
                case (int) JobbStatusEnum.Stoppet:
                    isLowerValue = status == (int) JobbStatusEnum.Planlagt || status == (int) JobbStatusEnum.Arbeid;
                    break;
                case (int) JobbStatusEnum.Ferdig:
                    isLowerValue = status == (int) JobbStatusEnum.Planlagt || status == (int) JobbStatusEnum.Arbeid ||
                                   status == (int) JobbStatusEnum.Stoppet;
                    break;
                default:
                    isLowerValue = false;
                    break;
            }

            Log.TraceExit(isLowerValue);
            return isLowerValue;
        }

        /// <summary>
        /// Throws only when the requested status is below the job's current status and both the
        /// prevent_job_status_reset and ForhindreKanselleringAvOppstartValidering system values are
        /// 1. Example: the job is Ferdig and the registration asks for Arbeid. With both values set
        /// to 1 it throws, and with either one null or 0 the call passes silently. A null jobStatus
        /// never throws.
        /// </summary>
        private void PreventChangingOfJobStatusToLowerStatus(int? jobStatus, JobbCargo jobCargo, ITransactionHelper t)
        {
            if (IsJobStatusOfLowerValue(jobStatus, jobCargo.Status))
            {
                string strPrevent =
                    _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.prevent_job_status_reset, t);
                if (strPrevent != null && int.Parse(strPrevent) == 1)
                {
                    string strValModal =
                        _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ForhindreKanselleringAvOppstartValidering,
                            t);
                    if (strValModal != null && int.Parse(strValModal) == 1)
                    {
                        RegistrationException registrationException = new RegistrationException("Resetting of job status is not allowed")
                        {
                            ResourceName = "WinTid_Generell_ResettingJobStatusNotAllowed"
                        };
                        throw registrationException;
                    }
                }
            }
        }

        /// <summary>
        /// Passes no transaction, so each row lookup or creation below runs in its own transaction.
        /// </summary>
        public void AddAnsattDatoJobb(RegistreringCargo cargo)
        {
            AddAnsattDatoJobb(cargo, null);
        }

        /// <summary>
        /// Ensures an employee-date-job row for each job of the registration on its date. In the
        /// single-job case, an FB or FG registration also marks the row Avsluttet as TotaltFerdige
        /// and saves it. AvsluttJobb passes the previous registration here, so an FG predecessor
        /// closes the row and an FE predecessor does not.
        /// </summary>
        internal void AddAnsattDatoJobb(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            if (cargo.RegistrationJobId == long.MinValue)
            {
                var jobbRegistrering = (IJobbRegistrering) cargo;
                foreach (var rc in jobbRegistrering.RegistrationJobs)
                {
                    GetansattJobbCreateIfNotExists(
                        cargo.PositionId,
                        cargo.Dato,
                        rc.JobNr,
                        transaction
                    );
                }
            }
            else
            {
                AnsattDatoJobbCargo adjc = GetansattJobbCreateIfNotExists(cargo.PositionId, cargo.Dato,
                    cargo.RegistrationJobId, transaction);
                if (cargo.RegistrationType == "FB"
                    || cargo.RegistrationType == "FG")
                {
                    adjc.Avsluttet = (int) JobbStatusEnum.TotaltFerdige;
                    LagreAnsattDatoJobb(adjc, transaction);
                }
            }
        }

        /// <summary>
        /// True only for the CB and CA supplement registration types.
        /// </summary>
        private static bool CbOrCaRegistration(RegistreringCargo cargo)
        {
            return cargo.RegistrationType == "CB" || cargo.RegistrationType == "CA";
        }

        /// <summary>
        /// Routes a registration by its type. FD and FE registrations are shifted by
        /// MultipleFeRegistrations only after ByttJobb, so the job handling sees the unshifted
        /// time. FG, FH, FC and FA throw NotSupportedException, and any type not listed does
        /// nothing.
        /// </summary>
        private void HandleJobRegistrations(RegistreringCargo cargo, EmployeePositionCargo positionCargo,
            ITransactionHelper transaction)
        {
            switch (cargo.RegistrationType)
            {
                case "FB":
                    AvsluttJobb(cargo, positionCargo, transaction);
                    break;
                
                case "FD":
                case "FE":
                    ByttJobb(cargo, transaction);
                    MultipleFeRegistrations(cargo, transaction);
                    break;

                case "FG":
                    throw new NotSupportedException("Change and end job (FG) type of registration is not supported anymore");

                case "FH":
                    throw new NotSupportedException("Continue job (FH) type of registration is not supported anymore");

                case "FC":
                    throw new NotSupportedException("Restart job (FC) type of registration is not supported anymore");

                // Continue job
                case "FA":
                    throw new NotSupportedException("Continue job (FA) type of registration is not supported anymore");

                case "CA":
                    CaRegistration(cargo, transaction);
                    break;
                case "CB":
                    CbRegistation(cargo, transaction);
                    break;
            }
        }
        
        /// <summary>
        /// Books the supplement on the registration's own job id, with no setup lookup.
        /// </summary>
        private void CaRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            UpdateVariableTillegg(cargo, cargo.RegistrationJobId, transaction);
        }

        /// <summary>
        /// The employee's supplement setup decides where the quantity is booked. Mustering only
        /// books it on job 0. Production only books it on the last job registered that day, or on
        /// job 0 when there is none. Both books it on that last job, if there is one, and also on
        /// job 0. Example: quantity 3, setup Both and last job 42 that day, so job 42 gets 3 and
        /// job 0 gets 3. A setup value that matches none of the three predicates books nothing.
        /// </summary>
        public void CbRegistation(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            int varableTilleggValue = HentVarableTilleggForAnsatt(cargo.PositionId, transaction);
            if (BareMonstring(varableTilleggValue))
            {
                UpdateVariableTillegg(cargo, 0, transaction);
            }
            else if (BareProduksjon(varableTilleggValue))
            {
                RegistreringCargo lastRegistrationCargo = HentSisteRegistrerteJobbForAngittDato(cargo.RegistrationDateAndTime, cargo.PositionId, transaction);
                UpdateVariableTillegg(cargo, lastRegistrationCargo?.RegistrationJobId ?? 0, transaction);
            }
            else if (BaadeProduksjonOgMonstring(varableTilleggValue))
            {
                RegistreringCargo lastJobRegistration = HentSisteRegistrerteJobbForAngittDato(cargo.RegistrationDateAndTime, cargo.PositionId, transaction);
                if (lastJobRegistration != null)
                {
                    UpdateVariableTillegg(cargo, lastJobRegistration.RegistrationJobId, transaction);
                }
                UpdateVariableTillegg(cargo, 0, transaction);
            }
        }

        private static bool BaadeProduksjonOgMonstring(int varableTilleggValue)
        {
            return varableTilleggValue == (int) TilleggOppsettEnum.JobbOgMonstring;
        }

        private static bool BareProduksjon(int varableTilleggValue)
        {
            return varableTilleggValue == (int) TilleggOppsettEnum.Produksjon;
        }

        private static bool BareMonstring(int varableTilleggValue)
        {
            return varableTilleggValue == (int) TilleggOppsettEnum.Monstring;
        }

        /// <summary>
        /// The part is looked up first, so an unknown StempDelNr throws DataNotFoundException
        /// before any row is written. After that the method ensures the job row, marks its source,
        /// saves the supplement record and adds the quantity to the daily result, in that order.
        /// </summary>
        private void UpdateVariableTillegg(RegistreringCargo cargo, long jobbNr, ITransactionHelper transaction)
        {
            DelerCargo delerCargo = GetDelerCargo(cargo, transaction);
            AnsattDatoJobbCargo adjc = GetansattJobbCreateIfNotExists(
                cargo.PositionId,
                cargo.Dato,
                jobbNr,
                transaction
            );
            // The row is saved only when its source actually changes, which avoids a write when it
            // already comes from a supplement.
            if (adjc.JobbKommerFra != (int) ResultatRegistreringKommerFraEnum.ResultatFraProsjektFordelingEllerTillegg)
            {
                adjc.JobbKommerFra = (int) ResultatRegistreringKommerFraEnum.ResultatFraProsjektFordelingEllerTillegg;
                LagreAnsattDatoJobb(adjc, transaction);
            }
            UpdateDelerUttak(cargo, adjc, transaction);
            UpdateDagligResultat(cargo, delerCargo, adjc, transaction);
        }

        /// <summary>
        /// Returns the last job registration only when its Dato falls on the same calendar day as
        /// time. Example: the last job was registered the day before, so the result is null and CB
        /// callers fall back to job 0.
        /// </summary>
        private RegistreringCargo HentSisteRegistrerteJobbForAngittDato(DateTime time, long ansattNr, ITransactionHelper transaction)
        {
            RegistreringCargo lastRegistrationCargo = GetLastJobRegisteredForEmployee(ansattNr, time, transaction);
            if (lastRegistrationCargo != null && lastRegistrationCargo.Dato.Date == time.Date)
            {
                return lastRegistrationCargo;
            }
            return null;
        }

        /// <summary>
        /// Uses the position's own setup unless it is BrukDefault, in which case the company's
        /// VariabeltDefault applies. If the company is not found, the position's BrukDefault value
        /// reaches GetOppSettValue, which has no case for it and returns 0. Any exception is traced
        /// and also yields 0.
        /// </summary>
        private static int HentVarableTilleggForAnsatt(long positionId, ITransactionHelper transaction)
        {
            try
            {
                // Hent det angitte variabeltilegg defaultvalget for ansatt (arv fra firma)

                EmployeePositionCargo positionCargo =
                    new EmployeeService().GetEmployeePositionCargo(positionId, transaction);
                if (positionCargo.VariableExtrasDefaultType == (int) TilleggOppsettEnum.BrukDefault)
                {
                    FirmaService fs = new FirmaService();
                    FirmaCargo firmaCargo = fs.HentFirma(positionCargo.CompanyId, transaction);
                    if (firmaCargo != null)
                    {
                        return GetOppSettValue(firmaCargo.VariabeltDefault);
                    }
                }

                return GetOppSettValue(positionCargo.VariableExtrasDefaultType);
            }
            catch (Exception e)
            {
                Log.TraceEntry(positionId, e, transaction);
            }
            return 0;
        }

        /// <summary>
        /// Maps a setup value to 0, 2 or 4. Mustering, no supplement and undefined give 0, and
        /// every value without a case, BrukDefault included, gives 0 too.
        /// </summary>
        private static int GetOppSettValue(int oppsettValue)
        {
            switch (oppsettValue)
            {
                case (int) TilleggOppsettEnum.Monstring:
                case (int) TilleggOppsettEnum.IngensVariabeltTillegg:
                case (int) TilleggOppsettEnum.Udefinert:
                    return 0;

                case (int) TilleggOppsettEnum.Produksjon:
                    return 2;

                case (int) TilleggOppsettEnum.JobbOgMonstring:
                    return 4;
            }
            // Kommer ikke inn her, ligger her for sikkerhets skyld
            return 0;
        }

        /// <summary>
        /// Looks up the daily result row by position, date, job and the part's assigned category.
        /// If none exists, a new row flagged IsNew and IsChanged is built and seeded with the
        /// registration's extra quantity. If one exists, the quantity is added to
        /// DagligResultatDager, for example 5 plus 2 gives 7. The single row is saved through a
        /// one-entry list keyed 0.
        /// </summary>
        private static void UpdateDagligResultat(RegistreringCargo cargo, DelerCargo delerCargo,
            AnsattDatoJobbCargo adjc, ITransactionHelper transaction)
        {
            ResultatKorreksjonsService rs = new ResultatKorreksjonsService();
            DagligResultatTabellCargo dagligResultatTabellCargo = rs.HentDagligResultat(cargo.PositionId, cargo.Dato,
                adjc.JobbNr, delerCargo.DelTildeltKategori, transaction);
            if (dagligResultatTabellCargo == null)
            {
                dagligResultatTabellCargo = new DagligResultatTabellCargo(
                    cargo.PositionId, cargo.Dato,
                    adjc.JobbNr,
                    delerCargo.DelTildeltKategori,
                    0, 0, 0, 0,
                    int.MinValue,
                    cargo.RegistrationExtraQuantity,
                    0,
                    0,
                    0, 0, 0, 0, 0,
                    0,
                    int.MinValue,
                    string.Empty,
                    false, null, null, false
                )
                {
                    IsNew = true, IsChanged = true
                };
            }
            else
            {
                dagligResultatTabellCargo.DagligResultatDager += cargo.RegistrationExtraQuantity;
            }

            DagligResultatTabellListe dagligResultatTabellList = new DagligResultatTabellListe
            {
                {0, dagligResultatTabellCargo}
            };

            rs.LagreDagligResultater(dagligResultatTabellList, transaction);
        }

        private static void UpdateDelerUttak(RegistreringCargo cargo, AnsattDatoJobbCargo ansattDatoJobbCargo,
            ITransactionHelper transaction)
        {
            // Checks in Add-method is missing here

            TilleggCargo tc = new TilleggCargo
            {
                AnsattNr = cargo.PositionId,
                Antall = cargo.RegistrationExtraQuantity,
                Dato = cargo.Dato,
                DelNr = cargo.StempDelNr,
                JobbNr = ansattDatoJobbCargo.JobbNr,
                RegistrertDato = cargo.RegistrationDateAndTime,
                Merk = (int)TilleggMerkEnum.FraTerminal
            };

            TilleggService ts = new TilleggService();
            ts.LagreNyttTilleggUtenSjekkAvAnsattJobb(tc, transaction);
        }

        /// <summary>
        /// Loads the full part list and picks the registration's StempDelNr from it. A failed load
        /// is traced and rethrown. A part number missing from the list is traced and raised as
        /// DataNotFoundException.
        /// </summary>
        private static DelerCargo GetDelerCargo(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            DelerCargo delerCargo;
            GrunndataService gs = new GrunndataService();
            GeneriskIdOgCargoListe<string, DelerCargo> delnrListe;
            try
            {
               delnrListe = gs.ListDeler(transaction);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Noe gikk feil ved hentring av delNrList", ex);
                throw;
            }

            if (delnrListe.ContainsKey(cargo.StempDelNr))
            {
                delerCargo = delnrListe[cargo.StempDelNr];
            }
            else
            {
                DataNotFoundException dataNotFoundException = new DataNotFoundException("fant ikke delnummer i tabellen");
                Log.TraceCatch("Noe gikk feil ved hentring av delNrList", dataNotFoundException);
                throw dataNotFoundException;
            }

            return delerCargo;
        }

        /// <summary>
        /// Runs the lookup or creation in a transaction of its own.
        /// </summary>
        public AnsattDatoJobbCargo GetansattJobbCreateIfNotExists(long positionId, DateTime date, long jobbNr, bool? hasDatoCargoOnDate = null)
        {
            return GetansattJobbCreateIfNotExists(positionId, date, jobbNr, null, hasDatoCargoOnDate);
        }

        /// <summary>
        /// Wraps the private worker in a minimal RegistreringCargo that holds only the position and
        /// the date. When the transaction is its own, a failure aborts it before the finally block
        /// finalizes it, and the exception is then rethrown.
        /// </summary>
        internal AnsattDatoJobbCargo GetansattJobbCreateIfNotExists(long positionId, DateTime date, long jobbNr, ITransactionHelper transaction, bool? hasDatoCargoOnDate = null)
        {
            Log.TraceEntry(positionId, date, jobbNr, transaction, hasDatoCargoOnDate);
            var t = DataHelper.GetTransactionObject(transaction);
            AnsattDatoJobbCargo ansattDatoJobb;
            try
            {
                RegistreringCargo cargo = new RegistreringCargo
                {
                    PositionId = positionId,
                    Dato = date
                };
                ansattDatoJobb = GetAnsattJobbCreateIfNotExists(cargo, jobbNr, t, hasDatoCargoOnDate);
            }
            catch (System.Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(ansattDatoJobb);
            return ansattDatoJobb;
        }

        /// <summary>
        /// HentAnsattDatoJobb signals a missing row with DataNotFoundException, and every other
        /// exception propagates. hasDatoCargoOnDate lets a caller skip the day lookup. A null value
        /// queries ListAnsattDato for that single date, true skips creating the day row, and false
        /// creates it.
        /// </summary>
        private AnsattDatoJobbCargo GetAnsattJobbCreateIfNotExists(RegistreringCargo cargo, long jobbNr, ITransactionHelper transaction, bool? hasDatoCargoOnDate = null)
        {
            AnsattDatoJobbCargo ansattDatoJobb;
            try
            {
                ansattDatoJobb = HentAnsattDatoJobb(cargo.PositionId, cargo.Dato, jobbNr, transaction);
            }
            catch (DataNotFoundException)
            {
                if (hasDatoCargoOnDate == null)
                {
                    AnsattDatoListe ansattDatoCargo = ListAnsattDato(cargo.PositionId, cargo.Dato, cargo.Dato,
                        transaction);
                    hasDatoCargoOnDate = ansattDatoCargo.Count > 0;
                }

                if (hasDatoCargoOnDate == false)
                {
                    // The new day row is marked as not calculated, with BerKode IkkeBeregnet, so
                    // the day is calculated again later.
                    AnsattDatoCargo ansattDato = new AnsattDatoCargo
                    {
                        AnsattNr = cargo.PositionId,
                        Dato = cargo.Dato,
                        AmlIsCalculated = false,
                        BerKode = (int) BeregningVerdierEnum.IkkeBeregnet,
                        BerFra = true
                    };
                    LagreAnsattDato(ansattDato, transaction);
                }

                ansattDatoJobb = new AnsattDatoJobbCargo
                {
                    IsNew = true,
                    AnsattNr = cargo.PositionId,
                    Dato = cargo.Dato,
                    JobbNr = jobbNr,
                    JobbKommerFra = (int) BeregningVerdierEnum.IkkeBeregnet
                };
                // IsNew is cleared after the save, so the object handed back, which callers such
                // as AddAnsattDatoJobb and UpdateVariableTillegg may change and save again, no
                // longer reads as new.
                LagreAnsattDatoJobb(ansattDatoJobb, transaction);
                ansattDatoJobb.IsNew = false;
            }

            return ansattDatoJobb;
        }

        /// <summary>
        /// Adds an automatic in registration when the employee has no current registration at this
        /// time, or when the latest one is not an in registration.
        /// </summary>
        private void GenerateInRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            RegistreringCargo lastRegistrationCargo =
                HentSisteGjeldendeRegistrationIForholdTilDato(cargo.PositionId,
                    cargo.RegistrationDateAndTime,
                    transaction);

            if (lastRegistrationCargo != null)
            {
                if (lastRegistrationCargo.StempKode != RegistreringKonstanter.REG_CODE_IN)
                {
                    AutoGenerateInRegistration(cargo, transaction);
                }
            }
            else
            {
                AutoGenerateInRegistration(cargo, transaction);
            }
        }

        private void AutoGenerateInRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // The in registration is built from the cargo's time with the Terminal medium. The day
            // is marked as not calculated before the registration is saved.
            RegistreringCargo autoInCargo = GetRcAutoInn(
                cargo,
                cargo.RegistrationDateAndTime,
                cargo.Time,
                RegistreringTypeMediumEnum.Terminal);
            SettDagTilUberegnet(cargo.PositionId, cargo.Dato, transaction, true, null);
            _registreringSqlDb.LagreRegistrering(autoInCargo, transaction);
        }

        /// <summary>
        /// The cost center is looked up at the current clock time, not the registration time. Only
        /// a positive number leads to saving a KS registration.
        /// </summary>
        public void ChangeCostForPoType(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            KostnadsstedService kss = new KostnadsstedService();
            int costCenterNumber = kss.GetKostandstedForEmployee(cargo.PositionId, DateTime.Now, transaction);
            if (costCenterNumber > 0)
            {
                SaveRegistration(GetNewChangeCostRegistrationCargo(cargo, costCenterNumber), transaction);
            }
        }

        /// <summary>
        /// Saves through a new RegistreringSqlDB instance instead of the _registreringSqlDb field.
        /// </summary>
        private static void SaveRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            RegistreringSqlDB rs = new RegistreringSqlDB();
            rs.LagreRegistrering(cargo, transaction);
        }

        public void SaveRegistrationBatch(IEnumerable<RegistreringCargo> registrations)
        {
            SaveRegistrationBatch(registrations, null);
        }

        /// <summary>
        /// When the transaction is its own, a failure traces the error, aborts the transaction and
        /// rethrows, and the finally block finalizes it in every case.
        /// </summary>
        internal void SaveRegistrationBatch(IEnumerable<RegistreringCargo> registrations,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(registrations, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                _registreringSqlDb.SaveRegistrationBatch(registrations, t);
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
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
        /// Copies the original registration into a KS registration for the new cost center. Each
        /// time field is shifted one second later, so the new registration follows the original.
        /// Dato, RegistrationDate and DateCountedAs are copied unchanged, even when the extra
        /// second carries a time past midnight.
        /// </summary>
        private static RegistreringCargo GetNewChangeCostRegistrationCargo(RegistreringCargo oldRegistrationCargo,
            int costCenterNumber)
        {
            RegistreringCargo newRegistrationCargo = new RegistreringCargo
            {
                PositionId = oldRegistrationCargo.PositionId,
                RegistrationType = "KS",
                StempKode = oldRegistrationCargo.StempKode,
                RegistrationCostCenterId = costCenterNumber,
                Terminal = oldRegistrationCargo.Terminal,
                RegistrationDateAndTime = oldRegistrationCargo.RegistrationDateAndTime.AddSeconds(1),
                Dato = oldRegistrationCargo.Dato,
                Time = oldRegistrationCargo.Time.AddSeconds(1),
                RegistrationDate = oldRegistrationCargo.RegistrationDate,
                RegistrationTimeCountedAs = oldRegistrationCargo.RegistrationTimeCountedAs.AddSeconds(1),
                DateCountedAs = oldRegistrationCargo.DateCountedAs,
                UserId = oldRegistrationCargo.UserId
            };
            return newRegistrationCargo;
        }

        /// <summary>
        /// Adds at most one second per call, and it changes the given cargo in place.
        /// </summary>
        public void MultipleFeRegistrations(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            // Legg til 1 sekund på registrert klokkeslett hvis det er FE registrering samtidig med sekvensnr 0 (forrige registrering)
            if (IsFeRegistrationOnSameTimeAsLastFeRegistration(cargo.RegistrationDateAndTime, cargo.PositionId, cargo.Sekvensnummer, transaction))
            {
                AddTimeToCargo(1, cargo);
            }
        }

        /// <summary>
        /// Shifts Time and RegistrationDateAndTime by the same number of seconds, and a negative
        /// value moves them back. RegistrationTimeCountedAs is left unchanged.
        /// </summary>
        public void AddTimeToCargo(int secondsToAdd, RegistreringCargo cargo)
        {
            // Legg til angitt antall sekunder til klokkeslettet i RegistreringCargo
            DateTime newTime = cargo.Time.AddSeconds(secondsToAdd);
            DateTime newRegistrationTime = cargo.RegistrationDateAndTime.AddSeconds(secondsToAdd);
            cargo.Time = newTime;
            cargo.RegistrationDateAndTime = newRegistrationTime;
        }
    }
}
