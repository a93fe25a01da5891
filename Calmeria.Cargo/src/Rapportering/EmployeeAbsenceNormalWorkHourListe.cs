/*
 * Int-keyed collection of EmployeeAbsenceNormalWorkHourCargo. All of its behaviour comes from the
 * generic base dictionary, and it adds no members.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Rapportering
{
	/// <summary>
	/// Summary description for EmployeeAbsenceNormalWorkHourListe.
	/// </summary>
	[Serializable]
	public class EmployeeAbsenceNormalWorkHourListe : AbstractStatusChangingIdAndCargoDictionary<int, EmployeeAbsenceNormalWorkHourCargo>
	{
		public EmployeeAbsenceNormalWorkHourListe()
		{
		}
	}
}
