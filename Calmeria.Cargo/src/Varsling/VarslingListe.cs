/*
 * Declares an int-keyed collection of VarslingCargo items with no members beyond its base.
 */
using System;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class VarslingListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary<int, Calmeria.Cargo.Varsling.VarslingCargo>
    {
        #region Public methods

        public VarslingListe()
        {
        }
        #endregion
    } 
}
