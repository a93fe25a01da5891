/*
 * Serializable record tying a setup id, a column number and a category number together, with a
 * change flag that each setter raises only when the new value differs from the stored one.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class ResultatRapportOppsettKategorierCargo
    {
        private bool _isChanged;
        /// <summary>
        /// The -1 defaults mark values not set when the parameterless constructor is used.
        /// </summary>
        private int _oppsettId = -1;
        private int _kolonneNr = -1;
        private int _kategoriNr = -1;

		public ResultatRapportOppsettKategorierCargo()
		{
		}

		/// <summary>
		/// Parameter order is setup, column, category; all three are int, so swapped arguments
		/// compile without warning. IsChanged starts false.
		/// </summary>
		public ResultatRapportOppsettKategorierCargo(int oppsettId, int kolonneNr, int kategoriNr)
        {
			this._oppsettId = oppsettId;
			this._kolonneNr = kolonneNr;
			this._kategoriNr = kategoriNr;
			this._isChanged = false;
        }

        public int OppsettId
        {
            get { return _oppsettId; }
            set { 
                // Comparing before assigning keeps IsChanged false when an equal value is set, for
                // example setting OppsettId to 3 when it is already 3.
                if(_oppsettId != value)
                {
                    _isChanged = true;
                }
                _oppsettId = value; 
            }
        }

        public int KategoriNr
        {
            get { return _kategoriNr; }
            set { 
                if(_kategoriNr != value)
                {
                    _isChanged = true;
                }
                _kategoriNr = value; 
            }
        }

        public int KolonneNr
        {
            get { return _kolonneNr; }
            set { 
                if(_kolonneNr != value)
                {
                    _isChanged = true;
                }
                _kolonneNr = value; 
            }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            // Callers can reset the flag here; doing so does not restore any values.
            set { _isChanged = value; }
        }
    }
}
