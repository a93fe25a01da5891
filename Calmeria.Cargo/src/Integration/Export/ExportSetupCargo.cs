/*
 * Holds one export setup's settings and its child lists of field formats, headers, XML and JSON
 * formats and sorting, in a form that both [Serializable] and protobuf-net can carry. Each scalar
 * setter raises a private dirty flag only when the new value differs. IsChanged ORs that flag with
 * each child list's own IsChanged, so edits inside a list count without touching the flag. Several
 * settings are stored as int or string and exposed again through enum wrappers whose setters go
 * back through the tracked properties. Several classification properties parse SetupType with
 * Enum.Parse; only the ones that test IsNullOrEmpty first tolerate an unset type.
 */
using System;
using System.Linq;
using ProtoBuf;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;

using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration.Export
{
    [Serializable]
    [ProtoContract]
    public class ExportSetupCargo : IPersistable
    {
        /// <summary>
        /// Starts as null until assigned; SetupTypeEnum throws on that, while the guarded
        /// Is...Export properties return false.
        /// </summary>
        private string _setupType;
        private bool _backupFileToDb;
        private int _selection;
        private int _format;
        private string _userId;
        private int _approvalLevel;
        private int _sumLevel;
        private bool _approvedMark;
        private bool _transferredMark;
        private bool _isChanged;
        private bool _useOtCriteria;
        private ApiConfigurationCargo _apiConfiguration;
        private string _fileEncode;
        /// <summary>
        /// Both constructors fall back to this value, but the FileEncode setter does not, so
        /// assigning null or empty later is stored as given.
        /// </summary>
        private const string DefaultFileEncode = "utf-8";
        private string _filePath;
        private int? _wageType;
        private bool _assingnedEmployees;
        private string _fileName;
        private bool _useActualPercentage;
        private RegistrationMethodEnum _registrationMethod;
        private bool _exportFromRegistrations;
        /// <summary>
        /// This int.MinValue is always replaced: the parameterless constructor writes -1 and the
        /// other constructor writes the given id.
        /// </summary>
        private int _setupId = int.MinValue;
        private string _setupName = string.Empty;
        private string _punctuationMark = string.Empty;
        private string _footer = string.Empty;
        /// <summary>
        /// The five relation lists start empty rather than null, which the IsChanged getter,
        /// Hasfield and HasPercentColumn depend on because they dereference them without checks.
        /// </summary>
        private RelationCargoList<ExportSetupFormatCargo> _setupFormat = new RelationCargoList<ExportSetupFormatCargo>();
        private RelationCargoList<ExportSetupHeaderCargo> _setupHeaderFormat = new RelationCargoList<ExportSetupHeaderCargo>();
        private RelationCargoList<ExportSetupXMLFormatCargo> _setupXmlFormat = new RelationCargoList<ExportSetupXMLFormatCargo>();
        private RelationCargoList<ExportSetupJsonFormatCargo> _setupJsonFormat = new RelationCargoList<ExportSetupJsonFormatCargo>();
        private RelationCargoList<ExportSetupSortingCargo> _setupSorting = new RelationCargoList<ExportSetupSortingCargo>();
        /// <summary>
        /// int.MinValue marks these two as not chosen; the parameterless constructor leaves them
        /// so, and ExportTransferOptionEnum maps an unset transfer option to FileArea.
        /// </summary>
        private int _exportFileAction = int.MinValue;
        private int _exportTransferOption = int.MinValue;

        /// <summary>
        /// Starts a new setup: -1 makes IsNew true and the encoding gets its default, while the
        /// transfer and file-action settings stay at int.MinValue.
        /// </summary>
        public ExportSetupCargo()
        {
            _setupId = -1;
            _fileEncode = ExportSetupCargo.DefaultFileEncode;
        }
        /// <summary>
        /// Builds a setup from stored values by writing fields directly, bypassing the setters, so
        /// the object starts unchanged; IsNew follows from whatever setupId is passed.
        /// </summary>
        public ExportSetupCargo(int setupId, string setupName, string setupType, bool backupFileToDb, int selection, int format, string punctuationMark, string footer
            , string userId, int approvalLevel, int sumLevel, bool approvedMark, bool transferredMark, int exportFileAction, int exportTransferOption, bool useOtCriteria
            , string fileEncode, string filePath, bool assingnedEmployees, string fileName, bool useActualPercentage, int? wageType
            , RegistrationMethodEnum registrationMethod, bool exportFromRegistrations = false)
        {
            _setupId = setupId;
            _setupName = setupName;
            _setupType = setupType;
            _backupFileToDb = backupFileToDb;
            _selection = selection;
            _format = format;
            _punctuationMark = punctuationMark;
            _footer = footer;
            _userId = userId;
            _approvalLevel = approvalLevel;
            _sumLevel = sumLevel;
            _approvedMark = approvedMark;
            _transferredMark = transferredMark;
            _exportFileAction = exportFileAction;
            _exportTransferOption = exportTransferOption;
            _useOtCriteria = useOtCriteria;
            _fileEncode = string.IsNullOrEmpty(fileEncode) ? ExportSetupCargo.DefaultFileEncode : fileEncode;
            _isChanged = false;

            _filePath = filePath;
            _assingnedEmployees = assingnedEmployees;
            _wageType = wageType;
            _fileName = fileName;
            _useActualPercentage = useActualPercentage;
            _registrationMethod = registrationMethod;
            _exportFromRegistrations = exportFromRegistrations;
        }

        public bool IsNew
        {
            // -1 is the only marker of a new setup; an id of 0 or int.MinValue counts as stored.
            get { return _setupId == -1; }
        }

        public bool IsChanged
        {
            // Edits inside any of the five child lists surface here through their own IsChanged;
            // the contents of ApiConfiguration are not checked, only its replacement through the
            // setter.
            get { return _isChanged || _setupFormat.IsChanged || this._setupHeaderFormat.IsChanged || _setupXmlFormat.IsChanged || _setupJsonFormat.IsChanged || _setupSorting.IsChanged; }
            // Setting false clears only this object's flag; a child list that still reports
            // changes keeps the getter true.
            set { _isChanged = value; }
        }

        /// <summary>
        /// ProtoMember numbers are wire tags: renumbering or reusing one makes previously
        /// serialized setups read into the wrong members.
        /// </summary>
        [ProtoMember(1)]
        public int SetupId
        {
            get { return _setupId; }
            // This and the setters below raise the flag only on a real change, so assigning the
            // same value twice leaves IsChanged untouched.
            set
            {
                if (_setupId != value)
                {
                    _isChanged = true;
                }
                _setupId = value;
            }
        }

        /// <summary>
        /// Enterprise Library validation requires 1 to 256 characters, with its message taken from
        /// the WinTid resources; the setter does not enforce this, so the default empty name fails
        /// only when validation runs.
        /// </summary>
        [StringLengthValidator(1, 256, MessageTemplateResourceType = typeof(Calmeria.Resources.WinTid),
            MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        [ProtoMember(2)]
        public string SetupName
        {
            get { return _setupName; }
            set
            {
                if (_setupName != value)
                {
                    _isChanged = true;
                }
                _setupName = value;
            }
        }

        [ProtoMember(3)]
        public string SetupType
        {
            get { return _setupType; }
            set
            {
                if (_setupType != value)
                {
                    _isChanged = true;
                }
                _setupType = value;
            }
        }

        [ProtoMember(4)]
        public bool BackupFileToDb
        {
            get { return _backupFileToDb; }
            set
            {
                if (_backupFileToDb != value)
                {
                    _isChanged = true;
                }
                _backupFileToDb = value;
            }
        }

        [ProtoMember(5)]
        public int Selection
        {
            get { return _selection; }
            set
            {
                if (_selection != value)
                {
                    _isChanged = true;
                }
                _selection = value;
            }
        }

        [ProtoMember(6)]
        public int Format
        {
            get { return _format; }
            set
            {
                if (_format != value)
                {
                    _isChanged = true;
                }
                _format = value;
            }
        }

        [ProtoMember(7)]
        public string PunctuationMark
        {
            get { return _punctuationMark; }
            set
            {
                if (_punctuationMark != value)
                {
                    _isChanged = true;
                }
                _punctuationMark = value;
            }
        }

        [ProtoMember(8)]
        public string Footer
        {
            get { return _footer; }
            set
            {
                if (_footer != value)
                {
                    _isChanged = true;
                }
                _footer = value;
            }
        }

        [ProtoMember(9)]
        public string UserId
        {
            get { return _userId; }
            set
            {
                if (_userId != value)
                {
                    _isChanged = true;
                }
                _userId = value;
            }
        }

        [ProtoMember(10)]
        public int ApprovalLevel
        {
            get { return _approvalLevel; }
            set
            {
                if (_approvalLevel != value)
                {
                    _isChanged = true;
                }
                _approvalLevel = value;
            }
        }

        [ProtoMember(11)]
        public int SumLevel
        {
            get { return _sumLevel; }
            set
            {
                if (_sumLevel != value)
                {
                    _isChanged = true;
                }
                _sumLevel = value;
            }
        }


        [ProtoMember(12)]
        public bool ApprovedMark
        {
            get { return _approvedMark; }
            set
            {
                if (_approvedMark != value)
                {
                    _isChanged = true;
                }
                _approvedMark = value;
            }
        }

        [ProtoMember(13)]
        public bool TransferredMark
        {
            get { return _transferredMark; }
            set
            {
                if (_transferredMark != value)
                {
                    _isChanged = true;
                }
                _transferredMark = value;
            }
        }

        [ProtoMember(14)]
        public RelationCargoList<ExportSetupFormatCargo> SetupFormat
        {
            get { return _setupFormat; }
            // Replacing the list marks the setup changed when != reports a difference; edits made
            // inside the list are tracked by the list itself.
            set
            {
                if (_setupFormat != value)
                {
                    _isChanged = true;
                }
                _setupFormat = value;
            }
        }

        [ProtoMember(15)]
        public RelationCargoList<ExportSetupHeaderCargo> SetupHeaderFormat
        {
            get { return _setupHeaderFormat; }
            set
            {
                if (_setupHeaderFormat != value)
                {
                    _isChanged = true;
                }
                _setupHeaderFormat = value;
            }
        }

        public ExportSetupCargo Copy()
        {
            // MemberwiseClone is shallow: the copy shares the relation lists, ApiConfiguration,
            // PfieldFilter and AssignedEmployees with the original, so edits to those show through
            // both.
            return (ExportSetupCargo)MemberwiseClone();
        }
        [ProtoMember(16)]
        public RelationCargoList<ExportSetupXMLFormatCargo> SetupXmlFormat
        {
            get { return this._setupXmlFormat; }
            set { if (_setupXmlFormat != value) { _isChanged = true; } _setupXmlFormat = value; }
        }
        [ProtoMember(17)]
        public int ExportFileAction
        {
            get { return this._exportFileAction; }
            set { if (_exportFileAction != value) { _isChanged = true; } this._exportFileAction = value; }
        }
        [ProtoMember(18)]
        public int ExportTransferOption
        {
            get { return this._exportTransferOption; }
            set { if (_exportTransferOption != value) { _isChanged = true; } this._exportTransferOption = value; }
        }
        public ExportSetupTransfer ExportTransferOptionEnum
        {
            // Unset (int.MinValue) maps to FileArea, and 1 yields API only for the Json format;
            // for example, 1 with the XML format gives FileArea. Any other value is cast straight
            // to ExportSetupTransfer without a range check.
            get
            {
                if (ExportTransferOption == int.MinValue)
                    return ExportSetupTransfer.FileArea;
                if (ExportTransferOption == 1)
                {
                    if (FormatEnum != ExportSetupFormatEnum.Json)
                        return ExportSetupTransfer.FileArea;
                    return ExportSetupTransfer.API;
                }
                return (ExportSetupTransfer)ExportTransferOption;
            }
        }
        [ProtoMember(19)]
        public bool UseOtCriteria
        {
            get { return this._useOtCriteria; }
            set { if (_useOtCriteria != value) { _isChanged = true; } this._useOtCriteria = value; }
        }
        [ProtoMember(20)]
        public string FileEncode
        {
            get { return this._fileEncode; }
            set { if (_fileEncode != value) { _isChanged = true; } this._fileEncode = value; }
        }
        [ProtoMember(21)]
        public string FilePath
        {
            get { return this._filePath; }
            set { if (_filePath != value) { _isChanged = true; } this._filePath = value; }
        }
        [ProtoMember(22)]
        public int? WageType
        {
            get { return this._wageType; }
            set { if (_wageType != value) { _isChanged = true; } this._wageType = value; }
        }
        [ProtoMember(23)]
        public bool AssignedEmployeesOnly
        {
            // The public name differs from the backing field; the property is what protobuf-net
            // serializes as tag 23.
            get { return this._assingnedEmployees; }
            set { if (_assingnedEmployees != value) { _isChanged = true; } this._assingnedEmployees = value; }
        }
        [ProtoMember(24)]
        public string FileName
        {
            get { return _fileName; }
            set { if (_fileName != value) { _isChanged = true; } _fileName = value; }
        }
        [ProtoMember(25)]
        public RelationCargoList<ExportSetupSortingCargo> SetupSorting
        {
            get { return this._setupSorting; }
            set { if (_setupSorting != value) { _isChanged = true; } this._setupSorting = value; }
        }
        [ProtoMember(26)]
        public bool UseActualPercentage
        {
            get { return _useActualPercentage; }
            set { if (_useActualPercentage != value) { _isChanged = true; } _useActualPercentage = value; }
        }
        /// <summary>
        /// PfieldFilter and AssignedEmployees have no ProtoMember, so protobuf-net leaves them out,
        /// and setting them never touches the dirty flag.
        /// </summary>
        public PfieldFilter PfieldFilter { get; set; }
        [ProtoMember(27)]
        public RegistrationMethodEnum RegistrationMethod
        {
            get
            {
                return _registrationMethod;
            }
            set
            {
                if (_registrationMethod != value) { _isChanged = true; }
                _registrationMethod = value;
            }
        }
        [ProtoMember(28)]
        public bool ExportFromRegistrations
        {
            get { return _exportFromRegistrations; }
            set
            {
                if (_exportFromRegistrations != value)
                    _isChanged = true;
                _exportFromRegistrations = value;
            }
        }
        [ProtoMember(29)]
        public RelationCargoList<ExportSetupJsonFormatCargo> SetupJsonFormat
        {
            get
            {
                return this._setupJsonFormat;
            }
            set
            {
                if (_setupJsonFormat != value) { _isChanged = true; }
                _setupJsonFormat = value;
            }
        }
        [ProtoMember(30)]
        public ApiConfigurationCargo ApiConfiguration
        {
            get { return this._apiConfiguration; }
            set
            {
                // Only replacing the configuration object counts as a change; edits inside it do
                // not reach IsChanged.
                if (_apiConfiguration != value) { _isChanged = true; }
                this._apiConfiguration = value;
            }
        }
        public EmployeeAssignmentCargoDictionaryList AssignedEmployees { get; set; }
        /// <summary>
        /// These format tests compare the raw Format int, so they give a plain false for values
        /// outside the enum.
        /// </summary>
        public bool IsFixedFormat { get { return this.Format == (int)ExportSetupFormatEnum.FixedLength; } }
        /// <summary>
        /// Only the Separated format counts as separated here.
        /// </summary>
        public bool IsSeparatedFormat { get { return this.Format == (int)ExportSetupFormatEnum.Separated; } }
        public bool IsVariousExport
        {
            // The empty check keeps Enum.Parse from throwing, so an unset type reports false.
            get { return !string.IsNullOrEmpty(this.SetupType) && IsVariousExportType(this.SetupTypeEnum); }
        }
        public static bool IsVariousExportType(ExportTypeEnum exportType)
        {
            // This set is C, L and P, the same as IsVariousSetup.
            return exportType == ExportTypeEnum.C || exportType == ExportTypeEnum.L || exportType == ExportTypeEnum.P;
        }
        public static bool IsAbsenceExportType(ExportTypeEnum exportType) { return exportType == ExportTypeEnum.F; }
        /// <summary>
        /// Uses the same guard as IsVariousExport: an unset type gives false instead of an
        /// exception.
        /// </summary>
        public bool IsSchemaTimeExport { get { return !string.IsNullOrEmpty(this.SetupType) && this.SetupTypeEnum == ExportTypeEnum.A; } }
        public bool IsAbsenceExport { get { return !string.IsNullOrEmpty(this.SetupType) && IsAbsenceExportType(this.SetupTypeEnum); } }
        public bool IsXmlFormat { get { return this.Format == (int)ExportSetupFormatEnum.XML; } }
        public bool IsJsonFormat { get { return Format == (int)ExportSetupFormatEnum.Json; } }

        public bool IsTableExport
        {
            get { return this.Format == (int)ExportSetupFormatEnum.Table;}
        }
        public bool HasTransactionCounter
        {
            // True when field id 105 appears in the fixed, XML or JSON format lists.
            get { return this.Hasfield(105); }
        }

        public bool Hasfield(int fieldId){
             // Union merges the field ids of the three format lists without duplicates, and Any
             // stops at the first match; the header and sorting lists are not searched.
             return this._setupFormat.Select(x => x.FieldID).Union(this._setupXmlFormat.Select(x => x.FieldID)).Union(this._setupJsonFormat.Select(x => x.FieldID)).Any(x => x == fieldId);
        }
        public ExportTypeEnum SetupTypeEnum
        {
            // Enum.Parse is case-sensitive here and throws on null, empty or any name outside
            // ExportTypeEnum. The setter writes value.ToString(); for example, ExportTypeEnum.F
            // becomes "F", which parses back to the same member.
            get { return (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), this.SetupType); }
            set { SetupType = value.ToString(); }
        }
        public ExportFileActionEnum ExportFileActionEnum
        {
            // These wrappers are plain casts with no range check; each setter goes through its int
            // property, so changes are still tracked.
            get { return (ExportFileActionEnum)(ExportFileAction); }
            set { ExportFileAction = (int)value; }
        }
        public ExportSetupFormatEnum FormatEnum
        {
            get { return (ExportSetupFormatEnum)Format; }
            set { Format = (int)value; }
        }

        public ExportSetupSelectionEnum SelectionEnum
        {
            get { return (ExportSetupSelectionEnum)Selection; }
            set { Selection = (int)value; }
        }

        public ExportSetupApprovalLevel ApprovalLevelEnum
        {
            get { return (ExportSetupApprovalLevel)ApprovalLevel; }
            set { ApprovalLevel = (int)value; }
        }

        public ExportSetupSumLevel SumLevelEnum
        {
            get { return (ExportSetupSumLevel)SumLevel; }
            set { SumLevel = (int)value; }
        }

        /// <summary>
        /// Parses SetupType directly, so it needs a valid type name; IsAbsenceExport is the guarded
        /// form.
        /// </summary>
        public bool IsAbsenceSetup { get { return this.SetupTypeEnum == ExportTypeEnum.F; } }
        public bool IsVariousSetup 
        { 
            // Also unguarded against an empty SetupType.
            get { return this.SetupTypeEnum == ExportTypeEnum.P || this.SetupTypeEnum == ExportTypeEnum.C || this.SetupTypeEnum == ExportTypeEnum.L; } 
        }
        public bool HasPercentColumn
        {
            get
            {
                // Only F setups can have this column; any other type returns false before the
                // lists are read.
                if (this.SetupTypeEnum != ExportTypeEnum.F)
                    return false;
                // Each check looks for field id 11 only in the list that matches the current
                // format. Separated and Table formats fall through to false; for example, an F
                // setup with field 11 in SetupFormat but a Separated format returns false.
                if (this.IsFixedFormat)
                    if (_setupFormat.Any(x => x.FieldID == 11))
                        return true;
                if (this.IsXmlFormat)
                    if (_setupXmlFormat.Any(x => x.FieldID == 11))
                        return true;
                if (this.IsJsonFormat)
                    if (_setupJsonFormat.Any(x => x.FieldID == 11))
                        return true;
                return false;
            }
        }
    }
}
