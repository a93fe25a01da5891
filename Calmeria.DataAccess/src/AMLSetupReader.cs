/*
 * Exposes the current row of an IDataReader as typed setup values. Each property casts a member of
 * the private enum to int, uses it as an index into the base wrapper's indexArray, and reads the
 * reader at the resulting position. Nothing is cached, so every read reflects whichever row the
 * reader is on.
 */
using Calmeria.Cargo;
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess {
public class AMLSetupReader : DataReaderWrapper {
	/// <summary>
	/// The enum type is passed with the reader to the base, which holds the dataReader and
	/// indexArray used by every property.
	/// </summary>
	public AMLSetupReader( IDataReader reader )
		: base( reader, typeof( AMLSetupReaderEnum ) ) {

	} //AMLSetupReader()	

	public int SetupId => DataHelper.Null2IntMin( dataReader[indexArray[(int)AMLSetupReaderEnum.setup_id]] );
	public string Name => DataHelper.Null2EmptyString( dataReader[indexArray[(int)AMLSetupReaderEnum.Name]] );
	public string UserId => DataHelper.Null2EmptyString( dataReader[indexArray[(int)AMLSetupReaderEnum.user_id]] );
	/// <summary>
	/// The stored integer is cast without a range check, so a number with no matching member still
	/// yields an enum value; AmlShiftType and WeekStartDay behave the same.
	/// </summary>
	public AmlTypeEnum AmlType => (AmlTypeEnum) DataHelper.Null2IntMin( dataReader[indexArray[(int)AMLSetupReaderEnum.aml_type]] );
	public AmlShiftTypeEnum AmlShiftType => (AmlShiftTypeEnum) DataHelper.Null2IntMin( dataReader[indexArray[(int)AMLSetupReaderEnum.shift_setup_type]] );
	public string Description => DataHelper.Null2EmptyString( dataReader[indexArray[(int)AMLSetupReaderEnum.description]] );
	public DateTime LastChanged => DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)AMLSetupReaderEnum.last_changed]] );
	public string LastChangedBy => DataHelper.Null2EmptyString( dataReader[indexArray[(int)AMLSetupReaderEnum.last_changed_by]] );
	public bool PubliclyAvailable => DataHelper.Int2bool( dataReader[indexArray[(int)AMLSetupReaderEnum.publicly_available]] );
	public double PauseHours => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.pause_hours]] );
	public bool DefaultSetup => DataHelper.Int2bool( dataReader[indexArray[(int)AMLSetupReaderEnum.default_setup]] );
	/// <summary>
	/// DayOfWeek numbers Sunday as 0 through Saturday as 6, so a stored 1 gives Monday.
	/// </summary>
	public DayOfWeek WeekStartDay => (DayOfWeek) DataHelper.Null2IntMin( dataReader[indexArray[(int)AMLSetupReaderEnum.week_start_day]] );
	public DateTime YearStartDate => DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)AMLSetupReaderEnum.year_start_day]] );
	public double RestBetweenDays => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.rest_between_days]] );
	public double RestBetweenWeeks => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.rest_between_weeks]] );
	public double HoursBeforeOvertimeDaily => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.hours_before_overtime_daily]] );
	public double HoursBeforeOvertime8WeekAverage => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.hours_before_overtime_8wk_avg]] );
	public double HoursBeforeOvertime1WeekMax => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.hours_before_overtime_1wk_max]] );

	public double? MaxHoursWeeklyTariff => this.dataReader.IsDBNull( this.indexArray[(Int32)AMLSetupReaderEnum.max_hours_wk_tariff] ) ? null : Convert.ToDouble(this.dataReader[indexArray[(Int32)AMLSetupReaderEnum.max_hours_wk_tariff]]);

	public double MaxHoursDaily => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.max_hours_daily]] );
	public double MaxHours8WeekAverage => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.max_hours_8wk_avg]] );
	public double MaxHours1Week => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.max_hours_1wk]] );
	public double OvertimeWeekly => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.overtime_weekly]] );
	public double Overtime4WeekWindow => DataHelper.Null2doubleMin( dataReader[indexArray[(int)AMLSetupReaderEnum.overtime_4wk_window]] );
	/// <summary>
	/// Overtime26Weeks and Overtime52Weeks use the same null-preserving pattern as
	/// MaxHoursWeeklyTariff.
	/// </summary>
	public double? Overtime26Weeks => this.dataReader.IsDBNull( this.indexArray[(Int32)AMLSetupReaderEnum.overtime_26wk] ) ? null : Convert.ToDouble(this.dataReader[indexArray[(Int32)AMLSetupReaderEnum.overtime_26wk]]);
	public double? Overtime52Weeks => this.dataReader.IsDBNull( this.indexArray[(Int32)AMLSetupReaderEnum.overtime_52wk] ) ? null : Convert.ToDouble(this.dataReader[indexArray[(Int32)AMLSetupReaderEnum.overtime_52wk]]);


	/// <summary>
	/// A member's integer value is its position here, and that value indexes indexArray. So
	/// shift_setup_type is 24 and max_hours_wk_tariff is 25, even though their properties appear
	/// earlier. Inserting or reordering members changes the entry that each later property reads.
	/// </summary>
	enum AMLSetupReaderEnum {
		setup_id,
		Name,
		user_id,
		aml_type,
		description,
		last_changed,
		last_changed_by,
		publicly_available,
		pause_hours,
		default_setup,
		week_start_day,
		year_start_day,
		rest_between_days,
		rest_between_weeks,
		hours_before_overtime_daily,
		hours_before_overtime_8wk_avg,
		hours_before_overtime_1wk_max,
		max_hours_daily,
		max_hours_8wk_avg,
		max_hours_1wk,
		overtime_weekly,
		overtime_4wk_window,
		overtime_26wk,
		overtime_52wk,
		shift_setup_type,
		max_hours_wk_tariff,
	}
} //class AMLSetupReader
}//ns
