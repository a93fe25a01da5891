/*
 * Represents one scheduled program: when it should run, its nine typed parameters, the last time
 * it ran, and change tracking for saving. The static catalogue from ProgramAndParameterCargoList
 * gives, for each known program, whether each parameter field is disabled, optional or required.
 * GetDisplayName and ValidateParameters both find the catalogue entry whose ProgramName matches
 * this program's. RunType is worked out again on every read from RunOnce, the weekday flags and
 * RunDay, and CalculateNextRunDate branches on it. It compares LastRun with the relevant
 * occurrence to choose between a catch-up time, which may already be past, and a future time.
 * Enterprise Library validation runs the attribute validators plus the two [SelfValidation]
 * methods at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using ProtoBuf;

using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

using SupportLibrary.SupportLib;

using log4net;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.WintidScheduler
{
	/// <summary>
	/// HasSelfValidation makes the Enterprise Library validator also call every method marked
	/// [SelfValidation] here, namely ValidateSchedule and ValidateParameters, in addition to the
	/// property attribute validators.
	/// </summary>
	[HasSelfValidation()]
	[Serializable()]
	public class ProgramCargo : IPersistable
	{
		/// <summary>
		/// Builds the catalogue of supported programs, keyed by program number, with the visibility
		/// or requirement rule for each of the nine parameter fields. A new dictionary and list are
		/// built on every call, so GetDisplayName and ValidateParameters pay that cost each time
		/// they run. Only Required is acted on in this class; Optional and Disabled are carried for
		/// callers that decide field visibility.
		/// </summary>
		public static GeneriskIdOgCargoListe<int,ProgramAndParameterCargo> ProgramAndParameterCargoList()
		{
			// Each key repeats the entry's first constructor argument. The numbering has gaps (3,
			// 10, 15 to 17 and 23 are absent). Entry 33 uses the longer constructor, which also
			// takes nine parameter labels; only the sixth label is set there. The nine enum
			// arguments map in order to Field1..Field9, whose types are noted beside them and
			// match the types of ProgramParameter1..9.
			return new GeneriskIdOgCargoListe<int, ProgramAndParameterCargo>( new Dictionary<int, ProgramAndParameterCargo>() {
				#region PT_Programs

				{ 1, new ProgramAndParameterCargo(     1, 				WinTid.Beregningsprogram
														, "Beregningsprogram"								//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Optional 				//	Field4 - long
														, ProgramParameterFieldEnum.Optional 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 2, new ProgramAndParameterCargo   ( 2, WinTid.ProgramAbsenceAccount
														, "Berfravaer"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },


				{ 4, new ProgramAndParameterCargo   ( 4, WinTid.ProgramHolidaysSetUp
														, "Helligdager"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 5, new ProgramAndParameterCargo   ( 5, WinTid.ProgramYearlyCalenderSetUp
														, "Årskalender"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 6, new ProgramAndParameterCargo   ( 6, WinTid.DeleteYearCalendar
														, "Sletting av årskalender"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 7, new ProgramAndParameterCargo   ( 7, WinTid.DeleteLogg
														, "Sletting av logg"								//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Optional 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },


				{ 8, new ProgramAndParameterCargo   ( 8, WinTid.DeleteHolidays
														, "Sletting av helligdager"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },
				
				{ 9, new ProgramAndParameterCargo   ( 9, WinTid.DeleteCalendar
														, "Sletting av kalender"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },
				
				{ 11, new ProgramAndParameterCargo   ( 11, WinTid.ProgramCalenderSetUp
														, "Kalender"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 12, new ProgramAndParameterCargo   ( 12, WinTid.DeleteTimeData
														, "Sletting av tidsdata"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Required 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 13, new ProgramAndParameterCargo   ( 13, WinTid.DeleteInData
														, "Sletting av inndata"								//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Required 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 14, new ProgramAndParameterCargo   ( 14, WinTid.SummerWintertime
														, "Sommer/Vintertid"								//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 18, new ProgramAndParameterCargo   ( 18, WinTid.ProgramCheckAbsenceSetUp
														, "fravsjekk"								//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Optional 				//	Field7 - text
														, ProgramParameterFieldEnum.Optional 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 19, new ProgramAndParameterCargo   ( 19, WinTid.AbsenceReturnTESS
														, "TESS tilbakekomst"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 20, new ProgramAndParameterCargo   ( 20, WinTid.SickLeaveFollowUp
														, "Sykeoppfølging"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Optional 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 21, new ProgramAndParameterCargo   ( 21, WinTid.WinTid_Leder_Kategorivarsler
														, "Kategorivarsler"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Optional 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 22, new ProgramAndParameterCargo   ( 22, WinTid.WinTid_Leder_EmailNotificationsForUnapprovedDay
														, "Email notifications for unapproved days"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Optional 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Required 				//	Field7 - text
														, ProgramParameterFieldEnum.Required 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 24, new ProgramAndParameterCargo   ( 24, WinTid.Wintid_Scheduler_ShiftPlan
														, "ShiftPlan"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 25, new ProgramAndParameterCargo   ( 25, WinTid.WinTidSchedulerExportToDvh
														, "ExportToDataWareHouse"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Required 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },
				
				{ 26, new ProgramAndParameterCargo   ( 26, WinTid.Wintid_Scheduler_ArchiveTotals
														, "ArchiveTotals"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Required 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 27, new ProgramAndParameterCargo   ( 27, WinTid.WinTid_Generell_DeletingAtResignDate
														, "Delete at resign date"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 28, new ProgramAndParameterCargo   ( 28, WinTid.WinTid_Scheduler_DeleteEmployees
														, "Sletting av sluttede"							//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Required 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 29, new ProgramAndParameterCargo   ( 29, WinTid.Wintid_Scheduler_AMLCalculation
														, "AML Calculation"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },
				
				{ 30, new ProgramAndParameterCargo   ( 30, WinTid.SendEmployeeDeadlineReminders
														, "Employee Deadline Reminders and Warnings"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 31, new ProgramAndParameterCargo   ( 31, WinTid.SendManagerDeadlineReminders
														, "Manager Deadline Reminders and Warnings"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 32, new ProgramAndParameterCargo   ( 32, WinTid.WinTidApiNotifyManagersOfRejectedResults
														, "Notify managers of failed export transactions"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 33, new ProgramAndParameterCargo   ( 33, WinTid.ExportToApiResendUnconfirmedTransactions
														, "Export to api resend unconfirmed transactions"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Required 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														, null 												// Parameter1 Label
														, null 												// Parameter2 Label
														, null 												// Parameter3 Label
														, null 												// Parameter4 Label
														, null 												// Parameter5 Label
														, WinTid.ExportToApiResendUnconfirmedTransactionsOlderThan // Parameter6 Label
														, null 												// Parameter7 Label
														, null 												// Parameter8 Label
														, null 												// Parameter9 Label
														) },

				{ 34, new ProgramAndParameterCargo   ( 34, WinTid.AmlViolationWarnings
														, "Send WEA Violation Warnings"										//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },

				{ 35, new ProgramAndParameterCargo   ( 35, WinTid.MPSExport
														, "MPS Export"																		//Fields and their visibility/mandatory
														, ProgramParameterFieldEnum.Disabled 				//	Field1 - int					
														, ProgramParameterFieldEnum.Disabled 				//	Field2 - datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field3 - Datetime
														, ProgramParameterFieldEnum.Disabled 				//	Field4 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field5 - long
														, ProgramParameterFieldEnum.Disabled 				//	Field6 - int
														, ProgramParameterFieldEnum.Disabled 				//	Field7 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field8 - text
														, ProgramParameterFieldEnum.Disabled 				//	Field9 - text
														) },
				#endregion
			}, false );
		}
		#region Private Members
		
		//in DB
		private int _programNumber = int.MinValue;
		/// <summary>
		/// Defaults to empty, which fails the 1 to 80 length validator on PcName, so a program
		/// created with the parameterless constructor must have a PC name set before it validates.
		/// </summary>
		private string _pcName = string.Empty;
		/// <summary>
		/// Only the Interval value is inspected in this class (in GetRunType); the other run types
		/// come from the weekday flags and RunDay.
		/// </summary>
		private ProgramRunOnceEnum _runOnce;
		/// <summary>
		/// Only the date part matters. The constructor and the RunDate setter strip the time, and
		/// the Yearly calculation adds RunTime to it.
		/// </summary>
		private DateTime _runDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// Only the time of day matters. It is always stored on the DATETIME_MINVALUE_FOR_WINTID
		/// day so that values can be compared by time alone.
		/// </summary>
		private DateTime _runTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		/// <summary>
		/// Day of month for the Monthly run type. int.MinValue means unset, and any value above 0
		/// switches RunType to Monthly unless Interval or a weekday flag takes precedence.
		/// </summary>
		private int _runDay = int.MinValue;
		private bool _runMonday;
		private bool _runTuesday;
		private bool _runWednesday;
		private bool _runThursday;
		private bool _runFriday;
		private bool _runSaturday;
		private bool _runSunday;
		private string _programName = string.Empty;
		private string _programType = string.Empty;
		/// <summary>
		/// Each parameter starts at its type's "not set" sentinel: int.MinValue, long.MinValue,
		/// DATETIME_MINVALUE_FOR_WINTID or empty string. ValidateParameters tests these exact
		/// sentinels to detect a missing Required parameter.
		/// </summary>
		private int _programParameter1 = int.MinValue;
		private DateTime _programParameter2 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _programParameter3 = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private long _programParameter4 = long.MinValue;
		private long _programParameter5 = long.MinValue;
		private int _programParameter6 = int.MinValue;
		private string _programParameter7 = string.Empty;
		private string _programParameter8 = string.Empty;
		private string _programParameter9 = string.Empty;
		/// <summary>
		/// Time of the last run. CalculateNextRunDate compares it with the scheduled occurrence to
		/// decide whether a run is still owed.
		/// </summary>
		private DateTime _lastRun = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

		//other
		private bool _isChanged;
		/// <summary>
		/// True for an instance made with the parameterless constructor and false for one made with
		/// the full constructor. Only the property setter changes it afterwards.
		/// </summary>
		private bool _isNew;
		/// <summary>
		/// When true, CalculateNextRunDate returns DATETIME_MAXVALUE_FOR_WINTID and
		/// ValidateSchedule skips all checks.
		/// </summary>
		private bool _isDisabled;

		/// <summary>
		/// Minutes between runs for the Interval run type. CalculateNextRunDate throws if it is
		/// null when the run type is Interval.
		/// </summary>
		private int? _intervalMinutes;

		#endregion

		#region Constructors
		/// <summary>
		/// Leaves every field at its sentinel default, so the instance counts as new and unchanged
		/// until a setter changes a value.
		/// </summary>
		public ProgramCargo()
		{
			this._isNew = true;//Default is true because cargo collections etc will be created empty
		}
		/// <summary>
		/// Builds an instance from stored values. It assigns the fields directly rather than
		/// through the setters, so _isChanged stays false and is then set false explicitly.
		/// </summary>
		public ProgramCargo( 
			int programNumber
			, string pcName
			, ProgramRunOnceEnum runOnce
			, DateTime runDate
			, DateTime runTime
			, int runDay
			, bool runMonday
			, bool runTuesday
			, bool runWednesday
			, bool runThursday
			, bool runFriday
			, bool runSaturday
			, bool runSunday
			, string programName
			, string programType
			, int programParameter1
			, DateTime programParameter2
			, DateTime programParameter3
			, long programParameter4
			, long programParameter5
			, int programParameter6
			, string programParameter7
			, string programParameter8
			, string programParameter9
			, DateTime lastRun
			, bool isDisabled
			, int? intervalMinutes
		)
		{
			this._programNumber = programNumber;
			this._pcName = pcName;
			this._runOnce = runOnce;
			// Keeps only the time of day. For example, a runTime of any date at 14:30 becomes the
			// DATETIME_MINVALUE_FOR_WINTID day at 14:30, the same normalisation the RunTime setter
			// applies.
			this._runTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() + runTime.TimeOfDay;
			this._runDate = runDate.Date;//Always Time=00:00:00:000000
			this._runDay = runDay;
			this._runMonday = runMonday;
			this._runTuesday = runTuesday;
			this._runWednesday = runWednesday;
			this._runThursday = runThursday;
			this._runFriday = runFriday;
			this._runSaturday = runSaturday;
			this._runSunday = runSunday;
			this._programName = programName;
			this._programType = programType;
			this._programParameter1 = programParameter1;
			this._programParameter2 = programParameter2;
			this._programParameter3 = programParameter3;
			this._programParameter4 = programParameter4;
			this._programParameter5 = programParameter5;
			this._programParameter6 = programParameter6;
			this._programParameter7 = programParameter7;
			this._programParameter8 = programParameter8;
			this._programParameter9 = programParameter9;
			this._lastRun = lastRun;
			this._isDisabled = isDisabled;
			this._intervalMinutes = intervalMinutes;
			// A freshly loaded instance counts as unchanged and not new, so it is not treated as
			// needing an insert or update until a setter changes a value.
			this._isChanged = false;
			this._isNew = false;
			GetRunType();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Like every other mutable property here, the setter raises _isChanged only when the value
		/// actually differs. Assigning the same value keeps the object clean.
		/// </summary>
		public int ProgramNumber
		{
			get { return _programNumber; }
			set
			{
				if (_programNumber != value) { _isChanged = true; }
				_programNumber = value;
			}
		}
		/// <summary>
		/// The empty default fails this validator, so a PC name of 1 to 80 characters is required.
		/// The message text comes from the WinTid resources.
		/// </summary>
		[StringLengthValidator(1, 80, Ruleset = "",
		MessageTemplateResourceName = "Validation_FieldMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public string PcName
		{
			get { return _pcName; }
			set
			{
				if (_pcName != value) { _isChanged = true; }
				_pcName = value;
			}
		}
		public ProgramRunOnceEnum RunOnce
		{
			get { return _runOnce; }
			set
			{
				if (_runOnce != value) { _isChanged = true; }
				_runOnce = value;
			}
		}
		/// <summary>
		/// The setter stores every time on the DATETIME_MINVALUE_FOR_WINTID day. This range check
		/// therefore passes only when that day is the one named in the attribute's bounds, and then
		/// it accepts any time of day.
		/// </summary>
		[DateTimeRangeValidator("2000-01-01T00:00:00", "2000-01-01T23:59:59",
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public DateTime RunTime
		{
			get { return _runTime; }
			set {
				if (_runTime != value) { _isChanged = true; }
				// The date part of the incoming value is dropped and only its time of day is kept
				// on the fixed day, so callers may pass a full timestamp.
				_runTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID() + value.TimeOfDay;
			}
		}
		public DateTime RunDate
		{
			get { return _runDate; }
			set {
				if (_runDate.Date != value) { _isChanged = true; }
				// The time part is discarded, so RunDate always holds midnight of the chosen day.
				_runDate = value.Date;
			}
		}
		/// <summary>
		/// The lower bound is int.MinValue so that the unset sentinel passes. The upper bound of 31
		/// stops impossible days of month, but zero and negative values are not rejected here.
		/// </summary>
		[RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, 31, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public int RunDay
		{
			get { return _runDay; }
			set {
				if (_runDay != value) { _isChanged = true; }
				_runDay = value;
			}
		}
		public bool RunMonday
		{
			get { return _runMonday; }
			set
			{
				if (_runMonday != value) { _isChanged = true; }
				_runMonday = value;
			}

		}
		public bool RunTuesday
		{
			get { return _runTuesday; }
			set {
				if (RunTuesday != value) { _isChanged = true; }
				_runTuesday = value; }

		}
		public bool RunWednesday
		{
			get { return _runWednesday; }
			set {
				if (_runWednesday != value) { _isChanged = true; }
				_runWednesday = value; }

		}
		public bool RunThursday
		{
			get { return _runThursday; }
			set
			{
				if (_runThursday != value) { _isChanged = true; }
				_runThursday = value;
			}

		}
		public bool RunFriday
		{
			get { return _runFriday; }
			set
			{
				if (_runFriday != value) { _isChanged = true; }
				_runFriday = value;
			}

		}
		public bool RunSaturday
		{
			get { return _runSaturday; }
			set
			{
				if (_runSaturday != value) { _isChanged = true; }
				_runSaturday = value;
			}

		}
		public bool RunSunday
		{
			get { return _runSunday; }
			set
			{
				if (_runSunday != value) { _isChanged = true; }
				_runSunday = value;
			}

		}
		/// <summary>
		/// This is the dirty flag that every setter raises. The public setter lets the persistence
		/// layer clear it after saving.
		/// </summary>
		public bool IsChanged
		{
			get { return _isChanged; }
			set { this._isChanged = value; }
		}
		public string ProgramName
		{
			get { return _programName; }
			set
			{
				if (_programName != value)
				{
					_isChanged = true;
				}
				_programName = value;
			}
		}

		/// <summary>
		/// Resolved from the catalogue on each read, falling back to ProgramName when no catalogue
		/// entry matches.
		/// </summary>
		public string DisplayName
		{
			get { return GetDisplayName();  }
		}

		public string ProgramType
		{
			get { return _programType; }
			set
			{
				if (_programType != value)
				{
					_isChanged = true;
				}
				_programType = value;
			}
		}

		/// <summary>
		/// With Or composition the value passes if either range validator passes: 1998 to 2999
		/// (1997 exclusive, 2999 inclusive), or exactly int.MinValue, meaning unset. For example,
		/// 2500 and int.MinValue pass, while 1997 and 0 fail.
		/// </summary>
		[ValidatorComposition(Microsoft.Practices.EnterpriseLibrary.Validation.CompositionType.Or)]
		[RangeValidator(1997, RangeBoundaryType.Exclusive, 2999, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		[RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MinValue, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public int ProgramParameter1
		{
			get { return _programParameter1; }
			set
			{
				if (_programParameter1 != value)
				{
					_isChanged = true;
				}
				_programParameter1 = value;
			}
		}
		/// <summary>
		/// Unset is DATETIME_MINVALUE_FOR_WINTID, the value ValidateParameters compares against
		/// when this field is Required.
		/// </summary>
		public DateTime ProgramParameter2
		{
			get { return _programParameter2; }
			set
			{
				if (_programParameter2 != value)
				{
					_isChanged = true;
				}
				_programParameter2 = value;
			}
		}
		public DateTime ProgramParameter3
		{
			get { return _programParameter3; }
			set
			{
				if (_programParameter3 != value)
				{
					_isChanged = true;
				}
				_programParameter3 = value;
			}
		}
		[RangeValidator(long.MinValue, RangeBoundaryType.Inclusive, long.MaxValue, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public long ProgramParameter4
		{
			get { return _programParameter4; }
			set
			{
				if (_programParameter4 != value)
				{
					_isChanged = true;
				}
				_programParameter4 = value;
			}
		}
		[RangeValidator(long.MinValue, RangeBoundaryType.Inclusive, long.MaxValue, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public long ProgramParameter5
		{
			get { return _programParameter5; }
			set
			{
				if (_programParameter5 != value)
				{
					_isChanged = true;
				}
				_programParameter5 = value;
			}
		}
		[RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive,
		MessageTemplateResourceName = "Validation_FieldValueMustBeBetween",
		MessageTemplateResourceType = typeof(WinTid))]
		public int ProgramParameter6
		{
			get { return _programParameter6; }
			set
			{
				if (_programParameter6 != value)
				{
					_isChanged = true;
				}
				_programParameter6 = value;
			}
		}
		public string ProgramParameter7
		{
			get { return _programParameter7; }
			set
			{
				if (_programParameter7 != value)
				{
					_isChanged = true;
				}
				_programParameter7 = value;
			}
		}
		public string ProgramParameter8
		{
			get { return _programParameter8; }
			set
			{
				if (_programParameter8 != value)
				{
					_isChanged = true;
				}
				_programParameter8 = value;
			}
		}
		public string ProgramParameter9
		{
			get { return _programParameter9; }
			set
			{
				if (_programParameter9 != value)
				{
					_isChanged = true;
				}
				_programParameter9 = value;
			}
		}
		/// <summary>
		/// Setting this after a run moves the result of CalculateNextRunDate on, because every run
		/// type compares against it. The Interval type adds minutes directly to it.
		/// </summary>
		public DateTime LastRun
		{
			get { return _lastRun; }
			set
			{
				if (_lastRun != value)
				{
					_isChanged = true;
				}
				_lastRun = value;
			}
		}
		/// <summary>
		/// The caller can set this, for example to clear it once the entry has been stored.
		/// </summary>
		public bool IsNew
		{
			get { return _isNew; }
			set { this._isNew = value; }
		}

		/// <summary>
		/// Maps the weekday to its flag. The result is true only when that day's Run flag is set.
		/// </summary>
		public bool RunWeekly(DayOfWeek dayOfWeek)
		{
			bool shouldRun = false;

			switch (dayOfWeek)
			{
				case DayOfWeek.Monday: if (RunMonday) { shouldRun = true; } break;
				case DayOfWeek.Tuesday: if (RunTuesday) { shouldRun = true; } break;
				case DayOfWeek.Wednesday: if (RunWednesday) { shouldRun = true; } break;
				case DayOfWeek.Thursday: if (RunThursday) { shouldRun = true; } break;
				case DayOfWeek.Friday: if (RunFriday) { shouldRun = true; } break;
				case DayOfWeek.Saturday: if (RunSaturday) { shouldRun = true; } break;
				case DayOfWeek.Sunday: if (RunSunday) { shouldRun = true; } break;
			}
			return shouldRun;
		}

		#region //  RunMonthly 
		/// <summary>
		/// Used when a program is configured to run on a specific day of the month, 
		/// e.g not on specific dates but "the fifth and twentieth of a month".
		/// </summary>
		#endregion
		public bool RunMonthly(int dayOfMonth)
		{
			bool shouldRun = false;
			
			// An unset RunDay (int.MinValue) never matches. Otherwise the result is true only when
			// dayOfMonth equals RunDay exactly, so RunDay 31 never matches in a 30-day month.
			if(RunDay != int.MinValue)
				if (dayOfMonth == this.RunDay) { shouldRun = true; }

			return shouldRun;
		}

		#region //  CalculateNextRunDate 
		/// <summary>
		/// Calculate the next start date/time for the program. Compares the this programcargos settings against 
		/// the defaulted startDateTime param, while comparing with LastRun to determine its next run date.
		/// </summary>
		#endregion

		public DateTime CalculateNextRunDate()
		{
			// Uses local time, so the result is in the same time basis as DateTime.Now.
			return CalculateNextRunDate(DateTime.Now);
		}

		public DateTime CalculateNextRunDate(DateTime startDateTime)
		{
			var nextRunTime = startDateTime;

			// Disabled programs get the maximum date, which places them after any real run time.
			if (IsDisabled)
				return PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

			switch (RunType)
			{
				case ProgramRunTypeEnum.Yearly:

					// Yearly runs once on RunDate at RunTime. Once LastRun has reached that
					// moment, the result is the maximum date. Until then, the same RunDate moment
					// is returned even if it is already in the past.
					if (LastRun >= RunDate.Date + RunTime.TimeOfDay)
						return PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

					// Rebuilds the time from hours, minutes and seconds, so any milliseconds in
					// RunTime are dropped.
					return RunDate.Date.AddHours(RunTime.Hour).AddMinutes(RunTime.Minute).AddSeconds(RunTime.Second);

				case ProgramRunTypeEnum.Monthly:

					var thisMonthsRunDateTime = nextRunTime;

					// If this month has at least RunDay days, this month's occurrence is built on
					// RunDay at RunTime. For example, RunDay 10 at 08:00 gives the 10th of this
					// month at 08:00.
					if (DateTime.DaysInMonth(thisMonthsRunDateTime.Year, thisMonthsRunDateTime.Month) >= RunDay)
						thisMonthsRunDateTime = new DateTime(thisMonthsRunDateTime.Year, 
															 thisMonthsRunDateTime.Month, 
															 this.RunDay, 
															 this.RunTime.Hour, 
															 this.RunTime.Minute, 
															 this.RunTime.Second);
					else
					{
						// This month is shorter than RunDay. The previous occurrence is looked for
						// one month back, or two if last month is also too short. For example,
						// RunDay 31 in a 30-day month after a 31-day month looks back 1, while
						// RunDay 31 in a 30-day month after another 30-day month looks back 2.
						int backInMonthCount = 1;

						if (DateTime.DaysInMonth(nextRunTime.AddMonths(-1).Year, nextRunTime.AddMonths(-1).Month) < this.RunDay)
							backInMonthCount = 2;

						// The threshold is the first of this month at RunTime, moved back
						// backInMonthCount months, plus RunDay - 1 days, which is the earlier
						// month's RunDay. If LastRun is before it, that run is owed.
						// thisMonthsRunDateTime still holds startDateTime here, so the start time
						// itself is returned.
						if (LastRun < new DateTime(thisMonthsRunDateTime.Year, 
												   thisMonthsRunDateTime.Month, 
												   1, 
												   this.RunTime.Hour, 
												   this.RunTime.Minute, 
												   this.RunTime.Second).AddMonths(-backInMonthCount).AddDays(this.RunDay - 1))
							return thisMonthsRunDateTime;

						// The earlier occurrence has already run, so the result is RunDay of next
						// month at RunTime.
						return new DateTime(thisMonthsRunDateTime.AddMonths(1).Year, 
											thisMonthsRunDateTime.AddMonths(1).Month, 
											this.RunDay, 
											this.RunTime.Hour, 
											this.RunTime.Minute, 
											this.RunTime.Second);
					}

					// This month's occurrence is already past relative to the start time.
					if (nextRunTime > thisMonthsRunDateTime)
					{
						// This month's run has not happened yet, so the start time is returned as
						// a catch-up run.
						if (LastRun < thisMonthsRunDateTime)
							return nextRunTime;

						// This month's run is done, so move to next month, or skip a month when
						// next month is too short. For example, RunDay 31 after running in a
						// 31-day month followed by a 30-day month moves two months ahead.
						// AddMonths keeps day 31 because the target month is long enough.
						return this.RunDay <= DateTime.DaysInMonth(nextRunTime.AddMonths(1).Year, 
																   nextRunTime.AddMonths(1).Month)
							 ? thisMonthsRunDateTime.AddMonths(1) 
							 : thisMonthsRunDateTime.AddMonths(2);
					}

					// This month's occurrence is still ahead. The previous occurrence is one month
					// back, or two when last month is shorter than RunDay. If LastRun is before
					// it, the start time is returned as a catch-up run. Otherwise the result is
					// this month's occurrence. For example, RunDay 10 at 08:00 with a start on the
					// 5th returns the 5th if LastRun predates the 10th of last month, and the 10th
					// of this month otherwise.
					return LastRun < (this.RunDay <= DateTime.DaysInMonth(nextRunTime.AddMonths(-1).Year, 
																		  nextRunTime.AddMonths(-1).Month)
									? thisMonthsRunDateTime.AddMonths(-1) 
									: thisMonthsRunDateTime.AddMonths(-2)) 
						 ? nextRunTime 
						 : thisMonthsRunDateTime;

				case ProgramRunTypeEnum.Weekly:

					// Weekly is only chosen when at least one weekday flag is set, so both
					// day-search helpers below always find a run day.
					if (RunWeekly(nextRunTime.DayOfWeek))
					{
						// Today is a run day and today's run time has not been reached yet.
						if (RunTime.TimeOfDay >= nextRunTime.TimeOfDay)
						{
							// The helper returns the nearest earlier run day, which may be the
							// same weekday seven days back. For example, with Monday and Thursday
							// at 06:00 and a start on Thursday at 05:00, this is Monday at 06:00.
							// If LastRun predates it, Monday 06:00 is returned as owed; otherwise
							// today at 06:00.
							var todayRun = GetPreviousDayOfWeekDate(nextRunTime).Date + RunTime.TimeOfDay;
							return LastRun < todayRun ? todayRun : (nextRunTime.Date + RunTime.TimeOfDay);
						}

						// Today's run time has passed. If it has not been run yet, today's run
						// time is returned even though it is already in the past.
						if (LastRun < nextRunTime.Date + RunTime.TimeOfDay)
							return nextRunTime.Date + RunTime.TimeOfDay;
							
						// Today's run is done, so the result is the next flagged day. For example,
						// with Monday and Thursday flagged and a start on Thursday, the search
						// steps Friday, Saturday, Sunday and Monday, giving +4 days.
						return GetNextDayOfWeekDate(nextRunTime).Date + RunTime.TimeOfDay;
					}

					// Today is not a run day. For example, with Monday and Thursday at 06:00 and a
					// start on Wednesday, the result is Monday 06:00 if LastRun predates it,
					// otherwise Thursday 06:00.
					var run = GetPreviousDayOfWeekDate(nextRunTime).Date + RunTime.TimeOfDay;
					return LastRun < run ? run : (GetNextDayOfWeekDate(nextRunTime).Date + RunTime.TimeOfDay);
					
				case ProgramRunTypeEnum.Interval:
					// The Interval type cannot produce a time without a minute count, so a missing
					// value throws instead of returning a date.
					if (!(IntervalMinutes.HasValue))
						throw new ArgumentException("IntervalMinutes must be configured when set to run at intervals.");

					var interval = IntervalMinutes.Value;

					// The next run is counted from the last run, not from startDateTime. A LastRun
					// still at its default therefore gives a time just after the minimum date.
					return LastRun.AddMinutes(interval);
			}

			// Reached only for a RunType value not handled above; the maximum date means no run.
			return PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
		}

		#endregion

		#region //  Validation 

		/// <summary>
		/// Computed afresh on each read, so changing RunOnce, a weekday flag or RunDay immediately
		/// changes how CalculateNextRunDate and ValidateSchedule behave.
		/// </summary>
		public ProgramRunTypeEnum RunType { get { return GetRunType(); } }

		/// <summary>
		/// Raises _isChanged only on a real change, like the other setters.
		/// </summary>
		public bool IsDisabled
		{
			get
			{
				return _isDisabled;
			}
			set
			{
				if (_isDisabled != value)
				{
					_isChanged = true;
				}
				this._isDisabled = value;
			}
		}
		/// <summary>
		/// Comparing a nullable int with != also counts a change between null and a value.
		/// </summary>
		public int? IntervalMinutes
		{
			get { return this._intervalMinutes; }
			set
			{
				if (this._intervalMinutes != value) { _isChanged = true; }
				this._intervalMinutes = value;
			}
		}

		/// <summary>
		/// Precedence is Interval, then Weekly when any weekday flag is set, then Monthly when
		/// RunDay &gt; 0, otherwise Yearly. For example, RunDay 5 with RunMonday set gives Weekly,
		/// and RunDay is ignored. An unset RunDay (int.MinValue) with no flags gives Yearly.
		/// </summary>
		private ProgramRunTypeEnum GetRunType() {
			
			if (this._runOnce == ProgramRunOnceEnum.Interval)
				return ProgramRunTypeEnum.Interval;
			else if (this.RunMonday || this.RunTuesday || this.RunWednesday || this.RunThursday || this.RunFriday || this.RunSaturday || this.RunSunday)
				return ProgramRunTypeEnum.Weekly;
			else if (this.RunDay > 0)
				return ProgramRunTypeEnum.Monthly;

			return ProgramRunTypeEnum.Yearly;
		}

		/// <summary>
		/// Finds the next flagged weekday strictly after the given day and adds that many days to
		/// currentDateTime. The time of day is kept, so callers take .Date.
		/// </summary>
		private DateTime GetNextDayOfWeekDate(DateTime currentDateTime)
		{
			var dayOfWeek = currentDateTime.DayOfWeek;

			// The Monday-to-Sunday flags are repeated three times. Starting in the middle copy
			// lets the search walk up to seven days forward, or backward in the other helper,
			// without wrapping the index.
			var runDays = new bool[] {
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday,
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday,
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday
			};

			var startIndex = 0;
			switch (dayOfWeek)
			{
				case DayOfWeek.Monday: startIndex = 0; break;
				case DayOfWeek.Tuesday: startIndex = 1; break;
				case DayOfWeek.Wednesday: startIndex = 2; break;
				case DayOfWeek.Thursday: startIndex = 3; break;
				case DayOfWeek.Friday: startIndex = 4; break;
				case DayOfWeek.Saturday: startIndex = 5; break;
				case DayOfWeek.Sunday: startIndex = 6; break;
			}

			//Should only serch within the week than which day the runday is
			startIndex += 7;

			var i = startIndex;
			var foundRunDay = false;
			// The index is incremented before it is read, so the first day checked is tomorrow.
			// For example, on Wednesday the start is 2 + 7 = 9; with Thursday flagged, i becomes
			// 10 and the result is +1 day. If only today's weekday is flagged, the search reaches
			// it at +7.
			while (i < runDays.Length && !foundRunDay)
			{
				i++;
				foundRunDay = runDays[i];
			}

			// The difference between the indexes is the day offset. The maximum date is returned
			// only when no flag is found, which the Weekly callers rule out.
			return foundRunDay ? currentDateTime.AddDays(i - startIndex) : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
		}

		/// <summary>
		/// The mirror image of GetNextDayOfWeekDate: it finds the nearest flagged weekday strictly
		/// before the given day and returns currentDateTime moved back that many days.
		/// </summary>
		private DateTime GetPreviousDayOfWeekDate(DateTime currentDateTime)
		{
			var dayOfWeek = currentDateTime.DayOfWeek;

			var runDays = new bool[] {
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday,
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday,
				RunMonday, RunTuesday, RunWednesday, RunThursday, RunFriday, RunSaturday, RunSunday
			};

			var startIndex = 0;
			switch (dayOfWeek)
			{
				case DayOfWeek.Monday: startIndex = 0; break;
				case DayOfWeek.Tuesday: startIndex = 1; break;
				case DayOfWeek.Wednesday: startIndex = 2; break;
				case DayOfWeek.Thursday: startIndex = 3; break;
				case DayOfWeek.Friday: startIndex = 4; break;
				case DayOfWeek.Saturday: startIndex = 5; break;
				case DayOfWeek.Sunday: startIndex = 6; break;
			}

			//Should only serch within the week than which day the runday is
			startIndex += 7;

			var i = startIndex;
			var foundRunDay = false;
			// The index is decremented before it is read, so yesterday is checked first. For
			// example, on Wednesday (index 9) with Monday flagged, i stops at 7 and the offset is
			// -2 days.
			while (i >= 0 && !foundRunDay)
			{
				i--;
				foundRunDay = runDays[i];
			}

			return foundRunDay ? currentDateTime.AddDays(i - startIndex) : PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
		}

		/// <summary>
		/// Looks for the first catalogue entry whose ProgramName equals this one and uses its
		/// display name. With no match, the raw program name is shown.
		/// </summary>
		private string GetDisplayName()
		{
			var cargo = ProgramAndParameterCargoList().Values.FirstOrDefault(x => x.ProgramName == ProgramName);
			if(cargo != null)
				return cargo.DisplayName;
			return ProgramName;
		}

		/// <summary>
		/// Checks only the schedule fields needed by the current RunType. A disabled program passes
		/// with no results.
		/// </summary>
		[SelfValidation]
		public void ValidateSchedule(ValidationResults results)
		{
			if (IsDisabled)
				return;

			// RunTime keeps only the time on the sentinel day, so a run time of exactly 00:00
			// equals the sentinel and is reported here as missing.
			if (RunTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.RunTimeMustBeSpecified",
						this, "RunTime", null, null));

			switch (RunType)
			{
				case ProgramRunTypeEnum.Yearly:
					// Yearly needs a concrete RunDate. The default sentinel date is reported as
					// missing.
					if (RunDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
						results.AddResult(
							new ValidationResult(
								"Validation.ProgramCargo.RunDateMustBeSpecified",
								this, "RunDate", null, null));
					break;

				case ProgramRunTypeEnum.Monthly:
					if (this.RunDay <= 0)
						results.AddResult(
							new ValidationResult(
								"Validation.ProgramCargo.RunDayMustBeSpecified",
								this, "RunDay", null, null));
					break;

				case ProgramRunTypeEnum.Weekly:
					if (!(RunMonday || RunTuesday || RunWednesday || RunThursday || RunFriday || RunSaturday || RunSunday))
						results.AddResult(
							 new ValidationResult(
								 "Validation.ProgramCargo.AtLeastOneWeekDayMustBeSpecified",
								 this, "WeekDays", null, null));
					break;
			}
		}

		/// <summary>
		/// Looks up this program's catalogue entry and reports every parameter marked Required that
		/// still holds its "not set" sentinel. Optional and Disabled fields are not checked.
		/// </summary>
		[SelfValidation] 
		public void ValidateParameters(ValidationResults results)
		{
			ProgramAndParameterCargo programAndParameterCargo = null;
			// Enumerating the catalogue list yields the ProgramAndParameterCargo entries. The
			// first entry whose ProgramName matches is used.
			foreach (var pap in ProgramAndParameterCargoList())
			{
				if (pap.ProgramName == this.ProgramName)
				{
					programAndParameterCargo = pap;
					break;
				}
			}

			// An unknown program name is not a validation result. It throws, so validation of this
			// object stops with an exception.
			if (programAndParameterCargo == null)
				throw new ArgumentException("Could not find a supported ProgramAndParameterCargo for programname " + this.ProgramName);

			// Each numeric or date parameter is compared with the sentinel its field starts with.
			// A legitimately chosen int.MinValue or minimum date is therefore indistinguishable
			// from unset and is reported as missing.
			if (programAndParameterCargo.Parameter1 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter1 == int.MinValue )
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter1Required",
						this, "ProgramParameter1", null, null));

			if (programAndParameterCargo.Parameter2 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter2 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter2Required",
						this, "ProgramParameter2", null, null));

			if (programAndParameterCargo.Parameter3 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter3 == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter3Required",
						this, "ProgramParameter3", null, null));

			if (programAndParameterCargo.Parameter4 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter4 == long.MinValue)
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter4Required",
						this, "ProgramParameter4", null, null));

			if (programAndParameterCargo.Parameter5 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter5 == long.MinValue)
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter5Required",
						this, "ProgramParameter5", null, null));

			if (programAndParameterCargo.Parameter6 == ProgramParameterFieldEnum.Required
			 && this.ProgramParameter6 == int.MinValue)
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter6Required",
						this, "ProgramParameter6", null, null));

			// For the text parameters, both null and an empty string count as missing.
			if (programAndParameterCargo.Parameter7 == ProgramParameterFieldEnum.Required
			 && string.IsNullOrEmpty(this.ProgramParameter7))
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter7Required",
						this, "ProgramParameter7", null, null));

			if (programAndParameterCargo.Parameter8 == ProgramParameterFieldEnum.Required
			 && string.IsNullOrEmpty(this.ProgramParameter8))
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter8Required",
						this, "ProgramParameter8", null, null));

			if (programAndParameterCargo.Parameter9 == ProgramParameterFieldEnum.Required
			 && string.IsNullOrEmpty(this.ProgramParameter9))
				results.AddResult(
					new ValidationResult(
						"Validation.ProgramCargo.Parameter9Required",
						this, "ProgramParameter9", null, null));
		}
		#endregion
	}
}
