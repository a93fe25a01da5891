/*
 * Records one failed shift plan operation: the exception, the employee shift plan it concerns and
 * a text for the user, all set in the constructor.
 */
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    public class ShiftPlanFailureResult
    {
        public Exception FailedException { get; set; }
        public EmployeeShiftPlanCargo ShiftPlan { get; set; }
        public string UserInfo { get; set; }

        public ShiftPlanFailureResult(Exception ex, EmployeeShiftPlanCargo shiftPlan, string userInfo)
        {
            FailedException = ex;
            ShiftPlan = shiftPlan;
            UserInfo = userInfo;
        }
    }
}
