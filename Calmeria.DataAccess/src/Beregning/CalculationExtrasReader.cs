/*
 * Exposes each row as 31 typed, read-only properties over an IDataReader. The private enum is
 * handed to DataReaderWrapper by type. Each getter converts its member to an int with GetHashCode,
 * uses that int as an index into the inherited indexArray, and reads the column found there from
 * dataReader. The raw value then passes through the DataHelper method for the property's type
 * before it is returned, and getters hold no cache, so they reflect whatever record the reader is
 * on when called.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
    /// <summary>
    /// Data reader for CalculationExtras
    /// </summary>
    public class CalculationExtrasReader : DataReaderWrapper
    {
        /// <summary>
        /// Declaration order sets each member's value from 0 to 30, and those values are the
        /// indexArray slots. Only three parameter members are declared, so CalculationExtrasParam5
        /// has value 5, not 7, and every later member is numbered from there.
        /// </summary>
        private enum CalculationExtrasReaderEnum
        {
            CalculationExtrasID,
            CalculationExtrasName,
            CategoryNr,
            CalculationExtrasParam1,
            CalculationExtrasParam2,
            CalculationExtrasParam5,
            /// <summary>
            /// Time pairs run from 6 to 15, with From before To, so CalculationExtrasToTime2 is 9.
            /// </summary>
            CalculationExtrasFromTime1,
            CalculationExtrasToTime1,
            CalculationExtrasFromTime2,
            CalculationExtrasToTime2,
            CalculationExtrasFromTime3,
            CalculationExtrasToTime3,
            CalculationExtrasFromTime4,
            CalculationExtrasToTime4,
            CalculationExtrasFromTime5,
            CalculationExtrasToTime5,
            /// <summary>
            /// The five day number members take values 16 to 20.
            /// </summary>
            CalculationExtrasDayNr1,
            CalculationExtrasDayNr2,
            CalculationExtrasDayNr3,
            CalculationExtrasDayNr4,
            CalculationExtrasDayNr5,
            /// <summary>
            /// CalculationExtrasAll is 21 and CalculationExtrasDayType is 22; the weekday members
            /// follow at 23 (Monday) to 29 (Sunday).
            /// </summary>
            CalculationExtrasAll,
            CalculationExtrasDayType,
            CalculationExtrasMonday,
            CalculationExtrasTuesday,
            CalculationExtrasWednesday,
            CalculationExtrasThursday,
            CalculationExtrasFriday,
            CalculationExtrasSaturday,
            CalculationExtrasSunday,
            /// <summary>
            /// Last member, value 30.
            /// </summary>
            ReplacedCategoryNr
        }
        /// <summary>
        /// Only forwards the reader and the enum Type to the base; all row access goes through the
        /// inherited dataReader and indexArray.
        /// </summary>
        public CalculationExtrasReader(IDataReader reader)
            : base(reader, typeof(CalculationExtrasReaderEnum))
        {
        }

        /// <summary>
        /// CalculationExtrasID is 0, so this getter reads indexArray[0].
        /// </summary>
        public int CalculationExtrasID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasID.GetHashCode()]]); }
        }

        /// <summary>
        /// The property is named CalculationExtraName but reads the enum member
        /// CalculationExtrasName (value 1); renaming one does not rename the other.
        /// </summary>
        public string CalculationExtraName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasName.GetHashCode()]]); }
        }

        public int CategoryNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CategoryNr.GetHashCode()]]); }
        }

        /// <summary>
        /// Parameter getters return double through Null2doubleMin; CalculationExtraParam1 and
        /// CalculationExtraParam2 read slots 3 and 4.
        /// </summary>
        public double CalculationExtraParam1
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasParam1.GetHashCode()]]); }
        }

        public double CalculationExtraParam2
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasParam2.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 5, because the enum declares no Param3 or Param4 members before
        /// CalculationExtrasParam5.
        /// </summary>
        public double CalculationExtraParam5
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasParam5.GetHashCode()]]); }
        }

        /// <summary>
        /// DateTime getters pass the raw value through Null2EmptyDateTime; this one reads slot 6,
        /// and CalculationExtraToTime5 reads slot 15.
        /// </summary>
        public DateTime CalculationExtraFromTime1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFromTime1.GetHashCode()]]); }
        }

        public DateTime CalculationExtraToTime1
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasToTime1.GetHashCode()]]); }
        }

        public DateTime CalculationExtraFromTime2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFromTime2.GetHashCode()]]); }
        }

        public DateTime CalculationExtraToTime2
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasToTime2.GetHashCode()]]); }
        }

        public DateTime CalculationExtraFromTime3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFromTime3.GetHashCode()]]); }
        }

        public DateTime CalculationExtraToTime3
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasToTime3.GetHashCode()]]); }
        }

        public DateTime CalculationExtraFromTime4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFromTime4.GetHashCode()]]); }
        }

        public DateTime CalculationExtraToTime4
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasToTime4.GetHashCode()]]); }
        }

        public DateTime CalculationExtraFromTime5
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFromTime5.GetHashCode()]]); }
        }

        public DateTime CalculationExtraToTime5
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasToTime5.GetHashCode()]]); }
        }

        /// <summary>
        /// Day number getters are ints read from slot 16 (CalculationExtraDayNr1) to slot 20
        /// (CalculationExtraDayNr5).
        /// </summary>
        public int CalculationExtraDayNr1
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayNr1.GetHashCode()]]); }
        }

        public int CalculationExtraDayNr2
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayNr2.GetHashCode()]]); }
        }

        public int CalculationExtraDayNr3
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayNr3.GetHashCode()]]); }
        }

        public int CalculationExtraDayNr4
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayNr4.GetHashCode()]]); }
        }

        public int CalculationExtraDayNr5
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayNr5.GetHashCode()]]); }
        }

        public int CalculationExtraAll
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasAll.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 22, right after CalculationExtraAll at 21.
        /// </summary>
        public int CalculationExtraDayType
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasDayType.GetHashCode()]]); }
        }

        /// <summary>
        /// Weekday getters return one int column per day; Monday uses slot 23 and each following
        /// day the next slot, ending with Sunday at 29.
        /// </summary>
        public int CalculationExtraMonday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasMonday.GetHashCode()]]); }
        }

        public int CalculationExtraTuesday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasTuesday.GetHashCode()]]); }
        }

        public int CalculationExtraWednesday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasWednesday.GetHashCode()]]); }
        }

        public int CalculationExtraThursday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasThursday.GetHashCode()]]); }
        }

        public int CalculationExtraFriday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasFriday.GetHashCode()]]); }
        }

        public int CalculationExtraSaturday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasSaturday.GetHashCode()]]); }
        }

        public int CalculationExtraSunday
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.CalculationExtrasSunday.GetHashCode()]]); }
        }

        /// <summary>
        /// Reads slot 30, the last one; like the other int getters, the raw value goes through
        /// Null2IntMin.
        /// </summary>
        public int ReplacedCategoryNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtrasReaderEnum.ReplacedCategoryNr.GetHashCode()]]); }
        }
    }
}
