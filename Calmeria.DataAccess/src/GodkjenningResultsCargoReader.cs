/*
 * Exposes one row of an approval summary as typed properties over a wrapped data reader:
 * department number, code and name, employee and position ids, approval state, a date count, and
 * the position and department managers. Each getter maps a private enum member to an indexArray
 * slot and uses that slot's value as the reader column index. It then passes the raw column value
 * to the DataHelper conversion that matches the property's type.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
    public class GodkjenningResultsCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// The twelve members are numbered 0 to 11 in declaration order, and each getter reads that
        /// slot of indexArray, so the array needs at least twelve entries. The trailing comma after
        /// the last member is allowed in C# and adds no member.
        /// </summary>
        private enum GodkjenningResultsReaderEnum
        {
            DepartmentNo,
            DepartmentNoAlfa,
            DepartmentName,
            EmployeeNo,
            PositionId,
            EmployeeName,
            Approved,
            DateCount,
            PositionManagerId,
            DepartmentManagerId,
            PositionManagerName,
            DepartmentManagerName,
        }

        /// <summary>
        /// The reader and this enum type go to the base wrapper together. Each property then reads
        /// the reader's current row every time it is accessed.
        /// </summary>
        public GodkjenningResultsCargoReader(IDataReader reader)
            : base (reader, typeof(GodkjenningResultsReaderEnum))
        {
        }

        public int DepartmentNo
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DepartmentNo]]);
            }
        }

        /// <summary>
        /// The text form of the department id goes through Null2EmptyString, while the numeric
        /// DepartmentNo above goes through Null2IntMin, so the two forms are converted separately.
        /// </summary>
        public string DepartmentNoAlfa
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DepartmentNoAlfa]]);
            }
        }

        public string DepartmentName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DepartmentName]]);
            }
        }

        public long EmployeeNo
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.EmployeeNo]]);
            }
        }

        public long PositionId
        {
            get
            {
                return DataHelper.Null2LongMin(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.PositionId]]);
            }
        }

        public string EmployeeName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.EmployeeName]]);
            }
        }

        public int Approved
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.Approved]]);
            }
        }

        public int DateCount
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DateCount]]);
            }
        }

        /// <summary>
        /// Unlike the int properties above, the two manager ids use Object2NullableInt and are
        /// typed int?, so callers must allow for a result that holds no int.
        /// </summary>
        public int? PositionManagerId
        {
            get
            {
                return DataHelper.Object2NullableInt(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.PositionManagerId]]);
            }
        }

        public int? DepartmentManagerId
        {
            get
            {
                return DataHelper.Object2NullableInt(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DepartmentManagerId]]);
            }
        }

        public string PositionManagerName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.PositionManagerName]]);
            }
        }

        public string DepartmentManagerName
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)GodkjenningResultsReaderEnum.DepartmentManagerName]]);
            }
        }
    }
}
