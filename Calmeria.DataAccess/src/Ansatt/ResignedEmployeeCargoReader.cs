/*
 * Reads one row about an employee who has left from an IDataReader: employee and external ids,
 * position id, names, department and company ids, and the end date. Each getter finds its column
 * through indexArray by the ordinal of its enum member. It then converts the value with a
 * DataHelper helper.
 */
using System;
using System.Data;

namespace Calmeria.DataAccess.Ansatt {
    public class ResignedEmployeeCargoReader : SupportLibrary.Data.DataReaderWrapper {
        public ResignedEmployeeCargoReader(IDataReader reader) : base(reader, typeof(ResignedEmployeeCargoReaderEnum)) {
        }
        enum ResignedEmployeeCargoReaderEnum {
            employee_id,
            external_employee_id,
            position_id,
            first_name,
            last_name,
            department_id,
            company_id,
            employee_end_date,
        }

        public int EmployeeId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.employee_id]]); }
        }

        public long ExternalEmployeeId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.external_employee_id]]); }
        }

        /// <summary>
        /// This property starts with a lower-case letter, unlike the others, and callers must use
        /// it by that exact name.
        /// </summary>
        public long positionId {
            get { return SupportLibrary.Data.DataHelper.Null2LongMin(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.position_id]]); }
        }

        public string FirstName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.first_name]]); }
        }

        public string LastName {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.last_name]]); }
        }

        public int DepartmentId {
            // Department and company come back as int ids here, not as the names that the
            // registration-deletion reader returns.
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.department_id]]); }
        }

        public int CompanyId {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.company_id]]); }
        }

        public DateTime EmployeeEndDate {
            // The end date goes through Null2EmptyDateTime, so it is never returned as null.
            get { return SupportLibrary.Data.DataHelper.Null2EmptyDateTime(dataReader[this.indexArray[(int)ResignedEmployeeCargoReaderEnum.employee_end_date]]); }
        }
    }
}
