/*
 * Holds one schema-time row for export, keeping the work date and work hours as strings alongside
 * the position, correlation id, employee wage number, external ids and export name. The
 * eight-argument constructor fills those string values. MSkjemaNr, FromTime, ToTime,
 * TransactionId, the two SchemaTime fields and the social security number are only set afterwards
 * through their members. CorrelationIdDisplayValue is computed from CorrelationId on every read,
 * so it follows any later change to CorrelationId.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// SchematimeExportCargo
    /// </summary>
    [Serializable]
    public class SchematimeExportCargo : IExportCargo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SchematimeExportCargo()
        { }

        /// <summary>
        /// Konstruktør for SchematimeExportCargo.
        /// </summary>
        /// <param name="externalPositionId">External Position Id.</param>
        /// <param name="positionId">Beordringsnr</param>
        /// <param name="employeeWageNumber">Employee WageNumber</param>
        /// <param name="date">Arbeidsdag:</param>
        /// <param name="workhours">Arbeidstimer:</param>
        /// <param name="externalEmployeeId">External Employee Id.</param>
        /// <param name="exportName">Export name.</param>
        /// <param name="correlationId">Correlation id</param>
        public SchematimeExportCargo(string externalPositionId, string positionId, string correlationId, string employeeWageNumber, string date, string workhours, string externalEmployeeId, string exportName)
        {
            // Every argument is stored as given; passing null replaces a field's string.Empty
            // default with null, and correlationId comes third, after positionId, so positional
            // callers must follow this order.
            _externalPositionId = externalPositionId;
            _positionId = positionId;
            _correlationId = correlationId;
            _employeeWageNumber = employeeWageNumber;
            _date = date;
            _workhours = workhours;
            _externalEmployeeId = externalEmployeeId;
            _exportName = exportName;
        }

        /// <summary>
        /// Most string fields start as string.Empty, so a cargo built with the parameterless
        /// constructor yields empty text rather than null; _externalEmployeeId and _exportName have
        /// no initializer and start as null.
        /// </summary>
        private string _externalPositionId = string.Empty;
        /// <summary>
        /// External Position Id.
        /// </summary>
        public string ExternalPositionId
        {
            get { return _externalPositionId; }
            set { _externalPositionId = value; }
        }

        private string _correlationId = string.Empty;
        /// <summary>
        /// Correlation Id
        /// </summary>
        public string CorrelationId
        {
            get { return _correlationId; }
            set { _correlationId = value; }
        }

        private string _positionId = string.Empty;
        public string PositionId
        {
            get { return _positionId; }
            set { _positionId = value; }
        }

        public string PositionIdString { get; }

        /// <summary>
        /// Reached only through an IExportCargo reference; code that holds a SchematimeExportCargo
        /// directly sees the string Date property declared further down instead.
        /// </summary>
        DateTime IExportCargo.Date { get; }

        /// <summary>
        /// Correlation Id display value
        /// </summary>
        public string CorrelationIdDisplayValue
        {
            // Calls ExportCargoHelper on each read and caches nothing, so the result always
            // reflects the current CorrelationId.
            get { return ExportCargoHelper.GetCorrelationIdDisplayValue(CorrelationId); }
        }

        private string _employeeWageNumber = string.Empty;
        public string EmployeeWageNumber
        {
            get { return _employeeWageNumber; }
            set { _employeeWageNumber = value; }
        }

        public int FirmId { get; }

        public int DepartmentId { get; }

        public string DepartmentAlfaId { get; }

        public System.Collections.Generic.IDictionary<string, string> FritekstListe { get; }

        /// <summary>
        /// Returnerer transactionId
        /// </summary>
        public long TransactionId { get; set; }

        /// <summary>
        /// The work date is kept as text, so its format is whatever the producer wrote; nothing in
        /// this class parses or checks it.
        /// </summary>
        private string _date = string.Empty;
        /// <summary>
        /// Arbeidsdag
        /// </summary>
        public string Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// Like Date, the hours are stored unparsed, so "7.5" and "7,5" are both accepted as they
        /// are.
        /// </summary>
        private string _workhours = string.Empty;
        /// <summary>
        /// Arbeidstimer
        /// </summary>
        public string Workhours
        {
            get { return _workhours; }
            set { _workhours = value; }
        }

        /// <summary>
        /// Form number; it starts at 0, and no constructor sets it.
        /// </summary>
        private int _mSkjemaNr;
        /// <summary>
        /// Skjemanummer
        /// </summary>
        public int MSkjemaNr
        {
            get { return _mSkjemaNr; }
            set { _mSkjemaNr = value; }
        }

        /// <summary>
        /// Start tid
        /// </summary>
        public DateTime SchemaTimeDate;

        /// <summary>
        /// Arbeidstid
        /// </summary>
        public TimeSpan SchemaTimeWorkHours;

        /// <summary>
        /// _fromTime and _toTime are set only through FromTime and ToTime, never by a constructor,
        /// and start as empty strings.
        /// </summary>
        private string _fromTime = string.Empty;
        /// <summary>
        /// Fra tid
        /// </summary>
        public string FromTime
        {
            get { return _fromTime; }
            set { _fromTime = value; }
        }

        private string _toTime = string.Empty;
        /// <summary>
        /// Til tid
        /// </summary>
        public string ToTime
        {
            get { return _toTime; }
            set { _toTime = value; }
        }

        private string _externalEmployeeId;
        /// <summary>
        /// External Employee Id.
        /// </summary>
        public string ExternalEmployeeId
        {
            // Returns null on a cargo from the parameterless constructor until a value is
            // assigned, unlike the string.Empty fields above.
            get { return _externalEmployeeId; }
            set { _externalEmployeeId = value; }
        }

        private string _exportName;
        /// <summary>
        /// Export name.
        /// </summary>
        public string ExportName
        {
            // Also null until set, for the same reason as ExternalEmployeeId.
            get { return _exportName; }
            set { _exportName = value; }
        }

        /// <summary>
        /// Employee social security number (optional)
        /// </summary>
        public string EmployeeSocialSecurityNumber { get; set; }
    }
}
