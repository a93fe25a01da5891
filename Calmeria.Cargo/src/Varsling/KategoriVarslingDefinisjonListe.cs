/*
 * Keeps category alert definitions under int keys and adds lookup and removal by category number,
 * which is a property of each cargo, not its key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class KategoriVarslingDefinisjonListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary<int, KategoriVarslingDefinisjonCargo>
    {
    	/// <summary>
    	/// Scans all values and returns the first cargo with that category number, or null.
    	/// </summary>
    	public KategoriVarslingDefinisjonCargo HentCargo(Int32 kategoriNr)
    	{
    		foreach (KategoriVarslingDefinisjonCargo cargo in _dictionary.Values)
    		{
    			if (cargo.KategoriNr == kategoriNr)
    			{
    				return cargo;
    			}
    		}

    		return null;
    	}

    	#region Public methods

        /// <summary>
        /// For categories 4, 7 and 9 this builds "4,7,9": a comma follows each item but the last,
        /// and an empty list gives "".
        /// </summary>
        public string KategoriNrToString()
        {
            String resultat = "";
            Int32 count = Count;
            Int32 teller = 1;
            foreach (KategoriVarslingDefinisjonCargo cargo in Values)
            {
                resultat += cargo.KategoriNr.ToString(CultureInfo.InvariantCulture);
                
                if (teller < count)
                    resultat += ",";

                teller++;
            }
            return resultat;
        }

        /// <summary>
        /// If several entries share the category number, the loop keeps the key of the last one
        /// seen, and only that entry is removed.
        /// </summary>
        public void RemoveCargoMedKategoriNr(Int32 kategoriNr)
        {
            Int32 varslingId = 0;
            Boolean fantKategorinr = false;

            foreach(KeyValuePair <Int32, KategoriVarslingDefinisjonCargo > kv in this)
            {
                if (kv.Value.KategoriNr == kategoriNr)
                {
                    fantKategorinr = true;
                    varslingId = kv.Key;
                }
            }

            // Removing after the loop avoids changing the collection during enumeration; the list
            // is marked changed only when something was removed.
            if (fantKategorinr)
            {
                Remove(varslingId);
                IsChanged = true;
            }
        }

        #endregion
    }
}
