/*
 * Keyed collection of weekly project-hour records that can be searched or removed by project
 * number and re-keyed in name order. SorterPaaProsjektNavn replaces the inner dictionary with a
 * new one keyed 1, 2, 3 and so on in sorted order. The keys are therefore positions, not project
 * numbers, and RemoveProsjekt sorts again after each removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Prosjekt
{
    /// <summary>
    /// Liste med prosjekt for uke
    /// </summary>
    [Serializable()]
    public class ProsjektTimerUkeCargoListe : AbstractStatusChangingIdAndCargoDictionary<int, ProsjektTimerUkeCargo>
    {
        /// <summary>
        /// Fjerner prosjektet fra listen og sorterer på nytt
        /// </summary>
        /// <param name="prosjektNr"></param>
        public void RemoveProsjekt(long prosjektNr)
        {
            // Remove and the re-sort both change _dictionary while it is being enumerated; the
            // break right after them stops the loop from moving on over a changed collection, so
            // only the first matching record is removed.
            foreach (KeyValuePair<int, ProsjektTimerUkeCargo> keyValue in _dictionary)
            {
                if (keyValue.Value.ProsjektNr == prosjektNr)
                {
                    Remove(keyValue.Key);
                    SorterPaaProsjektNavn();
                    break;
                }
            }
        }

        public bool FinnesProsjekt(long prosjektNr)
        {
            foreach (KeyValuePair<int, ProsjektTimerUkeCargo>  keyValue in _dictionary)
            {
                if (keyValue.Value.ProsjektNr == prosjektNr)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// sortere det på navn
        /// </summary>
        public void SorterPaaProsjektNavn()
        {
           List< ProsjektTimerUkeCargo> _values = (from e in _dictionary select e.Value).ToList();
           _values.Sort((a1, a2)=>
               {
                   // Orders by name, with project number breaking ties; a null name on the
                   // left-hand record throws.
                   int retur =   a1.ProsjektNavn.CompareTo(a2.ProsjektNavn);
                   if (retur == 0)
                       retur = a1.ProsjektNr.CompareTo(a2.ProsjektNr);
                   return retur;
               });

           // Keys restart at 1, e.g. records "Beta" at key 5 and "Alpha" at key 9 become "Alpha"
           // at 1 and "Beta" at 2.
           Dictionary<int, ProsjektTimerUkeCargo> _listSortert = new Dictionary<int, ProsjektTimerUkeCargo>(_values.Count);
            int i = 1;
        foreach (ProsjektTimerUkeCargo _p in _values)
           {
               _listSortert.Add(i++, _p);
           }

        _dictionary = _listSortert;

        }

        public ProsjektTimerUkeCargo HentProsjekt(long prosjektNr)
        {
            // Returns null when no record has this project number; if several match, the first one
            // found is returned.
            return (from e in _dictionary select e.Value).FirstOrDefault(cargo => cargo.ProsjektNr == prosjektNr);
        }

    }


}
