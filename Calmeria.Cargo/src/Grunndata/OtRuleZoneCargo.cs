/*
 * Holds one overtime zone row: a day type id, start and end times, a day number and two category
 * numbers, with the shared compare-then-flag change tracking. Both constructors first fill
 * defaults. The full constructor then overwrites every field except the end time, which keeps its
 * default until the TilKlokke setter is used. Copy rebuilds the object through the full
 * constructor and then carries the end time over, so a copy starts with IsChanged false even when
 * the source was edited.
 */
namespace Calmeria.Cargo.Grunndata
{
    using System;

    using Calmeria.Cargo.Felles;
    using SupportLibrary.SupportLib;

    /// <summary>
    /// Cargo wrapper for the OT_Regel_Soner table.
    /// </summary>
    [Serializable()]
    public class OtRuleZoneCargo : IPersistable, ICloneable
    {
        /// <summary>
        /// Readonly and set only in constructors; IsNew tests it against -1.
        /// </summary>
        private readonly long _ot_regel_soner_id;
        private long _ot_dagtype_id;
        private DateTime _fra_klokke;
        private DateTime _til_klokke;
        private int _dag_nr;
        private int _ber_tids_type_nr;
        private int _kategori_nr;
        private bool _isChanged;

        /// <summary>
        /// ICloneable entry point; gives the same result as Copy, typed as object.
        /// </summary>
        public object Clone()
        {
            return this.Copy();
        }

        public OtRuleZoneCargo Copy()
        {
            // The full constructor takes no end time and would leave the default, so the next line
            // restores the source's value through the private field.
            OtRuleZoneCargo copy = new OtRuleZoneCargo(this.OtRegelSonerId, this.OtDagtypeId, this.FraKlokke, this.BerTidsTypeNr, this.KategoriNr, this.DagNr);
            copy._til_klokke = this._til_klokke;
            // The change flag is not carried over, so the copy reports IsChanged false.
            return copy;
        }

        public OtRuleZoneCargo()
        {
            // Not the final value: the constructor ends by setting -1.
            _ot_regel_soner_id = long.MinValue;
            _ot_dagtype_id = long.MinValue;
            _fra_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _til_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            // The end time is the same base value advanced by INT_LAST_HOUR hours,
            // INT_LAST_MINUTE_HOUR minutes and INT_LAST_SECOND_MINUTE seconds, applied in three
            // steps.
            _til_klokke = _til_klokke.AddHours(PublicConstants.INT_LAST_HOUR);
            _til_klokke = _til_klokke.AddMinutes(PublicConstants.INT_LAST_MINUTE_HOUR);
            _til_klokke = _til_klokke.AddSeconds(PublicConstants.INT_LAST_SECOND_MINUTE);
            // The day number defaults to 1, while both category numbers stay int.MinValue until
            // they are set.
            _dag_nr = 1;
            _ber_tids_type_nr = int.MinValue;
            _kategori_nr = int.MinValue;
            _isChanged = false;
            // The last assignment to a readonly field in a constructor wins, so a default-built
            // object reports IsNew true.
            _ot_regel_soner_id = -1;
        }

        public OtRuleZoneCargo(long ot_regel_soner_id, long ot_dagtype_id, DateTime fra_klokke, int ber_tids_type_nr, int kategori_nr, int day_nr)
        {
            // Fills the same defaults first, so the end time, which has no parameter, gets a
            // defined value.
            _ot_regel_soner_id = long.MinValue;
            _ot_dagtype_id = long.MinValue;
            _fra_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _til_klokke = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _til_klokke = _til_klokke.AddHours(PublicConstants.INT_LAST_HOUR);
            _til_klokke = _til_klokke.AddMinutes(PublicConstants.INT_LAST_MINUTE_HOUR);
            _til_klokke = _til_klokke.AddSeconds(PublicConstants.INT_LAST_SECOND_MINUTE);
            _dag_nr = 1;
            _ber_tids_type_nr = int.MinValue;
            _kategori_nr = int.MinValue;

            // The parameters overwrite the defaults; note that day_nr comes last in the parameter
            // list but fills the day number. Passing id -1 gives IsNew true.
            _ot_regel_soner_id = ot_regel_soner_id;
            _ot_dagtype_id = ot_dagtype_id;
            _dag_nr = day_nr;
            _fra_klokke = fra_klokke;
            _ber_tids_type_nr = ber_tids_type_nr;
            _kategori_nr = kategori_nr;
            _isChanged = false;
        }

        public long OtRegelSonerId
        {
            get { return (_ot_regel_soner_id); }
        }

        public long OtDagtypeId
        {
            get { return (_ot_dagtype_id); }
            set
            {
                if (_ot_dagtype_id != value)
                {
                    _isChanged = true;
                }

                _ot_dagtype_id = value;
            }
        }

        public DateTime FraKlokke
        {
            get { return (_fra_klokke); }
            set
            {
                // DateTime inequality compares ticks only, so two values that differ only in Kind
                // do not raise the flag.
                if (_fra_klokke != value)
                {
                    _isChanged = true;
                }

                _fra_klokke = value;
            }
        }

        public int DagNr
        {
            get { return (_dag_nr); }
            set
            {
                if (_dag_nr != value)
                {
                    _isChanged = true;
                }

                _dag_nr = value;
            }
        }

        public DateTime TilKlokke
        {
            get { return (_til_klokke); }
            set
            {
                if (_til_klokke != value)
                {
                    _isChanged = true;
                }

                _til_klokke = value;
            }
        }

        public int BerTidsTypeNr
        {
            get { return (_ber_tids_type_nr); }
            set
            {
                if (_ber_tids_type_nr != value)
                {
                    _isChanged = true;
                }

                _ber_tids_type_nr = value;
            }
        }

        public int KategoriNr
        {
            get { return (_kategori_nr); }
            set
            {
                if (_kategori_nr != value)
                {
                    _isChanged = true;
                }

                _kategori_nr = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            // Only an id of exactly -1 counts as new; a copy of a new object is new too, because
            // Copy passes the id on.
            get { return _ot_regel_soner_id == -1; }
        }
    }
}
