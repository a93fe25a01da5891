/*
 * Holds one day record with employee number, department, approver and date, tracking edits in a
 * change flag. Each setter writes and raises the flag only when the value differs, so assigning
 * the current value leaves IsChanged as it was. The IsChanged setter is the only way to clear the
 * flag.
 */
using System;

namespace Calmeria.Cargo.Godkjenning
{
    [Serializable]
    public class UnapprovedDayCargo
    {
        public UnapprovedDayCargo()
        {

        }
        /// <summary>
        /// The fields are written directly, not through the setters, and the flag is cleared, so a
        /// newly built record does not count as changed.
        /// </summary>
        public UnapprovedDayCargo(long ansattNr, int departmentNr, int approvedBy, DateTime date)
        {
            _ansattNr = ansattNr;
            _departmentNr = departmentNr;
            _approvedBy = approvedBy;
            _date = date;
            _isChanged = false;
        }

        #region Private Fields

        private long _ansattNr;
        private int _departmentNr;
        private int _approvedBy;
        private DateTime _date;
        private bool _isChanged;

        #endregion

        #region Public Properties

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                // Unlike a plain assignment, an equal value is neither stored again nor flagged.
                if (value != _ansattNr)
                {
                    _ansattNr = value;
                    _isChanged = true;
                }
            }
        }

        public int DepartmentNr
        {
            get { return _departmentNr; }
            set
            {
                if (value != _departmentNr)
                {
                    _departmentNr = value;
                    _isChanged = true;
                }
            }
        }

        public int ApprovedBy
        {
            get { return _approvedBy; }
            set
            {
                if (value != _approvedBy)
                {
                    _approvedBy = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                if (value != _date)
                {
                    _date = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            get
            {
                // Returns exactly the stored flag; no field is rechecked.
                if (_isChanged)
                {
                    return true;
                }
                return false;
            }
            set
            {
                _isChanged = value;
            }
        }

        #endregion
    }
}
