/*
 * Serializable view data for one employee's project allocation over the week that begins at Start.
 * It holds the allocation lines, separate basis, total and rest lines, approval status per
 * weekday, and flags for whether the period was delivered. The week counts as split when the seven
 * days from Start cross a month boundary, and both SplittedWeek and SameMonth come from that one
 * check. The per-part delivery flags read true only for a split week.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable]
    public class ProjectAllocationViewCargo
    {
        private long _employeeNr;
        /// <summary>
        /// Start defaults to DateTime.MinValue, so until it is set the week runs from the 1st to
        /// the 7th of January and counts as one month.
        /// </summary>
        private DateTime _start = DateTime.MinValue;
        private DateTime _end = DateTime.MinValue;
        private bool _deposited;
        private List<ProsjektfordelingLinjeCargo> _projectAllocationLines;
        private ProsjektfordelingLinjeCargo _basis;
        private ProsjektfordelingLinjeCargo _total;
        private ProsjektfordelingLinjeCargo _rest;
        public ProjectAllocationViewCargo.UkeDel _delUke;
        private DateTime _splittDate = DateTime.MinValue;
        private bool _desposedWeekA;
        private bool _desposedWeekB;
        private List<ApprovedStatus> _statusCodes;
        private int _allocationCategory;
        private List<string> _pFeltColumnDescriptions;
        private ProsjektOppsettCargo _currentUsersProjectOppsett;

        public List<ApprovedStatus> StatusCodes
        {
            get { return _statusCodes; }
            set { _statusCodes = value; }
        }
        public DateTime SplittDate
        {
            get { return _splittDate; }
            set { _splittDate = value; }
        }
        public bool DepositWeekA
        {
            // A stored true is hidden as false while the week lies within one month, so setting
            // this shows nothing until Start makes the week split; DepositWeekB works the same
            // way.
            get { return SplittedWeek && _desposedWeekA; }
            set { _desposedWeekA = value; }
        }
        public bool DepositWeekB
        {
            get { return SplittedWeek && _desposedWeekB; }
            set { _desposedWeekB = value; }
        }
        public ProjectAllocationViewCargo.UkeDel DelUke
        {
            get { return _delUke; }
            set { _delUke = value; }
        }

        public long EmployeeNr
        {
            get { return _employeeNr; }
            set { _employeeNr = value; }
        }

        public DateTime Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }

        public bool Deposited
        {
            get { return _deposited; }
            set { _deposited = value; }
        }

        public List<ProsjektfordelingLinjeCargo> ProjectAllocationLines
        {
            get { return _projectAllocationLines; }
            set { _projectAllocationLines = value; }
        }

        public ProsjektfordelingLinjeCargo Basis
        {
            get { return _basis; }
            set { _basis = value; }
        }

        public ProsjektfordelingLinjeCargo Total
        {
            get { return _total; }
            set { _total = value; }
        }

        public ProsjektfordelingLinjeCargo Rest
        {
            get { return _rest; }
            set { _rest = value; }
        }        

        public int AllocationCategory
        {
            get { return _allocationCategory; }
            set { _allocationCategory = value; }
        }

        public bool SplittedWeek
        {
            get { return !IsWeekInSameMonth(); }
        }

        public bool SameMonth
        {
            get { return IsWeekInSameMonth(); }
        }

        public List<string> PFeltColumnDescriptions
        {
            get { return _pFeltColumnDescriptions; }
            set { _pFeltColumnDescriptions = value; }
        }

        public ProsjektOppsettCargo CurrentUsersProjectOppsett
        {
            get { return _currentUsersProjectOppsett; }
            set { _currentUsersProjectOppsett = value; }
        }

        private bool IsWeekInSameMonth()
        {
            // Compares only month numbers, e.g. a Start on the 30th of a 31-day month plus 6 days
            // lands on the 5th of the next month, so the months differ and the week is split; a
            // Start on the 2nd lands on the 8th of the same month.
            return _start.Month == _start.AddDays(6).Month;
        }

        public enum UkeDel { Del0, Del1, Del2 }
    }
}
