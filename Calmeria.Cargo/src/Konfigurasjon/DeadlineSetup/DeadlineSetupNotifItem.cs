/*
 * Serializable settings row for one deadline notification: ids, an email flag, a notification
 * flag, a day count, a type and an optional start offset. IsNew is derived from DataId being -1.
 * The two static factories copy a row into an email-only or a notification-only version.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupNotifItem
    {
        #region Constructors
        public DeadlineSetupNotifItem()
        {
        }

        /// <summary>
        /// Chains to the full constructor with StartsAfterDays null.
        /// </summary>
        public DeadlineSetupNotifItem(int notifId, int dataId, bool sendEmail, bool sendNotifs, int nrOfDays, DeadlineNotifType notificationType)
            : this(notifId, dataId, sendEmail, sendNotifs, nrOfDays, notificationType, null)
        {
        }

        public DeadlineSetupNotifItem(int notifId, int dataId, bool sendEmail, bool sendNotifs, int nrOfDays, DeadlineNotifType notificationType, int? startsAfterDays)
        {
            NotifId = notifId;
            DataId = dataId;
            SendEmail = sendEmail;
            SendNotif = sendNotifs;
            NrOfDays = nrOfDays;
            NotificationType = notificationType;
            StartsAfterDays = startsAfterDays;
        }
        #endregion

        #region MemberVariables

        #endregion

        #region Attributes
        public int NotifId { get; set; }
        public int DataId { get; set; }
        /// <summary>
        /// Derived on each read, so setting DataId to -1 turns a row back into a new one.
        /// </summary>
        public bool IsNew { get { return DataId == -1; } }
        public int? StartsAfterDays { get; set; }
        // Oppsett for email
        public bool SendEmail { get; set; }
        public bool SendNotif { get; set; }
        public int NrOfDays { get; set; }
        public DeadlineNotifType NotificationType { get; set; }

        #endregion

        #region Services
        /// <summary>
        /// Copies every value but forces SendNotif to false, and leaves the input untouched.
        /// Together with CreateRegularNotif, a row with both flags true splits into two
        /// single-channel rows. A null input throws.
        /// </summary>
        public static DeadlineSetupNotifItem CreateEmailNotif(DeadlineSetupNotifItem notif)
        {
            var result = new DeadlineSetupNotifItem(notif.NotifId, notif.DataId, notif.SendEmail, false, notif.NrOfDays, notif.NotificationType, notif.StartsAfterDays);
            return result;
        }

        public static DeadlineSetupNotifItem CreateRegularNotif(DeadlineSetupNotifItem notif)
        {
            // Mirror of CreateEmailNotif: SendEmail is forced false and SendNotif is kept.
            var result = new DeadlineSetupNotifItem(notif.NotifId, notif.DataId, false, notif.SendNotif, notif.NrOfDays, notif.NotificationType, notif.StartsAfterDays);
            return result;
        }
        #endregion
    }
}
