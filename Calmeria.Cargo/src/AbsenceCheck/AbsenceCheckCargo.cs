/*
 * Holds a serializable set of absence check limits and counts, each behind a property that feeds
 * one shared changed flag. Every setter compares the new value with the stored one. Only if they
 * differ does it store the value and raise the flag; an equal write neither stores nor flags.
 * Nothing in the class lowers the flag; only assigning IsChanged does.
 */
using System;

namespace Calmeria.Cargo.AbsenceCheck
{
    [Serializable]
    public class AbsenceCheckCargo
    {
        /// <summary>
        /// The one numeric field that does not start at a minimum value. It begins at 0, so
        /// assigning 0 to a new object does not set the changed flag, while assigning 0 to any
        /// other int property does.
        /// </summary>
        private int _minWeeksAfterLeaveBeforeSelfdeclared;
        /// <summary>
        /// Shared by every setter; once true it stays true until IsChanged is assigned false.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// These fields start at int.MinValue rather than 0, so the first write of any ordinary
        /// value, 0 included, counts as a change. Writing int.MinValue to a new object does not.
        /// </summary>
        private int _fsId = int.MinValue;
        private int _employerPeriod = int.MinValue;
        private int _fsEgnSjekkType = int.MinValue;
        private int _maxSelfDeclared = int.MinValue;
        private int _maxDuringEmployerPeriod = int.MinValue;
        private int _fsEgnPeriode = int.MinValue;
        private int _minMonthsEmployedBeforeSelfDeclared = int.MinValue;
        private int _countBeforeSuspendedDate = int.MinValue;
        private int _fsEgnEtterSyk = int.MinValue;
        private int _sickChildCheckType = int.MinValue;
        private int _sickChildMaxDays = int.MinValue;
        private int _minWeeksEmployedBeforeSickChild = int.MinValue;
        private int _minWeeksAfterLeaveSickChild = int.MinValue;
        private int _warningWhenLast = int.MinValue;
        private int _warningWhenLastBut1 = int.MinValue;
        private int _sickChildLeaveDuration = int.MinValue;
        private int _minDaysEmployedBeforeSick = int.MinValue;
        private int _warningWhenTooMany = int.MinValue;
        /// <summary>
        /// Starts at double.MinValue; the first write of a value such as 7.5 differs by about
        /// 1.8e308 and is stored.
        /// </summary>
        private double _sickChildMaxHours = double.MinValue;
        private int _calculatedOneChild = int.MinValue;
        private int _calculatedTwoChildren = int.MinValue;
        private int _calculatedMoreThanTwoChildren = int.MinValue;

        /// <summary>
        /// Leaves every field at its declared start value and the flag false.
        /// </summary>
        public AbsenceCheckCargo()
        {
        }

        /// <summary>
        /// Compares with a tolerance of 0.00001 instead of exact equality, and a write inside the
        /// tolerance is discarded rather than stored. With 7.5 held, setting 7.500001 leaves 7.5 in
        /// place and the flag unchanged. A NaN write is never stored, because comparing the
        /// Math.Abs of NaN with &gt; yields false.
        /// </summary>
        public double SickChildMaxHours
        {
            get => _sickChildMaxHours;
            set
            {
                if (Math.Abs(_sickChildMaxHours - value) > .00001)
                {
                    _isChanged = true;
                    _sickChildMaxHours = value;
                }
            }
        }

        public int FsId
        {
            get => _fsId;
            set
            {
                if (_fsId != value)
                {
                    _isChanged = true;
                    _fsId = value;
                }
            }
        }

        /// <summary>
        /// Read before any write, this and most other int properties return int.MinValue rather
        /// than 0.
        /// </summary>
        public int EmployerPeriod
        {
            get => _employerPeriod;
            set
            {
                if (_employerPeriod != value)
                {
                    _isChanged = true;
                    _employerPeriod = value;
                }
            }
        }

        public int MaxSelfDeclared
        {
            get => _maxSelfDeclared;
            set
            {
                if (_maxSelfDeclared != value)
                {
                    _isChanged = true;
                    _maxSelfDeclared = value;
                }
            }
        }

        public int MaxDuringEmployerPeriod
        {
            get => _maxDuringEmployerPeriod;
            set
            {
                if (_maxDuringEmployerPeriod != value)
                {
                    _isChanged = true;
                    _maxDuringEmployerPeriod = value;
                }
            }
        }

        public int MinMonthsEmployedBeforeSelfDeclared
        {
            get => _minMonthsEmployedBeforeSelfDeclared;
            set
            {
                if (_minMonthsEmployedBeforeSelfDeclared != value)
                {
                    _isChanged = true;
                    _minMonthsEmployedBeforeSelfDeclared = value;
                }
            }
        }

        public int CountBeforeSuspendedDate
        {
            get => _countBeforeSuspendedDate;
            set
            {
                if (_countBeforeSuspendedDate != value)
                {
                    _isChanged = true;
                    _countBeforeSuspendedDate = value;
                }
            }
        }

        public int FsEgnEtterSyk
        {
            get => _fsEgnEtterSyk;
            set
            {
                if (_fsEgnEtterSyk != value)
                {
                    _isChanged = true;
                    _fsEgnEtterSyk = value;
                }
            }
        }

        public int SickChildCheckType
        {
            get => _sickChildCheckType;
            set
            {
                if (_sickChildCheckType != value)
                {
                    _isChanged = true;
                    _sickChildCheckType = value;
                }
            }
        }

        /// <summary>
        /// An int with exact comparison, while SickChildMaxHours uses the double tolerance, so the
        /// two limits react differently to near-equal writes.
        /// </summary>
        public int SickChildMaxDays
        {
            get => _sickChildMaxDays;
            set
            {
                if (_sickChildMaxDays != value)
                {
                    _isChanged = true;
                    _sickChildMaxDays = value;
                }
            }
        }

        public int MinWeeksEmployedBeforeSickChild
        {
            get => _minWeeksEmployedBeforeSickChild;
            set
            {
                if (_minWeeksEmployedBeforeSickChild != value)
                {
                    _isChanged = true;
                    _minWeeksEmployedBeforeSickChild = value;
                }
            }
        }

        /// <summary>
        /// Backed by the field that defaults to 0, so an untouched object returns 0 here but
        /// int.MinValue from its neighbours.
        /// </summary>
        public int MinWeeksAfterLeaveBeforeSelfdeclared
        {
            get => _minWeeksAfterLeaveBeforeSelfdeclared;
            set
            {
                if (_minWeeksAfterLeaveBeforeSelfdeclared != value)
                {
                    _isChanged = true;
                    _minWeeksAfterLeaveBeforeSelfdeclared = value;
                }
            }
        }

        public int MinWeeksAfterLeaveSickChild
        {
            get => _minWeeksAfterLeaveSickChild;
            set
            {
                if (_minWeeksAfterLeaveSickChild != value)
                {
                    _isChanged = true;
                    _minWeeksAfterLeaveSickChild = value;
                }
            }
        }

        public int SickChildLeaveDuration
        {
            get => _sickChildLeaveDuration;
            set
            {
                if (_sickChildLeaveDuration != value)
                {
                    _isChanged = true;
                    _sickChildLeaveDuration = value;
                }
            }
        }

        public int WarningWhenLast
        {
            get => _warningWhenLast;
            set
            {
                if (_warningWhenLast != value)
                {
                    _isChanged = true;
                    _warningWhenLast = value;
                }
            }
        }

        public int WarningWhenLastBut1
        {
            get => _warningWhenLastBut1;
            set
            {
                if (_warningWhenLastBut1 != value)
                {
                    _isChanged = true;
                    _warningWhenLastBut1 = value;
                }
            }
        }

        public int MinDaysEmployedBeforeSick
        {
            get => _minDaysEmployedBeforeSick;
            set
            {
                if (_minDaysEmployedBeforeSick != value)
                {
                    _isChanged = true;
                    _minDaysEmployedBeforeSick = value;
                }
            }
        }

        public int WarningWhenTooMany
        {
            get => _warningWhenTooMany;
            set
            {
                if (_warningWhenTooMany != value)
                {
                    _isChanged = true;
                    _warningWhenTooMany = value;
                }
            }
        }

        /// <summary>
        /// CalculatedOneChild, CalculatedTwoChildren and CalculatedMoreThanTwoChildren share their
        /// names with the untracked properties of AbsenceSickChildRulesCargo. Values moved between
        /// the two types are neither converted nor checked here.
        /// </summary>
        public int CalculatedOneChild
        {
            get => _calculatedOneChild;
            set
            {
                if (_calculatedOneChild != value)
                {
                    _isChanged = true;
                    _calculatedOneChild = value;
                }
            }
        }

        public int CalculatedTwoChildren
        {
            get => _calculatedTwoChildren;
            set
            {
                if (_calculatedTwoChildren != value)
                {
                    _isChanged = true;
                    _calculatedTwoChildren = value;
                }
            }
        }

        public int CalculatedMoreThanTwoChildren
        {
            get => _calculatedMoreThanTwoChildren;
            set
            {
                if (_calculatedMoreThanTwoChildren != value)
                {
                    _isChanged = true;
                    _calculatedMoreThanTwoChildren = value;
                }
            }
        }

        public int FsEgnPeriode
        {
            get => _fsEgnPeriode;
            set
            {
                if (_fsEgnPeriode != value)
                {
                    _isChanged = true;
                    _fsEgnPeriode = value;
                }
            }
        }

        public int FsEgnSjekkType
        {
            get => _fsEgnSjekkType;
            set
            {
                if (_fsEgnSjekkType != value)
                {
                    _isChanged = true;
                    _fsEgnSjekkType = value;
                }
            }
        }


        /// <summary>
        /// The if/return pair returns _isChanged as it stands. The setter is the only way to lower
        /// the flag, and setting it true marks the object changed without any property write.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;

                return false;
            }

            set => _isChanged = value;
        }
    }
}
