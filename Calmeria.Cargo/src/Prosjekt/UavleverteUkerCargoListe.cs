/*
 * Collection of UavleverteUkerCargo keyed by long that adds nothing to its base.
 */
using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable()]
    public class UavleverteUkerCargoListe: AbstractStatusChangingIdAndCargoDictionary<long, UavleverteUkerCargo>
    {
    }
}
