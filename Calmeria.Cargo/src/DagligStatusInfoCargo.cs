/*
 * Bundles five cargos for one day: the employee's calculation schedule, the calendar, and three
 * AkkumulertUtKategoriCargo values exposed as Ferie, Fleksitid and Overtid. Each setter raises the
 * shared change flag when the new value differs from the stored one and then stores it. IsChanged
 * therefore reports whether any of the five was replaced after construction.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable]
    public class DagligStatusInfoCargo
    {
        private AnsattBeregningSkjemaCargo _skjemaCargo;
        private AnsattKalenderCargo _kalenderCargo;
        private AkkumulertUtKategoriCargo _ferieCargo;
        private AkkumulertUtKategoriCargo _fleksiCargo;
        private AkkumulertUtKategoriCargo _overtidCargo;
        /// <summary>
        /// The flag is false after either constructor, and the default constructor leaves all five
        /// cargos null.
        /// </summary>
        private bool _isChanged;

        public DagligStatusInfoCargo()
        {
        }

        /// <summary>
        /// Stores the arguments without checks and clears the change flag; fleksitidCargo lands in
        /// the field behind Fleksitid.
        /// </summary>
        public DagligStatusInfoCargo(AnsattBeregningSkjemaCargo skjemaCargo, AnsattKalenderCargo kalenderCargo, AkkumulertUtKategoriCargo ferieCargo, AkkumulertUtKategoriCargo fleksitidCargo, AkkumulertUtKategoriCargo overtidCargo)
        {
            _skjemaCargo = skjemaCargo;
            _kalenderCargo = kalenderCargo;
            _ferieCargo = ferieCargo;
            _fleksiCargo = fleksitidCargo;
            _overtidCargo = overtidCargo;
            _isChanged = false;
        }

        public AnsattBeregningSkjemaCargo Skjema
        {
            get { return _skjemaCargo; }
            set
            {
                // Unlike the other setters in this namespace, the assignment sits outside the if.
                // The effect is the same: an equal value is stored again and the flag is left as
                // it was.
                if (_skjemaCargo != value)
                    _isChanged = true;

                _skjemaCargo = value;
            }
        }

        public AnsattKalenderCargo Kalender
        {
            get { return _kalenderCargo; }
            set
            {
                if (_kalenderCargo != value)
                    _isChanged = true;

                _kalenderCargo = value;
            }
        }

        public AkkumulertUtKategoriCargo Ferie
        {
            get { return _ferieCargo; }
            set
            {
                if (_ferieCargo != value)
                    _isChanged = true;

                _ferieCargo = value;
            }
        }

        public AkkumulertUtKategoriCargo Fleksitid
        {
            get { return _fleksiCargo; }
            set
            {
                if (_fleksiCargo != value)
                    _isChanged = true;

                _fleksiCargo = value;
            }
        }

        public AkkumulertUtKategoriCargo Overtid
        {
            get { return _overtidCargo; }
            set
            {
                if (_overtidCargo != value)
                    _isChanged = true;

                _overtidCargo = value;
            }
        }

        public bool IsChanged
        {
            get
            {
                if (_isChanged == true)
                    return true;
                else
                    return false;
            }
            // Only this setter clears the flag; none of the property setters ever sets it back to
            // false.
            set { _isChanged = value; }
        }
    }
}
