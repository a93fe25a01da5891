/*
 * Wraps an IDataReader and exposes the columns of its current row as typed properties. The enum
 * type passed to DataReaderWrapper is the only setup. Each property then casts its enum member to
 * int, looks up that slot in indexArray and reads the matching column of dataReader. The value
 * goes through a DataHelper converter that turns a database null into a fixed default, or keeps it
 * as null. Nothing is cached, so every access reads whichever row the underlying reader is on at
 * that moment.
 */
namespace Calmeria.DataAccess.Sikkerhet
{
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;
    using System;
    using System.Data;

    /// <summary>
    /// Full employee-position row, with wage, contact and custom fields on top of the fields in the
    /// mini reader.
    /// </summary>
    public class UserAssignedPositionReader : DataReaderWrapper
    {
        /// <summary>
        /// Reads no data itself. Callers must move the reader onto a row before using any property
        /// and must read the values they need before advancing it, since the properties then show
        /// the next row.
        /// </summary>
        public UserAssignedPositionReader(IDataReader reader) : base(reader, typeof(UserAssignedPositionReaderEnum))
        {
        }

        /// <summary>
        /// Unlike most string columns here, a null external position id stays null instead of
        /// becoming an empty string.
        /// </summary>
        public string ExternalPositionId => Null2NullString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.external_position_id]]);

        /// <summary>
        /// The property is named for wage groups but reads the salary_table_id column.
        /// </summary>
        public long WageGroupId => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.salary_table_id]]);

        /// <summary>
        /// Kept as a string. A stored null and a stored empty string both come back as "", so the
        /// two cases cannot be told apart.
        /// </summary>
        public string SalaryId => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.salary_id]]);

        public string FirstName => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.first_name]]);

        public string Email => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.email]]);

        public string Phone => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.phone]]);

        /// <summary>
        /// A null wage becomes the helper's minimum double, so a real 0.0 wage stays distinct from
        /// a missing one.
        /// </summary>
        public double HourlyWage => Null2doubleMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.hourly_wage]]);

        public string LastName => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.last_name]]);

        /// <summary>
        /// Read as int, while PositionId and ExternalEmployeeId below are read as long. A null
        /// gives the minimum-int default.
        /// </summary>
        public int EmployeeId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.employee_id]]);

        public long PositionId => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.position_id]]);

        public long ExternalEmployeeId => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.external_employee_id]]);

        public int DepartmentId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.department_id]]);

        /// <summary>
        /// A null card number gives the minimum-long default, so 0 here is a real stored value, not
        /// a missing one.
        /// </summary>
        public long CardNumber => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.card_number]]);

        public int CompanyId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.company_id]]);

        public int ProjectSetupId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.project_setup_id]]);

        /// <summary>
        /// Reads setup_id, not project_setup_id; the two are separate columns.
        /// </summary>
        public int ApplicationSetupId => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.setup_id]]);

        /// <summary>
        /// Passed through as the raw int the query returns. A null gives the minimum-int default.
        /// </summary>
        public int DefaultJobSelection => Null2IntMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.default_job_selection]]);

        public DateTime PositionStartDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.position_start_date]]);

        public DateTime PositionEndDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.position_end_date]]);

        /// <summary>
        /// A missing birth date becomes the helper's empty DateTime, the same default the start and
        /// end dates use.
        /// </summary>
        public DateTime BirthDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.birth_date]]);

        public string Description => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.description]]);

        /// <summary>
        /// Pfield1 to Pfield5 read the pfield1_id to pfield5_id columns as strings. A null in any
        /// of them gives an empty string.
        /// </summary>
        public string Pfield1 => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.pfield1_id]]);

        public string Pfield2 => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.pfield2_id]]);

        public string Pfield3 => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.pfield3_id]]);

        public string Pfield4 => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.pfield4_id]]);

        public string Pfield5 => Null2EmptyString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.pfield5_id]]);

        public DateTime EmployeeStartDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.employee_start_date]]);

        public DateTime EmployeeEndDate => Null2EmptyDateTime(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.employee_end_date]]);

        /// <summary>
        /// A null gives the minimum-long default rather than null, so check for that default before
        /// using the number.
        /// </summary>
        public long SocialSecurityNumber => Null2LongMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.social_security_number]]);

        /// <summary>
        /// Reads the deleted column through Int2bool, the same conversion used for ReadOnly and
        /// IsPrimaryPosition below.
        /// </summary>
        public bool IsDeleted => Int2bool(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.deleted]]);

        public bool ReadOnly => Int2bool(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.read_only]]);

        public bool IsPrimaryPosition => Int2bool(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.primary_position]]);

        /// <summary>
        /// Null is kept as null here, while the mini reader maps the same column to an empty
        /// string.
        /// </summary>
        public string CorrelationId => Null2NullString(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.position_correlation_id]]);

        /// <summary>
        /// A null percentage becomes the helper's minimum double, so guard before using it in
        /// arithmetic.
        /// </summary>
        public double WorkingPercentage => Null2doubleMin(dataReader[indexArray[(int) UserAssignedPositionReaderEnum.WorkingPercentage]]);

        /// <summary>
        /// Each member indexes indexArray; adding a column means adding a member with the next free
        /// value and a matching column in the query.
        /// </summary>
        private enum UserAssignedPositionReaderEnum
        {
            /// <summary>
            /// Values run from 0 to 33 with no gaps. Each property picks its indexArray slot from
            /// its member's value, so two members sharing a value would make two properties read
            /// the same slot.
            /// </summary>
            employee_id = 0,
            external_employee_id = 1,
            position_id = 2,
            department_id = 3,
            /// <summary>
            /// Backs the WageGroupId property.
            /// </summary>
            salary_table_id = 4,
            salary_id = 5,
            first_name = 6,
            last_name = 7,
            card_number = 8,
            email = 9,
            phone = 10,
            project_setup_id = 11,
            position_start_date = 12,
            position_end_date = 13,
            birth_date = 14,
            company_id = 15,
            default_job_selection = 16,
            description = 17,
            employee_start_date = 18,
            employee_end_date = 19,
            social_security_number = 20,
            hourly_wage = 21,
            pfield1_id = 22,
            pfield2_id = 23,
            pfield3_id = 24,
            pfield4_id = 25,
            pfield5_id = 26,
            /// <summary>
            /// Backs ApplicationSetupId and is a separate member from project_setup_id at 11.
            /// </summary>
            setup_id = 27,
            external_position_id = 28,
            position_correlation_id = 29,
            deleted = 30,
            read_only = 31,
            primary_position = 32,
            /// <summary>
            /// This member is not in lower snake case like the others. Its name is used as it
            /// stands.
            /// </summary>
            WorkingPercentage = 33
        }
    }
}
