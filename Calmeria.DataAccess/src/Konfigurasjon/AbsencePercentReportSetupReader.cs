using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    /// <summary>
    /// Represents a wrapper class to traverse data reader returned from query based on <see cref="AbsencePercentReportSetupSqlDB"/>.
    /// </summary>
    public class AbsencePercentReportSetupReader : DataReaderWrapper
    {
        /// <summary>
        /// Each member's position is passed to the base class with this enum type and used as an
        /// index into indexArray, so the names must match the result columns and new members must
        /// be added with a matching column.
        /// </summary>
        private enum AbsencePercentReportSetupReaderEnum
        {
            /// <summary>
            /// A NULL id reads as the minimum int value rather than failing, so callers must treat
            /// that value as "no setup".
            /// </summary>
            SetupId,
            Name,
            ReportName,
            HeaderColumn1,
            HeaderColumn2,
            HeaderColumn3,
            HeaderColumn4,
            UserId,
            /// <summary>
            /// Unlike the other columns, a NULL here is not mapped to a default; Convert.ToBoolean
            /// on DBNull throws, so the query must always return a value.
            /// </summary>
            CanBeUsedByOthers,
            /// <summary>
            /// A NULL timestamp is mapped by Null2EmptyDateTime instead of throwing, so an unsaved
            /// set still reads.
            /// </summary>
            LatestChangedDate,
            LatestChangedBy
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:AbsencePercentReportSetupReader"/> class.
        /// </summary>
        /// <param name="reader">IDataReader object.</param>
        public AbsencePercentReportSetupReader(IDataReader reader) : base(reader,
            typeof(AbsencePercentReportSetupReaderEnum))
        { }

        /// <summary>
        /// The id for the report parameter set.
        /// </summary>
        public int SetupId => DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.SetupId]]);

        /// <summary>
        /// The name of the report parameter set (as defined by the user).
        /// </summary>
        public string Name => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.Name]]);

        /// <summary>
        /// The name of the report.
        /// </summary>
        public string ReportName => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.ReportName]]);

        /// <summary>
        /// The value of the first header column.
        /// </summary>
        public string HeaderColumn1 => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.HeaderColumn1]]);

        /// <summary>
        /// The value of the second header column.
        /// </summary>
        public string HeaderColumn2 => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.HeaderColumn2]]);

        /// <summary>
        /// The value of the third header column.
        /// </summary>
        public string HeaderColumn3 => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.HeaderColumn3]]);

        /// <summary>
        /// The value of the forth header column.
        /// </summary>
        public string HeaderColumn4 => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.HeaderColumn4]]);

        /// <summary>
        /// Specifies the user who created the set.
        /// </summary>
        public string UserId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.UserId]]);

        /// <summary>
        /// Specifies whether or not the set can be used by others.
        /// </summary>
        public bool CanBeUsedByOthers => Convert.ToBoolean(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.CanBeUsedByOthers]]);
        
        /// <summary>
        /// Contains the timestamp for the lastest save/update.
        /// </summary>
        public DateTime LatestChangedDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.LatestChangedDate]]);
        
        /// <summary>
        /// Contains the userid for the user who made the latest save/update.
        /// </summary>
        public string LatestChangedBy =>
            DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsencePercentReportSetupReaderEnum.LatestChangedBy]]);
    }
}
