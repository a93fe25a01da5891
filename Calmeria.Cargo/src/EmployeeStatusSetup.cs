/*
 * Three plain serializable data holders with public get/set properties and no logic: one pairs a
 * status id with a name and an in-use flag, one holds a bare id and name, and one links an
 * employee id to a status id.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Konfigurasjon;

namespace Calmeria.Cargo
{
	[Serializable]
	public class EmployeeStatusSetup
	{
		public int StatusId { get; set; }
		public string StatusName { get; set; }
		public bool IsInUse { get; set; }

		public EmployeeStatusSetup() { }

		public EmployeeStatusSetup(int id, string name, bool isInUse)
		{
			StatusId = id;
			StatusName = name; 
			IsInUse = isInUse;
		}
	}

	[Serializable]
	public class EmployeeStatusSetupNameId
	{
		public int Id { get; set; }
		public string Name { get; set; }
	}

	[Serializable]
	public class EmployeeStatusItem
	{
		public int StatusId { get; set; }
		public int EmployeeId { get; set; }

		public EmployeeStatusItem() { }

		/// <summary>
		/// Takes the employee id first and the status id second; both are int, so swapped arguments
		/// compile without warning.
		/// </summary>
		public EmployeeStatusItem(int employeeId, int statusId)
		{
			StatusId = statusId;
			EmployeeId = employeeId;
		}
	}
}
