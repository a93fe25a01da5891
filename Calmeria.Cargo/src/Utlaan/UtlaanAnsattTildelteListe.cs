/*
 * Keeps employee assignments for a grid in a dictionary whose Int64 keys are row positions, not
 * employee ids. Both sort methods copy the values out, sort them and rebuild the dictionary with
 * keys 1 to n, so a key held before sorting may afterwards point at a different employee. AddRange
 * appends after the highest key, so it keeps working after Remove has left gaps. Lookups by
 * position id scan every entry. ToString and GetIdListAsCSV give the same comma-separated position
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo.Utlaan
{
    /// <summary>
    /// Liste over alle (tildelte/tilgjengelige) ansatte for en bruker, som brukes som datasource for grid/dataset.
    /// </summary>
    [Serializable]
    public class UtlaanAnsattTildelteListe : Calmeria.Cargo.Felles.AbstractStatusChangingIdAndCargoDictionary<Int64, EmployeeAssignmentCargo>
    {
        #region Public Methods

        /// <summary>
        /// Appends under keys following the highest existing key (1, 2 and so on for an empty list),
        /// so gaps left by Remove do not cause key collisions.
        /// </summary>
        public void AddRange(UtlaanAnsattTildelteListe liste2Add)
        {
            // The source list's keys are ignored: if this list holds keys 1, 2 and 5, the first
            // appended item gets key 6.
            Int64 nesteNokkel = _dictionary.Count == 0 ? 1 : _dictionary.Keys.Max() + 1;
            foreach (KeyValuePair<Int64, EmployeeAssignmentCargo> kv in liste2Add)
            {
                EmployeeAssignmentCargo cargo = kv.Value;
                // Add throws on a duplicate key, which cannot happen here because every new key
                // lies above the previous maximum.
                _dictionary.Add(nesteNokkel++, cargo);
            }
        }

        /// <summary>
        /// Returns the position id list, for example "12,7".
        /// </summary>
        public override string ToString()
        {
            return GetIdListAsCSV();
        }

        /// <summary>
        /// Orders by last name, then first name, using string CompareTo, so the order follows the
        /// current culture; CompareTo is called on the names, so they must be non-null on every
        /// item.
        /// </summary>
        public void SortPaaAnsattEtternavn()
        {
            List<EmployeeAssignmentCargo> list = _dictionary.Values.ToList();

            // Basert på etternavn
            list.Sort(delegate(EmployeeAssignmentCargo a1, EmployeeAssignmentCargo a2)
            {
                int sortResult = a1.LastName.CompareTo(a2.LastName);
                if (sortResult == 0)
                    sortResult = a1.FirstName.CompareTo(a2.FirstName);

                return sortResult;
            });
			
			// Reindexer dictionaryen med nye verdier for "ID"
            Dictionary<Int64, EmployeeAssignmentCargo> newDict = new Dictionary<Int64, EmployeeAssignmentCargo>(list.Count);
            // Keys restart at 1 in sorted order, so the alphabetically first employee gets key 1.
            Int64 teller = 1;
            foreach (EmployeeAssignmentCargo cargo in list)
            {
                newDict.Add(teller, cargo);
                teller++;
            }

            // The new dictionary replaces every old key at once; List.Sort is not stable, so
            // employees with identical names can come out in either order.
            _dictionary = newDict;
        }

        /// <summary>
		/// Sorter på avdeling (og etternavn/fornavn innad i avdelingen)
        /// </summary>
        public void SortPaaAvdeling()
        {
			// Henter ut cargoene i dictionaryen og legger disse over i en liste slik at listen kan sorteres på avdeling.
			List<EmployeeAssignmentCargo> list = new List<EmployeeAssignmentCargo>(_dictionary.Count);
            foreach (EmployeeAssignmentCargo cargo in _dictionary.Values)
            {
                list.Add(cargo);
            }

			// Sorterer pr avdeling
            list.Sort(delegate(EmployeeAssignmentCargo a1, EmployeeAssignmentCargo a2)
            {
                // Department decides first, using its own CompareTo; within one department, last
                // name and then first name decide.
                int sortResult = a1.Department.CompareTo(a2.Department);
                if (sortResult == 0)
                {
                    sortResult = a1.LastName.CompareTo(a2.LastName);
                    if (sortResult == 0)
                        sortResult = a1.FirstName.CompareTo(a2.FirstName);
                }
                return sortResult;
            });

            // Reindexer dictionaryen med nye verdier for "ID
            Dictionary<Int64, EmployeeAssignmentCargo> newDict = new Dictionary<Int64, EmployeeAssignmentCargo>(list.Count);
            Int64 teller = 1;
            foreach (EmployeeAssignmentCargo cargo in list)
            {
                newDict.Add(teller, cargo);
                teller++;
            }
            _dictionary = newDict;
        }

        /// <summary>
        /// Removes only the first entry whose value matches by ==, and does nothing when no entry
        /// matches; the freed key stays a gap.
        /// </summary>
        public void Remove(EmployeeAssignmentCargo ansatt)
        {
            foreach (KeyValuePair<Int64, EmployeeAssignmentCargo> kv in _dictionary)
            {
                if (ansatt == kv.Value)
                {
                    _dictionary.Remove(kv.Key);
                    // Leaving the loop right after Remove keeps the enumerator from advancing over
                    // the changed dictionary.
                    break;
                }
            }
        }

        /// <summary>
        /// Compares the argument with PositionId, not with a key, and scans every entry; returns
        /// the first hit, or null when none matches.
        /// </summary>
        public EmployeeAssignmentCargo HentAnsatt(Int64 ansattNr)
        {
            foreach (KeyValuePair<Int64, EmployeeAssignmentCargo> keyVal in _dictionary)
            {
                EmployeeAssignmentCargo cargo = keyVal.Value;
                if (cargo.PositionId == ansattNr)
                    return cargo;
            }
            return null;
        }

        /// <summary>
        /// Null values are skipped. For PositionIds 5 and 9 the builder holds "5,9," and the last
        /// comma is cut, giving "5,9"; an empty list gives "".
        /// </summary>
        public string GetIdListAsCSV()
        {
			StringBuilder sb = new StringBuilder();
            foreach (var kv in _dictionary)
            {
                EmployeeAssignmentCargo ansattTildelingCargo = kv.Value;
                if (ansattTildelingCargo != null)
                {
                    sb.Append(ansattTildelingCargo.PositionId.ToString(CultureInfo.InvariantCulture));
                    sb.Append(",");
                }
            }
            if (sb.Length > 0)
                sb.Remove(sb.Length - 1, 1);

            return sb.ToString();
        }

        #endregion
    }

    public static class UtlaanAnsattTildelteListeExtensions
    {
        public static UtlaanAnsattTildelteListe ToUtlaanAnsattTildelteListe(this IEnumerable<EmployeeAssignmentCargo> cargos)
        {
            // The int key widens to Int64, giving keys 1, 2, 3 in the sequence's order.
            var key = 1;
            var result = new UtlaanAnsattTildelteListe();
            foreach (var cargo in cargos)
            {
                result.Add(key++, cargo);
            }
            return result;
        }
    }
}
