/*
 * Builds a birthday milestone for an employee: the next birthday becomes the milestone date, and
 * the description is the age formatted into a localized years-old text.
 */
using System;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Resources;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class BirthdayMilestoneCargo : MilestoneCargo, IWidgetData
    {
        public BirthdayMilestoneCargo(int employeeId, string name, DateTime nextBirthday, int age, string department)
            : base(employeeId, name, MilestoneWidgetType.Birthday, nextBirthday, department, string.Format(WinTid.YearsOld, age))
        {
            Age = age;
        }

        public int Age { get; set; }
    }
}
