/*
 * Describes one node of an export's XML layout and tracks edits the same way as the other setup
 * records: a setter raises IsChanged only on a real change, and IsNew is a plain flag.
 * CreateHierarchy turns a flat list of nodes into a tree. It links each node under the node whose
 * FieldOrderID equals its ParentFieldOrderID, and it returns the single root. Children carries no
 * ProtoMember, so protobuf-net leaves the tree out of the serialized form, and only
 * CreateHierarchy fills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
[ProtoContract]
public class ExportSetupXMLFormatCargo : IPersistable
{
    private int _setupID;
    private int _fieldID;
    private int _fieldOrderID;
    private int _xmlNodeTypeID;
    private int _parentFieldOrderID;
    private string _xmlFieldName = string.Empty;
    private string _fieldValue = string.Empty;
    private string _format = string.Empty;
    private bool _isChanged;
    private bool _isNew;

    /// <summary>
    /// The list starts empty and is only appended to. Calling CreateHierarchy again on the same
    /// objects adds every child a second time.
    /// </summary>
    public List<ExportSetupXMLFormatCargo> Children { get; } = [];

    public ExportSetupXMLFormatCargo()
    {
        // The parameterless constructor sets the field directly, with the same effect as setting
        // IsNew.
        _isNew = true;
    }

    public ExportSetupXMLFormatCargo(int setupID, int fieldID, int fieldOrderID, int xmlNodeTypeID, int parentFieldOrderID, string xmlFieldName, string fieldValue, string format)
    {
        _setupID = setupID;
        _fieldID = fieldID;
        _fieldOrderID = fieldOrderID;
        _xmlNodeTypeID = xmlNodeTypeID;
        _parentFieldOrderID = parentFieldOrderID;
        _xmlFieldName = xmlFieldName;
        _fieldValue = fieldValue;
        _format = format;
        _isNew = false;
        _isChanged = false;
    }

    public bool IsNew
    {
        get => _isNew;
        set => _isNew = value;
    }

    public bool IsChanged
    {
        get => _isChanged;
        set => _isChanged = value;
    }

    /// <summary>
    ///     Export setup ID.
    /// </summary>
    [ProtoMember(1)]
    public int SetupID
    {
        get => _setupID;
        set
        {
            if (_setupID != value)
                _isChanged = true;
            _setupID = value;
        }
    }

    /// <summary>
    ///     Field ID.
    /// </summary>
    [ProtoMember(2)]
    public int FieldID
    {
        get => _fieldID;
        set
        {
            if (_fieldID != value)
                _isChanged = true;
            _fieldID = value;
        }
    }

    /// <summary>
    ///     Field order ID.
    /// </summary>
    [ProtoMember(3)]
    public int FieldOrderID
    {
        get => _fieldOrderID;
        set
        {
            if (_fieldOrderID != value)
                _isChanged = true;
            _fieldOrderID = value;
        }
    }

    /// <summary>
    ///     XML node type ID.
    /// </summary>
    [ProtoMember(4)]
    public int XmlNodeTypeID
    {
        get => _xmlNodeTypeID;
        set
        {
            if (_xmlNodeTypeID != value)
                _isChanged = true;
            _xmlNodeTypeID = value;
        }
    }

    /// <summary>
    ///     Parent field order ID.
    /// </summary>
    [ProtoMember(5)]
    public int ParentFieldOrderID
    {
        get => _parentFieldOrderID;
        set
        {
            if (_parentFieldOrderID != value)
                _isChanged = true;
            _parentFieldOrderID = value;
        }
    }

    /// <summary>
    ///     XML field name.
    /// </summary>
    [ProtoMember(6)]
    public string XmlFieldName
    {
        get => _xmlFieldName;
        set
        {
            // String != compares by value, so a change from null to an empty string counts as a
            // change.
            if (_xmlFieldName != value)
                _isChanged = true;
            _xmlFieldName = value;
        }
    }

    /// <summary>
    ///     Field value.
    /// </summary>
    [ProtoMember(7)]
    public string FieldValue
    {
        get => _fieldValue;
        set
        {
            if (_fieldValue != value)
                _isChanged = true;
            _fieldValue = value;
        }
    }

    /// <summary>
    ///     Format.
    /// </summary>
    [ProtoMember(8)]
    public string Format
    {
        get => _format;
        set
        {
            if (_format != value)
                _isChanged = true;
            _format = value;
        }
    }

    #region Object overrides
    public override string ToString()
    {
        // Shows the name together with the three IDs that place the node in the tree, plus its
        // node type.
        return $"{XmlFieldName}: fieldId {FieldID},  fieldOrderId: {FieldOrderID}, parent: {ParentFieldOrderID},  XML NodeType: {XmlNodeTypeID}";
    }

    #endregion

    /// <summary>
    /// For example, take nodes with (FieldOrderID, ParentFieldOrderID) of (1,0), (2,1), (3,2) and
    /// (4,1), where the first node has FieldID 1001. The result is root 1 with Children [2,4], and
    /// node 2 has Children [3].
    /// </summary>
    public static ExportSetupXMLFormatCargo CreateHierarchy(IEnumerable<ExportSetupXMLFormatCargo> setupCargoes)
    {
        // The input is enumerated only once. The dictionary, the root lookup and the loop
        // therefore all work on the same instances, so the children are attached to objects that
        // are reachable from the returned root.
        var setupDict = setupCargoes.ToList();

        // ToDictionary throws ArgumentException if two nodes share a FieldOrderID, so FieldOrderID
        // must be unique within one setup list.
        var flatlist = setupDict.ToDictionary(x => x.FieldOrderID, x => x);

        // Single throws InvalidOperationException when no node, or more than one node, matches all
        // three conditions.
        var root = setupDict.Single(x => x.FieldID == 1001 && x.FieldOrderID == 1 && x.ParentFieldOrderID == 0);

        // Nodes with a ParentFieldOrderID of zero or below are never attached, apart from the root
        // itself. Sorting by FieldOrderID keeps each Children list in ascending FieldOrderID
        // order.
        foreach (var item in setupDict.Where(x => x.ParentFieldOrderID > 0).OrderBy(x => x.FieldOrderID))
        {
            // A node whose parent is absent is skipped without an error. That node and anything
            // attached below it cannot be reached from the root.
            if (!flatlist.TryGetValue(item.ParentFieldOrderID, out var parent)) continue;

            parent.Children.Add(item);
        }

        return root;
    }
}
