using System;

using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
#pragma warning disable 1591

    /// <summary>
    /// Cargo for one year row. IsNew is true only when built by the default constructor; the
    /// loading constructor clears both flags.
    /// </summary>
    [Serializable]
    public class YearCargo : IPersistable
    {
        #region member variables

        /// <summary>
        /// Indicates modified by user.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// True if this is a new object.
        /// </summary>
        private bool _isNew;


        /// <summary>
        /// int.MinValue marks a number not yet set, since zero could be a real value.
        /// </summary>
        private int _aar_nr = int.MinValue;
        private string _aar_navn = string.Empty;

        #endregion

        /// <summary>
        /// Default ctor. Used for new objects.
        /// </summary>
        public YearCargo()
        {
            // Is new from the inside
            this._isNew = true;
        }

        /// <summary>
        /// Overloaded ctor
        /// </summary>
        public YearCargo(int aarNr, string aarNavn)
        {
            // Assigns fields directly so loading from storage does not raise IsChanged.
            this._aar_nr = aarNr;
            this._aar_navn = aarNavn;
            this._isChanged = false;
            this._isNew = false;
        }

        #region properties
        public int AarNr
        {
            get { return _aar_nr; }
            set
            {
                // The flag is set only on a real difference, and is never cleared by a setter;
                // only the IsChanged setter resets it.
                if (_aar_nr != value) _isChanged = true;
                _aar_nr = value;
            }
        }

        public string AarNavn
        {
            get { return _aar_navn; }
            set
            {
                if (_aar_navn != value) _isChanged = true;
                _aar_navn = value;
            }
        }



        /// <summary>
        /// Get/Set om modified by user.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (this._isChanged) return true;
                return false;
            }
            set { _isChanged = value; }
        }

        /// <summary>
        /// True if this is a new object.
        /// </summary>
        public bool IsNew
        {
            get { return this._isNew; }
            set { _isNew = value; }
        }


        #endregion
    }
#pragma warning restore 1591
}
