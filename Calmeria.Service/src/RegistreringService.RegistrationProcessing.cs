using Calmeria;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service
{
	public partial class RegistreringService : AbstractService
	{
        /// <summary>
        /// Henter kostenehet nivaa i rekkefoelge fra kostenehet 1 til kostenhet 4
        /// </summary>
        private List<string> GetKstedNivaaList(RegistreringCargo cargo)
        {
            // Levels are added in order 1 to 4 and null levels are skipped, so list positions
            // shift. For example Level1 "10 20", Level2 null and Level3 "30" give ["1020","30"],
            // and level 3 ends up at index 1.
            var list = new List<string>();
            if (cargo.CostCenterLevel1 != null)
                list.Add(RemoveSpaces(cargo.CostCenterLevel1));
            if (cargo.CostCenterLevel2 != null)
                list.Add(RemoveSpaces(cargo.CostCenterLevel2));
            if (cargo.CostCenterLevel3 != null)
                list.Add(RemoveSpaces(cargo.CostCenterLevel3));
            if (cargo.CostCenterLevel4 != null)
                list.Add(RemoveSpaces(cargo.CostCenterLevel4));
            return list;
        }


        private static string RemoveSpaces(string stringWithSpace)
        {
            // Only the plain space character is removed. A null argument throws, which is why the
            // caller checks each level for null first.
            return stringWithSpace.Replace(" ", "");
        }

		public void RegistrationSequenceValidation(RegistreringCargo currentRegistration, RegistreringCargo lastRegistration)
		{
			// Public entry point with no transaction, so any deletion or lookup in the retry path
			// runs without a caller-owned transaction.
			RegistrationSequenceValidation(currentRegistration, lastRegistration, null);
		}

		/// <summary>
		///     Checks the validity of a registration based on any previous registration.
		/// </summary>
		/// <param name="currentRegistration">Registration to check</param>
		/// <param name="lastRegistration">The previous registration</param>
		/// <param name="transaction">  </param>
        internal void RegistrationSequenceValidation(RegistreringCargo currentRegistration, RegistreringCargo lastRegistration, ITransactionHelper transaction)
        {
            RegistrationOrderValidationFailureReasonEnum reasonEnum;
            // The cargo compares itself with the previous registration and reports why through
            // reasonEnum. Only that reason, not the bool, reaches the user message.
            var validationResult = currentRegistration.CheckValidityComparedToPreviousRegistration(lastRegistration, out reasonEnum);
            if (!validationResult)
            {
                // try to stamp on if missing for a period - A2-B2
                if (IsRegistationB2AutoAndNotChanged(lastRegistration))
                {
                    // Veileding på slettet registrering for å få correct registerings-stempel rett
                    ValidateLastRegistrationBeforeAutoStemp(currentRegistration, lastRegistration, transaction);
                    // Returning here is enough, because ValidateLastRegistrationBeforeAutoStemp
                    // throws on its own if the second check also fails.
                    return;
                }

                // All other failures reject the registration with the localized reason text as the
                // exception message.
                throw new RegistrationException(GetRegistrationOrderValidationFailureReasonText(reasonEnum));
            }
        }

        /// <summary>
        /// Deletes lastRegistration first and only then looks up the newest valid registration at
        /// the deleted one's time for the same position, so the lookup cannot return the deleted
        /// row. If that lookup fails or finds nothing, null is passed to the check. The deletion
        /// happens before the check, so whether it survives a failed check depends on how the
        /// caller's transaction is finished.
        /// </summary>
        public void ValidateLastRegistrationBeforeAutoStemp(RegistreringCargo currentRegistration, RegistreringCargo lastRegistration, ITransactionHelper transaction)
        {
            // remove fake registration - A2-B2
            RemoveRegistration(lastRegistration, transaction);

            // Henter ny last registration, gyldig ifht. nyeste dato
            var newLastRegistration = HentSisteGjeldendeRegistrationIForholdTilDato(lastRegistration.PositionId, lastRegistration.RegistrationDateAndTime, transaction);

            RegistrationOrderValidationFailureReasonEnum registrationOrderValidationFailureReasonEnum;
            // Same check as in RegistrationSequenceValidation, but there is no further fallback
            // here. A second failure always throws.
            var registrationValidationResult = currentRegistration.CheckValidityComparedToPreviousRegistration(newLastRegistration, out registrationOrderValidationFailureReasonEnum);
            if(!registrationValidationResult)
                throw new RegistrationException(GetRegistrationOrderValidationFailureReasonText(registrationOrderValidationFailureReasonEnum));
        }

        private void RemoveRegistration(RegistreringCargo lastRegistration, ITransactionHelper transaction)
        {
            // The deletion runs in the passed transaction, which may be null when reached through
            // the public overload.
            SletteRegistrering(lastRegistration, transaction);
        }

        /// <summary>
        /// Maps each failure reason to its WinTid resource text. A reason with no case here yields
        /// an empty string, and that empty string becomes the exception message.
        /// </summary>
        private static string GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum reasonEnum)
		{
			var returnElement = "";
			switch (reasonEnum)
			{
				case RegistrationOrderValidationFailureReasonEnum.CurrentHasLaterDateThanPreviousRegistration:
					returnElement = WinTid.CurrentHasLaterDateThanPreviousRegistration;
					break;
				case RegistrationOrderValidationFailureReasonEnum.InWhileNotOut:
					returnElement = WinTid.InWhileNotOut;
					break;
				case RegistrationOrderValidationFailureReasonEnum.JobChangeWhileNoPriorRegistration:
					returnElement = WinTid.JobChangeWhileNoPriorRegistration;
					break;
				case RegistrationOrderValidationFailureReasonEnum.JobChangeWhileNotIn:
					returnElement = WinTid.JobChangeWhileNotIn;
					break;
				case RegistrationOrderValidationFailureReasonEnum.OutWhileNotIn:
					returnElement = WinTid.OutWhileNotIn;
					break;
				case RegistrationOrderValidationFailureReasonEnum.OutWithNoPriorRegistration:
					returnElement = WinTid.OutWithNoPriorRegistration;
					break;
				case RegistrationOrderValidationFailureReasonEnum.OvertimeWithNoPriorRegistration:
					returnElement = WinTid.OvertimeWithNoPriorRegistration;
					break;
                case RegistrationOrderValidationFailureReasonEnum.NotInWhenShRegistration:
                    returnElement = WinTid.CanNotExceptRegistrationYouAreNotIn;
                    break;
			    case RegistrationOrderValidationFailureReasonEnum.AbsenceCodeNotValid:
			        returnElement = WinTid.NotValidAbsenceKode;
			        break;
			    case RegistrationOrderValidationFailureReasonEnum.NotValidSkjemaNr:
			        returnElement = WinTid.RegistrationErrorSkjemaFantesIkke;
			        break;
                case RegistrationOrderValidationFailureReasonEnum.NotValidKalenderNr:
                    returnElement = WinTid.RegistrationErrorSjemaFantesikkeForKalender;
                    break;           
                case RegistrationOrderValidationFailureReasonEnum.CouldNotFindFixedJob:
                    returnElement = WinTid.FantikkeFastJobb;
                    break;           
                case RegistrationOrderValidationFailureReasonEnum.CouldNotFindLastRegistredJob:
                    returnElement = WinTid.FantikkeJobbVedForrigeJobbstempling;
                    break;
                case RegistrationOrderValidationFailureReasonEnum.CouldNotFindCalendar:
                    returnElement = WinTid.FantikkeAngittKalender;
                    break;

            }
			return returnElement;
		}

		/// <summary>
		/// Upsert of the employee's status on a job. If a state row already exists only its status
		/// is updated. Otherwise a new JobEmployeeCargo is saved with the enum stored as its int
		/// value.
		/// </summary>
		internal void RegisterEmployeeJobStatus(long employeeId, long jobId, JobbStatusEnum status, ITransactionHelper transaction)
		{
			var aService = new AnsattService();
			if (aService.GetEmployeeJobStateCargo(employeeId, jobId, transaction) != null)
			{
				aService.UpdateEmpoyeeJobStatus(employeeId, jobId, status, transaction);
			}
			else
			{
				var jec = new JobEmployeeCargo(jobId, employeeId, (int)status);
				aService.SaveJobbEmployee(jec, transaction);
			}
		}
        
		/// <summary>
		/// Blocks ending a job only when wTvalue is exactly "1" and some entry is not Ferdig. Any
		/// other wTvalue, or an empty list, gives true. For example, with "1" and statuses [Ferdig,
		/// started] the result is false. With "1", a null list throws.
		/// </summary>
		public bool CanEndJob(List<JobEmployeeCargo> cargoes, string wTvalue)
		{
			var canEnd = true;
			if (wTvalue == "1")
			{
				foreach (var c in cargoes)
				{
					if (c.Status != (int)JobbStatusEnum.Ferdig)
					{
						canEnd = false;
					}
				}
			}
			return canEnd;
		}

		/// <summary>
		/// The absence code must exist before any code is set, and an unknown code throws
		/// AbsenceCodeNotValid. A B5 gets the out codes and a B4 the in codes. Other registration
		/// types with a valid code pass through unchanged.
		/// </summary>
		private void AbsenceRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
		{
		    var fService = new FravaerskodeService();
            if (fService.CheckIfAbsenceIdExist(cargo.RegistrationAbsenceCode, transaction))
            {
			switch (cargo.RegistrationType)
			{
				case "B5":
					SetRegistrationAbsenceOutCodes(cargo);
					break;
				case "B4":
					SetRegistrationAbsenceInCodes(cargo);
					break;
			}
		}
            else
            {
                throw new RegistrationException(GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.AbsenceCodeNotValid));
            }
		}

		private static void SetRegistrationAbsenceInCodes(RegistreringCargo cargo)
		{
			// StempKode 1 marks an in-stamp. Overtime code -1 clears any overtime code carried on
			// the cargo.
			cargo.StempKode = 1;
			cargo.RegistrationOvertimeCode = -1;
		}

		/// <summary>
		/// Toggles the registration against the last one. If the last one was in, this becomes a B5
		/// out with the absence code as StempKode. Otherwise it becomes a B4 in with StempKode 1.
		/// With no last registration, the incoming StempKode decides. For example, last StempKode 7
		/// is normalized to 0, so the result is B4 with 1.
		/// </summary>
		private void SetRegistrationAbsenceHoleDayCodes(RegistreringCargo cargo, ITransactionHelper transaction)
		{
			UpdateStempCodeBasedOnLastRegistration(cargo, transaction);
			if (cargo.StempKode == 1)
			{
			    cargo.StempKode = cargo.RegistrationAbsenceCode;
					cargo.RegistrationType = "B5";
				}
				else
				{
					cargo.StempKode = 1;
					cargo.RegistrationType = "B4";
				}
		    }

        private void UpdateStempCodeBasedOnLastRegistration(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            var last = HentSisteGjeldendeRegistrationIForholdTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
            if (last != null)
            {
                // Any code other than 1, absence codes included, collapses to 0, so the caller
                // only has to tell in from not-in.
                cargo.StempKode = last.StempKode == 1 ? 1 : 0;
            }
        }

        private static void SetRegistrationAbsenceOutCodes(RegistreringCargo cargo)
		{
		    // The absence code itself is used as the stamp code of the out-registration.
		    cargo.StempKode = cargo.RegistrationAbsenceCode;
		}

		/// <summary>
		/// User id written on generated registrations. Media other than WebOnline and Terminal get
		/// an empty string.
		/// </summary>
		private static string GetRegistrationUser(RegistreringTypeMediumEnum registreringsMedium)
		{
			var returnElement = "";
			switch (registreringsMedium)
			{
				case RegistreringTypeMediumEnum.WebOnline:
					returnElement = "wtweb";
					break;
				case RegistreringTypeMediumEnum.Terminal:
					returnElement = "wtTerminal";
					break;
			}
			return returnElement;
		}
		#region Hjelpemetoder

		private bool GenerateInRegistrationOvertime(RegistreringCargo cargo, ITransactionHelper transaction)
		{
			var generateInRegistrationOvertime = false;
			// The last registration is fetched before the overtime-code test, so the lookup runs
			// even when the answer is false. Its failures come back as null, not exceptions.
			var lastRegistartion = HentSisteGjeldendeRegistrationIForholdTilDato(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
			if (IsOTkodeOppmoteKode(cargo.RegistrationOvertimeCode, transaction)) // Skal OT-registrering være inn-registrering
			{
				// No previous registration means an in-registration is always generated for an
				// attendance-type overtime code.
				generateInRegistrationOvertime = lastRegistartion == null || GetCanGenerateInRegistration(cargo, transaction, lastRegistartion);
			}

			return generateInRegistrationOvertime;
		}

		/// <summary>
		/// Returns true only when the last registration is not an in (StempKode other than 1). When
		/// the person is already in, no in-registration is generated. Instead the overtime code is
		/// copied and saved onto the last B1 or B4. For other last types it goes onto every
		/// registration since the last in or overtime registration. Those saves happen before the
		/// method returns false.
		/// </summary>
		private bool GetCanGenerateInRegistration(RegistreringCargo cargo, ITransactionHelper transaction, RegistreringCargo lastRegistartion)
		{
			var generateInRegistrationOvertime = false;

			if (lastRegistartion.StempKode == 1) // il registrering
			{
				if (lastRegistartion.RegistrationType == "B1" || lastRegistartion.RegistrationType == "B4")
				{
					UpdateLastB1OtKode(cargo, transaction, lastRegistartion);
				}
                else // no previous B1, but maybe a B1-break ("pause") sometime since last date change?
                {
                    var registrationsAfterLastDateChangeBeforeCargoTime = ListAllRegistrationFromLastInOrOvertimeRegistration(cargo.PositionId, cargo.RegistrationDateAndTime, transaction);
                    foreach (var registration in registrationsAfterLastDateChangeBeforeCargoTime)
                    {
                        UpdateLastB1OtKode(cargo, transaction, registration);
                    }
                }
			}
			else
			{
				generateInRegistrationOvertime = true;
			}
			return generateInRegistrationOvertime;
		}

		private static void UpdateLastB1OtKode(RegistreringCargo cargo, ITransactionHelper transaction, RegistreringCargo lastRegistartion)
		{
			// Mutates the registration object passed in and persists it at once in the caller's
			// transaction, so the overtime code is stored even if the new registration is later
			// rejected.
			lastRegistartion.RegistrationOvertimeCode = cargo.RegistrationOvertimeCode;
			var regDb = new RegistreringSqlDB();
			regDb.LagreRegistrering(lastRegistartion, transaction);
		}

		public bool IsOTkodeOppmoteKode(int stempOtKode, ITransactionHelper transaction)
		{
			//Henter ot-koden til den som skal registreres - hentet fra OT-tabellen
			var otkodeType = _grunndataService.HentOvertidskode(stempOtKode, transaction);
			//tester om ot-koden til den som skal registreres er av typen oppmøtekode
			return otkodeType == (int)OvertidskodeTypeEnum.Oppmote;
		}

        private long GetLastJobbNumber(RegistreringCargo cargo, EmployeePositionCargo positionCargo, ITransactionHelper t)
        {
            // Without a default job, or with a status other than FastJobb or ForrigeJobb, the
            // result is int.MinValue widened to long.
            if (positionCargo.DefaultJobSelection == Int16.MinValue)
                return int.MinValue;

            if (positionCargo.DefaultJobSelectionStatus != AnsattFastJobbStatusEnum.ForrigeJobb
                && positionCargo.DefaultJobSelectionStatus != AnsattFastJobbStatusEnum.FastJobb)
                return int.MinValue;

            // check for staffing 2 jobb assignment before checking default job selection 
            if (TryGetStaffingShiftJobAssignedOnDate(positionCargo.PositionId, cargo.Dato, out var jobId, t))
                return jobId;

            // After the guard above only these two statuses remain, so jobId is always reassigned
            // here.
            switch (positionCargo.DefaultJobSelectionStatus)
            {
                //ta siste valgte jobb - Ordinær produksjon
                case AnsattFastJobbStatusEnum.FastJobb:
                    jobId = GetFastJobEmployee(positionCargo, t);
                    break;
                //ta siste registrerte jobb
                case AnsattFastJobbStatusEnum.ForrigeJobb:
                    jobId = GetProductionLastJobb(cargo, t);
                    break;
            }
            return jobId;
        }

        /// <summary>
        /// Sjekker om ny skiftbasert jobb tilordning via WorkSchedule fins, og i såfall om den er aktiv for register
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="date"></param>
        /// <param name="jobId"></param>
        /// <param name="transaction"></param>
        private bool TryGetStaffingShiftJobAssignedOnDate(long positionId, DateTime date, out long jobId, ITransactionHelper transaction)
        {
            // The out value is set before any return, so it is long.MinValue whenever the method
            // returns false.
            jobId = long.MinValue;

            // if not staffing 2 enabled, do nothing
            if(!_grunndataService.IsStaffing2Enabled(transaction))
                return false;

            // check for shift based default jobb
            var workScheduleService = new WorkScheduleOverviewService(null, null);
            // A null result means no shift with a job covers this position on that date.
            var jobIdNullabe = workScheduleService.GetJobOnShiftForPositionOnDate(positionId, date, transaction);
            if(!jobIdNullabe.HasValue)
                return false;

            jobId = jobIdNullabe.Value;
            return true;
        }
        
        private long GetFastJobEmployee(EmployeePositionCargo positionCargo, ITransactionHelper t)
        {
            // An empty job list returns long.MinValue without throwing. Only a non-empty list
            // whose last key is long.MinValue throws CouldNotFindFixedJob.
            var jobId = long.MinValue;
            var jService = new JobbService();
            var pfelt = positionCargo.GetPfeltList();
            var jobList = jService.ListJobberMedPfeltListe(pfelt, true, t);

            if (jobList.Count > 0)
            {
                // The last entry of the list is taken. On a non-empty list LastOrDefault never
                // returns the default element.
                jobId = jobList.LastOrDefault().Key;
                if (jobId == long.MinValue)
                {
                    var exception = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.CouldNotFindFixedJob));
                    Log.TraceCatch(exception);
                    throw exception;
                }
            }

            return jobId;
        }

        public long GetProductionLastJobb(RegistreringCargo cargo)
        {
            return GetProductionLastJobb(cargo, null);
        }

        /// <summary>
        /// Returns the job id from the last job registration for the position at the cargo's time.
        /// It throws CouldNotFindLastRegistredJob both when no such registration exists and when
        /// its job id is long.MinValue, and both paths set the message and LocalizedMessage to the
        /// same text.
        /// </summary>
        internal long GetProductionLastJobb(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var returnValue = default(long);
            // With a null transaction this helper is owned by the method. It is aborted in the
            // catch and finalized in the finally. A caller's transaction is never aborted or
            // finalized here.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var lastJobbRegistration = GetLastJobRegisteredForEmployee(cargo.PositionId, cargo.RegistrationDateAndTime, transactionHelper);
                if (lastJobbRegistration != null)
                {
                    if (lastJobbRegistration.RegistrationJobId != long.MinValue)
                    {
                        returnValue = lastJobbRegistration.RegistrationJobId;
                    }
                    else
                    {
                        var exception = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.CouldNotFindLastRegistredJob)) { LocalizedMessage = GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.CouldNotFindLastRegistredJob) };
                        Log.TraceCatch(exception);
                        throw exception;
                    }
                }
                else
                {
                    var exception = new RegistrationException(GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.CouldNotFindLastRegistredJob))
                    {
                        LocalizedMessage = GetRegistrationOrderValidationFailureReasonText(RegistrationOrderValidationFailureReasonEnum.CouldNotFindLastRegistredJob)
                    };
                    Log.TraceCatch(exception);
                    throw exception;
                }
            }
            catch (Exception ex)
            {
                // The method's own CouldNotFind exceptions also pass through here, so they are
                // logged twice and, when the method owns the helper, abort the transaction.
                Log.TraceCatch(ex);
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
                    // Runs after Abort as well when the method owns the helper, so finalization
                    // happens on both success and failure.
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        public List<MiniJobRegistrationCargo> GetPreviousJobForEmployees(List<long> employeeNrs, DateTime date)
        {
            return GetPreviousJobForEmployees(employeeNrs, date, null);
        }

        internal List<MiniJobRegistrationCargo> GetPreviousJobForEmployees(List<long> employeeNrs, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeNrs, date, transaction);
            List<MiniJobRegistrationCargo> returnValue;
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Same ownership pattern as GetProductionLastJobb. The query for all employees is
                // a single call to the SQL layer.
                returnValue = _registreringSqlDb.GetPreviousJobRegistrationCargosForEmployees(employeeNrs, date, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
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
            Log.TraceExit(returnValue);
            return returnValue;
        }

        private static bool GenerateChangeJobbRegistration(EmployeePositionCargo positionCargo, ITransactionHelper transactionHelper)
		{
			var generateChangeJobbRegistration = false;
            var gService = new GrunndataService();
            // The med_aut_fe value is read even without a production licence. Null is handled
            // below, and ToString lets any stored type match "1".
            var wtSysVerdi = gService.HentWTSystemVerdi(wtSystemNokkelEnum.med_aut_fe, transactionHelper);
			var sService = new SikkerhetService();

            // Without a production licence, change-job registrations are never generated, whatever
            // the setting is. With the licence, the med_aut_fe setting must be "1". The
            // statuses without production calculation always switch generation off.
            if (HasProductionLicense(sService.HentLisens(transactionHelper)))
		    {
                if (wtSysVerdi != null && wtSysVerdi.ToString() == "1")
                {
                    generateChangeJobbRegistration = true;
                }

                switch (positionCargo.DefaultJobSelectionStatus)
                {
                    case AnsattFastJobbStatusEnum.IngenProduksjonsBeregning:
                    case AnsattFastJobbStatusEnum.IngenProdBeregningForStempling:
                        {
                            generateChangeJobbRegistration = false;
                            break;
                        }
                }
		    }
			return generateChangeJobbRegistration;
		}

	    private static bool HasProductionLicense(LisensCargo lisensCargo)
	    {
	        // Reads the production flag from the licence. A null licence cargo would throw.
	        return lisensCargo.Produksjon;
	    }

		#region Registration

		/// <summary>
		/// Terminal codes for generated registrations. WindowsOnline and any other medium get an empty
		/// string.
		/// </summary>
		private static string GetRegistrationConstant(RegistreringTypeMediumEnum registreringTypeMediumEnum)
		{
			var returnString = "";
			switch (registreringTypeMediumEnum)
			{
				case RegistreringTypeMediumEnum.WebOnline:
					returnString = "XW";
					break;
				case RegistreringTypeMediumEnum.Terminal:
					returnString = "XS";
					break;
				case RegistreringTypeMediumEnum.Mobile:
					returnString = "XM";
					break;
			}
			return returnString;
		}

		/// <summary>
		/// Reads travel-time setup for the position. When travel time applies only to the first
		/// in-stamp, the first-in rule is used. Otherwise B1 gets GangtidInn and B2 GangtidUt
		/// added. Without any setup the result is cargo.RegistrationDateAndTime, not the
		/// stempletTid argument.
		/// </summary>
		private DateTime GetRegistrationTimeModifiedByRegistrationTypeAndApplicationSetup(RegistreringCargo cargo,
			DateTime stempletTid, ITransactionHelper t, OppsettService os)
		{
			DateTime modifiedTime;
			try
			{
				var appSettings = os.HentApplikasjonOppsett(cargo.PositionId, t);
				var startUpTime = appSettings.GangtidInn;
				var closeDownTime = appSettings.GangtidUt;

                if (appSettings.GangtidLeggesBarePaaInn)
				{
					modifiedTime = LagDatoOgTidspunktGangtidBareForsteInnstempling(cargo, stempletTid,
					                                                               appSettings,
					                                                               t);
				}
				else
				{
					modifiedTime = GetRegistrationTimeModifiedByStartupClosedownTimes(cargo.RegistrationType, stempletTid, startUpTime,
					                                                                  closeDownTime);
				}
			}
			catch (CouldNotFindSetupException e)
			{
				Log.TraceCatch("Not finding an ApplikasjonsOppsett is OK - They probably don't have Gangtid. Exception ignored.", e);
				modifiedTime = cargo.RegistrationDateAndTime;
			}
			return modifiedTime;
		}

		private DateTime GetRegistrationTimeModifiedByTerminalStartUpTime(RegistreringCargo cargo,
			DateTime registrationDateTime, ITransactionHelper t, OppsettService os)
		{
			// The starting value is already in database format, so every return path yields a
			// formatted time.
			var returnElement = DataHelper.DateTime2dbDateTimeFormat(registrationDateTime);

			try
			{
				var startUpTimeFromAppOppsett = os.HentApplikasjonOppsett(cargo.PositionId, t).StartUpTimeTerminal;

				// int.MinValue marks an unset terminal start-up time. The time is then returned
				// unchanged.
				if (startUpTimeFromAppOppsett == int.MinValue)
				{
					return returnElement;
				}

				switch (cargo.RegistrationType)
				{
					// Only B2 and B5 are shifted. For example, 30 minutes turns a B2 at 16:00 into
					// 16:30.
					case "B2":
					case "B5":
					{
						returnElement = DataHelper.DateTime2dbDateTimeFormat(returnElement).AddMinutes(startUpTimeFromAppOppsett);
						break;
					}
				}
			}
			catch (CouldNotFindSetupException e)
			{
				Log.TraceCatch(
					"Not finding an ApplikasjonsOppsett is OK - They arent using terminal close-down time. Exception ignored.", e);
			}
			return returnElement;
		}

		/// <summary>
		/// Builds an in-stamp (B1, StempKode 1) one second before the triggering registration so it
		/// sorts first. For example, 08:00:00 becomes 07:59:59. At exactly 00:00:00 the times fall
		/// on 23:59:59 of the previous day while the date fields keep datoOgTid's date.
		/// </summary>
		private static RegistreringCargo GetRcAutoInn(RegistreringCargo cargo,
		                                              DateTime datoOgTid, DateTime tid,
		                                              RegistreringTypeMediumEnum registreringTypeMediumEnum)
		{
			var autoInnCargo = new RegistreringCargo
				{
					PositionId = cargo.PositionId,
					RegistrationType = "B1",
					StempKode = 1,
					Terminal = GetRegistrationConstant(registreringTypeMediumEnum),
					RegistrationDateAndTime = datoOgTid.AddSeconds(-1),
					Dato = datoOgTid.Date,
					Time = tid.AddSeconds(-1),
					RegistrationDate = datoOgTid.Date,
					RegistrationTimeCountedAs = tid.AddSeconds(-1),
					DateCountedAs = datoOgTid.Date,
					UserId = GetRegistrationUser(registreringTypeMediumEnum)
				};
			return autoInnCargo;
		}

		/// <summary>
		/// Builds a change-job stamp (FE) one second after the triggering registration for job
		/// jobbNr. For example, 08:00:00 becomes 08:00:01, so it follows the generated B1. The
		/// cargo's Pfelt1 to Pfelt5 are copied into the stamp fields StempPfelt1 to StempPfelt5.
		/// </summary>
		private static RegistreringCargo GetRcAutoChangeJobb(RegistreringCargo cargo,
		                                                     DateTime datoOgTid, DateTime tid,
		                                                     RegistreringTypeMediumEnum registreringTypeMediumEnum,
		                                                     long jobbNr)
		{
			// Generer parallelljobbregistrering
			var fiCargo = new RegistreringCargo
				{
					PositionId = cargo.PositionId,
					RegistrationType = "FE",
					StempKode = 1,
					Terminal = GetRegistrationConstant(registreringTypeMediumEnum),
					RegistrationDateAndTime = datoOgTid.AddSeconds(1),
					Dato = datoOgTid.Date,
					Time = tid.AddSeconds(1),
					RegistrationDate = datoOgTid.Date,
					RegistrationTimeCountedAs = tid.AddSeconds(1),
					DateCountedAs = datoOgTid.Date,
					UserId = GetRegistrationUser(registreringTypeMediumEnum),
					RegistrationJobId = jobbNr,
					StempPfelt1 = cargo.Pfelt1,
					StempPfelt2 = cargo.Pfelt2,
					StempPfelt3 = cargo.Pfelt3,
					StempPfelt4 = cargo.Pfelt4,
					StempPfelt5 = cargo.Pfelt5
				};
			return fiCargo;
		}

		private void RegistreringsProsessSteg1(RegistreringCargo cargo, DateTime dato, RegistreringTypeMediumEnum type,
		                                       ITransactionHelper t)
		{
			var oppdatereDagsSaldo = false;

			// WindowsOnline (office client) registrations always reset the day to uncalculated. From other media, CA and
			// CB registrations leave the day balance as it is.
			if (type == RegistreringTypeMediumEnum.WindowsOnline)
			{
				oppdatereDagsSaldo = true; //dagsadto skal oppdateres
			}
			else if (cargo.RegistrationType != "CA" && cargo.RegistrationType != "CB")
			{
				oppdatereDagsSaldo = true; //dagsadto skal oppdateres
			}

			// Marks the day uncalculated for the position so its balance is worked out again.
			if(oppdatereDagsSaldo)
				SettDagTilUberegnet(cargo.PositionId, dato, t);
            
            // produksjonsregistrering arbeidsordre
            if (cargo.RegistrationType == "CA")
            {
                // A CA production registration needs an employee-job link for its job on that
                // date. The link is created if missing, after the day reset.
                GetansattJobbCreateIfNotExists(cargo.PositionId, dato, cargo.RegistrationJobId, t);
            }
		}

        /// <summary>
        /// B1 adds startUpTime minutes and B2 adds closeDownTime minutes, and other types only get
        /// formatted. For example, B1 at 07:00 with 15 gives 07:15. Negative settings move the time
        /// earlier.
        /// </summary>
        private static DateTime GetRegistrationTimeModifiedByStartupClosedownTimes(string registrationType, DateTime registrationDateTime,
            int startUpTime, int closeDownTime)
		{
			switch (registrationType)
			{

				case "B1":
				{
						return DataHelper.DateTime2dbDateTimeFormat(registrationDateTime).AddMinutes(startUpTime);

				}
				case "B2":
					{
						return DataHelper.DateTime2dbDateTimeFormat(registrationDateTime).AddMinutes(closeDownTime);
				}
				default:
					{
						return DataHelper.DateTime2dbDateTimeFormat(registrationDateTime);
				}
					
			}

		}

		/// <summary>
		/// Only B1 stamps can receive travel time. The calculation schema for the stamp date (time
		/// stripped) gives the day-extension time and its direction flag. Registrations from one
		/// day before the stamp up to the stamp are then searched for an earlier B1. All other
		/// types return the formatted stamp time.
		/// </summary>
		private DateTime LagDatoOgTidspunktGangtidBareForsteInnstempling(RegistreringCargo rc, DateTime stempDatoOgTid, ApplikasjonOppsettCargo aoc, ITransactionHelper t)
		{
		    DateTime returnDateTime;
			if (rc.RegistrationType == "B1")
			{
                var aService = new AnsattTilordningService();
                var registreringDatoOgTid = DataHelper.DateTime2dbDateTimeFormat(stempDatoOgTid);
                var registreringDato = DataHelper.DateTime2dbDateTimeFormat(new DateTime(registreringDatoOgTid.Year, registreringDatoOgTid.Month, registreringDatoOgTid.Day));

				var beregningsskjemaCargo = aService.HentBeregningsSkjema(
					rc.PositionId, registreringDato, true, t);
				var tidDognUtvidelse = beregningsskjemaCargo.MSkjemaCargo.DognUtvidelse;
				var dognUtvidelse = beregningsskjemaCargo.MSkjemaCargo.DognUtvidelseMinus;

				returnDateTime = BeregnGangtidDersomForsteInnstempling(ListRegistreringerFraOgMedDatoTilOgMedDato(
                    rc.PositionId, registreringDatoOgTid.AddDays(-1), registreringDatoOgTid, t), dognUtvidelse, tidDognUtvidelse, aoc.GangtidInn, registreringDatoOgTid);

			}
			else
			{
				returnDateTime = DataHelper.DateTime2dbDateTimeFormat(stempDatoOgTid);
			}
		    return returnDateTime;
		}

		private static DateTime BeregnGangtidDersomForsteInnstempling(IEnumerable<KeyValuePair<int, RegistreringCargo>> rListe,
		                                                              int dognUtvidelse,
		                                                              DateTime tidDognUtvidelse, int gangtid, DateTime stempDatoOgTid)
		{
            // The day boundary and the returned time both come from the stamp time. The result is
            // the stamp time, with travel minutes added when this is the first in-stamp.
            var dateTimeNow = DataHelper.DateTime2dbDateTimeFormat(stempDatoOgTid);
			DateTime returnElement;
			var forsteRegistrering = true;
			if (dognUtvidelse == 1)
			{
                // With flag 1 the boundary is the day-extension time on the previous day. For
                // example, extension 06:00 and a stamp on day D at 07:00 give D-1 06:00. A B1 at
                // D-1 22:00 is at or after it, so no travel time is added.
                returnElement = DataHelper.DateTime2dbDateTimeFormat(new DateTime(dateTimeNow.Year, dateTimeNow.Month, dateTimeNow.Day, tidDognUtvidelse.Hour, tidDognUtvidelse.Minute, tidDognUtvidelse.Second));
				returnElement = returnElement.AddDays(-1);
				foreach (var registrering in rListe)
				{
				    var registreringCargo = registrering.Value;
				    if(registreringCargo.RegistrationType == "B1")
                        if (registreringCargo.RegistrationDateAndTime >= returnElement)
					{
							forsteRegistrering = false;
					}
				}
			}
			else if (dognUtvidelse == 0)
			{
                // With flag 0 the boundary is the extension time on the next day, and any B1 at or
                // before it in the list counts as an earlier in-stamp.
                var dateTimeTomorrow = dateTimeNow.AddDays(1);
                returnElement = DataHelper.DateTime2dbDateTimeFormat(new DateTime(dateTimeTomorrow.Year, dateTimeTomorrow.Month, dateTimeTomorrow.Day, tidDognUtvidelse.Hour, tidDognUtvidelse.Minute, tidDognUtvidelse.Second));
				foreach (var registrering in rListe)
				{
				    var registreringCargo = registrering.Value;
				    if (registreringCargo.RegistrationType == "B1")
                        if (registreringCargo.RegistrationDateAndTime <= returnElement)
                    {
					forsteRegistrering = false;
				}
			}

			}
			// For any flag other than 0 or 1 no B1 is examined, so travel time is always added.
			if (!forsteRegistrering)
			{
                return dateTimeNow;
			}

            return DataHelper.DateTime2dbDateTimeFormat(dateTimeNow).AddMinutes(gangtid);
		}

		/// <summary>
		/// Henter siste posterte (ikke korrigerte) registreringen for gjeldene person
		/// </summary>
		/// <param name="ansattNr"></param>
		public RegistreringCargo HentSisteGjeldendeRegistrering(long ansattNr)
		{
			return HentSisteGjeldendeRegistrering(ansattNr, null);
		}

		/// <summary>
		/// Henter siste posterte (ikke korrigerte) registreringen for gjeldene person
		/// </summary>
		/// <param name="ansattNr"></param>
		/// <param name="transaction"></param>
		internal RegistreringCargo HentSisteGjeldendeRegistrering(long ansattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(ansattNr, transaction);
			RegistreringCargo returnValue;
			var transactionHelper = DataHelper.GetTransactionObject(transaction);
			try
			{
				// Delegates to the SQL layer. Errors are logged with the employee number and
				// rethrown after the method's own transaction is aborted.
				returnValue = _registreringSqlDb.HentSisteGjeldendeRegistrering(ansattNr,
				                                                                transactionHelper);
			}
			catch (Exception ex)
			{
				Log.TraceCatch("En feil oppsto ved henting siste registrering for ansatt. Ansattnr: " + ansattNr, ex);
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
			Log.TraceExit(returnValue);
			return returnValue;
		}

        internal RegistreringCargo HentSisteGjeldendeRegistrationIForholdTilDato(long ansattNr, DateTime date, ITransactionHelper transaction)
        {
            var korreksjonService = new KorreksjonService();

            try
            {
                // Widens the cutoff to the end of the given minute. For example, 08:00:00 becomes
                // 08:00:59.999, so registrations later within the same minute count as at or
                // before it.
                var tillagsMinuttDato = date.AddMinutes(1);
                var tillagsMinuttDatoMinusEtMillisekund = tillagsMinuttDato.AddMilliseconds(-1); // fjerne tilleggs minutt for nøyaktig sammenligning

                // The caller's transaction is passed straight through. There is no own-transaction
                // handling here.
                return korreksjonService.HentsisteGjeldendeRegistreringIForholdTilDato(ansattNr, tillagsMinuttDatoMinusEtMillisekund, transaction);
            }
            catch (Exception e)
            {
                // Every failure becomes null. Callers then treat it as having no previous
                // registration, for example GenerateInRegistrationOvertime returns true and
                // UpdateStempCodeBasedOnLastRegistration leaves StempKode unchanged.
                Log.TraceCatch("Exception while calling HentSisteGjeldendeRegistreringIForholdTilDato. Ignoring exception and returning NULL to caller.", e);
                return null;
            }
        }

		#endregion

		#endregion
	}
}
