/*
 * Authentication schemes for API integration, either HTTP or JWT bearer.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ApiAuthType
    {
        Http,
        JwtBearer
    }
}
