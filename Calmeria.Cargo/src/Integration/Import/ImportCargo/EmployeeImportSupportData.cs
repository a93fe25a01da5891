/*
 * Bundles the lookup lists, feature flags and per-import settings that an employee import reads
 * alongside its rows, so they can be loaded once and passed around as one serializable object. The
 * full constructor copies each argument into the readonly field of the matching name. The
 * parameterless constructor leaves every list, dictionary and setting null, each flag false and
 * SnapshotCutoffDate null. Readonly fixes only the references, so any holder can still change the
 * contents of the lists and the dictionary.
 */
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Kostnadssted;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    [Serializable]
    public class EmployeeImportSupportData
    {
        public readonly GeneriskIdOgVerdiListe<int, string> CalendarList;
        public readonly GeneriskIdOgCargoListe<int, FirmaCargo> CompanyList;
        public readonly GeneriskIdOgVerdiListe<int, string> OvertimeCodeList;
        public readonly CostCenterLookupCargo CostCenterLookupCargo;
        public readonly GeneriskIdOgVerdiListe<int, string> WageGroupList;
        /// <summary>
        /// Two department lists of different types are carried. The constructor sets both whatever
        /// DepartmentIdAlphanumeric is, so a caller may fill either one or both.
        /// </summary>
        public readonly IdOgStrengListe DepartmentList;
        public readonly GeneriskIdOgVerdiListe<int, string> WageTypeTableList;
        /// <summary>
        /// The five PfeltListe fields are taken by the constructor in order 1 to 5, so swapping two
        /// of these arguments compiles and silently puts the lists in the wrong fields.
        /// </summary>
        public readonly PfeltListe Pfield1List;
        public readonly PfeltListe Pfield2List;
        public readonly PfeltListe Pfield3List;
        public readonly PfeltListe Pfield4List;
        public readonly PfeltListe Pfield5List;
        public readonly GeneriskIdOgVerdiListe<int, string> ApplicationSetupList;
        public readonly GeneriskIdOgVerdiListe<int, string> ProjectSetupList;
        public readonly RelationCargoList<AvdelingCargo> DepartmentListAlpha;
        public readonly GeneriskIdOgVerdiListe<int, string> PositionCategoryList;

        /// <summary>
        /// These six flags are all bool and passed by position, so argument order is the only thing
        /// that keeps them from being mixed up.
        /// </summary>
        public readonly bool DepartmentIdAlphanumeric;
        public readonly bool IsAddPositionOnDepartmentChangeEnabled;
        public readonly bool IsAddPositionOnPercentChangeEnabled;
        public readonly bool IsPositionHistoryEnabled;
        public readonly bool IsPositionCopySettingsDisabled;
        public readonly bool ShouldSendOwnerlessDataEmails;
        /// <summary>
        /// Keyed by long and valued by int. The caller's dictionary instance itself is stored, so
        /// later changes the caller makes show up here.
        /// </summary>
        public readonly Dictionary<long, int> ExternalEmployeeEmployeeIdDictionary;

        /// <summary>
        /// All three settings share the type EmployeeImportCalendarListSetting, so, like the Pfield
        /// lists, they can be swapped by argument order without a compile error.
        /// </summary>
        public readonly EmployeeImportCalendarListSetting EmployeeImportCalendarSetting;
        public readonly EmployeeImportCalendarListSetting EmployeeImportWagegroupSetting;
        public readonly EmployeeImportCalendarListSetting EmployeeImportCostCenterSetting;
        /// <summary>
        /// Null when no date is passed, and also after the parameterless constructor.
        /// </summary>
        public readonly DateTime? SnapshotCutoffDate;

        /// <summary>
        /// Leaves every field at its default, and since the fields are readonly they can't be
        /// assigned afterwards.
        /// </summary>
        public EmployeeImportSupportData()
        {
        }

        public EmployeeImportSupportData(GeneriskIdOgVerdiListe<int, string> calendarList,
            GeneriskIdOgCargoListe<int, FirmaCargo> companyList,
            GeneriskIdOgVerdiListe<int, string> overtimeCodeList,
            CostCenterLookupCargo costCenterLookupCargo,
            GeneriskIdOgVerdiListe<int, string> wageGroupList,
            IdOgStrengListe departmentList,
            GeneriskIdOgVerdiListe<int, string> wageTypeTableList,
            PfeltListe pfield1List,
            PfeltListe pfield2List,
            PfeltListe pfield3List,
            PfeltListe pfield4List,
            PfeltListe pfield5List,
            GeneriskIdOgVerdiListe<int, string> applicationSetupList,
            GeneriskIdOgVerdiListe<int, string> projectSetupList,
            RelationCargoList<AvdelingCargo> departmentListAlpha,
            GeneriskIdOgVerdiListe<int, string> positionCategoryList,
            bool departmentIdAlphanumeric,
            bool isAddPositionOnDepartmentChangeEnabled,
            bool isAddPositionOnPercentChangeEnabled,
            bool isPositionHistoryEnabled,
            bool isPositionCopySettingsDisabled,
            bool shouldSendOwnerlessDataEmails,
            Dictionary<long, int> employeeDictionary,
            EmployeeImportCalendarListSetting employeeImportCalendarSetting,
            EmployeeImportCalendarListSetting employeeImportWagegroupSetting,
            EmployeeImportCalendarListSetting employeeImportCostCenterSetting,
            DateTime? snapshotCutoffDate)
        {
            CalendarList = calendarList;
            CompanyList = companyList;
            OvertimeCodeList = overtimeCodeList;
            CostCenterLookupCargo = costCenterLookupCargo;
            WageGroupList = wageGroupList;
            DepartmentList = departmentList;
            WageTypeTableList = wageTypeTableList;
            Pfield1List = pfield1List;
            Pfield2List = pfield2List;
            Pfield3List = pfield3List;
            Pfield4List = pfield4List;
            Pfield5List = pfield5List;
            ApplicationSetupList = applicationSetupList;
            ProjectSetupList = projectSetupList;
            DepartmentListAlpha = departmentListAlpha;
            PositionCategoryList = positionCategoryList;

            DepartmentIdAlphanumeric = departmentIdAlphanumeric;
            IsAddPositionOnDepartmentChangeEnabled = isAddPositionOnDepartmentChangeEnabled;
            IsAddPositionOnPercentChangeEnabled = isAddPositionOnPercentChangeEnabled;
            IsPositionHistoryEnabled = isPositionHistoryEnabled;
            IsPositionCopySettingsDisabled = isPositionCopySettingsDisabled;
            ShouldSendOwnerlessDataEmails = shouldSendOwnerlessDataEmails;
            // The parameter employeeDictionary is stored under the name
            // ExternalEmployeeEmployeeIdDictionary.
            ExternalEmployeeEmployeeIdDictionary = employeeDictionary;
            EmployeeImportCalendarSetting = employeeImportCalendarSetting;
            EmployeeImportWagegroupSetting = employeeImportWagegroupSetting;
            EmployeeImportCostCenterSetting = employeeImportCostCenterSetting;
            SnapshotCutoffDate = snapshotCutoffDate;
        }
    }
}
