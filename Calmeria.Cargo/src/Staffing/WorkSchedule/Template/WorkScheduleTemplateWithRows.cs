/*
 * Extends a work schedule template with its rows, custom summary targets and active summary ids.
 * SanitizeTemplateData stamps the template id on every row. ValidateWithRows runs the base checks
 * and then row rules: saved rows share one template id and unique ids, and there is one row per
 * position. Each row must also be valid and stay within the template's weeks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class WorkScheduleTemplateWithRows : WorkScheduleTemplate
    {
        public List<WorkScheduleRow> Rows { get; set; } = new List<WorkScheduleRow>();

        public List<ShiftSummaryTargetCustomTemplate> CustomTargets { get; set; } = new List<ShiftSummaryTargetCustomTemplate>();

        public List<int> ActiveSummaryIds { get; set; } = new List<int>();

        public WorkScheduleTemplateWithRows()
        {
        }

        public WorkScheduleTemplateWithRows(int weaSetupId)
        {
            WeaSetupId = weaSetupId;
        }

        /// <summary>
        /// SetNewId runs after the base constructor, so the Id passed in is the one the template
        /// keeps.
        /// </summary>
        public WorkScheduleTemplateWithRows(long templateId, int locationId, string name,
            WorkScheduleTemplateStatus status, DateTime lastUpdated, int numberOfWeeks, int weaSetupId, List<WorkScheduleRow> rows)
            : base(templateId, locationId, name, status, lastUpdated, numberOfWeeks, weaSetupId)
        {
            Rows = rows;

            SetNewId(templateId);
        }

        public void SetNewId(long id)
        {
            Id = id;
        }

        /// <summary>
        /// The copy has an empty row list but shares the CustomTargets and ActiveSummaryIds lists
        /// with this template, so changes to them affect both.
        /// </summary>
        public WorkScheduleTemplateWithRows GetCopyWithoutRows()
        {
            return new WorkScheduleTemplateWithRows(Id, LocationId, Name, Status, LastUpdated, NumberOfWeeks, WeaSetupId, new List<WorkScheduleRow>())
            {
                CustomTargets = CustomTargets,
                ActiveSummaryIds = ActiveSummaryIds
            };
        }

        /// <summary>
        /// Gives rows with no template data a fresh object and overwrites the id on the rest, so
        /// afterwards every row points at this template's Id.
        /// </summary>
        public void SanitizeTemplateData()
        {
            Rows.ForEach(r =>
            {
                if (r.TemplateData == null)
                {
                    r.TemplateData = new RowTemplateData { TemplateId = Id };
                }
                else
                {
                    r.TemplateData.TemplateId = Id;
                }
            });
        }

        /// <summary>
        /// Base validation runs first, so its errors appear before any row error.
        /// </summary>
        public void ValidateWithRows()
        {
            Validate();
            ValidateRows();
        }

        private void ValidateRows()
        {
            // Rows flagged as new are left out of the id checks below.
            var notNewRows = Rows.Where(x => !x.IsNew);

            // All saved rows must carry the same template id.
            if (notNewRows.Select(x => x.TemplateData.TemplateId).Distinct().Count() > 1)
            {
                throw new ValidationException("Template rows must use the same template id");
            }

            if (notNewRows.GroupBy(x => x.Id).Any(x => x.Count() > 1))
            {
                throw new ValidationException("Template rows must have unique ids");
            }

            // Unassigned rows are left out, and every other row needs a PositionId, since Value is
            // read. Two rows for one position fail.
            if (Rows.Where(x=> !x.IsUnassigned).GroupBy(x => x.PositionId.Value).Any(x => x.Count() > 1))
            {
                throw new ValidationException("Only one row can exist per position");
            }
 
            foreach (var row in Rows)
            {
                row.Validate();

                // Each day's week number comes from its 1-based day number, and a day whose week
                // lies past NumberOfWeeks fails the save.
                if (row.Days.Exists(day => DateTimeHelper.GetWeekNumberFromDayNumberStartingFrom1(day.TemplateData.DayNr) > NumberOfWeeks))
                {
                    throw new ValidationException("Cant save days that exceed the template number of weeks");
                }
            }
        }
    }
}
