/*
 * Flattens an overtime code cargo into a plain object for audit logging and turns its integer
 * flags into bools. The static factory copies the values from OvertidsKodeCargo. GetAuditData
 * hands this object to GetProperties, and no property is excluded from the audit. Equality looks
 * only at the id and the name.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Grunndata;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Grunndata
{
    public class OvertimeCodeCargoAuditable : IAuditable, IEquatable<OvertimeCodeCargoAuditable>
    {
        public int OvertimeCodeId { get; set; } // OvertidskodeNr
        public string OvertimeCodeName { get; set; } // OvertidskodeNavn
        public bool ReasonTextIsMandatory { get; set; } // ReasonTextMandatory
        public int OtOvertimeCategory { get; set; } // OtOverTilKat
        public bool OtExtraPayment { get; set; } // OtNullstill
        public int OtExtraUpdate { get; set; } // OtTillKat
        public bool OtMultiplier { get; set; } // OtMultiplisere
        public int OtPartTimeCategory { get; set; } // OtDeltid
        public int OtRuleMax { get; set; } // OtRegnMaks
        public int OtRuleMin { get; set; } // OtRegnMin
        public bool OtCalcScheme { get; set; } // OtKode9
        public bool UseRuleForMinOt { get; set; } // OtMinGrense 

        public bool Equals(OvertimeCodeCargoAuditable other)
        {
            // If other is null, other?.OvertimeCodeId is a null int?, so the comparison is false
            // and the method returns false. Two objects with the same id and name are equal even
            // when their flags differ.
            return OvertimeCodeId == other?.OvertimeCodeId
                && OvertimeCodeName == other?.OvertimeCodeName;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            // Returns whatever the GetProperties extension builds from this object.
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // An empty array tells callers that no property is left out of the audit.
            return new string[] { };
        }

        public static OvertimeCodeCargoAuditable GetOvertimeCodeCargoAuditable(OvertidsKodeCargo cargo)
        {
            // Only the value 1 becomes true in the four flag conversions, so 0, 2 or -1 all give
            // false. A null cargo throws NullReferenceException when its members are read.
            return new OvertimeCodeCargoAuditable()
            {
                OvertimeCodeId = cargo.OvertidskodeNr,
                OvertimeCodeName = cargo.OvertidskodeNavn,
                ReasonTextIsMandatory = cargo.ReasonTextIsMandatory,
                OtOvertimeCategory = cargo.OtOverTilKat,
                OtExtraPayment = cargo.OtNullstill == 1,
                OtExtraUpdate = cargo.OtTillKat,
                OtMultiplier = cargo.OtMultiplisere == 1,
                OtPartTimeCategory = cargo.OtDeltid,
                OtRuleMax = cargo.OtRegnMaks,
                OtRuleMin = cargo.OtRegnMin,
                OtCalcScheme = cargo.OtKode9 == 1,
                UseRuleForMinOt = cargo.OtMinGrense == 1
            };
        }
    }
}
