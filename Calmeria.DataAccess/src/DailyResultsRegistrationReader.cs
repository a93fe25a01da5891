/*
 * Wraps an IDataReader over daily result registration rows, mapping each private enum member to a
 * column through the base class's indexArray and converting the raw value with DataHelper.
 * Properties read only the reader's current row.
 */
using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class DailyResultsRegistrationReader : DataReaderWrapper
    {
        private enum DagligResultatStemplingsEnum { ansatt_nr, dato_regnes_som, tid, stempDato, stempling_type, korrigert_resultat, stemp_fravaerskode }

        public DailyResultsRegistrationReader(IDataReader reader) : base(reader, typeof(DagligResultatStemplingsEnum)) { }

        public int EmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatStemplingsEnum.ansatt_nr]]); }
        }

        public DateTime DateRegistration
        { 
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligResultatStemplingsEnum.dato_regnes_som]]); }
        }

        /// <summary>
        /// Date and Time come from separate columns, stempDato and tid, and both are returned as
        /// DateTime.
        /// </summary>
        public DateTime Date
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligResultatStemplingsEnum.stempDato]]); }
        }

        public DateTime Time
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)DagligResultatStemplingsEnum.tid]]); }
        }

        public string RegistrationType
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DagligResultatStemplingsEnum.stempling_type]]); }
        }

        public int AbsenceCode
        {
            get
            {
                var value = DataHelper.Null2IntMin(dataReader[indexArray[(int)DagligResultatStemplingsEnum.stemp_fravaerskode]]);

                // The test counts the characters of the decimal string, so 1005 becomes 5 and 9999
                // becomes 8999, while three- and five-digit codes pass through unchanged; a
                // negative value such as -123 also has four characters and becomes -1123.
                if (value.ToString().Length == 4) 
                    value -= 1000;

                return value;
            }
        }

        public double AbsenceResult
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)DagligResultatStemplingsEnum.korrigert_resultat]]); }
        }
    }
}
