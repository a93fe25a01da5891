using System;

namespace Calmeria.Service.RabbitMq
{
    /// <summary>
    /// A BComm message taken from a queue. On a consumer without automatic acknowledgement the
    /// handler sets Ack to have the message acknowledged; else it stays unacknowledged.
    /// </summary>
    public class SimpleBcommMessageEventArgs : EventArgs
    {
        public DataCollection.Message.Message Message { get; private set; }

        public bool Ack { get; set; }

        public SimpleBcommMessageEventArgs(DataCollection.Message.Message message)
        {
            Message = message;
        }
    }
}
