/*
 * Reads a position-to-job link with its date range from an IDataReader row. Each getter finds its
 * column through indexArray by enum ordinal and converts it with a DataHelper helper.
 */
using System;
using System.Data;
using Calmeria.Cargo.Prosjekt;

namespace Calmeria.DataAccess.Ansatt {
    public class PositionJobReader : SupportLibrary.Data.DataReaderWrapper {
        public PositionJobReader(IDataReader reader) : base(reader, typeof(PositionJobReaderEnum)) {
        }
        enum PositionJobReaderEnum {
            ansatt_nr,
            jobb_nr,
            jobb_fradato,
            jobb_tildato,
        }

        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionJobReaderEnum.ansatt_nr]]); }
        }
        public long JobId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionJobReaderEnum.jobb_nr]]); }
        }
        public DateTime JobFromDate {
            // Both job dates go through Null2EmptyDateTime, so a missing end date comes back as a
            // DateTime, not as null.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionJobReaderEnum.jobb_fradato]]); }
        }
        public DateTime JobToDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionJobReaderEnum.jobb_tildato]]); }
        }
    }
}
