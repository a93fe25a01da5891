/*
 * Data and Metadata start as empty ExpandoObjects typed object, and members are added at run time.
 */
using System;
using System.Dynamic;

namespace Calmeria.Cargo.Integration.Import.ImportCargo
{
    [Serializable]
    public class ImportEntry
    {
        public object Data = new ExpandoObject();
        public object Metadata = new ExpandoObject();
    }
}
