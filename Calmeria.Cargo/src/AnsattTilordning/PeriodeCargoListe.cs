/*
 * Stores PeriodeCargo items in the inherited int-keyed status dictionary and can rebuild that
 * dictionary in descending start-date order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo.AnsattTilordning
{
    [Serializable]
    public class PeriodeCargoListe : AbstractStatusChangingIdAndCargoDictionary<int, PeriodeCargo>
    {
        public void SortByPeriodeCargoStartDateDesc()
        {
            List<PeriodeCargo> periodeCargos = _dictionary.Values.ToList();
            periodeCargos.Sort((x1, x2) => x2.FraDato.CompareTo(x1.FraDato));
            var sortedDictionary = new Dictionary<int, PeriodeCargo>(_dictionary.Count);
            // The original keys are discarded: the latest FraDato gets key 1. List.Sort is
            // unstable, so entries with equal dates may come out in either order.
            for (int i = 1; i <= periodeCargos.Count; i++)
            {
                sortedDictionary.Add(i, periodeCargos[i - 1]);
            }
            _dictionary = sortedDictionary;
        }
    }
}
