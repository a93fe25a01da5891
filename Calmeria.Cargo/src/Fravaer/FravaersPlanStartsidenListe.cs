/*
 * Dictionary of start-page absence plans that can return its values as a new list sorted by
 * FraDato, earliest first. The sort is not stable, so plans with equal dates have no set order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class FravaersPlanStartsidenListe : AbstractStatusChangingIdAndCargoDictionary<int, FravaersPlanStartsidenCargo>
    {
        public List<FravaersPlanStartsidenCargo> SortedListOnStartDateOfFravaersPlanStartsidenCargos()
        {
            var cargos = Values.ToList();
            cargos.Sort(delegate(FravaersPlanStartsidenCargo cargo1, FravaersPlanStartsidenCargo cargo2) { return cargo1.FraDato.CompareTo(cargo2.FraDato); });
            return cargos;
        }
    }
}
