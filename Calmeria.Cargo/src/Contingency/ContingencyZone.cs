/*
 * Describes a contingency zone with up to three responsible employees, each slot holding an id and
 * a name. The auditable subclass adds external ids and a firm name for audit logging and excludes
 * the internal ids from it. The managers overview adds a phone number and status for each slot.
 */
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Contingency
{
    public class ContingencyZone
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int FirmId { get; set; }
        /// <summary>
        /// Each slot is nullable, so a zone can have fewer than three responsible employees; a
        /// slot's id and name are separate properties and nothing keeps them in step.
        /// </summary>
        public int? ResponsibleEmployeeId1 { get; set; }
        public string NameResponsible1 { get; set; }
        public int? ResponsibleEmployeeId2 { get; set; }
        public string NameResponsible2 { get; set; }
        public int? ResponsibleEmployeeId3 { get; set; }
        public string NameResponsible3 { get; set; }
    }

    public class ContingencyZoneAuditable : ContingencyZone, IAuditable
    {
        public long? ResponsibleExternalEmployeeId1 { get; set; }
        public long? ResponsibleExternalEmployeeId2 { get; set; }
        public long? ResponsibleExternalEmployeeId3 { get; set; }
        public string FirmName { get; set; }

        /// <summary>
        /// Copies the nine base properties; the external ids and FirmName stay null until set
        /// afterwards, and a null zone throws NullReferenceException.
        /// </summary>
        public static ContingencyZoneAuditable FromBase(ContingencyZone zone)
        {
            return new ContingencyZoneAuditable
            {
                Id = zone.Id,
                Name = zone.Name,
                FirmId = zone.FirmId,
                ResponsibleEmployeeId1 = zone.ResponsibleEmployeeId1,
                ResponsibleEmployeeId2 = zone.ResponsibleEmployeeId2,
                ResponsibleEmployeeId3 = zone.ResponsibleEmployeeId3,
                NameResponsible1 = zone.NameResponsible1,
                NameResponsible2 = zone.NameResponsible2,
                NameResponsible3 = zone.NameResponsible3
            };
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        string[] IAuditable.ListPropertiesExcludedFromAudit()
        {
            // Only the three internal ids are left out, so audit entries keep the external ids and
            // names of the responsible employees.
            return
            [
                nameof(this.ResponsibleEmployeeId1),
                nameof(this.ResponsibleEmployeeId2),
                nameof(this.ResponsibleEmployeeId3)
            ];
        }
    }

    public class ContingencyZoneManagersOverview : ContingencyZone
    {
        public string PhoneNrResponsible1 { get; set; }
        public AreaManagerStatus StatusResponsible1 { get; set; }
        public string PhoneNrResponsible2 { get; set; }
        public AreaManagerStatus StatusResponsible2 { get; set; }
        public string PhoneNrResponsible3 { get; set; }
        public AreaManagerStatus StatusResponsible3 { get; set; }
    }
}
