/*
 * Int-keyed accumulated results that can reorder themselves alphabetically by Navn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class AkkumulerteresultatListe:AbstractStatusChangingIdAndCargoDictionary<int, AkkumulerteresultatCargo>
	{
	    public void SortByName()
	    {
	        var newEntries = new List<AkkumulerteresultatCargo>(Count);

	        // Walks a ToList snapshot because the loop removes the entries it reads. Entries then
	        // return under keys 1 to n in Navn order.
	        foreach (var kvp in this.ToList())
	        {
	            newEntries.Add(kvp.Value);
	            Remove(kvp.Key);
	        }

	        newEntries.Sort((a1, a2) => a1.Navn.CompareTo(a2.Navn));

	        int i = 1;
	        foreach (var value in newEntries)
	        {
	            Add(i, value);
	            i++;
	        }
	    }
	}
}
