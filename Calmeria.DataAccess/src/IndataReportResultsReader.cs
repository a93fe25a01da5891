/*
 * Reads rows of a report with a StempDatotid timestamp, the employee number and name, StempType,
 * Status, KortNummer, TerminalAdresse, Dato, Linje and AntallStemp. As in the other readers, each
 * property resolves its column through indexArray using the ordinal of a private enum member. It
 * converts the raw value with the DataHelper method that matches its return type.
 */
using System;
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
    public class IndataReportResultsReader : DataReaderWrapper
    {
        /// <summary>
        /// Members are numbered 0 to 9 in declaration order. Those numbers are the indexArray slots
        /// the getters read, so AntallStemp, at 9, needs an array of at least ten entries.
        /// </summary>
        private enum IndataReportResultsReaderEnum
        {
            StempDatotid,
            EmployeeNo,
            EmployeeName,
            StempType,
            Status,
            KortNummer,
            TerminalAdresse,
            Dato,
            Linje,
            AntallStemp
        }

        public IndataReportResultsReader(IDataReader reader)
            : base(reader, typeof(IndataReportResultsReaderEnum))
        {
        }

        /// <summary>
        /// StempDatotid and Dato are both read with Null2EmptyDateTime, so the two DateTime
        /// properties share one conversion rule.
        /// </summary>
        public DateTime StempDatotid
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IndataReportResultsReaderEnum.StempDatotid]]);
            }
        }

        public long EmployeeNo
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)IndataReportResultsReaderEnum.EmployeeNo]]);
            }
        }

        public string EmployeeName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IndataReportResultsReaderEnum.EmployeeName]]);
            }
        }

        public string StempType
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IndataReportResultsReaderEnum.StempType]]);
            }
        }

        public int Status
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IndataReportResultsReaderEnum.Status]]);
            }
        }

        /// <summary>
        /// KortNummer is read as a long through Null2LongMin, not as text like TerminalAdresse.
        /// </summary>
        public long KortNummer
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)IndataReportResultsReaderEnum.KortNummer]]);
            }
        }

        public string TerminalAdresse
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IndataReportResultsReaderEnum.TerminalAdresse]]);
            }
        }

        public DateTime Dato
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)IndataReportResultsReaderEnum.Dato]]);
            }
        }

        public string Linje
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IndataReportResultsReaderEnum.Linje]]);
            }
        }

        public int AntallStemp
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)IndataReportResultsReaderEnum.AntallStemp]]);
            }
        }
    }
}
