/*
 * Serializable holder for a position id, a registration type string and a registration job number,
 * with no logic.
 */
using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// Registreringscargo for Oppdraget
    /// </summary>
    [Serializable]
    public class MiniJobRegistrationCargo
    {
        public long PositionId { get; set; }

        public string RegistrationType { get; set; }

        public long RegistrationJobNr { get; set; }
    }
}
