/*
 * Reads the calculation schema assigned to a position on a date from an IDataReader row: position
 * id, date, schema id, short and full schema names, and a work-hour length. Each getter finds its
 * column through indexArray by enum ordinal and converts it with a DataHelper helper.
 */
using System;
using System.Data;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.DataAccess.Ansatt {
    /// <summary>
    /// The class has no access modifier, so it is internal. Only code in this assembly can use it.
    /// </summary>
    class PositionCalculationSchemaCargoReader: SupportLibrary.Data.DataReaderWrapper {
        public PositionCalculationSchemaCargoReader(IDataReader reader) : base(reader, typeof(PositionCalculationSchemaCargoReaderEnum)) {
        }

        enum PositionCalculationSchemaCargoReaderEnum {
            ansatt_nr,
            dato,
            kortnavn,
            skjema_nr,
            /// <summary>
            /// The members WorkHourLength and SchemaName are spelled differently from the
            /// lower-case members above. They are used exactly as written.
            /// </summary>
            WorkHourLength,
            SchemaName
        }

        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.ansatt_nr]]); }
        }

        public DateTime Date {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.dato]]); }
        }

        public string SchemaShortName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.kortnavn]]); }
        }

        public int SchemaId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.skjema_nr]]); }
        }

        public DateTime WorkHourLength {
            // The work-hour length is read with the same date helper as Date. It comes back as a
            // DateTime, not as a TimeSpan or a number.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.WorkHourLength]]); }
        }

        public string SchemaName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)PositionCalculationSchemaCargoReaderEnum.SchemaName]]); }
        }
    }
}
