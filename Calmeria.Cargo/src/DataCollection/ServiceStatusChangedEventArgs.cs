/*
 * Carries a service's new status, fixed when the object is constructed.
 */
using System;
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Cargo.DataCollection
{
    [Serializable]
    public class ServiceStatusChangedEventArgs
    {
        public ServiceStatusEnum NewStatus { get; private set; }

        public ServiceStatusChangedEventArgs(ServiceStatusEnum newStatus)
        {
            NewStatus = newStatus;
        }
    }
}
