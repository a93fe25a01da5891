/*
 * Holds one row of a registration status report: an employee's position and external id, their
 * department, one registration with its timestamp, date and type code, and an absence code with
 * its name. The only constructor sets every field, and the first and last name can't change after
 * that, while the other values keep setters. The stored type code alone drives the read-only In,
 * Out and Absent flags. IsDepartmentSummary is a plain flag that the caller sets to mark
 * department subtotal rows.
 */
using System;
using validation = Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System.Linq.Expressions;
using System.ServiceModel;

namespace Calmeria.Cargo.Rapportering
{
    /// <summary>
    /// En cargo for å holde informasjon om resultatene fra RegistrationsStatusReport
    /// </summary>
    /// 
    [Serializable()]
    public class RegistrationsStatusReportResultsCargo : RapportCargoBase
    {
        #region Private Variables
        private long _positionId;
        private long _externalEmployeeId;
        /// <summary>
        /// Readonly and with no setter, so the name can only come in through the constructor.
        /// </summary>
        readonly string _firstName;
        readonly string _lastName;
        private int _departmentId;
        private string _departmentIdAlpha;
        private string _departmentName;
        private DateTime _registrationTimeStamp;
        private DateTime _registrationDate;
        private string _registrationType;
        private int _absenceCode;
        private string _absenceCodeName;
        #endregion

        #region Public Constructors
        /// <summary>
        /// The parameter order doesn't follow the field order: registrationTimeStamp comes before
        /// registrationType, and registrationDate comes last, after absenceCodeName. Both dates are
        /// DateTime, so swapping them in a positional call still compiles and silently stores the
        /// wrong values.
        /// </summary>
        public RegistrationsStatusReportResultsCargo(long positionId, long externalEmplyeeId,
            string firstName, string lastName, int departmentId, string departmentIdAlpha, string departmentName,
            DateTime registrationTimeStamp, string registrationType, int absenceCode,
            string absenceCodeName, DateTime registrationDate)
        {
            // Nothing is checked or normalised here; nulls and empty strings are stored exactly as
            // passed.
            _positionId = positionId;
            _externalEmployeeId = externalEmplyeeId;
            _firstName = firstName;
            _lastName = lastName;
            _departmentId = departmentId;
            _departmentIdAlpha = departmentIdAlpha;
            _departmentName = departmentName;
            _registrationTimeStamp = registrationTimeStamp;
            _registrationType = registrationType;
            _absenceCode = absenceCode;
            _absenceCodeName = absenceCodeName;
            _registrationDate = registrationDate;
        }

        #endregion
        #region Public Properties

        public long PositionId
        {
            get
            {
                return _positionId;
            }
            set
            {
                _positionId = value;
            }
        }

        public long ExternalEmployeeId
        {
            get
            {
                return _externalEmployeeId;
            }
            set
            {
                _externalEmployeeId = value;
            }
        }

        /// <summary>
        /// EmployeeName is computed on each read from the two readonly name fields, so it has no
        /// setter. String concatenation treats null as empty, so a null last name with first name
        /// "A" yields " A".
        /// </summary>
        public string EmployeeName
        {
            get
            {
                // Joined with a plain space, "Last First", unlike the other result cargos, which
                // put a comma between the names.
                return _lastName + " " + _firstName;
            }
        }

        public int DepartmentId
        {
            get
            {
                return _departmentId;
            }
            set
            {
                _departmentId = value;
            }
        }

        public string DepartmentIdAlpha
        {
            get
            {
                return _departmentIdAlpha;
            }
            set
            {
                _departmentIdAlpha = value;
            }
        }

        public string DepartmentName
        {
            get
            {
                return _departmentName;
            }
            set
            {
                _departmentName = value;
            }
        }

        public DateTime RegistrationTimeStamp
        {
            get
            {
                return _registrationTimeStamp;
            }
            set
            {
                _registrationTimeStamp = value;
            }
        }

        /// <summary>
        /// The raw code is kept as given. In, Out and Absent compare it with ordinal,
        /// case-sensitive equality, so "b1" or "B1 " (with a trailing space) matches none of them.
        /// </summary>
        public String RegistrationType
        {
            get
            {
                return _registrationType;
            }
            set
            {
                _registrationType = value;
            }
        }

        /// <summary>
        /// Absent is decided by RegistrationType alone, so this code and its name don't affect the
        /// In, Out or Absent flags.
        /// </summary>
        public int AbsenceCode
        {
            get
            {
                return _absenceCode;
            }
            set
            {
                _absenceCode = value;
            }
        }

        public string AbsenceCodeName
        {
            get
            {
                return _absenceCodeName;
            }
            set
            {
                _absenceCodeName = value;
            }
        }

        public DateTime RegistrationDate
        {
            get { return _registrationDate; }
            set { _registrationDate = value; }
        }

        /// <summary>
        /// True hvis linjen er en avdelingssummeringslinje.
        /// </summary>
        public Boolean IsDepartmentSummary { get; set; }

        /// <summary>
        /// Hvis registreringtstypen = Inn.
        /// </summary>
        public bool In
        {
            // Example: RegistrationType "FE" makes In true, while Out and Absent stay false.
            get
            {
                // Only these four codes count as "in"; any other code, including null, gives
                // false.
                return
                    RegistrationType == "B1" ||
                    RegistrationType == "B4" ||
                    RegistrationType == "FE" ||
                    RegistrationType == "KS";
            }
        }

        /// <summary>
        /// Hvis registreringstypen = Ut.
        /// </summary>
        public bool Out
        {
            // The code sets for In, Out and Absent don't overlap, so at most one of the three
            // flags is true for any row.
            get
            {
                // Only code B2 counts as "out".
                return RegistrationType == "B2";
            }
        }

        /// <summary>
        /// Hvis registreringstypen = Fravær.
        /// </summary>
        public bool Absent
        {
            // Example: "B5" gives Absent true. "B6" gives all three flags false.
            get
            {
                // A code that is none of the listed ones makes In, Out and Absent all false.
                return RegistrationType == "B3" || RegistrationType == "B5";
            }
        }
        #endregion


    }
}
