/*
 * Exposes the read-only identity, owner, new-flag and date range of one position, giving each date
 * both as stored and sanitized.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    public interface IPositionDateCargo
    {
        long      PositionId       { get; }
        DateTime  StartDate        { get; }
        DateTime  EndDate          { get; }
        bool      IsNew            { get; }
        int       EmployeeId       { get; }
        DateTime  SanitizedStartDate { get; }
        DateTime  SanitizedEndDate   { get; }
       
    }
}
