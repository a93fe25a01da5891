/*
 * Holds the inputs for one manually started import: the import type, the file to import and the
 * backup folder, each checked by Enterprise Library validation attributes. Unlike the scheduled
 * import configuration, it keeps no change flags, and its setters store values as given.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration
{
  [System.Serializable]
  public class ManualImportCargo
  {
    private int _importTypeID;
    private string _filetoImport = string.Empty;
    private string _backupFolder = string.Empty;

    public ManualImportCargo()
    {
    }

    public ManualImportCargo(int importTypeID, string filetoimport, string backupFolder)
    {
      _importTypeID = importTypeID;
      _filetoImport = filetoimport;
      _backupFolder = backupFolder;
    }

    /// <summary>
    /// IDs 1 through 6 pass; the default 0 from the parameterless constructor fails.
    /// </summary>
    [RangeValidator(1, RangeBoundaryType.Inclusive, 6, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
    public int ImportTypeID
    {
      get { return _importTypeID; }
      set { _importTypeID = value; }
    }

    /// <summary>
    /// Lengths from 1 to 260 inclusive pass, so the empty default fails until a path is set.
    /// </summary>
    [StringLengthValidator(1, 260, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
    public string Filetoimport
    {
      get { return _filetoImport; }
      set { _filetoImport = value; }
    }

    [StringLengthValidator(1, 260, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
    [ValidatorComposition(CompositionType.And)]
    public string BackupFolder
    {
      get { return _backupFolder; }
      set { _backupFolder = value; }
    }

  }
}
