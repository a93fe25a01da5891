/*
 * Reads a job number, a position number and a status code from the current row of an IDataReader.
 * Each column is found through indexArray by enum ordinal.
 */
using System.Data;
using Calmeria.Cargo.Prosjekt;

namespace Calmeria.DataAccess.Ansatt {
    public class JobEmployeeCargoReader : SupportLibrary.Data.DataReaderWrapper {
        public JobEmployeeCargoReader(IDataReader reader) : base(reader, typeof(JobEmployeeEnum)) {
        }
        enum JobEmployeeEnum {
            jobb_nr,
            ansatt_nr,
            meldt_status,
        }

        public long JobbNr {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)JobEmployeeEnum.jobb_nr]]); }
        }
        public long AnsattNr {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)JobEmployeeEnum.ansatt_nr]]); }
        }
        public int Status {
            // The meldt_status value comes back as a raw int; no enum cast is applied, so callers
            // decide what each number means.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)JobEmployeeEnum.meldt_status]]); }
        }
    }
}
