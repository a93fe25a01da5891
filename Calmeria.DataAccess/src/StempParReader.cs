/*
 * Exposes eleven columns of a stemp_par row as typed properties over an IDataReader: employee,
 * date, job, in and out times with their day and version values, and two quantities. Each value is
 * read through indexArray at its enum member's value and passed through a DataHelper null
 * converter. The class is internal, so only code in this assembly can create one.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    internal class StempParReader : DataReaderWrapper
    {
        public StempParReader(IDataReader reader) : base(reader, typeof(StempParReaderEnum))
        {
        }

        public long AnsattNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) StempParReaderEnum.ansatt_nr]]);

        public DateTime Dato => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) StempParReaderEnum.dato]]);

        /// <summary>
        /// ansatt_nr and jobb_nr are read as long; the day and version columns are read as int.
        /// </summary>
        public long JobbNr => DataHelper.Null2LongMin(dataReader[indexArray[(int) StempParReaderEnum.jobb_nr]]);

        public DateTime StempParInntid => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_inntid]]);

        public int StempParStartDag => DataHelper.Null2IntMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_start_dag]]);

        public int StempParInnVersjon => DataHelper.Null2IntMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_inn_versjon]]);


        public DateTime StempParUttid => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_uttid]]);

        public int StempParUtVersjon => DataHelper.Null2IntMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_ut_versjon]]);

        public int StempParSluttDag => DataHelper.Null2IntMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_slutt_dag]]);

        /// <summary>
        /// Both quantity columns use Null2doubleMin, unlike resultat_dager in the Akkumulert
        /// readers, which uses Null2doubleZero.
        /// </summary>
        public double StempParAntall => DataHelper.Null2doubleMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_antall]]);

        public double StempParVrak => DataHelper.Null2doubleMin(dataReader[indexArray[(int) StempParReaderEnum.stemp_par_vrak]]);


        /// <summary>
        /// Eleven members, one per property; member values index indexArray, so their order fixes
        /// which slot each property reads.
        /// </summary>
        private enum StempParReaderEnum
        {
            ansatt_nr,
            dato,
            jobb_nr,
            stemp_par_inntid,
            stemp_par_start_dag,
            stemp_par_inn_versjon,
            stemp_par_uttid,
            stemp_par_ut_versjon,
            stemp_par_slutt_dag,
            stemp_par_antall,
            stemp_par_vrak
        }
    }
}
