using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.TeamKnytting
{
    [Serializable]
    public class LBSSkiftInfoCargo
    {
        private bool _isChanged;
        /// <summary>
        /// The field initialisers are overwritten by both constructors, so a constructed instance
        /// never holds Int32.MinValue here.
        /// </summary>
        private int _forrigeSkiftId = Int32.MinValue;
        private int _skiftId = Int32.MinValue;
        private DateTime _forrigeSkiftfrakl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _forrigeSkifttilkl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _skiftTeamEier = string.Empty;
        private string _forrigeSkiftTeamEier = string.Empty;

        /// <summary>
        /// Creates new LBSSkiftInfoCargo and sets isChanged to false and SkiftId to -1 and ForrigeSkiftId to -1.
        /// </summary>
        public LBSSkiftInfoCargo()
        {
            _isChanged = false;
            // -1 marks an unsaved shift; IsNew depends on this exact value.
            _forrigeSkiftId = -1;
            _skiftId = -1;
        }

        /// <summary>
        /// Creates new LBSSkiftInfoCargo and sets isChanged to false and SkiftId to skiftid and ForrigeSkiftId to forrigeskiftid.
        /// </summary>
        /// <param name="skiftId">Skiftid of the new shift, the last shift the team owner placed on LBS.</param>
        /// <param name="forrigeSkiftId">Skiftid of the old shift.</param>
        /// <param name="forrigeSkiftfraKl">Begintime of the old shift</param>
        /// <param name="forrigeSkifttilKl">Endtime of the old shift</param>
        public LBSSkiftInfoCargo(int skiftId, int forrigeSkiftId, DateTime forrigeSkiftfraKl, DateTime forrigeSkifttilKl, string skiftTeamEier, string forrigeSkiftTeamEier)
        {
            _skiftId = skiftId;
            _forrigeSkiftfrakl = forrigeSkiftfraKl;
            _forrigeSkifttilkl = forrigeSkifttilKl;
            _forrigeSkiftId = forrigeSkiftId;
            _forrigeSkiftTeamEier = forrigeSkiftTeamEier;
            _skiftTeamEier = skiftTeamEier;
            // Cleared last so that building the object from stored values does not count as a
            // change.
            _isChanged = false;
        }

        /// <summary>
        /// SkiftId of the new shift, the last shift the team owner placed on LBS. (-1 is the defaultvalue)
        /// </summary>
        public int SkiftId
        {
            get
            {
                return _skiftId;
            }
            set
            {
                // Assigning the same value leaves IsChanged untouched, so only real edits mark the
                // cargo dirty.
                if (_skiftId != value) _isChanged = true;
                _skiftId = value;
            }
        }

        /// <summary>
        /// SkiftId of the old shift. (-1 is the defaultvalue)
        /// </summary>
        public int ForrigeSkiftId
        {
            get
            {
                return _forrigeSkiftId;
            }
            set
            {
                if (_forrigeSkiftId != value) _isChanged = true;
                _forrigeSkiftId = value;
            }
        }

        /// <summary>
        /// Begintime of the old shift
        /// </summary>
        public DateTime ForrigeSkiftFraKl
        {
            get
            {
                return _forrigeSkiftfrakl;
            }
            set
            {
                if (_forrigeSkiftfrakl != value) _isChanged = true;
                _forrigeSkiftfrakl = value;
            }
        }

        /// <summary>
        /// Endtime of the old shift
        /// </summary>
        public DateTime ForrigeSkiftTilKl
        {
            get
            {
                return _forrigeSkifttilkl;
            }
            set
            {
                if (_forrigeSkifttilkl != value) _isChanged = true;
                _forrigeSkifttilkl = value;
            }
        }

        /// <summary>
        /// Containes the name of the team owner of the last shift, will be empty ("") the default value.
        /// </summary>
        
        public string SkiftTeamEier
        {
            get { return _skiftTeamEier; }
            // Compared with string equality, so assigning an equal string does not mark the cargo
            // changed.
            set { if (_skiftTeamEier != value) _isChanged = true;
            _skiftTeamEier = value; }
        }

        /// <summary>
        /// Containes the name of the team owner of the shift before the last, will be empty ("") the default value.
        /// </summary>
        public string ForrigeSkiftTeamEier
        {
            get { return _forrigeSkiftTeamEier; }
            set { if (_forrigeSkiftTeamEier != value) _isChanged = true;
            _forrigeSkiftTeamEier = value; }
        }



        /// <summary>
        /// Checks wether any property on this cargo has been changed or not. (Default value is false)
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // Setting IsChanged to false is how callers reset the flag, for example after the
                // values are stored.
                if (_isChanged) return true;
                return false;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Checks wether the skiftId is -1 which means that it section haven't been inserted yet.
        /// </summary>
        public bool IsNew
        {
            get
            {
                // True only for -1; a cargo whose SkiftId is set to any other value, including
                // Int32.MinValue, counts as existing.
                return (_skiftId == -1);
            }
        }
    }

    /// <summary>
    /// Holds one shift definition; FraKl and TilKl are used for their time of day, and TilDag tells
    /// whether the end falls on the next day.
    /// </summary>
    [Serializable()]
    public class SkiftCargo : IPersistable
    {
        private bool _isChanged;
        private int _skiftId = Int32.MinValue;
        private DateTime _frakl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _tilkl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _skiftBeskrivelse = string.Empty;

        /// <summary>
        /// Creates new SkiftCargo and sets isChanged to false and SkiftId to -1.
        /// </summary>
        public SkiftCargo()
        {
            _isChanged = false;
            _skiftId = -1;
        }

        /// <summary>
        /// Creates new SkiftCargo and sets SkiftId, frakl, tilkl and skiftBeskrivelse to given values and isChanged to false.
        /// </summary>
        /// <param name="skiftId">Skiftid of the shift</param>
        /// <param name="fraKl">Begintime of the shift</param>
        /// <param name="tilKl">Endtime of the shift</param>
        /// <param name="skiftBeskrivelse">Description of the shift (e.g. shift 1)</param>
        public SkiftCargo(int skiftId, DateTime fraKl, DateTime tilKl, string skiftBeskrivelse)
        {
            _skiftId = skiftId;
            _skiftBeskrivelse = skiftBeskrivelse;
            _frakl = fraKl;
            _tilkl = tilKl;
            // Cleared last so that loading stored values does not count as a change.
            _isChanged = false;
        }

        /// <summary>
        /// Skiftid of the shift (-1 is default value)
        /// </summary>
        public int SkiftId
        {
            get
            {
                return _skiftId;
            }
            set
            {
                if (_skiftId != value) _isChanged = true;
                _skiftId = value;
            }
        }

        /// <summary>
        /// Returns 1 if the from time is greater then the to time else 0.
        /// </summary>
        public int TilDag
        {
            get
            {
                // Compares the whole DateTime, so both times must share the same date part for
                // this to mean "ends next day". Example: 22:00 to 06:00 on the same base date
                // gives 1, and 06:00 to 14:00 gives 0.
                return _frakl > _tilkl ? 1 : 0;
            }
        }

        /// <summary>
        /// Begintime of the shift
        /// </summary>
        public DateTime FraKl
        {
            get
            {
                return _frakl;
            }
            set
            {
                if (_frakl != value) _isChanged = true;
                _frakl = value;
            }
        }

        /// <summary>
        /// Endtime of the shift
        /// </summary>
        public DateTime TilKl
        {
            get
            {
                return _tilkl;
            }
            set
            {
                if (_tilkl != value) _isChanged = true;
                _tilkl = value;
            }
        }

        /// <summary>
        /// Description of the shift (e.g. shift 1) (string.empty is default value)
        /// </summary>
        public string SkiftBeskrivelse
        {
            get
            {
                return _skiftBeskrivelse;
            }
            set
            {
                if (_skiftBeskrivelse != value) _isChanged = true;
                _skiftBeskrivelse = value;
            }
        }

        /// <summary>
        /// Checks wether any property on this cargo has been changed or not. (Default value is false)
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged) return true;
                return false;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Checks wether the skiftId is -1 which means that it hasn't been inserted yet.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return (_skiftId == -1);
            }
        }
    }

    /// <summary>
    /// One team sign-up to a shift on a given date; ValiderMotForrige checks it against the sign-up
    /// before it.
    /// </summary>
    [Serializable()]
    public class TeamKnyttingCargo : IPersistable
    {
        private bool _isChanged;
        private int _teamknyttingId = Int32.MinValue;
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private int _skiftId = Int32.MinValue;
        private string _prossesNr = string.Empty;
        /// <summary>
        /// ProssesNavn, TeamNavn and SkiftBeskrivelse are readonly and set only by the full
        /// constructor; after the default constructor they stay empty.
        /// </summary>
        private readonly string _prossesNavn = string.Empty;
        private string _teamNr = string.Empty;
        private readonly string _teamNavn = string.Empty;
        private readonly string _skiftBeskrivelse = string.Empty;
        private DateTime _skiftFraKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _skiftTilKl = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Unlike SkiftId here, the default constructor does not reset this to -1, so a new
        /// instance keeps Int32.MinValue until it is set.
        /// </summary>
        private int _SkiftTilDag = Int32.MinValue;
        private long _teamLeaderAnstattNr = Int64.MinValue;

        /// <summary>
        /// Creates new TeamKnyttingcargo and sets IsChanged to false and TeamknyttingId to -1.
        /// </summary>
        public TeamKnyttingCargo()
        {
            _isChanged = false;
            // Only TeamKnyttingId gets -1; SkiftId and the other ids keep their MinValue defaults.
            _teamknyttingId = -1;
        }

        /// <summary>
        /// Creates new TeamKnyttingCargo and sets all properties to given values and IsChanged to false.
        /// </summary>
        /// <param name="teamknyttingId">Teamknyttingid of the shift signups</param>
        /// <param name="dato">Date of the shift signups</param>
        /// <param name="skiftId">Skiftid of the shift signups</param>
        /// <param name="skiftBeskrivelse">Description of the shift (e.g. shift 1)</param>
        /// <param name="prossesNr">ProssesNr of the shift signups</param>
        /// <param name="prossesNavn">ProssesNavn of the shift signups</param>
        /// <param name="teamNr">TeamNr of the shift signups</param>
        /// <param name="teamNavn">TeamNavn of the shift signups</param>
        /// <param name="skiftFraKl">Begintime of the shift</param>
        /// <param name="skiftTilKl">Endtime of the shift</param>
        /// <param name="SkiftTilDag">ShiftTilDag of the shift</param>
        /// <param name="teamLeaderAnsattNr">Externalid of the team leader owning the shift signups</param>
        public TeamKnyttingCargo(int teamknyttingId, DateTime dato, int skiftId, string skiftBeskrivelse, string prossesNr, string prossesNavn,
                                 string teamNr, string teamNavn, DateTime skiftFraKl, DateTime skiftTilKl, int SkiftTilDag, long teamLeaderAnsattNr)
        {
            _teamknyttingId = teamknyttingId;
            _dato = dato;
            _skiftId = skiftId;
            _skiftBeskrivelse = skiftBeskrivelse;
            _skiftFraKl = skiftFraKl;
            _skiftTilKl = skiftTilKl;
            _prossesNr = prossesNr;
            _prossesNavn = prossesNavn;
            _teamNr = teamNr;
            _teamNavn = teamNavn;
            _SkiftTilDag = SkiftTilDag;
            _teamLeaderAnstattNr = teamLeaderAnsattNr;
            // Cleared last so that building the object from stored values does not count as a
            // change.
            _isChanged = false;
        }

        /// <summary>
        /// TeamknyttingId of the shift signups (-1 is default value)
        /// </summary>
        public int TeamKnyttingId
        {
            get
            {
                return _teamknyttingId;
            }
            set
            {
                if (_teamknyttingId != value) _isChanged = true;
                _teamknyttingId = value;
            }
        }

        /// <summary>
        /// Date of the shift signups
        /// </summary>
        public DateTime Dato
        {
            get
            {
                return _dato;
            }
            set
            {
                if (_dato != value) _isChanged = true;
                _dato = value;
            }
        }

        /// <summary>
        /// Begintime of the shift
        /// </summary>
        public DateTime SkiftFraKL
        {
            get
            {
                return _skiftFraKl;
            }
            set
            {
                if (_skiftFraKl != value) _isChanged = true;
                _skiftFraKl = value;
            }
        }

        /// <summary>
        /// Endtime of the shift
        /// </summary>
        public DateTime SkiftTilKl
        {
            get
            {
                return _skiftTilKl;
            }
            set
            {
                if (_skiftTilKl != value) _isChanged = true;
                _skiftTilKl = value;
            }
        }

        /// <summary>
        /// ShiftTilDag of the shift (-2147483648 is default value)
        /// </summary>
        public int SkiftTilDag
        {
            get
            {
                return _SkiftTilDag;
            }
            set
            {
                if (_SkiftTilDag != value) _isChanged = true;
                _SkiftTilDag = value;
            }
        }

        /// <summary>
        /// Skiftid of the shift (-2147483648 is default value)
        /// </summary>
        public int SkiftId
        {
            get
            {
                return _skiftId;
            }
            set
            {
                if (_skiftId != value) _isChanged = true;
                _skiftId = value;
            }
        }

        /// <summary>
        /// Description of the shift (e.g. shift 1)
        /// </summary>
        public string SkiftBeskrivelse
        {
            get { return _skiftBeskrivelse; }
        }

        /// <summary>
        /// ProssesNr of the shift signups (string.empty is default value)
        /// </summary>
        public string ProssesNr
        {
            get
            {
                return _prossesNr;
            }
            set
            {
                if (_prossesNr != value) _isChanged = true;
                _prossesNr = value;
            }
        }

        /// <summary>
        /// ProssesNavn of the shift signups (read only) (string.empty is default value)
        /// </summary>
        public string ProssesNavn
        {
            get
            {
                return _prossesNavn;
            }
        }

        /// <summary>
        /// TeamNr of the shift signups (string.empty is default value)
        /// </summary>
        public string TeamNr
        {
            get
            {
                return _teamNr;
            }
            set
            {
                if (_teamNr != value) _isChanged = true;
                _teamNr = value;
            }
        }

        /// <summary>
        /// TeamNavn of the shift signups (read only) (string.empty is default value)
        /// </summary>
        public string TeamNavn
        {
            get
            {
                return _teamNavn;
            }
        }

        /// <summary>
        /// Externalid of the team leader owning the shift signups (-9223372036854775808 is the default value).
        /// </summary>
        public long TeamLeaderAnsattNr
        {
            get
            {
                return  _teamLeaderAnstattNr;
            }
            set
            {
               if (_teamLeaderAnstattNr != value) _isChanged = true;
               _teamLeaderAnstattNr = value;
            }
        }

        /// <summary>
        /// Checks wether any property on this cargo has been changed or not. (Default value is false)
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_isChanged) return true;
                return false;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Checks wether the teamknyttingid is -1 which means that it hasn't been inserted yet.
        /// </summary>
        public bool IsNew
        {
            get
            {

                // Only the sign-up id decides newness; SkiftId is not considered.
                return (_teamknyttingId == -1);
            }
        }

        /// <summary>
        /// Checks if this shift doesn´t overlap with the given teamknyttings shifttime.
        /// </summary>
        /// <param name="forrigeCargo">The previos signup shift.</param>
        /// <returns>True if it doesn´t overlap else false.</returns>
        public bool ValiderMotForrige(TeamKnyttingCargo forrigeCargo)
        {
            if (forrigeCargo != null)
            {
                // The previous end is built from its date plus SkiftTilDag days plus the clock
                // time of SkiftTilKl. Example: a sign-up dated the 1st for 22:00 to 06:00 with
                // SkiftTilDag 1 ends on the 2nd at 06:00.
                DateTime forrigeCargoTilkl = forrigeCargo.Dato
                    .AddDays(forrigeCargo.SkiftTilDag)
                    .AddHours(forrigeCargo.SkiftTilKl.Hour)
                    .AddMinutes(forrigeCargo.SkiftTilKl.Minute);
                // Only hour and minute of the start time are used; its date part and seconds are
                // ignored.
                DateTime denneCargoFrakl = _dato
                    .AddHours(_skiftFraKl.Hour)
                    .AddMinutes(_skiftFraKl.Minute);

                // Touching end and start times, where the end equals the start, are allowed.
                if (forrigeCargoTilkl > denneCargoFrakl)
                    return false;
                if (forrigeCargo.ProssesNr != _prossesNr)
                    return false;
            }
            return true;
        }
    }
}
