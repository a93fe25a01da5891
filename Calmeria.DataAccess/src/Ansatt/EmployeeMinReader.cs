/*
 * Exposes the employee_id, email and phone columns of a data reader's current row as typed
 * properties, converting each value through a DataHelper method.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeMinReader : DataReaderWrapper
    {
        public EmployeeMinReader(IDataReader reader) : base(reader, typeof(EmployeeMinReaderEnum))
        {
        }

        public int EmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
        }

        public string Email
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[1]]); }
        }

        public string Phone
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[2]]); }
        }

        /// <summary>
        /// The getters use the literal indices 0, 1 and 2, which match the declaration order here,
        /// so reordering these members would swap the values returned.
        /// </summary>
        private enum EmployeeMinReaderEnum
        {
            employee_id,
            email,
            phone,
        }
    }
}
