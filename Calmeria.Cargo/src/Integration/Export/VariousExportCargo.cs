/*
 * Carries one row of a general export for an employee position. It holds who and where (wage
 * number, firm, department, external ids), when (date, period dates, week) and what (wage type,
 * result, result in days, job number, five pfields, cost-centre levels). It also holds invoice
 * text, produced items and defects, and free texts keyed by id. As a protobuf-net contract, only
 * the tagged properties are serialized, and the computed properties are derived again from them
 * when read. Each constructor fills a different subset for a particular export, and anything it
 * skips keeps its initializer default, which for most numbers is the type's MinValue.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// VariousExportCargo
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class VariousExportCargo : IExportCargo
    {
        #region Setters and Getters

        /// <summary>
        /// ProtoMember numbers identify each property in the serialized data, so changing or
        /// reusing a number makes previously written data fail to load or land in the wrong
        /// property.
        /// </summary>
        [ProtoMember(1)]
        public long PositionId { get; set; }

        /// <summary>
        /// PositionId as string
        /// </summary>
        public string PositionIdString => PositionId.ToString();


        /// <summary>
        /// Numeric defaults are MinValue rather than 0, so a value that no constructor or caller
        /// set can be told apart from a real zero; string defaults are empty rather than null.
        /// </summary>
        [ProtoMember(2)]
        public string EmployeeWageNumber { get; set; } = string.Empty;
        [ProtoMember(3)]
        public int FirmId { get; set; } = Int32.MinValue;
        [ProtoMember(4)]
        public int DepartmentId { get; set; } = Int32.MinValue;
        [ProtoMember(5)]
        public string DepartmentAlfaId { get; set; } = string.Empty;
        /// <summary>
        /// Date starts from a library constant rather than DateTime.MinValue, unlike
        /// StartDatePeriod and EndDatePeriod below.
        /// </summary>
        [ProtoMember(6)]
        public DateTime Date { get; set; } = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        [ProtoMember(7)]
        public DateTime StartDatePeriod { get; set; } = DateTime.MinValue;
        [ProtoMember(8)]
        public DateTime EndDatePeriod { get; set; } = DateTime.MinValue;
        [ProtoMember(9)]
        public string WageType { get; set; } = string.Empty;
        /// <summary>
        /// An unset Result stays at Double.MinValue, and adding it to a total swamps the sum, e.g.
        /// 7.5 + Double.MinValue is about -1.8E308.
        /// </summary>
        [ProtoMember(10)]
        public double Result { get; set; } = Double.MinValue;
        /// <summary>
        /// Only the two all-properties constructors and the inventory-scan constructor set a job
        /// number; the others leave Int64.MinValue here.
        /// </summary>
        [ProtoMember(11)]
        public long JobbNr { get; set; } = Int64.MinValue;
        [ProtoMember(12)]
        public string PField1 { get; set; } = string.Empty;
        [ProtoMember(13)]
        public string PField2 { get; set; } = string.Empty;
        [ProtoMember(14)]
        public string PField3 { get; set; } = string.Empty;
        [ProtoMember(15)]
        public string PField4 { get; set; } = string.Empty;
        [ProtoMember(16)]
        public string PField5 { get; set; } = string.Empty;
        /// <summary>
        /// Only the cost-centre constructor sets a cost-centre level, and only level 1; levels 2 to
        /// 5 are filled through their setters.
        /// </summary>
        [ProtoMember(17)]
        public string CostCenterLevel1 { get; set; } = string.Empty;
        /// <summary>
        /// Cost center level 2
        /// </summary>
        [ProtoMember(18)]
        public string CostCenterLevel2 { get; set; } = string.Empty;
        /// <summary>
        /// Cost center level 3
        /// </summary>
        [ProtoMember(19)]
        public string CostCenterLevel3 { get; set; } = string.Empty;
        /// <summary>
        /// Cost center level 4
        /// </summary>
        [ProtoMember(20)]
        public string CostCenterLevel4 { get; set; } = string.Empty;
        /// <summary>
        /// Cost center level 5
        /// </summary>
        [ProtoMember(21)]
        public string CostCenterLevel5 { get; set; } = string.Empty;

        /// <summary>
        /// Set by every constructor except the inventory-scan one, which leaves it at
        /// Double.MinValue.
        /// </summary>
        [ProtoMember(22)]
        public double ResultInDays { get; set; } = Double.MinValue;
        /// <summary>
        /// Job category id
        /// </summary>
        [ProtoMember(24)]
        public int JobCategoryId { get; set; } = Int32.MinValue;
        /// <summary>
        /// Employee person number
        /// </summary>
        [ProtoMember(25)]
        public long EmployeePersonNumber { get; set; } = Int64.MinValue;
        /// <summary>
        /// Has no initializer, so it defaults to (ExportResultIn)0, and the inventory-scan
        /// constructor leaves it there.
        /// </summary>
        [ProtoMember(26)]
        public ExportResultIn ExportResultOption { get; set; }
        /// <summary>
        /// Only the all-properties constructor that takes invoiceText sets it; in every other case
        /// it stays empty.
        /// </summary>
        [ProtoMember(27)]
        public string InvoiceText { get; set; } = string.Empty;

        #region IMalliste
        /// <summary>
        /// Returns all the fritekster (fritekst content)
        /// </summary>
        [ProtoMember(28)]
        public IDictionary<string, string> FritekstListe { get; set; } = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Returns the transaction ID
        /// </summary>
        [ProtoMember(29)]
        public long TransactionId { get; set; }

        /// <summary>
        /// Returns number of items (from allocation)
        /// </summary>
        [ProtoMember(30)]
        public double NumberOfItemsProduced { get; set; }
        /// <summary>
        /// Number of defects (from allocation)
        /// </summary>
        [ProtoMember(31)]
        public double NumberOfDefectsProduced { get; set; }

        /// <summary>
        /// External Employee Id.
        /// </summary>
        [ProtoMember(32)]
        public long ExternalEmployeeId { get; set; } = Int64.MinValue;

        /// <summary>
        /// ExternalEmployeeId is already a long, so the conversion returns the same number,
        /// Int64.MinValue when unset; having no tag, this property is not serialized on its own.
        /// </summary>
        public long ExternalEmployee
        {
            get { return Convert.ToInt64(ExternalEmployeeId); }
        }

        /// <summary>
        /// Formats Date with the current culture's default pattern, so the text differs between
        /// machines with different culture settings; it is computed and not serialized.
        /// </summary>
        public string DateString
        {
            get { return Date.ToString(); }
        }

        /// <summary>
        /// Weeknumber
        /// </summary>
        [ProtoMember(33)]
        public string WeekNr { get; set; }

        /// <summary>
        /// Job status
        /// </summary>
        [ProtoMember(34)]
        public string JobStatus { get; set; }

        /// <summary>
        /// Employee date of birth
        /// </summary>
        [ProtoMember(35)]
        public DateTime? EmployeeDateOfBirth { get; set; }

        /// <summary>
        /// Country code
        /// </summary>
        [ProtoMember(36)]
        public string CountryCode { get; set; }

        /// <summary>
        /// External Position Id.
        /// </summary>
        [ProtoMember(37)]
        public string ExternalPositionId { get; set; }
        /// <summary>
        /// Correlation Id
        /// </summary>
        [ProtoMember(38)]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Correlation Id display value
        /// </summary>
        public string CorrelationIdDisplayValue => ExportCargoHelper.GetCorrelationIdDisplayValue(CorrelationId);

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public VariousExportCargo()
        { }

        /// <summary>
        /// Konstruktør for VariousExportCargo.
        /// </summary>
        public VariousExportCargo(string externalPositionId, string correlationId, long positionId, string employeeWageNumber,
            int firmId, int departmentId, string departmentAlfaId,
            DateTime date, DateTime startDatePeriod, DateTime endDatePeriod,
            string wageType, double result, double resultInDays,
            int jobCategoryId, long employeePersonNumber, ExportResultIn exportResultOption, long externalEmployeeId,
            string weekNr, DateTime? dateOfBirth)
        {
            // Fills identity, department, dates, wage type, results, category, person number and
            // ids, but leaves job number, pfields, cost centres, invoice text and item counts at
            // their defaults.
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;

            FirmId = firmId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;

            Date = date;
            StartDatePeriod = startDatePeriod;
            EndDatePeriod = endDatePeriod;
            WageType = wageType;
            Result = result;
            ResultInDays = resultInDays;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            ExternalEmployeeId = externalEmployeeId;

            WeekNr = weekNr;
            EmployeeDateOfBirth = dateOfBirth;
            ExternalPositionId = externalPositionId;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// All properties constructor
        /// </summary>
        public VariousExportCargo(string externalPositionId, string correlationId, long positionId, string employeeWageNumber,
            int firmId, int departmentId, string departmentAlfaId,
            DateTime date, DateTime startDatePeriod, DateTime endDatePeriod,
            string wageType, double result, double resultInDays,
            long jobbNr, string pField1, string pField2, string pField3, string pField4, string pField5,
            int jobCategoryId, long employeePersonNumber, ExportResultIn exportResultOption, string invoiceText,
            double antall, double vrak, long externalEmployeeId,
            string weekNr, DateTime? dateOfBirth)
        {
            // Same as the next constructor plus invoiceText; antall is stored in
            // NumberOfItemsProduced and vrak in NumberOfDefectsProduced.
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;

            FirmId = firmId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;

            Date = date;
            StartDatePeriod = startDatePeriod;
            EndDatePeriod = endDatePeriod;
            WageType = wageType;
            Result = result;
            JobbNr = jobbNr;
            PField1 = pField1;
            PField2 = pField2;
            PField3 = pField3;
            PField4 = pField4;
            PField5 = pField5;
            ResultInDays = resultInDays;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            InvoiceText = invoiceText;
            NumberOfItemsProduced = antall;
            NumberOfDefectsProduced = vrak;
            ExternalEmployeeId = externalEmployeeId;

            WeekNr = weekNr;
            EmployeeDateOfBirth = dateOfBirth;
            ExternalPositionId = externalPositionId;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// All properties constructor
        /// </summary>
        public VariousExportCargo(string externalPositionId, string correlationId, long positionId, string employeeWageNumber,
            int firmId, int departmentId, string departmentAlfaId,
            DateTime date, DateTime startDatePeriod, DateTime endDatePeriod,
            string wageType, double result, double resultInDays,
            long jobbNr, string pField1, string pField2, string pField3, string pField4, string pField5,
            int jobCategoryId, long employeePersonNumber, ExportResultIn exportResultOption,
            double antall, double vrak, long externalEmployeeId,
            string weekNr, DateTime? dateOfBirth)
        {
            // Identical to the previous constructor, except that it takes no invoiceText, so
            // InvoiceText stays empty.
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;

            FirmId = firmId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;

            Date = date;
            StartDatePeriod = startDatePeriod;
            EndDatePeriod = endDatePeriod;
            WageType = wageType;
            Result = result;
            JobbNr = jobbNr;
            PField1 = pField1;
            PField2 = pField2;
            PField3 = pField3;
            PField4 = pField4;
            PField5 = pField5;
            ResultInDays = resultInDays;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            NumberOfItemsProduced = antall;
            NumberOfDefectsProduced = vrak;
            ExternalEmployeeId = externalEmployeeId;

            WeekNr = weekNr;
            EmployeeDateOfBirth = dateOfBirth;
            ExternalPositionId = externalPositionId;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Konstruktør for VariousExportCargo.
        /// </summary>
        public VariousExportCargo(string externalPositionId, string correlationId, long positionId, string employeeWageNumber,
            int firmId, int departmentId, string departmentAlfaId,
            DateTime date, DateTime startDatePeriod, DateTime endDatePeriod,
            string wageType, double result, string costCenterLevel1, double resultInDays,
            int jobCategoryId, long employeePersonNumber, ExportResultIn exportResultOption,
            long externalEmployeeId, string weekNr, DateTime? dateOfBirth)
        {
            // Differs from the first constructor only by costCenterLevel1, passed between result
            // and resultInDays.
            PositionId = positionId;
            EmployeeWageNumber = employeeWageNumber;

            FirmId = firmId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;

            Date = date;
            StartDatePeriod = startDatePeriod;
            EndDatePeriod = endDatePeriod;
            WageType = wageType;
            Result = result;
            CostCenterLevel1 = costCenterLevel1;
            ResultInDays = resultInDays;
            JobCategoryId = jobCategoryId;
            EmployeePersonNumber = employeePersonNumber;
            ExportResultOption = exportResultOption;
            ExternalEmployeeId = externalEmployeeId;
            WeekNr = weekNr;
            EmployeeDateOfBirth = dateOfBirth;
            ExternalPositionId = externalPositionId;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Konstructor for cargo used in INVENTORY SCAN EXPORT
        /// </summary>
        public VariousExportCargo(string externalPositionId, long positionId, string correlationId,
            long externalEmployeeId, DateTime date, long jobNr, string jobStatus, int companyId,
            int departmentId, string departmentAlfaId, string salaryId,
            string pField1, string pField2, string pField3, string pField4, string pField5)
        {
            // Parameter order differs from the other constructors: positionId comes before
            // correlationId, companyId is stored in FirmId and salaryId in EmployeeWageNumber.
            // WageType, Result, ResultInDays, the period dates, WeekNr, EmployeeDateOfBirth and
            // the item counts keep their defaults.
            ExternalEmployeeId = externalEmployeeId;
            PositionId = positionId;
            Date = date;
            JobbNr = jobNr;
            JobStatus = jobStatus;

            FirmId = companyId;
            DepartmentId = departmentId;
            DepartmentAlfaId = departmentAlfaId;
            EmployeeWageNumber = salaryId;

            PField1 = pField1;
            PField2 = pField2;
            PField3 = pField3;
            PField4 = pField4;
            PField5 = pField5;
            ExternalPositionId = externalPositionId;

            CorrelationId = correlationId;
        }

        public string GetFritekst(string id)
        {
            // Returns the stored text for id, or an empty string when the key is absent, so a
            // missing entry and one stored as empty look the same; with the default Dictionary, a
            // null id throws ArgumentNullException.
            var content = string.Empty;

            if (FritekstListe.ContainsKey(id))
            {
                content = FritekstListe[id];
            }
            return content;
        }

        /// <summary>
        /// Carries no ProtoMember tag, so protobuf-net leaves it out, and a protobuf round trip
        /// returns it as null.
        /// </summary>
        public int? RowSendingId { get; set; }

    }
}
