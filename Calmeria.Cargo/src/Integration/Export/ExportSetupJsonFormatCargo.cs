/*
 * Holds one node of a JSON export layout and tracks whether it has been edited, in the same way as
 * the other export row types. The default constructor marks the node new. The full constructor
 * loads a stored node with IsNew and IsChanged both false. Every contract setter raises _isChanged
 * only when the value differs, and only the IsChanged setter lowers it. IsNew and IsChanged have
 * no ProtoMember tag, so protobuf does not carry them.
 */
using System;
using ProtoBuf;

using Microsoft.Practices.EnterpriseLibrary.Validation;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Integration.Export
{
  /// <summary>
  /// One node in a JSON export layout. ParentFieldOrderID points at the FieldOrderID of the parent
  /// node, which is how the tree is built.
  /// </summary>
  [Serializable]
  [ProtoContract]
  public class ExportSetupJsonFormatCargo : IPersistable
  {
    #region Private fields ----------------------------------------

    private int _setupId;
    private int _fieldId;
    private int _fieldOrderId;
    private string _jsonFieldName = string.Empty;
    private string _fieldValue = string.Empty;
    private string _format = string.Empty;
    /// <summary>
    /// After the default constructor, this holds the enum's zero value and _parentFieldOrderId
    /// holds 0, until a setter assigns them.
    /// </summary>
    private JsonNodeTypeEnum _jsonNodeTypeId;
    private int _parentFieldOrderId;
    private bool _isChanged;
    private bool _isNew;

    #endregion Private fields


    #region Constructors ------------------------------------------

    public ExportSetupJsonFormatCargo()
    {
      // This assigns the field directly instead of going through the IsNew property. Either way,
      // only the flag is stored.
      _isNew = true;
    }

    /// <summary>
    /// Loaded rows start as not new and unchanged. The fields are assigned directly so the setters'
    /// change tracking does not fire.
    /// </summary>
    public ExportSetupJsonFormatCargo(int setupId, int fieldId, int fieldOrderId, JsonNodeTypeEnum jsonNodeTypeId, int parentFieldOrderId, string jsonFieldName, string fieldValue, string format)
    {
      _setupId = setupId;
      _fieldId = fieldId;
      _fieldOrderId = fieldOrderId;
      // A null jsonFieldName, fieldValue or format is stored as null, which replaces the
      // empty-string defaults.
      _jsonFieldName = jsonFieldName;
      _fieldValue = fieldValue;
      _format = format;
      _isNew = false;
      _isChanged = false;
      _jsonNodeTypeId = jsonNodeTypeId;
      _parentFieldOrderId = parentFieldOrderId;
    }
    #endregion Constructors

    public bool IsNew
    {
      get { return _isNew; }
      set { _isNew = value; }
    }

    public bool IsChanged
    {
      get { return _isChanged; }
      set { _isChanged = value; }
    }

    [ProtoMember(1)]
    public int SetupID
    {
      get { return _setupId; }
      set
      {
        if (_setupId != value)
        {
          _isChanged = true;
        }
        _setupId = value;
      }
    }

    [ProtoMember(2)]
    public int FieldID
    {
      get { return _fieldId; }
      set
      {
        if (_fieldId != value)
        {
          _isChanged = true;
        }
        _fieldId = value;
      }
    }

    [ProtoMember(3)]
    public int FieldOrderID
    {
      get { return _fieldOrderId; }
      set
      {
        if (_fieldOrderId != value)
        {
          _isChanged = true;
        }
        _fieldOrderId = value;
      }
    }

    [ProtoMember(4)]
    public JsonNodeTypeEnum JsonNodeTypeId
    {
      get { return _jsonNodeTypeId; }
      set
      {
        // Enum values compare by their underlying number. A value cast from an undefined number is
        // stored and tracked like any other value.
        if (_jsonNodeTypeId != value)
        {
          _isChanged = true;
        }
        _jsonNodeTypeId = value;
      }
    }

    /// <summary>
    /// Must match another row's FieldOrderID in the same setup for the node to nest under it.
    /// </summary>
    [ProtoMember(5)]
    public int ParentFieldOrderID
    {
      get { return _parentFieldOrderId; }
      set
      {
        // The setter does not look at other rows. Any value is stored, including one that matches
        // no FieldOrderID in the setup.
        if (_parentFieldOrderId != value)
        {
          _isChanged = true;
        }
        _parentFieldOrderId = value;
      }
    }

    [ProtoMember(6)]
    public string JsonFieldName
    {
      get { return _jsonFieldName; }
      set
      {
        if (_jsonFieldName != value)
        {
          _isChanged = true;
        }
        _jsonFieldName = value;
      }
    }

    [ProtoMember(7)]
    public string FieldValue
    {
      get { return _fieldValue; }
      set
      {
        if (_fieldValue != value)
        {
          _isChanged = true;
        }
        _fieldValue = value;
      }
    }

    [ProtoMember(8)]
    public string Format
    {
      get { return _format; }
      set
      {
        // Null and "" are different strings here. Assigning "" to a Format loaded as null marks
        // the node changed, even though both look blank.
        if (_format != value)
        {
          _isChanged = true;
        }
        _format = value;
      }
    }

  }
}
