/*
 * Reads rows that list, per employee and date, a del_nr and del_navn with a deler_uttak_antall
 * figure and five pfelt values. Each property looks up its column position in indexArray by the
 * ordinal of a private enum member. It converts the raw column value with the DataHelper routine
 * for its return type.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class JobReportTilleggCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// Ten members are numbered 0 to 9 by declaration order. Those numbers index indexArray,
        /// which therefore needs at least ten slots for the pfelt5_nr getter.
        /// </summary>
        private enum JobReportTilleggCargoReaderEnum
        {
           ansatt_nr,
           dato,
           del_nr,
           deler_uttak_antall,
           del_navn,
           pfelt1_nr,
           pfelt2_nr,
           pfelt3_nr,
           pfelt4_nr,
           pfelt5_nr

        }

        public long AnsattNr
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.ansatt_nr]]);
            }
        }

        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.dato]]);
            }
        }

        /// <summary>
        /// del_nr is read as text through Null2EmptyString rather than as a number.
        /// </summary>
        public string DelNr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.del_nr]]);
            }
        }

        /// <summary>
        /// The uttak count is a double read through Null2doubleMin, so it can carry fractional
        /// amounts.
        /// </summary>
        public double DelerUttakAntall
        {
            get
            {
                return DataHelper.Null2doubleMin(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.deler_uttak_antall]]);
            }
        }

        public string DelNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.del_navn]]);
            }
        }

        public string Pfelt1Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.pfelt1_nr]]);
            }
        }

        public string Pfelt2Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.pfelt2_nr]]);
            }
        }

        public string Pfelt3Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.pfelt3_nr]]);
            }
        }

        public string Pfelt4Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.pfelt4_nr]]);
            }
        }

        public string Pfelt5Nr
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)JobReportTilleggCargoReaderEnum.pfelt5_nr]]);
            }
        }

        /// <summary>
        /// Although placed after the properties, this runs before any of them can be used. It gives
        /// the base wrapper the reader and this enum type that the getters index against.
        /// </summary>
        public JobReportTilleggCargoReader(IDataReader reader)
            : base(reader, typeof(JobReportTilleggCargoReaderEnum))
        {
        }
    }
}
