/*
 * Reads a project category's settings row: its text id and two flags that DataHelper.Int2bool
 * turns from numbers into bools. Columns are located through indexArray at the ordinal of each
 * enum member.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectCategoryPropertiesReader : DataReaderWrapper
    {
        enum ProjectCategoryPropertiesReaderEnum
        {
            category_id, use_in_calculation, description_required
        }

        public ProjectCategoryPropertiesReader(IDataReader reader) : base(reader, typeof(ProjectCategoryPropertiesReaderEnum)) { }

        /// <summary>
        /// The category id is text and goes through Null2EmptyString instead of a cast.
        /// </summary>
        public string CategoryId => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectCategoryPropertiesReaderEnum.category_id]]);
        public bool UseInCalculation => DataHelper.Int2bool(dataReader[indexArray[(int)ProjectCategoryPropertiesReaderEnum.use_in_calculation]]);
        public bool DescriptionRequired => DataHelper.Int2bool(dataReader[indexArray[(int)ProjectCategoryPropertiesReaderEnum.description_required]]);
    }
}
