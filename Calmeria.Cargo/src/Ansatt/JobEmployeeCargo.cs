/*
 * Holds one job-to-employee link with a status for persistence through IPersistable. Each setter
 * raises IsChanged only when the value really differs. IsNew is derived from whether either key
 * still holds its -1 default.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class JobEmployeeCargo : IPersistable
    {
        #region Fields

        private int _status;
        /// <summary>
        /// The value -1 marks a key that has not been assigned, and IsNew depends on it.
        /// </summary>
        private long _jobNr = -1;
        private long _employeeNr = -1;

        #endregion

        #region Constructors

        public JobEmployeeCargo()
        {
        }

        /// <summary>
        /// Writes the fields directly rather than through the setters, so IsChanged stays false
        /// after construction.
        /// </summary>
        public JobEmployeeCargo(long jobNr, long employeeNr, int status)
        {
            _jobNr = jobNr;
            _employeeNr = employeeNr;
            _status = status;
        }
        #endregion

        #region properties

        public bool IsChanged { get; set; }

        /// <summary>
        /// True while either key is -1. For example, new JobEmployeeCargo(5, -1, 0) is new. Setting
        /// EmployeeNr to 7 then makes it not new and sets IsChanged.
        /// </summary>
        public bool IsNew { get { return _employeeNr == -1 || _jobNr == -1; } }

        /// <summary>
        /// Gets or sets the JobNr.
        /// </summary>
        public long JobbNr
        {
            get
            {
                return _jobNr;
            }

            set
            {
                if (value != _jobNr)
                {
                    // Nothing in this class resets IsChanged; once set, it stays true until a
                    // caller clears it.
                    IsChanged = true;
                }
                _jobNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the EmployeeNr.
        /// </summary>
        public long EmployeeNr
        {
            get
            {
                return _employeeNr;
            }

            set
            {
                if (value != _employeeNr)
                {
                    IsChanged = true;
                }
                _employeeNr = value;
            }
        }

        /// <summary>
        /// Gets or sets the Status.
        /// </summary>
        public int Status
        {
            get
            {
                return _status;
            }

            set
            {
                if (value != _status)
                {
                    IsChanged = true;
                }
                _status = value;
            }
        }

        #endregion properties
    }
}
