/*
 * Exposes the current row of an IDataReader as typed properties: integer ids, a JSON node type,
 * and string field name, value and format, in the columns the private enum lists. As in the
 * sibling readers, the enum type goes to DataReaderWrapper, and each getter reads dataReader at
 * indexArray[(int)member] and then converts the value with a DataHelper helper.
 */
using System.Data;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration {
  public class ExportSetupJsonFormatReader : DataReaderWrapper {
    /// <summary>
    /// Values run from 0 to 7 in declaration order; an inserted or moved member shifts the slot of
    /// every getter after it.
    /// </summary>
    private enum ExportSetupJsonFormatReaderEnum {
      setup_id = 0,
      field_id,
      field_order_id,
      json_node_type_id,
      parent_field_order_id,
      json_field_name,
      field_value,
      format
    }

    public ExportSetupJsonFormatReader(IDataReader reader)
        : base(reader, typeof(ExportSetupJsonFormatReaderEnum)) { }

    public int SetupId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.setup_id]]);
      }
    }

    public int FieldId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.field_id]]);
      }
    }

    public int FieldOrderId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.field_order_id]]);
      }
    }

    /// <summary>
    /// The cast does not check the integer, so a value with no JsonNodeTypeEnum member, including
    /// whatever Null2IntMin returns for a null column, still comes back as a JsonNodeTypeEnum
    /// value.
    /// </summary>
    public JsonNodeTypeEnum JsonNodeTypeId {
      get {
        return (JsonNodeTypeEnum)DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.json_node_type_id]]);
      }
    }

    public int ParentFieldOrderId {
      get {
        return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.parent_field_order_id]]);
      }
    }

    public string JsonFieldName {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.json_field_name]]);
      }
    }

    public string FieldValue {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.field_value]]);
      }
    }    
    
    public string Format {
      get {
        return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupJsonFormatReaderEnum.format]]);
      }
    }
  }
}
