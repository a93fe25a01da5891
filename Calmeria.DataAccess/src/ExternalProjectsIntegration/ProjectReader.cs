/*
 * Reads a project row as its id, name and two bool flags, finding each column through indexArray
 * at its enum member's ordinal.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectReader : DataReaderWrapper
    {
        enum ProjectReaderEnum
        {
            id, name, activity_required, enabled
        }

        public ProjectReader(IDataReader reader) : base(reader, typeof(ProjectReaderEnum)) { }

        /// <summary>
        /// Id is cast directly, so a DBNull or non-string value throws InvalidCastException, unlike
        /// Name.
        /// </summary>
        public string Id => (string)dataReader[indexArray[(int)ProjectReaderEnum.id]];
        public string Name => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectReaderEnum.name]]);
        public bool ActivityRequired => DataHelper.Int2bool(dataReader[indexArray[(int)ProjectReaderEnum.activity_required]]);
        public bool Enabled => DataHelper.Int2bool(dataReader[indexArray[(int)ProjectReaderEnum.enabled]]);
    }
}
