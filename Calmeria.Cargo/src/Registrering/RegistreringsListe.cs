/*
 * Keyed list of registrations whose int keys serve as running numbers from 1. It offers lookup and
 * removal by sequence number, renumbering, sorting by registration time, and an order-sensitive
 * comparison. Removal and sorting rebuild the inherited _dictionary, so keys can change after
 * either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Registrering
{
    [Serializable]
    public class RegistreringsListe : AbstractStatusChangingIdAndCargoDictionary<int, RegistreringCargo>
    {
        /// <summary>
        /// Returns the first registration whose Sekvensnummer matches, or null when none does.
        /// </summary>
        public RegistreringCargo GetRegistrationWithSequenceNumber(long sequenceNumber)
        {
            foreach (KeyValuePair<int, RegistreringCargo> i in this)
            {
                RegistreringCargo reg = i.Value;
                if (reg.Sekvensnummer == sequenceNumber)
                {
                    return reg;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the whole list without stopping, so when sequence numbers repeat, only the last
        /// match is removed. When a match is found, the list is marked changed and renumbered;
        /// otherwise nothing happens.
        /// </summary>
        public void RemoveCargoMedSekvensnummer(long sekvensnummer)
        {
            Boolean funnetCargo = false;
            int nøkkel = 0;
            foreach (KeyValuePair<int, RegistreringCargo> i in this)
            {
                if (i.Value.Sekvensnummer == sekvensnummer)
                {
                    funnetCargo = true;
                    nøkkel = i.Key;
                }
            }
            // hvis vi fant Cargoen, må vi fjerne den!
            if (funnetCargo)
            {
                Remove(nøkkel);
                IsChanged = true;
                ReNumerer();
            }
        }

        /// <summary>
        /// Rebuilds the dictionary with keys 1 to n in enumeration order. For example, keys 1, 3
        /// and 4 left after a removal become 1, 2 and 3.
        /// </summary>
        public void ReNumerer()
        {
            int iNyNr = 1;
            Dictionary<int, RegistreringCargo> resendDict = new Dictionary<int, RegistreringCargo>();
            foreach (KeyValuePair<int, RegistreringCargo> i in this)
            {
                RegistreringCargo inCargo = i.Value;
                resendDict.Add(iNyNr, inCargo);
                iNyNr = iNyNr + 1;
            }
            _dictionary = resendDict;

        }

        /// <summary>
        /// Returns true only when both lists have the same count and, position by position, the
        /// same key and values that do not differ under !=. A null list gives false. Order matters,
        /// so the same entries in another order compare unequal.
        /// </summary>
        public bool CompareRegistrationLists(RegistreringsListe other)
        {
            if (other == null)
            {
                return false;
            }

            if (Count != other.Count)
            {
                return false;
            }

            var myDictionaryEnumerator = GetEnumerator();
            var otherDictionaryEnumerator = other.GetEnumerator();

            while (myDictionaryEnumerator.MoveNext())
            {
                otherDictionaryEnumerator.MoveNext();

                if (myDictionaryEnumerator.Current.Key != otherDictionaryEnumerator.Current.Key)
                {
                    return false;
                }

                if (myDictionaryEnumerator.Current.Value != otherDictionaryEnumerator.Current.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Orders by RegistrationDateAndTime, keeping the existing order for equal times. The
        /// result is then numbered from 1 through the captured counter, which the key selector
        /// increments once per entry.
        /// </summary>
        public void SortByStempDatoTid()
        {
            int iNyNr = 1;
            _dictionary = _dictionary.OrderBy(x => x.Value.RegistrationDateAndTime)
                .ToDictionary(x => iNyNr++, x => x.Value);
        }
    }
}
