/*
 * Typed view of syk_sverige rows, used by ListSykSverige to build SykSverigeCargo objects.
 * AvtaleNavn comes back as a string and the eight other fields as ints. Each value is read from
 * the current row at the indexArray slot given by the ordinal of its enum member, so the reader
 * must already be on a row.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SykSverigeReader : DataReaderWrapper
    {
        public SykSverigeReader(IDataReader reader)
			: base(reader, typeof(SykSverigeReaderEnum))
		{ }

		public int AvtaleNr
		{
			get 
			{ 
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.avtale_nr]]); 
			}
		}
		
		/// <summary>
		/// Converted with Null2EmptyString; every other field in this class uses Null2IntMin.
		/// </summary>
		public string AvtaleNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SykSverigeReaderEnum.avtale_navn]]);
			}
		}
		
		public int MaksKarens
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.maks_karens]]);
			}
		}
		
		public int NyttTilFelle
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.nytt_tilfelle]]);
			}
		}
		
		public int DelvisKode25
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.delvis_kode_25]]);
			}
		}
		
		public int DelvisKode50
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.delvis_kode_50]]);
			}
		}
		
		public int DelvisKode75
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeReaderEnum.delvis_kode_75]]);
			}
		}

		public int SyktBarnKode
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykSverigeReaderEnum.sykt_barn_kode]]);
			}
		}

		public int KarensKode
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykSverigeReaderEnum.karens_kode]]);
			}
		}

		/// <summary>
		/// Nine members, named like the syk_sverige columns in NewSykSverige's INSERT but ordered
		/// with sykt_barn_kode before karens_kode. Only the ordinals matter to the properties,
		/// which read indexArray at them.
		/// </summary>
		private enum SykSverigeReaderEnum
		{
			avtale_nr,
			avtale_navn,
			maks_karens,
			nytt_tilfelle,
			delvis_kode_25,
			delvis_kode_50,
			delvis_kode_75,
			sykt_barn_kode,
			karens_kode
		}
    }
}
