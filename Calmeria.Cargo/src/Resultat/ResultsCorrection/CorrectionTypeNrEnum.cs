/*
 * Correction type numbers start at 2, and 3 replaces the total instead of adding to it.
 */
namespace Calmeria.Cargo.Resultat.ResultsCorrection
{
    public enum CorrectionTypeNrEnum
    {
        AddValueToTotal = 2,
        SetTotalToValue = 3
    }
}
