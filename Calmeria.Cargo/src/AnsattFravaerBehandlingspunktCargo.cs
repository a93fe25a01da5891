/*
 * Holds one link between AnsattNr and BehandlingspunktId over a FraDato–TilDato range. Each setter
 * raises a private changed flag only when the value actually differs.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AnsattFravaerBehandlingspunktCargo
    {
        private long _ansatt_nr;
        private int _BehandlingspunktId;
        private DateTime _FraDato;
        private DateTime _TilDato;
        private bool _isChanged;

        /// <summary>
        /// Leaves every field at its default (0 and default DateTime) with the flag false.
        /// </summary>
        public AnsattFravaerBehandlingspunktCargo()
        {

        }

        /// <summary>
        /// Writes the fields directly, bypassing the setters, so a new instance starts unchanged.
        /// </summary>
        public AnsattFravaerBehandlingspunktCargo(long AnsattNr, int BehandlingspunktId, DateTime FraDato, DateTime TilDato)
        {
            this._ansatt_nr = AnsattNr;
            this._BehandlingspunktId = BehandlingspunktId;
            this._FraDato = FraDato;
            this._TilDato = TilDato;
            _isChanged = false;
        }

        public long AnsattNr
        {
            get { return _ansatt_nr; }
            set
            {

                if (_ansatt_nr != value)
                    _isChanged = true;
                _ansatt_nr = value;
            }
        }

        public int BehandlingspunktId
        {

            get { return _BehandlingspunktId; }
            set
            {

                if (_BehandlingspunktId != value)
                    _isChanged = true;
                _BehandlingspunktId = value;
            }

        }

        public DateTime FraDato
        {

            get { return _FraDato; }
            set
            {

                if (_FraDato != value)
                    _isChanged = true;
                _FraDato = value;
            }

        }

        public DateTime TilDato
        {

            get { return _TilDato; }
            set
            {

                if (_TilDato != value)
                    _isChanged = true;
                _TilDato = value;
            }

        }

        /// <summary>
        /// Read-only with no reset in this class, so once any setter flags a change the instance
        /// keeps reporting IsChanged true.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
        }
    }
}
