/*
 * Serializable message text for a deadline type. IsNew is derived from MessageId being -1, and
 * MessageType defaults to ReminderBeforeNotif.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineSetupTypeMessageCargo
    {
        #region Constructors

        public DeadlineSetupTypeMessageCargo()
        {
        }

        public DeadlineSetupTypeMessageCargo(int messageId, int typeId, string message, DeadlineMessageType messageType)
        {
            MessageId = messageId;
            TypeId = typeId;
            Message = message;
            MessageType = messageType;
        }

        #endregion
        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the values at run
        /// time. Nothing in this class checks Message against them.
        /// </summary>
        public static readonly int MaxMessageLengthEmailBody = 500;
        public static readonly int MaxMessageLengthNotifAndEmailSubject = 120;
        #region MemberVariables

        #endregion

        #region Attributes
        public bool IsNew
        {
            // A parameterless instance has MessageId 0, so it is not new until MessageId is set to
            // -1.
            get { return MessageId == -1; }
        }
        public int MessageId { get; set; }
        public int TypeId
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
        public DeadlineMessageType MessageType { get; set; } = DeadlineMessageType.ReminderBeforeNotif;

        #endregion

        #region Services

        #endregion
    }
}
