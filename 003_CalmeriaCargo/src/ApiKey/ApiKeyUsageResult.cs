namespace Calmeria.Cargo.ApiKey
{
    /// <summary>
    /// Results start at 1. default(ApiKeyUsageResult) is 0, which is not OK.
    /// </summary>
    public enum ApiKeyUsageResult
    {
        OK = 1,

        EXPIRED = 2,

        NO_ROLE = 3,

        INVALID = 4,

        NoKeyProvided = 5,

    }
}
