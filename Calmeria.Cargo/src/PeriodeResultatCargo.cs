/*
 * Holds one period's result summary: start and end dates, six sums kept as strings, and the
 * detailed ResultatPeriodeListe. The full constructor copies every argument and clears the change
 * flag. Each setter then raises that flag only when the new value differs, so IsChanged reports
 * edits made after construction.
 */
using System;
using Calmeria.Cargo.Resultat;
using SupportLibrary;
 
namespace Calmeria.Cargo
{
    [Serializable]
    public class PeriodeResultatCargo
    {
        /// <summary>
        /// Both period dates start at the support library's WinTid minimum. Neither the constructor
        /// nor the setters check that PeriodeFraDato is not after PeriodeTilDato.
        /// </summary>
        private DateTime _periodefradato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _periodetildato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The sums are null after the default constructor, not "0" as in LonnsgruppeSaldoCargo, so
        /// callers that format or parse them must allow null.
        /// </summary>
        private string _flekssum;
        private string _normaltidsum;
        private string _overtidsum;
        private string _ikkeotsum;
        private string _fravaersum;
        private string _skoftsum;
        /// <summary>
        /// Null after the default constructor; only the full constructor or the Liste setter
        /// provides a list.
        /// </summary>
        private ResultatPeriodeListe _liste;
        private bool _isChanged;


        public PeriodeResultatCargo() { }

        /// <summary>
        /// Takes the sums in the order fleks, normaltid, overtid, ikkeot, fravaer, skoft. Because
        /// all six are strings, two swapped arguments still compile and go unnoticed.
        /// </summary>
        public PeriodeResultatCargo(DateTime fradato, DateTime tildato, string flekssum, string normaltidsum, string overtidsum, string ikkeotsum, string fravaersum, string skoftsum, ResultatPeriodeListe liste)
        {
            _periodefradato = fradato;
            _periodetildato = tildato;
            _flekssum = flekssum;
            _normaltidsum = normaltidsum;
            _overtidsum = overtidsum;
            _ikkeotsum = ikkeotsum;
            _fravaersum = fravaersum;
            _skoftsum = skoftsum;
            _liste = liste;
            _isChanged = false;
        }

        #region Properties and Methods

        public DateTime PeriodeFraDato
        {
            get { return _periodefradato; }
            set
            {
                if (value != _periodefradato)
                {
                    _periodefradato = value;
                    _isChanged = true;
                }
            }
        }

        public DateTime PeriodeTilDato
        {
            get { return _periodetildato; }
            set
            {
                if (value != _periodetildato)
                {
                    _periodetildato = value;
                    _isChanged = true;
                }
            }

        }
        public ResultatPeriodeListe Liste
        {
            get { return _liste; }
            set
            {
                // Changes made to entries inside the current list do not go through this setter,
                // so they never set IsChanged.
                if (value != _liste)
                {
                    _liste = value;
                    _isChanged = true;
                }
            }
        }

        public string FleksSum
        {
            get { return _flekssum; }
            set
            {
                // The comparison is by string value, so replacing null with an empty string counts
                // as a change.
                if (value != _flekssum)
                {
                    _flekssum = value;
                    _isChanged = true;
                }
            }
        }

        public string NormaltidSum
        {
            get { return _normaltidsum; }
            set
            {
                if (value != _normaltidsum)
                {
                    _normaltidsum = value;
                    _isChanged = true;
                }
            }
        }

        public string OvertidSum
        {
            get { return _overtidsum; }
            set
            {
                if (value != _overtidsum)
                {
                    _overtidsum = value;
                    _isChanged = true;
                }
            }
        }

        public string IkkeOtSum
        {
            get { return _ikkeotsum; }
            set
            {
                if (value != _ikkeotsum)
                {
                    _ikkeotsum = value;
                    _isChanged = true;
                }
            }
        }

        public string FravaerSum
        {
            get { return _fravaersum; }
            set
            {
                if (value != _fravaersum)
                {
                    _fravaersum = value;
                    _isChanged = true;
                }
            }
        }

        public string SkoftSum
        {
            get { return _skoftsum; }
            set
            {
                if (value != _skoftsum)
                {
                    _skoftsum = value;
                    _isChanged = true;
                }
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
            // Setting false is the only way to clear the flag once any setter has raised it.
            set { _isChanged = value; }
        }
        #endregion
    }
}
