/*
 * Holds period summary figures for display: period dates, six sum strings, a daily result list and
 * absence names, with change tracking. Setters for the dates and sums raise IsChanged only when
 * the value differs, and the lists never touch it. The flag stays set until a caller assigns
 * IsChanged false.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
    public class SummaryResultsViewCargo
    {
        public SummaryResultsViewCargo()
		{
		}
		
        /// <summary>
        /// Writes the backing fields directly and then clears _isChanged, so a freshly built
        /// instance reports no changes even though every value was supplied.
        /// </summary>
        public SummaryResultsViewCargo(DateTime fradato, DateTime tildato, string flekssum, string normaltidsum, string overtidsum, string ikkeotsum, string fravaersum, string skoftsum, List<DagligResultatAkkumulertCargo> dailyResultList)
        {
            this._periodefradato = fradato;
            this._periodetildato = tildato;
            this._flekssum = flekssum;
            this._normaltidsum = normaltidsum;
            this._overtidsum = overtidsum;
            this._ikkeotsum = ikkeotsum;
            this._fravaersum = fravaersum;
            this._skoftsum = skoftsum;
            this._dailyResultList = dailyResultList;
            this._isChanged = false;
        }

		private DateTime _periodefradato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime PeriodeFraDato
		{
			get { 
                return _periodefradato; 
            }
			set { 
                // Equal values leave the flag alone, so assigning the current date again does not
                // mark the object changed.
                if (value != _periodefradato)
                {
                    _periodefradato = value; 
                    _isChanged = true;
                }
            }
		}

		private DateTime _periodetildato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime PeriodeTilDato
		{
			get { 
                return _periodetildato; 
            }
			set { 
                if (value != _periodetildato)
                {
                    _periodetildato = value; 
                    _isChanged = true;
                }
            }
		}

        private List<DagligResultatAkkumulertCargo> _dailyResultList;

        /// <summary>
        /// Replacing or editing this list leaves IsChanged untouched.
        /// </summary>
        public List<DagligResultatAkkumulertCargo> DailyResultList
        {
            get { return _dailyResultList; }
            set { _dailyResultList = value; }
        }

        private List<string> _absenceNameList;

        /// <summary>
        /// Neither constructor assigns this list, so it stays null until set, and setting it leaves
        /// IsChanged untouched.
        /// </summary>
        public List<string> AbsenceNameList
        {
            get { return _absenceNameList; }
            set { _absenceNameList = value; }
        }

        /// <summary>
        /// Like the other five sums, this string is null after the empty constructor.
        /// </summary>
        private string _flekssum;

        public string FleksSum
        {
            get { return _flekssum; }
            set
            {
                // Sums are compared as text, so "7.5" against "7,5" or "7.50" counts as a change
                // although the numbers match. Setting a value back to its old text does not clear
                // the flag.
                if (value != _flekssum)
                {
                    _flekssum = value;
                    _isChanged = true;
                }
            }
        }

        private string _normaltidsum;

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

        private string _overtidsum;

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

        private string _ikkeotsum;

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

        private string _fravaersum;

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

        private string _skoftsum;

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

        private bool _isChanged = false;

        /// <summary>
        /// Once true, it stays true until IsChanged is set to false, whatever later setters do.
        /// </summary>
        public bool IsChanged
        {
            get { 
                if (_isChanged) 
                    return true;
                return false; 
            }
            set { _isChanged = value; }
        }
	}
}
