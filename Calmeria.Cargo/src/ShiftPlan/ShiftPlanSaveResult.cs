/*
 * Outcome of saving shift plans: a success flag, a critical-validation flag and separate lists of
 * validation and save failures, both starting empty.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    public class ShiftPlanSaveResult
    {
        public bool HasCriticalValidationErrors { get; set; }

        public List<ShiftPlanFailureResult> ValidationErrors { get; set; } = new List<ShiftPlanFailureResult>();

        public List<ShiftPlanFailureResult> SaveErrors { get; set; } = new List<ShiftPlanFailureResult>();

        public bool SavedOk { get; set; }
    }
}
