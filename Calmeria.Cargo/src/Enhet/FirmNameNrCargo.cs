/*
 * Pairs a firm number with its name; NameWithId renders them as name then number in parentheses,
 * e.g. "Main (7)".
 */
using System;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class FirmNameNrCargo
    {
        public FirmNameNrCargo(int firmId, string firmName)
        {
            FirmId = firmId;
            FirmName = firmName;
        }
        public int FirmId { get; set; }
        public string FirmName { get; set; }
        public string NameWithId => $"{FirmName} ({FirmId})";
    }
}
