/*
 * Reads main-project rows from an IDataReader through DataReaderWrapper. Each getter turns a
 * private enum member into an index into indexArray and converts the current row's value with
 * DataHelper.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess.Prosjekt
{
    public class MainProjectReader : DataReaderWrapper
    {
        #region Public Properties
        public long MainprosjektNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)MainProjectReaderEnum.mainprosjektNr]]); }
        }
        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MainProjectReaderEnum.navn]]); }
        }
        public bool SystemTray
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)MainProjectReaderEnum.systemTray]]); }
        }
        #endregion Public Properties
        #region Constructors
        public MainProjectReader(IDataReader reader)
            : base(reader, typeof(MainProjectReaderEnum))
        {
        }
        #endregion Constructors
        /// <summary>
        /// mainprosjektNr is 0, navn is 1 and systemTray is 2. These numbers are the indexArray
        /// positions the getters use.
        /// </summary>
        private enum MainProjectReaderEnum
        {
            mainprosjektNr,
            navn,
            systemTray
        }
    }
}
