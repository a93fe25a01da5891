/*
 * Maps one row of an IDataReader to an employee's id, external id, position id, names, firm name
 * and department name. Each getter reads indexArray at its enum member's ordinal to find the
 * column, then converts the value with a DataHelper helper. The ids come back as int or long, and
 * the text fields through Null2EmptyString.
 */
using System.Data;

namespace Calmeria.DataAccess.Ansatt {
    public class EmployeeRegistrationDataDeletionReader : SupportLibrary.Data.DataReaderWrapper {
        public EmployeeRegistrationDataDeletionReader(IDataReader reader)
            : base(reader, typeof(EmployeeRegistrationDataDeletionReaderEnum)) {
        }

        /// <summary>
        /// firma_navn is declared before avdeling_navn, while the Department getter comes before
        /// Firm. That causes no mix-up, because each getter reaches its column through its own
        /// member.
        /// </summary>
        enum EmployeeRegistrationDataDeletionReaderEnum {
            employee_id,
            external_employee_id,
            position_id,
            first_name,
            last_name,
            firma_navn,
            avdeling_navn
        }

        public int EmployeeId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.employee_id]]); }
        }

        public long ExternalEmployeeId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.external_employee_id]]); }
        }

        /// <summary>
        /// The position id is long, while EmployeeId above is int.
        /// </summary>
        public long PositionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.position_id]]); }
        }

        public string FirstName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.first_name]]); }
        }

        public string LastName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.last_name]]); }
        }

        public string Department {
            // Department reads the avdeling_navn member and Firm reads firma_navn; both are
            // returned as strings.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.avdeling_navn]]); }
        }

        public string Firm {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)EmployeeRegistrationDataDeletionReaderEnum.firma_navn]]); }
        }
    }
}
