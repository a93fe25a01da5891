/*
 * Holds one external link with its name, address, category and creator. IsNew is derived from
 * whether ExternalLinkId has a value. ToString writes the fields as name:value pairs.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// Tom for å kunne editeres med GUI-komponentene, og eneste cargoklasse
    /// for Calmeria.Cargo.Konfigurasjon.ExternalLink.ExternalLinkIndex.
    /// </summary>
    [Serializable]
    public class ExternalLinkCargo
    {
        /// <summary>
        /// Identifiserer reportlinks.
        /// </summary>
        public const string ReportLinkCategoryId = "reports";

        public int? ExternalLinkId
        {
            get;
            set;
        }

        public string Name { get; set; }

        public string Link { get; set; }
        public string LinkCategoryId
        {
            get;
            set;
        }
        /// <summary>
        /// Read-only: true until ExternalLinkId gets a value, then false.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return !ExternalLinkId.HasValue;
            }
        }

        public string CreatedBy
        {
            get;
            set;
        }

        public string CreatedByName
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at the value returned by DATETIME_MINVALUE_FOR_WINTID, not at default(DateTime).
        /// </summary>
        public DateTime Created { get; set; }
        = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public override string ToString()
        {
            // CreatedByName is left out, and null fields print as empty, so a new link starts with
            // "ExternalLinkId: Name:".
            return string.Format("{0}:{1} {2}:{3} {4}:{5} {6}:{7} {8}:{9} {10}:{11}",
                "ExternalLinkId", ExternalLinkId,
                "Name", Name,
                "Link", Link,
                "LinkCategoryId", LinkCategoryId,
                "CreatedBy", CreatedBy,
                "Created", Created);
        }
    }
}
