/*
 * Reads rows that pair an employee, date and job with stemp_par in and out times, an antall and a
 * vrak figure, and five pfelt values. Each property maps a private enum member's ordinal into
 * indexArray and uses the stored value as the reader's column index. It converts the raw value
 * with the DataHelper routine for its return type.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class JobReportStempParCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Members are lower case with underscores, unlike the PascalCase properties. Each getter
        /// casts its member to int, so the twelve members take slots 0 to 11 and indexArray needs
        /// at least twelve entries.
        /// </summary>
        private enum JobReportStempParCargoReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            stemp_par_inntid,
            stemp_par_uttid,
            stemp_par_antall,
            stemp_par_vrak,
            pfelt1_nr,
            pfelt2_nr,
            pfelt3_nr,
            pfelt4_nr,
            pfelt5_nr
        }

        /// <summary>
        /// The getters read the wrapped reader's current row each time they are called, so values
        /// must be taken before the caller moves to the next row.
        /// </summary>
        public JobReportStempParCargoReader(IDataReader reader)
            : base(reader, typeof(JobReportStempParCargoReaderEnum))
        {
        }

        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.ansatt_nr]]);
            }
        }

        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.dato]]);
            }
        }

        public long JobbNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.jobb_nr]]);
            }
        }

        /// <summary>
        /// In and out times are separate columns, both converted with Null2EmptyDateTime. Any
        /// duration has to be computed by the caller from these two values.
        /// </summary>
        public DateTime StempParInntid
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.stemp_par_inntid]]);
            }
        }

        public DateTime StempParUttid
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.stemp_par_uttid]]);
            }
        }

        /// <summary>
        /// stemp_par_antall and stemp_par_vrak are both read as doubles through Null2doubleMin.
        /// </summary>
        public double StempParAntall
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.stemp_par_antall]]);
            }
        }

        public double StempParVrak
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.stemp_par_vrak]]);
            }
        }

        public string Pfelt1Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.pfelt1_nr]]);
            }
        }

        public string Pfelt2Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.pfelt2_nr]]);
            }
        }

        public string Pfelt3Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.pfelt3_nr]]);
            }
        }

        public string Pfelt4Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.pfelt4_nr]]);
            }
        }

        public string Pfelt5Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportStempParCargoReaderEnum.pfelt5_nr]]);
            }
        }
    }
}
