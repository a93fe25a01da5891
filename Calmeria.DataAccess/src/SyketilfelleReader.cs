/*
 * Reads the short form of a sick case: case id, employee number, start date and end date. Each
 * getter indexes dataReader at indexArray[ordinal] of the private enum and converts with
 * DataHelper. It shares four member names with SyketilfelleDetailsReader, but each class passes
 * its own enum to DataReaderWrapper, so the ordinals differ between them.
 */
using SupportLibrary.Data;
using System.Data;
using System;

namespace Calmeria.DataAccess
{
    public class SyketilfelleReader : DataReaderWrapper
    {
        /// <summary>
        /// Ordinals: syketilfelleId 0, ansattNr 1, startDato 2, sluttDato 3.
        /// </summary>
        private enum SyketilfelleReaderEnum
        {
            syketilfelleId,
            ansattNr,
            startDato,
            sluttDato
        }
        public SyketilfelleReader(IDataReader reader) 
        : base (reader, typeof(SyketilfelleReaderEnum))
         
        {
        }
        public int SyketilfelleId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleReaderEnum.syketilfelleId]]);
            }
        }


        public int AnsattNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleReaderEnum.ansattNr]]);
            }
        }
 

        /// <summary>
        /// Both dates go through Null2EmptyDateTime, reading slots 2 and 3.
        /// </summary>
        public DateTime StartDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleReaderEnum.startDato]]);
            }
        }

        public DateTime SluttDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleReaderEnum.sluttDato]]);
            }
        }



    }
}
