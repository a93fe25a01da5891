/*
 * Reads department number, name and alphanumeric id from an IDataReader row, resolving each column
 * through the inherited indexArray using the nested enum's values. The number goes through
 * Null2IntMin and both strings go through Null2EmptyString.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	public class DepartmentNameNrReader : DataReaderWrapper
	{
		public DepartmentNameNrReader(IDataReader reader)
			: base(reader, typeof(DepartmentNameNrReaderEnum))
		{
		}

		public int DepartmentNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DepartmentNameNrReaderEnum.avdeling_nr]]); }
		}

		public string DepartmentName
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentNameNrReaderEnum.avdeling_navn]]); }
		}

		public string DepartmentNrAlpha
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentNameNrReaderEnum.avdeling_nr_alfa]]); }
		}

		/// <summary>
		/// These slot numbers are local to this reader. In DepartmentReader, the alphanumeric id
		/// sits at slot 3, not 2.
		/// </summary>
		enum DepartmentNameNrReaderEnum
		{
			avdeling_nr = 0,
			avdeling_navn = 1,
			avdeling_nr_alfa = 2
		}
	}
}
