#pragma warning disable 1587

using System;
using Calmeria.Cargo.Felles;



namespace Calmeria.Cargo.Konfigurasjon
{
	/// <summary>
	/// 
	/// </summary>
	[Serializable]
	public class ProsjektOppsettListe : AbstractStatusChangingIdAndCargoDictionary<int, ProsjektOppsettCargo>
	{
	}
}
