using System;

namespace Calmeria.Service.RabbitMq
{
    /// <summary>
    /// A plain text message taken from a queue.
    /// </summary>
    [Serializable]
    public class SimpleMessageEventArgs : EventArgs
    {
        public string Message { get; set; }

        public SimpleMessageEventArgs(string message)
        {
            Message = message;
        }
    }
}
