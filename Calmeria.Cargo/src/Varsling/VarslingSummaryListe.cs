/*
 * Declares a long-keyed collection of VarslingSummaryCargo items with no members beyond its base.
 */
using System;

namespace Calmeria.Cargo.Varsling
{
	/// <summary>
	/// A List of VarslingSummaryCargo
	/// </summary>
	[Serializable]
    public class VarslingSummaryListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary <long, Calmeria.Cargo.Varsling.VarslingSummaryCargo >
    { 
        public VarslingSummaryListe()
        {
        }
    }
}
