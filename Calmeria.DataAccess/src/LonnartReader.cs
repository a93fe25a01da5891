/*
 * Reads one pay-type row: table and category numbers, the pay-type string, a decimal factor, five
 * criteria strings, and two int options. The private enum passed to DataReaderWrapper supplies
 * ordinals that pick entries of indexArray for indexing dataReader. The raw value is then
 * converted by the DataHelper method that matches the property's type.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class LonnartReader : DataReaderWrapper
	{
		public LonnartReader(IDataReader reader) : base(reader, typeof(LonnartReaderEnum))
		{
		}

		public int LonnsarttabellNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnartReaderEnum.lonnsarttabell_nr]]);
			}
		}

		public int KategoriNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnartReaderEnum.kategori_nr]]);
			}
		}

		public string Lonnart
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.lonnart]]);
			}
		}

		/// <summary>
		/// The only decimal property here. It reads ordinal 3 (faktor) and converts it through
		/// DataHelper.NullToDecimalMin.
		/// </summary>
		public decimal Faktor
		{
			get
			{
				return DataHelper.NullToDecimalMin(dataReader[indexArray[(int)LonnartReaderEnum.faktor]]); 
			}
		}

		public string Kriterie
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.kriterie]]);
			}
		}

		/// <summary>
		/// kriterie2 through kriterie5 are public properties with lowercase names. They read
		/// ordinals 5 to 8 in the same order as the enum.
		/// </summary>
		public string kriterie2
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.kriterie2]]);
			}
		}

		public string kriterie3
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.kriterie3]]);
			}
		}
	

		public string kriterie4
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.kriterie4]]);
			}
		}
		
		public string kriterie5
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)LonnartReaderEnum.kriterie5]]);
			}
		}

		/// <summary>
		/// Reads ordinal 9 (exportResultOption) as an int.
		/// </summary>
		public int ExportResultOption
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnartReaderEnum.exportResultOption]]);

			}
		}

		/// <summary>
		/// Reads the last ordinal, 10 (OtCriteria).
		/// </summary>
		public int OtCriteria
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)LonnartReaderEnum.OtCriteria]]);
			}
}

		/// <summary>
		/// Eleven members, ordinals 0 to 10, declared in the same order as the properties.
		/// </summary>
		private enum LonnartReaderEnum
		{
			lonnsarttabell_nr,
			kategori_nr,
			lonnart,
			faktor,
			kriterie,
			kriterie2,
			kriterie3,
			kriterie4,
			kriterie5,
			exportResultOption,
			OtCriteria
		}
	}
}
