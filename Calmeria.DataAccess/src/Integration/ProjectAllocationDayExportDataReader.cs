using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
	/// <summary>
	/// Wraps a reader over exp_project_allocation_day rows. The names in the enum must match the
	/// selected columns.
	/// </summary>
	public class ProjectAllocationDayExportDataReader : DataReaderWrapper
	{
		#region Enums

		private enum ProjectAllocationDayExportDataReaderEnum
		{
			id, position_id, day_state, project_allocation_date, exp_info_id
		}

		#endregion

		#region Constructor

		/// <summary> Class constructor for objects of the type <see cref="ProjectAllocationDayExportDataReader"/>.</summary>
		/// <param name="reader">IDataReader containing the data.</param>
		public ProjectAllocationDayExportDataReader(IDataReader reader)
			: base(reader, typeof(ProjectAllocationDayExportDataReaderEnum))
		{
		}

		#endregion

		#region Properties

		/// <summary> This property is id the projects allocated per day. </summary>
		/// <value>Returns value of id.</value>
		public long Id
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationDayExportDataReaderEnum.id]]);
			}
		}

		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationDayExportDataReaderEnum.position_id]]);
			}
		}

		public int DayState
		{
			get
			{
				// A null day_state becomes int.MinValue, which matches the IntMin2inull conversion
				// used when saving.
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProjectAllocationDayExportDataReaderEnum.day_state]]);
			}
		}

		public DateTime ProjectAllocationDate
		{
			get
			{
				// A null column becomes DateTime.MinValue. Other values go through string parsing.
				object value = dataReader[indexArray[(int)ProjectAllocationDayExportDataReaderEnum.project_allocation_date]];
				if (Convert.IsDBNull(value))
					return DateTime.MinValue;
				return DateTime.Parse(value.ToString());
			}
		}

		public long ExpInfoId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationDayExportDataReaderEnum.exp_info_id]]);
			}
		}

		#endregion
	}
}
