using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Inneholder en resultatkategori som skal vises
    /// </summary>
    [Serializable]
    public class ResultatKategoriCargo
    {
        #region Datamembers

        private int _kategori_nr = int.MinValue;
        private string _kategori;
        private int _visningsModus;
        private bool _kategoriVis;
        private bool _isChanged;

        #endregion

        /// <summary>
        /// Empty constructor needed by Properly.NET
        /// </summary>
        public ResultatKategoriCargo()
        {
        }

        /// <summary>
        /// 1 Parameterized constructor
        /// </summary>
        /// <param name="kategoriNr"></param>
        /// <param name="kategori"></param>
        /// <param name="visningsModus"></param>
        /// <param name="kategoriVis"></param>
        public ResultatKategoriCargo(int kategoriNr, string kategori, int visningsModus, bool kategoriVis)
        {
            // Fields are assigned directly so construction leaves IsChanged false.
            this._kategori = kategori;
            this._kategori_nr = kategoriNr;
            this._visningsModus = visningsModus;
            this._kategoriVis = kategoriVis;

            this._isChanged = false;
        }

        #region Properties

        /// <summary>
        /// Kategori nr som skal vises
        /// </summary>
        public int KategoriNr
        {
            get => _kategori_nr;
            set
            {
                if (value == _kategori_nr)
                    return;
                _kategori_nr = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Indikerer om resultatkategori er lesbar (ikke i endringsmodus)
        /// </summary>
        public bool KategoriVis
        {
            get => _kategoriVis;
            set
            {
                // Assigns unconditionally but raises IsChanged only when the value actually
                // differs.
                if (_kategoriVis != value)
                {
                    _isChanged = true;
                }

                _kategoriVis = value;
            }
        }

        /// <summary>
        /// Kategorinavn som skal vises
        /// </summary>
        public string Kategori
        {
            get => _kategori;
            set
            {
                if (value == _kategori)
                    return;
                _kategori = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Visningsmodus for kategori
        /// </summary>
        public int VisningsModus
        {
            get => _visningsModus;
            set
            {
                if (value == _visningsModus)
                    return;
                _visningsModus = value;
                _isChanged = true;
            }
        }

        /// <summary>
        /// Indikerer om resultatet er changed by callee
        /// </summary>
        public bool IsChanged
        {
            // Public setter lets the caller clear the flag once the change has been handled.
            get => _isChanged ? true : false;
            set => _isChanged = value;
        }

        #endregion
    }
}
