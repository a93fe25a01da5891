using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Times and midnight extension of a shift schema, used when choosing a schema for a request.
    /// </summary>
    [Serializable()]
    public class ShiftSchemaModel
    {
        /// <summary>
        /// Sets every field except IsBroken, which stays false.
        /// </summary>
        public ShiftSchemaModel(
            DateTime fromTime, 
            DateTime toTime, 
            bool hasWorkHours, 
            double dayExtension, 
            double? extendsMidnightBy, 
            int schemaCode,
            string schemaName)
        {
            FromTime = fromTime;
            ToTime = toTime;
            HasWorkHours = hasWorkHours;
            DayExtension = dayExtension;
            ExtendsMidnightBy = extendsMidnightBy;
            SchemaCode = schemaCode;
            SchemaName = schemaName;
        }

        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public ShiftSchemaModel() { }

        /// <summary>
        /// The time of day when the schema starts.
        /// </summary>
        public DateTime FromTime { get; set; }

        /// <summary>
        /// The time of day when the schema ends.
        /// </summary>
        public DateTime ToTime { get; set; }

        /// <summary>
        /// Determines whether the schema should affect any employees at all.
        /// If false, employees with this schema assigned will get kicked out to 'No Assignment 0 hours'
        /// by HoraEngine.
        /// </summary>
        public bool HasWorkHours { get; set; }

        /// <summary>
        /// Denotes whether the schema is broken.
        /// </summary>
        public bool IsBroken { get; set; }

        /// <summary>
        /// The number of hours the shift will extend beyond midnight
        /// </summary>
        public double DayExtension { get; set; }

        /// <summary>
        /// When the shift extends midnight, DayExtension may be valued. 
        /// ExtendsMidnightBy is how many extra hours the schema has after midnight.
        /// </summary>
        public double? ExtendsMidnightBy { get; set; }

        /// <summary>
        /// The numerical mskjema.id
        /// </summary>
        public int SchemaCode { get; set; }

        /// <summary>
        /// The name of the schema
        /// </summary>
        public string SchemaName { get; set; }
    }
}
