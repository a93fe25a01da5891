/*
 * Reads rows of a job report result set: the employee (internal number, external id and name), the
 * date, category and job identifiers, and corrected and daily result figures in several forms.
 * Each row also carries two employee-and-date codes, category and job names, and five Pfelt
 * values. Each property resolves its column through indexArray by the ordinal of a private enum
 * member. It converts the raw value with a DataHelper routine picked by the property's type:
 * Null2LongMin for long, Null2IntMin for int, Null2doubleMin for double, Null2EmptyString for
 * string and Null2EmptyDateTime for DateTime.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class JobReportResultsReader : DataReaderWrapper
    {
        /// <summary>
        /// The 22 members are numbered 0 to 21, and each getter casts its member to int to pick an
        /// indexArray slot. For example, Dato reads slot 3 and Pfelt5Nr reads slot 21, so
        /// indexArray needs at least 22 entries for every property to be readable.
        /// </summary>
        private enum JobReportResultsReaderEnum
        {
            AnsattNr,
            ExternalEmployeeId,
            AnsattNavn,
            Dato,
            KategoriNr,
            JobbNr,
            KorrigertResultat,
            KorrigertResultatMin,
            DagligResultatResultatMin,
            DagligResultatResultat,
            KorrigertResultatDager,
            DagligResultatDager,
            AnsattDatoPskjema,
            AnsattDatoSisteOtKode,
            KategoriNavn,
            KategoriDager,
            JobbNavn,
            Pfelt1Nr,
            Pfelt2Nr,
            Pfelt3Nr,
            Pfelt4Nr,
            Pfelt5Nr
        }
        
        /// <summary>
        /// The getters read the wrapped reader's current row on each access, so a property's value
        /// changes whenever the caller advances the reader.
        /// </summary>
        public JobReportResultsReader(IDataReader reader)
            : base(reader, typeof(JobReportResultsReaderEnum))
        {
        }


        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.AnsattNr]]);
            }
        }

        public long ExternalEmployeeId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.ExternalEmployeeId]]);
            }
        }

        public string AnsattNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.AnsattNavn]]);
            }
        }

        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportResultsReaderEnum.Dato]]);
            }
        }

        public int KategoriNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.KategoriNr]]);
            }
        }

        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.JobbNr]]);
            }
        }

        /// <summary>
        /// Corrected results come in three forms, read from separate columns: KorrigertResultat,
        /// KorrigertResultatMin and KorrigertResultatDager, all converted with Null2doubleMin.
        /// </summary>
        public double KorrigertResultat
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.KorrigertResultat]]);
            }
        }

        public double KorrigertResultatMin
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.KorrigertResultatMin]]);
            }
        }

        /// <summary>
        /// DagligResultatResultatMin is the one result figure typed int and converted with
        /// Null2IntMin, while DagligResultatResultat and DagligResultatDager are doubles. Changing
        /// its type means switching the DataHelper call as well.
        /// </summary>
        public int DagligResultatResultatMin
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.DagligResultatResultatMin]]);
            }
        }

        public double DagligResultatResultat
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.DagligResultatResultat]]);
            }
        }

        public double KorrigertResultatDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.KorrigertResultatDager]]);
            }
        }

        public double DagligResultatDager
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.DagligResultatDager]]);
            }
        }

        /// <summary>
        /// AnsattDatoPskjema and AnsattDatoSisteOtKode are both read as int through Null2IntMin.
        /// </summary>
        public int AnsattDatoPskjema
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.AnsattDatoPskjema]]);
            }
        }

        public int AnsattDatoSisteOtKode
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.AnsattDatoSisteOtKode]]);
            }
        }

        public string KategoriNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.KategoriNavn]]);
            }
        }

        /// <summary>
        /// KategoriDager is an int here, unlike the double day counts above.
        /// </summary>
        public int KategoriDager
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)JobReportResultsReaderEnum.KategoriDager]]);
            }
        }

        public string JobbNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.JobbNavn]]);
            }
        }

        /// <summary>
        /// The five Pfelt columns are exposed as strings through Null2EmptyString even though their
        /// names end in Nr, so callers compare them as text.
        /// </summary>
        public string Pfelt1Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.Pfelt1Nr]]);
            }
        }

        public string Pfelt2Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.Pfelt2Nr]]);
            }
        }

        public string Pfelt3Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.Pfelt3Nr]]);
            }
        }

        public string Pfelt4Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.Pfelt4Nr]]);
            }
        }

        public string Pfelt5Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportResultsReaderEnum.Pfelt5Nr]]);
            }
        }
    }
}
