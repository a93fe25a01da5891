/*
 * Holds one group definition, with its id, name, edit mask, alignment, page and line number and
 * report flag, plus change tracking for persistence. The parameterless constructor marks a new
 * record. The full constructor routes values through the setters, which set IsChanged, so it
 * clears IsChanged afterwards and marks the record as existing. Each setter except the id one
 * returns early when the value is unchanged and otherwise sets IsChanged to true; within the
 * class, only the full constructor sets it back to false.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class GroupCargo : IPersistable
    {
        private string _frigruppeNavn;
        private string _frigruppeEditeringsmaske;
        private char _frigruppeJustering;
        /// <summary>
        /// Page and line start at short.MinValue, so a new group that never sets them keeps that
        /// value rather than zero.
        /// </summary>
        private short _frigruppeSideNr = short.MinValue;
        private short _frigruppeLinjeNr = short.MinValue;
        private bool _includeInReports;

        public GroupCargo()
        {
            IsNew = true;
        }

        public GroupCargo(int frigruppeId,
                         string frigruppeNavn,
                         string frigruppeEditeringsmaske,
                         char frigruppeJustering,
                         short frigruppeSideNr,
                         short frigruppeLinjeNr,
                         bool includeInReports)
        {
            // Assigning through the properties sets IsChanged, which is why both flags are reset
            // at the end of this constructor.
            this.FriGruppeId = frigruppeId;
            this.FriGruppeNavn = frigruppeNavn;
            this.FrigruppeEditeringsmaske = frigruppeEditeringsmaske;
            this.FrigruppeJustering = frigruppeJustering;
            this.FrigruppeSideNr = frigruppeSideNr;
            this.FrigruppeLinjeNr = frigruppeLinjeNr;
            this.IncludeInReports = includeInReports;
            IsNew = false;
            IsChanged = false;
        }

        /// <summary>
        /// Validation accepts ids from 0 up to int.MaxValue, because the -1 lower bound is
        /// exclusive.
        /// </summary>
        [RangeValidator(-1, RangeBoundaryType.Exclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int FriGruppeId { get; set; }

        /// <summary>
        /// Validated to 1 through 80 characters.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string FriGruppeNavn {
            get => _frigruppeNavn;
            set {
                // Equal values, including null assigned over null, leave IsChanged untouched.
                if (_frigruppeNavn == value)
                {
                    return;
                }
                _frigruppeNavn = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Validated to 1 through 40 characters.
        /// </summary>
        [StringLengthValidator(1, 40, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string FrigruppeEditeringsmaske
        {
            get => _frigruppeEditeringsmaske;
            set
            {
                if (_frigruppeEditeringsmaske == value)
                {
                    return;
                }
                _frigruppeEditeringsmaske = value;
                IsChanged = true;
            }
        }

        public char FrigruppeJustering
        {
            get => _frigruppeJustering;
            set
            {
                if (_frigruppeJustering == value)
                {
                    return;
                }
                _frigruppeJustering = value;
                IsChanged = true;
            }
        }

        public short FrigruppeSideNr
        {
            get => _frigruppeSideNr;
            set
            {
                if (_frigruppeSideNr == value)
                {
                    return;
                }
                _frigruppeSideNr = value;
                IsChanged = true;
            }
        }

        public short FrigruppeLinjeNr
        {
            get => _frigruppeLinjeNr;
            set
            {
                if (_frigruppeLinjeNr == value)
                {
                    return;
                }
                _frigruppeLinjeNr = value;
                IsChanged = true;
            }
        }

        public bool IncludeInReports
        {
            get => _includeInReports;
            set
            {
                if (_includeInReports == value)
                {
                    return;
                }
                _includeInReports = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// True for objects from the parameterless constructor and false for those from the full
        /// one, unless a caller changes it.
        /// </summary>
        public bool IsNew { get; set; }

        public bool IsChanged { get; set; }
    }
}
