/*
 * Maps a sick-leave checkpoint id and an absence code number to a day count, as a serializable
 * pair of keys with one value. It keeps no change or new flags, so nothing here tells a caller
 * whether an instance was edited.
 */
using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Relasjonscargo mellom SykefravaerSjekkpunkt og Fravarskode
    /// </summary>
    [Serializable]
    public class SykeFravaerkodeSjekkpunktCargo
    {
        #region Private Variables

        private int _sjekkpunktId;
        private int _fravaerskodeNr;
        private int _antallDager;

        #endregion //Private Variables

        #region Constructors

        /// <summary>
        /// Leaves all three values at 0.
        /// </summary>
        public SykeFravaerkodeSjekkpunktCargo() { }

        /// <summary>
        /// Takes the values as given, with no range check on the day count.
        /// </summary>
        public SykeFravaerkodeSjekkpunktCargo(int sjekkpunktId, int fravaerskodeNr, int antallDager)
        {
            _sjekkpunktId = sjekkpunktId;
            _fravaerskodeNr = fravaerskodeNr;
            _antallDager = antallDager;
        }

        #endregion //Constructors

        #region IPersisitance Contract Properties

        /// <summary>Id for sjekkpunktet</summary>
        public int SjekkpunktId
        {
            get { return _sjekkpunktId; }
            set
            {
                // An equal value just returns; in this setter and the two below, setting has no
                // effect beyond the assignment.
                if (_sjekkpunktId == value) { return; }

                _sjekkpunktId = value;
            }
        }

        /// <summary>Fravarskodenr</summary>
        public int FravaerskodeNr
        {
            get { return _fravaerskodeNr; }
            set
            {
                if (_fravaerskodeNr == value) { return; }

                _fravaerskodeNr = value;
            }
        }

        /// <summary>Antallet dager som mappes</summary>
        public int AntallDager
        {
            get { return _antallDager; }
            set
            {
                if (_antallDager == value) { return; }

                _antallDager = value;
            }
        }
        #endregion
    }
}
