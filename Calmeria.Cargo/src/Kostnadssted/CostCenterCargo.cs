/*
 * Serializable cargo classes describe a cost center structure: a setup holds level definitions and
 * cost centers, and value rows tie a cost center to a setup, a level and a data id. Every
 * persistable class tracks edits the same way. Setters set IsChanged only when the new value
 * differs. List properties compare by reference, so adding to or removing from a list leaves
 * IsChanged alone. IsNew comes either from an id of -1 or from a flag set by the constructors.
 * CostCenterLookupCargo indexes the value rows so that an ordered list of level values can be
 * turned back into a cost center id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Kostnadssted
{
    /// <summary>
    /// Holder først og fremst navnet på Kostnadsstedet. 
    /// </summary>
    [Serializable]
    public class CostCenterCargo : IPersistable
    {
        /// <summary>
        /// Stays -1 for a cargo built with the parameterless constructor; IsNew reads that
        /// sentinel, so assigning any other id makes the cargo count as existing.
        /// </summary>
        private long _costCenterId;
        private string _costCenterName = string.Empty;
        private RelationCargoList<CostCenterValuesCargo> _costCenterValues = new RelationCargoList<CostCenterValuesCargo>();

        /// <value> CostCenterID </value>
        public long CostCenterID
        {
            get { return _costCenterId; }
            set
            {
                // Comparing before assigning means re-assigning the current value keeps IsChanged
                // false; the setters only ever set the flag, never clear it.
                if (_costCenterId != value)
                    IsChanged = true;

                _costCenterId = value;
            }
        }

        /// <value> CostCenterName </value>
        public string CostCenterName
        {
            get { return _costCenterName; }
            set
            {
                if (_costCenterName != value)
                    IsChanged = true;
                _costCenterName = value;
            }
        }

        /// <value> CostCenterValues </value>
        public RelationCargoList<CostCenterValuesCargo> CostCenterValues
        {
            get { return _costCenterValues; }
            set
            {
                // Reference comparison: assigning the same list instance again, or changing its
                // contents, does not flag a change; only a different instance does.
                if (!ReferenceEquals(_costCenterValues, value))
                    IsChanged = true;
                _costCenterValues = value;
            }
        }

        /// <summary>
        /// Set to true by the property setters and never reset by them; the two-argument
        /// constructor starts it at false, and any reset after that is up to the caller.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsNew
        {
            get
            {
                // An id of -1 marks an unsaved cost center; for example new CostCenterCargo()
                // reports true, while new CostCenterCargo(5, "X") reports false.
                return _costCenterId == -1;
            }
        }

        public CostCenterCargo()
        {
            _costCenterId = -1;
        }

        /// <summary>
        /// Konstruktør.
        /// </summary>
        /// <param name="costCenterID">Id som skal settes.</param>
        /// <param name="costCenterName">Navn som skal settes.</param>
        public CostCenterCargo(long costCenterID, string costCenterName)
        {
            // Fields are written directly, bypassing the setters, so loading an existing row does
            // not mark it as changed.
            _costCenterId = costCenterID;
            _costCenterName = costCenterName;
            IsChanged = false;
        }
    }

    /// <summary>
    /// Holder først og fremst id og levelnavn til opsettet.
    /// </summary>
    [Serializable]
    public class CostCenterLevelCargo : IPersistable
    {
        /// <summary>
        /// Newness here is a stored flag set by the constructors rather than derived from the id,
        /// so changing CostCenterLevelID never alters IsNew.
        /// </summary>
        private bool _isNew;
        private bool _isChanged;
        private int _costCenterLevelId = int.MinValue;
        private string _costCenterLevelName = string.Empty;
        private RelationCargoList<CostCenterLevelDataCargo> _levelData = new RelationCargoList<CostCenterLevelDataCargo>();
        /// <value> CostCenterID </value>
        public int CostCenterLevelID
        {
            get { return _costCenterLevelId; }
            set
            {
                if (_costCenterLevelId != value)
                    _isChanged = true;
                _costCenterLevelId = value;
            }
        }

        /// <value>CostCenterLevelID </value>
        public string CostCenterLevelName
        {
            get { return _costCenterLevelName; }
            set
            {
                if (_costCenterLevelName != value)
                    _isChanged = true;
                _costCenterLevelName = value;
            }
        }

        /// <value> CostCenterValues </value>
        public RelationCargoList<CostCenterLevelDataCargo> LevelData
        {
            get { return _levelData; }
            set
            {
                if (!ReferenceEquals(_levelData, value))
                    _isChanged = true;
                _levelData = value;
            }
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        public CostCenterLevelCargo()
        {
            // A level built this way counts as new; the two-argument constructor sets the flag
            // false for levels loaded with an id.
            _isNew = true;
        }

        /// <summary>
        /// Konstruktør.
        /// </summary>
        /// <param name="costCenterLevelID">Id som skal settes.</param>
        /// <param name="costCenterLevelName">Value som skal settes.</param>
        public CostCenterLevelCargo(int costCenterLevelID, string costCenterLevelName)
        {
            // Direct field writes keep IsChanged false, and IsNew is cleared because the level
            // comes with an existing id.
            _costCenterLevelId = costCenterLevelID;
            _costCenterLevelName = costCenterLevelName;
            _isChanged = false;
            _isNew = false;
        }
    }

    /// <summary>
    /// Level data entry keyed by a string id; as with the level cargo, IsNew is a stored flag, true
    /// from the parameterless constructor and false from the two-argument one.
    /// </summary>
    [Serializable]
    public class CostCenterLevelDataCargo : IPersistable
    {
        private string _costCenterLevelDataId = string.Empty;
        private string _costCenterLevelDataName = string.Empty;

        public string CostCenterLevelDataId
        {
            get { return _costCenterLevelDataId; }
            set
            {
                if (_costCenterLevelDataId != value)
                    IsChanged = true;
                _costCenterLevelDataId = value;
            }
        }

        public string CostCenterLevelDataName
        {
            get { return _costCenterLevelDataName; }
            set
            {
                if (_costCenterLevelDataName != value)
                    IsChanged = true;
                _costCenterLevelDataName = value;
            }
        }

        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

        public CostCenterLevelDataCargo()
        {
            IsNew = true;
        }

        public CostCenterLevelDataCargo(string costCenterLevelDataId, string costCenterLevelDataName)
        {
            _costCenterLevelDataId = costCenterLevelDataId;
            _costCenterLevelDataName = costCenterLevelDataName;
            IsChanged = false;
            IsNew = false;
        }
    }

    /// <summary>
    /// Holder først og fremst alle navnene til alle Kostnadssteder.
    /// </summary>
    [Serializable]
    public class CostCenterSetupCargo : IPersistable
    {
        private int _costCenterSetupId;
        private string _costCenterSetupName = string.Empty;
        /// <summary>
        /// LevelCount is stored on its own and is not computed from LevelCargo; it reads
        /// int.MinValue until assigned.
        /// </summary>
        private int _levelCount = int.MinValue;
        private RelationCargoList<CostCenterLevelCargo> _levelCargo = new RelationCargoList<CostCenterLevelCargo>();
        private RelationCargoList<CostCenterCargo> _costCenterCargo = new RelationCargoList<CostCenterCargo>();

        /// <value>CostCenterSetupID </value>
        public int CostCenterSetupID
        {
            get { return _costCenterSetupId; }
            set
            {
                if (_costCenterSetupId != value)
                    IsChanged = true;
                _costCenterSetupId = value;
            }
        }

        /// <value> CostCenterSetupName </value>
        public string CostCenterSetupName
        {
            get { return _costCenterSetupName; }
            set
            {
                if (_costCenterSetupName != value)
                    IsChanged = true;
                _costCenterSetupName = value;
            }
        }

        /// <value>LevelCount </value>
        public int LevelCount
        {
            get { return _levelCount; }
            set
            {
                if (_levelCount != value)
                    IsChanged = true;
                _levelCount = value;
            }
        }

        /// <value> LevelCargo </value>
        public RelationCargoList<CostCenterLevelCargo> LevelCargo
        {
            get { return _levelCargo; }
            set
            {
                if (!ReferenceEquals(_levelCargo, value))
                    IsChanged = true;
                _levelCargo = value;
            }
        }

        /// <value> CostCenterCargo </value>
        public RelationCargoList<CostCenterCargo> CostCenterCargo
        {
            get { return _costCenterCargo; }
            set
            {
                if (!ReferenceEquals(_costCenterCargo, value))
                    IsChanged = true;
                _costCenterCargo = value;
            }
        }

        public bool IsChanged { get; set; }

        public bool IsNew
        {
            get
            {
                // Same -1 convention as CostCenterCargo: the parameterless constructor yields a
                // new setup, and the two-argument constructor yields an existing one unless it is
                // given -1.
                return _costCenterSetupId == -1;
            }
        }

        public CostCenterSetupCargo()
        {
            _costCenterSetupId = -1;
        }

        /// <summary>
        /// Konstruktør.
        /// </summary>
        /// <param name="costCenterSetupID"></param>
        /// <param name="costCenterSetupName"></param>
        public CostCenterSetupCargo(int costCenterSetupID, string costCenterSetupName)
        {
            _costCenterSetupId = costCenterSetupID;
            _costCenterSetupName = costCenterSetupName;
            IsChanged = false;
        }
    }

    /// <summary>
    /// One row linking a cost center to the data id it has on a given level of a given setup;
    /// CostCenterLookupCargo groups these rows to resolve level values to a cost center id.
    /// </summary>
    [Serializable]
    public class CostCenterValuesCargo : IPersistable
    {
        /// <summary>
        /// The ids default to their type's MinValue and the data id to an empty string until they
        /// are set.
        /// </summary>
        private int _costCenterSetupId = int.MinValue;
        private int _costCenterLevelId = int.MinValue;
        private long _costCenterId = long.MinValue;
        private string _costCenterDataId = string.Empty;

        /// <value> CostCenterSetupID</value>
        public int CostCenterSetupID
        {
            get { return _costCenterSetupId; }
            set
            {
                if (_costCenterSetupId != value)
                    IsChanged = true;
                _costCenterSetupId = value;
            }
        }

        /// <value> CostCenterLevelID</value>
        public int CostCenterLevelID
        {
            get { return _costCenterLevelId; }
            set
            {
                if (_costCenterLevelId != value)
                    IsChanged = true;
                _costCenterLevelId = value;
            }
        }

        /// <value> CostCenterID</value>
        public long CostCenterID
        {
            get { return _costCenterId; }
            set
            {
                if (_costCenterId != value)
                    IsChanged = true;

                _costCenterId = value;
            }
        }

        /// <value> CostCenterDataID</value>
        public string CostCenterDataID
        {
            get { return _costCenterDataId; }
            set
            {
                if (_costCenterDataId != value)
                    IsChanged = true;
                _costCenterDataId = value;
            }
        }

        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

        public CostCenterValuesCargo()
        {
            IsNew = true;
        }

        /// <summary>
        /// Konstruktør.
        /// </summary>
        /// <param name="costCenterSetupID"></param>
        /// <param name="costCenterLevelID"></param>
        /// <param name="costCenterID"></param>
        /// <param name="costCenterDataID"></param>
        public CostCenterValuesCargo(int costCenterSetupID, int costCenterLevelID, long costCenterID, string costCenterDataID)
        {
            _costCenterSetupId = costCenterSetupID;
            _costCenterLevelId = costCenterLevelID;
            _costCenterId = costCenterID;
            _costCenterDataId = costCenterDataID;
            IsChanged = false;
            IsNew = false;
        }
    }

    /// <summary>
    /// Lookup for getting CostCenter Id from ValueSet
    ///
    /// This isn't the most effecient way of running the lookup. This object has to be created
    /// each time we run the lookup instead of being created when sent to the database and
    /// stored in cache. The reason for letting the object handle this lookup is to create
    /// a better separation between data layer and service layer.
    /// </summary>
    [Serializable]
    public class CostCenterLookupCargo
    {
        /// <summary>
        /// Maps setup id to cost center id to that center's data ids in ascending level order; it
        /// is filled once in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<int, IDictionary<long, List<string>>> _costCenterValues = new Dictionary<int, IDictionary<long, List<string>>>();

        public CostCenterLookupCargo(IEnumerable<CostCenterValuesCargo> data)
        {
            int currentSetupId = -1;
            long currentCenterId = -1;

            // Sorting keeps all rows of one setup together, and within a setup all rows of one
            // cost center, with levels in order. New dictionary entries are therefore created once
            // per setup and once per center. For example, rows (setup 1, center 10, level 2, "B"),
            // (1, 10, 1, "A") and (1, 11, 1, "C") give {1: {10: ["A", "B"], 11: ["C"]}}.
            foreach (var item in data.OrderBy(x => x.CostCenterSetupID).ThenBy(x => x.CostCenterID).ThenBy(x => x.CostCenterLevelID))
            {
                if (item.CostCenterSetupID != currentSetupId)
                {
                    _costCenterValues.Add(item.CostCenterSetupID, new Dictionary<long, List<string>>());
                    currentSetupId = item.CostCenterSetupID;
                    // Reset so that the first center of a new setup opens a new list, even if its
                    // id equals the last center id of the previous setup.
                    currentCenterId = -1;
                }

                if (item.CostCenterID != currentCenterId)
                {
                    // Adding through the collection interface of IDictionary acts like Add(key,
                    // value) and throws on a repeated key, which the sort prevents.
                    _costCenterValues[currentSetupId].Add(new KeyValuePair<long, List<string>>(item.CostCenterID, new List<string>()));
                    currentCenterId = item.CostCenterID;
                }

                // Data ids are appended in level order, so list position i holds the value of the
                // i-th lowest level present for that center; a missing level just shortens the
                // list.
                _costCenterValues[currentSetupId][currentCenterId].Add(item.CostCenterDataID);
            }
        }

        /// <summary>
        /// Finds the matching cost center id by comparing the given levels with the
        /// level values collected when this lookup was created
        /// </summary>
        /// <param name="costCenterSetupId">Id of the cost center set up that this cost center should be related to.</param>
        /// <param name="costCenterLevelList">List of the decided levels</param>
        /// <returns>CostCenterID, or null if none matches</returns>
        public long? LookupCostCenterIdBySetupIdAndCostCenterLevels(int costCenterSetupId, List<string> costCenterLevelList)
        {
            // An unknown setup returns null before the caller's list is touched.
            if (!_costCenterValues.ContainsKey(costCenterSetupId)) return null;

            // Removes every empty string from the caller's list in place, so the list passed in is
            // changed; for example ["A", "", "B", ""] becomes ["A", "B"]. Remove returns false
            // once none remain, which ends the loop.
            while (costCenterLevelList.Remove(string.Empty))
            {
            }

            var ccv = _costCenterValues[costCenterSetupId];

            // A center matches when its stored data ids equal the cleaned levels in the same order
            // and count, ignoring case; when nothing matches, FirstOrDefault yields a default pair
            // whose Key is 0.
            var ef = ccv.FirstOrDefault(x => costCenterLevelList.SequenceEqual(x.Value, StringComparer.OrdinalIgnoreCase)).Key;
            // Key 0 is read as no match, so 0 is never returned; for example levels ["a", "b"]
            // against {10: ["A", "B"]} give 10, and ["a"] gives null.
            return ef == 0 ? null : ef;
        }
    }
}
