/*
 * Wraps a reader over external link rows and exposes each column as a typed property, indexed
 * through the private enum and the inherited indexArray.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class ExternalLinkReader : DataReaderWrapper
    {
        private enum ReaderEnum
        {
            external_link_id,
            name,
            link,
            link_category_id,
            created,
            created_by,
            created_by_name
        }

        public ExternalLinkReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        { }

        /// <summary>
        /// Unlike CreatedBy and CreatedByName, this getter and the next four convert or cast
        /// directly with no null handling. The external_link_id, name, link, link_category_id and
        /// created columns must therefore hold non-null values of the target type, or the getter
        /// throws InvalidCastException.
        /// </summary>
        public int ExternalLinkId => Convert.ToInt32(dataReader[indexArray[(int)ReaderEnum.external_link_id]]);
        
        public string Name => (string)dataReader[indexArray[(int)ReaderEnum.name]];
        
        public string Link => (string)dataReader[indexArray[(int)ReaderEnum.link]];
        
        public string LinkCategoryId => (string)dataReader[indexArray[(int)ReaderEnum.link_category_id]];
        
        public DateTime Created => (DateTime)dataReader[indexArray[(int)ReaderEnum.created]];
        
        public string CreatedBy => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.created_by]]);
        
        public string CreatedByName => DataHelper.Null2NullString(dataReader[indexArray[(int)ReaderEnum.created_by_name]]);
    }
}
