/*
 * Reads a free-group id, a selection number within that group and a position number from an
 * IDataReader row. Each getter finds its column through indexArray by the ordinal of its enum
 * member.
 */
using System.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Ansatt {
    public class PositionSubGroupsReader : SupportLibrary.Data.DataReaderWrapper {
        public PositionSubGroupsReader(IDataReader reader) : base(reader, typeof(PositionSubGroupsReaderEnum)) {
        }

        enum PositionSubGroupsReaderEnum {
            frigruppe_id,
            frigruppe_utvalg_nr,
            ansatt_nr,
        }

        public int FrigruppeId {
            // The two group numbers are ints, while AnsattNr below is long.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionSubGroupsReaderEnum.frigruppe_id]]); }
        }

        public int FrigruppeUtvalgNr {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)PositionSubGroupsReaderEnum.frigruppe_utvalg_nr]]); }
        }

        public long AnsattNr {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)PositionSubGroupsReaderEnum.ansatt_nr]]); }
        }
    }
}
