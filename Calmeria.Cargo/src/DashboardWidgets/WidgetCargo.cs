/*
 * Single dashboard widget: its type, grid position, settings and custom settings, plus validation
 * against the other widgets on the same dashboard. Validate runs its checks in a fixed order (id
 * uniqueness, then settings, then position), and the first failed check throws a
 * ValidationException with an ErrorCode. SetNewId assigns the widget id and copies it to the
 * custom settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Shared;

namespace Calmeria.Cargo.DashboardWidgets
{
    [Serializable]
    public class WidgetCargo : BaseCargo<int>, IAuditable
    {
        /// <summary>
        /// Grid limits (12 columns wide, 500 rows tall) and the custom text length limits enforced
        /// in ValidateSettings.
        /// </summary>
        public const int DashboardColumnCount = 12;
        public const int DashboardMaxVerticalColumns = 500;
        public const int CustomNameMaxLength = 80;
        public const int CustomDescriptionMaxLength = 254;

        public WidgetCargo(WidgetType widgetType, WidgetPositionData positionData, WidgetSettings settings)
        {
            WidgetType = widgetType;
            PositionData = positionData;
            Settings = settings;
        }

        public WidgetCargo()
        {
        }

        public WidgetType WidgetType { get; set; }

        public WidgetPositionData PositionData { get; set; } = new WidgetPositionData();

        public List<WidgetCustomSettings> CustomSettings { get; set; } = new List<WidgetCustomSettings>();

        public WidgetSettings Settings { get; set; }

        public void Validate(List<WidgetCargo> allWidgets)
        {
            // Filters by reference rather than by Id, so this widget is left out even when
            // allWidgets holds another widget with an equal Id.
            var otherWidgets = allWidgets.Where(x => !ReferenceEquals(x, this)).ToList();

            // A duplicate Id is rejected only when the other widget is not new, so several new
            // widgets that share the same unassigned Id pass this check.
            if (otherWidgets.Exists(x => x.Id == Id && !x.IsNew))
            {
                throw new ValidationException("Widget id is not unique") { ErrorCode = "id not unique" };
            }
            
            // Settings are checked before position, so a widget with both kinds of problem reports
            // the settings error.
            ValidateSettings();
            ValidatePositionData(otherWidgets);
        }

        private void ValidateSettings()
        {
            if (Settings == null)
            {
                throw new ValidationException("Settings missing") { ErrorCode = "settings missing" };
            }

            if (Settings.AutoRefresh)
            {
                // With auto refresh on, an interval from 1 to 999 inclusive is required: null or 0
                // throws, while 999 passes.
                if (!Settings.RefreshInterval.HasValue ||
                    (Settings.RefreshInterval.Value < 1 || Settings.RefreshInterval.Value > 999))
                {
                    throw new ValidationException("Invalid refresh interval") { ErrorCode = "invalid refresh interval" };
                }
            }
            else // auto refresh isnt used, make sure no refresh interval is entered
            {
                // With auto refresh off, any interval value at all throws, including one that
                // would be valid.
                if (Settings.RefreshInterval.HasValue)
                {
                    throw new ValidationException("Cant use refresh interval without auto refresh being turned on")
                    {
                        ErrorCode = "cant use refresh interval"
                    };
                }
            }

            // Length is measured after trimming, so a name of 81 characters plus surrounding
            // spaces still throws; null, empty or all-whitespace text passes.
            var customName = Settings.CustomName?.Trim();
            if (!string.IsNullOrEmpty(customName) && customName.Length > CustomNameMaxLength)
            {
                throw new ValidationException($"Cant use a custom name longer than {CustomNameMaxLength} chars") { ErrorCode = "custom name must be between 1 and 80 chars" };
            }

            var customDescription = Settings.CustomDescription?.Trim();
            if (!string.IsNullOrEmpty(customDescription) && customDescription.Length > CustomDescriptionMaxLength)
            {
                throw new ValidationException($"Cant use a custom description name longer than {CustomDescriptionMaxLength} chars") { ErrorCode = "custom name must be between 1 and 254 chars" };
            }
        }

        /// <summary>
        /// Checks run from cheapest to most involved: missing data, bad parameters, grid bounds,
        /// then overlap with the other widgets.
        /// </summary>
        private void ValidatePositionData(List<WidgetCargo> otherWidgets)
        {
            if (PositionData == null)
            {
                throw new ValidationException("Position data missing") { ErrorCode = "position data missing" };
            }

            if (PositionData.HasInvalidParameters())
            {
                throw new ValidationException("Position data has invalid parameters")
                {
                    ErrorCode = "position data has invalid parameters"
                };
            }

            if (PositionData.PositionDataExceedsGridSize())
            {
                throw new ValidationException("Position data exceeds grid size")
                    { ErrorCode = "position data of widget exceeds grid size" };
            }

            // Compared only against otherWidgets, so a widget never overlaps itself.
            if (PositionData.OverlapsWithOtherWidgets(otherWidgets))
            {
                throw new ValidationException("Position data overlaps with other widgets")
                    { ErrorCode = "position data of widget overlaps other widget" };
            }
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        /// <summary>
        /// Excludes the two grid constants from auditing.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            return new string[] { nameof(DashboardColumnCount), nameof(DashboardMaxVerticalColumns) };
        }

        /// <summary>
        /// Sets the widget id and copies it to each custom setting's WidgetId so they keep pointing
        /// at this widget; a null CustomSettings list is skipped.
        /// </summary>
        public void SetNewId(int id)
        {
            this.Id = id;
            CustomSettings?.ForEach(x => x.WidgetId = id);
        }
    }
}
