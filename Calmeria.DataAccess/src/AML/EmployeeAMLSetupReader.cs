/*
 * Wraps a data reader row of employee AML setup assignments, giving typed access to the setup id,
 * employee id and from date. As in the other reader wrappers, the private enum passed to the base
 * constructor names the columns. Each property reads its column through indexArray by the enum's
 * ordinal and converts the raw value through DataHelper.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.AML
{
    #region EmployeeAMLSetupReader

    public class EmployeeAMLSetupReader : DataReaderWrapper
    {
        #region Constructor

        public EmployeeAMLSetupReader(IDataReader reader) : base(reader, typeof(EmployeeAMLSetupReaderEnum))
        {
        }

        #endregion Constructor

        #region Private enum

        private enum EmployeeAMLSetupReaderEnum
        {
            aml_setup_id,
            employee_id,
            from_date
        }

        #endregion Private enum

        #region Properties

        public int AMLSetupId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAMLSetupReaderEnum.aml_setup_id]]);
            }
        }

        public int EmployeeId
        {
            get
            {
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeeAMLSetupReaderEnum.employee_id]]);
            }
        }

        public DateTime FromDate
        {
            get
            {
                return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeeAMLSetupReaderEnum.from_date]]);
            }
        }

        #endregion Properties
    }

    #endregion EmployeeAMLSetupReader
}
