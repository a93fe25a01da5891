using System;
using Calmeria.Cargo;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Ansatt
{
    /// <summary>
    /// The vacation year: it starts on the day and month of the ferie_aar_start setting (ddmm,
    /// default 1 January) and lasts one year.
    /// </summary>
    public partial class AnsattService
    {
        private const string FirstOfJanuary = "101";

        /// <summary>
        /// The start of the vacation year that holds the date: this year's start when the date is
        /// on or after it, else last year's.
        /// </summary>
        internal DateTime GetStartDateForCurrentVacationYear(DateTime date, ITransactionHelper transaction)
        {
            var setting = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.ferie_aar_start, transaction)?.Value;
            var start = DatoHelper.HentFerieAarStartDato(string.IsNullOrEmpty(setting) ? FirstOfJanuary : setting, date);
            return date.Date < start ? start.AddYears(-1) : start;
        }

        /// <summary>
        /// The start of the vacation year that holds today.
        /// </summary>
        private DateTime GetStartDateForVacationYear(ITransactionHelper transaction)
        {
            return GetStartDateForCurrentVacationYear(CurrentDate, transaction);
        }

        /// <summary>
        /// The last day of the vacation year that starts on the date.
        /// </summary>
        private static DateTime GetEndDateForHolidayYear(DateTime vacationYearStartDate)
        {
            return vacationYearStartDate.AddYears(1).AddDays(-1);
        }

        /// <summary>
        /// The vacation category: the vacation absence code held by the setting plus 1000; a missing
        /// or non-numeric value is an error in the setup.
        /// </summary>
        private static int GetVacationCategoryOrThrowExceptionIfInvalid(WtSystemCargo wtSystem)
        {
            if (wtSystem == null || !int.TryParse(wtSystem.Value, out int vacationCode))
            {
                throw new WinTidApplicationException("The vacation code (" + wtSystemNokkelEnum.ferie_kode + ") is not set to an absence code number.");
            }
            return vacationCode + 1000;
        }
    }
}
