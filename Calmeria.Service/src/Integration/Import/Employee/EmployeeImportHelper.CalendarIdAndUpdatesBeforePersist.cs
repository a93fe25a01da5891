/*
 * Records a calendar id from a dynamic import row in an employee position's calendar list, keyed
 * by the calendar's from-date, and prepares a position before it is persisted. HandleCalendarId
 * first checks the id against the support data's calendar list. It then adds an entry, replaces
 * one, or rejects the row, depending on whether the position is new and on the configured calendar
 * import setting. PositionUpdatesBeforePersist runs four filling steps in a fixed order, all
 * sharing one transaction.
 */
using CsvHelper;
using Dapper;
using Ical.Net.DataTypes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Person;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;
using ValidationException = SupportLibrary.Exceptions.ValidationException;

namespace Calmeria.Service.Integration.Import.Employee
{
	public abstract partial class EmployeeImportHelper
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] // inline for performance
		private static void HandleCalendarId(ImportCargo.EmployeeImportSupportData supportData, dynamic input, EmployeePositionCargoWithRelations position, PersonCargoNew person)
		{
			// Validation: Calendar must exists
			if (!supportData.CalendarList.FinnesId(input.CalendarId))
				throw new ValidationException(string.Format("Invalid Calendar Id ({0}) specified.", input.CalendarId));

			// The dynamic row is read as a dictionary so a missing column can be detected. Without
			// CalendarFromDate the date becomes DateTime.MinValue, so all undated rows compete for
			// the same entry.
			DateTime fromDate = ((IDictionary<string, object>)input).ContainsKey("CalendarFromDate") ? input.CalendarFromDate : DateTime.MinValue;

			// Each list entry is a triple in which Second holds the calendar id and Third holds
			// the from-date.
			if (position.AnsattKalenderList.Any(triple => triple.Third == fromDate))
			{
				// For a new position, an entry on the same date is replaced whatever the setting
				// is. Single throws if two entries share the date.
				if (position.IsNew)
				{
					var tripleToBeChanged = position.AnsattKalenderList.Single(triple => triple.Third == fromDate);
					position.AnsattKalenderList.Remove(tripleToBeChanged);

					// Replacing is a remove followed by an add, using the list's own ID.
					position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, input.CalendarId, fromDate);
					return;
				}
				else if (!position.AnsattKalenderList.Any(triple => triple.Third == fromDate && triple.Second == input.CalendarId))
				{
					var calendarImportBehaviour = supportData.EmployeeImportCalendarSetting;

					switch (calendarImportBehaviour)
					{
						// Ignore keeps the existing entry and silently drops the imported id.
						case EmployeeImportCalendarListSetting.Ignore:
							break;
						case EmployeeImportCalendarListSetting.Default:
							throw new ValidationException($"Attempting to set new calendar id {input.CalendarId} on date ({fromDate}) for existing position " +
														  $"{position.PositionId} of employee {person.Employee.EmployeeId}, who already has a different calendar on the same date. " +
														  $"Since {wtSystemNokkelEnum.emp_import_calendar_setting} is set to {supportData.EmployeeImportCalendarSetting.ToString()}, such a change is rejected.");
						// Overwrite replaces the entry exactly as is done for new positions.
						case EmployeeImportCalendarListSetting.Overwrite:
							var tripleToBeChanged = position.AnsattKalenderList.Single(triple => triple.Third == fromDate);
							position.AnsattKalenderList.Remove(tripleToBeChanged);

							position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, input.CalendarId, fromDate);
							break;
						default:
							throw new ValidationException($"Unknown wt_system.{wtSystemNokkelEnum.emp_import_calendar_setting} " +
														  $"setting: {supportData.EmployeeImportCalendarSetting} used. parsing CalendarId fails.");
					}
				}
			}
			else
				position.AnsattKalenderList.Add(position.AnsattKalenderList.ID, input.CalendarId, fromDate);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)] // inline for performance
		public static void PositionUpdatesBeforePersist(EmployeePositionCargoWithRelations position, EnhetService enhetService, FirmaService firmaService, WageTypeService wageTypeService, StillingsKategoriService stillingKategoryService, ITransactionHelper transaction)
		{
			// A null position is skipped without error.
			if (position == null)
				return;

			// Each step receives the same transaction, so its writes happen within one unit of
			// work.
			AddMissingDepartment(position, enhetService, transaction);
			AddMissingCompany(position, firmaService, transaction);
			AddMissingSalaryTable(position, wageTypeService, transaction);
			AddMissingPositionCategory(position, stillingKategoryService, transaction);
		}
	}
}
