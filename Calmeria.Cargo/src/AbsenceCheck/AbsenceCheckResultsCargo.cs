/*
 * Result of an absence check; a new instance reads as Passed, with empty rather than null messages
 * for the employee and the manager.
 */
using System;

namespace Calmeria.Cargo.AbsenceCheck
{
    [Serializable]
    public class AbsenceCheckResultsCargo
    {
        public string MessageForEmployee { get; set; }
        public string MessageForManager { get; set; }
        public AbsenceCheckReturnValue AbsenceCheckReturn { get; set; }

        public AbsenceCheckResultsCargo()
        {
            AbsenceCheckReturn = AbsenceCheckReturnValue.Passed;
            MessageForEmployee = string.Empty;
            MessageForManager = string.Empty;
        }
    }
}
