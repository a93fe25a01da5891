/*
 * Carries one employee log entry with its id, an optional warning reference, a type, a title, a
 * text, a creation time, an author and an encryption flag. Unlike the other cargos it has no
 * change tracking and no IsNew, and every property is an open auto-property.
 */
namespace Calmeria.Cargo.Ansatt
{
    using System;

    using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

    using Calmeria.Resources;

    [Serializable]
    public class AnsattLoggCargo
    {
        #region Constructors and Destructors

        /// <summary>
        /// Leaves ids at 0, strings null and CreatedDate at DateTime.MinValue until the caller
        /// fills them.
        /// </summary>
        public AnsattLoggCargo()
        {
        }

        /// <summary>
        /// Constructor that sets all values besides IsChanged and IsNew
        /// </summary>
        public AnsattLoggCargo(int ansattLoggId, int varslingId, LoggTypeEnum loggType, long ansattNr, string tittel, string tekst, DateTime opprettet, string opprettetAv, bool isEncrypted)
        {
            this.LogId = ansattLoggId;
            this.WarningId = varslingId;
            this.LoggType = loggType;
            this.EmployeeId = ansattNr;
            this.Title = tittel;
            this.Description = tekst;
            this.CreatedDate = opprettet;
            this.CreatedBy = opprettetAv;
            this.IsEncrypted = isEncrypted;
        }

        #endregion Constructors
        /// <summary>
        /// Primary key!!!!
        /// </summary>
        public int LogId { get; set; }

        /// <summary>
        /// Holds reference to WarningId if the AnsattLogg object is of type Varslet.
        /// </summary>
        public int WarningId { get; set; }

		#region Properties

        public long EmployeeId { get; set; }

        public LoggTypeEnum LoggType { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// When validated, the text must be 1 to 4000 characters; an empty string fails the lower
        /// bound.
        /// </summary>
        [StringLengthValidator(1, 4000, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Description { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public bool IsEncrypted { get; set; }

		#endregion Properties
    }
}
