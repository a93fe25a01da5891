/*
 * Validates an imported wage group id and records it on an employee position's wage group list,
 * keyed by the from date taken from the dynamic input. If an entry already exists for that date, a
 * new position has it replaced outright. An existing position instead follows the import's wage
 * group setting to ignore, overwrite or reject a differing value. Any other date gets a new entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import;
using Calmeria.Cargo.Person;
using Calmeria.DataAccess;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using SupportLibrary.Exceptions;
using SupportLibrary;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Integration.Import.Employee
{
    [Log]
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Throws ValidationException for an unknown id or a rejected change; otherwise it changes
        /// position.AnsattLonnsgruppeList in place and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void HandleWagegroupId(EmployeeImportSupportData supportData, dynamic input, EmployeePositionCargoWithRelations position, PersonCargoNew person)
        {
                // Checked first, so an id missing from the support data's wage group list never
                // reaches the list changes below.
                if (!supportData.WageGroupList.FinnesId(input.WageGroupId))
                {
                    throw new ValidationException($"Invalid WageGroup Id ({input.WageGroupId}) specified.");                
                }

                // The input is read as IDictionary<string, object>, so an absent WageGroupFromDate
                // falls back to DateTime.MinValue; repeated imports without a date therefore all
                // land on the same MinValue entry.
                DateTime fromDate = ((IDictionary<string, object>)input).ContainsKey("WageGroupFromDate") ? input.WageGroupFromDate : DateTime.MinValue;
                if (position.AnsattLonnsgruppeList.Any(x => x.Third == fromDate))
                {
                    if (position.IsNew)
                    {
                        // Single expects exactly one entry per from date and throws
                        // InvalidOperationException if that date appears twice.
                        var toBeRemoved = position.AnsattLonnsgruppeList.Single(x => x.Third == fromDate);
                        position.AnsattLonnsgruppeList.Remove(toBeRemoved);
                        position.AnsattLonnsgruppeList.Add(position.AnsattLonnsgruppeList.ID, input.WageGroupId, fromDate);
                    }
                    else if (!position.AnsattLonnsgruppeList.Any(triple => triple.Third == fromDate && triple.Second == input.WageGroupId))
                    {
                        // Reached only when this date's existing entry carries a different id; an
                        // identical id leaves the list unchanged.
                        switch (supportData.EmployeeImportWagegroupSetting)
                        {
                            case EmployeeImportCalendarListSetting.Ignore:
                                break;
                            case EmployeeImportCalendarListSetting.Overwrite:
                                // Replaces the entry the same way as for a new position: remove
                                // it, then add it again using the list's own ID.
                                var toBeRemoved = position.AnsattLonnsgruppeList.Single(x => x.Third == fromDate);
                                position.AnsattLonnsgruppeList.Remove(toBeRemoved);
                                position.AnsattLonnsgruppeList.Add(position.AnsattLonnsgruppeList.ID, input.WageGroupId, fromDate);
                                break;
                            case EmployeeImportCalendarListSetting.Default:
                                throw new ValidationException("Attempting to set new wagegroup id " + input.WageGroupId + " on date (" + fromDate + ") for existing position " + string.Format("{0} of employee {1}, who already has a different wagegroup on the same date. ", position.PositionId, person.Employee.EmployeeId)
                                    + $"Since {wtSystemNokkelEnum.emp_import_wagegroup_setting} is set to {supportData.EmployeeImportWagegroupSetting}, such a change is rejected.");
                            default:
                                throw new ValidationException($"Unknown wt_system.{wtSystemNokkelEnum.emp_import_wagegroup_setting} " + $"setting: {supportData.EmployeeImportWagegroupSetting} used. parsing WageGroupId fails.");
                        }
                        
                    }
                }
                else
                {
                    // No entry exists for this date, so the id is appended as a further dated
                    // entry, whatever the position state or setting.
                    position.AnsattLonnsgruppeList.Add(position.AnsattLonnsgruppeList.ID, input.WageGroupId, fromDate);    
                }
        }
    }
}
