/*
 * Reads one conversion-code row as an int code and two strings. TabellNr is returned as a string
 * through Null2EmptyString, not as a number. Each getter indexes dataReader at indexArray[ordinal]
 * of the private enum handed to DataReaderWrapper.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class KonversionKoderReader : DataReaderWrapper
	{
		public KonversionKoderReader(IDataReader reader) : base(reader, typeof(KonversionKoderReaderEnum))
		{
		}

		/// <summary>
		/// Column kode_wintid
		/// </summary>
		public int KodeWintid
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)KonversionKoderReaderEnum.kode_wintid]]);
			}
		}

		/// <summary>
		/// Column kode_avsender
		/// </summary>
		public string KodeAvsender
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KonversionKoderReaderEnum.kode_avsender]]);
			}
		}

		/// <summary>
		/// Column tabell_nr
		/// </summary>
		public string TabellNr
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KonversionKoderReaderEnum.tabell_nr]]);
			}
		}
		/// <summary>
		/// Declared in the reverse of the property order: tabell_nr is 0, kode_avsender is 1 and
		/// kode_wintid is 2.
		/// </summary>
		private enum KonversionKoderReaderEnum
		{
			tabell_nr,
			kode_avsender,
			kode_wintid
		}
	}
}
