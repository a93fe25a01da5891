using System;
using System.Threading;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Logging;

namespace Calmeria.Service.AuditLog
{
    /// <summary>
    /// Provides an ambient, scope-based override for the AuditIdentity used by the audit log subsystem.
    /// Within an override scope, all audit entries captured via <see cref="AuditLogService"/> will
    /// use the supplied identity instead of querying the operating system, ASP.NET HttpContext, or
    /// RabbitMQ message headers.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Background services (RabbitMQ consumers, hangfire jobs, scheduled tasks) typically do not have
    /// an HttpContext or a Windows user identity, so they would otherwise show up as "Skrivebordssystemet"
    /// or similar in the audit log. Use this helper to apply a synthetic identity such as a dedicated
    /// service account:
    /// </para>
    /// <code>
    /// var identity = new AuditIdentity { Domain = context.Domain };
    /// identity.AddUserIdentification("ServiceUser", context.UserId);
    /// using (AuditIdentityContext.OverrideIdentity(identity))
    /// {
    ///     consumer.Handler(args);   // audit entries inside this scope use `identity`
    /// }
    /// </code>
    /// <para>
    /// The scope is backed by <see cref="AsyncLocal{T}"/>, which means it flows across
    /// async/await boundaries within the same logical execution context (so any work that
    /// awaits inside the block still sees the override). It does NOT escape into work that
    /// is dispatched to another thread or thread pool, nor across parallel Task continuations
    /// that were not awaited inside the scope.
    /// </para>
    /// </remarks>
    public static class AuditIdentityContext
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(AuditIdentityContext));

        /// <summary>
        /// AsyncLocal keeps the override per logical call flow, so concurrent requests or consumers
        /// each see only their own identity.
        /// </summary>
        private static readonly AsyncLocal<AuditIdentity> _overrideIdentity = new AsyncLocal<AuditIdentity>();

        /// <summary>
        /// Returns the <see cref="AuditIdentity"/> that should be used for the current call.
        /// If an override has been pushed via <see cref="OverrideIdentity"/> within the current
        /// async flow, that identity is returned. Otherwise the default lookup chain
        /// (HttpContext / Windows identity / "Skrivebordssystemet") is used.
        /// </summary>
        public static AuditIdentity GetIdentity()
        {
            // The value is read once so that the null check and the return use the same value.
            var overridden = _overrideIdentity.Value;
            if (overridden != null)
            {
                // The check avoids the default identity lookup and string building when debug
                // logging is off.
                if (_log.IsDebugEnabled)
                {
                    _log.Debug($"Using overriden identity ({_overrideIdentity.Value}) instead of the actual identity ({AuditLogService.GetDefaultIdentity()})");
                }
                return overridden;
            }

            // With no override in this flow, the default lookup chain in AuditLogService decides
            // the identity.
            return AuditLogService.GetDefaultIdentity();
        }

        /// <summary>
        /// Sets the identity that audit log entries should use within the returned scope.
        /// Dispose the returned token (typically via a <c>using</c> statement) to restore the
        /// previous identity.
        /// </summary>
        /// <param name="identity">The identity to stamp onto audit entries created while the scope is active. Must not be null.</param>
        /// <returns>An <see cref="IDisposable"/> that restores the previous identity when disposed.</returns>
        /// <exception cref="InvalidOperationException">
        /// Thrown if an override is already active in the current async flow. Nested overrides are
        /// intentionally not supported - callers should dispose of the outer override first.
        /// </exception>
        public static IDisposable OverrideIdentity(AuditIdentity identity)
        {
            // A non-null value means an outer scope is active; overwriting it would lose that
            // identity when the inner scope is disposed.
            if (_overrideIdentity.Value != null)
            {
                throw new InvalidOperationException("AuditIdentity is already overridden. "
                    + "Nested overrides not supported. Dispose the current override before setting a new one.");
            }

            // Passing null stores nothing in effect, so GetIdentity keeps using the default
            // lookup.
            _overrideIdentity.Value = identity;
            return new RevertOnDispose();
        }

        /// <summary>
        /// The token holds no state and always clears to null rather than restoring an earlier
        /// value, which only works because nesting is refused.
        /// </summary>
        private sealed class RevertOnDispose : IDisposable
        {
            public void Dispose()
            {
                // Changes made inside an awaited async method do not flow back to the caller, so
                // the token should be disposed in the same flow that created it.
                _overrideIdentity.Value = null;
            }
        }
    }
}
