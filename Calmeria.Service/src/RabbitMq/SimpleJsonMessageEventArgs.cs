/*
 * Event arguments that carry one JSON message as an untyped object, supplied through the
 * constructor.
 */
using System;

namespace Calmeria.Service.RabbitMq
{
    [Serializable]
    public class SimpleJsonMessageEventArgs : EventArgs
    {
        public object JsonMessage { get; set; }

        public SimpleJsonMessageEventArgs(object jsonMessage)
        {
            JsonMessage = jsonMessage;
        }
    }
}
