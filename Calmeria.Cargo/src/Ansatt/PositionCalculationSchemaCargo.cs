/*
 * Links a position to a schema number on a given date, together with the schema's short name, name
 * and work hours, and tracks edits. Each setter raises IsChanged only when the new value differs.
 * The full constructor writes fields directly and leaves IsChanged false. IsNew is a plain flag
 * that nothing here sets, so it stays false unless a caller sets it.
 */
using System;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class PositionCalculationSchemaCargo
    {
        #region Fields

        /// <summary>
        /// A parameterless instance keeps -1 here, Int32.MinValue for the schema number, and the
        /// PublicConstants minimum date for Dato.
        /// </summary>
        private long _positionId = -1;

        /// <summary>
        /// This default comes from PublicConstants and is not DateTime.MinValue, so code that
        /// checks for an unset date must compare against the same constant.
        /// </summary>
        private DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        private int _skjemaNr = Int32.MinValue;
        private string _schemaShortName;
        private string _schemaName;
        private DateTime _schemaWorkHours;

        #endregion Fields

        #region Constructors

        public PositionCalculationSchemaCargo()
        {
        }

        public PositionCalculationSchemaCargo(long positionId, DateTime dato, int skjemaNr, string schemaShortName,
                                              string schemaName, DateTime schemaWorkHours)
        {
            _positionId = positionId;
            _dato = dato;
            _skjemaNr = skjemaNr;
            _schemaShortName = schemaShortName;
            _schemaName = schemaName;
            _schemaWorkHours = schemaWorkHours;
            // Clearing the flag here means a fully built instance does not report itself as
            // edited.
            IsChanged = false;
        }

        #endregion Constructors

        #region Properties

        public long PositionId
        {
            get { return _positionId; }
            set
            {
                if (_positionId != value)
                {
                    IsChanged = true;
                }
                _positionId = value;
            }
        }

        public int SkjemaNr
        {
            get { return _skjemaNr; }
            set
            {
                if (_skjemaNr != value)
                {
                    IsChanged = true;
                }
                _skjemaNr = value;
            }
        }

        public DateTime Dato
        {
            get { return _dato; }
            set
            {
                if (_dato != value)
                {
                    IsChanged = true;
                }
                _dato = value;
            }
        }

        /// <summary>
        /// Day of the week of Dato counted from Monday: Monday is 1 and Sunday is 7.
        /// </summary>
        public int Weekday => _dato.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)_dato.DayOfWeek;

        public string SchemaShortName
        {
            get { return _schemaShortName; }
            set
            {
                // String inequality compares by value, so assigning equal text again does not mark
                // the instance changed.
                if (_schemaShortName != value)
                {
                    IsChanged = true;
                }
                _schemaShortName = value;
            }
        }

        public string SchemaName
        {
            get { return _schemaName; }
            set
            {
                if (_schemaName != value)
                {
                    IsChanged = true;
                }
                _schemaName = value;
            }
        }

        public DateTime SchemaWorkHours
        {
            get { return _schemaWorkHours; }
            set
            {
                if (_schemaWorkHours != value)
                {
                    IsChanged = true;
                }
                _schemaWorkHours = value;
            }
        }

        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }

        #endregion Properties
    }
}
