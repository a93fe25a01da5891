/*
 * Extends the shared custom-option shape with an item key and display columns for dropdowns.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.DashboardWidgets
{
    public interface IWidgetCustomOptionDropdown : IWidgetCustomOption
    {
        string ItemKey { get; set; }
        List<WidgetDropdownDisplayColumn> DisplayColumns { get; set; }
    }
}
