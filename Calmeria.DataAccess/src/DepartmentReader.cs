/*
 * Internal reader that presents department rows as typed properties. Column positions come from
 * the inherited indexArray, keyed by the private enum's values. The id, KonsernNr and
 * ManagerEmployeeId are converted with Null2IntMin, and the name and alpha id with
 * Null2EmptyString. Each get reads the reader's current row, so the reader must already be
 * positioned by Read.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	internal class DepartmentReader : DataReaderWrapper
	{
		public DepartmentReader(IDataReader reader)
			: base(reader, typeof(DepartmentReaderEnum))
		{
		}

		public int DepartmentId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) DepartmentReaderEnum.avdeling_nr]]); }
		}

		public string Name
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int) DepartmentReaderEnum.avdeling_navn]]); }
		}

		public int KonsernNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) DepartmentReaderEnum.konsern_nr]]); }
		}

		public string AlphaId
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int) DepartmentReaderEnum.avdeling_nr_alfa]]); }
		}
        public int ManagerEmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DepartmentReaderEnum.manager_ansatt_nr]]); }
        }
		/// <summary>
		/// The values are 0 to 4 in declaration order. For example, ManagerEmployeeId casts
		/// manager_ansatt_nr to 4 and reads dataReader[indexArray[4]]. Inserting a member in the
		/// middle shifts every later slot.
		/// </summary>
		private enum DepartmentReaderEnum
		{
			avdeling_nr = 0,
			avdeling_navn = 1,
			konsern_nr = 2,
			avdeling_nr_alfa = 3,
			manager_ansatt_nr = 4
		}
	}
}
