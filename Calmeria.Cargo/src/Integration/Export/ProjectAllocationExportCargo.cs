/*
 * Carries one project allocation for export: the position and date it belongs to, the job id and
 * name, a time category, five pfield ids, the allocated hours, an expInfoId and a description. The
 * full constructor fills every field. The parameterless one leaves each field at its type default:
 * 0 for numbers, null for strings and DateTime.MinValue for the date. Every value except Id can be
 * changed afterwards through its property.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// ProjectAllocationExportCargo
    /// </summary>
    [Serializable]
    public class ProjectAllocationExportCargo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectAllocationExportCargo() { }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectAllocationExportCargo(long id, long positionId, DateTime date, long jobId, string jobName, int timeCategory, string pfield1Id, string pfield2Id, string pfield3Id, string pfield4Id, string pfield5Id, double allocatedHours, long expInfoId, string description)
        {
            // Id can only be given here, because _id is readonly and the Id property has no
            // setter; a cargo made with the parameterless constructor keeps Id 0 for its whole
            // life.
            _id = id;
            _positionId = positionId;
            _date = date;
            _jobId = jobId;
            _jobName = jobName;
            _timeCategory = timeCategory;
            _pfield1Id = pfield1Id;
            _pfield2Id = pfield2Id;
            _pfield3Id = pfield3Id;
            _pfield4Id = pfield4Id;
            _pfield5Id = pfield5Id;
            _allocatedHours = allocatedHours;
            _expInfoId = expInfoId;
            _description = description;
        }

        /// <summary>
        /// With [Serializable], runtime serialization writes and restores these private fields
        /// directly, readonly _id included, so renaming a field changes the serialized form even
        /// though the properties stay the same.
        /// </summary>
        private readonly long _id;
        private long _positionId;
        private DateTime _date;
        private long _jobId;
        private string _jobName;
        private int _timeCategory;
        private string _pfield1Id;
        private string _pfield2Id;
        private string _pfield3Id;
        private string _pfield4Id;
        private string _pfield5Id;
        /// <summary>
        /// Hours are a double, so adding many allocations can carry binary rounding, e.g. 0.1 + 0.2
        /// gives 0.30000000000000004 rather than 0.3.
        /// </summary>
        private double _allocatedHours;
        private long _expInfoId;
        private string _description;

        /// <summary>
        /// Read-only view of _id; the full constructor is the only way to give it a value.
        /// </summary>
        public long Id { get { return _id; } }

        public long PositionId
        {
            get { return _positionId; }
            set { _positionId = value; }
        }

        public DateTime Date
        {
            get { return _date; }
            set { _date = value; }
        }

        public long JobId
        {
            get { return _jobId; }
            set { _jobId = value; }
        }

        public string JobName
        {
            get { return _jobName; }
            set { _jobName = value; }
        }

        public int TimeCategory
        {
            get { return _timeCategory; }
            set { _timeCategory = value; }
        }

        public string Pfield1Id
        {
            get { return _pfield1Id; }
            set { _pfield1Id = value; }
        }

        public string Pfield2Id
        {
            get { return _pfield2Id; }
            set { _pfield2Id = value; }
        }

        public string Pfield3Id
        {
            get { return _pfield3Id; }
            set { _pfield3Id = value; }
        }

        public string Pfield4Id
        {
            get { return _pfield4Id; }
            set { _pfield4Id = value; }
        }

        public string Pfield5Id
        {
            get { return _pfield5Id; }
            set { _pfield5Id = value; }
        }

        public double AllocatedHours
        {
            get { return _allocatedHours; }
            set { _allocatedHours = value; }
        }

        public long ExpInfoId
        {
            get { return _expInfoId; }
            set { _expInfoId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
    }
}
