/*
 * Wraps an IDataReader so each row of a correction comment result can be read through typed
 * properties. The private enum passed to the base constructor lists the columns. Each property
 * reads the slot in indexArray at its enum member's ordinal, then passes the raw value through a
 * DataHelper helper that matches the property's type.
 */
using System;
using System.Data;
using Dapper;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Registrering;

public class CorrectionCommentReader : DataReaderWrapper
{
    public CorrectionCommentReader(IDataReader reader) : base(reader, typeof(CorrectionCommentReaderEnum))
    {
    }

    public string ReasonText => DataHelper.Null2EmptyString(dataReader[indexArray[(int)CorrectionCommentReaderEnum.reason_text]]);

    public DateTime DateAdded => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CorrectionCommentReaderEnum.date_added]]);

    public DateTime DateUpdated => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CorrectionCommentReaderEnum.date_updated]]);

    public string UserName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)CorrectionCommentReaderEnum.user_name]]);
    
    public string CorrectionType => DataHelper.Null2EmptyString(dataReader[indexArray[(int)CorrectionCommentReaderEnum.correction_type]]);

    
    /// <summary>
    /// Properties refer to these members by name, so each member's ordinal picks its slot in
    /// indexArray.
    /// </summary>
    private enum CorrectionCommentReaderEnum 
    {
        reason_text,
        date_added,
        date_updated,
        user_name,
        correction_type
    }
}
