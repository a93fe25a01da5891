/*
 * Keeps employee absences in a dictionary whose keys are positions numbered 1 to Count. The
 * methods here read, append and renumber by those keys. ErSammeFravaer checks whether two dates
 * both fall inside one absence with a given code. Reverse and SortByFromDateDescending rebuild the
 * dictionary with fresh keys from 1. The Add overloads append under the key after the current
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AnsattAvvikListe : AbstractStatusChangingIdAndCargoDictionary<int, AnsattAvvikCargo>
    {
        /// <summary>
        /// Scans the entries in key order and stops at the first absence with AvvikNr equal to
        /// fravaerskode whose FraDato to TilDato interval contains both dates. For example, code 5
        /// covering days 1 to 10 with dates on day 3 and day 8 gives true; dates on day 3 and day
        /// 12 give false.
        /// </summary>
        public bool ErSammeFravaer(int fravaerskode, DateTime dato1, DateTime dato2)
        {
            var erSammeFravaer = false;
            var avvikSokt = false;

            var ansattAvvikCount = Count;

            if (ansattAvvikCount <= 0)
            {
                return erSammeFravaer;
            }

            // Indexing with this[index] relies on keys running from 1 to Count without gaps.
            for (var index = 1; !avvikSokt && index <= ansattAvvikCount; index++)
            {
                var ansattAvvik = this[index];
                if (ansattAvvik.AvvikNr != fravaerskode)
                {
                    continue;
                }

                var dateInterval = new DateTimeInterval(ansattAvvik.FraDato, ansattAvvik.TilDato, false);
                if (dateInterval.FinnesIIntervall(dato1) && dateInterval.FinnesIIntervall(dato2))
                {
                    erSammeFravaer = true;
                    avvikSokt = true;
                }
            }

            return erSammeFravaer;
        }
        
        public void Reverse()
        {
            var i = 1;
            // The i++ in the key selector numbers the values 1, 2, 3 in the reversed order of the
            // dictionary's enumeration.
            _dictionary = _dictionary.Values.Reverse().ToDictionary(pair => i++);
        }

        public void SortByFromDateDescending()
        {
            var i = 1;
            // Renumbers from 1 after sorting, so key 1 holds the latest FraDato.
            _dictionary = _dictionary.Values.OrderByDescending(x => x.FraDato)
                .ToDictionary(pair => i++);
        }

        /// <summary>
        /// Appends after the current last key; with 3 entries here and 2 in list, the new keys are
        /// 4 and 5.
        /// </summary>
        /// <summary>
        /// Adds the absence under the next free position, as AddRange does.
        /// </summary>
        public void Add(AnsattAvvikCargo cargo)
        {
            Add(Count + 1, cargo);
        }

        public void AddRange(IEnumerable<AnsattAvvikCargo> list)
        {
            foreach (var cargo in list)
            {
                Add(cargo);
            }
        }

        public void AddRange(AnsattAvvikListe list)
        {
            // The count is read once before the loop, so each appended key is the old count plus
            // the source key; the source list is read by its own keys 1 to list.Count.
            var count = Count;
            for (var index = 1; index <= list.Count; index++)
            {
                Add(count + index, list[index]);
            }
        }
    }
}
