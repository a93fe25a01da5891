/*
 * Carries the registration cargo as a domain event after a registration.
 */
using Calmeria.Cargo;
using DomainEvent;

namespace Calmeria.Service.Event.Registration
{
    public class PostRegistrationEvent : IDomainEvent
    {
        public RegistreringCargo RegistreringCargo { get; set; }
    }
}
