/*
 * An audit identity provider that always returns the identity given at construction. SetIdentity
 * is ignored, so the identity cannot change afterwards.
 */
namespace Calmeria.Cargo.AuditLog
{
    public class StaticAuditIdentityProvider : IAuditIdentityProvider
    {
        private readonly AuditIdentity _identity;

        public StaticAuditIdentityProvider(AuditIdentity staticIdentityToReturn)
        {
            _identity = staticIdentityToReturn;
        }
        public void SetIdentity(AuditIdentity identity)
        {
            //Do nothing, we cant change the identity
        }

        public AuditIdentity GetIdentity()
        {
            return _identity;
        }
    }
}
