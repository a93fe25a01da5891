/*
 * Pairs a new person record with its employee position, so one import row travels as a single
 * unit.
 */
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Person;

namespace Calmeria.Service.Integration.Import.Employee
{
	public class EmployeeImportEntry
	{
		public PersonCargoNew Person;

		public EmployeePositionCargoWithRelations Position;

		public EmployeeImportEntry()
		{
		}

		public EmployeeImportEntry(PersonCargoNew person, EmployeePositionCargoWithRelations position)
		{
			Person = person;
			Position = position;
		}

		public override string ToString()
		{
			// Prints the person text, a Windows line break, then the position text.
			return $"{Person}\r\n{Position}";
		}
	}
}
