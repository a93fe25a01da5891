/*
 * Holds one check-point entry identified by AnsattNr, FravaerskodeNr, FravaerFraDato and
 * SjekkpunktId, plus an IntruffetDato and an integer Behandlet. Each setter sets the public
 * IsChanged only when the value differs. IsNew starts true on every instance, whichever
 * constructor built it, so code that loads existing entries must clear IsNew, and code that saves
 * must reset IsChanged.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AnsattFravaerSjekkpunktCargo
    {
        private int _fravaerskode_nr;

        private long _ansatt_nr;

        private DateTime _fravaer_fra_dato;

        private int _SjekkpunktId;

        private DateTime _IntruffetDato;

        private int _Behandlet;

        /// <summary>
        /// The initializer runs for both constructors, so even fully populated instances report
        /// IsNew true until a caller sets it.
        /// </summary>
        public bool IsNew { get; set; } = true;

        public AnsattFravaerSjekkpunktCargo()
        {

        }

        /// <summary>
        /// Assigns fields directly and never touches IsChanged, which therefore stays false.
        /// Parameters are positional, with AnsattNr first, although FravaerskodeNr is the first
        /// field assigned.
        /// </summary>
        public AnsattFravaerSjekkpunktCargo(long AnsattNr, int FravaerskodeNr, DateTime FraDato, int SjekkpunktId, DateTime IntruffetDato, int Behandlet)
        {
            this._fravaerskode_nr = FravaerskodeNr;
            this._ansatt_nr = AnsattNr;
            this._fravaer_fra_dato = FraDato;
            this._SjekkpunktId = SjekkpunktId;
            this._IntruffetDato = IntruffetDato;
            this._Behandlet = Behandlet;
        }

        public int FravaerskodeNr
        {

            get { return _fravaerskode_nr; }
            set
            {

                if (_fravaerskode_nr != value)
                    IsChanged = true;
                _fravaerskode_nr = value;
            }

        }

        public long AnsattNr
        {

            get { return _ansatt_nr; }
            set
            {
                if (_ansatt_nr != value)
                    IsChanged = true;
                _ansatt_nr = value;
            }

        }

        public DateTime FravaerFraDato
        {

            get { return _fravaer_fra_dato; }
            set
            {
                if (_fravaer_fra_dato != value)
                    IsChanged = true;
                _fravaer_fra_dato = value;
            }

        }

        public int SjekkpunktId
        {

            get { return _SjekkpunktId; }
            set
            {
                if (_SjekkpunktId != value)
                    IsChanged = true;
                _SjekkpunktId = value;
            }

        }

        public DateTime IntruffetDato
        {

            get { return _IntruffetDato; }
            set
            {
                if (_IntruffetDato != value)
                    IsChanged = true;
                _IntruffetDato = value;
            }

        }

        public int Behandlet
        {

            get { return _Behandlet; }
            set
            {
                if (_Behandlet != value)
                    IsChanged = true;
                _Behandlet = value;
            }

        }
        /// <summary>
        /// Public setter so persistence code can clear the flag after a save.
        /// </summary>
        public bool IsChanged { get; set; }

    }
}
