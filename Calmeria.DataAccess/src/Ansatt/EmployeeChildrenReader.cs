/*
 * Typed read access to employee_children rows. The private enum lists the four columns in the
 * order that ListEmployeeChildrens selects them, and each property converts one slot of the
 * current row.
 */
using System.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeChildrenReader : SupportLibrary.Data.DataReaderWrapper
    {
        #region Enums
        /// <summary>
        /// Member order matches the SELECT list employee_id, child_name, birth_year,
        /// child_chronic_illness used by ListEmployeeChildrens.
        /// </summary>
        private enum EmployeeChildrenReaderEnum
        {
            employee_id = 0,
            child_name,
            birth_year,
            child_chronic_illness
        }
        #endregion

        public EmployeeChildrenReader(IDataReader reader) : base(reader, typeof(EmployeeChildrenReaderEnum))
        {

        }

        #region Properties

        public int EmployeeId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeChildrenReaderEnum.employee_id]]); }
        }

        public string ChildName
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeChildrenReaderEnum.child_name]]); }
        }

        /// <summary>
        /// Reads the birth_year slot through Null2IntMin. AddEmployeeChildren writes this value
        /// with IntMin2inull.
        /// </summary>
        public int ChildBirthYear
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeChildrenReaderEnum.birth_year]]); }
        }

        /// <summary>
        /// The stored integer flag becomes a bool through Int2bool. AddEmployeeChildren writes it
        /// with Bool2Int.
        /// </summary>
        public bool ChildChronicIllness
        {
            get { return SupportLibrary.Data.DataHelper.Int2bool(((IDataRecord)dataReader)[indexArray[(int)EmployeeChildrenReaderEnum.child_chronic_illness]]); }
        }

        #endregion

    }
}
