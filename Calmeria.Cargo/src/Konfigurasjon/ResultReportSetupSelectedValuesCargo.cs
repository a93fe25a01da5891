/*
 * Holds the chosen settings for one column of a result report setup: setup id, column number,
 * calculation method code, header and selected categories. Both constructors start with an empty
 * category selection list, so SelectedCategories is non-null unless later set to null. IsChanged
 * and IsNew are plain flags that callers set; nothing in this class updates them.
 */
using Calmeria.Cargo.Felles;
using System;

namespace Calmeria.Cargo.Konfigurasjon
{
    [Serializable]
    public class ResultReportSetupSelectedValuesCargo : IPersistable
    {
        public int SetupId { get; set; }
        public int ColumnNo { get; set; }
        public int CalculationMethod { get; set; }
        public string ColumnHeader { get; set; }
        public SetupCategorySelectionCargoList SelectedCategories { get; set; }
        public bool IsChanged { get; set; }
        public bool IsNew { get; set; }

        public ResultReportSetupSelectedValuesCargo()
            : base()
        {
            SelectedCategories = new SetupCategorySelectionCargoList();
        }

        public ResultReportSetupSelectedValuesCargo(int setupId, int columnNo, int calculationMethod, string columnHeader)
        {
            SetupId = setupId;
            ColumnNo = columnNo;
            CalculationMethod = calculationMethod;
            ColumnHeader = columnHeader;
            SelectedCategories = new SetupCategorySelectionCargoList();
        }
    }
}
