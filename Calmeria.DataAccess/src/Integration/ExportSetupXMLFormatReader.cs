/*
 * Exposes each row of an IDataReader as typed properties describing one field of an XML export
 * layout: setup, field, field order, node type, parent field order, XML name, value and format.
 * The private enum is passed to the DataReaderWrapper base, and every getter finds its column slot
 * in the inherited indexArray by that enum member's position, then converts the current row's
 * value through a DataHelper method.
 */
namespace Calmeria.DataAccess.Integration
{
    using System;
    using System.Data;
    using SupportLibrary.Data;

    public class ExportSetupXMLFormatReader : DataReaderWrapper
    {
        /// <summary>
        /// Getters cast these members to int to index indexArray, so reordering or inserting
        /// members shifts which slot a property reads; add a member here for each new property.
        /// </summary>
        enum ExportSetupXMLFormatReaderEnum{
            SetupID,
            FieldID,
            FieldOrderID,
            XMLNodeTypeID,
            ParentFieldOrderID,
            XMLFieldName,
            FieldValue,
            Format
        }

        /// <summary>
        /// Properties read whatever row the wrapped reader is on, so call Read first.
        /// </summary>
        public ExportSetupXMLFormatReader(IDataReader reader) : base(reader, typeof(ExportSetupXMLFormatReaderEnum))
        {}

        public int SetupID
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.SetupID]]);
            }
        }

        public int FieldID
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.FieldID]]);
            }
        }

        public int FieldOrderID
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.FieldOrderID]]);
            }
        }

        public int XMLNodeTypeID
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.XMLNodeTypeID]]);
            }
        }

        public int ParentFieldOrderID
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.ParentFieldOrderID]]);
            }
        }

        public String XMLFieldName
        {
            get
            {
                // Text columns go through the string helper, so a null column never reaches
                // callers as DBNull.
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.XMLFieldName]]);
            }
        }

        public String FieldValue
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.FieldValue]]);
            }
        }

        public String Format
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ExportSetupXMLFormatReaderEnum.Format]]);
            }
        }
    }
}
