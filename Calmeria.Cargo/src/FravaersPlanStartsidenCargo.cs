/*
 * Holds one planned absence for an employee: who it is, the absence code, the from and to date and
 * time, the approval state and two grouping ids, plus whether any of it was edited. Each tracked
 * setter compares the new value with the stored one and sets IsChanged to true only when they
 * differ. No setter clears the flag, so it stays true until it is assigned directly. The full
 * constructor fills the fields and then clears IsChanged. Copy builds a new instance through that
 * constructor and then restores the flag.
 */
using System;
using Calmeria.Resources;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    [Serializable]
    public class FravaersPlanStartsidenCargo
    {
        private int _employeeId;
        private int _departmentId;
        /// <summary>
        /// Approval state stored as a plain int; ApprovalStatus reads and writes it through casts
        /// to and from AbsenceApprovalStatus, so both properties always see the same value.
        /// </summary>
        private int _godkjent;
        private DateTime? _requestTime;
        /// <summary>
        /// Defaults for an instance made with the parameterless constructor are -1 here and
        /// long.MinValue for the external id; code that checks for an unset number must compare
        /// with these exact values.
        /// </summary>
        private long _ansattNr = -1;
        private long _externalEmployeeId = long.MinValue;
        private string _ansattFornavn = string.Empty;
        private string _ansattEtternavn = string.Empty;
        private string _ansattEmail = string.Empty;
        private string _ansattDescription = string.Empty;
        private int _fravaerskodeID = -1;
        /// <summary>
        /// Date and time parts start at whatever PublicConstants.DATETIME_MINVALUE_FOR_WINTID
        /// returns, not at default(DateTime), so an unset date compares equal to that constant.
        /// </summary>
        private DateTime _fraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _fraKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _godkjentAv = string.Empty;
        private DateTime _godkjentDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _fravaerAarsak = string.Empty;
        private Guid _uniqueId = Guid.Empty;
        private Guid _groupingId = Guid.Empty;

        #region Konstruktører

        public FravaersPlanStartsidenCargo()
        {
        }

        /// <summary>
        /// Fills every field from the arguments; dates and clock times arrive as separate values
        /// (fomDato/fomKl, tomDato/tomKl) and go unchanged into four separate fields.
        /// </summary>
        public FravaersPlanStartsidenCargo(long ansattNr, string ansattFornavn, string ansattEtternavn, string ansattEmail, string ansattDescription, int fravaerskodeId, DateTime fomDato, DateTime fomKl, DateTime tomDato, DateTime tomKl, AbsenceApprovalStatus approvalStatus, string approvedBy, DateTime approvedDate, string approvalChangeReason, string fravaerAarsak, int employeeId, bool isFullDayAbsence, long externalEmployeeId, int departmentId, DateTime? requestTime, Guid uniqueId, Guid groupingId)
        {
            _ansattNr = ansattNr;
            _ansattFornavn = ansattFornavn;
            _ansattEtternavn = ansattEtternavn;
            _ansattEmail = ansattEmail;
            _ansattDescription = ansattDescription;
            _fravaerskodeID = fravaerskodeId;
            _fraDato = fomDato;
            _fraKl = fomKl;
            _tilDato = tomDato;
            _tilKl = tomKl;
            // Assigned through the property, not the field: the setter raises IsChanged whenever
            // the status cast to int differs from the 0 that _godkjent starts with, and the reset
            // at the end of the constructor undoes that.
            ApprovalStatus = approvalStatus;
            _godkjentAv = approvedBy;
            _godkjentDato = approvedDate;
            ApprovalChangeReason = approvalChangeReason;
            _fravaerAarsak = fravaerAarsak;
            _employeeId = employeeId;
            IsFullDayAbsence = isFullDayAbsence;
            _externalEmployeeId = externalEmployeeId;
            _departmentId = departmentId;
            _requestTime = requestTime;
            _uniqueId = uniqueId;
            _groupingId = groupingId;
            // Must stay last so the object leaves the constructor reported as unchanged, whatever
            // the property assignments above flagged.
            IsChanged = false;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Tracked setter pattern used by most properties here: setting 5 over a stored -1 sets
        /// IsChanged, while setting -1 again leaves the flag as it was; the value is stored either
        /// way.
        /// </summary>
        public int FravaerskodeID
        {
            set
            {
                if (_fravaerskodeID != value)
                    IsChanged = true;

                _fravaerskodeID = value;
            }
            get { return _fravaerskodeID; }
        }

        public int DepartmentId
        {
            set
            {
                if (_departmentId != value)
                    IsChanged = true;

                _departmentId = value;
            }
            get { return _departmentId; }
        }

        public long AnsattNr
        {
            set
            {
                if (_ansattNr != value)
                    IsChanged = true;

                _ansattNr = value;
            }
            get { return _ansattNr; }
        }

        public long ExternalEmployeeId
        {
            set
            {
                if (_externalEmployeeId != value)
                    IsChanged = true;

                _externalEmployeeId = value;
            }
            get { return _externalEmployeeId; }
        }

        /// <summary>
        /// String setters use the string != operator, which compares content, so assigning equal
        /// text held in another string instance does not flag a change, while assigning null over
        /// the empty default does.
        /// </summary>
        public string AnsattFornavn
        {
            set
            {
                if (_ansattFornavn != value)
                    IsChanged = true;

                _ansattFornavn = value;
            }
            get { return _ansattFornavn; }
        }

        public string AnsattEtternavn
        {
            set
            {
                if (_ansattEtternavn != value)
                    IsChanged = true;

                _ansattEtternavn = value;
            }
            get { return _ansattEtternavn; }
        }

        public string AnsattEmail
        {
            set
            {
                if (_ansattEmail != value)
                    IsChanged = true;

                _ansattEmail = value;
            }
            get { return _ansattEmail; }
        }

        public string AnsattDescription
        {
            set
            {
                if (_ansattDescription != value)
                    IsChanged = true;

                _ansattDescription = value;
            }
            get { return _ansattDescription; }
        }

        public DateTime FraDato
        {
            set
            {
                if (_fraDato != value)
                    IsChanged = true;

                _fraDato = value;
            }
            get { return _fraDato; }
        }

        public DateTime FraKL
        {
            set
            {
                if (_fraKl != value)
                    IsChanged = true;

                _fraKl = value;
            }
            get { return _fraKl; }
        }

        public DateTime TilDato
        {
            set
            {
                if (_tilDato != value)
                    IsChanged = true;

                _tilDato = value;
            }
            get { return _tilDato; }
        }

        public DateTime TilKL
        {
            set
            {
                if (_tilKl != value)
                    IsChanged = true;


                _tilKl = value;
            }
            get { return _tilKl; }
        }

        public int Godkjent
        {
            set
            {
                if (_godkjent != value)
                    IsChanged = true;

                _godkjent = value;
            }
            get { return (_godkjent); }
        }

        /// <summary>
        /// Writes through Godkjent rather than _godkjent, so the Godkjent setter runs its own check
        /// as well; both checks compare the same int and set the same flag.
        /// </summary>
        public AbsenceApprovalStatus ApprovalStatus
        {
            set
            {
                if (Godkjent != (int) value)
                    IsChanged = true;
                Godkjent = (int) value;
            }
            get { return (AbsenceApprovalStatus) Godkjent; }
        }

        public string ApprovedBy
        {
            set
            {
                if (_godkjentAv != value)
                    IsChanged = true;

                _godkjentAv = value;
            }
            get { return _godkjentAv; }
        }

        /// <summary>
        /// Lifted nullable comparison: null against a value counts as different and flags a change,
        /// and two nulls count as equal.
        /// </summary>
        public DateTime? RequestTime
        {
            set
            {
                if (_requestTime != value)
                    IsChanged = true;

                _requestTime = value;
            }
            get { return _requestTime; }
        }

        public DateTime ApprovedDate
        {
            set
            {
                if (_godkjentDato != value)
                    IsChanged = true;
                _godkjentDato = value;
            }
            get { return _godkjentDato; }
        }

        /// <summary>
        /// Auto-property with no change tracking, so editing it never sets IsChanged; the same
        /// holds for IsFullDayAbsence and IsReadOnly below.
        /// </summary>
        public string ApprovalChangeReason { set; get; }

        public int EmployeeId
        {
            set
            {
                if (_employeeId != value)
                    IsChanged = true;

                _employeeId = value;
            }
            get { return _employeeId; }
        }

        public string FravaerAarsak
        {
            set
            {
                if (_fravaerAarsak != value)
                    IsChanged = true;

                _fravaerAarsak = value;
            }
            get { return _fravaerAarsak; }
        }

        public bool IsFullDayAbsence { set; get; }

        public bool IsReadOnly { set; get; }

        /// <summary>
        /// Set to true by the tracked setters; only direct assignment clears it, as the full
        /// constructor does.
        /// </summary>
        public bool IsChanged { set; get; }

        public Guid UniqueId
        {
            set
            {
                if (_uniqueId != value)
                    IsChanged = true;

                _uniqueId = value;
            }
            get { return _uniqueId; }
        }

        public Guid GroupingId
        {
            set
            {
                if (_groupingId != value)
                    IsChanged = true;

                _groupingId = value;
            }
            get { return _groupingId; }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Returns a new instance with the same field values; IsReadOnly is not passed along, so
        /// the copy starts with it false.
        /// </summary>
        public FravaersPlanStartsidenCargo Copy()
        {
            // The object initializer runs after the constructor has cleared IsChanged, so the copy
            // ends up with this instance's flag; TilKL is read through its getter, which returns
            // the same field.
            var newCargo = new FravaersPlanStartsidenCargo(_ansattNr, _ansattFornavn, _ansattEtternavn, _ansattEmail, _ansattDescription, _fravaerskodeID, _fraDato, _fraKl, _tilDato, TilKL, ApprovalStatus, _godkjentAv, _godkjentDato, ApprovalChangeReason, _fravaerAarsak, _employeeId, IsFullDayAbsence, _externalEmployeeId, _departmentId, _requestTime,_uniqueId, _groupingId)
                         {
                             IsChanged = IsChanged
                         };
            return (newCargo);
        }
        #endregion
    }
}
