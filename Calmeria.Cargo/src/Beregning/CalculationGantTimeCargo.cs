using System;
using System.Text;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// As a PersistableItem it contains update data and in addition
    /// - StartDay, which contains the start timing information relative to EditorName.Date
    /// - EndDay,   which contains the end   timing information relative to EditorName.Date
    /// - DataRow,  that contains which gantt chart row to put the timing into
    /// - CategoryId, the id of the category used for this element.
    /// </summary>
    [System.Serializable]
    public class CalculationGantTimeCargo : IPersistable
    {
        private bool _isChanged;
        private readonly bool _isNew;
        private int _category;
        private string _name;
        private CalculationTimeTypesCargo _typeTime = new CalculationTimeTypesCargo();
        /// <summary>
        /// All times default to the WinTid minimum date, which also serves as the reference date
        /// for the day-adjusted properties below.
        /// </summary>
        private DateTime _startTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _endTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private CalculationFormDaysEnum _startDay = CalculationFormDaysEnum.Today;
        private CalculationFormDaysEnum _endDay = CalculationFormDaysEnum.Today;
        private DateTime _roundingBefore = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _roundingAfter = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _breakLength = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        /// <summary>
        /// Default Constructor which marks the object as new.
        /// </summary>
        public CalculationGantTimeCargo()
        {
            // Only this constructor marks the object as new; the full constructor builds an object
            // that already exists in the store.
            _isNew = true;
            _isChanged = false;
        }

        /// <summary>
        /// Constructor with parameters used by the data interface to create a fully defined 
        /// object from persistent data.
        /// </summary>
        /// <param name="name">Label of the Gantt time type</param>
        /// <param name="timeType">Time type of the cargo as it relates to a calculation type - ie normal week work. This can influence the row in which it will be shown.</param>
        /// <param name="category">Category to apply to the calculation types</param>
        /// <param name="startTime">Start time of the gantt element</param>
        /// <param name="endTime">End time of the gantt element</param>
        /// <param name="startDay">The day the gantt element starts on. This is relative to some date provided elsewhere.</param>
        /// <param name="endDay">The day the gantt element ends on. This is relative to some date provided elsewhere.</param>
        /// <param name="roundingBefore">Maximum seconds the element can be displaced from it's actual start time for aesthetic reasons.</param>
        /// <param name="roundingAfter">Maximum seconds the element can be moved from it's actual end time for aesthetic reasons.</param>
        /// <param name="breakLength">Duration of the break used to calculate this gantt element</param>
        public CalculationGantTimeCargo(string name, CalculationTimeTypesCargo timeType, int category,
                                        DateTime startTime, DateTime endTime,
                                        CalculationFormDaysEnum startDay, CalculationFormDaysEnum endDay,
                                        DateTime roundingBefore, DateTime roundingAfter, DateTime breakLength)
        {
            // _isChanged is cleared last so that loading persisted values never marks the object
            // dirty.
            _isNew = false;
            _typeTime = timeType;
            _name = name;
            _category = category;
            _startTime = startTime;
            _startDay = startDay;
            _endTime = endTime;
            _endDay = endDay;
            _roundingAfter = roundingAfter;
            _roundingBefore = roundingBefore;
            _breakLength = breakLength;
            _isChanged = false;
        }

        /// <summary>
        /// The calculation time type is used to determine how the element should
        /// be displayed in the GUI, either as an icon or as a normal element.
        /// </summary>
        public CalculationTimeTypesCargo TimeType
        {
            get { return _typeTime; }
            set
            {
                // The object is flagged dirty only when the value really differs, so assigning the
                // same value again leaves IsChanged alone. The comparison is by reference, so an
                // equal but different instance still marks the object changed.
                if (_typeTime != value)
                    _isChanged = true;
                _typeTime = value;
            }
        }

        /// <summary>
        /// Indicates if this is an icon - just displayed over the gantt row
        /// or a true gantt element, like work which consists of from - to 
        /// times and spans horizontally.
        /// <para>
        /// Calculation types 123, 125, 130, 140 and 160 are icons, hence this
        /// returns true if type time is one of those.
        /// </para>
        /// </summary>
        public bool IsIcon
        {
            get 
            { 
                // Throws NullReferenceException if TimeType has been set to null.
                return IsTypeGantIcon(_typeTime.BerTidsTyperNr); 
            }
        }

        /// <summary>
        /// Returns the row in the gantt chart that the element should be
        /// placed at based on its calculation type.
        /// </summary>
        public GantTimeTypeRow GantRow
        {
            get
            {
                return GetRowType(_typeTime.BerTidsTyperNr);
            }
        }

        /// <summary>
        /// Start Time of the item. This is the GUI value and ignores <see cref="StartDay"/>.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime != value)
                    _isChanged = true;
                _startTime = value;
            }
        }

        /// <summary>
        /// End Time of the item. This is the GUI value and ignores <see cref="EndDay"/>.
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime != value)
                    _isChanged = true;
                _endTime = value;
            }
        }

        /// <summary>
        /// Calculation day that the start time pertains to.
        /// </summary>
        public CalculationFormDaysEnum StartDay
        {
            get { return _startDay; }
            set
            {
                if (_startDay != value)
                    _isChanged = true;
                _startDay = value;
            }
        }
        /// <summary>
        /// Calculation day that the end time pertains to.
        /// </summary>
        public CalculationFormDaysEnum EndDay
        {
            get { return _endDay; }
            set
            {
                if (_endDay != value)
                    _isChanged = true;
                _endDay = value;
            }
        }

        /// <summary>
        /// Category to apply this gantt chart item
        /// </summary>
        public int Category
        {
            get { return _category; }
            set
            {
                if (_category != value)
                    _isChanged = true;
                _category = value;
            }
        }

        /// <summary>
        /// Time which the <see cref="StartTime"/> can be aesthetically adjusted by.
        /// </summary>
        public DateTime RoundingBefore
        {
            get { return _roundingBefore; }
            set
            {
                if (_roundingBefore != value)
                    _isChanged = true;
                _roundingBefore = value;
            }
        }

        /// <summary>
        /// Time which <see cref="EndTime"/> can be aesthetically adjusted by.
        /// </summary>
        public DateTime RoundingAfter
        {
            get { return _roundingAfter; }
            set
            {
                if (_roundingAfter != value)
                    _isChanged = true;
                _roundingAfter = value;
            }
        }

        /// <summary>
        /// The length of the break used with working time to calculate this value.
        /// </summary>
        public DateTime BreakLength
        {
            get { return _breakLength; }
            set
            {
                if (_breakLength != value)
                    _isChanged = true;
                _breakLength = value;
            }
        }

        /// <summary>
        /// The displaying name of this gantt element. This is not necessarily
        /// the JobName that caused this work.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                    _isChanged = true;
                _name = value;
            }
        }

        /// <summary>
        /// Gets or sets whether this element already exists in the data store,
        /// and has unpersisted changes.
        /// <para>
        /// Set method is optional but can because it is implement for the purpose 
        /// of forcing values from the DataInterface class.
        /// </para>
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;
                return false;
            }
            set { _isChanged = value; }
        }

        /// <summary>
        /// Indicates if this object is new, hence it should be inserted
        /// into the underlying datastore.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return _isNew;
            }
        }

        /// <summary>
        /// Determines the row in which the element should be displayed in a gantt
        /// chart. As an example:
        /// <para>
        /// Calculation types 11, 12, 13 (work, overtime and paid computer) are 
        /// placed in the first row.
        /// </para>
        /// <para>
        /// Calculation types 100 and 101 (-icons) are placed in the second row.
        /// </para>
        /// <para>
        /// Calculation types -1, 110, 111, 150, 151 are placed in the 3rd row.
        /// </para>
        /// <para>
        /// Calculation types 120, 121, 160 are displayed in the 4th row.
        /// </para>
        /// <para>
        /// Any other calculation type is placed in the first row.
        /// </para>
        /// </summary>
        /// <param name="timeType">Calculation time type reference.</param>
        /// <returns></returns>
        private static GantTimeTypeRow GetRowType(int timeType)
        {
            // Icon types 123, 125, 130 and 140 go to the first row here, while 160 goes to the
            // fourth row. Any type not listed falls back to the first row.
            switch (timeType)
            {
                case 11:
                case 12:
                case 13:
                case 20:
                case 125:           // Hidden Work icon
                case 123:           // Importance of Work icon
                case 130:           // Work icon
                case 140:           // Mileage
                    return GantTimeTypeRow.FirstRow;
                case 100:           // Start employee working
                case 101:           // End employee working
                    return GantTimeTypeRow.SecondRow;
                case -1:            // Break
                case 110:           // Pause
                case 111:           // Pause
                case 150:           // Lunch Break
                case 151:           // Lunch Break
                    return GantTimeTypeRow.ThirdRow;
                case 120:           // Travel between;
                case 121:           // Travel between;
                case 160:           // Pause icon
                    return GantTimeTypeRow.FourthRow;
                default:
                    return GantTimeTypeRow.FirstRow;
            }
        }

        /// <summary>
        /// Determines whether or not a time type should be displayed as an
        /// icon on a gantt chart or if it should be displayed as a normal
        /// timing. Please refer to server documentation of actual types.
        /// </summary>
        /// <param name="timeType">Calculation time type reference.</param>
        /// <returns></returns>
        public static bool IsTypeGantIcon(int timeType)
        {
            // This list must stay in step with the icon cases in GetRowType, because IsIcon
            // decides whether ToString prints an end time.
            switch (timeType)
            {
                case 123:           // Importance of Work icon
                case 125:           // Hidden Work icon
                case 130:           // Work icon
                case 140:           // Mileage
                case 160:           // Pause icon
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clones the object. Useful to copy the values.
        /// </summary>
        /// <returns></returns>
        public CalculationGantTimeCargo Clone()
        {
            // The time type instance is shared with the clone, not copied, so changing its fields
            // affects both objects. The clone is never new and never changed, even when the source
            // object is.
            return new CalculationGantTimeCargo(Name,
                                              TimeType,
                                              Category,
                                              StartTime, EndTime,
                                              StartDay, EndDay,
                                              RoundingBefore, RoundingAfter, BreakLength);
        }

        /// <summary>
        /// Regular StartTime can start before or after reference Start Day,
        /// whereas this method gets a value relative to the Gantt display system
        /// where the start will either be before the current time for display (-1 calculation day)
        /// or the same time (0 calculation day).
        /// <para>Set method can be used to set the StartTime. Ignores StartDay completely.</para>
        /// </summary>
        public DateTime StartTimeAdjustedForDay
        {
            get
            {
                // The getter only shifts the time, so StartTime should lie on the reference date.
                // For example, 23:00 with Yesterday gives 23:00 on the day before.
                switch (_startDay)
                {
                    case CalculationFormDaysEnum.Yesterday:
                        return StartTime.AddDays(-1);
                    case CalculationFormDaysEnum.Tomorrow:
                        return StartTime.AddDays(+1);
                    default:
                        return StartTime;
                }
            }
            set
            {
                // Only the date part of value is compared with the reference date, so any earlier
                // date counts as Yesterday and any later date counts as Tomorrow. A value two days
                // off is still stored as one day off.
                if (value.Date < PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    StartDay = CalculationFormDaysEnum.Yesterday;
                else if (value.Date > PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    StartDay = CalculationFormDaysEnum.Tomorrow;
                else
                    StartDay = CalculationFormDaysEnum.Today;

                // Only the time of day is kept, on the reference date. For example, 06:30 on the
                // day after the reference date stores Tomorrow plus 06:30.
                StartTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Add(value.TimeOfDay);
            }
        }

        /// <summary>
        /// Regular EndTime can start before or after reference Start Day,
        /// whereas this method gets a value relative to the Gantt display system
        /// where the start will either be before the current time for display (-1 calculation day)
        /// or the same time (0 calculation day).
        /// <para>Set method can be used to set the EndTime. Ignores EndDay completely.</para>
        /// </summary>
        public DateTime EndTimeAdjustedForDay
        {
            get
            {
                switch (_endDay)
                {
                    case CalculationFormDaysEnum.Yesterday:
                        return EndTime.AddDays(-1);

                    case CalculationFormDaysEnum.Tomorrow:
                        return EndTime.AddDays(+1);

                    default:
                        return EndTime;
                }                    
            }
            set
            {
                // This follows the same rule as StartTimeAdjustedForDay: only the date part is
                // compared, and any later date maps to Tomorrow.
                if (value.Date < PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    EndDay = CalculationFormDaysEnum.Yesterday;
                else if (value.Date > PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    EndDay = CalculationFormDaysEnum.Tomorrow;
                else
                    EndDay = CalculationFormDaysEnum.Today;

                // This goes through the EndTime and EndDay setters, so a real change marks the
                // object changed.
                EndTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Add(value.TimeOfDay);
            }
        }

        /// <summary>
        /// Icons carry no end time, so only true timeline elements print "To:".
        /// </summary>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            
            // Type of Information
            s.Append(TimeType.BerTidsTyperNavn + "- row " + GantRow.ToString());

            // Start time of the calculation
            s.Append(", From: " + StartTimeAdjustedForDay.ToString());

            // End time - if we are working with timing information like work,
            // pause, sleep, traveling etc., vs. an icon, which has overlay information
            if (IsIcon == false) 
                s.Append(", To: " + EndTimeAdjustedForDay.ToString());

            // New and Changed indicators, useful for caching this information
            if (IsNew)
                s.Append(", NEW");
            if (IsChanged)
                s.Append(", DIRTY");

            return s.ToString();
        }
    }
}
