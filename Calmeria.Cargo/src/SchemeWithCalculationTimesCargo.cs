/*
 * Plain record of a scheme's id, names and work hours with its CalculationTimesCargo list, which
 * starts empty rather than null.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo
{
    public class SchemeWithCalculationTimesCargo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public double WorkHours { get; set; }
        public List<CalculationTimesCargo> Times { get; set; } = new List<CalculationTimesCargo>();
    }
}
