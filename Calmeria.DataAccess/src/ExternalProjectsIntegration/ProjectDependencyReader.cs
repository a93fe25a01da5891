/*
 * Reads one project dependency row as three strings: the type of dependency, the project id and
 * the dependent id. Each is read through DataHelper.Null2EmptyString from the column that
 * indexArray holds for its enum member's ordinal.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectDependencyReader : DataReaderWrapper
    {
        enum ProjectDependencyReaderEnum
        {
            dependency_type, project_id, dependent_id
        }

        public ProjectDependencyReader(IDataReader reader) : base(reader, typeof(ProjectDependencyReaderEnum)) { }


        public string DependencyType => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectDependencyReaderEnum.dependency_type]]);
        public string ProjectId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectDependencyReaderEnum.project_id]]);
        public string DependentId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectDependencyReaderEnum.dependent_id]]);
    }
}
