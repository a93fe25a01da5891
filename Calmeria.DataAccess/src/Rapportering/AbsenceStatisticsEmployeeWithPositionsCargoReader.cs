#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;
using Calmeria.Cargo;

namespace Calmeria.DataAccess.Rapportering
{
    public class AbsenceStatisticsEmployeeWithPositionsCargoReader : DataReaderWrapper
    {
        private enum AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum
        {
            FirstName,
            LastName,
            EmployeeId,
            PositionId,
            DepartmentId,
            FirmId,
            PositionCategoryId,
            WorkingPercentage,
            Gender
        }

        public AbsenceStatisticsEmployeeWithPositionsCargoReader(IDataReader reader) : base(reader, typeof(AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum))
        {
        }

        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.FirstName]]); }
        }

        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.LastName]]); }
        }

        public int EmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.EmployeeId]]); }
        }

        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.PositionId]]); }
        }

        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.DepartmentId]]); }
        }

        public int FirmId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.FirmId]]); }
        }

        public int PositionCategoryId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.PositionCategoryId]]); }
        }

        public double WorkingPercentage
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.WorkingPercentage]]); }
        }

        public GenderEnum Gender
        {
            get { return GenderEnumHelper.FromInt(DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceStatisticsEmployeeWithPositionsCargoReaderEnum.Gender]])); }
        }
    }
}
