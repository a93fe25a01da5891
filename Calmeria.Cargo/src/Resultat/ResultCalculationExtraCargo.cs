/*
 * Carries one extra calculation result for a position and date: days, time, category, category
 * days and a travel flag.
 */
using System;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
    public class ResultCalculationExtraCargo
    {
        /// <summary>
        /// Parameters run resultDays, resultTime, categoryDays, categoryNr. Ints convert implicitly
        /// to double, so passing the category values first still compiles but fills the wrong
        /// properties.
        /// </summary>
        public ResultCalculationExtraCargo(long positionId, DateTime date, double resultDays, double resultTime, int categoryDays, int categoryNr, string categoryName, bool isTravel)
        {
            PositionId = positionId;
            Date = date;
            CategoryDays = categoryDays;
            ResultDays = resultDays;
            ResultTime = resultTime;
            CategoryNr = categoryNr;
            CategoryName = categoryName;
            IsTravel = isTravel;
        }

        public long PositionId {get; set;}
        public int CategoryDays {get; set; }
        public double ResultDays { get; set; }
        public double ResultTime { get; set; }
        public int CategoryNr { get; set; }
        public string CategoryName { get; set; }
        public bool IsTravel { get; set; }
        public DateTime Date { get; set; }

    }
}
