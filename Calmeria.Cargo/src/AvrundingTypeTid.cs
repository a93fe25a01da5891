/*
 * Time-rounding types whose values are sparse codes between 65 and 85, with no member at 0, so
 * default(AvrundingTypeTid) matches none of them.
 */
namespace Calmeria.Cargo
{
    public enum AvrundingTypeTid
    {
        KjerneTid = 75,  // CoreTimeExt
        PauseTid = 80,  // BreakTimeExt
        AutomatiskInn = 73,  // AutoInExt
        AutomatiskUt = 85,  // AutoOutExt
        AvrundingForEtter = 65,  // BeforeAfterRound
        OvertidEtterArbeidstidenSlutt = 79,  // OvertimeAfterWorkTimeExt
        BegrensetFleksiTid = 70,  // FlexTimeStartEnd
        PauseTrekkStart = 84,  // BreakDeductionExt
    }
}
