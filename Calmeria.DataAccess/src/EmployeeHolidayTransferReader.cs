/*
 * Gives typed access to one row of per-position employment and vacation columns, using the
 * enum-indexed DataReaderWrapper pattern of the other readers. The enum type goes to the base
 * constructor, and each property uses its member's ordinal to find the column position in
 * indexArray before converting the value with DataHelper.
 */
using SupportLibrary.Data;
using System;
using System.Data;
using System.Data.Common;

namespace Calmeria.DataAccess
{
	public class EmployeeHolidayTransferReader : DataReaderWrapper
	{
		private enum EmployeeHolidayTransferReaderEnum
		{
			/// <summary>
			/// The trailing notes give each column's expected type, and the converters follow them;
			/// for example, external_employee_id, marked Int64, is read with Null2LongMin.
			/// position_start_date comes last here while PositionStartDate is declared before
			/// Birthdate, which does no harm because lookup goes by member.
			/// </summary>
			employee_id,          // int32
			external_employee_id,           // Int64
			position_id,                    // int64
			department_id,                  // Int32
			last_name,                      // string
			first_name,                     // string
			working_percentage,             // double
			employee_start_date,            // datetime
			birth_date,                     // datetime
			vacation_allowance_original,    // double
			vacation_allowance_current,     // double
			vacation_transfer_year,         // in32
			vacation_counted_in_days,        // int
			position_start_date			   // DateTime

		}

		// constructors
		public EmployeeHolidayTransferReader(IDataReader reader)
			: base(reader, typeof(EmployeeHolidayTransferReaderEnum))
		{
		}

		public int EmployeeId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.employee_id]]); } }
		public long PositionId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.position_id]]); } }
		public long ExternalEmployeeId { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.external_employee_id]]); } }
		public int DepartmentNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.department_id]]); } }
		public string LastName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.last_name]]); } }
		public string FirstName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.first_name]]); } }
		public double Percentage { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.working_percentage]]); } }
		/// <summary>
		/// Some property names differ from their columns: HiringDate reads employee_start_date,
		/// DepartmentNr reads department_id and Percentage reads working_percentage.
		/// </summary>
		public DateTime HiringDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.employee_start_date]]); } }
		public DateTime PositionStartDate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.position_start_date]]); } }
		/// <summary>
		/// Birthdate and PositionStartDate use Null2EmptyDateTime here, whereas AnsattViewReader
		/// reads its BirthDate and PositionStartDate through Null2EmptyDateTime1900.
		/// </summary>
		public DateTime Birthdate { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.birth_date]]); } }
		/// <summary>
		/// EarnedHolidayLastYear reads vacation_allowance_original and RightToLastYear reads
		/// vacation_allowance_current, both through Null2doubleZero. Percentage and
		/// AnsattViewReader's vacation doubles use Null2doubleMin, so a null here goes through a
		/// different helper.
		/// </summary>
		public double EarnedHolidayLastYear { get { return DataHelper.Null2doubleZero(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.vacation_allowance_original]]); } }
		public double RightToLastYear { get { return DataHelper.Null2doubleZero(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.vacation_allowance_current]]); } }
		public int LastTransferYear { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.vacation_transfer_year]]); } }
		public int AnsattFerieDagerTimer { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeHolidayTransferReaderEnum.vacation_counted_in_days]]); } }


		
	}
}
