/*
 * Pairs one person with that person's positions as a single import record and renders the pair as
 * text.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Person;

namespace Calmeria.Service.Integration.Import.Employee
{
    public class EmployeeAndPositionImportEntry
    {
        public PersonCargoNew Person;
        public List<EmployeePositionCargoWithRelations> Positions;

        public EmployeeAndPositionImportEntry()
        {
        }

        public EmployeeAndPositionImportEntry(PersonCargoNew person, List<EmployeePositionCargoWithRelations> positions)
        {
            this.Person = person;
            Positions = positions;
        }

        public override string ToString()
        {
            // The person's text comes first with no separator, followed by the positions joined by
            // a newline and a tab; Positions must not be null here.
            return $"{Person}{string.Join( System.Environment.NewLine + "\t", Positions )}";
        }
    }
}
