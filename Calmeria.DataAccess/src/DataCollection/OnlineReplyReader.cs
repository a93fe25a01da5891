using System.Data;
using SupportLibrary.Data;


namespace Calmeria.DataAccess.DataCollection
{
    /// <summary>
    /// <see cref="DataReaderWrapper"/> implementation for getting Online Reply results from database
    /// </summary>
    public class OnlineReplyReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order must match the column order of the SELECT in
        /// OnlineReplySqlDB.GetOnlineReply, because indexArray is indexed by each member's value.
        /// </summary>
        private enum OnlineReplyReaderEnum
        {
            osvar_sttype,
            osvar_svar_type,
            osvar_kategori_nr,
            osvar_1_20
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OnlineReplyReader"/> class.
        /// </summary>
        /// <param name="reader">reader for accessing data.</param>
        public OnlineReplyReader(IDataReader reader)
            : base(reader, typeof(OnlineReplyReaderEnum))
        {
        }
        /// <summary>
        /// Gets the registration type.
        /// </summary>
        /// <value>
        /// The registration type.
        /// </value>
        public string RegistrationType
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)OnlineReplyReaderEnum.osvar_sttype]]); }
        }
        /// <summary>
        /// Gets the reply type.
        /// </summary>
        /// <value>
        /// The reply type.
        /// </value>
        public int ReplyType
        {
            // A NULL reply type gives the int minimum sentinel. NewOnlineReply turns that sentinel
            // back into NULL on insert, so the value round-trips.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OnlineReplyReaderEnum.osvar_svar_type]]); }
        }
        /// <summary>
        /// Gets the category identifier.
        /// </summary>
        /// <value>
        /// The category identifier.
        /// </value>
        public int CategoryID
        {
            // A NULL category is read as the int minimum sentinel, which is the same value
            // IntMin2inull writes back as NULL.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OnlineReplyReaderEnum.osvar_kategori_nr]]); }
        }
        /// <summary>
        /// Gets the fixed text.
        /// </summary>
        /// <value>
        /// The fixed text.
        /// </value>
        public string FixedText
        {
            // A NULL text is read as an empty string. NewOnlineReply stores an empty string as
            // NULL, so the two are the same once saved.
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)OnlineReplyReaderEnum.osvar_1_20]]); }
        }
    }
}
