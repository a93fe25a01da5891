using System;

namespace Calmeria.Cargo.AML
{
    [Serializable]
    public class AMLNotificationRecipientCargo
    {
        /// <summary>
        /// The Shared / Employee only / Manager only tags show which fields are meaningful for each
        /// kind of recipient.
        /// </summary>
        public int EmployeeId { get; set; } // Shared
        public long PositionId { get; set; } // Shared
        public bool AMLNotificationEmployeeEnabled { get; set; } // Employee only
        public string EmployeePhone { get; set; } // Employee only
        public string FirstName { get; set; } // Employee only
        public string LastName { get; set; } // Employee only
        public long ExternalEmployeeId { get; set; } // Employee only
        public string EmployeeLanguage { get; set; } // Employee only
        public int ManagerEmployeeId { get; set; } // Manager only
        public bool AMLNotificationManagerEnabled { get; set; } // Manager only
        public string ManagerEmail { get; set; } // Manager only
        public string ManagerLanguage { get; set; } // Manager only

        /// <summary>
        /// An alert goes out only when it is enabled and there is a contact. An empty or null phone
        /// or email disables it even when the flag is true.
        /// </summary>
        public bool ShouldSendToEmployee => AMLNotificationEmployeeEnabled && !string.IsNullOrEmpty(EmployeePhone);
        public bool ShouldSendToManager => AMLNotificationManagerEnabled && !string.IsNullOrEmpty(ManagerEmail);

        public AMLNotificationRecipientCargo()
        { }
    }
}
