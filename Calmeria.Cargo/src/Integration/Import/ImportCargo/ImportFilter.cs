/*
 * Keeps the given criteria array as is, with no copy and no null check, and the property can't be
 * reassigned.
 */
using System;

namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    [Serializable]
    public class ImportFilter : IImportFilter
    {
        public string[] Criteria { get; }

        public ImportFilter(string[] criteria)
        {
            Criteria = criteria;
        }
    }
}
