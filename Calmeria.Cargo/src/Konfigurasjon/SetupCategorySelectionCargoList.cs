/*
 * Dictionary of setup category selections keyed by integer, built on the status-changing base.
 */
using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    [Serializable]
    public class SetupCategorySelectionCargoList : AbstractStatusChangingIdAndCargoDictionary<int, SetupCategorySelectionCargo>
    {
    }
}
