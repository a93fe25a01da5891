namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Explicit values 0 to 14. The default is FastJobb.
    /// </summary>
    public enum AnsattFastJobbStatusEnum
    {
        FastJobb = 0,
        ForrigeJobb = 1,
        IngenProduksjonsBeregning = 2,
        IngenProdBeregningForStempling = 3,
        FromJobList = 4,
        Assign = 5,
        AutoSelectJobge = 6,
        FastForNormalproduksjonMedGodkjenning = 7,
        FastForNormalproduksjonUtenGodkjenning = 8,
        FastJobbGenererAutomatisk = 9,
        FastJobbGenererAutomatiskUtenValiderAnsattMedPassord = 10,
        AlwaysWarnIfMostLikelyJobIsNotUsed = 11,
        AlwaysWarnIfLastUsedtJobIsNotUsed = 12,
        // The calculator clears the remembered job for every status from UseMostLikelyJob up, and treats every status below Advanced as plain (not advanced) production.
        UseMostLikelyJob = 13,
        Advanced = 14
    }
}
