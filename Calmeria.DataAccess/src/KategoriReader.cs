/*
 * Reads one category row, turning three columns into bools through DataHelper.Int2bool, three into
 * ints and three into strings. The private enum is handed to DataReaderWrapper. Each getter casts
 * its member to an ordinal that selects a slot of indexArray, whose value then indexes dataReader.
 * The enum lists its members in a different order from the properties; only the enum order decides
 * which slot a getter uses.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class KategoriReader : DataReaderWrapper
	{
		public KategoriReader(IDataReader reader) : base(reader, typeof(KategoriReaderEnum))
		{
		}

		/// <summary>
		/// Column kategori_vis
		/// </summary>
		public bool KategoriVis
		{
			// kategori_vis is ordinal 4, so this reads dataReader[indexArray[4]] and maps the
			// stored value to a bool with Int2bool.
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)KategoriReaderEnum.kategori_vis]]);
			}
		}

		/// <summary>
		/// Column kategori_aut_godkjen
		/// </summary>
		public bool KategoriAutGodkjen
		{
			// kategori_aut_godkjen is ordinal 7, even though this is the second property.
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)KategoriReaderEnum.kategori_aut_godkjen]]);
			}
		}

		/// <summary>
		/// Column kategori_beregn
		/// </summary>
		public bool KategoriBeregn
		{
			// Ordinal 5 in the enum.
			get
			{
				return DataHelper.Int2bool(dataReader[indexArray[(int)KategoriReaderEnum.kategori_beregn]]);
			}
		}

		/// <summary>
		/// Column kategori_nr
		/// </summary>
		public int KategoriNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriReaderEnum.kategori_nr]]);
			}
		}

		/// <summary>
		/// Column kategori_dager
		/// </summary>
		public int KategoriDager
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriReaderEnum.kategori_dager]]);
			}
		}

		/// <summary>
		/// Column kategori_type
		/// </summary>
		public int KategoriType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriReaderEnum.kategori_type]]);
			}
		}

		/// <summary>
		/// Column kategori_navn
		/// </summary>
		public string KategoriNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KategoriReaderEnum.kategori_navn]]);
			}
		}

		/// <summary>
		/// Column kategori_kort_navn
		/// </summary>
		public string KategoriKortNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KategoriReaderEnum.kategori_kort_navn]]);
			}
		}

		/// <summary>
		/// Column kategori_ber_regel
		/// </summary>
		public string KategoriBerRegel
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)KategoriReaderEnum.kategori_ber_regel]]);
			}
		}
		/// <summary>
		/// Reordering members shifts the ordinal that each getter uses; for example, inserting a
		/// member before kategori_nr would move KategoriNr's slot from 0 to 1.
		/// </summary>
		private enum KategoriReaderEnum
		{
			kategori_nr,
			kategori_navn,
			kategori_type,
			kategori_kort_navn,
			kategori_vis,
			kategori_beregn,
			kategori_dager,
			kategori_aut_godkjen,
			kategori_ber_regel
		}
	}
}
