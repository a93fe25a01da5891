/*
 * Gives typed access to the columns of each row of an IDataReader holding active-project data. The
 * constructor passes the reader and the private enum's type to DataReaderWrapper. Each getter
 * casts an enum member to its number, uses that number to pick an entry of indexArray, and uses
 * that entry to index dataReader. The raw value goes through a DataHelper conversion, and every
 * call reads the reader's current row.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess.Prosjekt
{
    public class ActiveProjectReader : DataReaderWrapper
    {
        #region Public Properties
        public int ProsjektNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ActiveProjectReaderEnum.prosjektNr]]); }
        }
        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ActiveProjectReaderEnum.navn]]); }
        }
        public long HovedProsjektNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)ActiveProjectReaderEnum.hovedProsjektNr]]); }
        }
        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)ActiveProjectReaderEnum.ansattNr]]); }
        }
        public bool IsMainProject
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)ActiveProjectReaderEnum.isMainProject]]); }
        }
        #endregion Public Properties
        #region Constructors
        public ActiveProjectReader(IDataReader reader)
            : base(reader, typeof(ActiveProjectReaderEnum))
        {
        }
        #endregion Constructors
        #region Private Properties
        /// <summary>
        /// Members are numbered from 0 in declaration order, so ProsjektNr reads indexArray[0] and
        /// IsMainProject reads indexArray[4]. Reordering the members changes which entry each
        /// getter uses.
        /// </summary>
        private enum ActiveProjectReaderEnum
        {
            prosjektNr,
            navn,
            hovedProsjektNr,
            ansattNr,
            isMainProject
        }
        #endregion Private Properties
    }
}
