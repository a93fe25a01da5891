/*
 * Serializable record of three integers (a setup id, a category number and a category type) that
 * tracks whether any of them has changed since construction or since IsChanged was last reset.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class FravaerOppsettKategorierCargo
    {
        private int _kategoriType;
        private bool _isChanged;
        /// <summary>
        /// The -1 defaults mark ids not yet assigned when the parameterless constructor is used,
        /// while _kategoriType starts at 0.
        /// </summary>
        private int _oppsettId = -1;
        private int _kategoriNr = -1;

		public FravaerOppsettKategorierCargo()
		{
		}

		public FravaerOppsettKategorierCargo(int oppsettId, int kategoriNr, int kategoriType)
        {
			this._oppsettId = oppsettId;
			this._kategoriNr = kategoriNr;
			this._kategoriType = kategoriType;
			this._isChanged = false;
        }

        public int OppsettId
        {
            get { return _oppsettId; }
            // Raises the flag only when the new value differs, so assigning the same value leaves
            // IsChanged untouched; the other two setters follow the same rule.
            set { 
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

        public int KategoriType
        {
            get { return _kategoriType; }
            set { 
                if(_kategoriType != value)
                {
                    _isChanged = true;
                }
                _kategoriType = value; 
            }
        }

        /// <summary>
        /// Settable so callers can clear the flag; setting it to false does not undo any values.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }
    }
}
