/*
 * Holds one sum category row linking a main number and a category number with two integer values,
 * and tracks edits with a flag that each setter raises only when the value differs.
 */
using System;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable()]
    public class SumKategoriCargo : IPersistable
    {
        private bool _isChanged;
        /// <summary>
        /// All four numbers start at int.MinValue until a constructor or setter assigns them.
        /// </summary>
        private int _hoved_nr        = int.MinValue;
        private int _kategori_nr     = int.MinValue;
        private int _trekk           = int.MinValue;
        private int _brukt_tid       = int.MinValue;


        public SumKategoriCargo() { }


        public SumKategoriCargo(int hoved_nr, int kategori_nr, int trekk, int brukt_tid)
        {
            _hoved_nr               = hoved_nr;
            _kategori_nr            = kategori_nr;
            _trekk                  = trekk;
            _brukt_tid              = brukt_tid;
            // Values loaded through this constructor start unedited.
            _isChanged = false;
        }

        public int HovedNr
        {
            get { return _hoved_nr; }
            set
            {
                if (_hoved_nr != value)
                    _isChanged = true;

                _hoved_nr = value;
            }
        }

        public int KategoriNr
        {
            get { return _kategori_nr; }
            set
            {
                if (_kategori_nr != value)
                    _isChanged = true;

                _kategori_nr = value;
            }
        }

        public int Trekk
        {
            get { return _trekk; }
            set
            {
                if (_trekk != value)
                    _isChanged = true;

                _trekk = value;
            }
        }

        public int BruktTid
        {
            get { return _brukt_tid; }
            set
            {
                if (_brukt_tid != value)
                    _isChanged = true;

                _brukt_tid = value;
            }
        }


        /// <summary>
        /// Set the value of _IsChanged
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                    return true;
                return false;
            }

            // Setting false clears edits from all four setters at once.
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            // New is tied to the category number being -1, not to int.MinValue, so a parameterless
            // instance reports IsNew false until KategoriNr is set to -1; passing -1 to the
            // constructor gives a new row.
            get { return (_kategori_nr == -1); }
        }

    }
}
