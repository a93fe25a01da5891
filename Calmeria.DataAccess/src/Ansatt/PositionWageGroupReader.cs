/*
 * Reads which wage group a position has from a given date, from one IDataReader row. Each getter
 * finds its column through indexArray by enum ordinal and converts it with a DataHelper helper.
 */
using System;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {
    public class PositionWageGroupReader: SupportLibrary.Data.DataReaderWrapper {
        public PositionWageGroupReader(IDataReader reader) : base(reader, typeof(PositionWageGroupReaderEnum)) {
        }

        enum PositionWageGroupReaderEnum {
            lonnsgruppe_nr,
            ansatt_nr,
            ansatt_lonnsgruppe_fra_dato,
        }

        public int WageGroupId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionWageGroupReaderEnum.lonnsgruppe_nr]]); }
        }

        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionWageGroupReaderEnum.ansatt_nr]]); }
        }

        public DateTime PositionWageGroupFromDate {
            // The from-date uses Null2EmptyDateTime, like most dates here, not the 1900 helper
            // used for fixed overtime codes.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionWageGroupReaderEnum.ansatt_lonnsgruppe_fra_dato]]); }
        }
    }
}
