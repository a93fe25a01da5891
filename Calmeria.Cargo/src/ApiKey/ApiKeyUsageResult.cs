/*
 * API key outcomes start at 1, so a default 0 names no member.
 */
namespace Calmeria.Cargo.ApiKey
{
    public enum ApiKeyUsageResult
    {
        Ok = 1,

        KeyExpired = 2,

        KeyHasNoAccess = 3,

        KeyInvalid = 4,

        NoKeyProvided = 5,

    }
}
