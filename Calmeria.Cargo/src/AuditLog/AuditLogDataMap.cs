/*
 * Pairs a list of audit cargo data with a separate item count, and the constructor stores both
 * without checking that they agree.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditLogDataMap
    {
        public AuditLogDataMap(int nrOfDataItems, List<AuditLogDataCargo> dataList)
        {
            NrOfDataItems = nrOfDataItems;
            DataList = dataList;
        }
        public int NrOfDataItems { get; set; }
        public List<AuditLogDataCargo> DataList { get; set; }
    }
}
