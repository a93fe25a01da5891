/*
 * Holds one day of project allocation for a position in an export, with a day status and an export
 * info ID. Id is fixed at construction, while the other values have plain setters.
 */
using System;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
public class ProjectAllocationDayExportCargo
{
    /// <summary>
    /// The field is readonly and only the full constructor sets it, so the parameterless
    /// constructor leaves Id at zero.
    /// </summary>
    private readonly long _id;
    private long _positionId;
    private int _dayStatus;
    private DateTime _projectAllocationDate;
    private long _expInfoId;


    public ProjectAllocationDayExportCargo() { }

    public ProjectAllocationDayExportCargo(long id, long positionId, int dayStatus, DateTime projectAllocationDate, long expInfoId)
    {

        _id = id;
        _positionId = positionId;
        _dayStatus = dayStatus;
        _projectAllocationDate = projectAllocationDate;
        _expInfoId = expInfoId;
    }

    /// <summary>
    /// Id has no setter; a different Id requires a new object.
    /// </summary>
    public long Id => _id;

    public long PositionId
    {
        get => _positionId;
        set => _positionId = value;
    }

    public int DayStatus
    {
        get => _dayStatus;
        set => _dayStatus = value;
    }

    public DateTime ProjectAllocationDate
    {
        get => _projectAllocationDate;
        set => _projectAllocationDate = value;
    }

    public long ExpInfoId
    {
        get => _expInfoId;
        set => _expInfoId = value;
    }
}
