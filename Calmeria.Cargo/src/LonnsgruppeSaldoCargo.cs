/*
 * Holds one category's balance: its name, number and VisningsModus, plus results in days and in
 * hours, kept as strings. Three constructors fill different subsets of these fields and leave the
 * rest at their defaults. Every setter sets the change flag only when the new value differs from
 * the stored one.
 */
using System;
using SupportLibrary;
 
namespace Calmeria.Cargo
{
    [Serializable]
    public class LonnsgruppeSaldoCargo
    {
        private string _kategori_navn;
        private VisningsModusEnum _visningsmodus;
        /// <summary>
        /// The number stays Int32.MinValue unless a constructor or setter supplies one. The
        /// results-only constructor also leaves the name null and VisningsModus at the enum's
        /// default value.
        /// </summary>
        private int _kategori_nr = Int32.MinValue;
        /// <summary>
        /// Results default to the string "0", so the category-only constructor yields "0" days and
        /// "0" hours rather than null.
        /// </summary>
        private string _resultat_timer = "0";
        private string _resultat_dager = "0";
        private bool _isChanged;
        

        public LonnsgruppeSaldoCargo() { }

        public LonnsgruppeSaldoCargo(string resultatdager, string resultattimer)
        {
            _resultat_dager = resultatdager;
            _resultat_timer = resultattimer;
            _isChanged = false;
        }

        public LonnsgruppeSaldoCargo(string navn, int kategorinr, VisningsModusEnum visningsmodus)
        {
            _kategori_navn = navn;
            _visningsmodus = visningsmodus;
            _kategori_nr = kategorinr;
            _isChanged = false;
        }

        public LonnsgruppeSaldoCargo(string navn, int kategorinr, string resultatdager, string resultattimer, VisningsModusEnum visningsmodus)
        {
            _resultat_dager = resultatdager;
            _resultat_timer = resultattimer;
            _kategori_navn = navn;
            _visningsmodus = visningsmodus;
            _kategori_nr = kategorinr;
            _isChanged = false;
        }

        public string ResultatDager
        {
            get { return _resultat_dager; }
            set
            {
                // Strings are compared by exact text, so replacing "0" with "0.0" counts as a
                // change even though the number is the same.
                if (value != _resultat_dager)
                {
                    _resultat_dager = value;
                    _isChanged = true;
                }
            }
        }

        public string ResultatTimer
        {
            get { return _resultat_timer; }
            set
            {
                if (value != _resultat_timer)
                {
                    _resultat_timer = value;
                    _isChanged = true;
                }
            }
        }

        public string KategoriNavn
        {
            get { return _kategori_navn; }
            set
            {
                if (value != _kategori_navn)
                {
                    _kategori_navn = value;
                    _isChanged = true;
                }
            }
        }

        public int KategoriNr
        {
            get { return _kategori_nr; }
            set
            {
                if (value != _kategori_nr)
                {
                    _kategori_nr = value;
                    _isChanged = true;
                }
            }
        }

        public VisningsModusEnum VisningsModus
        {
            get { return _visningsmodus; }
            set
            {
                if (value != _visningsmodus)
                {
                    _visningsmodus = value;
                    _isChanged = true;
                }
            }
        }

        #region Properties and Methods
        /// <summary>
        /// The constructors set the flag to false explicitly, while the default constructor relies
        /// on the field's default of false.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                    return true;
                else
                    return false;
            }
            set { _isChanged = value; }
        }
        #endregion
    }
}
