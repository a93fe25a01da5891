/*
 * Internal reader that exposes one cost-center value row from a wrapped IDataReader. The enum
 * passed to DataReaderWrapper fixes the column order. The properties read indexArray[0] to
 * indexArray[3] by literal position, so they must stay in step with the enum's member order.
 */
using System.Data;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kostnadssted
{
    internal class CostCenterValuesReader : DataReaderWrapper
    {
        private enum CostCenterValuesReaderEnum
        {
            ks_v_ks_id,
            ks_v_oppsett_nr,
            ks_v_nivaa_nr,
            ks_v_data_nr
        }
        public CostCenterValuesReader(IDataReader reader)
            : base(reader, typeof(CostCenterValuesReaderEnum))
        {
        }

        public int CostCenterID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
        }

        public int CostCenterSetupID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[1]]); }
        }

        public int CostCenterLevelID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
        }

        public string CostCenterDataID
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[3]]); }
        }
    }
}
