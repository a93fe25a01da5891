/*
 * Presents rows that pair an employee with a position: identifiers, names, email and description
 * text, separate date ranges for the position and for the employee, and two flags. Every property
 * reads the wrapped reader's current row when accessed and finds its column through indexArray
 * using its UserAssignedPositionMiniReaderEnum value. Values are therefore only meaningful after
 * the reader has moved onto a row.
 */
namespace Calmeria.DataAccess.Sikkerhet
{
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;
    using System;
    using System.Data;

    public class UserAssignedPositionMiniReader : DataReaderWrapper
    {
        public UserAssignedPositionMiniReader(IDataReader reader) : base(reader, typeof (UserAssignedPositionMiniReaderEnum))
        {
        }

        public string FirstName => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.first_name]]);

        public string LastName => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.last_name]]);

        /// <summary>
        /// EmployeeId is read as an int, whereas ExternalEmployeeId and PositionId are read as
        /// longs.
        /// </summary>
        public int EmployeeId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.employee_id]]);

        public long PositionId => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.position_id]]);

        public long ExternalEmployeeId => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.external_employee_id]]);

        public int CompanyId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.company_id]]);

        public int DepartmentId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.department_id]]);

        /// <summary>
        /// The position has its own start and end dates, separate from EmployeeStartDate and
        /// EmployeeEndDate further down. Both pairs go through Null2EmptyDateTime.
        /// </summary>
        public DateTime PositionStartDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.position_start_date]]);

        public DateTime PositionEndDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.position_end_date]]);

        /// <summary>
        /// CorrelationId reads the position_correlation_id column.
        /// </summary>
        public string CorrelationId => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.position_correlation_id]]);

        public string Email => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.email]]);

        public string Description => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.description]]);

        public DateTime EmployeeStartDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.employee_start_date]]);

        public DateTime EmployeeEndDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.employee_end_date]]);

        /// <summary>
        /// Deleted and ReadOnly are converted from their columns by Int2bool.
        /// </summary>
        public bool Deleted => Int2bool(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.deleted]]);

        public bool ReadOnly => Int2bool(dataReader[indexArray[(int) UserAssignedPositionMiniReaderEnum.read_only]]);

        /// <summary>
        /// These values fix each column's slot in indexArray and run from 0 to 15 without gaps.
        /// They do not follow the order of the properties: first_name is 5, although FirstName is
        /// declared first.
        /// </summary>
        private enum UserAssignedPositionMiniReaderEnum
        {
            employee_id = 0,
            external_employee_id = 1,
            position_id = 2,
            company_id = 3,
            department_id = 4,
            first_name = 5,
            last_name = 6,
            position_start_date = 7,
            position_end_date = 8,
            description = 9,
            employee_start_date = 10,
            employee_end_date = 11,
            email = 12,
            deleted = 13,
            position_correlation_id = 14,
            read_only = 15
        }
    }
}
