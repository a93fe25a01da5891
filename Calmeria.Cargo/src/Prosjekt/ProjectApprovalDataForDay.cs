/*
 * Two data carriers for project approval. One holds a job number and a date range with a list of
 * per-day records. The other describes one person's hours on one job on one date, with its
 * approval level and text fields. The per-day record feeds the audit log through IAuditable with
 * its OK fields left out, and two records compare equal on date, position, job and external
 * employee alone.
 */
using Calmeria.Cargo.AuditLog;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Prosjekt
{
    public class ProjectApprovalDataForPeriod
    {
        public long JobNr { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<ProjectApprovalDataForDay> ApprovalData { get; set; }
        /// <summary>
        /// ApprovalData is not set here and stays null until it is assigned.
        /// </summary>
        public ProjectApprovalDataForPeriod(long jobNr, DateTime startDate, DateTime endDate)
        {
            JobNr = jobNr;
            StartDate = startDate;
            EndDate = endDate;
        }
    }

    public class ProjectApprovalDataForDay : IAuditable, IEquatable<ProjectApprovalDataForDay>
    {
        public DateTime Date { get; set; }
        public long JobId { get; set; }
        public ApprovalStatusEnum ApprovalLevel { get; set; }
        public bool IsTransferred { get; set; }
        public long PositionId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public double Hours { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public int CategoryNr { get; set; }
        public string InvoiceText { get; set; }
        public bool IsOk { get; set; }
        public DateTime? OkDate { get; set; }
        public string OkBy { get; set; }

        public ProjectApprovalDataForDay() { }

        /// <summary>
        /// jobName is stored in Name; IsTransferred and the three OK fields keep their default
        /// values.
        /// </summary>
        public ProjectApprovalDataForDay(long positionId, DateTime date, long jobId, string jobName, ApprovalStatusEnum approvalLevel, double hours, int categoryNr,
            string invoiceText, string firstName, string lastName, long externalEmployeeId, string email)
        {
            Date = date;
            JobId = jobId;
            ApprovalLevel = approvalLevel;
            PositionId = positionId;
            ExternalEmployeeId = externalEmployeeId;
            Hours = hours;
            FirstName = firstName;
            LastName = lastName;
            Name = jobName;
            Email = email;
            CategoryNr = categoryNr;
            InvoiceText = invoiceText;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // nameof keeps these entries in step with the property names if the properties are
            // renamed.
            return new[] { nameof(IsOk), nameof(OkBy), nameof(OkDate) };
        }

        public bool Equals(ProjectApprovalDataForDay other)
        {
            // With a null other, each ?. comparison is against null and yields false, so the
            // result is false; name, hours, approval level and the other fields play no part.
            return Date == other?.Date
                && PositionId == other?.PositionId
                && JobId == other?.JobId
                && ExternalEmployeeId == other?.ExternalEmployeeId;
        }
    }
}
