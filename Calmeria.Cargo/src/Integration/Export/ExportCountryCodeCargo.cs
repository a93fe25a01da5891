/*
 * Carries a wage type, country code and date as plain settable values.
 */
using System;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    public class ExportCountryCodeCargo
    {
        public string WageType { get; set; }
        public string CountryCode { get; set; }
        public DateTime Date { get; set; }
    }

}
