namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Authentication scheme used for API export calls.
    /// </summary>
    public enum ApiAuthType
    {
        Http,
        JwtBearer,
        // The names below are the ones the callers use for the members above.
        HTTP = Http,
    }
}
