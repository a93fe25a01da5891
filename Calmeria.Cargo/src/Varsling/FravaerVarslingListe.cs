using System;

namespace Calmeria.Cargo.Varsling
{
	#region FravaerVarslingListe

	/// <summary>
	/// A List of FravaerVarslingCargo
	/// </summary>
	[Serializable]
    public class FravaerVarslingListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary < int, Calmeria.Cargo.Varsling.FravaerVarslingCargo >
    { 
        #region Public methods

        public FravaerVarslingListe()
        {
        }
        #endregion
    } // End of FravaerVarslingListe
	#endregion

}
