/*
 * Maps the current row of a wrapped IDataReader to typed calendar settings. The constructor passes
 * the private enum to DataReaderWrapper. Every property reads dataReader at indexArray[n] and
 * converts the value with a DataHelper method that suits the property's type. Here n is a literal
 * position in that enum, not a member reference.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Kalender
{
    #region Class KalenderReader

    public class KalenderReader : DataReaderWrapper
    {
        /// <summary>
        /// The literal indexes in the properties below depend on this order, with kalender_nr at 0
        /// and aml_setup_id at 13. Inserting, removing or reordering a member shifts which column
        /// each property returns.
        /// </summary>
        private enum KalenderReaderEnum
        {
            kalender_nr,
            kalender_navn,
            kal_med_helligdager,
            kal_autogenerering,
            number_of_weeks,
            kal_sommer_fom_dag,
            kal_sommer_fom_mnd,
            kal_sommer_tom_dag,
            kal_sommer_tom_mnd,
            hell_profil_nr,
            kal_start_dato,
            hell_profil_skift_nr,
            ferie_faktor,
            aml_setup_id
        } ;

        public KalenderReader(IDataReader reader) : base(reader, typeof (KalenderReaderEnum))
        {
        }

        #region Properties

        public int KalenderNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
        }

        /// <summary>
        /// This is the only property here that uses Object2NullableInt, so it returns an int?
        /// rather than an int.
        /// </summary>
        public int? AmlSetupId => DataHelper.Object2NullableInt(dataReader[indexArray[13]]);
        
        public string KalenderNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[1]]); }
        }

        public int KalMedHelligdager
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
        }

        public int KalAutogenerering
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[3]]); }
        }

        /// <summary>
        /// Index 4 is number_of_weeks, so this property carries that column under a different name.
        /// </summary>
        public int KalSyklus
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[4]]); }
        }

        public int KalSommerFomDag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[5]]); }
        }

        public int KalSommerFomMnd
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[6]]); }
        }

        public int KalSommerTomDag
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[7]]); }
        }

        public int KalSommerTomMnd
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[8]]); }
        }

        public int HellProfilNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[9]]); }
        }

        /// <summary>
        /// Indexes 11 and 10 are used out of property order. Index 11 is hell_profil_skift_nr, and
        /// index 10, read by KalStartDato below, is kal_start_dato.
        /// </summary>
        public int HellProfilSkiftNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[11]]); }
        }

        public DateTime KalStartDato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[10]]); }
        }

        public decimal FerieFaktor
        {
            get { return DataHelper.NullToDecimalMin(dataReader[indexArray[12]]); }
        }

        #endregion
    }

    #endregion
}
