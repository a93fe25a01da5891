/*
 * Serializable pair holding a planned absence as it was before an edit (Original) and after it
 * (Updated).
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AbsencePlanCargoUpdateModel
    {
        public FravaersPlanCargo Original { get; set; }
        public FravaersPlanCargo Updated { get; set; }
    }
}
