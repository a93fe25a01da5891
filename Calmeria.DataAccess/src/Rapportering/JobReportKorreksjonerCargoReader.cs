/*
 * Exposes correction records from an IDataReader: who and what was corrected, when, the correction
 * value and reason, and five string fields. The constructor gives DataReaderWrapper the private
 * enum's type. Each getter casts its enum member to int, uses it to index indexArray, and reads
 * the current row's value at that entry, converting it with DataHelper. Property names and enum
 * member names differ in places, so the enum member named in each getter decides which column is
 * read.
 */
using SupportLibrary.Data;
using System;
using System.Data;
namespace Calmeria.DataAccess.Rapportering
{
    public class JobReportKorreksjonerCargoReader : DataReaderWrapper
    {
        #region Public Properties

        public long AnsattNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.ansatt_nr]]); }
        }
        public DateTime Dato
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.dato]]); }
        }
        /// <summary>
        /// Reads resultat_korreksjon_opprettet, member 6.
        /// </summary>
        public DateTime KorreksjonOpprettet
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.resultat_korreksjon_opprettet]]); }
        }
        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.kategori_nr]]); }
        }
        public long JobbNr
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.jobb_nr]]); }
        }
        public string BrukerId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.bruker_id]]); }
        }
        /// <summary>
        /// Reads resultat_korreksjon_grunn, member 8.
        /// </summary>
        public string Aarsak
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.resultat_korreksjon_grunn]]); }
        }
        public int KorreksjonTypeNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.korreksjon_type_nr]]); }
        }

        /// <summary>
        /// Reads resultat_korreksjon_verdi, member 5, through Null2doubleMin.
        /// </summary>
        public double Korreksjonverdi
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.resultat_korreksjon_verdi]]); }
        }

        /// <summary>
        /// The five Pfelt getters read members 9 to 13, and each goes through Null2EmptyString.
        /// </summary>
        public string Pfelt1Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.pfelt1_nr]]); }
        }
        public string Pfelt2Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.pfelt2_nr]]); }
        }
        public string Pfelt3Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.pfelt3_nr]]); }
        }
        public string Pfelt4Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.pfelt4_nr]]); }
        }
        public string Pfelt5Nr
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportKorreksjonerCargoReaderEnum.pfelt5_nr]]); }
        }

        #endregion
        #region Constructors

        public JobReportKorreksjonerCargoReader(IDataReader reader)
            : base(reader, typeof(JobReportKorreksjonerCargoReaderEnum))
        {
        }

        #endregion
        /// <summary>
        /// The order here differs from the property order. jobb_nr is 2 while KategoriNr's
        /// kategori_nr is 3, and the pfelt members fill 9 to 13, so indexArray is addressed by this
        /// declaration order.
        /// </summary>
        private enum JobReportKorreksjonerCargoReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            kategori_nr,
            bruker_id,
            resultat_korreksjon_verdi,
            resultat_korreksjon_opprettet,
            korreksjon_type_nr,
            resultat_korreksjon_grunn,
            pfelt1_nr,
            pfelt2_nr,
            pfelt3_nr,
            pfelt4_nr,
            pfelt5_nr
        }
    }
}
