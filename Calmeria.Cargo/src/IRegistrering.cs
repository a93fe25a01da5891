/*
 * Common surface of a registration record, extending IPersistable: identifiers (PositionId,
 * UserId), several DateTime views of when it happened and when it counts, a RegistreringsFlaggEnum
 * flag, sequence and version numbers, terminal and presence data, and change tracking through
 * IsChanged and IsDatoSet.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IRegistrering : IPersistable
    {
        long PositionId { get; }
        string UserId { get; set; }
        DateTime Dato { get; set; }
        DateTime DateCountedAs { get; }
        RegistreringsFlaggEnum Flagg { get; }
        bool IsOnlineRegistration { get; }
        DateTime CreatedDate { get; }
        long Sekvensnummer { get; }
        DateTime RegistrationDateCountedAs { get; }
        DateTime RegistrationDateAndTime { get; set; }
        int StempKode { get; }
        DateTime RegistrationDate { get; }
        string RegistrationType { get; }
        DateTime RegistrationTimeCountedAs { get; set; }
        long StempVersjon { get; }
        string Terminal { get; }
        bool IsPresent { get; }
        TimeSpan Timestamp { get; set; }
        bool IsDatoSet { get; set; }
        bool IsChanged { get; set; }
    }
}
