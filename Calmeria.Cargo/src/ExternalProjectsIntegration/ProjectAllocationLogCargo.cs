/*
 * Records one log entry for a position's project allocation day: the log time, the day date, a
 * status and the day's data as a string. Fields start at sentinel values: id -1, both dates at the
 * PublicConstants minimum date, position long.MinValue and an empty string. IsNew is derived from
 * the id, so the record counts as new exactly while Id is -1. Both constructors leave IsChanged
 * false, and the full constructor writes the fields directly so no setter runs.
 */
using System;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectAllocationLogCargo : IPersistable
    {
        private ProjectAllocationStatus _dayStatus;
        private int _id = -1;
        private DateTime _logCreatedDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private long _positionId = long.MinValue;
        private DateTime _projectAllocationDayDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _projectAllocationDayJson = string.Empty;
        public ProjectAllocationLogCargo()
        {
            IsChanged = false;
        }

        public ProjectAllocationLogCargo(int id, DateTime logCreatedDate, long positionId, DateTime projectAllocationDayDate, ProjectAllocationStatus dayStatus, string projectAllocationDayJson)
        {
            IsChanged = false;

            _id = id;
            _logCreatedDate = logCreatedDate;
            _positionId = positionId;
            _projectAllocationDayDate = projectAllocationDayDate;
            _dayStatus = dayStatus;
            _projectAllocationDayJson = projectAllocationDayJson;
        }

        public int Id
        {
            get => _id;
            set
            {
                // Marks a change only for a different value but always stores the value; every
                // property below follows the same pattern.
                if (_id != value)
                {
                    IsChanged = true;
                }

                _id = value;
            }
        }

        public DateTime LogCreatedDate
        {
            get => _logCreatedDate;
            set
            {
                if (_logCreatedDate != value)
                {
                    IsChanged = true;
                }

                _logCreatedDate = value;
            }
        }

        public long PositionId
        {
            get => _positionId;
            set
            {
                if (_positionId != value)
                {
                    IsChanged = true;
                }

                _positionId = value;
            }
        }

        public DateTime ProjectAllocationDayDate
        {
            get => _projectAllocationDayDate;
            set
            {
                if (_projectAllocationDayDate != value)
                {
                    IsChanged = true;
                }

                _projectAllocationDayDate = value;
            }
        }

        public ProjectAllocationStatus DayStatus
        {
            get => _dayStatus;
            set
            {
                if (_dayStatus != value)
                {
                    IsChanged = true;
                }

                _dayStatus = value;
            }
        }

        public string ProjectAllocationDayJson
        {
            get => _projectAllocationDayJson;
            set
            {
                if (_projectAllocationDayJson != value)
                {
                    IsChanged = true;
                }

                _projectAllocationDayJson = value;
            }
        }
        public bool IsChanged { get; set; }
        /// <summary>
        /// Depends only on the id, so it has no setter: the default record is new, one built with
        /// id 0 is not, and setting Id back to -1 makes it new again.
        /// </summary>
        public bool IsNew => _id == -1;
    }
}
