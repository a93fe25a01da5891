/*
 * Work order whose command text is the fixed word, the locale, the position id and the date's day,
 * month and four-digit year, separated by single spaces.
 */
using System;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class ManualCalculationWorkOrder:WorkOrder
    {
        private const string Command = "BEREGNDASH";
        public long PositionId { get; private set; }
        public DateTime Date { get; private set; }
        public string CalculationLocale { get; set; }


        public ManualCalculationWorkOrder(long positionId, DateTime date, string calculationLocale)
        {
            PositionId = positionId;
            Date = date;
            CalculationLocale = calculationLocale;
        }

        public override string GetCommand()
        {
            // Date.Date drops the time of day before formatting; a null CalculationLocale is
            // formatted as an empty string, which leaves two adjacent spaces.
            return String.Format("{0} {1} {2} {3}",Command,CalculationLocale,PositionId, Date.Date.ToString("ddMMyyyy"));
        }
    }
}
