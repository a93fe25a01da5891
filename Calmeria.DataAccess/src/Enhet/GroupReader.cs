/*
 * Exposes the current row of a grouping query as typed properties. The enum type given to the base
 * constructor lists the columns, and each property reads the column that indexArray holds for its
 * member's ordinal. The value is then passed through a DataHelper conversion that matches the
 * property's type.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Enhet
{
    public class GroupReader : DataReaderWrapper
    {
        /// <summary>
        /// Each property indexes indexArray by its member's ordinal, so these members and the
        /// properties below must stay in step.
        /// </summary>
        enum GroupReaderEnum
        {
            frigruppe_id, frigruppe_navn, frigruppe_editeringsmaske, frigruppe_justering, frigruppe_side_nr, frigruppe_linje_nr, include_in_reports
        }

        public GroupReader(IDataReader reader) : base(reader, typeof(GroupReaderEnum))
        {
        }

        public int FrigruppeId => DataHelper.Null2IntMin(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_id]]);
        public string FrigruppeNavn => DataHelper.Null2EmptyString(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_navn]]);
        public string FrigruppeEditeringsmaske => DataHelper.Null2EmptyString(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_editeringsmaske]]);
        public char FrigruppeJustering => DataHelper.Null2CharMin(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_justering]]);
        public short FrigruppeSideNr => DataHelper.Null2ShortMin(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_side_nr]]);
        public short FrigruppeLinjeNr => DataHelper.Null2ShortMin(dataReader[indexArray[(int)GroupReaderEnum.frigruppe_linje_nr]]);
        /// <summary>
        /// The flag column goes through DataHelper.Int2bool rather than a cast, so it is read as a
        /// number and turned into a bool.
        /// </summary>
        public bool IncludeInReports => DataHelper.Int2bool(dataReader[indexArray[(int)GroupReaderEnum.include_in_reports]]);

    }
}
