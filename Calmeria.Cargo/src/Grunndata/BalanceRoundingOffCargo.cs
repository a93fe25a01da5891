/*
 * Holds rounding-off limits for one LonnsgruppeNr and CategoryNr pair, and uses them to clamp a
 * daily result through a chain of nested limits. A caller sets DagligResultatUt and the start
 * flags, then reads AarAvrunding or OverskytendeResultat. Each read recomputes the chain upward
 * from the daily value: daily, weekly, monthly, periodic, divergent, yearly. A stage clamps the
 * previous stage's result into its own Min..Max only when its RoundingOff flag is set and, except
 * for the daily stage, its start flag is true. The 21 constructor values are change-tracked
 * through IsChanged, while the result and start flags are plain runtime properties.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class BalanceRoundingOffCargo : IPersistable, ICloneable
    {
        /// <summary>
        /// Any setter below raises this when it receives a different value. The full constructor
        /// clears it, and after that only the IsChanged setter can clear it.
        /// </summary>
        private bool _isChanged;
        private bool _isNew;
        /// <summary>
        /// Starts at int.MinValue on a default-built instance, as do _categoryNr and
        /// _excessCategory. The double limits start at 0 and the flags at false.
        /// </summary>
        private int _lonnsgruppeNr = int.MinValue;
        private int _categoryNr = int.MinValue;
        /// <summary>
        /// Each stage has a flag and a Min..Max pair. With the flag false, the stage passes its
        /// input through unchanged, so its limits have no effect.
        /// </summary>
        private bool _periodicallyRoundingOff;
        private double _periodicallyMin;
        private double _periodicallyMax;
        private bool _yearlyRoundingOff;
        private double _yearlyMin;
        private double _yearlyMax;
        private bool _monthlyRoundingOff;
        private double _monthlyMin;
        private double _monthlyMax;
        private bool _weeklyRoundingOff;
        private double _weeklyMin;
        private double _weeklyMax;
        private bool _dailyRoundingOff;
        private double _dailyMin;
        private double _dailyMax;
        private bool _divergentRoundingOff;
        private double _divergentMin;
        private double _divergentMax;
        private int _excessCategory = int.MinValue;

        /// <summary>
        /// A default-built instance reports IsNew true and IsChanged false; setting any property to
        /// a new value afterwards marks it changed.
        /// </summary>
        public BalanceRoundingOffCargo()
        {
            _isNew = true;
        }

        /// <summary>
        /// Takes every stored setting in field order and yields IsNew false and IsChanged false.
        /// Copy relies on this parameter order, so a new setting must be added to both.
        /// </summary>
        public BalanceRoundingOffCargo(int lonnsgruppeNr, int categoryNr, bool periodicallyRoundingOff, double periodicallyMin, double periodicallyMax, bool yearlyRoundingOff, double yearlyMin, double yearlyMax, bool monthlyRoundingOff, double monthlyMin, double monthlyMax, bool weeklyRoundingOff, double weeklyMin, double weeklyMax, bool dailyRoundingOff, double dailyMin, double dailyMax, bool divergentRoundingOff, double divergentMin, double divergentMax, int excessCategory)
        {
            _lonnsgruppeNr = lonnsgruppeNr;
            _categoryNr = categoryNr;
            _periodicallyRoundingOff = periodicallyRoundingOff;
            _periodicallyMin = periodicallyMin;
            _periodicallyMax = periodicallyMax;
            _yearlyRoundingOff = yearlyRoundingOff;
            _yearlyMin = yearlyMin;
            _yearlyMax = yearlyMax;
            _monthlyRoundingOff = monthlyRoundingOff;
            _monthlyMin = monthlyMin;
            _monthlyMax = monthlyMax;
            _weeklyRoundingOff = weeklyRoundingOff;
            _weeklyMin = weeklyMin;
            _weeklyMax = weeklyMax;
            _dailyRoundingOff = dailyRoundingOff;
            _dailyMin = dailyMin;
            _dailyMax = dailyMax;
            _divergentRoundingOff = divergentRoundingOff;
            _divergentMin = divergentMin;
            _divergentMax = divergentMax;
            _excessCategory = excessCategory;
            _isNew = false;
            _isChanged = false;
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public int LonnsgruppeNr
        {
            get { return _lonnsgruppeNr; }
            set
            {
                // The flag is raised only when the value differs, so assigning the current value
                // leaves an unchanged instance unchanged. Every setter below follows this pattern.
                if (_lonnsgruppeNr != value)
                {
                    _isChanged = true;
                }
                _lonnsgruppeNr = value;
            }
        }

        public int CategoryNr
        {
            get { return _categoryNr; }
            set
            {
                if (_categoryNr != value)
                {
                    _isChanged = true;
                }
                _categoryNr = value;
            }
        }

        public bool PeriodicallyRoundingOff
        {
            get { return _periodicallyRoundingOff; }
            set
            {
                if (_periodicallyRoundingOff != value)
                {
                    _isChanged = true;
                }
                _periodicallyRoundingOff = value;
            }
        }

        public double PeriodicallyMin
        {
            get { return _periodicallyMin; }
            set
            {
                if (_periodicallyMin != value)
                {
                    _isChanged = true;
                }
                _periodicallyMin = value;
            }
        }

        public double PeriodicallyMax
        {
            get { return _periodicallyMax; }
            set
            {
                if (_periodicallyMax != value)
                {
                    _isChanged = true;
                }
                _periodicallyMax = value;
            }
        }

        public bool YearlyRoundingOff
        {
            get { return _yearlyRoundingOff; }
            set
            {
                if (_yearlyRoundingOff != value)
                {
                    _isChanged = true;
                }
                _yearlyRoundingOff = value;
            }
        }

        public double YearlyMin
        {
            get { return _yearlyMin; }
            set
            {
                if (_yearlyMin != value)
                {
                    _isChanged = true;
                }
                _yearlyMin = value;
            }
        }

        public double YearlyMax
        {
            get { return _yearlyMax; }
            set
            {
                if (_yearlyMax != value)
                {
                    _isChanged = true;
                }
                _yearlyMax = value;
            }
        }

        public bool MonthlyRoundingOff
        {
            get { return _monthlyRoundingOff; }
            set
            {
                if (_monthlyRoundingOff != value)
                {
                    _isChanged = true;
                }
                _monthlyRoundingOff = value;
            }
        }

        public double MonthlyMin
        {
            get { return _monthlyMin; }
            set
            {
                if (_monthlyMin != value)
                {
                    _isChanged = true;
                }
                _monthlyMin = value;
            }
        }

        public double MonthlyMax
        {
            get { return _monthlyMax; }
            set
            {
                if (_monthlyMax != value)
                {
                    _isChanged = true;
                }
                _monthlyMax = value;
            }
        }

        public bool WeeklyRoundingOff
        {
            get { return _weeklyRoundingOff; }
            set
            {
                if (_weeklyRoundingOff != value)
                {
                    _isChanged = true;
                }
                _weeklyRoundingOff = value;
            }
        }

        public double WeeklyMin
        {
            get { return _weeklyMin; }
            set
            {
                if (_weeklyMin != value)
                {
                    _isChanged = true;
                }
                _weeklyMin = value;
            }
        }

        public double WeeklyMax
        {
            get { return _weeklyMax; }
            set
            {
                if (_weeklyMax != value)
                {
                    _isChanged = true;
                }
                _weeklyMax = value;
            }
        }

        public bool DailyRoundingOff
        {
            get { return _dailyRoundingOff; }
            set
            {
                if (_dailyRoundingOff != value)
                {
                    _isChanged = true;
                }
                _dailyRoundingOff = value;
            }
        }

        public double DailyMin
        {
            get { return _dailyMin; }
            set
            {
                if (_dailyMin != value)
                {
                    _isChanged = true;
                }
                _dailyMin = value;
            }
        }

        public double DailyMax
        {
            get { return _dailyMax; }
            set
            {
                if (_dailyMax != value)
                {
                    _isChanged = true;
                }
                _dailyMax = value;
            }
        }

        public bool DivergentRoundingOff
        {
            get { return _divergentRoundingOff; }
            set
            {
                if (_divergentRoundingOff != value)
                {
                    _isChanged = true;
                }
                _divergentRoundingOff = value;
            }
        }

        public double DivergentMin
        {
            get { return _divergentMin; }
            set
            {
                if (_divergentMin != value)
                {
                    _isChanged = true;
                }
                _divergentMin = value;
            }
        }

        public double DivergentMax
        {
            get { return _divergentMax; }
            set
            {
                if (_divergentMax != value)
                {
                    _isChanged = true;
                }
                _divergentMax = value;
            }
        }

        public int ExcessCategory
        {
            get { return _excessCategory; }
            set
            {
                if (_excessCategory != value)
                {
                    _isChanged = true;
                }
                _excessCategory = value;
            }
        }

        /// <summary>
        /// Input to the chain. It is not tracked by IsChanged and not passed to the constructor, so
        /// Copy resets it to 0.
        /// </summary>
        public double DagligResultatUt { get; set; }

        /// <summary>
        /// These five start flags gate the weekly, monthly, periodic, yearly and divergent clamps.
        /// They default to false, so a stage passes values through even with its RoundingOff flag
        /// on until a caller sets its flag. Copy does not carry them over.
        /// </summary>
        public bool UkeStart { get; set; }

        public bool MndStart { get; set; }

        public bool PeriodeStart { get; set; }

        public bool AarStart { get; set; }

        public bool PerAvvStart { get; set; }

        /// <summary>
        /// Divergent stage: clamps PeriodeAvrunding to DivergentMin..DivergentMax when
        /// DivergentRoundingOff and PerAvvStart are both true. It sits between the periodic and
        /// yearly stages, so AarAvrunding clamps this result rather than PeriodeAvrunding.
        /// </summary>
        public double PerAvvAvrunding
        {
            get
            {
                if (DivergentRoundingOff && PerAvvStart)
                {
                    // Max is tested before Min, so when Min exceeds Max an input above Max returns
                    // Max. For example, Min 5, Max 3 and input 4 give 3. Every stage uses this
                    // order.
                    if (PeriodeAvrunding > DivergentMax)
                    {
                        return DivergentMax;
                    }
                    if (PeriodeAvrunding < DivergentMin)
                    {
                        return DivergentMin;
                    }
                    return PeriodeAvrunding;
                }
                return PeriodeAvrunding;
            }
        }

        /// <summary>
        /// Last stage of the chain, and the value OverskytendeResultat subtracts. It reads
        /// PerAvvAvrunding up to three times, and each read recomputes every lower stage because
        /// nothing is cached.
        /// </summary>
        public double AarAvrunding
        {
            get
            {
                if (_yearlyRoundingOff && AarStart)
                {
                    if (PerAvvAvrunding > YearlyMax)
                    {
                        return YearlyMax;
                    }
                    if (PerAvvAvrunding < YearlyMin)
                    {
                        return YearlyMin;
                    }
                    return PerAvvAvrunding;
                }
                return PerAvvAvrunding;
            }
        }

        /// <summary>
        /// Periodic stage: clamps MndAvrunding when PeriodicallyRoundingOff and PeriodeStart are
        /// both true.
        /// </summary>
        public double PeriodeAvrunding
        {
            get
            {
                if (PeriodicallyRoundingOff && PeriodeStart)
                {
                    if (MndAvrunding > PeriodicallyMax)
                    {
                        return PeriodicallyMax;
                    }
                    if (MndAvrunding < PeriodicallyMin)
                    {
                        return PeriodicallyMin;
                    }
                    return MndAvrunding;
                }
                return MndAvrunding;
            }
        }

        /// <summary>
        /// Monthly stage: clamps UkeAvrunding when MonthlyRoundingOff and MndStart are both true.
        /// </summary>
        public double MndAvrunding
        {
            get
            {
                if (MonthlyRoundingOff && MndStart)
                {
                    if (UkeAvrunding > MonthlyMax)
                    {
                        return MonthlyMax;
                    }
                    if (UkeAvrunding < MonthlyMin)
                    {
                        return MonthlyMin;
                    }
                    return UkeAvrunding;
                }
                return UkeAvrunding;
            }
        }

        /// <summary>
        /// Weekly stage: clamps DagligAvrunding when WeeklyRoundingOff and UkeStart are both true.
        /// </summary>
        public double UkeAvrunding
        {
            get
            {
                if (WeeklyRoundingOff && UkeStart)
                {
                    if (DagligAvrunding > WeeklyMax)
                    {
                        return WeeklyMax;
                    }
                    if (DagligAvrunding < WeeklyMin)
                    {
                        return WeeklyMin;
                    }
                    return DagligAvrunding;
                }
                return DagligAvrunding;
            }
        }

        /// <summary>
        /// First stage, and the only one without a start flag. DailyRoundingOff alone decides
        /// whether DagligResultatUt is clamped to DailyMin..DailyMax.
        /// </summary>
        public double DagligAvrunding
        {
            get
            {
                if (DailyRoundingOff)
                {
                    if (this.DagligResultatUt > DailyMax)
                    {
                        return DailyMax;
                    }

                    if (this.DagligResultatUt < DailyMin)
                    {
                        return DailyMin;
                    }

                    return this.DagligResultatUt;
                }
                return this.DagligResultatUt;
            }
        }

        /// <summary>
        /// The part of the daily result cut off by the chain. Example: DagligResultatUt 5 with
        /// daily limits -2..3 on gives 3, and weekly limits -1..2 with UkeStart give 2. With later
        /// stages off, AarAvrunding is 2 and this returns 5 - 2 = 3. With every stage off it
        /// returns 0. A result of -4 raised to a daily min of -2 returns -2.
        /// </summary>
        public double OverskytendeResultat
        {
            get
            {
                return this.DagligResultatUt - this.AarAvrunding;
            }
        }

        /// <summary>
        /// Returns the same result as Copy, typed as object for ICloneable.
        /// </summary>
        public object Clone()
        {
            return Copy();
        }

        /// <summary>
        /// Builds a new instance from the 21 settings through the full constructor. The copy
        /// therefore has IsNew false and IsChanged false whatever the source's flags, and
        /// DagligResultatUt and the five start flags are back at their defaults.
        /// </summary>
        public BalanceRoundingOffCargo Copy()
        {
            return new BalanceRoundingOffCargo(LonnsgruppeNr, CategoryNr, PeriodicallyRoundingOff, PeriodicallyMin, PeriodicallyMax, YearlyRoundingOff, YearlyMin, YearlyMax, MonthlyRoundingOff, MonthlyMin, MonthlyMax, WeeklyRoundingOff, WeeklyMin, WeeklyMax, DailyRoundingOff, DailyMin, DailyMax, DivergentRoundingOff, DivergentMin, DivergentMax, ExcessCategory);
        }
    }
}
