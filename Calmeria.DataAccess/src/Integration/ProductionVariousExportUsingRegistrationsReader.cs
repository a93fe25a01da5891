/*
 * Presents one row of a registration-based production export as typed, read-only properties, using
 * the same DataReaderWrapper lookup as the other export readers. Each getter takes the indexArray
 * entry at its enum member's position as the column ordinal and converts that column of the
 * reader's current row. Compared with ProductionVariousExportReader, rows here carry a
 * registration date, job number and job status, but no wage type, result or quantities.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
	internal class ProductionVariousExportUsingRegistrationsReader : DataReaderWrapper
	{
		#region Enums

		/// <summary>
		/// Declaration order here differs from the order of the properties below; that is harmless,
		/// since each getter casts its own member to find its indexArray slot.
		/// </summary>
		private enum ProductionVariousExportUsingRegistrationsReaderEnum
		{
			external_employee_id
			, position_id
			, salary_id
			, company_id
			, department_id
			, department_id_alfa
			, registration_date
			, job_nr
			, job_status
			, pfelt1_nr
			, pfelt2_nr
			, pfelt3_nr
			, pfelt4_nr
			, pfelt5_nr
			, external_position_id
			, position_correlation_id
		}

		#endregion // Enums

		#region Constructor

		/// <summary>
		/// Only hands the reader to the base; the caller still has to call Read and get true before
		/// reading any property.
		/// </summary>
		public ProductionVariousExportUsingRegistrationsReader(IDataReader reader)
			: base(reader, typeof(ProductionVariousExportUsingRegistrationsReaderEnum))
		{

		}

		#endregion // Constructor

		#region Properties

		public string ExternalPositionId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.external_position_id]]);
			}
		}
		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.position_id]]);
			}
		}
		public DateTime RegistrationDate
		{
			get
			{
				// RegistrationDate goes through Null2EmptyDateTime, so what a null registration
				// date turns into is decided by that helper, not here.
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.registration_date]]);
			}
		}
		public long JobbNr
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.job_nr]]);
			}
		}
		public long ExternalEmployeeId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.external_employee_id]]);
			}
		}
		public string JobStatus
		{
			get
			{
				// Convert.ToString maps DBNull and null to an empty string and formats any other
				// value, such as a numeric status, as current-culture text.
				return Convert.ToString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.job_status]]);
			}
		}
		public string SalaryId
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.salary_id]]);
			}
		}
		public int CompanyId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.company_id]]);
			}
		}

		public int DepartmentId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.department_id]]);
			}
		}
		public string DepartmentIdAlfa
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.department_id_alfa]]);
			}
		}
		public string PField1
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.pfelt1_nr]]);
			}
		}
		public string PField2
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.pfelt2_nr]]);
			}
		}
		public string PField3
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.pfelt3_nr]]);
			}
		}
		public string PField4
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.pfelt4_nr]]);
			}
		}
		public string PField5
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.pfelt5_nr]]);
			}
		}
        public string CorrelationId
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProductionVariousExportUsingRegistrationsReaderEnum.position_correlation_id]]);
            }
        }
		#endregion Properties

	}
}
