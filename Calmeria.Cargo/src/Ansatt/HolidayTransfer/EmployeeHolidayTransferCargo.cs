/*
 * Carries one employee position's holiday balances for the yearly transfer, alongside a small
 * position record. The main constructor assigns every value directly and clears IsChanged. The
 * list constructor chains to it with zero spent, unknown age, zero transfer value, status 4 and
 * zero remaining, then fills the taken, remaining and adjustment properties. After construction,
 * setters raise IsChanged on a difference, with doubles compared within a tolerance. Update
 * rewrites the transfer results without touching the flag. HolidayTransferPosition is a plain
 * holder of position id, department, percentage and start date with no change tracking.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Ansatt.HolidayTransfer
{
    /// <summary>
    /// One employee's holiday balance for the yearly transfer. Some values are read-only after
    /// construction and change only through Update.
    /// </summary>
    [Serializable]
    public class EmployeeHolidayTransferCargo : IPersistable
    {
        /// <summary>
        /// Readonly and set only by the main constructor, so a default-constructed instance keeps 0
        /// here for its lifetime.
        /// </summary>
        private readonly int _employeeId;
        private DateTime? _birthdate;
        /// <summary>
        /// Readonly with a getter only; neither Update nor any setter can change last year's earned
        /// value after construction.
        /// </summary>
        private readonly double _earnedholidaylastyear;
        /// <summary>
        /// Writable through EarnedHolidayThisYear, which tracks changes, and through Update, which
        /// does not.
        /// </summary>
        private double _earnedholidaythisyear;
        /// <summary>
        /// Readonly like the earned value for last year; only the constructor fills it.
        /// </summary>
        private readonly double _righttolastyear;
        private double _righttothisyear;
        /// <summary>
        /// Has no setter; it changes only through the constructor or Update.
        /// </summary>
        private int _lasttransferyear;
        private double _spent;
        private double _transferValue;
        private double _transferRemaining;

        /// <summary>
        /// Min-value sentinels mark fields that were never loaded.
        /// </summary>
        private long _externalEmployeeId = Int64.MinValue;
        private readonly string _name = String.Empty;
        private DateTime _hiringdate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _age = Int32.MinValue;
        /// <summary>
        /// Default transfer status is 4 for a default-constructed instance.
        /// </summary>
        private int _transferStatus = 4;
        private VisningsModusEnum _ansattFerieDagerTimer = VisningsModusEnum.Days;

        #region Construction

        /// <summary>
        /// -1 is the sentinel that IsNew reads; as an auto-property it raises no IsChanged when
        /// reassigned.
        /// </summary>
        public long PositionId { get; set; } = -1;

        /// <summary>
        /// Int32.MinValue and Double.MinValue below mark a department and percentage that were
        /// never loaded.
        /// </summary>
        public int DepartmentNr { get; set; } = Int32.MinValue;

        public double Percentage { get; set; } = Double.MinValue;

        /// <summary>
        /// Leaves IsChanged at its default false and TransferStatus at 4, unlike the default
        /// FastOvertidsKodeCargo, which starts flagged as changed.
        /// </summary>
        public EmployeeHolidayTransferCargo() { }

        public EmployeeHolidayTransferCargo(int employeeId, long positionId, int departmentNr, string name,
                                            double percentage, DateTime hiringDate, DateTime? birthdate, 
                                            double earnedholidaylastyear, double earnedholidaythisyear,
                                            double rightToLastYear, double rightToThisYear, int lasttransferyear, 
                                            double spent, int age, double transferValue, int transferStatus, 
                                            double transferRemaining, VisningsModusEnum ansattFerieDagerTimer, 
                                            long externalEmployeeId, DateTime positionStartDate)
        {
            // Fields are written directly and the properties used here are plain auto-properties,
            // so nothing in this body raises IsChanged before it is cleared.
            _employeeId = employeeId;
            DepartmentNr = departmentNr;
            _name = name;
            Percentage = percentage;
            _hiringdate = hiringDate;
            _birthdate = birthdate;
            _earnedholidaylastyear = earnedholidaylastyear;
            _earnedholidaythisyear = earnedholidaythisyear;
            _righttolastyear = rightToLastYear;
            _righttothisyear = rightToThisYear;
            _lasttransferyear = lasttransferyear;
            PositionId = positionId;
            _spent = spent;
            // The list constructor passes Int32.MinValue here, so Age reads as that sentinel until
            // Update supplies a real age.
            _age = age;
            _transferValue = transferValue;
            _transferStatus = transferStatus;
            _transferRemaining = transferRemaining;
            _ansattFerieDagerTimer = ansattFerieDagerTimer;
            _externalEmployeeId = externalEmployeeId;
            // Cleared before PositionStartDate is assigned; that property has no change tracking
            // anyway.
            IsChanged = false;
            PositionStartDate = positionStartDate;
        }

        /// <summary>
        /// The holiday transfer list's form: the balances of the transfer year with the vacation
        /// taken in it, what remains and the adjustment. The other transfer values keep their
        /// defaults until Update.
        /// </summary>
        public EmployeeHolidayTransferCargo(int employeeId, long positionId, int departmentNr, string name,
                                            double percentage, DateTime hiringDate, DateTime? birthdate,
                                            double earnedholidaylastyear, double earnedholidaythisyear,
                                            double rightToLastYear, double rightToThisYear, int vacationTransferYear,
                                            double takenVacationDays, double takenVacationHours,
                                            double remainingVacationDays, double remainingVacationHours, double adjustment,
                                            VisningsModusEnum displayMode, long externalEmployeeId, DateTime positionStartDate)
            : this(employeeId, positionId, departmentNr, name, percentage, hiringDate, birthdate, earnedholidaylastyear,
                   earnedholidaythisyear, rightToLastYear, rightToThisYear, vacationTransferYear, 0, Int32.MinValue, 0, 4, 0,
                   displayMode, externalEmployeeId, positionStartDate)
        {
            // These five auto-properties are set after the chained constructor has cleared
            // IsChanged and have no change tracking, so the instance still reads as unchanged.
            TakenVacationDays = takenVacationDays;
            TakenVacationHours = takenVacationHours;
            RemainingVacationDays = remainingVacationDays;
            RemainingVacationHours = remainingVacationHours;
            Adjustment = adjustment;
        }
        #endregion Construction

        #region Methods

        public int EmployeeId => _employeeId;

        public int Age => _age;

        public string Name => _name;

        /// <summary>
        /// Dates are compared exactly, so any difference in ticks raises IsChanged.
        /// </summary>
        public DateTime HiringDate
        {
            get { return _hiringdate; }
            set
            {
                if (_hiringdate != value)
                {
                    IsChanged = true;
                }
                _hiringdate = value;
            }
        }

        public DateTime PositionStartDate { get; set; }

        /// <summary>
        /// Nullable comparison: going from null to a date or back raises IsChanged, while assigning
        /// null over null does not.
        /// </summary>
        public DateTime? Birthday
        {
            get { return _birthdate; }
            set
            {
                if (_birthdate != value)
                {
                    IsChanged = true;
                }
                _birthdate = value;
            }
        }

        public long ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set
            {
                if (_externalEmployeeId != value)
                {
                    IsChanged = true;
                }
                _externalEmployeeId = value;
            }
        }

        public double EarnedHolidayLastYear => _earnedholidaylastyear;

        public double EarnedHolidayThisYear
        {
            get { return _earnedholidaythisyear; }
            set
            {
                // Doubles are compared with a tolerance so rounding noise from recalculation does
                // not mark the record as changed.
                if (_earnedholidaythisyear.IsEqualToWithinTolerance(value) == false)
                {
                    IsChanged = true;
                }
                _earnedholidaythisyear = value;
            }
        }

        public double RightToLastYear => _righttolastyear;

        public double RightToThisYear
        {
            get { return _righttothisyear; }
            set
            {
                if (_righttothisyear.IsEqualToWithinTolerance(value) == false)
                {
                    IsChanged = true;
                }
                _righttothisyear = value;
            }
        }

        public double Spent => _spent;

        /// <summary>
        /// Exact integer comparison; setting 4 over the default 4 leaves IsChanged false.
        /// </summary>
        public int TransferStatus
        {
            get { return _transferStatus; }
            set
            {
                if (_transferStatus != value)
                {
                    IsChanged = true;
                }
                _transferStatus = value;
            }
        }

        public int LastTransferYear => _lasttransferyear;

        /// <summary>
        /// Tolerance comparison as in EarnedHolidayThisYear, so a recalculated value within the
        /// tolerance of the stored one leaves IsChanged as it was.
        /// </summary>
        public double TransferValue
        {
            get { return _transferValue; }
            set
            {
                if (_transferValue.IsEqualToWithinTolerance(value) == false)
                {
                    IsChanged = true;
                }
                _transferValue = value;
            }
        }

        /// <summary>
        /// TransferRemaining is filled by the constructor and this setter only; Update does not
        /// write it.
        /// </summary>
        public double TransferRemaining
        {
            get { return _transferRemaining; }
            set
            {
                if (_transferRemaining.IsEqualToWithinTolerance(value) == false)
                {
                    IsChanged = true;
                }
                _transferRemaining = value;
            }
        }

        /// <summary>
        /// Exposes the display-mode field under another name; enum values are compared exactly.
        /// </summary>
        public VisningsModusEnum VacationCountMethod
        {
            get { return _ansattFerieDagerTimer; }
            set
            {
                if (_ansattFerieDagerTimer != value)
                {
                    IsChanged = true;
                }
                _ansattFerieDagerTimer = value;
            }
        }

        /// <summary>
        /// Within this class only the main constructor sets it back to false; every setter can only
        /// raise it.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// New is determined by PositionId alone, so an instance with a real employee but
        /// PositionId -1 is still new.
        /// </summary>
        public bool IsNew => PositionId == -1;

        /// <summary>
        /// Writes the fields directly and never touches IsChanged, so callers must set it
        /// themselves if the update needs saving.
        /// </summary>
        public void Update(double earnedVacationThisYear, double rightToThisYear,
                           int transferYear, double vacationSpent, int age,
                           double vacationToBeTransferred, int status)
        {
            // Example: Update(25, 25, year, 10, 40, 15, 1) makes TransferValue 15 and Spent 10 but
            // leaves TransferRemaining and IsChanged as they were.
            _earnedholidaythisyear = earnedVacationThisYear;
            _righttothisyear = rightToThisYear;
            _lasttransferyear = transferYear;
            _spent = vacationSpent;
            _age = age;
            _transferValue = vacationToBeTransferred;
            _transferStatus = status;
        }

        /// <summary>Vacation taken in the transfer year, in days and in hours.</summary>
        public double TakenVacationDays { get; set; }

        /// <summary>
        /// Like TakenVacationDays, it is only given a value by the list constructor and has no
        /// change tracking.
        /// </summary>
        public double TakenVacationHours { get; set; }

        /// <summary>The allowance of the year less what was taken, in days and in hours.</summary>
        public double RemainingVacationDays { get; set; }

        /// <summary>
        /// Auto-property without change tracking; the main constructor leaves it 0.
        /// </summary>
        public double RemainingVacationHours { get; set; }

        /// <summary>How much the current allowance differs from the original one.</summary>
        public double Adjustment { get; set; }
        #endregion Methods
    }

    /// <summary>
    /// Position details used when transferring holiday: department, working percentage and start
    /// date.
    /// </summary>
    public class HolidayTransferPosition
    {
        /// <summary>
        /// Leaves every property at its type default, for example PositionId 0 rather than the -1
        /// sentinel used by the cargo.
        /// </summary>
        public HolidayTransferPosition()
        {
        }

        /// <summary>
        /// Copies the four values as given with no validation; a negative or out-of-range percent
        /// is stored unchanged.
        /// </summary>
        public HolidayTransferPosition(long positionId, int departmentId, double percent, DateTime startDate)
        {
            PositionId = positionId;
            DepartmentId = departmentId;
            Percent = percent;
            StartDate = startDate;
        }

        /// <summary>
        /// Unlike EmployeeHolidayTransferCargo.PositionId, nothing here treats -1 as meaning new.
        /// </summary>
        public long PositionId { get; set; }

        public int DepartmentId { get; set; }

        public double Percent { get; set; }

        public DateTime StartDate { get; set; }
    }
}
