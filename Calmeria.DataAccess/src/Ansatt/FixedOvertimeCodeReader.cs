/*
 * Reads one fixed-overtime-code row from an IDataReader: the code id, the position it belongs to,
 * the date it applies from and a zone number. Each value is located through indexArray by enum
 * ordinal and converted by a DataHelper helper.
 */
using System;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {
    public class FixedOvertimeCodeReader: SupportLibrary.Data.DataReaderWrapper {
        public FixedOvertimeCodeReader(IDataReader reader) : base(reader, typeof(FixedOvertimeCodeReaderEnum)) {
        }

        enum FixedOvertimeCodeReaderEnum {
            overtidskode_nr,
            ansatt_nr,
            fast_overtidskode_fra_dato,
            gjelder_sone
        }

        public int OvertimeCodeId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)FixedOvertimeCodeReaderEnum.overtidskode_nr]]); }
        }

        public long PositionId {
            // PositionId reads the ansatt_nr member as a long.
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)FixedOvertimeCodeReaderEnum.ansatt_nr]]); }
        }

        public DateTime FixedOvertimeCodeFromDate {
            // This uses Null2EmptyDateTime1900, not the Null2EmptyDateTime used for every other
            // date in these readers. An empty from-date here therefore need not equal the empty
            // date that the other readers return.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime1900(dataReader[this.indexArray[(int)FixedOvertimeCodeReaderEnum.fast_overtidskode_fra_dato]]); }
        }

        public int AppliesToZone {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)FixedOvertimeCodeReaderEnum.gjelder_sone]]); }
        }
    }
}
