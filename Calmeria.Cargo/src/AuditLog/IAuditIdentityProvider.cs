namespace Calmeria.Cargo.AuditLog
{
    /// <summary>
    /// Provides the current identity for audit logging in a thread-safe manner.
    /// This interface replaces the static property approach to avoid thread-safety issues
    /// in long-running job processes that may share execution context across AppDomain threads.
    /// </summary>
    public interface IAuditIdentityProvider
    {
        /// <summary>
        /// Sets the current audit identity. In HTTP requests, this sets the identity for the current request context.
        /// In job processes, this sets the identity for the current thread.
        /// </summary>
        /// <param name="identity">The identity to set</param>
        void SetIdentity(AuditIdentity identity);

        /// <summary>
        /// Gets the current audit identity from the appropriate context (HTTP request context or thread-local storage).
        /// </summary>
        /// <returns>The current audit identity, or null if none is set</returns>
        AuditIdentity GetIdentity();
    }
}
