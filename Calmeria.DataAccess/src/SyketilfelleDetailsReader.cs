/*
 * Reads one detailed sick-case row: case id, employee number, an external employee id, employee
 * name, department number, and start, end and deadline dates. The private enum is passed to
 * DataReaderWrapper, and each getter indexes dataReader at indexArray[ordinal] of its member. The
 * getter then converts the value with the DataHelper method for its type.
 */
using SupportLibrary.Data;
using System.Data;
using System;

namespace Calmeria.DataAccess
{
    public class SyketilfelleDetailsReader : DataReaderWrapper
    {
        /// <summary>
        /// Declared ahead of the constructor; placement inside a C# class does not affect the
        /// members. Ordinals run from syketilfelleId 0 to fristDato 7.
        /// </summary>
        private enum SyketilfelleDetailsReaderEnum
        {
            syketilfelleId, 
            ansattNr, 
            external_employee_id,
            ansattNavn, 
            avdelingNr, 
            startDato, 
            sluttDato, 
            fristDato
        }
        public SyketilfelleDetailsReader(IDataReader reader) 
        : base (reader, typeof(SyketilfelleDetailsReaderEnum))         
        {
        }
        public int SyketilfelleId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.syketilfelleId]]);
            }
        }


        public int AnsattNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.ansattNr]]);
            }
        }

        /// <summary>
        /// The only long in these readers. It reads ordinal 2 (external_employee_id) through
        /// DataHelper.Null2LongMin.
        /// </summary>
        public long ExternalEmployeeId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.external_employee_id]]);
            }
        }

        public string AnsattNavn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.ansattNavn]]);
            }
        }

        public int AvdelingNr
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.avdelingNr]]);
            }
        }

        /// <summary>
        /// The three dates read ordinals 5, 6 and 7 through Null2EmptyDateTime. startDato is
        /// ordinal 5 here but 2 in SyketilfelleReader, since each class numbers its own enum.
        /// </summary>
        public DateTime StartDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.startDato]]);
            }
        }

        public DateTime SluttDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.sluttDato]]);
            }
        }

        public DateTime FristDato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SyketilfelleDetailsReaderEnum.fristDato]]);
            }
        }


    }
}
