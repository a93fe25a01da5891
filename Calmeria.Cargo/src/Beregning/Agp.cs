/*
 * Builds a day-by-day Agp count from a start date. Each public day method appends exactly one
 * AgpDay dated one day after the last entry, so calls must come in calendar order, one per day.
 * Each new day's Agp, AgpPause and Category are derived only from the day before it; before the
 * first call, a synthetic working day dated the day before the start stands in. When a sick day
 * follows non-working days, the days back to an earlier self-reported sick day are renumbered in
 * place so the count runs on through the gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Beregning
{
    #region Agp class

    [Serializable]
    public class Agp
    {
        /// <summary>
        /// Only dates the synthetic day before the first entry, so the first appended day falls on
        /// this date.
        /// </summary>
        private readonly DateTime _startDate;

        /// <summary>
        /// Counts AddDay calls, including the one in progress; ProcessSickleaveAfterNonworkingdays
        /// reads it to spot the second day.
        /// </summary>
        public int DayCount { get; private set; } 
        /// <summary>
        /// Holds the days in calendar order; entries are mutated in place when a later sick day
        /// renumbers them.
        /// </summary>
        readonly List<AgpDay> _dayList = new List<AgpDay>();

        public Agp(DateTime startDate)
        {
            _startDate = startDate;
        }

        public void WorkingDay()
        {
            AddDay(AgpDayType.WorkingDay);
        }

        public void NonWorkingDay()
        {
            AddDay(AgpDayType.NonworkingDay);
        }

        public void SickDay()
        {
            // Records a sick day with zero result hours and minutes.
            SickDay(0,0);
        }

        public void SickDay(double resultHours, int resultMinutes)
        {
            AddDay(AgpDayType.SickDay, resultHours, resultMinutes);
        }
        public void SelfReportedSickDay()
        {
            SelfReportedSickDay(0, 0);
        }

        public void SelfReportedSickDay(double resultHours, int resultMinutes)
        {
            AddDay(AgpDayType.SelfReportedSickDay, resultHours, resultMinutes);
        }

        public void VacationDay()
        {
            AddDay(AgpDayType.VacationDay);
        }

        public int CurrentCategory
        {
            get 
            {
                // Throws ArgumentOutOfRangeException when no day has been added yet, since the
                // index is then -1.
                return _dayList[_dayList.Count - 1].Category;    
            }
        }

        void AddDay(AgpDayType dayType, double resultHours = 0, int resultMinutes = 0)
        {
            DayCount++;

            // On the first call the list is empty, so a working day with zero Agp, AgpPause and
            // Category, dated the day before the start, acts as the previous day.
            AgpDay previous = _dayList.LastOrDefault();

            if (previous == null)
            {
                previous = new AgpDay();
                previous.Agp = 0;
                previous.AgpPause = 0;
                previous.Category = 0;
                previous.Date = _startDate.AddDays(-1);
                previous.DayType = AgpDayType.WorkingDay;
            }

            AgpDay current;

            switch (dayType)
            {
                case AgpDayType.WorkingDay:
                    current = new AgpDay
                    {
                        Agp = previous.AgpPause >= 16 ? 0 : previous.Agp,
                        AgpPause = GetAgpPauseForWorkingOrVacationDay(previous),
                        Category = 0,
                        Date = previous.Date.AddDays(1),
                        DayType = AgpDayType.WorkingDay
                    };
                    break;
                case AgpDayType.NonworkingDay:
                    current = new AgpDay
                    {
                        Agp = previous.AgpPause >= 16 ? 0 : previous.Agp,
                        AgpPause = GetAgpPauseForNonWorkingDay(previous),
                        Category = 0,
                        Date = previous.Date.AddDays(1),
                        DayType = AgpDayType.NonworkingDay
                    };
                    break;
                case AgpDayType.SickDay:
                case AgpDayType.SelfReportedSickDay:
                    // A sick day after more than 15 pause days opens a new period at 1, otherwise
                    // it continues the count. Category is 70 in a new period or while the prior count
                    // is below 16, and 71 afterwards. For example, the 17th consecutive sick day gets 71.
                    current = new AgpDay
                    {
                        Agp = previous.AgpPause > 15 ? 1 : previous.Agp + 1,
                        AgpPause = 0,
                        Category = previous.AgpPause > 15 || previous.Agp < 16 ? 70 : 71,
                        Date = previous.Date.AddDays(1),
                        DayType = dayType,
                        ResultHours = resultHours,
                        ResultMinutes = resultMinutes
                    };
                    // The call may rewrite the previous day's Agp in place, so Agp and Category
                    // are then recomputed from that updated value, overwriting what the call set
                    // on today.
                    if (previous.DayType == AgpDayType.NonworkingDay)
                    {
                        ProcessSickleaveAfterNonworkingdays(current);
                        current.Agp = previous.AgpPause > 15 ? 1 : previous.Agp + 1;
                        current.Category = previous.AgpPause > 15 || previous.Agp < 16 ? 70 : 71;
                    }

                    if (dayType == AgpDayType.SelfReportedSickDay)
                    {
                        // A self-reported sick day still advances the Agp count but gets category
                        // 0.
                        current.Category = 0;
                    }
                    break;
                case AgpDayType.VacationDay:
                    current = new AgpDay
                    {
                        Agp = previous.AgpPause >= 16 ? 0 : previous.Agp,
                        AgpPause = GetAgpPauseForWorkingOrVacationDay(previous),
                        Category = 0,
                        Date = previous.Date.AddDays(1),
                        DayType = AgpDayType.VacationDay
                    };
                    break;
                default:
                    throw new NotSupportedException("Daytype must be one of WorkingDay, NonworkingDay or SickDay.");
            }

            _dayList.Add(current);
        }

        /// <summary>
        /// After a SickDay the pause restarts at 1; otherwise it grows by one, even from 0, so
        /// non-working days count up with no sickness before them.
        /// </summary>
        static int GetAgpPauseForNonWorkingDay(AgpDay previous)
        {
            if (previous.AgpPause >= 16)
            {
                return 0;
            }
            if (previous.DayType == AgpDayType.SickDay)
            {
                return 1;
            }
            return previous.AgpPause + 1;
        }

        /// <summary>
        /// Unlike non-working days, a pause of 0 stays 0, and only a plain SickDay (not a
        /// self-reported one) starts the count at 1.
        /// </summary>
        static int GetAgpPauseForWorkingOrVacationDay(AgpDay previous)
        {
            if (previous.AgpPause >= 16)
            {
                return 0;
            }
            if (previous.DayType == AgpDayType.SickDay)
            {
                return 1;
            }
            if (previous.AgpPause == 0)
            {
                return 0;
            }
            return previous.AgpPause + 1;
        }

        /// <summary>
        /// If today is the second sickday. Move back to find the first sickday.
        /// If an egenmelding was found. Update the recorded days since last sickdoc.
        /// Also update so today is +1 since last sickdoc. 
        /// </summary>
        void ProcessSickleaveAfterNonworkingdays(AgpDay today)
        {
            // On the second day only one day is stored, so there is nothing to renumber.
            if (DayCount == 2)
            {
                return;
            }
            int index = _dayList.Count - 1;
            // Walks back over non-working days from the last stored day, stopping at index 0 even
            // if that day is non-working too.
            while (AgpDayType.NonworkingDay == _dayList[index].DayType && index > 0)
            {
                index--;
            }

            // Renumbering only happens when the non-working run is preceded by a self-reported
            // sick day.
            if (_dayList[index].DayType != AgpDayType.SelfReportedSickDay)
            {
                return;
            }

            int start = index + 1;

            AgpDay previous;
            if (start == 0)
            {
                previous = new AgpDay
                    {
                        Agp = 0,
                        AgpPause = 0,
                        Category = 0,
                        Date = _startDate.AddDays(-1),
                        DayType = AgpDayType.WorkingDay
                    };
            }
            else
            {
                previous = _dayList[start - 1];
            }
            // Each day in the gap gets one more than the day before it. For example, a
            // self-reported sick day with Agp 1 followed by two non-working days gives them 2 and
            // 3, and today 4.
            for (int i = start; i < _dayList.Count; i++)
            {
                AgpDay current = _dayList[i];
                current.Agp = previous.Agp + 1;
                previous = current;
            }
            today.Agp = previous.Agp + 1;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it alter this calculation.
        /// </summary>
        public List<AgpDay> Days { get { return _dayList; } }

        public void PrintDays()
        {
            Console.WriteLine("All days: ");
            foreach (AgpDay day in _dayList)
            {
                Console.WriteLine(day);
            }
        }
    }
    #endregion

    #region AgpDay

    /// <summary>
    /// Represents one day in an agp-calculation. Must not be use outside the namespace.
    /// </summary>
    [Serializable]
    public class AgpDay
    {
        public DateTime Date { get; set; }
        public AgpDayType DayType { get; set; }
        /// <summary>
        /// For sick days, 70 or 71 as set by AddDay; 0 for every other day type and for
        /// self-reported sick days.
        /// </summary>
        public int Category { get; set; }
        public int Agp { get; set; }
        public int AgpPause { get; set; }
        public double ResultHours { get; set; }
        public int ResultMinutes { get; set; }


        public override string ToString()
        {
            return string.Format("{0}: {1} : Kat {2} : Agp {3} : AgpPause {4}", Date, DayType, Category, Agp, AgpPause);
        }
    }

    #endregion
}
