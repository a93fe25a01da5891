/*
 * Maps a row of integration absence import data to typed properties. Each property reads one
 * column of the current row, finds it through indexArray by the position of its member in the
 * private enum, and converts it with a DataHelper routine. The two status properties instead parse
 * text into enums declared on ImportCargo.
 */
using System;
using System.Data;
using Calmeria.Cargo.Integration.Import;
using ImportCargo = Calmeria.Cargo.Integration.Import.ImportCargo;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class IntegrationAbsenceImportReader : DataReaderWrapper
    {
        /// <summary>
        /// Fourteen members valued 0 to 13 and used as indexes into indexArray; the order of the
        /// properties in the class does not follow this order.
        /// </summary>
        private enum IntegrationAbsenceImportReaderEnum
        {
            external_id = 0,
            external_employee_id = 1,
            start_date = 2,
            end_date = 3,
            absence_percentage = 4,
            approval_status = 5,
            external_absencecode = 6,
            created_date = 7,
            came_from = 8,
            import_status = 9,
            import_system = 10,
            status_date = 11,
            status_message = 12,
            correlation_id = 13
        }

        public IntegrationAbsenceImportReader(IDataReader reader) : base(reader, typeof(IntegrationAbsenceImportReaderEnum))
        {
        }

        /// <summary>
        /// Like every property here, it reads the reader's current row, so it is meaningful only
        /// after Read has returned true.
        /// </summary>
        public string ExternalId
        {
            get
            {
                return (DataHelper.Null2NullString(dataReader[indexArray[(int) IntegrationAbsenceImportReaderEnum.external_id]]));
            }
        }

        public string CorrelationId
        {
            get
            {
                return (DataHelper.Null2NullString(dataReader[indexArray[(int) IntegrationAbsenceImportReaderEnum.correlation_id]]));
            }
        }

        public long ExternalEmployeeId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.external_employee_id]]);
            }
        }

        public DateTime StartDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.start_date]]);
            }
        }

        public DateTime EndDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.end_date]]);
            }
        }

        /// <summary>
        /// The percentage is returned as read; nothing in this reader limits it to a range.
        /// </summary>
        public double AbsencePercentage
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.absence_percentage]]);
            }
        }

        public ImportCargo.IntegrationAbsenceImportApprovalStatusEnum ApprovalStatus
        {
            get
            {
                // Enum.Parse accepts a member name or a numeric string and is case-sensitive here;
                // any other text, including an empty string, makes this getter throw
                // ArgumentException. For example, "1" yields the member with value 1 even if no
                // name defines it.
                return (ImportCargo.IntegrationAbsenceImportApprovalStatusEnum)Enum.Parse(typeof(ImportCargo.IntegrationAbsenceImportApprovalStatusEnum),DataHelper.Null2EmptyString(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.approval_status]]));
            }
        }

        public String ExternalAbsenceCode
        {
            get
            {
                return (DataHelper.Null2NullString(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.external_absencecode]]));
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.created_date]]);
            }
        }

        public String CameFrom
        {
            get
            {
                return (DataHelper.Null2NullString(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.came_from]]));
            }
        }

        public ImportCargo.IntegrationAbsenceImportStatusEnum ImportStatus
        {
            get
            {
                // Parsed the same way as ApprovalStatus, so an unknown or empty status text makes
                // the getter throw rather than return a default.
                return (ImportCargo.IntegrationAbsenceImportStatusEnum)Enum.Parse(typeof(ImportCargo.IntegrationAbsenceImportStatusEnum), DataHelper.Null2EmptyString(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.import_status]]));
            }
        }

        public int ImportSystem
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.import_system]]);
            }
        }

        public DateTime StatusDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.status_date]]);
            }
        }

        public string StatusMessage
        {
            get
            {
                return (DataHelper.Null2NullString(dataReader[indexArray[(int)IntegrationAbsenceImportReaderEnum.status_message]]));
            }
        }
    }
}
