/*
 * Exposes five read-only Pfelt strings, each carrying the same Enterprise Library
 * StringLengthValidator with lengths 0 to 20, so an empty string passes and a 21-character string
 * fails. Ruleset is set to the empty string on all five, and a failure takes its message from the
 * Validation_FieldMustBeBetween resource of WinTid.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;

namespace Calmeria.Cargo
{
    public interface IPfeltFromCargo
    {
        /// <summary>
        /// Both bounds are inclusive under this two-argument constructor: 0 and 20 characters pass,
        /// 21 does not.
        /// </summary>
        [StringLengthValidator(
            0,
            20,
            Ruleset = "",
            MessageTemplateResourceName = "Validation_FieldMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid)
        )]
        string Pfelt1 { get; }

        /// <summary>
        /// Same bounds, ruleset and message as Pfelt1.
        /// </summary>
        [StringLengthValidator(
            0,
            20,
            Ruleset = "",
            MessageTemplateResourceName = "Validation_FieldMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid)
        )]
        string Pfelt2 { get; }

        [StringLengthValidator(
            0,
            20,
            Ruleset = "",
            MessageTemplateResourceName = "Validation_FieldMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid)
        )]
        string Pfelt3 { get; }

        [StringLengthValidator(
            0,
            20,
            Ruleset = "",
            MessageTemplateResourceName = "Validation_FieldMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid)
        )]
        string Pfelt4 { get; }

        [StringLengthValidator(
            0,
            20,
            Ruleset = "",
            MessageTemplateResourceName = "Validation_FieldMustBeBetween",
            MessageTemplateResourceType = typeof(WinTid)
        )]
        string Pfelt5 { get; }
    }
}
