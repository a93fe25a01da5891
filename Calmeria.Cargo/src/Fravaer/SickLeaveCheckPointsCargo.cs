/*
 * Describes a sick-leave checkpoint: a day count with a description, an information page, an alert
 * day and a notifications switch. Enterprise Library validator attributes declare Days and
 * AlertDayNumber as 1 to 999 inclusive and Description as 1 to 100 characters, with message
 * templates from WinTid resources.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class SickLeaveCheckPointsCargo : IPersistable
    {
        public override string ToString()
        {
            return string.Format("id:{0} days:{1} {2}", CheckPointId, Days, Description);
        }

        #region Constructor
        /// <summary>
        /// The parameterless constructor sets CheckPointId to -1, which is what IsNew checks.
        /// </summary>
        public SickLeaveCheckPointsCargo()
        {
            CheckPointId = -1;
        }

        /// <summary>
        /// The short form passes an empty Informasjonsside, an AlertDayNumber of int.MinValue and
        /// notifications off.
        /// </summary>
        public SickLeaveCheckPointsCargo(int checkPointId, int days, string description) :
            this(checkPointId, days, description, string.Empty, int.MinValue, false)
        {}

        public SickLeaveCheckPointsCargo(int checkPointId, int days, string description, string informasjonsside, int alertDayNumber, bool notificationsEnabled)
        {
            CheckPointId = checkPointId;
            Days = days;
            Description = description;
            Informasjonsside = informasjonsside;
            AlertDayNumber = alertDayNumber;
            NotificationsEnabled = notificationsEnabled;
        }
        #endregion

        #region Properties
        public int CheckPointId { get; set; }
        [RangeValidator(1, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public int Days { get; set; }
        [StringLengthValidator(1, 100, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string Description { get; set; }
        public bool IsChanged { get; set; }
        /// <summary>
        /// A checkpoint counts as new whenever CheckPointId is -1, so passing -1 to the other
        /// constructors also makes it new.
        /// </summary>
        public bool IsNew { get { return CheckPointId == -1; } }
        public string Informasjonsside { get; set; }
        public bool NotificationsEnabled { get; set; }
        [RangeValidator(1, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public int AlertDayNumber { get; set; }
        #endregion

    }
}
