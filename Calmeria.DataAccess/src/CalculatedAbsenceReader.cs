/*
 * Exposes one row of a calculated-absence result set as typed properties over an IDataReader. The
 * constructor hands the reader and the private column enum to DataReaderWrapper. Each getter takes
 * its enum member's ordinal, looks up indexArray to find the reader column, and passes the raw
 * value through a DataHelper conversion. Values come from the reader's current row, so the caller
 * must advance the reader with Read before using any property, and again to move to the next row.
 */
using System;
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class CalculatedAbsenceReader : DataReaderWrapper
    {
        /// <summary>
        /// Members are used only through their ordinal positions as indexes into indexArray, and
        /// the enum type itself is given to the base. A column added here therefore needs its own
        /// property below, and a renamed or reordered member changes which indexArray slot each
        /// getter reads.
        /// </summary>
        private enum CalculatedAbsenceReaderEnum { fravaerskode_nr, ansatt_nr, fravaer_fra_dato, fravaer_til_dato, antall_kal_dager, antall_frav_dager, antall_dogn, sum_frav_minutter, sum_frav_tid, frav_jobb_nr, fravaer_godkjent, fravaer_overfort, til_sykedag, fravaer_behandlet, absence_percentage, is_initial_sick_absence }
    
        public CalculatedAbsenceReader(IDataReader reader) : base(reader, typeof(CalculatedAbsenceReaderEnum)) { }

        public int AbsenceCodeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaerskode_nr]]); }
        }

        public long PositionId
        { 
            // Reads the ansatt_nr column under the name PositionId, converted to a long here.
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.ansatt_nr]]); }
        }
        
        public DateTime AbsenceFromDate
        { 
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaer_fra_dato]]); }
        }

        public DateTime AbsenceToDate
        { 
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaer_til_dato]]); }
        }

        public int NumberOfCalendarDays
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.antall_kal_dager]]); }
        }

        public double NumberOfDaysCalculated
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.antall_frav_dager]]); }
        }

        public int NumberOfContinuousDays
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.antall_dogn]]); }
        }

        public int SumAbsenceMinutes
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.sum_frav_minutter]]); }
        }

        public double SumAbsenceTime
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.sum_frav_tid]]); }
        }

        public long AbsenceJobId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.frav_jobb_nr]]); }
        }

        public int AbsenceApproved
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaer_godkjent]]); }
        }

        public int AbsenceTransferred
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaer_overfort]]); }
        }

        public int SickDaysSoFar
        { 
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.til_sykedag]]); }
        }

        public int AbsenceHandled
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.fravaer_behandlet]]); }
        }

        public double AbsencePercentage
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.absence_percentage]]); }
        }

        public bool IsInitialSickAbsence
        {
            // The column goes through Int2bool rather than one of the null conversions, so it is
            // read as an integer flag and surfaced as a bool.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)CalculatedAbsenceReaderEnum.is_initial_sick_absence]]); }
        }
    }
}
