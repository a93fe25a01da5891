using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Integration.Export
{
    /// <summary>
    /// Used to get next Id in list,  source of table ExportTransferRow
    /// </summary>
    public class ApiExportRowCounter
    {
        /// <summary>
        /// Holds the last id handed out per export type, so the next id is always one above the
        /// stored value.
        /// </summary>
        private readonly Dictionary<ExportTypeEnum, int> _counters;

        // Returns the next id to use for ExportTransferRows of given export type
        // NOTE! If record is not stored to the database the returned id will be wasted.
        public int GetNextId(ExportTypeEnum exportType)
        {
            // Only types loaded from the database have a counter; an unknown type is rejected
            // rather than starting from zero.
            if (!_counters.ContainsKey(exportType))
            {
                throw new ArgumentException($"Invalid export type {exportType} not supported.", nameof(exportType));
            }

            // Increment before returning, so a counter loaded as 41 hands out 42 first.
            _counters[exportType] = _counters[exportType] + 1;
            return _counters[exportType];
        }

        public ApiExportRowCounter(List<(ExportTypeEnum, int)> countersFromDb)
        {
            // Duplicate export types in the list make Add throw ArgumentException.
            _counters = new Dictionary<ExportTypeEnum, int>(countersFromDb.Count);
            
            foreach(var (key, value) in countersFromDb) {
                _counters.Add(key, value);
            }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for an unknown type, while the setter adds it, so
        /// assigning here is the only way to register a new type after construction.
        /// </summary>
        public int this[ExportTypeEnum exportType]
        {
            get => _counters[exportType];
            set => _counters[exportType] = value;
        }

        /// <summary>
        /// Current counter values, e.g. for writing back to the database.
        /// </summary>
        public IEnumerable<(ExportTypeEnum, int)> Counters => _counters.Select(x => (x.Key, x.Value));
    }
}
