/*
 * Carries one row for a data warehouse export as plain settable properties, with no change
 * tracking or checks. The three constructors give three shapes of row: a job time span with five
 * field IDs, a wage type time span, and a wage type quantity that picks hours or days. For the
 * first two shapes, Quantity is set to double.MinValue.
 */
using System;

namespace Calmeria.Cargo.Integration.Export;

[Serializable]
public class ExportToDataWareHouseCargo
{
    public ExportToDataWareHouseCargo()
    {
    }

    public ExportToDataWareHouseCargo(long positionId, int departmentId, DateTime inTime, DateTime outTime, long jobId, string jobName, string pfield1Id, string pfield2Id, string pfield3Id, string pfield4Id, string pfield5Id, DateTime registrationDate)
    {
        PositionId = positionId;
        DepartmentId = departmentId;
        JobId = jobId;
        JobName = jobName;
        Pfield1Id = pfield1Id;
        Pfield2Id = pfield2Id;
        Pfield3Id = pfield3Id;
        Pfield4Id = pfield4Id;
        Pfield5Id = pfield5Id;
        // A time-span row carries no quantity, so Quantity holds double.MinValue instead of zero.
        Quantity = double.MinValue;
        RegistrationDate = registrationDate;
        // The result is 1 only when the clock time of inTime is later than that of outTime, which
        // means the span crosses midnight.
        var compDateStart = TimeSpan.Compare(inTime.TimeOfDay, outTime.TimeOfDay);

        // Only the hour, minute and second of inTime are added to RegistrationDate. Its date part
        // and milliseconds are ignored, and any time already in RegistrationDate is added to as
        // well.
        InTime = RegistrationDate.AddHours(inTime.Hour).AddMinutes(inTime.Minute)
            .AddSeconds(inTime.Second);

        // For example, with in 22:00 and out 06:00, Compare gives 1, so OutTime is 06:00 on the
        // following day. Equal clock times give 0, which keeps OutTime on the same day and makes
        // the span zero length.
        if (compDateStart != 1)
        {
            OutTime = registrationDate.AddHours(outTime.Hour).AddMinutes(outTime.Minute)
                .AddSeconds(outTime.Second);
        }
        else
        {
            OutTime = registrationDate.AddDays(1).AddHours(outTime.Hour).AddMinutes(outTime.Minute).AddSeconds(outTime.Second);
        }
    }

    public ExportToDataWareHouseCargo(long positionId, int departmentId, string wageType, DateTime inTime, DateTime outTime, DateTime registrationDate)
    {
        PositionId = positionId;
        DepartmentId = departmentId;
        WageType = wageType;
        // Unlike the job constructor, this one stores both times exactly as passed, without
        // combining them with the registration date.
        InTime = inTime;
        OutTime = outTime;
        Quantity = double.MinValue;
        RegistrationDate = registrationDate;
    }

    public ExportToDataWareHouseCargo(long positionId, int departmentId, string wageType, long jobId, string pfield1Id, string pfield2Id, string pfield3Id, string pfield4Id, string pfield5Id, double resultHours, double resultDays, int categoryDays, DateTime registrationDate)
    {
        PositionId = positionId;
        DepartmentId = departmentId;
        WageType = wageType;
        JobId = jobId;
        Pfield1Id = pfield1Id;
        Pfield2Id = pfield2Id;
        Pfield3Id = pfield3Id;
        Pfield4Id = pfield4Id;
        Pfield5Id = pfield5Id;
        ResultHours = resultHours;
        ResultDays = resultDays;
        // categoryDays 0 selects hours. For example, resultHours 7.5, resultDays 1 and
        // categoryDays 0 give a Quantity of 7.5, while any non-zero categoryDays gives 1.
        Quantity = categoryDays == 0 ? resultHours : resultDays;
        CategoryDays = categoryDays;
        RegistrationDate = registrationDate;
        // This shape has no span, so InTime and OutTime both equal the registration date.
        InTime = RegistrationDate;
        OutTime = registrationDate;
    }

    public long PositionId { get; set; }
    public int DepartmentId { get; set; }
    public string WageType { get; set; }
    public DateTime InTime { get; set; }
    public DateTime OutTime { get; set; }
    public DateTime RegistrationDate { get; set; }
    public long JobId { get; set; }
    public string JobName { get; set; }
    public string Pfield1Id { get; set; }
    public string Pfield2Id { get; set; }
    public string Pfield3Id { get; set; }
    public string Pfield4Id { get; set; }
    public string Pfield5Id { get; set; }
    /// <summary>
    /// ResultHours and ResultDays are set only by the quantity constructor and cannot be read from
    /// outside; Quantity is the value that is exposed.
    /// </summary>
    private double ResultHours { get; }
    private double ResultDays { get; }
    public double Quantity { get; set; }
    public int CategoryDays { get; set; }
    public DateTime LastChangedDate { get; set; }
}
