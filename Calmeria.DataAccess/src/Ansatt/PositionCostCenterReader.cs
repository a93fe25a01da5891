/*
 * Exposes each row's position, cost centre, date range and type as typed properties read from the
 * current row. The base wrapper receives the column enum, and each getter casts its member to an
 * int to pick a slot in indexArray. Every property is a non-nullable value type, so a missing
 * value comes back as a helper default, never null.
 */
using System;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {
    /// <summary>
    /// Each row ties a position to a cost centre for a from-to date range.
    /// </summary>
    public class PositionCostCenterReader: SupportLibrary.Data.DataReaderWrapper {
        public PositionCostCenterReader(IDataReader reader) : base(reader, typeof(PositionCostCenterReaderEnum)) {
        }

        /// <summary>
        /// Each member's integer value picks its indexArray slot, so every getter must use the
        /// member naming its own column.
        /// </summary>
        enum PositionCostCenterReaderEnum {
            ansatt_nr,
            ksted_nr,
            ksted_fradato,
            ksted_tildato,
            ksted_type,
        }

        /// <summary>
        /// PositionId comes from the ansatt_nr column, as in the other position readers.
        /// </summary>
        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionCostCenterReaderEnum.ansatt_nr]]); }
        }

        public long CostCenterid {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionCostCenterReaderEnum.ksted_nr]]); }
        }

        public DateTime CostCenterFromDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionCostCenterReaderEnum.ksted_fradato]]); }
        }

        public DateTime CostCenterToDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionCostCenterReaderEnum.ksted_tildato]]); }
        }

        /// <summary>
        /// The type stays a raw int.
        /// </summary>
        public int CostCenterType {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionCostCenterReaderEnum.ksted_type]]); }
        }
    }
}
