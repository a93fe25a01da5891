namespace Calmeria.DataAccess.Integration
{
	using System.Data;

	using SupportLibrary.Data;

	/// <summary>
	/// Data reader class used for Sweedish Schema Export
	/// </summary>
	public class SweedishSchemaEmployeeDataReader : DataReaderWrapper
	{
		/// <summary>
		/// Member order matches the SELECT column list in
		/// ListEmployeeDetailsForSweedishSchemaExport and is used to index the columns.
		/// </summary>
		private enum SweedishSchemaEmployeeDataReaderEnum
		{
			ansatt_nr,
			external_employee_id,
			firma_nr,
			ansatt_til_dato
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SweedishSchemaEmployeeDataReader" /> class.
		///</summary>
		/// <param name="reader">DataReader</param>
		public SweedishSchemaEmployeeDataReader(IDataReader reader)
			: base(reader, typeof(SweedishSchemaEmployeeDataReaderEnum))
		{
		}

		/// <summary>
		/// Gets AnsattNr from the database
		/// </summary>
		public long AnsattNr
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)SweedishSchemaEmployeeDataReaderEnum.ansatt_nr]]); }
		}

		/// <summary>
		/// Gets ExternalEmployeeId from the database
		/// </summary>
		public long ExternalEmployeeId
		{
			get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)SweedishSchemaEmployeeDataReaderEnum.external_employee_id]]); }
		}

		/// <summary>
		/// Gets FirmaNr from the database
		/// </summary>
		public int FirmaNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)SweedishSchemaEmployeeDataReaderEnum.firma_nr]]); }
		}

		/// <summary>
		/// Gets AnsattTilDato from the database
		/// </summary>
		public System.DateTime AnsattTilDato
		{
			// A NULL end date, meaning an open-ended employment, comes back as the helper's empty
			// DateTime.
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SweedishSchemaEmployeeDataReaderEnum.ansatt_til_dato]]); }
		}
	}
}
