/*
 * Extends the custom-option shape with a label, a selected value and a string-keyed options map.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.DashboardWidgets
{
    public interface IWidgetRadioButton : IWidgetCustomOption
    {
        string SelectedValue { get; set; }
        string Label { get; set; }
        Dictionary<string, string> Options { get; set; }
    }
}
