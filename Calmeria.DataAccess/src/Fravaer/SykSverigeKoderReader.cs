/*
 * Typed view of syk_sverige_koder rows, used by GetSykSverigeKoder. Each property reads its field
 * from the current row through indexArray at the ordinal of its enum member and converts it with
 * DataHelper.Null2IntMin, so all six values come back as ints.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SykSverigeKoderReader : DataReaderWrapper
    {
        public SykSverigeKoderReader(IDataReader reader)
			: base(reader, typeof(SykSverigeKoderReaderEnum))
		{ }

		/// <summary>
		/// Exposed here, but GetSykSverigeKoder does not copy this value into the cargo it builds.
		/// </summary>
		public int AvtaleNr
		{
			get 
			{ 
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeKoderReaderEnum.avtale_nr]]); 
			}
		}
		
		public int FraKode
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeKoderReaderEnum.fra_kode]]);
			}
		}
		
		public int TilKode
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeKoderReaderEnum.til_kode]]);
			}
		}
		
		public int DagNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SykSverigeKoderReaderEnum.dag_nr]]);
			}
		}

        public int DagTeller
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykSverigeKoderReaderEnum.dag_teller]]);
            }
        }

        public int Percent
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SykSverigeKoderReaderEnum.prosent]]);
            }
        }

		/// <summary>
		/// The member names match the syk_sverige_koder columns in NewSykSverigeKoder's INSERT.
		/// Their order sets each property's indexArray slot, so prosent comes before dag_teller
		/// even though the properties are declared the other way round.
		/// </summary>
		private enum SykSverigeKoderReaderEnum
		{
			avtale_nr,
			fra_kode,
			til_kode,
			dag_nr,
            prosent,
            dag_teller
        }
    }
}
