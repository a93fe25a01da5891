/*
 * Holds one selection within a group: the group id plus the selection's own number and name, with
 * change tracking. Only the name setter sets IsChanged, and only when the value differs; the two
 * ids are plain properties, so changing them does not mark the record changed. The full
 * constructor assigns through the name setter and then clears IsChanged and sets IsNew to false.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class SubGroupCargo : IPersistable
    {
        private string _frigruppeUtvalgNavn;

        public SubGroupCargo()
        {
            IsNew = true;
        }

        public SubGroupCargo(int frigruppeId, int frigruppeUtvalgNr, string frigruppeUtvalgNavn)
        {
            FriGruppeId = frigruppeId;
            this.FriGruppeUtvalgNr = frigruppeUtvalgNr;
            // A non-null name sets IsChanged here, which the reset below undoes.
            this.FriGruppeUtvalgNavn = frigruppeUtvalgNavn;
            IsNew = false;
            IsChanged = false;
        }

        /// <summary>
        /// Both ids validate to 0 through int.MaxValue, since the -1 lower bound is exclusive.
        /// </summary>
        [RangeValidator(-1, RangeBoundaryType.Exclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int FriGruppeId {
            get;
            set;
        }

        [RangeValidator(-1, RangeBoundaryType.Exclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int FriGruppeUtvalgNr {
            get;
            set;
        }

        /// <summary>
        /// Validated to 1 through 80 characters.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string FriGruppeUtvalgNavn {
            get => _frigruppeUtvalgNavn;
            set {
                if (_frigruppeUtvalgNavn == value)
                {
                    return;
                }
                _frigruppeUtvalgNavn = value;
                IsChanged = true;
            }
        }

        public bool IsNew { get; set; }

        public bool IsChanged { get; set; }
    }
}
