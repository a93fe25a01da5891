/*
 * A Swedish variant of AbsenceCalculation whose CalculateAbsence always throws
 * NotImplementedException.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;

namespace Calmeria.Service.Fravaer
{
    class SwedishAbsenceCalculation : AbsenceCalculation
    {
        public override CalculatedAbsencesCargo CalculateAbsence()
        {
            throw new NotImplementedException("Swedish absence calculation is not implemented yet.");
        }
    }
}
