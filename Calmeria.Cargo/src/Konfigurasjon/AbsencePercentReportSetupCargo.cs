/*
 * Holds the saved settings of an absence-percent report: its name, owner, sharing flag, report
 * title, four header captions, five category-selection lists, a setup id and a last-change stamp.
 * Each scalar setter raises one shared dirty flag, but only when the new value differs from the
 * stored one. The list properties are plain references and never raise that flag. Clearing
 * IsChanged also clears the flags of four of the lists. A setup id of -1 marks an unsaved setup;
 * that is the default until a constructor or OppsettId assigns another id.
 */
using SupportLibrary.SupportLib;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Calmeria.Cargo.Konfigurasjon
{

    /// <summary>
    /// Serializable, so every field is part of the serialized state, including the category lists
    /// and the dirty flag.
    /// </summary>
    [Serializable()]
    public class AbsencePercentReportSetupCargo : IOppsett
    {
        #region member variables

        // felles felter
        private string _name;
        /// <summary>
        /// Owner of the setup, exposed as BrukerId.
        /// </summary>
        private string _userId;
        /// <summary>
        /// Exposed as CanBeUsedByOthers.
        /// </summary>
        private bool _canBeUsedByOthers;

        // oppsett spesifikke felter
        private string _reportName;
        /// <summary>
        /// Captions for header columns 1, 2, 3 and 5; the class has no field for a fourth column.
        /// </summary>
        private string _headerColumn1;
        private string _headerColumn2;
        private string _headerColumn3;
        private string _headerColumn5;
        /// <summary>
        /// Nothing in this class creates these lists, so each stays null until it is assigned
        /// through its property.
        /// </summary>
        private SetupCategorySelectionCargoList _categoriesList1;
        private SetupCategorySelectionCargoList _categoriesList2;
        private SetupCategorySelectionCargoList _categoriesList3;
        /// <summary>
        /// Read and written by both NotIncludedList and NotIncludedListThisYear, so those two
        /// properties always return the same list.
        /// </summary>
        private SetupCategorySelectionCargoList _notIncludedList;
        private SetupCategorySelectionCargoList _workHoursList;

        /// <summary>
        /// -1 means the setup has not been stored yet; IsNew tests for exactly this value.
        /// </summary>
        private int _setupId = -1;


        private string _latestChangedBy;

        /// <summary>
        /// Starts at the value returned by PublicConstants.DATETIME_MINVALUE_FOR_WINTID, and keeps
        /// it until the full constructor or the setter replaces it.
        /// </summary>
        private DateTime _latestChangedDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        /// <summary>
        /// Shared dirty flag: every scalar setter raises it, and only the IsChanged setter lowers
        /// it.
        /// </summary>
        private bool _isChanged;

        #endregion

        #region constructor

        /// <summary>
        /// Leaves every field at its initializer: id -1 (so IsNew is true), all strings and lists
        /// null, and IsChanged false.
        /// </summary>
        public AbsencePercentReportSetupCargo()
        {
        }

        /// <param name="setupId">SetupId</param>
        /// <param name="name">name</param>
        /// <param name="reportName">reportName</param>
        /// <param name="userId">userId</param>
        /// <param name="canBeUsedByOthers">canBeUsedByOthers</param>
        /// <param name="headerColumn1">headerColumn1</param>
        /// <param name="headerColumn2">headerColumn2</param>
        /// <param name="headerColumn3">headerColumn3</param>
        /// <param name="headerColumn5">headerColumn5</param>
        /// <param name="latestModifiedDate">latest Modified Date</param>
        /// <param name="latestModifiedBy">latest Modified by</param>
        public AbsencePercentReportSetupCargo(int setupId, string name, string reportName,
            string headerColumn1, string headerColumn2, string headerColumn3,
            string headerColumn5, string userId, bool canBeUsedByOthers, DateTime latestModifiedDate, string latestModifiedBy)
        {
            // Fields are written directly rather than through the properties, so a setup rebuilt
            // from stored values starts with IsChanged false. Arguments follow the signature
            // order, in which userId and canBeUsedByOthers come after headerColumn5. The category
            // lists stay null and must be assigned afterwards.
            _setupId = setupId;
            _name = name;
            _reportName = reportName;
            _headerColumn1 = headerColumn1;
            _headerColumn2 = headerColumn2;
            _headerColumn3 = headerColumn3;
            _headerColumn5 = headerColumn5;
            _userId = userId;
            _canBeUsedByOthers = canBeUsedByOthers;
            _latestChangedDate = latestModifiedDate;
            _latestChangedBy = latestModifiedBy;
        }

        #endregion

        #region properties

        /// <summary>
        /// gets/sets CategoriesList1
        /// </summary>
        public SetupCategorySelectionCargoList CategoriesList1
        {
            // Assigning or replacing a list does not set _isChanged; the same holds for every list
            // property below.
            get { return _categoriesList1; }
            set { _categoriesList1 = value; }
        }

        /// <summary>
        /// gets/sets CategoriesList2
        /// </summary>
        public SetupCategorySelectionCargoList CategoriesList2
        {
            get { return _categoriesList2; }
            set { _categoriesList2 = value; }
        }

        /// <summary>
        /// gets/sets CategoriesList3
        /// </summary>
        public SetupCategorySelectionCargoList CategoriesList3
        {
            get { return _categoriesList3; }
            set { _categoriesList3 = value; }
        }

        /// <summary>
        /// gets/sets NotIncludedList
        /// </summary>
        public SetupCategorySelectionCargoList NotIncludedList
        {
            get { return _notIncludedList; }
            set { _notIncludedList = value; }
        }

        /// <summary>
        /// gets/sets NotIncludedListThisYear
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", MessageId = "Calmeria.Cargo.Konfigurasjon.AbsencePercentReportSetupCargo.set_NotIncludedListThisYear(Calmeria.Cargo.Konfigurasjon.SetupCategorySelectionCargoList):System.Void")]
        public SetupCategorySelectionCargoList NotIncludedListThisYear
        {
            // Same backing field as NotIncludedList, so setting either property replaces the list
            // that both return.
            get { return _notIncludedList; }
            set { _notIncludedList = value; }
        }

        /// <summary>
        /// gets/sets WorkHoursList
        /// </summary>
        public SetupCategorySelectionCargoList WorkHoursList
        {
            get { return _workHoursList; }
            set { _workHoursList = value; }
        }

        /// <summary>
        /// gets/sets OppsettId
        /// </summary>
        public int OppsettId
        {
            get
            {
                return _setupId;
            }
            set
            {
                // The flag is raised only on a real change: setting 12 when the id is already 12
                // leaves IsChanged untouched. Setting -1 makes IsNew true again.
                if (value != _setupId)
                {
                    _setupId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets HeaderColumn1
        /// </summary>
        public string HeaderColumn1
        {
            get
            {
                return _headerColumn1;
            }
            set
            {
                // String != compares contents, so assigning an equal string leaves IsChanged
                // false, while changing null to "" counts as a change.
                if (value != _headerColumn1)
                {
                    _headerColumn1 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets HeaderColumn2
        /// </summary>
        public string HeaderColumn2
        {
            get
            {
                return _headerColumn2;
            }
            set
            {
                if (value != _headerColumn2)
                {
                    _headerColumn2 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets HeaderColumn3
        /// </summary>
        public string HeaderColumn3
        {
            get
            {
                return _headerColumn3;
            }
            set
            {
                if (value != _headerColumn3)
                {
                    _headerColumn3 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets HeaderColumn5
        /// </summary>
        public string HeaderColumn5
        {
            get
            {
                return _headerColumn5;
            }
            set
            {
                if (value != _headerColumn5)
                {
                    _headerColumn5 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets ReportName
        /// </summary>
        public string ReportName
        {
            get
            {
                return _reportName;
            }
            set
            {
                if (value != _reportName)
                {
                    _reportName = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets LatestChangedBy
        /// </summary>
        public string LatestChangedBy
        {
            get
            {
                return _latestChangedBy;
            }
            set
            {
                if (value != _latestChangedBy)
                {
                    _latestChangedBy = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets BrukerId
        /// </summary>
        public string BrukerId
        {
            get
            {
                return _userId;
            }
            set
            {
                if (value != _userId)
                {
                    _userId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets Navn
        /// </summary>
        public string Navn
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets CanBeUsedByOthers
        /// </summary>
        public bool CanBeUsedByOthers
        {
            get
            {
                return _canBeUsedByOthers;
            }
            set
            {
                if (value != _canBeUsedByOthers)
                {
                    _canBeUsedByOthers = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets/sets LatestChangedDate
        /// </summary>
        public DateTime LatestChangedDate
        {
            get
            {
                return _latestChangedDate;
            }
            set
            {
                // DateTime != compares ticks only, so a value that differs only in Kind is not
                // treated as a change.
                if (value != _latestChangedDate)
                {
                    _latestChangedDate = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// gets OppsettType
        /// </summary>
        public string OppsettType
        {
            get
            {
                // Fixed for the class: the name of the enum member as a string, never read from
                // stored data.
                return oppsettCargoTypeEnum.AbsencePercentReport.ToString();
            }
        }

        /// <summary>
        /// gets/sets IsChanged
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                // Only false is pushed down: each of CategoriesList1-3 and NotIncludedList that is
                // not null has its flag cleared. Setting true marks this object alone.
                if (!value)
                {
                    if (_categoriesList1 != null)
                    {
                        _categoriesList1.IsChanged = false;
                    }
                    if (_categoriesList2 != null)
                    {
                        _categoriesList2.IsChanged = false;
                    }
                    if (_categoriesList3 != null)
                    {
                        _categoriesList3.IsChanged = false;
                    }
                    if (_notIncludedList != null)
                    {
                        _notIncludedList.IsChanged = false;
                    }
                }
                _isChanged = value;
            }
        }

        /// <summary>
        /// gets IsNew
        /// </summary>
        public bool IsNew
        {
            get
            {
                // Example: a setup built with the parameterless constructor has id -1 and returns
                // true; after OppsettId = 5 it returns false.
                if (_setupId == -1)
                {
                    return true;
                }
                return false;
            }
        }
        #endregion
    }
}
