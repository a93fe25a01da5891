/*
 * Holds an AnsattNr, a FraDato/TilDato pair and a Beskrivelse text, and tracks changes. Each
 * setter sets IsChanged when the value differs, and nothing in the class resets it.
 */
using System;

// ReSharper disable CheckNamespace
namespace Calmeria.Cargo {
// ReSharper restore CheckNamespace
    [Serializable]
    public class KroniskSykCargo
    {
        private long _ansattNr;
        private DateTime _fraDato;
        private DateTime _tilDato;
        private string _beskrivelse;

        /// <summary>
        /// Leaves AnsattNr at 0, both dates at the DateTime default and Beskrivelse at null.
        /// </summary>
        public KroniskSykCargo() {}

        /// <summary>
        /// Assigns the fields directly, so IsChanged stays false. There is no IsNew flag to tell
        /// this object apart from one made by the empty constructor.
        /// </summary>
        public KroniskSykCargo(long ansattNr, DateTime fraDato, DateTime tilDato, string beskrivelse)
        {
            _ansattNr = ansattNr;
            _fraDato = fraDato;
            _tilDato = tilDato;
            _beskrivelse = beskrivelse;
        }

        public long AnsattNr {
            get { return _ansattNr; }
            set {
                if (value != _ansattNr) IsChanged = true;
                _ansattNr = value;
            }
        }

        public DateTime FraDato {
            get { return _fraDato; }
            set {
                if (value != _fraDato) IsChanged = true;
                _fraDato = value;
            }
        }

        public DateTime TilDato {
            get { return _tilDato; }
            set {
                if (value != _tilDato) IsChanged = true;
                _tilDato = value;
            }
        }


        public string Beskrivelse {
            get { return _beskrivelse; }
            set {
                // String != compares contents, so going from null to "" counts as a change.
                if (value != _beskrivelse) IsChanged = true;
                _beskrivelse = value;
            }
        }

        public bool IsChanged { get; set; }
    }
}
