/*
 * Int-keyed accumulated category results numbered from 1. The list can append another such list,
 * reorder itself by a category setup's Sortering, or be built from any sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
	public class AkkumulertUtKategoriListe : AbstractStatusChangingIdAndCargoDictionary<int, AkkumulertUtKategoriCargo>
    {
        public void AddRange(AkkumulertUtKategoriListe liste2add)
        {
        	// Reads liste2add by keys 1 through its Count and appends each item under the next
        	// free number. With keys 1 to 3 here and 1 to 2 there, the new keys are 4 and 5.
        	for (int i = 1; i <= liste2add.Count; i++)
        	{
                _dictionary.Add(_dictionary.Count + 1, liste2add[i]);
        	}
        }

        public void SortByCategorySetupList(KategoriOppsettListe categorySetupList)
        {
			// Items whose KategoriNr has no setup entry get int.MaxValue and land last; OrderBy is
			// stable, so ties keep their current order. Sortering 5, Sortering 2 and an unmatched
			// item become keys 1, 2 and 3 as Sortering 2, Sortering 5, unmatched.
			var orderedCategords = _dictionary.Values.OrderBy(x => {
			    var cat = categorySetupList.Values.FirstOrDefault(y => x.KategoriNr == y.KategoriNr);
			    return cat == null ? int.MaxValue : cat.Sortering;
			});

        	var sortedItems = new Dictionary<int, AkkumulertUtKategoriCargo>(_dictionary.Count);

            int i = 1;
            foreach (var orderedCategory in orderedCategords)
            {
                sortedItems.Add(i++, orderedCategory);
            }
          
            _dictionary = sortedItems;
        }
    }

	public static class AkkumulertUtKategoriListextensions
	{
		public static AkkumulertUtKategoriListe ToAkkumulertUtKategoriListe(this IEnumerable<AkkumulertUtKategoriCargo> value)
		{
			var liste = new AkkumulertUtKategoriListe();

			int i = 1;
			foreach (var cargo in value)
			{
				liste.Add(i++, cargo);
			}

			return liste;
		}
	}
}
