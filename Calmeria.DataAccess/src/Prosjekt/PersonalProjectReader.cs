/*
 * Gives typed access to personal-project rows of an IDataReader. The base class receives the
 * private enum's type, and each getter reads the current row at indexArray[(int)member],
 * converting the value with DataHelper. Valgt is read through Int2bool, the same helper the other
 * project readers use for their flag columns.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess.Prosjekt
{
    public class PersonalProjectReader : DataReaderWrapper
    {
        #region Public Properties
        public int ProsjektNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PersonalProjectReaderReaderEnum.prosjektNr]]); }
        }
        public string Navn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PersonalProjectReaderReaderEnum.navn]]); }
        }
        public long HovedProsjektNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)PersonalProjectReaderReaderEnum.hovedProsjektNr]]); }
        }
        public bool Valgt
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)PersonalProjectReaderReaderEnum.valgt]]); }
        }
        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)PersonalProjectReaderReaderEnum.ansattNr]]); }
        }
        #endregion Public Properties
        #region Constructors
        public PersonalProjectReader(IDataReader reader)
            : base(reader, typeof(PersonalProjectReaderReaderEnum))
        {
        }
        #endregion Constructors
        /// <summary>
        /// The numbering comes from declaration order (prosjektNr 0 through ansattNr 4). It differs
        /// from the property order: Valgt reads position 3 and AnsattNr reads position 4.
        /// </summary>
        private enum PersonalProjectReaderReaderEnum
        {
            prosjektNr,
            navn,
            hovedProsjektNr,
            valgt,
            ansattNr
        }
    }
}
