/*
 * Reads one position-extra row from an IDataReader: a sequence id, position id, category id, a
 * percentage, a calculation category and a from/to date range. It also reads three integer flags,
 * which come back as bools. Each getter finds its column through indexArray by the ordinal of its
 * enum member. It then converts the raw value with a DataHelper helper.
 */
using System;
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {
    public class PositionExtraReader: SupportLibrary.Data.DataReaderWrapper {
        public PositionExtraReader(IDataReader reader) : base(reader, typeof(PositionExtraReaderEnum)) {
        }

        enum PositionExtraReaderEnum {
            sekvensnummer,
            ansatt_nr,
            kategori_nr,
            prosentverdi,
            beregnings_kategori,
            fra_dato,
            til_dato,
            monstring,
            ksted,
            produksjon
        }

        public int SequenceId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionExtraReaderEnum.sekvensnummer]]); }
        }

        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionExtraReaderEnum.ansatt_nr]]); }
        }

        public int CategoryId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionExtraReaderEnum.kategori_nr]]); }
        }

        public double PercentValue {
            // The percentage is returned as a double. This reader does not scale or limit it.
            get { return SupportLibrary.Data.DataHelper.Null2doubleMin(dataReader[this.indexArray[(int)PositionExtraReaderEnum.prosentverdi]]); }
        }

        public int CalculationCategory {
            // The calculation category is a raw int with no enum cast.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionExtraReaderEnum.beregnings_kategori]]); }
        }

        public DateTime FromDate {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionExtraReaderEnum.fra_dato]]); }
        }

        public DateTime ToDate {
            // The from and to dates both go through Null2EmptyDateTime, so an open end is not
            // returned as null.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)PositionExtraReaderEnum.til_dato]]); }
        }

        public bool Mustering {
            // The monstring, ksted and produksjon members are integer flags that Int2bool turns
            // into the three bool properties.
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)PositionExtraReaderEnum.monstring]]); }
        }

        public bool IsCostCenter {
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)PositionExtraReaderEnum.ksted]]); }
        }

        public bool IsProduction {
            get { return SupportLibrary.Data.DataHelper.Int2bool(dataReader[this.indexArray[(int)PositionExtraReaderEnum.produksjon]]); }
        }
    }
}
