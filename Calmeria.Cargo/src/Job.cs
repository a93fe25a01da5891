using System;
using System.Linq;

using Calmeria.Resources;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using SupportLibrary.Exceptions;


namespace Calmeria.Cargo
{
	/// <summary>
	/// JobbCargo
	/// </summary>
	[Serializable]
	public class JobbCargo : IPersistable
	{
		#region Private members

		/// <summary>
		/// Navn is cut to this many characters on read; the stored field keeps the full text.
		/// </summary>
		public const int MaxNavnLength = 400;
		/// <summary>
		/// Egenskaper til denne klassen.
		/// </summary>
		private Int64 _nr;
		private string _navn;
		private string _pfelt1Nr;
		private string _pfelt2Nr;
		private string _pfelt3Nr;
		private string _pfelt4Nr;
		private string _pfelt5Nr;
		/// <summary>
		/// Date fields start at the library's minimum date rather than DateTime.MinValue, so unset
		/// dates match what storage expects.
		/// </summary>
		private DateTime _startet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _sluttet = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private bool _kortUtskrevet;
		private bool _avluttet;
		private bool _godkjent;
		private bool _overfort;
		/// <summary>
		/// MinValue marks an unset amount, distinct from a real zero.
		/// </summary>
		private double _budsjett = double.MinValue;
		private double _ferdig = double.MinValue;
		private DateTime _planStart = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private DateTime _planSlutt = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
		private int? _responsibleEmployeeId;

		// Status
		private Int32 _status = -1;
		private Int32 _prodAntall = int.MinValue;
		private Double _antall = double.MinValue;
		private string _jobStatusName = string.Empty;

		/// <summary>
		/// Indicates modified by user.
		/// </summary>
		private bool _isChanged;
		/// <summary>
		/// True if this is a new object.
		/// </summary>
		private bool _isNew;

		#endregion


		/// <summary>
		/// Default ctor.
		/// Used when creating new objects.
		/// </summary>
		public JobbCargo()
		{
			// Is new from the inside
            this._isNew = true;
		}

		/// <summary>
		/// Overloaded constructor.
		/// Used when creating objects from DB.
		/// </summary>
		public JobbCargo(long nr, string navn, string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr,
								DateTime startet, DateTime sluttet, bool kortUtskrevet, bool avluttet, bool godkjent, bool overfort,
								double budsjett, double ferdig, 
                                DateTime  planStart, DateTime planSlutt,
                                int? responsibleEmployeeId,
                                Int32 status, Int32 prodAntall, Double antall)
		{
			this._nr		= nr;
			this._navn		= navn;
			this._pfelt1Nr	= pfelt1Nr;
			this._pfelt2Nr	= pfelt2Nr;
			this._pfelt3Nr	= pfelt3Nr;
			this._pfelt4Nr	= pfelt4Nr;
			this._pfelt5Nr	= pfelt5Nr;
			this._startet	= startet;
			this._sluttet	= sluttet;
			this._kortUtskrevet	= kortUtskrevet;
			this._avluttet		= avluttet;
			this._godkjent		= godkjent;
			this._overfort		= overfort;
			this._budsjett		= budsjett;
			this._ferdig		= ferdig;
			this._planStart		= planStart;
			this._planSlutt		= planSlutt;
            this._responsibleEmployeeId = responsibleEmployeeId;
            this._status = status;
            this._prodAntall = prodAntall;
            this._antall = antall;

			// Reset these 2
			this._isChanged	= false;
			// Loaded rows count as existing and unedited until a setter sees a different value.
			this._isNew		= false;
		}
		#region Public properties

		/// <summary>
		/// Nr for denne jobben.
		/// </summary>
		public Int64 Nr
		{
			get {return _nr;}
			set 
			{ 
				if(value != _nr)
				{
					_nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Navn for denne jobben.
		/// </summary>
		public string Navn
		{
			get 
            {
                // Null or empty is returned as is, so callers can still see a missing name.
                if (string.IsNullOrEmpty(_navn)) return _navn;
                // A 450-character name reads back as its first 400 characters; writing it back
                // would shorten the stored value.
                return (_navn.Length <= MaxNavnLength) ?
                        _navn :
                        _navn.Substring(0, MaxNavnLength);
            }
			set 
			{
				if(value != _navn)
				{
					_navn = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Pfelt for denne jobben. Kan brukes som kontrollfelt/filter for å begrense tilgang.
		/// </summary>
		public string Pfelt1Nr
		{
			get {return _pfelt1Nr;}
			set 
			{ 
				if(value != _pfelt1Nr)
				{
					_pfelt1Nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Pfelt for denne jobben. Kan brukes som kontrollfelt/filter for å begrense tilgang.
		/// </summary>
		public string Pfelt2Nr
		{
			get {return _pfelt2Nr;}
			set 
			{ 
				if(value != _pfelt2Nr)
				{
					_pfelt2Nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Pfelt for denne jobben. Kan brukes som kontrollfelt/filter for å begrense tilgang.
		/// </summary>
		public string Pfelt3Nr
		{
			get {return _pfelt3Nr;}
			set 
			{ 
				if(value != _pfelt3Nr)
				{
					_pfelt3Nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Pfelt for denne jobben. Kan brukes som kontrollfelt/filter for å begrense tilgang.
		/// </summary>
		public string Pfelt4Nr
		{
			get {return _pfelt4Nr;}
			set 
			{ 
				if(value != _pfelt4Nr)
				{
					_pfelt4Nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Pfelt for denne jobben. Kan brukes som kontrollfelt/filter for å begrense tilgang.
		/// </summary>
		public string Pfelt5Nr
		{
			get {return _pfelt5Nr;}
			set 
			{ 
				if(value != _pfelt5Nr)
				{
					_pfelt5Nr = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Dato for opprettelse på denne jobben.
		/// </summary>
		public DateTime Startet
		{
			get {return _startet;}
			set 
			{ 
				if(value != _startet)
				{
					_startet = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Dato for nedleggelse på denne jobben.
		/// </summary>
		public DateTime Sluttet
		{
			get {return _sluttet;}
			set 
			{ 
				if(value != _sluttet)
				{
					_sluttet = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Indikator for førsteside ved kortutskrift.
		/// </summary>
		public bool KortUtskrevet
		{
			get {return _kortUtskrevet;}
			set 
			{ 
				if(value != _kortUtskrevet)
				{
					_kortUtskrevet = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Indikator for avsluttet/åpen jobb.
		/// </summary>
		public bool Avsluttet
		{
			get {return _avluttet;}
			set 
			{ 
				if(value != _avluttet)
				{
					_avluttet = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Indikator for godkjenning av jobb.
		/// </summary>
		public bool Godkjent
		{
			get {return _godkjent;}
			set 
			{ 
				if(value != _godkjent)
				{
					_godkjent = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Indikator for overføring/overført av jobb.
		/// </summary>
		public bool Overfort
		{
			get {return _overfort;}
			set 
			{ 
				if(value != _overfort)
				{
					_overfort = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Jobbens budsjetterte timeantall.
		/// </summary>
		public double Budsjett
		{
			get {return _budsjett;}
			set 
			{ 
				if(value != _budsjett)
				{
					_budsjett = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Jobbens ferdig antall.
		/// </summary>
		public double Ferdig
		{
			get {return _ferdig;}
			set 
			{ 
				if(value != _ferdig)
				{
					_ferdig = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Gantt planlagt startdato.
		/// </summary>
		public DateTime PlanStart
		{
			get {return _planStart;}
			set 
			{ 
				if(value != _planStart)
				{
					_planStart = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Gantt planlagt sluttdato.
		/// </summary>
		public DateTime PlanSlutt
		{
			get {return _planSlutt;}
			set 
			{ 
				if(value != _planSlutt)
				{
					_planSlutt = value;
					_isChanged = true;
				}
			}
		}


         /// <summary>
        /// Gets or sets the responsible employee id.
        /// Null if not used.
        /// </summary>
        /// <value>The responsible employee id.</value>
        public int? ResponsibleEmployeeId
        {
            get { return _responsibleEmployeeId; }
            set
            {
                if (value != _responsibleEmployeeId)
                {
                    _responsibleEmployeeId = value;
                    _isChanged = true;
                }
            }
        }






		
		public Int32 Status
		{
			get {return _status;}
			set 
			{ 
				if(value != _status)
				{
					_status = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Same field as Status seen through the enum; a raw number outside the enum still casts
		/// without error.
		/// </summary>
		public JobbStatusEnum StatusEnum
		{
			get {return (JobbStatusEnum) _status;}
			set 
			{ 
				if((int) value != _status)
				{
					_status = (int) value;
					_isChanged = true;
				}
			}
		}


		public Int32 ProdAntall
		{
			get {return _prodAntall;}
			set 
			{ 
				if(value != _prodAntall)
				{
					_prodAntall = value;
					_isChanged = true;
				}
			}
		}


		public double Antall
		{
			get {return _antall;}
			set 
			{ 
				if(value != _antall)
				{
					_antall = value;
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Recomputed on every read from Status; any value not listed yields an empty string.
		/// </summary>
		public string JobStatusName
		{
			get 
			{ 
				_jobStatusName = string.Empty;

				switch(_status)
				{	
					// The negative values -10 and -20 name filter choices rather than a job's own
					// state; -1 is the field's default and reads as planned.
					case -10:
						_jobStatusName = WinTid.Alle;
						break;
					case -20:
						_jobStatusName = WinTid.FerdigTotaltFerdigUtGaatt;
						break;
					case 0:
						_jobStatusName = WinTid.JobStatusWork;
						break;
					case 1:
						_jobStatusName = WinTid.JobStatusStopped;
						break;
					case 2:
						_jobStatusName = WinTid.JobStatusFinished;
						break;
					case 3:
						_jobStatusName = WinTid.JobStatusTotalFinished;
						break;
					case 4:
						_jobStatusName = WinTid.JobStatusExpired;
						break;
					case -1:
						_jobStatusName = WinTid.JobStatusPlanned;
						break;
				}
				return _jobStatusName;
			}
		}

		public bool IsChanged
		{
			get {return _isChanged;}
			// Unlike other setters, this can clear the flag, which is how a saved object is marked
			// clean again.
			set{if(value != _isChanged)_isChanged = value;}
		}

		/// <summary>
		/// True if this is a new object.
		/// </summary>
		public bool IsNew
		{
			get { return this._isNew; }
			set { _isNew = value; }
		}

		
		/// <summary>
		/// Returns pfelt nr:s for this jobitem.
		/// </summary>
		public string []Pfelt
		{
            get
            {
                // The array runs up to the highest non-null field, so gaps below it stay as null
                // entries. With only Pfelt3Nr set the result is { null, null, value }.
                if (Pfelt5Nr != null)
                    return new string[] { _pfelt1Nr, _pfelt2Nr, _pfelt3Nr, _pfelt4Nr, _pfelt5Nr };
                if (Pfelt4Nr != null)
                    return new string[] { _pfelt1Nr, _pfelt2Nr, _pfelt3Nr, _pfelt4Nr };
                if (Pfelt3Nr != null)
                    return new string[] { _pfelt1Nr, _pfelt2Nr, _pfelt3Nr };
                if (Pfelt2Nr != null)
                    return new string[] { _pfelt1Nr, _pfelt2Nr };
                if (Pfelt1Nr != null)
                    return new string[] { _pfelt1Nr };

                return new string[0];
			}
		}
		#endregion

        /// <summary>
        /// Determines whether this instance has pfelt assigned the specified pfelt.
        /// </summary>
        /// <param name="pfelt">The pfelt to check for.</param>
        public bool HasPfelt(PfeltCargo pfelt)
        {            
            // Only the field matching the given type is compared, so an equal number under another
            // type does not count.
            switch (pfelt.Type)
            {
                case PfeltTypeEnum.pfelt1:
                    if (pfelt.Nr == this.Pfelt1Nr) return true;
                    break;
                case PfeltTypeEnum.pfelt2:
                    if (pfelt.Nr == this.Pfelt2Nr) return true;
                    break;
                case PfeltTypeEnum.pfelt3:
                    if (pfelt.Nr == this.Pfelt3Nr) return true;
                    break;
                case PfeltTypeEnum.pfelt4:
                    if (pfelt.Nr == this.Pfelt4Nr) return true;
                    break;
                case PfeltTypeEnum.pfelt5:
                    if (pfelt.Nr == this.Pfelt5Nr) return true;
                    break;
            }
            //Not found, return false.
            return false;
        }

        /// <summary>
        /// Creates the name of the job based on pfields.
        /// </summary>
        /// <param name="wtSystemOppretteJobnameCst">The WT system oppretteJOBNAMECST.</param>
        /// <param name="pfields">The pfields to use.</param>
        public static string CreateJobNameBasedOnPfields(string wtSystemOppretteJobnameCst, PfeltCargo[] pfields)
        {
            // Indexes up to 4 are used below, so fewer than five entries is rejected up front even
            // if the setting would not reach them.
            if (pfields.Length < 5) throw new WinTidApplicationException("CreateJobNameBasedOnPfields called with too small array of pfields. Must be 5 entries even if not all are used.");

            var jobNameBuilder = new System.Text.StringBuilder();

            // The setting is a semicolon list of codes; a non-numeric part makes int.Parse throw a
            // FormatException, and an empty setting fails the same way.
            foreach (var i in wtSystemOppretteJobnameCst.Split(';').Select(x => int.Parse(x)).ToArray())
            {
                // Parts are joined with ';', so the name mirrors the order of codes in the
                // setting.
                if (jobNameBuilder.Length > 0)
                    jobNameBuilder.Append(';');

                // Even code 2k appends the number of field k, odd code 2k+1 appends field k's
                // object itself. "0;3" gives the first field's Nr, then ';', then the second field
                // object's ToString text.
                switch (i)
                {
                    case 0:
                    case 2:
                    case 4:
                    case 6:
                    case 8:
                        jobNameBuilder.Append(pfields[i / 2].Nr);
                        break;
                    case 1:
                    case 3:
                    case 5:
                    case 7:
                    case 9:
                        jobNameBuilder.Append(pfields[(i - 1) / 2]);
                        break;
                    default:
                        throw new WinTidApplicationException(string.Format("wtSystemOppretteJobnameCst contains illegal setting '{0}'. only 0-9 is supported." , i));
                }
            }

            return jobNameBuilder.ToString();
        }
    }

    /// <summary>
	/// Denne klassen inneholder kun de vanligste props.
	/// Dette for ytelsens skyld.
	/// I stedet for å laste alle props som persisteres til/fra DB. Mest egnet for dropdown og lister.
	/// </summary>
    [Serializable]
	public class JobCargoShort
    {
        /// <summary>
        /// Read-only subset of a job for lists and dropdowns; values are fixed once built.
        /// </summary>
        private readonly long _nr;
        private readonly string _name;
        private readonly string _pfelt1Nr, _pfelt1Name;
        private readonly string _pfelt2Nr, _pfelt2Name;
        private readonly string _pfelt3Nr, _pfelt3Name;
        private readonly string _pfelt4Nr, _pfelt4Name;
        private readonly string _pfelt5Nr, _pfelt5Name;

        public JobCargoShort(long nr, string name, string pfelt1Nr, string pfelt1Name, string pfelt2Nr, string pfelt2Name, string pfelt3Nr, string pfelt3Name, string pfelt4Nr, string pfelt4Name, string pfelt5Nr, string pfelt5Name)
        {
            this._nr = nr;
            this._name = name;

            this._pfelt1Nr = pfelt1Nr;
            this._pfelt1Name = pfelt1Name;

            this._pfelt2Nr = pfelt2Nr;
            this._pfelt2Name = pfelt2Name;

            this._pfelt3Nr = pfelt3Nr;
            this._pfelt3Name = pfelt3Name;

            this._pfelt4Nr = pfelt4Nr;
            this._pfelt4Name = pfelt4Name;

            this._pfelt5Nr = pfelt5Nr;
            this._pfelt5Name = pfelt5Name;
        }
        /// <summary>
        /// Missing classification fields become empty strings here, not null, so display code need
        /// not test for null.
        /// </summary>
        public JobCargoShort(long nr, string name)
        {
            this._nr = nr;
            this._name = name;

            this._pfelt1Nr = string.Empty;
            this._pfelt1Name = string.Empty;

            this._pfelt2Nr = string.Empty;
            this._pfelt2Name = string.Empty;

            this._pfelt3Nr = string.Empty;
            this._pfelt3Name = string.Empty;

            this._pfelt4Nr = string.Empty;
            this._pfelt4Name = string.Empty;

            this._pfelt5Nr = string.Empty;
            this._pfelt5Name = string.Empty;
        }

        public long JobNr { get { return _nr; } }
        public string Name { get { return _name; } }

        public string Pfelt1Nr { get { return _pfelt1Nr; } }
        public string Pfelt1Name { get { return _pfelt1Name; } }

        public string Pfelt2Nr { get { return _pfelt2Nr; } }
        public string Pfelt2Name { get { return _pfelt2Name; } }

        public string Pfelt3Nr { get { return _pfelt3Nr; } }
        public string Pfelt3Name { get { return _pfelt3Name; } }

        public string Pfelt4Nr { get { return _pfelt4Nr; } }
        public string Pfelt4Name { get { return _pfelt4Name; } }

        public string Pfelt5Nr { get { return _pfelt5Nr; } }
        public string Pfelt5Name { get { return _pfelt5Name; } }
	}
}
