using System;
using System.Collections.Generic;
using Calmeria.Resources;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Constants to be used for shifts.
    /// </summary>
    [Serializable()]
    public class ShiftConstants
    {
        /// <summary>
        /// Notified status for shift request
        /// </summary>
        public const string ShiftRequestNotified = "notified";

        /// <summary>
        /// Pending status for shift request
        /// </summary>
        public const string ShiftRequestPending = "pending";

        /// <summary>
        /// Approved status for shift request
        /// </summary>
        public const string ShiftRequestApproved = "approved";

        /// <summary>
        /// Rejected status for shift request request
        /// </summary>
        public const string ShiftRequestRejected = "rejected";

        /// <summary>
        /// Cancelled status for a shift request
        /// </summary>
        public const string ShiftRequestCancelled = "cancelled";

        /// <summary>
        /// Not created status for shift request which only exists in the code, not in the database
        /// </summary>
        public const string ShiftRequestNotCreated = "";

        /// <summary>
        /// Not yet created status for shift request
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusNotCreated = 
            new ShiftStatusModel() {
                Key = "",
                Value = "",
                Description = WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionNotCreated
            };

        /// <summary>
        /// Notified status for shift request
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusNotified = 
            new ShiftStatusModel() {
                Key = ShiftRequestNotified,
                Value = WinTid.WinTid_ShiftPlan_Notified,
                Description = WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionNotified ?? ""
            };
        /// <summary>
        /// Pending status for shift request
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusPending = 
            new ShiftStatusModel() {
                Key = ShiftRequestPending,
                Value = WinTid.WinTid_ShiftPlan_Requested,
                Description =  WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionPending ?? ""
            };

        /// <summary>
        /// Cancelled shift request status
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusCancelled = 
            new ShiftStatusModel() {
                Key = ShiftRequestCancelled,
                Value = WinTid.WinTid_ShiftPlan_Declined,
                Description = WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionCancelled ?? ""
            };

        /// <summary>
        /// Rejected status for shift request
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusRejected = 
            new ShiftStatusModel() {
                Key = ShiftRequestRejected,
                Value = WinTid.WinTid_ShiftPlan_Rejected,
                Description =  WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionRejected ?? ""
            };


        /// <summary>
        /// Approved status for shift request
        /// </summary>
        public static readonly ShiftStatusModel ShiftRequestStatusApproved =  
            new ShiftStatusModel() {
                Key = ShiftRequestApproved,
                Value = WinTid.WinTid_ShiftPlan_Approved, 
                Description = WinTid.WinTid_ShiftPlan_ShiftRequestDescriptionApproved ?? ""
            };

        /// <summary>
        /// Holds every request status, including the not-created entry whose key is empty. A lookup
        /// by Key can therefore match a request that has no stored status.
        /// </summary>
        public static readonly List<ShiftStatusModel> GetStatusModelMap =
             new List<ShiftStatusModel>()
            {
                ShiftRequestStatusNotified,
                ShiftRequestStatusPending,
                ShiftRequestStatusCancelled,
                ShiftRequestStatusRejected,
                ShiftRequestStatusApproved,
                ShiftRequestStatusNotCreated
            };
    }
}
