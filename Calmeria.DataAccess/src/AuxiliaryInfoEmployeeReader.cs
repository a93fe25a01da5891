/*
 * Wraps a reader over fritekst rows and uses the same enum-ordinal lookup as the other readers:
 * the enum type goes to the base constructor, and each property indexes indexArray by its member's
 * ordinal before converting the value with DataHelper.
 */
using SupportLibrary.Data;
using System.Data;
using System.Data.Common;

namespace Calmeria.DataAccess
{
	public class AuxiliaryInfoEmployeeReader : DataReaderWrapper
	{
		private enum AuxiliaryInfoEmployeeReaderEnum
		{
			/// <summary>
			/// The trailing type notes match the converters below: the string columns use
			/// Null2EmptyString and the int columns use Null2IntMin.
			/// </summary>
			fritekst_id,         //string
			fritekst_navn,        // string
			fritekst_editeringsmaske,       // string
			fritekst_justering,       // string
			fritekst_side_nr,         //int
			fritekst_linje_nr,       // int
			fritekst_sortering,      // int
			show_in_my_page,

		}

		// constructors
		public AuxiliaryInfoEmployeeReader(IDataReader reader)
			: base(reader, typeof(AuxiliaryInfoEmployeeReaderEnum))
		{
		}

		public string FritekstId { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_id]]); } }
		public string FritekstNavn { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_navn]]); } }
		public string FritekstEditeringsmaske { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_editeringsmaske]]); } }
		public string FritekstJustering { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_justering]]); } }
		public int FritekstSideNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_side_nr]]); } }
		public int FritekstLinjeNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_linje_nr]]); } }
		public int FritekstSortering { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AuxiliaryInfoEmployeeReaderEnum.fritekst_sortering]]); } }
		/// <summary>
		/// ShowInMyPage gets the ordinal from GetHashCode on the fully qualified member where the
		/// others cast to int. Both give the same slot, and the value is read as a flag through
		/// Int2bool.
		/// </summary>
		public bool ShowInMyPage { get { return DataHelper.Int2bool(dataReader[indexArray[AuxiliaryInfoEmployeeReader.AuxiliaryInfoEmployeeReaderEnum.show_in_my_page.GetHashCode()]]); } }

	}
}
