/*
 * Holds one sorting rule of an export setup as a protobuf-serializable record that tracks its own
 * edits. Each of the five persisted setters raises IsChanged only when the new value differs from
 * the stored one. IsNew and IsChanged are plain flags that the caller sets and clears. The
 * parameterless constructor marks the object as new, while the full constructor marks it as
 * neither new nor changed, as for a row read back from storage.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
[ProtoContract]
public class ExportSetupSortingCargo : IPersistable
{
    private int _setupId;
    private int _criteria;
    /// <summary>
    /// A new object starts with int.MinValue here rather than zero; only the full constructor or
    /// the SortOrder setter replaces it.
    /// </summary>
    private int _sortOrder = int.MinValue;
    private int _sortType;
    private bool _generateNewFile;
    private bool _isChanged;
    private bool _isNew;

    public ExportSetupSortingCargo()
    {
        // Only IsNew is raised; IsChanged keeps its default of false.
        IsNew = true;
    }

    public ExportSetupSortingCargo(int setupID, int criteria, int sortOrder, int sortType, bool generateNewFile)
    {
        _setupId = setupID;
        _criteria = criteria;
        _sortOrder = sortOrder;
        _sortType = sortType;
        _generateNewFile = generateNewFile;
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
        get => _setupId;
        set
        {
            // Assigning the value already held leaves IsChanged as it was, and no setter ever
            // clears the flag; only the caller resets it through IsChanged.
            if (_setupId != value)
                _isChanged = true;
            _setupId = value;
        }
    }

    /// <summary>
    ///     Sorting criteria.
    /// </summary>
    [ProtoMember(2)]
    public int Criteria
    {
        get => _criteria;
        set
        {
            if (_criteria != value)
                _isChanged = true;
            _criteria = value;
        }
    }

    [ProtoMember(3)]
    public int SortOrder
    {
        get => _sortOrder;
        set
        {
            if (_sortOrder != value)
                _isChanged = true;
            _sortOrder = value;
        }
    }

    [ProtoMember(4)]
    public int SortType
    {
        get => _sortType;
        set
        {
            if (_sortType != value)
                _isChanged = true;
            _sortType = value;
        }
    }

    [ProtoMember(5)]
    public bool GenerateNewFile
    {
        get => _generateNewFile;
        set
        {
            if (_generateNewFile != value)
                _isChanged = true;
            _generateNewFile = value;
        }
    }

    /// <summary>
    /// All fields are ints and bools, so the clone is fully independent of the original and carries
    /// the same IsNew and IsChanged flags.
    /// </summary>
    public ExportSetupSortingCargo Copy() => (ExportSetupSortingCargo)MemberwiseClone();
}
