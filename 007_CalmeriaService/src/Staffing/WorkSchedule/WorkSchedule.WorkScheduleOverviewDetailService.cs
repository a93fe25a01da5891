using log4net;
using Newtonsoft.Json.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleDay BuildWorkScheduleDay(
            WorkScheduleDay day,
            long positionId,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps,
            UsersOverviewCaches usersCaches,
            bool canAccessWorkData,
            WorkScheduleFetchOptions options,
            DateTime today)
        {
            DateTime date1 = day.OverviewData.Date;
            if (canAccessWorkData)
            {
                // The scheme is set on the day before the work-hour filter runs. Reserve info is
                // fetched only for days that pass the filter.
                AnsattAvvikKalenderCargo calculationSchemeForPositionOnDate = nonStaffingDataMaps.GetCalculationSchemeForPositionOnDate(positionId, date1);
                day.OverviewData.SchemeId = calculationSchemeForPositionOnDate?.MSkjemaNr;
                day.OverviewData.ProductionSchemeId = calculationSchemeForPositionOnDate?.PSkjemaNr;
                // Returning null drops the day from the overview.
                if (!CanUseDayFromWorkHourFilter(day, usersCaches, options))
                    return null;
                day.OverviewData.ReserveInfo = nonStaffingDataMaps.GetReserveInfoForDate(positionId, date1);
            }
            ResultInfo forPositionOnDate = nonStaffingDataMaps.GetDateResultForPositionOnDate(positionId, date1);
            // Partial approval overrides the stored approval status and is shown as
            // PartiallySigned.
            if (forPositionOnDate != null)
                day.OverviewData.ApprovalStatus = new ApprovalStatusEnum?(forPositionOnDate.IsPartiallyApproved ? ApprovalStatusEnum.PartiallySigned : forPositionOnDate.ApprovalStatus);
            // Absences for past dates are attached only when the caller may see past dates. Today
            // and later are always attached.
            if (date1 >= today || CanAccessPastDates())
                AttachAbsenceInfoToDay(positionId, day, date1, nonStaffingDataMaps, usersCaches, today);
            return day;
        }

    }
}
