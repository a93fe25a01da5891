/*
 * Holds an export setup's schedule and file settings and is validated by the Enterprise Library
 * validation block. Every property setter except IsNew raises a private changed flag when the
 * value really differs, and the full constructor can preset that flag and IsNew from stored
 * values. The block checks ExecutionDay as an object, and it calls ValidateRecurrencePattern,
 * which checks the start time and the recurrence list depending on RecurrenceOption. Copy is
 * shallow, so an original and its copy share one recurrence list.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
[HasSelfValidation]
public class ExportTypeConfigurationCargo
{
    #region Fields

    private int _id;
    private string _setupName;
    private int _exportId;
    private string _exportType;
    private string _backupFolder = string.Empty;
    private bool _canDeleteOldFiles;
    private int _recurrenceOption;
    /// <summary>
    /// Starts at the WinTid minimum date from PublicConstants. ValidateRecurrencePattern treats any
    /// start time at or below that value as not filled in.
    /// </summary>
    private DateTime _executionStartTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    /// <summary>
    /// A new object holds int.MinValue for the execution day until it is set.
    /// </summary>
    private int _executionDay = int.MinValue;
    /// <summary>
    /// The list is null until it is assigned, and validation treats null the same as an empty list.
    /// </summary>
    private RelationList<int, int> _exportTypeRecurranceList;
    private DateTime _lastRunTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    private string _lastSavedby = string.Empty;
    private DateTime _datecreated;
    private DateTime _lastmodified;
    private int _interval;
    private string _selectionValues;
    private ExportTypeDateIntervalType _dateIntervalType;
    private int? _selectedPeriodTypeId;
    private bool _isChanged;
    private bool _isNew;

    #endregion

    #region Constructors

    /// <summary>
    /// Unlike the other setup records, this constructor leaves IsNew false and the recurrence list
    /// null.
    /// </summary>
    public ExportTypeConfigurationCargo()
    {
    }

    /// <summary>
    /// DateIntervalType and SelectedPeriodTypeId are not parameters, so they keep the enum's zero
    /// value and null. The change and new flags are taken as passed rather than fixed.
    /// </summary>
    public ExportTypeConfigurationCargo(int id, string setupName, int exportId, string exportType, string backupFolder, bool canDeleteOldFiles, int recurrenceOption, DateTime executionStartTime,
        int executionDay, RelationList<int, int> exportTypeRecurranceList, DateTime lastRunTime, string lastSavedby, DateTime datecreated, DateTime lastmodified, int interval,
        string selectionValues, bool isChanged, bool isNew)
    {
        _id = id;
        _setupName = setupName;
        _exportId = exportId;
        _exportType = exportType;
        _backupFolder = backupFolder;
        _canDeleteOldFiles = canDeleteOldFiles;
        _recurrenceOption = recurrenceOption;
        _executionStartTime = executionStartTime;
        _executionDay = executionDay;
        _exportTypeRecurranceList = exportTypeRecurranceList;
        _lastRunTime = lastRunTime;
        _lastSavedby = lastSavedby;
        _datecreated = datecreated;
        _lastmodified = lastmodified;
        _interval = interval;
        _selectionValues = selectionValues;
        _isChanged = isChanged;
        _isNew = isNew;
    }

    #endregion

    #region Properties

    public int Id
    {
        get => _id;
        set
        {
            // The same pattern holds for every setter below: assigning the value already held
            // leaves the flag unchanged, and no setter clears it.
            if (_id != value)
            {
                _isChanged = true;
            }

            _id = value;
        }
    }

    public string SetupName
    {
        get => _setupName;
        set
        {
            // String != compares by value, so null and an empty string differ.
            if (_setupName != value)
            {
                _isChanged = true;
            }

            _setupName = value;
        }
    }

    public int ExportId
    {
        get => _exportId;
        set
        {
            if (_exportId != value)
            {
                _isChanged = true;
            }

            _exportId = value;
        }
    }

    public string ExportType
    {
        get => _exportType;

        set
        {
            if (_exportType != value)
            {
                _isChanged = true;
            }

            _exportType = value;
        }
    }

    public string BackupFolder
    {
        get => _backupFolder;
        set
        {
            if (_backupFolder != value)
            {
                _isChanged = true;
            }

            _backupFolder = value;
        }
    }

    public bool CanDeleteOldFiles
    {
        get => _canDeleteOldFiles;
        set
        {
            if (_canDeleteOldFiles != value)
            {
                _isChanged = true;
            }

            _canDeleteOldFiles = value;
        }
    }

    public int RecurrenceOption
    {
        get => _recurrenceOption;
        set
        {
            if (_recurrenceOption != value)
            {
                _isChanged = true;
            }

            _recurrenceOption = value;
        }
    }

    public DateTime ExecutionStartTime
    {
        get => _executionStartTime;
        set
        {
            if (_executionStartTime != value)
            {
                _isChanged = true;
            }

            _executionStartTime = value;
        }
    }

    [ObjectValidator]
    public int ExecutionDay
    {
        get => _executionDay;
        set
        {
            if (_executionDay != value)
            {
                _isChanged = true;
            }

            _executionDay = value;
        }
    }

    public RelationList<int, int> ExportTypeRecurranceList
    {
        get => _exportTypeRecurranceList;
        set
        {
            // Only assigning through this setter can raise the flag. Items added to or removed
            // from the list through the getter bypass it.
            if (_exportTypeRecurranceList != value)
            {
                _isChanged = true;
            }

            _exportTypeRecurranceList = value;
        }
    }

    public DateTime LastRunTime
    {
        get => _lastRunTime;
        set
        {
            if (_lastRunTime != value)
            {
                _isChanged = true;
            }

            _lastRunTime = value;
        }
    }

    public string LastSavedby
    {
        get => _lastSavedby;
        set
        {
            if (_lastSavedby != value)
            {
                _isChanged = true;
            }

            _lastSavedby = value;
        }
    }

    public DateTime Datecreated
    {
        get => _datecreated;
        set
        {
            if (_datecreated != value)
            {
                _isChanged = true;
            }

            _datecreated = value;
        }
    }

    public DateTime Lastmodified
    {
        get => _lastmodified;
        set
        {
            if (_lastmodified != value)
            {
                _isChanged = true;
            }

            _lastmodified = value;
        }
    }

    public int Interval
    {
        get => _interval;
        set
        {
            if (_interval != value)
            {
                _isChanged = true;
            }

            _interval = value;
        }
    }

    public ExportTypeDateIntervalType DateIntervalType
    {
        get => _dateIntervalType;
        set
        {
            if (_dateIntervalType != value)
            {
                _isChanged = true;
            }

            _dateIntervalType = value;
        }
    }

    public int? SelectedPeriodTypeId
    {
        get => _selectedPeriodTypeId;
        set
        {
            // Nullable comparison means a change from null to a value counts as a change, while
            // null to null does not.
            if (_selectedPeriodTypeId != value)
            {
                _isChanged = true;
            }

            _selectedPeriodTypeId = value;
        }
    }

    public string SelectionValues
    {
        get => _selectionValues;
        set
        {
            if (_selectionValues != value)
            {
                _isChanged = true;
            }

            _selectionValues = value;
        }
    }

    public bool IsNew
    {
        get => _isNew;
        set => _isNew = value;
    }

    #endregion

    /// <summary>
    /// MemberwiseClone copies the RelationList reference rather than the list itself, so editing
    /// the copy's list also changes the original's.
    /// </summary>
    public ExportTypeConfigurationCargo Copy() => (ExportTypeConfigurationCargo)MemberwiseClone();

    /// <summary>
    /// The validation block calls this because of SelfValidation, and it adds failures to the given
    /// results without clearing any that are already there.
    /// </summary>
    [SelfValidation]
    public void ValidateRecurrencePattern(ValidationResults results)
    {
        // Only options 2, 4 and 3 are checked; any other RecurrenceOption value adds no results.
        switch (_recurrenceOption)
        {
            // DAILY
            case 2:
                // The check reads the property, while the result reports the field; both hold the
                // same value.
                if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
                }

                break;

            // WEEKLY
            case 4:
                if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
                }

                // A null list and an empty list both fail this check.
                if ((ExportTypeRecurranceList?.Count ?? 0) == 0)
                {
                    results.AddResult(new ValidationResult(WinTid.Validation_FieldNotBeEmpty, _exportTypeRecurranceList, "ExportTypeRecurranceList", null, null));

                    // The method ends here, which has the same effect as the break below because
                    // nothing follows the switch. A weekly setup can still report both the start
                    // time error and the list error.
                    return;
                }

                break;

            // MONTHLY
            case 3:
                if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
                }

                // The monthly check applies the same two rules as weekly. For example, a monthly
                // setup with the minimum start time and a null list produces two results.
                if ((ExportTypeRecurranceList?.Count ?? 0) == 0)
                {
                    results.AddResult(new ValidationResult(WinTid.Validation_FieldNotBeEmpty, _exportTypeRecurranceList, "ExportTypeRecurranceList", null, null));
                }

                break;
        }
    }
}
