/*
 * Reads rows with three int columns through the same DataReaderWrapper pattern:
 * CalculationExtraReducedID, CalculationExtrasID and CategoryNr. Each getter turns its enum member
 * into an int with GetHashCode, looks that slot up in indexArray, and passes the column from
 * dataReader to Null2IntMin.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
    public class CalculationExtraReducedReader : DataReaderWrapper
    {
        /// <summary>
        /// Declaration order gives values 0, 1 and 2, which select the indexArray slots; reordering
        /// the members swaps which column each property returns.
        /// </summary>
        private enum CalculationExtraReducedReaderEnum
        {
            CalculationExtraReducedID, 
            CalculationExtrasID,
            CategoryNr
        }
        /// <summary>
        /// Forwards the reader and the enum Type to the base; there is no other setup.
        /// </summary>
        public CalculationExtraReducedReader(IDataReader reader)
            : base(reader, typeof(CalculationExtraReducedReaderEnum))
        {
        }

        public int CalculationExtraReducedID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReducedReaderEnum.CalculationExtraReducedID.GetHashCode()]]); }
        }

        public int CalculationExtrasID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReducedReaderEnum.CalculationExtrasID.GetHashCode()]]); }
        }

        /// <summary>
        /// CategoryNr is member 2, so this reads indexArray[2] on each access.
        /// </summary>
        public int CategoryNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[CalculationExtraReducedReaderEnum.CategoryNr.GetHashCode()]]); }
        }
    }
}
