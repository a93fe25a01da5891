/*
 * Pairs a new person with an employee position as one import entry, and formats the person with
 * its Employee and Bruker values.
 */
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Person;

namespace Calmeria.Service.Integration.Import.Employee
{
    public class PersonDefaultValueEntry : ImportEntry
    {

        public PersonCargoNew Person;
        public EmployeePositionCargoWithRelations Position;

        /// <summary>
        /// Leaves Person and Position null, so ToString throws until Person is set.
        /// </summary>
        public PersonDefaultValueEntry()
        {

        }

        public PersonDefaultValueEntry(PersonCargoNew person,EmployeePositionCargoWithRelations position)
        {
            Person = person;
            Position = position;
        }

        public override string ToString()
        {
            // Reading Person.Employee throws if Person is null, while a null Employee or Bruker
            // renders as empty text.
            return $"{Person} - {Person.Employee} - {Person.Bruker}";
        }
    }
}
