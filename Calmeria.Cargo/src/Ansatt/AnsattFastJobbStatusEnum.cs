namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Explicit values 0 to 5. The default is FastJobb.
    /// </summary>
    public enum AnsattFastJobbStatusEnum
    {
        FastJobb = 0,
        ForrigeJobb = 1,
        IngenProduksjonsBeregning = 2,
        IngenProdBeregningForStempling = 3,
        // The calculator clears the remembered job for every status from UseMostLikelyJob up, and treats every status below Advanced as plain (not advanced) production.
        UseMostLikelyJob = 4,
        Advanced = 5
    }
}
