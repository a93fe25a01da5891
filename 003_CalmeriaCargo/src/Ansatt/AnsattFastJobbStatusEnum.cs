namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Explicit values 0 to 3. The default is FastJobb.
    /// </summary>
    public enum AnsattFastJobbStatusEnum
    {
        FastJobb = 0,
        ForrigeJobb = 1,
        IngenProduksjonsBeregning = 2,
        IngenProdBeregningForStempling = 3
    }
}
