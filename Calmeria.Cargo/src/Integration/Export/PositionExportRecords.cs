/*
 * Groups the absence and various-type records for an export; both lists start null.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Integration.Export;

public class PositionExportRecords
{
    public List<ApiExportAbsenceRecord> AbsenceRecords { get; set; }
    public List<ApiExportVariousRecord> VariousRecords { get; set; }
}
