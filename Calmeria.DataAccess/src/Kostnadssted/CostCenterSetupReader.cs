/*
 * Exposes a cost-center setup row from a wrapped IDataReader as an integer ID and a name. Each
 * property finds its column through indexArray by the enum member's integer value (ks_o_nr is 0,
 * ks_o_navn is 1) and converts it with DataHelper.
 */
using System.Data;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kostnadssted
{
    public class CostCenterSetupReader : DataReaderWrapper
    {
        private enum CostCenterSetupReaderEnum
        {
            ks_o_nr,
            ks_o_navn
        }

        public CostCenterSetupReader(IDataReader reader)
            : base(reader, typeof(CostCenterSetupReaderEnum))
        {
        }

        public int CostCenterSetupID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CostCenterSetupReaderEnum.ks_o_nr.GetHashCode()]]); }
        }

        public string CostCenterSetupName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CostCenterSetupReaderEnum.ks_o_navn.GetHashCode()]]); }
        }
    }
}
