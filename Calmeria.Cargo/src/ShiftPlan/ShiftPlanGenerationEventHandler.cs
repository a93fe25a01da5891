namespace Calmeria.Cargo.ShiftPlan
{
    using System;

    /// <summary>
    /// Delegate type for the ShiftPlanGeneration event.
    /// </summary>
    public delegate void ShiftPlanGenerationEventHandler(object sender, ShiftPlanGenerationEvent e);
}
