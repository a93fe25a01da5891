/*
 * Reads a project's text id and its activity flag from the current row. The flag is converted to a
 * bool by DataHelper.Int2bool, and both columns are found through indexArray.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectPropertiesReader : DataReaderWrapper
    {
        enum ProjectPropertiesReaderEnum
        {
            project_id, activity_required
        }

        public ProjectPropertiesReader(IDataReader reader) : base(reader, typeof(ProjectPropertiesReaderEnum)) { }

        public string ProjectId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectPropertiesReaderEnum.project_id]]);
        public bool ActivityRequired => DataHelper.Int2bool(dataReader[indexArray[(int)ProjectPropertiesReaderEnum.activity_required]]);
    }
}
