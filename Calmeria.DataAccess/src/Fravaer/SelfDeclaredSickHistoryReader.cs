/*
 * Gives typed access to the employee id and the self-declared sick date of the reader's current
 * row. Each value is found through indexArray at the ordinal of its enum member.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SelfDeclaredSickHistoryReader : DataReaderWrapper
    {
        public SelfDeclaredSickHistoryReader(IDataReader reader)
			: base(reader, typeof(SelfDeclaredSickHistoryReaderEnum))
		{ }

		public int EmployeeId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SelfDeclaredSickHistoryReaderEnum.employee_id]]);
			}
		}
		
		public DateTime SelfDeclaredSickDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) SelfDeclaredSickHistoryReaderEnum.self_declared_sick_date]]);
			}
		}

		/// <summary>
		/// The order of the members decides which indexArray slot each property reads.
		/// </summary>
		private enum SelfDeclaredSickHistoryReaderEnum
		{
			employee_id,
			self_declared_sick_date
		}
}
}
