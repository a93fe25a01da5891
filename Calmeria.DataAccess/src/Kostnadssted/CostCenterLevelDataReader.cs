/*
 * Exposes the current row of a wrapped IDataReader as one cost-center level data entry. The
 * constructor passes the private enum to DataReaderWrapper. Each property indexes indexArray by
 * its enum member's integer value and converts the raw column with DataHelper.
 */
using System.Data;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kostnadssted
{
    public class CostCenterLevelDataReader : DataReaderWrapper
    {
        private enum CostCenterLevelDataReaderEnum
        {
            ks_d_data_nr,
            ks_d_nivaa_nr,
            ks_d_oppsett_nr,
            ks_d_data_navn
        }

        public CostCenterLevelDataReader(IDataReader reader)
            : base(reader, typeof(CostCenterLevelDataReaderEnum))
        {
        }

        /// <summary>
        /// The ks_d_data_nr column is read as a string, while the level and setup IDs below are
        /// read as integers.
        /// </summary>
        public string CostCenterLevelDataID
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CostCenterLevelDataReaderEnum.ks_d_data_nr.GetHashCode()]]); }
        }

        public int CostCenterLevelID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CostCenterLevelDataReaderEnum.ks_d_nivaa_nr.GetHashCode()]]); }
        }

        public int CostCenterSetupID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CostCenterLevelDataReaderEnum.ks_d_oppsett_nr.GetHashCode()]]); }
        }

        public string CostCenterLevelDataName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CostCenterLevelDataReaderEnum.ks_d_data_navn.GetHashCode()]]); }
        }
    }
}
