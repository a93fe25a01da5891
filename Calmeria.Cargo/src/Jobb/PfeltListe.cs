/*
 * Collection and filter types around Pfelt values. PfeltListe holds the PfeltCargo entries of one
 * Pfelt type and checks a number against them, ignoring case. The other classes carry include and
 * exclude selections, type-and-value filters, and name and number listing rows.
 */
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Xml.Serialization;

namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    public class PfeltListe : AbstractStatusChangingIdAndCargoDictionary<int, PfeltCargo>
    {
        private PfeltTypeEnum _pfeltType;

        public PfeltListe(PfeltTypeEnum pfeltType)
        {
            _pfeltType = pfeltType;
        }

        public PfeltListe()
        {
        }

        public PfeltTypeEnum PfeltType
        {
            get { return _pfeltType; }
            set { _pfeltType = value; }
        }

        /// <summary>
        /// Returns value itself when some entry's Nr matches it, ignoring case, and otherwise an
        /// empty string. Matching goes through the Nr getter, so only the first 20 stored
        /// characters count. ToUpper uses the current culture. A null value throws only when the
        /// list has entries.
        /// </summary>
        public string ValidatePfield(string value)
        {
            string result = string.Empty;
            if (this.Select(pfield => pfield.Value).Any(cargo => cargo.Nr.ToUpper() == value.ToUpper()))
            {
                result = value;
            }
            return result;
        }

        public bool IsPfieldValid(string value)
        {
            // Same test as ValidatePfield, returned as a bool; an empty list gives false.
            return this.Select(pfield => pfield.Value).Any(cargo => cargo.Nr.ToUpper() == value.ToUpper());
        }
    }

    [Serializable]
    /// <summary>
    /// En Dictionary med Key: PfeltTypeEnum og Value: PfeltNr
    /// </summary>
    public class PfeltNrOgVerdiListe : AbstractStatusChangingIdAndCargoDictionary<PfeltTypeEnum, string>
    {
    }

    [Serializable]
    public class PfieldFilter
    {
        public PfieldSelections IncludedPfields { get; set; }
        public PfieldSelections ExcludedPfields { get; set; }

        public bool HasData()
        {
            // True when either side is set, even if that dictionary is empty.
            return IncludedPfields != null || ExcludedPfields != null;
        }
    }

    [Serializable]
    public class PfieldFilterModel
    {
        public PfieldFilterModel(int type, string filterValue)
        {
            // Enum.Parse of a number's text accepts any integer, whether or not the enum defines
            // it. Such a number gives an undefined PfeltTypeEnum value and no exception.
            var convertedType = (PfeltTypeEnum)Enum.Parse(typeof(PfeltTypeEnum), type.ToString());
            FilterValue = filterValue;
            PfieldType = convertedType;
        }

        public PfieldFilterModel(PfeltTypeEnum type, string filterValue)
        {
            FilterValue = filterValue;
            PfieldType = type;
        }

        public PfeltTypeEnum PfieldType { get; set; }
        public string FilterValue { get; set; }
    }

    [Serializable]
    public class PfieldSelections : Dictionary<string, List<string>>
    {
        public PfieldSelections()
        {
        }

        /// <summary>
        /// Serialization constructor that a Serializable Dictionary subclass needs so binary
        /// deserialization can rebuild its entries.
        /// </summary>
        protected PfieldSelections(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class PfieldNameNrCargo
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    [Serializable]
    // Jobbtypen TerminalType in WinTidag en egen ekstern type som har egen business logikk,
    // den må ha egen domenetype og et cargo objekt
    public class TerminalProjectListEntryCargo
    {
        public string Pfield1Nr { get; set; }
        public string Pfield1Name { get; set; }
        public string WorkCenter { get; set; }
        public string Terminal { get; set; }

        public override string ToString()
        {
            // Terminal "T1", WorkCenter "W", Pfield1Nr "100" and Pfield1Name "Pack" give "T1 W:
            // 100 - Pack". Null parts become empty text.
            return Terminal + " " + WorkCenter + ": " + Pfield1Nr + " - " + Pfield1Name;
        }
    }
}
