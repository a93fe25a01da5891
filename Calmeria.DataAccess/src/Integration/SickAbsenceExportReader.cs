namespace Calmeria.DataAccess.Integration
{
	using System.Data;
	using SupportLibrary.Data;

	/// <summary>
	///  Class to read SickAbsenceExport by data from the database
	/// </summary>
	internal class SickAbsenceExportReader : DataReaderWrapper
	{
		/// <summary>
		/// Member order here is the column order handed to DataReaderWrapper, and the casts in the
		/// getters index into indexArray by it; reordering or inserting members shifts every
		/// lookup.
		/// </summary>
		private enum SickAbsenceExportReaderEnum
		{
			position_id,
			ansatt_lonnsnummer,
			firma_nr,
			avdeling_nr,
			avdeling_nr_alfa,
			avvik_fradato,
			avvik_tildato,
			lonnart,
			avvik_verdi,
			stillingskategori_nr,
			ansatt_person_nr,
			exportResultOption,
			external_employee_id,
			birth_date,
			external_position_id,
			position_correlation_id,
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SickAbsenceExportReader"/> class.
		///</summary>
		/// <param name="reader">DataReader</param>
		public SickAbsenceExportReader(IDataReader reader)
			: base(reader, typeof(SickAbsenceExportReaderEnum))
		{
		}

		/// <summary>
		/// Gets ExternalPositionId from the database
		/// </summary>
		public string ExternalPositionId
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.external_position_id]]); }
		}

		/// <summary>
		/// Gets PositionId from the database
		/// </summary>
		public long PositionId
		{
			// A NULL column comes back as a minimum-value sentinel rather than an exception, so
			// callers must test for that sentinel, not for null.
			get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.position_id]]); }
		}

		/// <summary>
		/// Gets EmployeeWageNr from the database
		/// </summary>
		public string EmployeeWageNr
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.ansatt_lonnsnummer]]); }
		}

		/// <summary>
		/// Gets FirmId from the database
		/// </summary>
		public int FirmId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.firma_nr]]); }
		}

		/// <summary>
		/// Gets DepartmentId from the database
		/// </summary>
		public int DepartmentId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.avdeling_nr]]); }
		}

		/// <summary>
		/// Gets DepartmentAlfaId from the database
		/// </summary>
		public string DepartmentAlfaId
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.avdeling_nr_alfa]]); }
		}

		/// <summary>
		/// Gets StartDate from the database
		/// </summary>
		public System.DateTime StartDate
		{
			// A NULL date becomes the helper's empty DateTime; callers must treat that value as
			// "no date".
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.avvik_fradato]]); }
		}

		/// <summary>
		/// Gets EndDate from the database
		/// </summary>
		public System.DateTime EndDate
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.avvik_tildato]]); }
		}

		/// <summary>
		/// Gets Lonnart from the database
		/// </summary>
		public string Lonnart
		{
			// A NULL pay type becomes an empty string, as in the non-sick export reader.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.lonnart]]); }
		}

		/// <summary>
		/// Gets Percentage from the database
		/// </summary>
		public double Percentage
		{
			get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.avvik_verdi]]); }
		}

		/// <summary>
		/// Gets JobCategoryId from the database
		/// </summary>
		public int JobCategoryId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.stillingskategori_nr]]); }
		}

		/// <summary>
		/// Gets EmployeePersonNumber from the database
		/// </summary>
		public long EmployeePersonNumber
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.ansatt_person_nr]]); }
		}

		/// <summary>
		/// Gets ExportResultOption from the database
		/// </summary>
		public Calmeria.Cargo.Integration.ExportResultIn ExportResultOption
		{
			// The int is cast to the enum without a range check, so a NULL column yields a
			// sentinel value that matches no named member.
			get { return (Calmeria.Cargo.Integration.ExportResultIn)DataHelper.Null2IntMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.exportResultOption]]); }
		}

		/// <summary>
		/// To get the ExternalEmployeeId
		/// </summary>
		public long ExternalEmployeeId
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.external_employee_id]]); }
		}

		/// <summary>
		/// To get the DateOfBirth
		/// </summary>
		public System.Nullable<System.DateTime> EmployeeDateOfBirth
		{
			// Unlike StartDate and EndDate, a NULL birth date stays null instead of becoming a
			// sentinel.
			get { return DataHelper.Null2NullableDateTime(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.birth_date]]); }
		}

		/// <summary>
		/// Gets position correlation id from the database
		/// </summary>
		public string CorrelationId
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SickAbsenceExportReaderEnum.position_correlation_id]]); }
		}
	}
}
