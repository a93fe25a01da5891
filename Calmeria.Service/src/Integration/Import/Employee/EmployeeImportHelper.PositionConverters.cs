/*
 * Builds a table that maps import field names to small delegates. Each delegate reads one field
 * from a dynamic input record, converts it from text where needed, and writes it to a dynamic
 * output record. The entries work independently, with one exception: the cost center entry also
 * reads the deeper levels from the input itself, and it treats both objects as IDictionary<string,
 * object>. The only outside state the delegates read is the support data passed in, which the
 * department converter consults each time it runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using SupportLibrary.Data;

namespace Calmeria.Service.Integration.Import.Employee;

[Log]
public abstract partial class EmployeeImportHelper
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static System.Collections.Generic.Dictionary<string, System.Action<object, object>> GetPositionConverters(EmployeeImportSupportData _supportData) => new System.Collections.Generic.Dictionary<string, System.Action<object, object>>()
    {
        {
            "ApplicationSetupId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.ApplicationSetupId = Convert.ToInt32(input.ApplicationSetupId))
        },
        {
            "CalendarId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.CalendarId = Convert.ToInt32(input.CalendarId))
        },
        {
            "CalendarFromDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.CalendarFromDate = DateTime.Parse(input.CalendarFromDate, InvariantProvider))
        },
        {
            "CardId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.CardId = ((string) input.CardId).Length > 0 ? Convert.ToInt64(input.CardId) : long.MinValue)
        },
        {
            "CorrelationId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.CorrelationId = input.CorrelationId)
        },
        {
            "CostCenterFromDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.CostCenterFromDate = DateTime.Parse(input.CostCenterFromDate, InvariantProvider))
        },
        {
            "CostCenterLevel1",
            (System.Action<dynamic, dynamic>) ((input, output) =>
            {
                // The list is created only when the output has no CostCenterLevel entry yet. If
                // one already exists, the levels are appended to it, so running this converter
                // twice on the same output adds every level twice.
                if (!((IDictionary<string, object>) output).ContainsKey("CostCenterLevel"))
                    output.CostCenterLevel = (dynamic) new List<string>();
                // Level 1 is added without any check, so the input must contain CostCenterLevel1
                // whenever this entry is invoked.
                output.CostCenterLevel.Add(input.CostCenterLevel1);
                // Levels are collected strictly in order, and collection stops at the first
                // missing key. For example, an input with levels 1, 2 and 4 yields a two-item
                // list; level 4 is dropped because level 3 is absent.
                if (!((IDictionary<string, object>) input).ContainsKey("CostCenterLevel2"))
                    return;
                // Only the presence of the key is tested, not its value. A level that is present
                // but null or empty is still added, and reading continues with the next level.
                output.CostCenterLevel.Add(input.CostCenterLevel2);
                // Each check guards the level after it, so the list length always equals one plus
                // the number of consecutive levels found after level 1.
                if (!((IDictionary<string, object>) input).ContainsKey("CostCenterLevel3"))
                    return;
                output.CostCenterLevel.Add(input.CostCenterLevel3);
                if (!((IDictionary<string, object>) input).ContainsKey("CostCenterLevel4"))
                    return;
                output.CostCenterLevel.Add(input.CostCenterLevel4);
                if (!((IDictionary<string, object>) input).ContainsKey("CostCenterLevel5"))
                    return;
                // Level 5 is the deepest level read here; any further levels in the input are
                // ignored by this entry.
                output.CostCenterLevel.Add(input.CostCenterLevel5);
            })
        },
        {
            "Deleted",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Deleted = bool.Parse(input.Deleted))
        },
        {
            "DepartmentId",
            (System.Action<dynamic, dynamic>) ((input, output) =>
            {
                // The flag is read from the captured support data each time the converter runs,
                // not when the dictionary is built. When it is set, the raw text goes to
                // DepartmentIdAlpha and DepartmentId is left untouched. Otherwise int.Parse fills
                // DepartmentId and throws on text such as "A12".
                if (_supportData.DepartmentIdAlphanumeric)
                    output.DepartmentIdAlpha = input.DepartmentId;
                else
                    output.DepartmentId = int.Parse(input.DepartmentId);
            })
        },
        {
            "FirmId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.FirmId = Convert.ToInt32(input.FirmId))
        },
        {
            "FixedOvertimeId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.FixedOvertimeId = Convert.ToInt32(input.FixedOvertimeId, CultureInfo.InvariantCulture))
        },
        {
            "FixedOvertimeFromDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.FixedOvertimeFromDate = DateTime.Parse(input.FixedOvertimeFromDate, InvariantProvider))
        },
        {
            "IsPrimaryPosition",
            (System.Action<dynamic, dynamic>) ((input, output) => output.IsPrimaryPosition = bool.Parse(input.IsPrimaryPosition))
        },
        {
            "PositionCategoryId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.PositionCategoryId = Convert.ToInt32(input.PositionCategoryId))
        },
        {
            "ProjectSetupId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.ProjectSetupId = Convert.ToInt32(input.ProjectSetupId))
        },
        {
            "WeekWorkHours",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WeekWorkHours = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.WeekWorkHours), InvariantProvider))
        },
        {
            "ManagerEmployeeId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.ManagerEmployeeId = !string.IsNullOrEmpty(input.ManagerEmployeeId) ? int.Parse(input.ManagerEmployeeId) : int.MinValue)
        },
        {
            "Pfield1",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Pfield1 = input.Pfield1)
        },
        {
            "Pfield2",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Pfield2 = input.Pfield2)
        },
        {
            "Pfield3",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Pfield3 = input.Pfield3)
        },
        {
            "Pfield4",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Pfield4 = input.Pfield4)
        },
        {
            "Pfield5",
            (System.Action<dynamic, dynamic>) ((input, output) => output.Pfield5 = input.Pfield5)
        },
        {
            "Pfield1Filter",
            (System.Action<dynamic, dynamic>) ((input, output) => SetupPfieldFilter(output, 1, input.Pfield1Filter))
        },
        {
            "Pfield2Filter",
            (System.Action<dynamic, dynamic>) ((input, output) => SetupPfieldFilter(output, 2, input.Pfield2Filter))
        },
        {
            "Pfield3Filter",
            (System.Action<dynamic, dynamic>) ((input, output) => SetupPfieldFilter(output, 3, input.Pfield3Filter))
        },
        {
            "Pfield4Filter",
            (System.Action<dynamic, dynamic>) ((input, output) => SetupPfieldFilter(output, 4, input.Pfield4Filter))
        },
        {
            "Pfield5Filter",
            (System.Action<dynamic, dynamic>) ((input, output) => SetupPfieldFilter(output, 5, input.Pfield5Filter))
        },
        {
            "PositionDescription",
            (System.Action<dynamic, dynamic>) ((input, output) => output.PositionDescription = input.PositionDescription)
        },
        {
            "PositionEndDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.PositionEndDate = DateTime.Parse(input.PositionEndDate, InvariantProvider))
        },
        {
            "PositionId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.PositionId = input.PositionId)
        },
        {
            "PositionStartDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.PositionStartDate = DateTime.Parse(input.PositionStartDate, InvariantProvider))
        },
        {
            "WageGroupId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WageGroupId = Convert.ToInt32(input.WageGroupId))
        },
        {
            "WageGroupFromDate",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WageGroupFromDate = DateTime.Parse(input.WageGroupFromDate, InvariantProvider))
        },
        {
            "WageId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WageId = input.WageId)
        },
        {
            "WageTypeTableId",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WageTypeTableId = Convert.ToInt32(input.WageTypeTableId))
        },
        {
            "WorkPercent",
            (System.Action<dynamic, dynamic>) ((input, output) => output.WorkPercent = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.WorkPercent), InvariantProvider))
        },
        {
            "HourlyWage",
            (System.Action<dynamic, dynamic>) ((input, output) => output.HourlyWage = Convert.ToDouble(DataHelper.ConvertDecimalStringToInvariant(input.HourlyWage), InvariantProvider))
        }
    };
}
