/*
 * Keyed collection of AnsattCargo items by long id, built on the status-changing dictionary base;
 * both constructors only forward to the base.
 */
using Calmeria.Cargo.Felles;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class AnsattCargoListe : AbstractStatusChangingIdAndCargoDictionary<long, AnsattCargo>
    {
		public AnsattCargoListe() : base()
        {
        }

        public AnsattCargoListe(ICollection<KeyValuePair<long, AnsattCargo>> items) : base(items)
        {
        }
    }
}
