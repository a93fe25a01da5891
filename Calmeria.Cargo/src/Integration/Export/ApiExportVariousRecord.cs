/*
 * Holds one payroll export row for the various export type and converts it to and from
 * VariousExportCargo. A new row is built from cargo by FromVariousExportCargo, which marks it New
 * with the current local time. A stored row is rebuilt through the long constructor, which also
 * restores row ids, status and external error details. GetExportCargo goes the other way, building
 * a cargo from the current property values, which only this class can write. Three fields change
 * name in the conversion: the cargo's FirmId, JobbNr and EmployeeDateOfBirth become CompanyId,
 * JobNr and DateOfBirth.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// One export row for the various export type: the shared row and status fields from the base
    /// class plus the payroll fields carried to and from VariousExportCargo.
    /// </summary>
    public class ApiExportVariousRecord : ApiExportRecordBase
    {
        /// <summary>
        /// Used by FromVariousExportCargo, which fills the properties through an object
        /// initializer.
        /// </summary>
        public ApiExportVariousRecord()
        {

        }

        /// <summary>
        /// Rebuilds a stored row with all its fields, including row ids, status and external error
        /// details, which the cargo conversion leaves unset.
        /// </summary>
        public ApiExportVariousRecord(
                ExportTypeEnum exportType,
                int? rowId,
                int setupId,
                int? rowSendingId,
                ExportToApiRowStatusEnum status,
                int? externalErrorCode,
                string externalErrorMessage,
                DateTime created,

                long positionId,
                string employeeWageNumber,
                int companyId,
                int departmentId,
                string departmentAlfaId,
                DateTime date,
                DateTime startDatePeriod,
                DateTime endDatePeriod,
                string wageType,
                double result,
                long jobNr,
                string pField1,
                string pField2,
                string pField3,
                string pField4,
                string pField5,
                string costCenterLevel1,
                string costCenterLevel2,
                string costCenterLevel3,
                string costCenterLevel4,
                string costCenterLevel5,
                double resultInDays,
                int jobCategoryId,
                long employeePersonNumber,
                ExportResultIn exportResultOption,
                string invoiceText,
                long transactionId,
                double numberOfItemsProduced,
                double numberOfDefectsProduced,
                long externalEmployeeId,
                string weekNr,
                string jobStatus,
                DateTime? dateOfBirth,
                string countryCode,
                string externalPositionId,
                string correlationId)
        {
            // The base class fields come first, then the cargo fields in the order of the property
            // list below.
            RowId = rowId;
            // RowSendingId is the only base field that GetExportCargo copies onto the cargo;
            // RowId, status and error details stay on the record.
            RowSendingId = rowSendingId;
            ExportType = exportType;
            SetupId = setupId;
            Status = status;
            // The external error code and message are set only through this constructor;
            // FromVariousExportCargo leaves both null, so a fresh row carries no error until it is
            // rebuilt from storage.
            ExternalErrorCode = externalErrorCode;
            ExternalErrorMessage = externalErrorMessage;
            // Created is restored exactly as passed, whereas FromVariousExportCargo stamps
            // DateTime.Now.
            Created = created;

            // PositionId is not declared in this class, so this sets the inherited property;
            // GetExportCargo passes it as the third cargo constructor argument.
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;
            // The cargo calls this value FirmId; FromVariousExportCargo reads it by that name,
            // while GetExportCargo passes CompanyId by position, so a rename on either side must
            // keep both conversions in step.
            CompanyId = companyId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;
            Date = date;
            StartDatePeriod = startDatePeriod;
            EndDatePeriod = endDatePeriod;
            WageType = wageType;
            Result = result;
            // JobNr is filled from the cargo's JobbNr in FromVariousExportCargo.
            JobNr = jobNr;
            PField1 = pField1;
            PField2 = pField2;
            PField3 = pField3;
            PField4 = pField4;
            PField5 = pField5;
            // The five cost center levels, like CountryCode, InvoiceText, JobStatus and
            // TransactionId, are not cargo constructor arguments; GetExportCargo sets them through
            // its object initializer instead.
            CostCenterLevel1 = costCenterLevel1;
            CostCenterLevel2 = costCenterLevel2;
            CostCenterLevel3 = costCenterLevel3;
            CostCenterLevel4 = costCenterLevel4;
            CostCenterLevel5 = costCenterLevel5;
            // Argument order here differs from the cargo constructor in GetExportCargo, where
            // ResultInDays comes straight after Result and before JobNr, so parameters must be
            // matched by name rather than by position.
            ResultInDays = resultInDays;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            InvoiceText = invoiceText;
            TransactionId = transactionId;
            NumberOfItemsProduced = numberOfItemsProduced;
            NumberOfDefectsProduced = numberOfDefectsProduced;
            ExternalEmployeeId = externalEmployeeId;
            WeekNr = weekNr;
            JobStatus = jobStatus;
            // DateOfBirth is the only nullable date on the record; it comes from the cargo's
            // EmployeeDateOfBirth.
            DateOfBirth = dateOfBirth;
            CountryCode = countryCode;
            ExternalPositionId = externalPositionId;
            // CorrelationId and ExternalPositionId are assigned last here but are the first two
            // arguments of the cargo constructor in GetExportCargo.
            CorrelationId = correlationId;
        }

        /// <summary>
        /// All setters are private, so only the two constructors and FromVariousExportCargo, whose
        /// object initializer runs inside this class, can write these values; other code can only
        /// read them.
        /// </summary>
        public string EmployeeWageNumber { get; private set; }
        public int CompanyId { get; private set; }
        public int DepartmentId { get; private set; }

        public string DepartmentAlfaId { get; private set; }
        /// <summary>
        /// The three dates are copied as given, with no check that StartDatePeriod precedes
        /// EndDatePeriod or that Date falls between them.
        /// </summary>
        public DateTime Date { get; private set; }
        public DateTime StartDatePeriod { get; private set; }
        public DateTime EndDatePeriod { get; private set; }
        public string WageType { get; private set; }
        public double Result { get; private set; }
        public long JobNr { get; private set; }
        public string PField1 { get; private set; }
        public string PField2 { get; private set; }
        public string PField3 { get; private set; }
        public string PField4 { get; private set; }
        public string PField5 { get; private set; }
        public string CostCenterLevel1 { get; private set; }
        public string CostCenterLevel2 { get; private set; }
        public string CostCenterLevel3 { get; private set; }
        public string CostCenterLevel4 { get; private set; }
        public string CostCenterLevel5 { get; private set; }
        public double ResultInDays { get; private set; }
        public int JobCategoryId { get; private set; }
        public long EmployeePersonNumber { get; private set; }
        /// <summary>
        /// ExportResultOption is carried unchanged in both directions; nothing in this class uses
        /// it to choose between Result and ResultInDays.
        /// </summary>
        public ExportResultIn ExportResultOption { get; private set; }
        public string InvoiceText { get; private set; }
        public long TransactionId { get; private set; }
        /// <summary>
        /// Item and defect counts are doubles and pass through without range checks, so negative or
        /// fractional values are kept as they are.
        /// </summary>
        public double NumberOfItemsProduced { get; private set; }
        public double NumberOfDefectsProduced { get; private set; }
        /// <summary>
        /// ExternalEmployeeId is a long, while ExternalPositionId below is a string.
        /// </summary>
        public long ExternalEmployeeId { get; private set; }
        public string WeekNr { get; private set; }
        public string JobStatus { get; private set; }
        public DateTime? DateOfBirth { get; private set; }
        public string CountryCode { get; private set; }
        public string ExternalPositionId { get; private set; }
        public string CorrelationId { get; private set; }

        /// <summary>
        /// Builds a new cargo on every read, so changes to the returned object never reach this
        /// record.
        /// </summary>
        public override IExportCargo GetExportCargo =>
            new VariousExportCargo(
                ExternalPositionId,
                CorrelationId,
                PositionId,
                EmployeeWageNumber,
                CompanyId,
                DepartmentId,
                DepartmentAlfaId,
                Date,
                StartDatePeriod,
                EndDatePeriod,
                WageType,
                Result,
                ResultInDays,
                JobNr,
                PField1,
                PField2,
                PField3,
                PField4,
                PField5,
                JobCategoryId,
                EmployeePersonNumber,
                ExportResultOption,
                NumberOfItemsProduced,
                NumberOfDefectsProduced,
                ExternalEmployeeId,
                WeekNr,
                DateOfBirth)
            {
                CostCenterLevel1 = CostCenterLevel1,
                CostCenterLevel2 = CostCenterLevel2,
                CostCenterLevel3 = CostCenterLevel3,
                CostCenterLevel4 = CostCenterLevel4,
                CostCenterLevel5 = CostCenterLevel5,
                CountryCode = CountryCode,
                InvoiceText = InvoiceText,
                JobStatus = JobStatus,
                TransactionId = TransactionId,
                RowSendingId = RowSendingId
            };

        /// <summary>
        /// Every field is read straight from cargo, so a null cargo throws NullReferenceException
        /// on the first property read. exportSetupId becomes SetupId, and ExternalErrorCode and
        /// ExternalErrorMessage stay null. Only code inside this class can fill the private setters
        /// this way, so any new cargo field needs a line both here and in GetExportCargo.
        /// </summary>
        public static ApiExportVariousRecord FromVariousExportCargo(VariousExportCargo cargo, ExportTypeEnum exportType, int exportSetupId)
        {
            // Builds a record that has not been stored yet: RowId and RowSendingId stay null,
            // status is New and Created is the local time.
            return new ApiExportVariousRecord
            {
                ExportType = exportType,
                SetupId = exportSetupId,
                Status = ExportToApiRowStatusEnum.New,
                Created = DateTime.Now,

                PositionId = cargo.PositionId,
                EmployeeWageNumber = cargo.EmployeeWageNumber,
                CompanyId = cargo.FirmId,
                DepartmentId = cargo.DepartmentId,
                DepartmentAlfaId = cargo.DepartmentAlfaId,
                Date = cargo.Date,
                StartDatePeriod = cargo.StartDatePeriod,
                EndDatePeriod = cargo.EndDatePeriod,
                WageType = cargo.WageType,
                Result = cargo.Result,
                JobNr = cargo.JobbNr,
                PField1 = cargo.PField1,
                PField2 = cargo.PField2,
                PField3 = cargo.PField3,
                PField4 = cargo.PField4,
                PField5 = cargo.PField5,
                CostCenterLevel1 = cargo.CostCenterLevel1,
                CostCenterLevel2 = cargo.CostCenterLevel2,
                CostCenterLevel3 = cargo.CostCenterLevel3,
                CostCenterLevel4 = cargo.CostCenterLevel4,
                CostCenterLevel5 = cargo.CostCenterLevel5,
                ResultInDays = cargo.ResultInDays,
                JobCategoryId = cargo.JobCategoryId,
                EmployeePersonNumber = cargo.EmployeePersonNumber,
                ExportResultOption = cargo.ExportResultOption,
                InvoiceText = cargo.InvoiceText,
                TransactionId = cargo.TransactionId,
                NumberOfItemsProduced = cargo.NumberOfItemsProduced,
                NumberOfDefectsProduced = cargo.NumberOfDefectsProduced,
                ExternalEmployeeId = cargo.ExternalEmployeeId,
                WeekNr = cargo.WeekNr,
                JobStatus = cargo.JobStatus,
                DateOfBirth = cargo.EmployeeDateOfBirth,
                CountryCode = cargo.CountryCode,
                ExternalPositionId = cargo.ExternalPositionId,
                CorrelationId = cargo.CorrelationId
            };
        }
    }
}
