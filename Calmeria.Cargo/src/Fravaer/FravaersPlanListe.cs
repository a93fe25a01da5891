/*
 * Keeps planned absences keyed by position 1 to Count. It offers a copy sorted by start date, a
 * reversal that renumbers the keys, and appending of another list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class FravaersPlanListe : AbstractStatusChangingIdAndCargoDictionary<int, FravaersPlanCargo>
    {
        /// <summary>
        /// The plans in the order they were added.
        /// </summary>
        public List<FravaersPlanCargo> List => _dictionary.Values.ToList();

        public List<FravaersPlanCargo> SortedListOnStartDateOfFravaersPlanCargos()
        {
            var cargos = _dictionary.Values.ToList();
            // List.Sort is not stable, so plans with equal FraDato may come back in any order.
            cargos.Sort(delegate(FravaersPlanCargo cargo1, FravaersPlanCargo cargo2) { return cargo1.FraDato.CompareTo(cargo2.FraDato); });
            return cargos;
        }

        public void Reverse()
        {
           var copyDict = new Dictionary<int, FravaersPlanCargo>();
           var copyDictKey = 1;
           // Reads keys from Count down to 1 and renumbers from 1, relying on keys running 1 to
           // Count without gaps.
           for (var i = _dictionary.Count; i > 0; i--)
           {
               copyDict.Add(copyDictKey++, _dictionary[i]);
           }

           _dictionary = copyDict;
        }

        public void AddRange(FravaersPlanListe list)
        {
            foreach (var logg in list)
            {
                // Count grows with each Add, so the new keys continue as Count+1, Count+2 and so
                // on; the source's keys are ignored.
                Add(Count + 1, logg.Value);
            }
        }
    }
}
