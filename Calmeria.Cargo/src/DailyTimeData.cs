using System;
using System.Collections.Generic;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Felles;
using SupportLibrary;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Represents daily time data information for an employee
    /// </summary>
    public class DailyTimeData
    {
        private DateTime _dato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private AnsattBeregningSkjemaCargo _skjemaInfo = null;
        private int _beregnet = -2147483648;
        private int _godkjent = -2147483648;
        private bool _fordelt = false;
        private string _godkjentAv = "";
        private string _transferredBy = String.Empty;
        private DateTime _godkjentDato = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _transferredTime = SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        
        private bool _isChanged;

        /// <summary>
        /// Auto-property with no change tracking; it stays null after the default constructor,
        /// which IsPartiallyApproved treats as having no results.
        /// </summary>
        public List<DailyResultCargo> ResultsList { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public DailyTimeData()
        {
        }

        /// <summary>
        /// Constructor with full parameters
        /// </summary>
        /// <param name="dato">Date of workday</param>
        /// <param name="berSkjemaInfo">Calculation info for this workday</param>
        /// <param name="godkjent">Approval status</param>
        /// <param name="beregnet">Calculation status</param>
        /// <param name="resultsList">List of results for this day</param>
        /// <param name="fordelt">Determines if we need to update existing results</param>
        /// <param name="godkjentAv">Who approved the data</param>
        /// <param name="godkjentDato">When the data was approved</param>
        /// <param name="transferredBy">Who transferred the data</param>
        /// <param name="transferredTime">When the data was transferred</param>
        public DailyTimeData(
            DateTime dato, 
            AnsattBeregningSkjemaCargo berSkjemaInfo, 
            int godkjent,
            int beregnet, 
            List<DailyResultCargo> resultsList,
            bool fordelt, 
            String godkjentAv, 
            DateTime godkjentDato,
            String transferredBy, 
            DateTime transferredTime)
        {
            // The list reference is stored as given, not copied.
            this.ResultsList = resultsList;
            _dato = dato;
            _skjemaInfo = berSkjemaInfo;
            _godkjent = godkjent;
            _fordelt = fordelt;
            _beregnet = beregnet;
            _godkjentAv = godkjentAv;
            _godkjentDato = godkjentDato;
            _transferredBy = transferredBy;
            _transferredTime = transferredTime;
            _isChanged = false;
        }

        /// <summary>
        /// Date of workday
        /// </summary>
        public DateTime Dato
        {
            get { return _dato; }
            set
            {
                if (value != _dato)
                {
                    _dato = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Date approved
        /// </summary>
        public DateTime GodkjentDato
        {
            get { return _godkjentDato; }
            set
            {
                if (value != _godkjentDato)
                {
                    _godkjentDato = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Time transferred
        /// </summary>
        public DateTime TransferredTime
        {
            get { return _transferredTime; }
            set
            {
                if (value != _transferredTime)
                {
                    _transferredTime = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Who approved the data
        /// </summary>
        public string GodkjentAv
        {
            get { return _godkjentAv; }
            set
            {
                if (value != _godkjentAv)
                {
                    _godkjentAv = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Who transferred the data
        /// </summary>
        public string TransferredBy
        {
            get { return _transferredBy; }
            set
            {
                if (value != _transferredBy)
                {
                    _transferredBy = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Calculation schedule info for this workday
        /// </summary>
        public AnsattBeregningSkjemaCargo BeregningSkjemaInfo
        {
            get { return _skjemaInfo; }
            set
            {
                if (value != _skjemaInfo)
                {
                    _skjemaInfo = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Whether the day has been calculated or not
        /// </summary>
        public int Beregnet
        {
            get { return _beregnet; }
            set
            {
                if (value != _beregnet)
                {
                    _beregnet = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Whether the day is approved or not - 0=working dataset/1=Approved dataset/2=Transferred dataset
        /// </summary>
        public int Godkjent
        {
            get { return _godkjent; }
            set
            {
                if (value != _godkjent)
                {
                    _godkjent = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Determines if we need to update existing results
        /// </summary>
        public bool Fordelt
        {
            get { return _fordelt; }
            set
            {
                if (value != _fordelt)
                {
                    _fordelt = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Indicates whether the object has been modified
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

        /// <summary>
        /// Checks if the daily data is partially approved
        /// </summary>
        /// <returns>True if partially approved, false otherwise</returns>
        public bool IsPartiallyApproved()
        {
            // Same rule as DagligResultatCargo: the day is at most approved, but a result without
            // a job number is already past level 1. Here the approval level is read from the enum.
            if (this.Godkjent <= 1 && ResultsList != null)
            {
                // A null ResultsList, for example when the default constructor was used, is
                // treated as having no results.
                foreach (DailyResultCargo resInfo in ResultsList)
                {
                    if ((int)resInfo.Approval > 1 && resInfo.JobNr <= 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
