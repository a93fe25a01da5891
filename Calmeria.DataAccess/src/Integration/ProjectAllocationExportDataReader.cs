using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
	/// <summary>
	/// Wraps a reader over project allocation export rows, one row per position, date and job. The
	/// enum names must match the result-set columns.
	/// </summary>
	public class ProjectAllocationExportDataReader : DataReaderWrapper
	{
		#region Enums

		private enum ProjectAllocationExportDataReaderEnum
		{
			id, position_id, date, job_id, job_name, time_category, pfield1_id, pfield2_id, pfield3_id,
			pfield4_id, pfield5_id, allocated_hours, exp_info_id, description
		}

		#endregion


		#region Constructor
		/// <summary> Class constructor for objects of the type <see cref="ProjectAllocationExportDataReader"/>.</summary>
		/// <param name="reader">IDataReader containing the data.</param>
		public ProjectAllocationExportDataReader(IDataReader reader) : base(reader, typeof(ProjectAllocationExportDataReaderEnum)) { }
		#endregion

		#region Properties

		/// <summary> This property is id the projects allocated per day. </summary>
		/// <value>Returns value of id.</value>
		public long Id
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.id]]);
			}
		}

		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.position_id]]);
			}
		}

		public DateTime Date
		{
			get
			{
				// A null date becomes DateTime.MinValue; otherwise the date is parsed from its
				// string form. Parsing also follows the current culture.
				object dateValue = dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.date]];
				if (dateValue == null || dateValue is DBNull)
					return DateTime.MinValue;
				return DateTime.Parse(dateValue.ToString());
			}
		}

		public long JobId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.job_id]]);
			}
		}

		public string JobName
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.job_name]]);
			}
		}

		public int TimeCategory
		{
			get
			{
				// A null time category becomes int.MinValue.
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.time_category]]);
			}
		}

		/// <summary>
		/// Pfield1 Id
		/// </summary>
		public string Pfield1Id
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.pfield1_id]]);
			}
		}
		/// <summary>
		/// Pfield2 Id
		/// </summary>
		public string Pfield2Id
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.pfield2_id]]);
			}
		}
		/// <summary>
		/// Pfield3 Id
		/// </summary>
		public string Pfield3Id
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.pfield3_id]]);
			}
		}
		/// <summary>
		/// Pfield4 Id
		/// </summary>
		public string Pfield4Id
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.pfield4_id]]);
			}
		}
		/// <summary>
		/// Pfield5 Id
		/// </summary>
		public string Pfield5Id
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.pfield5_id]]);
			}
		}

		public double AllocatedHours
		{
			get
			{
				// Null allocated hours map to the double minimum, so check for that value before
				// totalling hours.
				return DataHelper.Null2doubleMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.allocated_hours]]);
			}
		}

		public long ExpInfoId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.exp_info_id]]);
			}
		}

        public string Description
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationExportDataReaderEnum.description]]);
            }
        }
        #endregion

    }
}
