/*
 * Holds one break rule: a number, a name, four DateTime limits and several integer codes, with
 * per-field change tracking. Each setter raises IsChanged only when the new value differs. IsNew
 * is derived from the rule number rather than stored. Value and DisplayText expose the number and
 * name for display lists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class BreakRestrictionsCargo : IPersistable, IDisplayItem
    {
        /// <summary>
        /// Starts at int.MinValue, which IsNew reads as new; assigning any other number makes IsNew
        /// false.
        /// </summary>
        private int _pause_regel_nr = int.MinValue;
        private string _pause_regel_navn = string.Empty;
        /// <summary>
        /// The four DateTime fields start at the result of
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID, not DateTime.MinValue. Code testing for
        /// the starting value must compare with that call's result.
        /// </summary>
        private DateTime _pause_lengde = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _minimum_pause = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _maksimum_pause = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _minimum_for_pause = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _pause_fravkode = int.MinValue;
        private int _trekk_kategori_ulovlig = int.MinValue;
        /// <summary>
        /// These three integer fields start at 0, unlike the two int.MinValue codes above them.
        /// </summary>
        private int _trekk_maks;
        private int _behold_pausefleks_ved_ot;
        private int _fast_pause;
        private bool _isChanged;

        public BreakRestrictionsCargo()
        {
        }

        /// <summary>
        /// Sets every field from its argument and clears IsChanged. Passing int.MinValue as
        /// pause_regel_nr still leaves IsNew true.
        /// </summary>
        public BreakRestrictionsCargo(int pause_regel_nr, string pause_regel_navn, DateTime pause_lengde, DateTime minimum_pause, DateTime maksimum_pause, DateTime minimum_for_pause, int pause_fravkode, int trekk_kategori_ulovlig, int trekk_maks, int behold_pausefleks_ved_ot, int fast_pause)
        {
            _pause_regel_nr = pause_regel_nr;
            _pause_regel_navn = pause_regel_navn;
            _pause_lengde = pause_lengde;
            _minimum_pause = minimum_pause;
            _maksimum_pause = maksimum_pause;
            _minimum_for_pause = minimum_for_pause;
            _pause_fravkode = pause_fravkode;
            _trekk_kategori_ulovlig = trekk_kategori_ulovlig;
            _trekk_maks = trekk_maks;
            _behold_pausefleks_ved_ot = behold_pausefleks_ved_ot;
            _fast_pause = fast_pause;
            _isChanged = false;
        }

        public int PauseRegelNr
        {
            get { return _pause_regel_nr; }
            set
            {
                if (_pause_regel_nr != value)
                {
                    _isChanged = true;
                }
                _pause_regel_nr = value;
            }
        }

        
        /// <summary>
        /// The validator requires 1 to 80 characters, so the empty string a default-built instance
        /// holds fails validation until a name is set.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType=typeof(WinTid), MessageTemplateResourceName="Validation_FieldMustBeBetween")]
        public string PauseRegelNavn
        {
            get { return _pause_regel_navn; }
            set
            {
                if (_pause_regel_navn != value)
                {
                    _isChanged = true;
                }
                _pause_regel_navn = value;
            }
        }

        public DateTime PauseLengde
        {
            get { return _pause_lengde; }
            set
            {
                if (_pause_lengde != value)
                {
                    _isChanged = true;
                }
                _pause_lengde = value;
            }
        }

        public DateTime MinimumPause
        {
            get { return _minimum_pause; }
            set
            {
                if (_minimum_pause != value)
                {
                    _isChanged = true;
                }
                _minimum_pause = value;
            }
        }

        public DateTime MaksimumPause
        {
            get { return _maksimum_pause; }
            set
            {
                if (_maksimum_pause != value)
                {
                    _isChanged = true;
                }
                _maksimum_pause = value;
            }
        }

        public DateTime MinimumForPause
        {
            get { return _minimum_for_pause; }
            set
            {
                if (_minimum_for_pause != value)
                {
                    _isChanged = true;
                }
                _minimum_for_pause = value;
            }
        }

        public int PauseFravkode
        {
            get { return _pause_fravkode; }
            set
            {
                if (_pause_fravkode != value)
                {
                    _isChanged = true;
                }
                _pause_fravkode = value;
            }
        }

        public int TrekkKategoriUlovlig
        {
            get { return _trekk_kategori_ulovlig; }
            set
            {
                if (_trekk_kategori_ulovlig != value)
                {
                    _isChanged = true;
                }
                _trekk_kategori_ulovlig = value;
            }
        }

        public int TrekkMaks
        {
            get { return _trekk_maks; }
            set
            {
                if (_trekk_maks != value)
                {
                    _isChanged = true;
                }
                _trekk_maks = value;
            }
        }

        public int BeholdPauseFleksVedOt
        {
            get { return _behold_pausefleks_ved_ot; }
            set
            {
                if (_behold_pausefleks_ved_ot != value)
                {
                    _isChanged = true;
                }
                _behold_pausefleks_ved_ot = value;
            }
        }

        public int FastPause
        {
            get { return _fast_pause; }
            set
            {
                if (_fast_pause != value)
                {
                    _isChanged = true;
                }
                _fast_pause = value;
            }
        }

        /// <summary>
        /// Returns the flag as is. The setter lets a caller clear it; apart from that, only the
        /// full constructor clears it.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged)
                {
                    return true;
                }
                return false;
            }
            set { _isChanged = value; }
        }

        /// <summary>
        /// Read-only and derived: true only while the number is int.MinValue. The default
        /// constructor therefore gives true, and the full constructor gives true only when passed
        /// int.MinValue.
        /// </summary>
        public bool IsNew
        {
            get { return _pause_regel_nr == int.MinValue; }
        }

        /// <summary>
        /// Value and DisplayText are read-only views of the number and name and never raise
        /// IsChanged.
        /// </summary>
        public int Value
        {
            get { return _pause_regel_nr; }
        }

        public string DisplayText
        {
            get { return _pause_regel_navn; }
        }
    }
}
