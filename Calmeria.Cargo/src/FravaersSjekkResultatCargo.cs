/*
 * Holds the outcome of one absence check for an employee: the employee number and name, the
 * absence code, the absence start date, an error text, when the check failed and whether the
 * result was handled. Each setter sets IsChanged only when the new value differs from the stored
 * one. The full constructor assigns the fields directly and leaves the flag false.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Summary description for FravaersSjekkResultatCargo.
    /// </summary>
    [Serializable]
    public class FravaersSjekkResultatCargo
    {
        private long _ansattNr;
        /// <summary>
        /// Defaults for the parameterless constructor are int.MinValue for the code, the
        /// PublicConstants date for both dates, and null for the two strings, which have no
        /// initializer.
        /// </summary>
        private int _fravaersKodeNr = int.MinValue;
        private DateTime _fravaerFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _ansattNavn;
        private string _feilTekst;
        private DateTime _feiletDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private bool _behandlet;


        public FravaersSjekkResultatCargo()
        {
        }

        public FravaersSjekkResultatCargo(long ansattNr, int fravaersKodeNr, DateTime fravaerFraDato, string ansattNavn, string feilTekst, DateTime feiletDato, bool behandlet)
        {
            _ansattNr = ansattNr;
            _fravaersKodeNr = fravaersKodeNr;
            _fravaerFraDato = fravaerFraDato;
            _ansattNavn = ansattNavn;
            _feilTekst = feilTekst;
            _feiletDato = feiletDato;
            _behandlet = behandlet;
            // The fields above are set directly, bypassing the setters, so nothing has raised the
            // flag; this line states the unchanged starting state explicitly.
            IsChanged = false;
        }

        public long AnsattNr
        {
            get { return (_ansattNr); }
            set
            {
                if (_ansattNr != value)
                    IsChanged = true;
                
                _ansattNr = value;
            }
        }

        public int FravaersKodeNr
        {
            get { return (_fravaersKodeNr); }
            set
            {
                if (_fravaersKodeNr != value)
                    IsChanged = true;

                _fravaersKodeNr = value;
            }
        }

        public DateTime FravaerFraDato
        {
            get { return (_fravaerFraDato); }
            set
            {
                if (_fravaerFraDato != value)
                    IsChanged = true;
                
                _fravaerFraDato = value;
            }
        }

        public string AnsattNavn
        {
            get { return (_ansattNavn); }
            set
            {
                // String != compares content, so replacing a null name with any string flags a
                // change, while assigning the same text again does not.
                if (_ansattNavn != value)
                    IsChanged = true;

                _ansattNavn = value;
            }
        }

        public string FeilTekst
        {
            get { return (_feilTekst); }
            set
            {
                if (_feilTekst != value)
                    IsChanged = true;

                _feilTekst = value;
            }
        }

        public DateTime FeiletDato
        {
            get { return (_feiletDato); }
            set
            {
                if (_feiletDato != value)
                    IsChanged = true;

                _feiletDato = value;
            }
        }

        public bool Behandlet
        {
            get { return (_behandlet); }
            set
            {
                if (_behandlet != value)
                    IsChanged = true;
                
                _behandlet = value;
            }
        }
        /// <summary>
        /// Only the setters above set this to true; a caller must clear it itself.
        /// </summary>
        public bool IsChanged { get; set; }
    }
}
