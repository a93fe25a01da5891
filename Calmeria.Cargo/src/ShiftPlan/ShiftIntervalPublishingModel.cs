using System;
using System.Collections.Generic;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Cargo class for publishing shifts over a set of date intervals
    /// </summary>
    [Serializable()]
    public class ShiftIntervalPublishingModel
    {
        /// <summary>
        /// Each interval is published separately; an interval that fails is reported as a
        /// ShiftIntervalPublishingFailureModel.
        /// </summary>
        public List<DateTimeInterval> DatesOnWhichToPublish { get; set; }

        public List<int> SelectedDepartments { get; set; }

        public List<ShiftCompetenceModel> SelectedSubGroups { get; set; }

        public int DepartmentId { get; set; }

        public long PositionId { get; set; }

        /// <summary>
        /// A single interval, kept alongside the DatesOnWhichToPublish list.
        /// </summary>
        public DateTimeInterval DateInterval { get; set; }
    }

    /// <summary>
    /// Cargo class describing an interval that could not be published
    /// </summary>
    [Serializable()]
    public class ShiftIntervalPublishingFailureModel
    {
        /// <summary>
        /// Bounds of the interval that failed, together with the reason shown to the user.
        /// </summary>
        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }
        
        public string ReasonText { get; set; }

    }
}
