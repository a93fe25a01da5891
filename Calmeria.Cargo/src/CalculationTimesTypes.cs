/*
 * Calculation time types in numbered bands: 0 is the placeholder choice, 1 and 20 are normal time,
 * 11 to 14 are overtime zones, 25 is more time, and paired start and end codes begin at 100; a
 * second enum holds the negative AbsenceZone.
 */
namespace Calmeria.Cargo
{
    public enum CalculationTimesTypes
    {
        ChooseOneOfCalculationTypes = 0,
        Normaltime = 1,
        OvertimeZone1 = 11,
        OvertimeZone2 = 12,
        OvertimeZone3 = 13,
        OvertimeZone4 = 14,
        NormaltimePlussMoretime = 20,
        MoretimeZone = 25,
        AbsenceStart = 100,
        AbsenceEnd = 101,
        CoretimeStart = 110,
        CoretimeEnd = 111,
        BreakStart = 120,
        BreakEnd = 121,
        AutomaticInStemp = 123,
        AutomaticOutStemp = 125,
        RoundingBeforeAfter = 130,
        OvertimeAfterWorkingtimeEnd = 140,
        LimitedFlextimeStart = 150,
        LimitedFlextimeEnd = 151,
        BreakDeductionStart = 160,
    }

    public enum CalculationVirtualTimeTypes
    {
        AbsenceZone = -1
    }
}
