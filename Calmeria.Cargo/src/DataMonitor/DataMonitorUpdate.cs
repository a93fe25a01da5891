using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.DataMonitor
{
    /// <summary>
    /// A change of one kind of data, made by CreatedBy, that open pages are told about (a row of
    /// data_monitor with its positions). PositionData is null when the change applies to the
    /// data type as a whole. PageType and UniqueId name the page instance that made the change,
    /// so that page is not told about its own change.
    /// </summary>
    [Serializable]
    public class DataMonitorUpdate
    {
        public DataMonitorUpdate()
        {
            PositionData = new List<DataMonitorPosition>();
        }

        public DataMonitorUpdate(WinTidDataType dataType, AuditIdentity auditIdentity, List<DataMonitorPosition> positionData)
        {
            DataType = dataType;
            CreatedBy = GetCreatedByFromAuditIdentity(auditIdentity);
            CreatedDate = TimeProvider.CurrentTime.Now();
            PositionData = positionData;
        }

        public long Id { get; set; }

        public WinTidDataType DataType { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public WebHovedMenyEnum? PageType { get; set; }

        public string UniqueId { get; set; }

        public List<DataMonitorPosition> PositionData { get; set; }

        /// <summary>
        /// Sets the id given by the database, on the update and on its positions.
        /// </summary>
        public void SetNewId(long id)
        {
            Id = id;
            if (PositionData != null)
            {
                foreach (var position in PositionData)
                {
                    position.UpdateId = id;
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the data type is not a known one or a position's
        /// end date lies before its start date.
        /// </summary>
        public void Validate()
        {
            if (!Enum.IsDefined(typeof(WinTidDataType), DataType))
            {
                throw new InvalidOperationException("Unknown data type in data monitor update: " + DataType);
            }

            if (PositionData != null)
            {
                foreach (var position in PositionData)
                {
                    if (position.StartDate.HasValue && position.EndDate.HasValue && position.EndDate.Value < position.StartDate.Value)
                    {
                        throw new InvalidOperationException("Data monitor position " + position.PositionId + " ends before it starts.");
                    }
                }
            }
        }

        /// <summary>
        /// The user id of a superuser, the employee id of an employee, else the system name; null
        /// for no identity.
        /// </summary>
        public static string GetCreatedByFromAuditIdentity(AuditIdentity auditIdentity)
        {
            if (auditIdentity == null)
            {
                return null;
            }

            switch (auditIdentity.Type)
            {
                case IdentityType.Superuser:
                    return auditIdentity.BrukerId;
                case IdentityType.Employee:
                    return auditIdentity.EmployeeId?.ToString();
                default:
                    return auditIdentity.SystemName;
            }
        }
    }
}
