/*
 * Builds a table that maps import field names to setter delegates, each copying one value from a
 * dynamic input record onto the person cargo or its employee. A caller holding a field name can
 * fetch its delegate and pass the record, person, position and support data. No shown delegate
 * reads the position or support data, and the method's own parameters are not used inside the
 * table. Most entries assign directly, with the type conversion resolved at run time through
 * dynamic binding.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Integration.Import.Employee
{
	[Log]
	public abstract partial class EmployeeImportHelper
	{
		/// <summary>
		/// A new dictionary and new delegates are built on every call, so each caller gets its own
		/// instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> GetEmployeePropertySetters(EmployeeImportSupportData _supportData, Func<dynamic> getHeader, ITraceLog Log)
		{

			// Keys use the default case-sensitive comparer. Both "EntitleHoliday" and
			// "VacationAllowanceCurrent" write VacationAllowanceCurrent, so whichever setter runs
			// last wins.
			return new Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>>
			{
				{ "DateOfBirth", (input, person, position, supportData) => person.Employee.BirthDate = input.DateOfBirth },
				{ "Email", (input, person, position, supportData) => person.Employee.Email = input.Email },
				{ "EmployeeId", (input, person, position, supportData) =>
					{
						// The cast requires a dictionary-backed record such as an ExpandoObject,
						// otherwise it throws. A record with EmployeeId 100 and NewEmployeeId 200
						// stores 200.
						long extId = ((IDictionary<string, object>)input).ContainsKey("NewEmployeeId") ? input.NewEmployeeId : input.EmployeeId;
						person.Employee.ExternalEmployeeId = extId;
					}
				},
				{ "EngageFromDate", (input, person, position, supportData) => person.Employee.StartDate = input.EngageFromDate },
				{ "EngageToDate", (input, person, position, supportData) => person.Employee.EndDate = input.EngageToDate },
				{ "EntitleHoliday", (input, person, position, supportData) => person.Employee.VacationAllowanceCurrent = input.EntitleHoliday },
				{ "FirstName", (input, person, position, supportData) => person.Employee.FirstName = input.FirstName },
				{ "Initials", (input, person, position, supportData) => person.Employee.Initials = input.Initials },
				{ "LastName", (input, person, position, supportData) => person.Employee.LastName = input.LastName },
				
				{ "OptionalTexts", (input, person, position, supportData) =>
					{
						// Clearing first makes the import replace the existing texts, so a
						// repeated import does not duplicate them.
						person.AnsattFritekstList.Clear();
						foreach (var t in input.OptionalTexts)
						{
							// Each entry takes the list's ID as its first element, keeps Second
							// and Third, and drops the input's First.
							person.AnsattFritekstList.Add(new Triple<int, string, string>(person.AnsattFritekstList.ID, t.Second, t.Third));
						}
					}
				},
				
				{ "OriginalHolidayValue", (input,  person, position,  supportData) => person.Employee.VacationAllowanceOriginal = input.OriginalHolidayValue },
				
				{
					"Password", (input, person, position, supportData) =>
					{
						// Password and UserName are set on the person itself, not on its Employee.
						person.Password = input.Password;
					}
				},
				
				{ "Sex", (input, person, position, supportData) => person.Employee.Gender = GenderEnumHelper.FromString(input.Sex) },
				{ "SocialSecurityNumber", (input, person, position, supportData) => { person.Employee.SocialSecurityNumber = input.SocialSecurityNumber; } },
				
				{
					"UserName", (input, person, position, supportData) =>
					{
						person.UserName = input.UserName;
					}
				},
				{ "Phone", (input, person, position, supportData) => person.Employee.Phone = input.Phone },
				{ "VacationAllowanceCurrent", (input, person, position, supportData) => person.Employee.VacationAllowanceCurrent = input.VacationAllowanceCurrent },
				{ "VacationCountedInDays", (input, person, position, supportData) => person.Employee.VacationCountedInDays = input.VacationCountedInDays },
				{ "VacationAllowanceWithoutPay", (input, person, position, supportData) => person.Employee.VacationDaysWithoutPay = input.VacationAllowanceWithoutPay },
				
				{ "SickChildMaxDays", (input, person, position, supportData) => person.Employee.SickChildMaxDays = input.SickChildMaxDays },
				{ "SickChildMaxHours", (input, person, position, supportData) => person.Employee.SickChildMaxHours = input.SickChildMaxHours },
				{ "SickChildCountedInHours", (input, person, position, supportData) => person.Employee.SickChildCountedInHours = input.SickChildCountedInHours },
			};
		}
	}
}
