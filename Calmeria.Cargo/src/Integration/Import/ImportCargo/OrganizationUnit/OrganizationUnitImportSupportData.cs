/*
 * Carries two values for an organization unit import: whether department ids are alphanumeric, and
 * a dictionary from long to int. Both are public fields set by the only constructor and can be
 * changed later.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Import.ImportCargo.OrganizationUnit
{
    public class OrganizationUnitImportSupportData
    {
        public bool AlphanumericDepartmentId;
        public Dictionary<long, int> ExternalEmployeeEmployeeIdDictionary;

        public OrganizationUnitImportSupportData(bool alphanumericDepartmentId,
            Dictionary<long, int> externalEmployeeEmployeeIdDictionary)
        {
            AlphanumericDepartmentId = alphanumericDepartmentId;
            ExternalEmployeeEmployeeIdDictionary = externalEmployeeEmployeeIdDictionary;
        }
    }
}
