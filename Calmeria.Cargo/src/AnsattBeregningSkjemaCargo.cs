/*
 * Serializable record pairing an employee and a date with two calculation-schema objects, each
 * with its own corrected flag. Every setter compares the new value with the stored one and sets
 * IsChanged to true only when they differ. None of them clears it, so the flag stays true until
 * something outside sets it back to false.
 */
using System;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    #region Help class

    [Serializable]
    public class AnsattBeregningSkjemaCargo
    {
        public AnsattBeregningSkjemaCargo()
        {
        }

        /// <summary>
        /// Writes the backing fields rather than the properties, so no setter can raise IsChanged,
        /// and then sets the flag to false.
        /// </summary>
        public AnsattBeregningSkjemaCargo(long ansattNr, DateTime dato, BeregningsskjemaCargo mskjemaCargo, bool mskjemaKorrigert,
            BeregningsskjemaCargo pskjemaCargo, bool pskjemaKorrigert)
        {
            _ansattNr = ansattNr;
            _dato = dato;
            _mskjemaCargo = mskjemaCargo;
            _mskjemaKorrigert = mskjemaKorrigert;
            _pskjemaCargo = pskjemaCargo;
            _pskjemaKorrigert = pskjemaKorrigert;
            IsChanged = false;
        }

        public long AnsattNr
        {
            get { return _ansattNr; }
            set
            {
                if (_ansattNr != value)
                    IsChanged = true;

                _ansattNr = value;
            }
        }

        public BeregningsskjemaCargo PSkjemaCargo
        {
            get { return _pskjemaCargo; }
            set
            {
                // The comparison uses whatever != BeregningsskjemaCargo provides. With plain
                // reference equality, assigning another instance with equal content marks the
                // record changed, while editing the held instance in place does not.
                if (_pskjemaCargo != value)
                    IsChanged = true;

                _pskjemaCargo = value;
            }
        }

        public bool MSkjemaKorrigert
        {
            get { return _mskjemaKorrigert; }
            set
            {
                if (_mskjemaKorrigert != value)
                    IsChanged = true;

                _mskjemaKorrigert = value;
            }
        }

        public bool PSkjemaKorrigert
        {
            get { return _pskjemaKorrigert; }
            set
            {
                if (_pskjemaKorrigert != value)
                    IsChanged = true;

                _pskjemaKorrigert = value;
            }
        }

        public BeregningsskjemaCargo MSkjemaCargo
        {
            get { return _mskjemaCargo; }
            set
            {
                if (_mskjemaCargo != value)
                    IsChanged = true;

                _mskjemaCargo = value;
            }
        }

        public DateTime Dato
        {
            get { return _dato; }
            set
            {
                if (_dato != value)
                    IsChanged = true;

                _dato = value;
            }
        }

        // to determine if modified
        public bool IsChanged { get; set; }

        private bool _mskjemaKorrigert;
        private bool _pskjemaKorrigert;
        private BeregningsskjemaCargo _mskjemaCargo;
        private BeregningsskjemaCargo _pskjemaCargo;
        /// <summary>
        /// Defaults: -1 for the employee number and the shared minimum-date constant for the date.
        /// Both corrected flags start false.
        /// </summary>
        private long _ansattNr = -1;
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    }
    #endregion 
}
