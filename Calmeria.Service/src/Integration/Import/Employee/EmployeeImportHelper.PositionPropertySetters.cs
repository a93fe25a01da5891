/*
 * Builds a lookup from employee-import field names to small actions, each of which reads that
 * field from a dynamic input row and writes it onto an employee position. Many actions check the
 * value against lists in the shared EmployeeImportSupportData first. Unknown setup,
 * fixed-overtime, project-setup and Pfield values throw a ValidationException. Unknown department,
 * firm, position-category and wage-table ids are instead stored negated. The import type decides
 * whether a Deleted field is mapped at all, and calendar, cost-center and wage-group values are
 * passed on to separate handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Person;
using Calmeria.Service.Ansatt;

namespace Calmeria.Service.Integration.Import.Employee
{
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// The position setters of the employee import, whose positions are saved as
        /// EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate.
        /// </summary>
        public static Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> GetPositionPropertySetters(EmployeeImportSupportData _supportData, Func<dynamic> getHeader, ITraceLog Log)
            => GetPositionPropertySetters(_supportData, getHeader, EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate, Log);

        /// <summary>
        /// Each key is the name of the input member its action reads, so a key only works when the
        /// dynamic row has a member of exactly that name. A new dictionary is built on every call,
        /// so callers may add or remove entries without affecting other imports.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>> GetPositionPropertySetters(EmployeeImportSupportData _supportData, Func<dynamic> getHeader, EmployeePositionImportTypeEnum importType, ITraceLog Log)
        {
            var map = new Dictionary<string, Action<dynamic, PersonCargoNew, EmployeePositionCargoWithRelations, EmployeeImportSupportData>>()
    {
        ["ApplicationSetupId"] = (input, person, position, supportData) =>
        {
            // An unknown setup id stops this row with a ValidationException rather than being
            // stored.
            if (!supportData.ApplicationSetupList.FinnesId(input.ApplicationSetupId))
            {
                throw new ValidationException($"Invalid Application setup id ({input.ApplicationSetupId}) specified.");
            }

            position.SetupId = input.ApplicationSetupId;
        },
        ["CalendarId"] = (input, person, position, supportData) =>
            HandleCalendarId(supportData, input, position, person),
        ["CardId"] = (input, person, position, supportData) =>
            position.CardNumber = input.CardId,
        ["CorrelationId"] = (input, person, position, supportData) =>
            position.CorrelationId = input.CorrelationId,
        ["CostCenterLevel"] = (input, person, position, supportData) =>
            HandleCostCenter(input, person, position, supportData),
        ["DepartmentId"] = (input, _, position, supportData) => {
            // Unlike the setup id, an unknown department id is kept but negated: 42 becomes -42. A
            // zero id stays 0, and an already negative input such as -7 becomes 7.
            if (!supportData.DepartmentList.ContainsKey(input.DepartmentId))
            {
                position.DepartmentId = input.DepartmentId * -1;
            }
            else
            {
                position.DepartmentId = input.DepartmentId;
            }
        }
    };

            // The deletion flag is registered only for imports that delete just the positions
            // flagged as deleted; a snapshot import deletes the positions it lacks, so there an
            // incoming Deleted field finds no handler.
            if (importType == EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate)
            {
                // This is the only entry that depends on importType, so the Deleted key exists
                // only for this import type.
                map["Deleted"] = (input, person, position, supportData) =>
                    position.IsDeleted = input.Deleted;
            }

            map["DepartmentIdAlpha"] = (input, _, position, supportData) => {
                // The match ignores case because both sides are lower-cased, so "sales" finds an
                // entry whose Alfa is "Sales". The first match wins. This action writes the same
                // DepartmentId as the numeric DepartmentId entry, so when a row carries both,
                // whichever runs later decides the value.
                var avd = supportData.DepartmentListAlpha.FirstOrDefault(dep => dep.Alfa.ToLower() == ((string)input.DepartmentIdAlpha).ToLower());
                if (avd == null)
                {
                    throw new ValidationException($"Invalid Alfanumeric Department Id ({input.DepartmentIdAlpha}) specified.");
                }

                position.DepartmentId = avd.AvdelingNr;
            };
            // Same rule as DepartmentId: a firm id missing from CompanyList is stored as its
            // negative, e.g. 5 becomes -5.
            map["FirmId"] = (input, _, position, supportData) => {
                if (!supportData.CompanyList.ContainsKey(input.FirmId))
                {
                    position.CompanyId = input.FirmId * -1;
                }
                else
                {
                    position.CompanyId = input.FirmId;
                }
            };
            map["FixedOvertimeId"] = (input, person, position, supportData) => {
                if (!supportData.OvertimeCodeList.FinnesId(input.FixedOvertimeId))
                {
                    throw new ValidationException($"Invalid Fixedovertime Id ({input.FixedOvertimeId}) specified.");
                }
                // The from-date is optional. Its presence is tested through the row's dictionary
                // view, and when it is absent DateTime.MinValue is used, so all undated entries
                // share one date.
                DateTime fromDate = ((IDictionary<string, object>)input).ContainsKey("FixedOvertimeFromDate") ? input.FixedOvertimeFromDate : DateTime.MinValue;
                // A different overtime code already on the same from-date is a conflict. On a
                // position that is still new, the older entry is dropped and replaced. On an
                // existing position the row is rejected. Single assumes at most one entry per date
                // and throws if there are several.
                if (position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == fromDate && x.OvertidskodeNr != input.FixedOvertimeId))
                {
                    if (position.IsNew)
                    {
                        var toRemove = position.AnsattFastOvertidsKodeList.Single(x => x.OvertidsKodeFraDato == fromDate);
                        position.AnsattFastOvertidsKodeList.Remove(toRemove);
                    }
                    else
                    {
                        throw new ValidationException($"Attempting to set new FixedOvertime id {input.FixedOvertimeId} on date ({fromDate}) for position " +
                            $"{position.PositionId} of employee {person.Employee.EmployeeId}, who already has a different FixedOvertime Id on the same date.");
                    }
                }

                // Adding only when the same code and date are not already listed means importing
                // the same row twice leaves one entry.
                if (!position.AnsattFastOvertidsKodeList.Any(x => x.OvertidsKodeFraDato == fromDate && x.OvertidskodeNr == input.FixedOvertimeId))
                {
                    position.AnsattFastOvertidsKodeList.Add(new FastOvertidsKodeCargo(
                                                                                      position.PositionId,
                                                                                      input.FixedOvertimeId,
                                                                                      fromDate,
                                                                                      int.MinValue));
                }
            };
            map["IsPrimaryPosition"] = (input, person, position, supportData) =>
                position.IsPrimaryPosition = input.IsPrimaryPosition;
            map["PositionCategoryId"] = (input, person, position, supportData) => {
                if (!supportData.PositionCategoryList.FinnesId(input.PositionCategoryId))
                {
                    // A position category missing from PositionCategoryList is stored negated,
                    // e.g. 3 becomes -3.
                    position.PositionCategoryId = input.PositionCategoryId * -1;
                }
                else
                {
                    position.PositionCategoryId = input.PositionCategoryId;
                }
            };
            map["ManagerEmployeeId"] = (input, person, position, supportData) =>
            {
                // int.MinValue is passed through as it is, with no lookup and no error.
                if (input.ManagerEmployeeId == int.MinValue)
                {
                    position.ManagerEmployeeId = int.MinValue;
                }
                else
                {
                    int id = default;
                    // The manager arrives as an external employee id and is translated to an
                    // internal id. The support-data dictionary is tried first, and only a miss
                    // goes to the database.
                    if (!supportData.ExternalEmployeeEmployeeIdDictionary.TryGetValue(input.ManagerEmployeeId, out id))
                    {
                        // Perhaps the manager was added in this import.  Let's see
                        try
                        {
                            // Log is the ITraceLog given to the method; it is captured by this
                            // closure and used each time the action runs.
                            Log.Debug($"SupportData miss for ManagerEmployeeId external={input.ManagerEmployeeId}; falling back to DB lookup");
                            // Any exception from the database lookup is swallowed and turned into
                            // 0. A failed lookup and an unknown manager therefore both end in the
                            // same InvalidOperationException below.
                            id = new EmployeeService().GetEmployeeIdFromExternalEmployeeId(input.ManagerEmployeeId);
                        }
                        catch
                        {
                            id = 0;
                        }

                        if (id == 0)
                        {
                            // This is an InvalidOperationException, not the ValidationException
                            // used for the other bad values, so callers that catch only
                            // ValidationException will not catch it.
                            throw new InvalidOperationException(
                                $"Tried to add an external employee id as manager who does not exist in the database (external_employee_id = {input.ManagerEmployeeId})");
                        }
                    }

                    position.ManagerEmployeeId = id;
                }
            };
            map["Pfield1"] = (input, person, position, supportData) =>
            {
                // Each Pfield entry validates against its own list, so a value valid for Pfield1
                // may still be rejected for Pfield2.
                if (!supportData.Pfield1List.IsPfieldValid(input.Pfield1))
                {
                    throw new ValidationException($"Invalid Pfield1 ({input.Pfield1}) specified.");
                }

                position.Pfield1Id = input.Pfield1;
            };
            map["Pfield2"] = (input, person, position, supportData) =>
            {
                if (!supportData.Pfield2List.IsPfieldValid(input.Pfield2))
                {
                    throw new ValidationException($"Invalid Pfield2 ({input.Pfield2}) specified.");
                }

                position.Pfield2Id = input.Pfield2;
            };
            map["Pfield3"] = (input, person, position, supportData) =>
            {
                if (!supportData.Pfield3List.IsPfieldValid(input.Pfield3))
                {
                    throw new ValidationException($"Invalid Pfield3 ({input.Pfield3}) specified.");
                }

                position.Pfield3Id = input.Pfield3;
            };
            map["Pfield4"] = (input, person, position, supportData) =>
            {
                if (!supportData.Pfield4List.IsPfieldValid(input.Pfield4))
                {
                    throw new ValidationException($"Invalid Pfield4 ({input.Pfield4}) specified.");
                }

                position.Pfield4Id = input.Pfield4;
            };
            map["Pfield5"] = (input, person, position, supportData) =>
            {
                if (!supportData.Pfield5List.IsPfieldValid(input.Pfield5))
                {
                    throw new ValidationException($"Invalid Pfield5 ({input.Pfield5}) specified.");
                }

                position.Pfield5Id = input.Pfield5;
            };
            map["PfieldFilterList"] = (input, person, position, supportData) => {
                // The existing filter list is replaced, not merged. For each incoming triple, the
                // first element is discarded and replaced by the list's own ID; only the second
                // and third elements are kept.
                position.EmployeePositionPfieldFilterList.Clear();
                foreach (Triple<long, string, string> triple in input.PfieldFilterList)
                    position.EmployeePositionPfieldFilterList.Add(new Triple<long, string, string>(position.EmployeePositionPfieldFilterList.ID, triple.Second, triple.Third));
            };
            map["PositionDescription"] = (input, person, position, supportData) =>
                position.Description = input.PositionDescription;
            map["PositionEndDate"] = (input, person, position, supportData) =>
                position.EndDate = input.PositionEndDate;
            // The input's PositionId is the external id; it fills ExternalPositionId and leaves
            // the internal PositionId untouched.
            map["PositionId"] = (input, person, position, supportData) =>
                position.ExternalPositionId = input.PositionId;
            map["PositionStartDate"] = (input, person, position, supportData) =>
                position.StartDate = input.PositionStartDate;
            map["ProjectSetupId"] = (input, person, position, supportData) => {
                // Project setup ids follow the strict rule: unknown values are rejected instead of
                // negated.
                if (!supportData.ProjectSetupList.FinnesId(input.ProjectSetupId))
                {
                    throw new ValidationException($"Invalid Projectsetup Id ({input.ProjectSetupId}) specified.");
                }

                position.ProjectSetupId = input.ProjectSetupId;
            };
            map["WeekWorkHours"] = (input, person, position, supportData) =>
                position.WeekWorkHours = input.WeekWorkHours;
            map["WageGroupId"] = (input, person, position, supportData) => {
                // Wage-group handling is delegated to HandleWagegroupId, which also receives the
                // person.
                HandleWagegroupId(supportData, input, position, person);
            };
            // WageId is stored as SalaryId with no check against the support data.
            map["WageId"] = (input, person, position, supportData) =>
                position.SalaryId = input.WageId;
            map["WageTypeTableId"] = (input, person, position, supportData) => {
                if (!supportData.WageTypeTableList.FinnesId(input.WageTypeTableId))
                {
                    // A wage table missing from WageTypeTableList is stored negated, e.g. 12
                    // becomes -12, like the department, firm and category ids.
                    position.SalaryTableId = input.WageTypeTableId * -1;
                }
                else
                {
                    position.SalaryTableId = input.WageTypeTableId;
                }
            };
            map["WorkPercent"] = (input, person, position, supportData) =>
                position.WorkingPercentage = input.WorkPercent;
            map["HourlyWage"] = (input, person, position, supportData) =>
                position.HourlyWage = input.HourlyWage;

            // The same map serves any number of rows. Each action gets its row, person, position
            // and support data as arguments; only supportData, Log and importType from this method
            // are captured.
            return map;
        }
    }
}
