using System;
using System.Collections.Generic;
using Calmeria.Cargo.Jobb;

namespace Calmeria.Cargo.Integration.Import.ImportCargo.Job
{
    /// <summary>
    /// The lookups a job import run needs, and the pfields and work centre of the record being
    /// imported. The setters fill the Current values of a record; ProcessCurrentPfields then finds
    /// or creates its pfields, UpdateNortavelWorkCenter collects its work centre and
    /// ResetCurrentPfields clears the pfield values before the next record. The new and changed
    /// pfields of the whole run are stored when the import ends.
    /// </summary>
    [Serializable]
    public class JobImportSupportData
    {
        /// <summary>
        /// External employee number to employee id.
        /// </summary>
        public readonly Dictionary<long, int> ExternalEmployeeEmployeeIdDictionary;

        // The existing pfields of levels 1 to 5 by number; new ones are added as they are made.
        private readonly Dictionary<string, PfeltCargo>[] _pfields;
        private readonly PfeltCargo[] _currentPfields = new PfeltCargo[5];
        private readonly string[] _currentNr = new string[5];
        private readonly string[] _currentName = new string[5];
        private readonly List<PfeltCargo> _newPfields = new List<PfeltCargo>();
        private readonly List<PfeltCargo> _changedPfields = new List<PfeltCargo>();

        /// <summary>
        /// The five pfield lists are levels 1 to 5 in order; a null list counts as empty.
        /// </summary>
        public JobImportSupportData(Dictionary<string, PfeltCargo> pfield1List, Dictionary<string, PfeltCargo> pfield2List,
            Dictionary<string, PfeltCargo> pfield3List, Dictionary<string, PfeltCargo> pfield4List,
            Dictionary<string, PfeltCargo> pfield5List, Dictionary<long, int> externalEmployeeEmployeeIdDictionary)
        {
            _pfields = new[] { pfield1List, pfield2List, pfield3List, pfield4List, pfield5List };
            for (var i = 0; i < _pfields.Length; i++)
            {
                if (_pfields[i] == null) _pfields[i] = new Dictionary<string, PfeltCargo>();
            }
            ExternalEmployeeEmployeeIdDictionary = externalEmployeeEmployeeIdDictionary ?? new Dictionary<long, int>();
        }

        public string CurrentPfield1Nr { get { return _currentNr[0]; } set { _currentNr[0] = value; } }
        public string CurrentPfield2Nr { get { return _currentNr[1]; } set { _currentNr[1] = value; } }
        public string CurrentPfield3Nr { get { return _currentNr[2]; } set { _currentNr[2] = value; } }
        public string CurrentPfield4Nr { get { return _currentNr[3]; } set { _currentNr[3] = value; } }
        public string CurrentPfield5Nr { get { return _currentNr[4]; } set { _currentNr[4] = value; } }

        public string CurrentPfield1Name { get { return _currentName[0]; } set { _currentName[0] = value; } }
        public string CurrentPfield2Name { get { return _currentName[1]; } set { _currentName[1] = value; } }
        public string CurrentPfield3Name { get { return _currentName[2]; } set { _currentName[2] = value; } }
        public string CurrentPfield4Name { get { return _currentName[3]; } set { _currentName[3] = value; } }
        public string CurrentPfield5Name { get { return _currentName[4]; } set { _currentName[4] = value; } }

        /// <summary>
        /// The work centre of the current record; ResetCurrentPfields keeps it.
        /// </summary>
        public string CurrentJobWorkCenter { get; set; }

        /// <summary>
        /// Work centre to the level 1 pfields (number and name) of the jobs imported for it.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> NortavelWorkCenterList { get; } = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// For each level with a current number: finds the pfield, or makes a new one (named by the
        /// current name, else empty) that is stored at the end of the import. A name that differs
        /// from a stored pfield's renames it, and the pfield is saved at the end.
        /// </summary>
        public void ProcessCurrentPfields()
        {
            for (var level = 0; level < 5; level++)
            {
                var nr = _currentNr[level];
                var name = _currentName[level];
                if (string.IsNullOrEmpty(nr))
                {
                    _currentPfields[level] = null;
                    continue;
                }

                if (_pfields[level].TryGetValue(nr, out var pfield))
                {
                    if (!string.IsNullOrEmpty(name) && pfield.Navn != name)
                    {
                        pfield.Navn = name;
                        if (!pfield.IsNew && !_changedPfields.Contains(pfield)) _changedPfields.Add(pfield);
                    }
                }
                else
                {
                    pfield = new PfeltCargo { Type = (PfeltTypeEnum)(level + 1), Nr = nr, Navn = name ?? string.Empty };
                    _pfields[level].Add(nr, pfield);
                    _newPfields.Add(pfield);
                }

                _currentPfields[level] = pfield;
            }
        }

        /// <summary>
        /// The current record's pfields of levels 1 to 5 (null where the record has none).
        /// </summary>
        public PfeltCargo[] GetCurrentPfieldArray()
        {
            return (PfeltCargo[])_currentPfields.Clone();
        }

        /// <summary>
        /// Adds the current record's level 1 pfield to its work centre; nothing without a work centre.
        /// </summary>
        public void UpdateNortavelWorkCenter()
        {
            if (string.IsNullOrEmpty(CurrentJobWorkCenter)) return;

            if (!NortavelWorkCenterList.TryGetValue(CurrentJobWorkCenter, out var projects))
            {
                projects = new Dictionary<string, string>();
                NortavelWorkCenterList.Add(CurrentJobWorkCenter, projects);
            }

            var pfield1 = _currentPfields[0];
            if (pfield1 != null && !projects.ContainsKey(pfield1.Nr))
            {
                projects.Add(pfield1.Nr, pfield1.Navn);
            }
        }

        /// <summary>
        /// Clears the current pfield numbers, names and pfields (not the work centre).
        /// </summary>
        public void ResetCurrentPfields()
        {
            for (var level = 0; level < 5; level++)
            {
                _currentNr[level] = null;
                _currentName[level] = null;
                _currentPfields[level] = null;
            }
        }

        public List<PfeltCargo> ListAllNewPfields()
        {
            return new List<PfeltCargo>(_newPfields);
        }

        public List<PfeltCargo> ListAllChangedPfields()
        {
            return new List<PfeltCargo>(_changedPfields);
        }
    }
}
