/*
 * Builds a lookup that maps an import field name to a delegate that copies that field from a
 * dynamic source record onto a dynamic target object. Most delegates read and write a member of
 * the same name, parsing dates, integers, doubles, booleans and an enum on the way. A few also
 * validate and throw ValidationException when the value breaks a rule. Because both sides are
 * dynamic, member lookup happens at run time, so a missing member or a null value surfaces only
 * when a delegate runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Service.Integration.Import.Manager;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using PlatformConvert = System.Convert;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// Each call allocates a new dictionary and a new delegate per entry, so nothing is shared
        /// between callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<dynamic, dynamic>> GetEmployeeConverters(EmployeeImportSupportData _supportData)
        {
            // Keys use the default case-sensitive string comparer, so "optionalTexts" only matches
            // that exact lower-camel spelling, while its delegate writes the upper-camel
            // OptionalTexts member.
            return new Dictionary<string, Action<dynamic, dynamic>>()
            {
                { "DateOfBirth", (input, output) => { output.DateOfBirth = DateTime.Parse(input.DateOfBirth, InvariantProvider); }},
                { "Email", (input, output) => { output.Email = input.Email; } },
                { "EmployeeId", (input, output) => { output.EmployeeId = PlatformConvert.ToInt64(input.EmployeeId); }},
                {
                    "EmployeeImportType",
                    (input, output) =>
                    {
                        // The raw value is upper-cased before each comparison, so "change" and
                        // "Change" are treated alike; the three constants therefore have to be
                        // upper-case for any input to pass. A null value fails here when ToUpper
                        // is called on it, before the validation message is built.
                        if (input.EmployeeImportType.ToUpper() != ManagerImportHelper.EmployeeImportTypeNew && input.EmployeeImportType.ToUpper() != ManagerImportHelper.EmployeeImportTypeChange && input.EmployeeImportType.ToUpper() != ManagerImportHelper.EmployeeImportTypeDelete)
                        {
                            // The message keeps the original casing so the rejected text can be
                            // found in the source data.
                            throw new ValidationException("Invalid EmployeeImportType - " + input.EmployeeImportType.ToString());
                        }
                        // The upper-cased form is stored, so later code compares the target value
                        // against the same constants without normalising it again.
                        output.EmployeeImportType = input.EmployeeImportType.ToUpper();
                    }
                },
                { "EngageFromDate", (input, output) => { output.EngageFromDate = DateTime.Parse(input.EngageFromDate, InvariantProvider); }},
                { "EngageToDate", (input, output) => { output.EngageToDate = DateTime.Parse(input.EngageToDate, InvariantProvider); }},
                { "EntitleHoliday", (input, output) => { output.EntitleHoliday = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.EntitleHoliday), InvariantProvider); }},
                { "FirstName", (input, output) => { output.FirstName = input.FirstName; }},
                {
                    "Initials",
                    (input, output) =>
                    {
                        // The limit is inclusive: a 10-character value is accepted, while an
                        // 11-character one throws with both its length and its text in the
                        // message.
                        if(input.Initials.Length > 10)
                            throw new ValidationException(string.Format("Initials cannot exceed 10 characters, but was {0} characters long ({1})", input.Initials.Length, input.Initials));
                        // Shorter values, including an empty string, are copied unchanged.
                        output.Initials = input.Initials;
                    }
                },
                { "LastName", (input, output) => { output.LastName = input.LastName; }},
                { "NewEmployeeId", (input, output) => { output.NewEmployeeId = PlatformConvert.ToInt64(input.NewEmployeeId); }},
                {
                    "optionalTexts", (input, output) =>
                    {
                        // A new list replaces any earlier one on the target, so running this
                        // converter twice keeps only the second run's entries.
                        output.OptionalTexts = new RelationValueList<int, string, string>();
                        // The source must be enumerable, and each element needs textID and
                        // textValue members.
                        foreach (var datafield in input.optionalTexts)
                        {
                            // Every entry is paired with the list's own ID property as it reads at
                            // that moment, followed by that element's text ID and text value.
                            output.OptionalTexts.Add(output.OptionalTexts.ID, datafield.textID, datafield.textValue);
                        }
                    }
                },
                { "OriginalHolidayValue", (input, output) => { output.OriginalHolidayValue = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.OriginalHolidayValue), InvariantProvider); }},
                { "Password", (input, output) => { output.Password = input.Password; }},
                { "Sex", (input, output) => { output.Sex = input.Sex; }},
                { "SocialSecurityNumber", (input, output) => { output.SocialSecurityNumber = PlatformConvert.ToInt64(input.SocialSecurityNumber); }},
                { "UserName", (input, output) => { output.UserName = input.UserName; }},
                { "Phone", (input, output) => { output.Phone = input.Phone; }},
                { "VacationAllowanceCurrent", (input, output) => { output.VacationAllowanceCurrent = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.VacationAllowanceCurrent), InvariantProvider); }},
                { "VacationCountedInDays", (input, output) => { output.VacationCountedInDays = ((string)input.VacationCountedInDays).ToBoolean(); }},
                { "VacationAllowanceWithoutPay", (input, output) => { output.VacationAllowanceWithoutPay = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.VacationAllowanceWithoutPay), InvariantProvider); }},
                { "SickChildMaxDays", (input, output) => { output.SickChildMaxDays = PlatformConvert.ToInt32(input.SickChildMaxDays); }},
                { "SickChildMaxHours", (input, output) => { output.SickChildMaxHours = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.SickChildMaxHours), InvariantProvider); }},
                { "SickChildCountedInHours", (input, output) => { output.SickChildCountedInHours = Enum.Parse(typeof(SickChildCountedInHoursEnum), input.SickChildCountedInHours, true)  ; }}
            };
        }
    }
}
