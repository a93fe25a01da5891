/*
 * Holds the schedule and folder settings for one import type, with change tracking and Enterprise
 * Library validation. Every setter compares the new value with the old one and sets IsChanged only
 * when they differ; otherwise IsChanged and IsNew are left to the caller. The parameterless
 * constructor marks the object new, and the others mark it existing. Attribute validators cover
 * ranges and string lengths. The two self-validation methods add rules that depend on other
 * fields: DaysOld is checked only when old files may be deleted, and the recurrence option decides
 * which schedule fields are required.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration
{
  [Serializable]
  [HasSelfValidation]
  public class ImportTypeConfigurationCargo : IPersistable
  {
    private int _importTypeID;
    private string _pickupFolder = string.Empty;
    private string _backupFolder = string.Empty;
    private bool _canDeleteOldFiles;
    /// <summary>
    /// Int32.MinValue marks an unset day count; if CanDeleteOldFiles is true, this value fails the
    /// 1 to 732 check.
    /// </summary>
    private int _daysOld = Int32.MinValue;
    private int _recurrenceOption;
    private DateTime _executionStartTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
    /// <summary>
    /// Int32.MinValue marks an unset execution day.
    /// </summary>
    private int _executionDay = Int32.MinValue;
    private RelationList<int, int> _importTypeRecurranceList;
    private bool _isChanged;
    private bool _isNew;
    private DateTime _lastRunTime = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

    /// <summary>
    /// Only this constructor marks the object new, and it leaves ImportTypeRecurranceList null.
    /// </summary>
    public ImportTypeConfigurationCargo()
    {
      _isChanged = false;
      _isNew = true;
      _canDeleteOldFiles = false;
    }

    /// <summary>
    /// Marks the object existing and unchanged; the recurrence list is stored by reference.
    /// </summary>
    public ImportTypeConfigurationCargo(int importTypeID, string pickupFolder, string backupFolder, bool canDeleteOldFiles,
                                        int daysOld, int recurrenceOption, DateTime executionStartTime, int executionDay, RelationList<int, int> importTypeRecurranceList, DateTime lastRunTime)
    {
      _isChanged = false;
      _isNew = false;
      _importTypeID = importTypeID;
      _pickupFolder = pickupFolder;
      _backupFolder = backupFolder;
      _canDeleteOldFiles = canDeleteOldFiles;
      _daysOld = daysOld;
      _recurrenceOption = recurrenceOption;
      _executionStartTime = executionStartTime;
      _executionDay = executionDay;
      _importTypeRecurranceList = importTypeRecurranceList;
      _executionDay = executionDay;
      _lastRunTime = lastRunTime;
    }

    /// <summary>
    /// Leaves ImportTypeRecurranceList null, so validating recurrence option 3 or 4 on such an
    /// instance reports the list as empty.
    /// </summary>
    public ImportTypeConfigurationCargo(int importTypeID, string pickupFolder, string backupFolder, bool canDeleteOldFiles,
                                        int daysOld, int recurrenceOption, DateTime executionStartTime, int executionDay, DateTime lastRunTime)
    {
      _isChanged = false;
      _isNew = false;
      _importTypeID = importTypeID;
      _pickupFolder = pickupFolder;
      _backupFolder = backupFolder;
      _canDeleteOldFiles = canDeleteOldFiles;
      _daysOld = daysOld;
      _recurrenceOption = recurrenceOption;
      _executionStartTime = executionStartTime;
      _executionDay = executionDay;
      _executionDay = executionDay;
      _lastRunTime = lastRunTime;
    }

    /// <summary>
    /// Both bounds are inclusive, so IDs 1 through 6 pass and the default 0 from the parameterless
    /// constructor fails.
    /// </summary>
    [RangeValidator(1, RangeBoundaryType.Inclusive, 6, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
    public int ImportTypeID
    {
      get { return _importTypeID; }
      set
      {
        // Assigning the same value again leaves IsChanged as it was; setters only ever set the
        // flag, never clear it.
        if (_importTypeID != value)
        {
          _isChanged = true;
        }
        _importTypeID = value;
      }
    }

    /// <summary>
    /// Both bounds are inclusive, so the empty default fails and paths of 1 to 260 characters pass.
    /// </summary>
    [StringLengthValidator(1, 260, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
    public string PickupFolder
    {
      get { return _pickupFolder; }
      set
      {
        if (_pickupFolder != value)
        {
          _isChanged = true;
        }
        _pickupFolder = value;
      }
    }

      [StringLengthValidator(1, 260, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
    public string BackupFolder
    {
      get { return _backupFolder; }
      set
      {
        if (_backupFolder != value)
        {
          _isChanged = true;
        }
        _backupFolder = value;
      }
    }

    [ObjectValidator]
    public bool CanDeleteOldFiles
    {
      get { return _canDeleteOldFiles; }
      set
      {
        if (_canDeleteOldFiles != value)
        {
          _isChanged = true;
        }
        _canDeleteOldFiles = value;
      }
    }
    public int DaysOld
    {
      get { return _daysOld; }
      set
      {
        if (_daysOld != value)
        {
          _isChanged = true;
        }
        _daysOld = value;
      }
    }
    /// <summary>
    /// Options 1 through 4 pass here; options 2, 3 and 4 get further checks in
    /// ValidateRecurrencePattern.
    /// </summary>
    [RangeValidator(1, RangeBoundaryType.Inclusive, 4, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
    public int RecurrenceOption
    {
      get { return _recurrenceOption; }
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
      get { return _executionStartTime; }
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
      get { return _executionDay; }
      set
      {
        if (_executionDay != value)
        {
          _isChanged = true;
        }
        _executionDay = value;
      }
    }
    
    public RelationList<int, int> ImportTypeRecurranceList
    {
      get { return _importTypeRecurranceList; }
      set
      {
        // Compares references only. Assigning a different list with the same entries marks a
        // change, while adding or removing entries in the current list does not.
        if (!ReferenceEquals(_importTypeRecurranceList, value))
        {
          _isChanged = true;
        }
        _importTypeRecurranceList = value;
      }
    }

    public DateTime LastRunTime
    {
      get { return _lastRunTime; }
      set
      {
        if (_lastRunTime != value)
        {
          _isChanged = true;
        }
        _lastRunTime = value;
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

    /// <summary>
    /// Makes a shallow copy: the copy shares the recurrence list with the original, so changes made
    /// inside that list show in both. IsChanged and IsNew are copied as they stand.
    /// </summary>
    public ImportTypeConfigurationCargo Copy()
    {
      return ((ImportTypeConfigurationCargo) MemberwiseClone());
    }

    #region Self Validation
    [SelfValidationAttribute]
    public void ValidateCanDeleteFilesOlderThan(ValidationResults results)
    {
      if (CanDeleteOldFiles)
      {
        // Checked only when old files may be deleted. For example, DaysOld 0 or 733 adds a result,
        // while 1 and 732 do not.
        if (DaysOld < 1 || DaysOld > 732)
        {
          results.AddResult(new ValidationResult(WinTid.Validation_FieldValueMustBeBetween, _daysOld, "DaysOld", null, null));
        }
      }
    }

    [SelfValidationAttribute]
    public void ValidateRecurrencePattern(ValidationResults results)
    {
      // Option 1 and any other value add no results. Option 2 needs only a start time, while
      // options 3 and 4 need a start time and a non-empty recurrence list.
      switch (_recurrenceOption)
      {
        case 2:
          // A start time equal to the minimum constant counts as not set; that constant is also
          // the field's start value, so a never-set time fails.
          if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
          {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
          }
          break;

        case 4:
          if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
          {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
          }
          // The null test comes first, so Count is read only when a list exists.
          if (ImportTypeRecurranceList == null || ImportTypeRecurranceList.Count == 0)
          {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldNotBeEmpty, _importTypeRecurranceList, "ImportTypeRecurranceList", null, null));
          }
          break;

        case 3:
          if (ExecutionStartTime <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
          {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldMustBeValidDateTime, _executionStartTime, "ExecutionStartTime", null, null));
          }
          if (ImportTypeRecurranceList == null || ImportTypeRecurranceList.Count == 0)
          {
            results.AddResult(new ValidationResult(WinTid.Validation_FieldNotBeEmpty, _importTypeRecurranceList, "ImportTypeRecurranceList", null, null));
          }
          break;

      }
    }
    #endregion
  }
}
