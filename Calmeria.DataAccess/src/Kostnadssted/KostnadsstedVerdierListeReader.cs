/*
 * Reads the same four ks_v_ columns as CostCenterValuesReader, but as a public wrapper. Its
 * properties index indexArray through the enum members' integer values, so reordering the enum
 * keeps each property on its own column.
 */
using System.Data;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kostnadssted
{
    public class KostnadsstedVerdierListeReader: DataReaderWrapper
    {
        private enum ReaderEnum
        {
            ks_v_ks_id,
            ks_v_oppsett_nr,
            ks_v_nivaa_nr,
            ks_v_data_nr
        }

        public KostnadsstedVerdierListeReader(IDataReader reader)
            : base (reader, typeof(ReaderEnum))
        {
        }

        /// <summary>
        /// The value is converted with the int helper Null2IntMin and then widened implicitly to
        /// long.
        /// </summary>
        public long KsvKsId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ReaderEnum.ks_v_ks_id.GetHashCode()]]); }
        }

        public int KsvOppsettNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ReaderEnum.ks_v_oppsett_nr.GetHashCode()]]); }
        }

        public int KsvNivaaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[ReaderEnum.ks_v_nivaa_nr.GetHashCode()]]); }
        }

        public string KsvDataNr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[ReaderEnum.ks_v_data_nr.GetHashCode()]]); }
        }
    }
}
