/*
 * Exposes the current row of a wrapped IDataReader as a cost-center level. The enum given to
 * DataReaderWrapper lists the three columns. Each property finds its column through indexArray
 * using the matching enum member's integer value, then converts it with DataHelper.
 */
using System.Data;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kostnadssted
{
    public class CostCenterLevelReader : DataReaderWrapper
    {
        private enum CostCenterLevelReaderEnum
        {
            ks_n_nivaa_nr,
            ks_n_oppsett_nr,
            ks_n_nivaa_navn
        }

        public CostCenterLevelReader(IDataReader reader)
            : base(reader, typeof(CostCenterLevelReaderEnum))
        {
            
        }

        public int CostCenterLevelID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CostCenterLevelReaderEnum.ks_n_nivaa_nr.GetHashCode()]]); }
        }

        public int CostCenterSetupID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CostCenterLevelReaderEnum.ks_n_oppsett_nr.GetHashCode()]]); }
        }

        public string CostCenterLevelName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CostCenterLevelReaderEnum.ks_n_nivaa_navn.GetHashCode()]]); }
        }
    }
}
