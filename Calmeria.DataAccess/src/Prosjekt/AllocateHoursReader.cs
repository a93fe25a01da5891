/*
 * Wraps an IDataReader whose rows carry a project number, an employee number, a date and a numeric
 * result. It hands the reader and the private enum's type to DataReaderWrapper, and each getter
 * reads the current row through indexArray at the enum member's number.
 */
using SupportLibrary.Data;
using System;
using System.Data;
namespace Calmeria.DataAccess.Prosjekt
{
    public class AllocateHoursReader : DataReaderWrapper
    {
        #region Public Properties
        public int ProsjektNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AllocateHoursPopUpReaderEnum.prosjektNr]]); }
        }
        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AllocateHoursPopUpReaderEnum.ansattNr]]); }
        }
        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AllocateHoursPopUpReaderEnum.dato]]); }
        }
        public double Resultat
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AllocateHoursPopUpReaderEnum.resultat]]); }
        }
        #endregion Public Properties
        #region Constructors
        public AllocateHoursReader(IDataReader reader)
            : base(reader, typeof(AllocateHoursPopUpReaderEnum))
        {
        }
        /// <summary>
        /// Numbering follows declaration order: prosjektNr is 0 and resultat is 3, so Resultat
        /// reads indexArray[3].
        /// </summary>
        private enum AllocateHoursPopUpReaderEnum
        {
            prosjektNr,
            ansattNr,
            dato,
            resultat
        }
        #endregion Constructors
    }
}
