/*
 * Serializable record linking a setup id, a category number and a sort position, with a change
 * flag raised whenever a setter assigns a different value.
 */
using System;
using System.Xml.Serialization;

namespace Calmeria.Cargo
{
    [Serializable]
    public class KategoriOppsettCargo
	{
		/// <summary>
		/// All three integers default to -1, so a value left unset by the parameterless constructor
		/// can be told apart from 0.
		/// </summary>
		private int _oppsettId = -1;
		private int _kategoriNr = -1;
		private int _sortering = -1;
		private bool _isChanged;

		public KategoriOppsettCargo()
		{
		}

		public KategoriOppsettCargo(int oppsettId, int kategoriNr, int sortering)
		{
			this._oppsettId = oppsettId;
			this._kategoriNr = kategoriNr;
			this._sortering = sortering;
			this._isChanged = false;
		}

		public int OppsettId
		{
			get { return _oppsettId; }
			set 
            {
                // Comparing before assigning keeps IsChanged false when the same value is set
                // again; KategoriNr and Sortering do the same.
                if (_oppsettId != value)
                {
                    _isChanged = true;
                }
                _oppsettId = value;
            }
		}

		public int KategoriNr
		{
			get { return _kategoriNr; }
			set
			{
                if (_kategoriNr != value)
                {
                    _isChanged = true;
                }
                _kategoriNr = value;
            }
		}

		public int Sortering
		{
			get { return _sortering; }
			set
			{
                if (_sortering != value)
                {
                    _isChanged = true;
                }
                _sortering = value;
            }
		}

		public bool IsChanged
		{
			get { return _isChanged; }
			// Plain setter, so callers can reset the flag without changing any values.
			set { _isChanged = value; }
		}
	}
}
