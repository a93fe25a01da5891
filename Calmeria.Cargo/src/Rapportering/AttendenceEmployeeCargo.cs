/*
 * Pairs an employee number with the list of attendance display cargoes built for that employee,
 * and carries the IsNew and IsChanged flags required by IPersistable.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class AttendenceEmployeeCargo : IPersistable
    {
        private bool _isChanged;
        private bool _isNew;

        public AttendenceEmployeeCargo(long employeeNr, List<AttendanceReportDisplayCargo> resultsCargoes)
        {
            EmployeeNr = employeeNr;
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show through ResultCargoes.
            ResultCargoes = resultsCargoes;
        }

        public List<AttendanceReportDisplayCargo> ResultCargoes { get; private set; }
        /// <summary>
        /// Both get and set are private, so the number given to the constructor cannot be read from
        /// outside this class.
        /// </summary>
        private long EmployeeNr { get; set; }

        #region IPersistable Members

        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                {
                    return true;
                }
                return false;
            }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get
            {
                if (_isNew)
                {
                    return true;
                }
                return false;
            }
            set { _isNew = value; }
        }

        #endregion
    }
}
