/*
 * Dictionary of result setups keyed by integer, with lookups by category number instead of by key.
 * HentCargo returns the first cargo in enumeration order whose KategoriNr matches, or null.
 * RemoveCargoMedKategoriNr scans every entry, removes the key of the last match and marks the list
 * changed; with no match nothing changes.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Konfigurasjon
{
	[Serializable]
	public class ResultatOppsettListe : AbstractStatusChangingIdAndCargoDictionary<int, ResultatOppsettCargo>
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="kategorNr"></param>
		/// <returns></returns>
		public ResultatOppsettCargo HentCargo(int kategorNr)
		{
			foreach (KeyValuePair<int, ResultatOppsettCargo> kvp in this)
			{
				ResultatOppsettCargo cargo = kvp.Value;
				if (cargo.KategoriNr == kategorNr)
				{
					return cargo;
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="kategoriNr"></param>
		public void RemoveCargoMedKategoriNr(int kategoriNr)
		{
			bool found = false;
			int index = 0;
			foreach (KeyValuePair<int, ResultatOppsettCargo> kvp in this)
			{
				if (kvp.Value.KategoriNr == kategoriNr)
				{
					found = true;
					index = kvp.Key;
				}
			}

			// The found flag is needed because index starts at 0, which could itself be a real
			// key.
			if (found)
			{
				Remove(index);
				IsChanged = true;
			}
		}
	}
}
