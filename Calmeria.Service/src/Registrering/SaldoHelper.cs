/*
 * Builds the short texts and balance values shown to an employee at a registration terminal. Saldo
 * answers balance queries: "F0" gives the last registered job, with counts when configured, and
 * "B0" gives four balance values chosen by the employee's current salary group.
 * SaldoAfterRegistration picks a reply after a registration from the stored online-reply setting
 * for its type. That setting may call for an employee name, a category balance, a job field, an
 * absence or overtime name, or a position-chain calculation. Every call builds its services anew,
 * so the only state kept between calls is the type list, the task handler and the last fetched
 * reply list.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataCollection;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Cargo.Shared;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Registrering
{
	/// <summary>
	/// Gets saldo for registration types.
	/// </summary>
	[GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "TODO - need to do code review of SaldoHelper. But it seems to work")]
	public class SaldoHelper
	{
		/// <summary>
		/// Fixed set of registration types sent to the online-reply lookup; the parameterless
		/// constructor fills it.
		/// </summary>
		readonly List<string> _registrationTypes;
		/// <summary>
		/// Replaced on every GetOnlineReplyCargo call and only read within that call.
		/// </summary>
		List<OnlineReplyCargo> _onlineReplyCargoes;
		/// <summary>
		/// Passed on to CalculationManager for online calculation replies; it stays null when the
		/// parameterless constructor is used.
		/// </summary>
		readonly ITaskHandler _taskhandler;

		/// <summary>
		/// Chains to the parameterless constructor first, so the type list is filled before the
		/// handler is stored.
		/// </summary>
		public SaldoHelper(ITaskHandler taskhandler) : this()
		{
			_taskhandler = taskhandler;
		}

		public SaldoHelper()
		{
			_registrationTypes = new List<string> { "F0", "B1", "B2", "B4", "B5", "FE", "B0", "CA", "CB" };
		}

		/// <summary>
		/// Only "F0" and "B0" are handled; any other type returns an empty dictionary.
		/// </summary>
		public Dictionary<SaldoRegistrationEnum, string> Saldo(string stemplingType, long employeeNr)
		{
			Dictionary<SaldoRegistrationEnum, string> registryDict = new Dictionary<SaldoRegistrationEnum, string>();

			switch (stemplingType)
			{
				case "F0":	//Registrering av bedrift 'Hva gjør du nå'
					registryDict = GetJobSaldo(employeeNr);
					break;
				case "B0":	//Registrering av saldo
					registryDict = GetSaldo(employeeNr);
					break;
			}


			return registryDict;
		}

		/// <summary>
		/// Gives back messages from the online reply for the registration
		/// </summary>
		/// <param name="registreringCargo"></param>
		/// <returns></returns>
		public (string[] messageFromOnlineCargo, bool activateScrolling) SaldoAfterRegistration(RegistreringCargo registreringCargo)
		{
			// Both slots start as null, and a slot no branch fills stays null in the result.
			string[] messageFromOnlineCargo = new string[2];
			bool activateScrolling = false;

			// With BpaMode "0" no lookup is made, and the result is two nulls with scrolling off.
			if (registreringCargo.BpaMode != "0")
			{
				// Types not listed here, as with BpaMode "0", give two nulls and no scrolling.
				switch (registreringCargo.RegistrationType)
				{
					case "B1":
						messageFromOnlineCargo = GetAnswerForInRegistration(registreringCargo, GetOnlineReplyCargo(registreringCargo.RegistrationType));
						// Scrolling is turned on only for B1, B2 and CB.
						activateScrolling = true;
						break;
					case "B2":
						messageFromOnlineCargo = GetAnswerForOutRegistration(registreringCargo, GetOnlineReplyCargo(registreringCargo.RegistrationType));
						activateScrolling = true;
						
						break;
					case "FE":
					case "FA":
					case "FB":
					case "FD":
					case "FC":
					case "FG":
					case "FH":
						messageFromOnlineCargo = GetJobRegistrationAnswer(registreringCargo, GetOnlineReplyCargo(registreringCargo.RegistrationType));
						break;
					case "KS":
						messageFromOnlineCargo = GetKstedName(registreringCargo);
						break;
					case "B6":		//Overtidstimer
						messageFromOnlineCargo = GetOvertimeText(registreringCargo);
						break;
					case "B4":		// Fravaer
					case "B5":
						messageFromOnlineCargo = GetAbsenceTekst(registreringCargo, GetOnlineReplyCargo(registreringCargo.RegistrationType));
						break;
					case "CA":	//Los shift
						// Only the first slot is set, to an empty string; the second stays null.
						messageFromOnlineCargo[0] = "";
						break;
					case "CB":  //Los employee, returns employee name
					{
						// The first and last names go into separate slots, unlike GetEmployeeName,
						// which joins them with a space.
						EmployeeService employeeService = new EmployeeService();
						EmployeeCargo employeeCargo = employeeService.GetEmployeeByPositionId(registreringCargo.PositionId, false);
						messageFromOnlineCargo[0] = employeeCargo.FirstName;
						messageFromOnlineCargo[1] = employeeCargo.LastName;
						activateScrolling = true;
						break;
					}
				}
			}
			return (messageFromOnlineCargo, activateScrolling);
		}

		/// <summary>
		/// Scans every overtime code and keeps the last one whose key equals the registration's
		/// code; with no match the first slot stays null.
		/// </summary>
		private string[] GetOvertimeText(RegistreringCargo registreringCargo)
		{
			string[] messageFromOnlineCargo = new string[2];
			GrunndataService grunndataService = new GrunndataService();
			Dictionary<int, string> overtimecodeDictionary = grunndataService.ListOvertidskode().KeyValueDictionary;
			foreach (KeyValuePair<int, string> overtimecode in overtimecodeDictionary)
			{
				if (overtimecode.Key == registreringCargo.RegistrationOvertimeCode)
				{
					messageFromOnlineCargo[0] = overtimecode.Value;
				}
			}
			return messageFromOnlineCargo;
		}

		/// <summary>
		/// The first slot holds the reply's fixed text and the second the absence name. The second
		/// is an empty string, not null, when no code matches.
		/// </summary>
		private string[] GetAbsenceTekst(RegistreringCargo cargo, OnlineReplyCargo replyCargo)
		{
			string[] messageFromOnlineCargo = new string[2];
			string absenceText = string.Empty;
			messageFromOnlineCargo[0] = replyCargo.FixedText;
			
			FravaerskodeService fravaerskodeService = new FravaerskodeService();
			// Copies the code service's values into a list and scans all of them; the last match
			// wins.
			List<FravaerskodeCargo> absenceCodeListById = new List<FravaerskodeCargo>(fravaerskodeService.ListAbsenceCode().Values);
			foreach (FravaerskodeCargo fravaerskode in absenceCodeListById)
			{
				if(fravaerskode.FravaerskodeNr == cargo.RegistrationAbsenceCode)
				{
					absenceText = fravaerskode.FravaerskodeNavn;
				}
			}
			messageFromOnlineCargo[1] = absenceText;
			return messageFromOnlineCargo;

		}

		/// <summary>
		/// Looks up the cost centers listed for the registration's position and puts the name of
		/// the one matching the registration's cost center in the first slot. With no match the
		/// slot stays null.
		/// </summary>
		public string[] GetKstedName(RegistreringCargo registreringCargo)
		{
			string[] messageFromOnlineCargo = new string[2];
			KostnadsstedService grunndata = new KostnadsstedService();
			var resultDict = grunndata.ListKostnadssted(registreringCargo.PositionId);
			foreach (KeyValuePair<long, string> kvp in resultDict)
			{
				if (registreringCargo.RegistrationCostCenterId == kvp.Key)
				{
					messageFromOnlineCargo[0] = kvp.Value;
				}

			}

			return messageFromOnlineCargo;
		}

		/// <summary>
		/// Get results for Jobs
		/// </summary>
		/// <param name="registreringCargo"></param>
		/// <param name="onLineReplycargo"></param>
		/// <returns></returns>
		private string[] GetJobRegistrationAnswer(RegistreringCargo registreringCargo, OnlineReplyCargo onLineReplycargo)
		{
			string[] messageFromOnlineCargo = new string[2];

			// Only a job-name reply or one of the five Pfield replies fills the first slot; any
			// other reply type leaves it null.
			switch (onLineReplycargo.RegistrationReplyType)
			{
				case (int) OnlineReplyTypeEnum.JobName:
					messageFromOnlineCargo[0] = GetJobName(registreringCargo);
					break;
				case (int)OnlineReplyTypeEnum.Pfield1:
				case (int)OnlineReplyTypeEnum.Pfield2:
				case (int)OnlineReplyTypeEnum.Pfield3:
				case (int)OnlineReplyTypeEnum.Pfield4:
				case (int)OnlineReplyTypeEnum.Pfield5:
					messageFromOnlineCargo[0] = GetPfeltValue(onLineReplycargo.RegistrationReplyType, registreringCargo);
					break;
			}
			
			return messageFromOnlineCargo;
		}

		/// <summary>
		/// Loads the registration's job and returns the Pfelt number that matches the reply type,
		/// so Pfield3 gives Pfelt3Nr. Any other type returns an empty string, though that job
		/// lookup still runs.
		/// </summary>
		private string GetPfeltValue(int onlineReplyTypeEnum, RegistreringCargo registreringCargo)
		{
			string pfeltValue = "";
			JobbService jobbService = new JobbService();
			var jobbCargo = jobbService.HentJobb(registreringCargo.RegistrationJobId);
			
			switch (onlineReplyTypeEnum)
			{
				case (int)OnlineReplyTypeEnum.Pfield1 :
					pfeltValue = jobbCargo.Pfelt1Nr;
					break;
				case (int)OnlineReplyTypeEnum.Pfield2 :
					pfeltValue = jobbCargo.Pfelt2Nr;
					break;
				case (int)OnlineReplyTypeEnum.Pfield3 :
					pfeltValue = jobbCargo.Pfelt3Nr;
					break;
				case (int)OnlineReplyTypeEnum.Pfield4 :
					pfeltValue = jobbCargo.Pfelt4Nr;
					break;
				case (int)OnlineReplyTypeEnum.Pfield5 :
					pfeltValue = jobbCargo.Pfelt5Nr;
					break;
			}
			return pfeltValue;
		}

		private string GetJobName(RegistreringCargo registreringCargo)
		{
			JobbService jobbService = new JobbService();
			return jobbService.HentJobb(registreringCargo.RegistrationJobId).Navn;
		}

		/// <summary>
		/// At most one reply type is matched. An online calculation runs the position chain for the
		/// registration's date and shows the result stored for the registration's own position. The
		/// Dictionary indexer throws KeyNotFoundException if that position is missing from the
		/// result.
		/// </summary>
		public string[] GetAnswerForOutRegistration(RegistreringCargo registreringCargo, OnlineReplyCargo onlineReplyCargo)
		{
			string[] messageFromOnlineCargo = new string[2];
			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.OnlineCalculation.GetHashCode())
			{
				CalculationManager calculationManager = new CalculationManager(registreringCargo.PositionId, registreringCargo.RegistrationDate, _taskhandler);
				Dictionary<long, CalculationResultCargo> resultDict = calculationManager.CalculatePositionChain(registreringCargo.PositionId, registreringCargo.RegistrationDate, true);
				CalculationResultCargo resultCargo = resultDict[registreringCargo.PositionId];
				messageFromOnlineCargo[0] = resultCargo.OnlineResponse;
			}
			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.EmployeeName.GetHashCode())
			{
				messageFromOnlineCargo[0] = GetEmployeeName(registreringCargo.PositionId);
			}
			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.FixedText.GetHashCode())
			{
				messageFromOnlineCargo[0] = onlineReplyCargo.FixedText;
			}
			return messageFromOnlineCargo;
		}

		/// <summary>
		/// Fetches the reply settings for the fixed type list and keeps the last entry whose type
		/// matches. With no match it returns a new OnlineReplyCargo, whose reply type then keeps
		/// the class default.
		/// </summary>
		private OnlineReplyCargo GetOnlineReplyCargo(string registrationType)
		{
			OnlineReplyService onlineReplyService = new OnlineReplyService();
			_onlineReplyCargoes = onlineReplyService.GetOnlineReply(_registrationTypes);
			OnlineReplyCargo onlineReplyCargo = new OnlineReplyCargo();
			foreach (OnlineReplyCargo obj in _onlineReplyCargoes)
			{
				if (obj.RegistrationType == registrationType)
				{
					onlineReplyCargo = obj;
				}
			}
			return onlineReplyCargo;
		}

		/// <summary>
		/// The name always goes in the first slot. The two balance variants add a balance in the
		/// second slot, "name = value" style. One takes its category from the reply setting, the
		/// other from the first balance category of the employee's salary group.
		/// </summary>
		public string[] GetAnswerForInRegistration(RegistreringCargo cargo, OnlineReplyCargo onlineReplyCargo)
		{
			string[] messageFromOnlineCargo = new string[2];

			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.EmployeeName.GetHashCode())
			{
				messageFromOnlineCargo[0] = this.GetEmployeeName(cargo.PositionId);
			}
			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.EmployeeNameAndBalance.GetHashCode())
			{
				messageFromOnlineCargo[0] = this.GetEmployeeName(cargo.PositionId);
				messageFromOnlineCargo[1] = this.GetSaldoForCategory(cargo.PositionId, onlineReplyCargo.CategoryID, true);
			}
			if (onlineReplyCargo.RegistrationReplyType == OnlineReplyTypeEnum.EmployeeNameAndBalanceForCategoryInSalaryGroup.GetHashCode())
			{
				messageFromOnlineCargo[0] = this.GetEmployeeName(cargo.PositionId);
				messageFromOnlineCargo[1] = this.GetSaldoForCategory(cargo.PositionId, this.GetCategoryFromLonnsgruppe(cargo.PositionId) ,true); 
			}
			return messageFromOnlineCargo;
		}

		

		/// <summary>
		/// The long argument selects the employee-number overload, which first resolves the current
		/// salary group number.
		/// </summary>
		private int GetCategoryFromLonnsgruppe(long employeeNr)
		{
			return this.GetLonnsgruppeCargo(employeeNr).KategoriSaldo1;
		}

		/// <summary>
		/// Scans all salary-group balances and keeps the last one whose category matches. Hours
		/// mode shows ResultatTimer and Days mode shows ResultatDager, optionally prefixed, e.g.
		/// "Ferie = 12" for a category named Ferie. Other modes, or no match, give an empty string.
		/// </summary>
		private string GetSaldoForCategory(long employeeNr, int categoryNumber, bool withCategoryName)
		{
			string saldoForCategory = "";
			ResultatService resultatService = new ResultatService();
			var hentLonnsGruppeSaldo = resultatService.HentLonnsGruppeSaldo(employeeNr);
			foreach (KeyValuePair<int, LonnsgruppeSaldoCargo> saldo in hentLonnsGruppeSaldo)
			{
				LonnsgruppeSaldoCargo lonnsgruppeSaldoCargo = saldo.Value;
				if (lonnsgruppeSaldoCargo.KategoriNr == categoryNumber)
				{
					if (lonnsgruppeSaldoCargo.VisningsModus == VisningsModusEnum.Hours)
					{
						if (withCategoryName)
						{
							saldoForCategory = lonnsgruppeSaldoCargo.KategoriNavn + " = " + lonnsgruppeSaldoCargo.ResultatTimer;
						}
						else
						{
							saldoForCategory = lonnsgruppeSaldoCargo.ResultatTimer;
						}
					}
					if (lonnsgruppeSaldoCargo.VisningsModus == VisningsModusEnum.Days)
					{
						if (withCategoryName)
						{
							saldoForCategory = lonnsgruppeSaldoCargo.KategoriNavn + " = " + lonnsgruppeSaldoCargo.ResultatDager;
						}
						else
						{
							saldoForCategory = lonnsgruppeSaldoCargo.ResultatDager;
						}
					}
				}
			}
			return saldoForCategory;
		}

		private string GetEmployeeName(long positionId)
		{
			EmployeeService ansattService = new EmployeeService();
			EmployeeCargo ansattCargo = ansattService.GetEmployeeByPositionId(positionId, false);
			return ansattCargo.FirstName + " " + ansattCargo.LastName;
		}

		/// <summary>
		/// GetsSaldo
		/// </summary>
		/// <param name="employeeNumber"></param>
		/// <returns></returns>
		private Dictionary<SaldoRegistrationEnum, string> GetSaldo(long employeeNumber)
		{
			// Fails with RegistrationException when the salary group cannot be loaded, before any
			// balance is read.
			LonnsgruppeCargo lonnsgruppeCargo = this.GetLonnsgruppeCargo(employeeNumber);
			AnsattService ansattService = new AnsattService();
			ansattService.IsItDoneCalculationOnEmployee(employeeNumber);
			Dictionary<SaldoRegistrationEnum, string> resultDictionary = this.GetSaldoValueForCategory(employeeNumber, lonnsgruppeCargo);
			return resultDictionary;
		}

		/// <summary>
		/// Returns int.MinValue when the stored vacation-code value is empty. A non-numeric value
		/// gives 0, because int.TryParse sets its out argument to 0 on failure.
		/// </summary>
		public int GetVecationNumber()
		{
			int vecationNumber = int.MinValue;
			GrunndataService grunndataService = new GrunndataService();
			string wt_System_Verdi = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode);
			if (wt_System_Verdi != string.Empty)
			{
				int.TryParse(wt_System_Verdi, out vecationNumber);
			}
			return vecationNumber;
		}

		/// <summary>
		/// Maps the salary group's four balance categories to SaldoValue1 to SaldoValue4 as bare
		/// values without names. Each call fetches the employee's balances again.
		/// </summary>
		private Dictionary<SaldoRegistrationEnum, string> GetSaldoValueForCategory(long employeeNumber, LonnsgruppeCargo lonnsgruppeCargo)
		{
			return new Dictionary<SaldoRegistrationEnum, string>
					{
						{SaldoRegistrationEnum.SaldoValue1, this.GetSaldoForCategory(employeeNumber, lonnsgruppeCargo.KategoriSaldo1, false)},
						{SaldoRegistrationEnum.SaldoValue2, this.GetSaldoForCategory(employeeNumber, lonnsgruppeCargo.KategoriSaldo2, false)},
						{SaldoRegistrationEnum.SaldoValue3, this.GetSaldoForCategory(employeeNumber, lonnsgruppeCargo.KategoriSaldo3, false)},
						{SaldoRegistrationEnum.SaldoValue4, this.GetSaldoForCategory(employeeNumber, lonnsgruppeCargo.KategoriSaldo4, false)}
					};
		}

		/// <summary>
		/// Henter lønnsgruppe
		/// </summary>
		/// <param name="employeeNumber"></param>
		/// <returns></returns>
		private LonnsgruppeCargo GetLonnsgruppeCargo(long employeeNumber)
		{
			int lonnsgruppeNr = this.GetLonnsgruppeNr(employeeNumber);
			return this.GetLonnsgruppeCargo(lonnsgruppeNr);
		}

		/// <summary>
		/// Any exception from the lookup is replaced by a RegistrationException, and the original
		/// exception is not kept.
		/// </summary>
		private LonnsgruppeCargo GetLonnsgruppeCargo(int lonnsgruppeNr)
		{
			GrunndataService grunndataService = new GrunndataService();
			try
			{
				return grunndataService.HentLonnsgruppe(lonnsgruppeNr);
			}
			catch (Exception)
			{
				throw new RegistrationException("Could not find lonnsgruppe");
			}
		}

		/// <summary>
		/// Keeps the group of the last entry, in list order, whose start time is not after now.
		/// With one entry that started last month and one that starts next month, the first group
		/// is used. With no started entry, 0 is returned and passed on to the group lookup.
		/// </summary>
		private int GetLonnsgruppeNr(long employeeNumber)
		{
			AnsattService ansattService = new AnsattService();
			RelationValueList<long, int, DateTime> ansattLonnsgruppes = ansattService.ListAnsattLonnsgruppe(employeeNumber);
			int lonngsgruppeNr = 0;
			foreach (Triple<long, int, DateTime> triple in ansattLonnsgruppes)
			{
				if (triple.Third <= DateTime.Now)
				{
					lonngsgruppeNr = triple.Second;
				}
			}
			return lonngsgruppeNr;
		}

		/// <summary>
		/// Uses the employee's last job registration up to now and loads that job by its id.
		/// </summary>
		private JobbCargo GetLastRegistredJobForEmployee(long ansattNr)
		{
			RegistreringService registreringService = new RegistreringService();
			JobbService jobbService = new JobbService();
			var lastJoBbRegisteredForEmployee = registreringService.GetLastJobRegisteredForEmployee(ansattNr, DateTime.Now);
			return jobbService.HentJobb(lastJoBbRegisteredForEmployee.RegistrationJobId);
		}

		private Dictionary<SaldoRegistrationEnum, string> GetJobSaldo(long employeeNr)
		{
			Dictionary<SaldoRegistrationEnum, string> saldoInformation = new Dictionary<SaldoRegistrationEnum, string>();

			// Counts are added only when the B0 terminal answer is set to JobNameWithNumbersAndDefects. Any other
			// setting gives the job name alone.
			bool onlyJobName = this.ShouldRetrunOnlyJobNotNumbersAndVaste();

			try
			{
				// An exception here or in the count lookup is caught below. If the job name was
				// already added, the dictionary then holds both JobName and ErrorMessage.
				JobbCargo lastRegsitredJobForEmployee = GetLastRegistredJobForEmployee(employeeNr);
				saldoInformation.Add(SaldoRegistrationEnum.JobName, lastRegsitredJobForEmployee.Navn);
	
				if (!onlyJobName)
				{
					JobbService jobbService = new JobbService();
					Pair<double, double> countAndDisabledShipForJob = jobbService.GetCountAndDisabledShipForJob(lastRegsitredJobForEmployee.Nr);
					// Invariant culture keeps a decimal point whatever the server culture, so 2.5
					// is sent as "2.5".
					saldoInformation.Add(SaldoRegistrationEnum.Count, countAndDisabledShipForJob.First.ToString(System.Globalization.CultureInfo.InvariantCulture));
					saldoInformation.Add(SaldoRegistrationEnum.DisabledShip, countAndDisabledShipForJob.Second.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
			}
			catch (Exception)
			{
				saldoInformation.Add(SaldoRegistrationEnum.ErrorMessage, WinTid.CouldNotfindJobb);
			}



			return saldoInformation;
		}

		/// <summary>
		/// Starts from true, so only a B0 terminal answer equal to JobNameWithNumbersAndDefects
		/// turns the counts on.
		/// </summary>
		private bool ShouldRetrunOnlyJobNotNumbersAndVaste()
		{
			bool onlyJobname = true;

			GrunndataService grunndataService = new GrunndataService();
			if (grunndataService.GetValueForTerminalAnswer("B0") == (int)OnlineReplyTypeEnum.JobNameWithNumbersAndDefects)
			{
				onlyJobname = false;
			}

			return onlyJobname;
		}
	}
}
