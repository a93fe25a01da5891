/*
 * Finds a BeregningsskjemaCargo by scanning every entry and comparing its SkjemaNr rather than the
 * dictionary key. It returns the first match, or null when none matches.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class BeregningsskjemaListe : AbstractStatusChangingIdAndCargoDictionary<int, BeregningsskjemaCargo>
    {
        public BeregningsskjemaCargo GetSchema(int schemaId)
        {
            foreach (KeyValuePair<int, BeregningsskjemaCargo> kvp in this)
            {
                BeregningsskjemaCargo cargo = kvp.Value;

                if (cargo.SkjemaNr == schemaId)
                {
                    return cargo;
                }
            }

            return null;
        }
    }
}
