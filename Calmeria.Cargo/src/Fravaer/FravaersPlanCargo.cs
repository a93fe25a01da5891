/*
 * Represents one planned absence: an absence code, an employee or position number, start and end
 * dates each with a separate clock-time field, an approval status with its reason, and ids linking
 * it to a group. Each tracked setter raises IsChanged when the value differs, while GroupingGuid
 * and ExternalId raise it on any assignment; within this class only the full constructor sets it
 * back to false. The interval-splitting methods return deep copies of a plan clipped to, before or
 * after a date interval.
 */
using System;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers.CargoInterval;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class FravaersPlanCargo : IDateIntervalSplittable<FravaersPlanCargo>
    {
        /// <summary>
        /// Stores the approval status as an int; both Godkjent and ApprovalStatus read and write
        /// this field.
        /// </summary>
        private int _godkjent;
        private Guid _groupingGuid;
        private DateTime _requestTime;
        private AbsenceDateType _dateType;
        #region Private fields

        /// <summary>
        /// With the parameterless constructor, the code and employee number start at -1.
        /// </summary>
        private int _fravaerskodeId = -1;
        private long _ansattNr = -1;
        /// <summary>
        /// Dates that are never set hold PublicConstants' minimum value, not default(DateTime).
        /// </summary>
        private DateTime _fraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _fraKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _godkjentAv = string.Empty;
        private DateTime _godkjentDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _fravaerAarsak = string.Empty;
        /// <summary>
        /// New plans default to all-day absences.
        /// </summary>
        private bool _isAllDayAbsence = true;
        private string _externalId = string.Empty;
            
        #endregion
        public string ApprovalChangeReason { get; set; } = "";
        public System.Collections.Generic.List<PlannedAbsenceApprovalStatusChange>
            PlannedAbsenceApprovalStatusChanges { get; set; } = new System.Collections.Generic.List<PlannedAbsenceApprovalStatusChange>();

        /// <summary>
        /// Gives each new plan its own UnikId and stamps RequestTime with the local current time.
        /// The other fields keep their defaults and IsChanged starts false.
        /// </summary>
        public FravaersPlanCargo()
        {
            UnikId = Guid.NewGuid();
            _requestTime = DateTime.Now;
        }

        /// <summary>
        /// Assigns the private fields directly, bypassing change tracking, except for
        /// ApprovalStatus, which goes through its setter. PlannedAbsenceApprovalStatusChanges is
        /// not a parameter and starts as an empty list.
        /// </summary>
        public FravaersPlanCargo(int fravaerskodeId, long ansattNr, DateTime fomDato, DateTime fomKl, DateTime tomDato,
            DateTime tomKl, AbsenceApprovalStatus approvalStatus, string approvedBy,
            DateTime approvedDate, string approvalChangeReason, string fravaerAarsak, Guid unikId, bool isAllDayAbsence, 
            string externalId, DateTime requestTime, Guid groupingGuid, AbsenceDateType dateType = AbsenceDateType.Interval)
        {
            _fravaerskodeId = fravaerskodeId;
            _ansattNr = ansattNr;
            _fraDato = fomDato;
            _fraKl = fomKl;
            _tilDato = tomDato;
            _tilKl = tomKl;
            ApprovalStatus = approvalStatus;
            _godkjentAv = approvedBy;
            _godkjentDato = approvedDate;
            ApprovalChangeReason = approvalChangeReason;
            _fravaerAarsak = fravaerAarsak;
            // This must follow the ApprovalStatus assignment above, whose setter sets IsChanged
            // for any status that does not convert to 0.
            IsChanged = false;
            UnikId = unikId;
            _isAllDayAbsence = isAllDayAbsence;
            _externalId = externalId;
            _requestTime = requestTime;
            _dateType = dateType;
            _groupingGuid = groupingGuid;
        }
        
        /// <summary>
        /// Compares the full FraDato, time part included, with today's midnight: a start on any
        /// earlier day counts as historical, a start today does not.
        /// </summary>
        public bool IsHistorical => FraDato < DateTime.Today;

        public bool IsApproved => ApprovalStatus == AbsenceApprovalStatus.Approved;
        public bool IsDeclined => ApprovalStatus == AbsenceApprovalStatus.Declined;

        public bool IsNotApproved => ApprovalStatus == AbsenceApprovalStatus.NotApproved;

        #region Properties

        /// <summary>
        /// As in the other tracked setters, IsChanged is only ever set to true here; assigning the
        /// current value leaves it as it was.
        /// </summary>
        public int FravaerskodeId
        {
            get => _fravaerskodeId;
            set
            {
                if (_fravaerskodeId != value)
                {
                    IsChanged = true;
                }

                _fravaerskodeId = value;
            }
        }

        public long AnsattNr
        {
            get => _ansattNr;
            set
            {
                if (_ansattNr != value)
                {
                    IsChanged = true;
                }

                _ansattNr = value;
            }
        }

        public DateTime FraDato
        {
            get => _fraDato;
            set
            {
                if (_fraDato != value)
                {
                    IsChanged = true;
                }

                _fraDato = value;
            }
        }

        public DateTime FraKl
        {
            get => _fraKl;
            set
            {
                if (_fraKl != value)
                {
                    IsChanged = true;
                }

                _fraKl = value;
            }
        }

        public DateTime TilDato
        {
            get => _tilDato;
            set
            {
                if (_tilDato != value)
                {
                    IsChanged = true;
                }

                _tilDato = value;
            }
        }

        public DateTime TilKl
        {
            get => _tilKl;
            set
            {
                if (_tilKl != value)
                {
                    IsChanged = true;
                }

                _tilKl = value;
            }
        }

        /// <summary>
        /// Start as one point in time: the date FraDato at the clock time of FraKl.
        /// </summary>
        public DateTime FraTid => FraDato.Date.Add(FraKl.TimeOfDay);

        /// <summary>
        /// End as one point in time: the date TilDato at the clock time of TilKl.
        /// </summary>
        public DateTime TilTid => TilDato.Date.Add(TilKl.TimeOfDay);

        public int Godkjent
        {
            get => _godkjent;
            set
            {
                if (_godkjent != value)
                {
                    IsChanged = true;
                }

                _godkjent = value;
            }
        }
        
        /// <summary>
        /// A typed view over Godkjent. The setter both checks the value itself and writes through
        /// Godkjent, whose own setter flags the same change.
        /// </summary>
        public AbsenceApprovalStatus ApprovalStatus
        {
            get => (AbsenceApprovalStatus) Godkjent;
            set
            {
                if (Godkjent != (int) value)
                {
                    IsChanged = true;
                }

                Godkjent = (int) value;
            }
        }

        public string ApprovedBy
        {
            get => _godkjentAv;
            set
            {
                if (_godkjentAv != value)
                {
                    IsChanged = true;
                }

                _godkjentAv = value;
            }
        }

        public DateTime ApprovedDate
        {
            get => _godkjentDato;
            set
            {
                if (_godkjentDato != value)
                {
                    IsChanged = true;
                }

                _godkjentDato = value;
            }
        }

        public string FravaerAarsak
        {
            get => _fravaerAarsak;
            set
            {
                if (_fravaerAarsak != value)
                {
                    IsChanged = true;
                }

                _fravaerAarsak = value;
            }
        }

        public bool IsReadOnly { get; set; }

        public bool IsChanged { get; set; }

        public Guid UnikId { get; set; }

        /// <summary>
        /// Unlike the tracked setters, this flags IsChanged on every assignment, even of the same
        /// Guid; ExternalId below does the same.
        /// </summary>
        public Guid GroupingGuid
        {
            get => _groupingGuid;
            set
            {
                IsChanged = true;
                _groupingGuid = value;
            }
        }

        public string ExternalId
        {
            get => _externalId;
            set
            {
                IsChanged = true;
                _externalId = value;
            }
        }

        /// <summary>
        /// The setter goes through Guid.Parse, so text that is not a Guid throws FormatException
        /// and null throws ArgumentNullException. Changing UnikId never touches IsChanged.
        /// </summary>
        public string UnikIdString
        {
            get => UnikId.ToString();
            set { UnikId = Guid.Parse(value); }
        }

        public bool IsAllDayAbsence
        {
            get => _isAllDayAbsence;
            set
            {
                if (_isAllDayAbsence != value)
                {
                    IsChanged = true;
                }

                _isAllDayAbsence = value;
            }
        }
        public DateTime RequestTime
        {
            get => _requestTime;
            set
            {
                if (_requestTime != value)
                {
                    IsChanged = true;
                }

                _requestTime = value;
            }
        }
        public AbsenceDateType DateType
        {
            get => _dateType;
            set
            {
                if (_dateType != value)
                {
                    IsChanged = true;
                }

                _dateType = value;
            }
        }
        /// <summary>
        /// True for the Recurrence date type or for any non-empty GroupingGuid. The splitting
        /// clones below clear GroupingGuid, so they count only if their DateType is Recurrence.
        /// </summary>
        public bool IsPartOfRecurrentAbsence => DateType == AbsenceDateType.Recurrence || GroupingGuid != Guid.Empty;
        #endregion

        /// <summary>
        /// Field copy through the full constructor that keeps the same UnikId, then restores
        /// IsChanged, which that constructor resets. PlannedAbsenceApprovalStatusChanges is not
        /// carried over and starts as a new empty list.
        /// </summary>
        public FravaersPlanCargo Copy()
        {
            return new FravaersPlanCargo(_fravaerskodeId, _ansattNr, _fraDato, _fraKl, _tilDato, _tilKl, ApprovalStatus,
                _godkjentAv, _godkjentDato, ApprovalChangeReason, _fravaerAarsak, UnikId, _isAllDayAbsence, _externalId, _requestTime, _groupingGuid, _dateType)
            {
                IsChanged = IsChanged
            };
        }

        public override string ToString()
        {
            // Adds FraKl's time of day to FraDato as stored, without taking FraDato's date first
            // as FraTid does.
            return string.Format("ansattnr: {0}, FraDatoKl: {1}, fravaerskode: {2}", _ansattNr,
                _fraDato.Add(_fraKl.TimeOfDay), _fravaerskodeId);
        }

        //Interface:
        public DateTime FromDate => FraDato;

        public DateTime ToDate => TilDato;

        /// <summary>
        /// Applies no adjustment and equals ToDate, that is, TilDato.
        /// </summary>
        public DateTime SanitizedToDate => ToDate;
        /// <summary>
        /// Unlike the other clone methods, this keeps the source's UnikId and GroupingGuid. It
        /// writes positionId into AnsattNr through the tracked setter.
        /// </summary>
        public IDateIntervalSplittable<FravaersPlanCargo> GetCloneOfCargoUsingPosition(
           IDateIntervalSplittable<FravaersPlanCargo> cargo, long positionId)
        {
            var newCargo = (cargo as FravaersPlanCargo).DeepCopy();
            newCargo.AnsattNr = positionId;
            return newCargo;
        }

        /// <summary>
        /// Returns the part after the interval: it starts at midnight on the day after interval.End
        /// and keeps TilDato. For example, an interval ending on day 10 gives a copy from day 11.
        /// </summary>
        public IDateIntervalSplittable<FravaersPlanCargo> GetCloneOfCargoOutsideIntervalFromStart(
            IDateIntervalSplittable<FravaersPlanCargo> cargo, DateTimeInterval interval)
        {
            var newCargo = (cargo as FravaersPlanCargo).DeepCopy();
            // A new UnikId and an empty GroupingGuid detach the piece from the source plan and its
            // group; the two clones below do the same.
            newCargo.UnikId = Guid.NewGuid();
            newCargo.GroupingGuid = Guid.Empty;
            newCargo.FraDato = interval.End.AddDays(1).Date;
            return newCargo;
        }

        /// <summary>
        /// Returns the part before the interval: it ends the day before interval.Start, keeping any
        /// time part of that start since no .Date is taken. For example, a plan from day 5 cut by
        /// an interval starting on day 5 would end on day 4, so the clamp below raises TilDato to
        /// day 5.
        /// </summary>
        public IDateIntervalSplittable<FravaersPlanCargo> GetCloneOfCargoOutsideIntervalFromEnd(
            IDateIntervalSplittable<FravaersPlanCargo> cargo, DateTimeInterval interval)
        {
            var newCargo = (cargo as FravaersPlanCargo).DeepCopy();
            newCargo.TilDato = interval.Start.AddDays(-1);
            if (newCargo.TilDato < newCargo.FraDato)
            {
                newCargo.TilDato = newCargo.FraDato;
            }

            newCargo.UnikId = Guid.NewGuid();
            newCargo.GroupingGuid = Guid.Empty;
            return newCargo;
        }

        /// <summary>
        /// Clips the copy to the interval on each side where it reaches outside and leaves sides
        /// already inside unchanged. For example, a plan for days 1 to 20 with an interval of days
        /// 5 to 10 becomes days 5 to 10, while a plan for days 6 to 8 stays as it is. A given
        /// positionId replaces AnsattNr.
        /// </summary>
        public IDateIntervalSplittable<FravaersPlanCargo> GetCloneOfCargoWithinInterval(
            IDateIntervalSplittable<FravaersPlanCargo> cargo, DateTimeInterval interval, long? positionId = null)
        {
            var newCargo = (cargo as FravaersPlanCargo).DeepCopy();
            //the end and start of the new cargo must be within the interval
            if (newCargo.FromDate < interval.Start)
            {
                newCargo.FraDato = interval.Start;
            }

            if (newCargo.SanitizedToDate > interval.End)
            {
                newCargo.TilDato = interval.End;
            }

            newCargo.UnikId = Guid.NewGuid();
            newCargo.GroupingGuid = Guid.Empty;
            if (positionId.HasValue)
            {
                newCargo.AnsattNr = positionId.Value;
            }

            return newCargo;
        }
    }
}
