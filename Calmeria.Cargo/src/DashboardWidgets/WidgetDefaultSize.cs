using System;

namespace Calmeria.Cargo.DashboardWidgets
{
    /// <summary>
    /// Size a widget gets when it is added to a dashboard, in grid columns and rows (see
    /// WidgetPositionData).
    /// </summary>
    [Serializable]
    public class WidgetDefaultSize
    {
        public WidgetDefaultSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
