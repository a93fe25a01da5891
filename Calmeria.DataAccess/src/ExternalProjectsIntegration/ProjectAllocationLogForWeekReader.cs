/*
 * Reads one project allocation day per row as its date and its JSON text. Each value comes from
 * the column that indexArray holds for the ordinal of the matching member of the enum passed to
 * the base constructor.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    class ProjectAllocationLogForWeekReader : DataReaderWrapper
    {
        enum ProjectAllocationLogForWeekReaderEnum
        {
            proj_alloc_day_date, proj_alloc_day_json
        }

        public ProjectAllocationLogForWeekReader(IDataReader reader) : base(reader, typeof(ProjectAllocationLogForWeekReaderEnum)) { }

        public DateTime ProjectAllocationDayDate => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ProjectAllocationLogForWeekReaderEnum.proj_alloc_day_date]]);
        public string ProjectAllocationDayJson => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ProjectAllocationLogForWeekReaderEnum.proj_alloc_day_json]]);

    }
}
