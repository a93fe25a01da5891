using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// CargoObjekt for tabellen SkiftPlan som inneholder all informasjon som skal sendes til klienten.
    /// </summary>
    [Serializable()]
    public class ShiftPlanCargo : Felles.IPersistable
    {
        /// <summary>
        /// For å holde rede på om cargo er oppdatert.
        /// </summary>
        private bool _isChanged = false;

        /// <summary>
        /// nr or id
        /// </summary>
        private int _shiftPlanNr = -1;
                
        /// <summary>
        /// name
        /// </summary>
        private string _shiftPlanName = string.Empty;

        /// <summary>
        /// numberOfWeeks
        /// </summary>
        private int _numberOfWeeks = Int32.MinValue;

        /// <summary>
        /// Rows in this shift plan cached
        /// </summary>
        private List<CycleDay> _shiftPlanRowList = new List<CycleDay>();

        /// <summary>
        /// An AmlSetup may or may not be assigned to a shift plan
        /// </summary>
        private int? _amlSetupId;

        /// <summary>
        /// Whether public holidays are allowed in the shift plan or not
        /// </summary>
        private bool _isPublicHolidayAllowed;

        /// <summary>
        /// Whether the shift plan is finished and ready to use or not.
        /// </summary>
        private bool _finished;

        /// <summary>
        /// primarySchemaPlanner
        /// </summary>
        private int _publicHolidayId = -1;

        /// <summary>
        /// holdSchemaPlanner
        /// </summary>
        private int _publicHolidayShiftId = -1;

        #region Constructors
        /// <summary>
        /// Constructor for new shift plan template
        /// </summary>
        public ShiftPlanCargo()
        {
            // Even a new empty plan starts out unchanged; it counts as new only through the -1
            // plan number.
            _isChanged = false;
        }

        /// <summary>
        /// Constructor used by the Data Retrieval Service
        /// </summary>
        /// <param name="shiftPlanNr">The Shift plan id</param>
        /// <param name="shiftPlanName">The name of the master schema</param>
        /// <param name="numberOfWeeks">The number of weeks (thus number of SkiftPlanRows) that is held in this SkiftPlanCargo</param>
        public ShiftPlanCargo(int shiftPlanNr, string shiftPlanName, int numberOfWeeks, bool isPublicHolidayAllowed, int publicHolidayId, int publicHolidayShiftId,
                              int? amlSetupId, bool finished)
        {
            // A plan built from stored data starts out unchanged. Its rows are not loaded here and
            // stay an empty list until ShiftPlanRows is set.
            _isChanged = false;
            _shiftPlanNr = shiftPlanNr;
            _shiftPlanName = shiftPlanName;
            _numberOfWeeks = numberOfWeeks;
            _isPublicHolidayAllowed = isPublicHolidayAllowed;
            _publicHolidayId = publicHolidayId;
            _publicHolidayShiftId = publicHolidayShiftId;
            _amlSetupId = amlSetupId;
            _finished = finished;

        }
        #endregion

        #region Properties

        /// <summary>
        /// Skiftplannr. Valg ved sletting og lasting
        /// </summary>
        public int ShiftPlanNr
        {
            get
            {
                return _shiftPlanNr;
            }
            set
            {
                if (_shiftPlanNr != value)
                {
                    // The change flag is raised only when the value really differs, so setting the
                    // same value again does not force a save.
                    _isChanged = true;
                }

                _shiftPlanNr = value;
            }
        }

        /// <summary>
        /// Name of the shift plan, freetext
        /// </summary>
        public string ShiftPlanName
        {
            get
            {
                return _shiftPlanName;
            }
            set
            {
                if (_shiftPlanName != value)
                {
                    _isChanged = true;
                }

                _shiftPlanName = value;
            }
        }

        /// <summary>
        /// How many weeks should be generated in this shift plan...
        /// </summary>
        public int NumberOfWeeks
        {
            get
            {
                return _numberOfWeeks;
            }
            set
            {
                if (_numberOfWeeks != value)
                {
                    _isChanged = true;
                }

                _numberOfWeeks = value;
            }
        }
        /// <summary>
        /// An aml setup id may or may not be assigned to a shift plan
        /// </summary>
        public int? AmlSetupId
        {
            get { return _amlSetupId; }
            set
            {
                if (_amlSetupId != value)
                {
                    _isChanged = true;
                }

                _amlSetupId = value;
            }
        }

        /// <summary>
        /// Rows in the plan must be loaded explicitly in a separate operation...
        /// </summary>
        public List<CycleDay> ShiftPlanRows
        {
            get { return _shiftPlanRowList; }
            // Replacing the rows does not mark the plan as changed. Assigning null is allowed and
            // makes later reads return null.
            set { _shiftPlanRowList = value; }
        }

        /// <summary>
        /// Contains whether the cargo has changed since it was last retrieved from
        /// or saved to the repository.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            // Public setter so that a caller can clear the flag once the plan has been saved.
            set { _isChanged = value; }
        }

        /// <summary>
        /// Denotes whether the cargo is saved on disk.
        /// </summary>
        public bool IsNew
        {
            // Derived from the plan number: a plan counts as new until it is given a number other
            // than -1, and setting ShiftPlanNr back to -1 makes it new again.
            get { return _shiftPlanNr == -1; }
        }

        /// <summary>
        /// Denotes whether the shift plan is in use.
        /// </summary>
        public bool IsInUse { get; set; }

        /// <summary>
        /// Denotes whether this cargo involves a public holiday shift plan definition.
        /// </summary>
        public bool IsPublicHolidayAllowed
        {
            get { return _isPublicHolidayAllowed; }
            // This setter and the holiday ids and Finished below do not raise IsChanged, so a
            // change made only through them is not caught by that flag.
            set { _isPublicHolidayAllowed = value; }
        }

        /// <summary>
        /// The id of the cycle that should be generated if the
        /// day in question is a public holiday.
        /// </summary>
        public int PublicHolidayId
        {
            get { return _publicHolidayId; }
            set { _publicHolidayId = value; }
        }

        /// <summary>
        /// The main shift of the 'HoldSchemaPlanner'
        /// </summary>
        public int PublicHolidayShiftId
        {
            get { return _publicHolidayShiftId; }
            set { _publicHolidayShiftId = value; }
        }

        /// <summary>
        /// Cycle hours are used when generating holdling schemas on days off (and primary schemas as shiftplanmanager)
        /// </summary>
        public CycleWorkHours CycleHours { get; set; }

        /// <summary>
        /// Denotes whether this shiftplan is finished and usable.
        /// </summary>
        public bool Finished
        {
            get { return _finished; }
            set { _finished = value; }
        }

        #endregion
    }
}
