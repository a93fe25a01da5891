/*
 * Holds a widget's rectangle on a grid as column, row, width and height, and checks it against the
 * grid limits and against other widgets. The overlap test first drops any other widget whose
 * position is missing, out of range or past the grid edge, then intersects the remaining
 * rectangles.
 */
using Calmeria.Cargo.AuditLog; 
using System; 
using System.Collections.Generic; 
using System.Linq; 

namespace  Calmeria.Cargo.DashboardWidgets {
[Serializable]
    public class WidgetPositionData : IAuditable
    {
        public WidgetPositionData()
        {            
        }

        public WidgetPositionData(int xPosition, int yPosition, int width, int height) 
        {
            PositionX = xPosition;
            PositionY = yPosition;
            Width = width;
            Height = height;
        }

        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public int Width { get; set; }

        public int Height { get; set; }

        public bool PositionDataExceedsGridSize()
        {
            // Checks the far edges. PositionX 10 with Width 3 reaches 13 and exceeds 12, while 10
            // plus 2 fits.
            if (PositionX + Width > 12)
                return true;
            if (PositionY + Height > 500)
                return true;

            return false;
        }

        /// <summary>
        /// Checks each value on its own. A rectangle can pass here and still run past the grid
        /// edge, which PositionDataExceedsGridSize catches.
        /// </summary>
        public bool HasInvalidParameters()
        {
            if (Height < 1 || Height > 500)
                return true;
            if (Width < 1 || Width > 12)
                return true;
            if (PositionX < 0 || PositionX > 11)
                return true;
            if (PositionY < 0 || PositionY > 499)
                return true;

            return false;
        }

        public bool OverlapsWithOtherWidgets(List<WidgetCargo> otherWidgets)
        {
            var validWidgets = otherWidgets
                .Where(x => x.PositionData != null && !x.PositionData.HasInvalidParameters() && !x.PositionData.PositionDataExceedsGridSize())
                .ToList();

            // A rectangle equal to this one counts as an overlap, including this widget's own
            // entry if it is passed in.
            var targetRectangle = new System.Drawing.Rectangle(PositionX, PositionY, Width, Height);

            var otherBoundingBoxes = validWidgets.Select(x => x.PositionData);
            foreach (var otherBoundingBox in otherBoundingBoxes)
            {
                var otherRectangle = new System.Drawing.Rectangle(otherBoundingBox.PositionX, otherBoundingBox.PositionY, otherBoundingBox.Width, otherBoundingBox.Height);

                var intersection = System.Drawing.Rectangle.Intersect(targetRectangle, otherRectangle);
                // Requiring a positive width and height means rectangles that only share an edge
                // do not overlap; for example, X 0 with width 6 and X 6 do not count.
                if (!intersection.IsEmpty && intersection.Width > 0 && intersection.Height > 0)
                    return true;
            }

            return false;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            var auditData = this.GetProperties();
            return auditData;
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new string[] { };
        }
    }
}
