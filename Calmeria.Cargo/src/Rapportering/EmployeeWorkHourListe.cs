/*
 * Int-keyed collection of EmployeeWorkHourCargo. Every member it has comes from the generic base
 * dictionary.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// Summary description for EmployeeWorkHourListe.
	/// </summary>
    [Serializable]
	public class EmployeeWorkHourListe : AbstractStatusChangingIdAndCargoDictionary<int, EmployeeWorkHourCargo>
    {
        public EmployeeWorkHourListe()
        {
        }
    }
}
