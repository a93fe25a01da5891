/*
 * Reads one history entry of an employee's deviation calendar from an IDataReader row: position
 * number, date, two schema numbers, a creation time and where the change came from. Each getter
 * finds its column through indexArray by enum ordinal and converts it with a DataHelper helper.
 * Only ComingFrom adjusts the converted value before returning it.
 */
using System;
using System.Data;
using Calmeria.Cargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.AnsattTilordning {

    public class EmployeeDeviationCalendarHistoryReader : SupportLibrary.Data.DataReaderWrapper {
        public EmployeeDeviationCalendarHistoryReader(IDataReader reader)
            : base(reader, typeof(AnsattAvvikKalenderReaderEnum)) {
        }

        enum AnsattAvvikKalenderReaderEnum {
            ansatt_nr,
            dato,
            pskjema,
            mskjema,
            coming_from,
            created_time,
        }

        public long AnsattNr {
            get { return DataHelper.Null2LongMin(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.ansatt_nr]]); }
        }

        public int MSkjemaNr {
            // MSkjemaNr reads the mskjema member and PSkjemaNr reads pskjema; both are plain ints.
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.mskjema]]); }
        }

        public int PSkjemaNr {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.pskjema]]); }
        }

        public ComingFromTypeEnum ComingFrom {
            get {
                int ComingFrom = DataHelper.Null2IntMin(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.coming_from]]);
                // An Int32.MinValue result from Null2IntMin is replaced with 0 before conversion.
                // For example, a stored 2 passes through unchanged, while Int32.MinValue becomes
                // (ComingFromTypeEnum)0.
                if (ComingFrom == Int32.MinValue)
                {
                    ComingFrom = 0;
                }

                // Like a direct cast, Enum.ToObject does not check that the number is a defined
                // member.
                return (ComingFromTypeEnum)Enum.ToObject(typeof(ComingFromTypeEnum), ComingFrom);
            }
        }

        public DateTime Dato {
            get { return DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.dato]]); }
        }

        public DateTime Created {
            get { return DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)AnsattAvvikKalenderReaderEnum.created_time]]); }
        }
    }
}
