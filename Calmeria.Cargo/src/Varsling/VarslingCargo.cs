/*
 * Holds one alert with a name, a category number and a result text, and tracks edits. Setters
 * always store the value but mark the object changed only when it differs; the full constructor
 * starts unchanged.
 */
using System;

using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Varsling
{
    [Serializable]
	public class VarslingCargo
    {
        /// <summary>
        /// Navn stays null and Resultat stays "" from its field initializer.
        /// </summary>
        public VarslingCargo()
        {
        }

        public VarslingCargo(String navn, Int32 kategoriNr, string resultat)
        {
            _navn = navn;
            _kategoriNr = kategoriNr;
            _resultat = resultat;
            _isChanged = false;
        }

        #region Public Properties

        public String Navn
        {
            get { return _navn; }
            set 
            {
                // Nothing here resets the flag; only the IsChanged setter clears it.
                if (_navn != value)
                    _isChanged = true;

                _navn = value; 
            }
        }

        public Int32 KategoriNr
        {
            get { return _kategoriNr; }
            set 
            {
                if (_kategoriNr != value)
                    _isChanged = true;

                _kategoriNr = value; 
            }
        }

        public string Resultat
        {
            get { return _resultat; }
            set
            {
                if (_resultat != value)
                    _isChanged = true;

                _resultat = value;
            }
        }


        public bool IsChanged
        {
            get 
            {
                return _isChanged ? true : false;
            }
            set { _isChanged = value; }
        }

        #endregion

        #region Private Fields

        private String _navn;
        private Int32 _kategoriNr;
        private bool _isChanged;
        /// <summary>
        /// Starts as "" so Resultat is non-null after the parameterless constructor.
        /// </summary>
        private string _resultat = "";

        #endregion
    }
}
