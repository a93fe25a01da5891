using System;
using System.Data.SqlTypes;
using Calmeria.Cargo.Felles;

using ProtoBuf;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Serializable object with information about a shift.
    /// </summary>
    [Serializable()]
    public class ShiftCargo : IPersistable
    {
        #region private fields

        /// <summary>
        /// Id of the shift
        /// </summary>
        private long _shiftId = -1;

        /// <summary>
        /// The id of the shift
        /// </summary>
        public long ShiftId
        {
            get
            {
                return _shiftId;
            }
        }

        /// <summary>
        /// The date of this shift is an instance of.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// The mainship no. of this shift
        /// </summary>
        public int Mskjema { get; set; }

        /// <summary>
        /// The original mainship no, will be the same as Mskjema unless a substitution is made
        /// </summary>
        public int OriginalMskjema { get; set; }

        /// <summary>
        /// The shift type of this shift, eg primary or holdling
        /// </summary>
        public ShiftTypeEnum Type { get; set; }

        /// <summary>
        /// The id of the workday this shift is attached to.
        /// </summary>
        public int Pskjema { get; set; }

        /// <summary>
        /// The id of the department that this shift belongs to. 
        /// </summary>
        public int DepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the time on the planned Shift this actual shift should have started.
        /// </summary>
        public DateTime FromTime { get; set; }

        /// <summary>
        /// Gets or sets the time on the planned Shift this actual shift should have stopped.
        /// </summary>
        public DateTime ToTime { get; set; }

        /// <summary>
        /// The username of the employee who created/altered this shift
        /// </summary>
        public String CreatedBy { get; set; }

        /// <summary>
        /// The time the data for this shift was created/changed.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Set if this shift is a substitution.
        /// </summary>
        public long? SubstitutionFor { get; set; }

        /// <summary>
        /// Denoting whether this cargo is changed, and should be saved.
        /// </summary>
        public bool IsChanged { get; }

        /// <summary>
        /// Denotes whether the cargo is saved on disk.
        /// </summary>
        public bool IsNew { get; }

        #endregion

        #region Constructors


        /// <summary>
        /// Constructor for a shift that is not yet stored. ShiftId stays -1 and the cargo is marked
        /// both new and changed, so it is treated as something to insert. Created is stamped with
        /// local time here rather than taken from the caller.
        /// </summary>
        public ShiftCargo(
           int departmentId,
           DateTime date,
           int mskjema,
           int originalMSchema,
           int pskjema,
           DateTime fromTime,
           DateTime toTime,
           String createdBy,
           long? substitutionFor = null,
           ShiftTypeEnum shiftType = ShiftTypeEnum.PrimaryShift)
        {
            // IsChanged and IsNew are get-only, so they can only be set in a constructor; this
            // cargo cannot later be marked as saved or unchanged.
            IsChanged = true;
            IsNew = true;
            DepartmentId = departmentId;
            FromTime = fromTime;
            ToTime = toTime;
            Date = date;
            OriginalMskjema = originalMSchema;
            Mskjema = mskjema;
            Pskjema = pskjema;
            Created = DateTime.Now;
            CreatedBy = createdBy;
            SubstitutionFor = substitutionFor;
            Type = shiftType;
        }

        /// <summary>
        /// Constructor used by the Data Retrieval Service
        /// </summary>
        public ShiftCargo(
           long shiftId,
           DateTime date,
           int mskjema,
           int originalMskjema,
           int pskjema,
           int departmentId,
           DateTime fromTime,
           DateTime toTime,
           String createdBy,
           DateTime created,
           long? substitutionFor)
        {
            // The stored id is only set by this constructor; there is no setter, so a loaded shift
            // keeps the id it was read with.
            _shiftId = shiftId;
            Date = date;
            OriginalMskjema = originalMskjema;
            Mskjema = mskjema;
            Pskjema = pskjema;
            DepartmentId = departmentId;
            FromTime = fromTime;
            ToTime = toTime;
            CreatedBy = createdBy;
            Created = created;
            SubstitutionFor = substitutionFor;
            // Loaded shifts start out unchanged and not new. Type is not assigned here, so it
            // keeps the enum's default value, not necessarily PrimaryShift.
            IsChanged = false;
            IsNew = false;
        }
        #endregion
    }
}
