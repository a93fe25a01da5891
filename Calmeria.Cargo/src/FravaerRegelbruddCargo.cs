/*
 * Holds a RegelbruddBeskrivelse text and an IntruffetDato, set either through the two-argument
 * constructor or later through plain auto-properties with no change tracking.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class FravaerRegelbruddCargo
    {
        public FravaerRegelbruddCargo()
        {
        }

        public FravaerRegelbruddCargo(
            string beskrivelse,
            DateTime dato
        )
        {
            this.RegelbruddBeskrivelse = beskrivelse;
            this.IntruffetDato = dato;
        }

        public string RegelbruddBeskrivelse
        {
            get;
            set;
        }

        public DateTime IntruffetDato
        {
            get;
            set;
        }
    }
}
