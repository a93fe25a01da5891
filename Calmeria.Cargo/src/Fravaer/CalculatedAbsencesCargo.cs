/*
 * Serializable result pairing a list of calculated absences with the employee cargo updated
 * alongside them.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class CalculatedAbsencesCargo
    {
        public List<BeregnetFravaerCargo> CalculatedResultsList { get; set; }
        public EmployeeCargo UpdatedEmployeeCargo { get; set; }
    }
}
