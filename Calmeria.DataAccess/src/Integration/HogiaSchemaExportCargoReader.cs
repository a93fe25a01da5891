/*
 * Exposes five columns of the current row of a wrapped IDataReader as typed properties: two ints
 * converted with Null2IntMin and three DateTime values converted with Null2EmptyDateTime. Database
 * nulls therefore come back as those helpers' results rather than as DBNull. Each getter finds its
 * column by passing its enum member's ordinal into indexArray.
 */
using System;
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class HogiaSchemaExportCargoReader : DataReaderWrapper
    {
        public HogiaSchemaExportCargoReader(IDataReader reader) : base(reader, typeof(HogiaSchemaExportCargoReaderEnum)) { }

        /// <summary>
        /// The enum type is what the constructor passes to the DataReaderWrapper base. The getters
        /// use each member's underlying value, 0 to 4, obtained from GetHashCode, as the key into
        /// indexArray.
        /// </summary>
        private enum HogiaSchemaExportCargoReaderEnum
        {
            skjema_nr,
            dogn_utvidelse_minus,
            skjema_arb_lengde,
            fra_klokke,
            til_klokke
           
        }
        #region Getters and setters

        public int SkjemaNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[HogiaSchemaExportCargoReaderEnum.skjema_nr.GetHashCode()]]); }
        }

        public int DognUtvidelseMinus
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[HogiaSchemaExportCargoReaderEnum.dogn_utvidelse_minus.GetHashCode()]]); }
        }

        public DateTime SkjemaArbLengde
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[HogiaSchemaExportCargoReaderEnum.skjema_arb_lengde.GetHashCode()]]); }
        }

        public DateTime FraKlokke
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[HogiaSchemaExportCargoReaderEnum.fra_klokke.GetHashCode()]]); }
        }

        public DateTime TilKlokke
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[HogiaSchemaExportCargoReaderEnum.til_klokke.GetHashCode()]]); }
        }

        #endregion
    }
}
