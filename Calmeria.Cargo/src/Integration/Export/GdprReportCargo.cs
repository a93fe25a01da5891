/*
 * Describes one table for a GDPR report: its name, an optional key link to another table through a
 * primary key and foreign key column, and the columns that hold sensitive data. Only the table
 * name is required by the constructor. The other arguments default to null, and TableNameSuffix is
 * never set here.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
public class GdprReportCargo
{
    private string _tableName;
    private string _primaryKeyTable;
    private string _primaryKeyColumn;
    private string _foreignKeyColumn;
    private List<string> _sensitiveDataColumns;

    public GdprReportCargo(string tableName, string primaryKeyTable = null, string primaryKeyColumn = null, string foreignKeyColumn = null, List<string> sensitiveDataColumns = null)
    {
        _tableName = tableName;
        _primaryKeyTable = primaryKeyTable;
        _primaryKeyColumn = primaryKeyColumn;
        _foreignKeyColumn = foreignKeyColumn;
        // The caller's list is stored by reference, not copied, and may be null.
        _sensitiveDataColumns = sensitiveDataColumns;
    }

    /// <summary>
    /// The constructor does not set this, so it stays null until it is assigned.
    /// </summary>
    public string TableNameSuffix  { get; set; }

    public string TableName
    {
        get => _tableName;
        set => _tableName = value;
    }

    public string PrimaryKeyTable
    {
        get => _primaryKeyTable;
        set => _primaryKeyTable = value;
    }

    public string PrimaryKeyColumn
    {
        get => _primaryKeyColumn;
        set => _primaryKeyColumn = value;
    }

    public string ForeignKeyColumn
    {
        get => _foreignKeyColumn;
        set => _foreignKeyColumn = value;
    }

    public List<string> SensitiveDataColumns
    {
        get => _sensitiveDataColumns;
        set => _sensitiveDataColumns = value;
    }
}
