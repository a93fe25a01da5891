/*
 * Holds one export record for the Swedish schema as eight string values: firm, transaction type,
 * period, employee, start day, a filler, end day and hours or amount. Nothing is parsed, padded or
 * checked here. Each value is stored exactly as given, so any formatting is up to the code that
 * builds or reads the cargo.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// SweedishSchemaExportCargo
    /// </summary>
    [Serializable]
    public class SweedishSchemaExportCargo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SweedishSchemaExportCargo()
        { }
        /// <summary>
        /// Konstruktør for SweedishSchemaExportCargo.
        /// </summary>
        public SweedishSchemaExportCargo(string firmID, string transactiontype, string period, string employeeID,
                                    string startdate, string filler, string enddate, string workhours)
        {
            // The full constructor overwrites every field, including the "43" transaction type and
            // four-space filler defaults, even when the matching argument is null or empty.
            _firmID = firmID;
            _transactionType = transactiontype;
            _period = period;
            _employeeID = employeeID;
            _startdate = startdate;
            _filler = filler;
            _enddate = enddate;
            _workhours = workhours;
        }

        private string _firmID = string.Empty;
        /// <summary>
        /// Firma ID
        /// </summary>
        public string FirmID
        {
            get { return _firmID; }
            set { _firmID = value; }
        }

        /// <summary>
        /// This default only survives on cargos made with the parameterless constructor whose
        /// TransactionType is never assigned.
        /// </summary>
        private string _transactionType = "43";
        /// <summary>
        /// Transaksjonstype
        /// </summary>
        public string TransactionType
        {
            get { return _transactionType; }
            set { _transactionType = value; }
        }

        private string _period = string.Empty;
        /// <summary>
        /// Periode
        /// </summary>
        public string Period
        {
            get { return _period; }
            set { _period = value; }
        }

        private string _employeeID = string.Empty;
        /// <summary>
        /// ID
        /// </summary>
        public string EmployeeID
        {
            get { return _employeeID; }
            set { _employeeID = value; }
        }

        private string _startdate = string.Empty;
        /// <summary>
        /// FraDag
        /// </summary>
        public string StartDate
        {
            get { return _startdate; }
            set { _startdate = value; }
        }

        /// <summary>
        /// Defaults to four spaces rather than an empty string, so an unset filler still has a
        /// length of four characters.
        /// </summary>
        private string _filler = "    ";
        /// <summary>
        /// Arbeidstype
        /// </summary>
        public string Filler
        {
            get { return _filler; }
            set { _filler = value; }
        }

        private string _enddate = string.Empty;
        /// <summary>
        /// TilDag
        /// </summary>
        public string EndDate
        {
            get { return _enddate; }
            set { _enddate = value; }
        }

        /// <summary>
        /// Stored as text with no unit or number format enforced, so hours and amounts cannot be
        /// told apart from the value alone.
        /// </summary>
        private string _workhours = string.Empty;
        /// <summary>
        /// Antall Timer/Beløp
        /// </summary>
        public string Workhours
        {
            get { return _workhours; }
            set { _workhours = value; }
        }
    }
}
