/*
 * Declares an empty part of the Calculator class, a serializable pair of an extra category and a
 * result, and a list wrapper that collects those pairs and enumerates them in insertion order. It
 * also holds a static class of integer, character and string constants with no logic of their own.
 * Several constant names share one value, so they act as aliases for the same number.
 */
using System;
using System.Collections.Generic;

namespace Calculator
{
    public partial class Calculator
    {
    }

    /// <summary>
    /// Plain serializable holder whose two properties stay 0 until they are set.
    /// </summary>
    [Serializable]
	public class BreakExtraResult
	{
		public int ExtraCategory { get; set; }
		public int Result { get; set; }
	}

	[Serializable]
	public class BreakExtraResultList : System.Collections.Generic.IEnumerable<BreakExtraResult>
	{
		/// <summary>
		/// Created in the constructor and never reassigned, so Add, GetAllRows and enumeration all
		/// act on this one list.
		/// </summary>
		private readonly System.Collections.Generic.List<BreakExtraResult> tableRows;

		public BreakExtraResultList()
		{
			tableRows = new System.Collections.Generic.List<BreakExtraResult>();
		}

		/// <summary>
		/// Null and duplicate rows are not checked, so every call appends and rows keep the order
		/// in which they were added.
		/// </summary>
		public void Add(BreakExtraResult cargo)
		{
			tableRows.Add(cargo);
		}

		/// <summary>
		/// Returns the backing list itself, not a copy, so a caller's changes show up when this
		/// object is enumerated later.
		/// </summary>
		public System.Collections.Generic.List<BreakExtraResult> GetAllRows()
		{
			return tableRows;
		}

		/// <summary>
		/// Forwards to the generic enumerator so foreach behaves the same through either interface.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Adding rows during enumeration makes the List enumerator throw
		/// InvalidOperationException.
		/// </summary>
		public System.Collections.Generic.IEnumerator<BreakExtraResult> GetEnumerator()
		{
			return tableRows.GetEnumerator();
		}
	}

	public static class CalculatorConstants
	{
		// Overtime Category IDs
		public const int Category1_NormalTime = 1;
		public const int Category2_Flex = 2;
		public const int Category3_MissedOvertime = 3;
		public const int Category4_OvertimeForTimeOff = 4;
		public const int Category5_OvertimeOffExtra50 = 5;
		/// <summary>
		/// Shares value 5 with the line above, so a switch cannot use both names as separate case
		/// labels.
		/// </summary>
		public const int Category5_FinlandAdditionalTimeTimeOff = 5;
		public const int Category6_OvertimeTimeOffExtra100 = 6;
		public const int Category7_OvertimeTimeOffExtra133 = 7;
		public const int Category8_OvertimeTimeOffExtra200 = 8;
		
		// Overtime-renumerated Categories
		public const int Category11_Overtime50 = 11;
		/// <summary>
		/// The Finland names reuse 11, 12 and 13 and alias the overtime categories beside them.
		/// </summary>
		public const int Category11_FinlandAdditionalTime = 11;
		public const int Category12_Overtime100 = 12;
		public const int Category12_FinlandDaily50 = 12;
		public const int Category13_Overtime133 = 13;
		public const int Category13_FinlandDaily100 = 13;
		public const int Category14_Overtime200 = 14;
		
		// Time-off Category Offset
		public const int TimeOffCategoryOffset = 6;
		
		// Special Categories
		public const int Category20_ExtraTime = 20;
		public const int Category21_Weekly50 = 21;
		public const int Category22_Weekly100 = 22;
		public const int Category25_Weekly50FreeTime = 25;
		public const int Category26_Weekly100FreeTime = 26;
		public const int Category65_PartlySickFlex = 65;
		public const int CATEGORY67_WorkHoursFromScheme = 67;
		public const int Category70_InsideEmployerPeriod = 70;
		public const int Category71_OutsideEmployerPeriod = 71;
		public const int Category95_SumTimeReal = 95;
		public const int Category96_SumOvertimeReal = 96;
		public const int Category98_SumTime = 98;
		public const int Category99_SumOvertime = 99;
		/// <summary>
		/// Same value as CATEGORY67_WorkHoursFromScheme above.
		/// </summary>
		public const int Category67_SchemeTime = 67;
		public const int Category103_ExtraAllDay = 103;


		public const int WeeklyRegularWorkHours = 2250;
		public const int AdditionalTimeLimit = 150;
		public const int DailyOt50Limit = 120;
		public const int WeeklyOt50Limit = 480;
		public const int WeeklyRestingTimeLimit = 126000;

		public const int TreatmentDayPeriod = 12;
		
		public const string TerminalId = "XX";
		
		/// <summary>
		/// TypeTid of the rounding row that marks an automatic in-registration.
		/// </summary>
		public const char CalculationRoundingTypeTime_Automatic = 'I';

		public const int IsAbsenceZone = 1;
		public const int CostCenterTypeFixed = 0;
		public const int CostCenterTypeAttendance = 1;
		
		public const int Mustering = 0;
		public const int Production = 1;
		public const int CostCenter = 2;
		
		public const int RegistrationFlagNoFlag = 0;
		public const int RegistrationFlagPlannedAbsenceStart = 5;
		public const int RegistrationFlagPlannedAbsenceEnd = 6;
		
		public const int RegistrationCodeTypeOut = 0;
		public const int RegistrationCodeTypeIn = 1;
		
		public const int SchemeAbsenceLimitationRuleTypeAbsencezone = 0;
		public const int SchemeAbsendeLimitationRuleSumNormalAndAbsence = 1;
		
		public const int CategoryCountsInHours = 0;
		public const int CategoryCountsInDays = 1;
		public const int CategoryCountsInNumbers = 2;
		
		public const string Sweden = "sverige";
		
		/// <summary>
		/// Three distinct values let a caller tell apart no absence, absence strictly between the
		/// dates, and absence on a boundary date.
		/// </summary>
		public const int NoPlannedAbsenceOnDate = -1;
		public const int PlannedAbsenceBetweenStartAndEndDate = 0;
		public const int PlannedAbsenceOnStartOrEndDate = 1;
		
		/// <summary>
		/// These hold the same values as Category11 to Category14.
		/// </summary>
		public const int OvertimeRate1 = 11;
		public const int OvertimeRate2 = 12;
		public const int OvertimeRate3 = 13;
		public const int OvertimeRate4 = 14;
		
		public const int ExtratimeZone = 25;
		
		public const int TIME_TYPE_ABSENCE_ZONE_START = 100;
		public const int TIME_TYPE_ABSENCE_ZONE_END = 101;
	}
}
