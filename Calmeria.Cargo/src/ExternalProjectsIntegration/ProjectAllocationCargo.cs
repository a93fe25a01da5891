/*
 * Holds one project allocation (ids, position, job, day, hours, description and status) as a
 * serializable record that tracks its own persistence state. Each property setter writes only when
 * the incoming value differs and then raises IsChanged, so callers can tell whether the object was
 * modified. Nothing in the class clears IsChanged. The default constructor marks a fresh object as
 * new. The full constructor fills every field and leaves both flags false.
 */
using System;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectAllocationCargo : Felles.IPersistable
    {
        private Guid _id;
        private Guid _rowId;
        private long _positionId;
        private DateTime _date;
        private long _jobId;
        private double _allocatedHours;
        private string _description;
        private ProjectAllocationStatus _status;
        private string _statusDescription;

        /// <summary>
        /// Sets IsNew for a blank object. IsChanged stays false until a setter stores a different
        /// value.
        /// </summary>
        public ProjectAllocationCargo()
        {
            IsNew = true;
        }

        /// <summary>
        /// Assigns fields directly rather than through the setters, so IsChanged and IsNew keep
        /// their default false values. The date is cut to midnight here, just as in the Date
        /// setter.
        /// </summary>
        public ProjectAllocationCargo(Guid id, Guid rowId, long positionId, DateTime date, long jobId, double allocatedHours, 
            string description, ProjectAllocationStatus status, string statusDescription)
        {
            _id = id;
            _rowId = rowId;
            _positionId = positionId;
            _date = date.Date;
            _jobId = jobId;
            _allocatedHours = allocatedHours;
            _description = description;
            _status = status;
            _statusDescription = statusDescription;
        }

        public Guid RowId
        {
            get { return _rowId; }
            set
            {
                if (value != _rowId)
                {
                    _rowId = value;
                    IsChanged = true;
                }
            }
        }

        public Guid Id
        {
            get { return _id; }
            set
            {
                if (value != _id)
                {
                    _id = value;
                    IsChanged = true;
                }
            }
        }

        public long PositionId
        {
            get { return _positionId; }
            set
            {
                if (value != _positionId)
                {
                    _positionId = value;
                    IsChanged = true;
                }
            }
        }

        public DateTime Date
        {
            get { return _date; }
            set
            {
                // The comparison uses the incoming value before truncation, while only its date
                // part is stored, so Date never holds a time of day.
                if (value != _date)
                {
                    _date = value.Date;
                    IsChanged = true;
                }
            }
        }

        public long JobId
        {
            get { return _jobId; }
            set
            {
                if (value != _jobId)
                {
                    _jobId = value;
                    IsChanged = true;
                }
            }
        }

        public double AllocatedHours
        {
            get { return _allocatedHours; }
            set
            {
                // Doubles are compared through IsEqualToWithinTolerance instead of !=. A value
                // that helper counts as equal neither overwrites the field nor sets IsChanged.
                if (!_allocatedHours.IsEqualToWithinTolerance(value))
                {
                    _allocatedHours = value;
                    IsChanged = true;
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    IsChanged = true;
                }
            }
        }

        public ProjectAllocationStatus Status
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    IsChanged = true;
                }
            }
        }

        public string StatusDescription
        {
            get { return _statusDescription; }
            set
            {
                if (value != _statusDescription)
                {
                    _statusDescription = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Raised by any setter that stores a different value. Clearing it is left to callers,
        /// since no code here resets it.
        /// </summary>
        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }
    }
}
