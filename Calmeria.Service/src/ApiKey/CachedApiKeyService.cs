using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using log4net;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Caching;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo.ApiKey;

namespace Calmeria.Service.ApiKey
{
	/// <summary>
	/// Provides API key validation with memory caching support to improve performance.
	/// </summary>
	[Log]
	public class CachedApiKeyService : AbstractService
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CachedApiKeyService));

		// Cache settings
		private readonly TimeSpan _cacheExpiration = TimeSpan.FromMinutes(5);
		private const int MaxCacheEntries = 100;

		// Static caches to share across the application
		private static readonly CacheService<(ApiKeyCargo Key, DateTime Loaded)> ApiKeyCache = new CacheService<(ApiKeyCargo Key, DateTime Loaded)>(MaxCacheEntries);
		private static readonly CacheService<List<string>> RoleCache = new CacheService<List<string>>(MaxCacheEntries);
		private static readonly CacheService<Regex> RegexCache = new CacheService<Regex>(MaxCacheEntries);
		/// <summary>
		/// Shared failure cache; EmptyCache does not clear it, so suppressed failures stay
		/// suppressed until their entries expire.
		/// </summary>
		private static readonly CacheService<(ApiKeyUsageResult Result, ApiKeyCargo Key, string Endpoint)> FailedAttemptCache = new CacheService<(ApiKeyUsageResult Result, ApiKeyCargo Key, string Endpoint)>(MaxCacheEntries);

		// Keep reference to original service for operations we don't need caching for
		private readonly ApiKeyService _apiKeyService = new ApiKeyService();

		/// <summary>
		/// Gets an API key from cache or database
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private (ApiKeyCargo key, bool fromCache) GetApiKeyFromBearerToken(string utf8BearerToken, ITransactionHelper transaction)
		{
			bool fromCache = false;

			// Try to get from cache first. The cache's expiry slides on every read, so a key
			// loaded longer ago than _cacheExpiration is read again from the database.
			var cached = ApiKeyCache.Get(utf8BearerToken);
			var apiKey = cached.Key;

			// Keys not found are never cached, so an unknown token reaches the database on every
			// request.
			if (apiKey != null && DateTime.Now - cached.Loaded < _cacheExpiration)
			{
				fromCache = true;
			}
			else
			{
				// Not in cache, get from database
				var sha256 = ApiKeyHelper.GetSha256HashFromUtf8BearerToken(utf8BearerToken);
				apiKey = _apiKeyService.GetApiKeyBySha256Hash(sha256, transaction);
			}

			// Store in cache if found
			if (apiKey != null && !fromCache)
			{
				// Only a key read from the database is stored, with the time it was read, so a
				// cached key reloads once that is _cacheExpiration ago.
				ApiKeyCache.Set(utf8BearerToken, (apiKey, DateTime.Now), _cacheExpiration);
			}

			return (apiKey, fromCache);
		}

		/// <summary>
		/// Gets role endpoints from cache or database
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<string> GetRoleEndpoints(int roleId, ITransactionHelper transaction)
		{
			// Try to get from cache
			var endpoints = RoleCache.Get(roleId.ToString()) ?? _apiKeyService.ListEndpointsForRole(roleId, transaction);

			if (endpoints != null)
			{
				// The role list is stored again even on a cache hit, renewing its expiry. Regexes
				// are built here because RoleAllowsEndpoint only reads RegexCache and never
				// creates one.
				RoleCache.Set(roleId.ToString(), endpoints, _cacheExpiration);

				// Pre-compile and cache any regex patterns
				foreach (string pattern in endpoints.Where(x => x.Contains("{")))
				{
					var regex = RegexCache.Get(pattern) ?? CreateRegexFromPattern(pattern);
					RegexCache.Set(pattern, regex, _cacheExpiration);
				}
			}

			return endpoints;
		}

		/// <summary>
		/// Validates an API token against an endpoint and HTTP method with caching optimizations
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public (bool success, string reason, ApiKeyCargo key) ValidateTokenForEndpoint(string utf8BearerToken, string endpoint, string method, string ipAddress)
		{
			return ValidateTokenForEndpoint(utf8BearerToken, endpoint, method, ipAddress, null);
		}

		/// <summary>
		/// Validates an API token against an endpoint and HTTP method with caching optimizations
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal (bool success, string reason, ApiKeyCargo key) ValidateTokenForEndpoint(string utf8BearerToken, string endpoint, string method, string ipAddress, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				ApiKeyCargo apiKey;
				bool fromCache;
				try
				{
					(apiKey, fromCache) = GetApiKeyFromBearerToken(utf8BearerToken, t);
				}
				catch (FormatException e)
				{
					Log.Debug("Error retrieving Apikey from bearer token. Probably invalid format.", e);
					LogApiKeyUsage(ApiKeyUsageResult.KeyInvalid, null, endpoint, method, ipAddress, t);
					return (false, "Bearer token is not a valid Base-64 string.", null);
				}

				try
				{
					if (apiKey == null)
					{
						LogApiKeyUsage(ApiKeyUsageResult.KeyInvalid, null, endpoint, method, ipAddress, t);
						return (false, "Invalid key", null);
					}

					// Expiry is checked on every call, so a cached key still stops working once it
					// expires.
					if (apiKey.IsExpired(DateTime.Now))
					{
						LogApiKeyUsage(ApiKeyUsageResult.KeyExpired, apiKey, endpoint, method, ipAddress, t);
						return (false, "Key expired.", null);
					}

					if (!apiKey.RoleId.HasValue)
					{
						LogApiKeyUsage(ApiKeyUsageResult.KeyHasNoAccess, apiKey, endpoint, method, ipAddress, t);
						// Unlike the other failures, this one returns the key alongside the
						// rejection.
						return (false, "Key has no access.", apiKey);
					}

					// Check cached endpoints first
					var endpoints = GetRoleEndpoints(apiKey.RoleId.Value, t);

					// Throws if the role's endpoint list is null; the catch below turns that into
					// a rejection.
					if (!RoleAllowsEndpoint(endpoints, endpoint))
					{
						LogApiKeyUsage(ApiKeyUsageResult.KeyHasNoAccess, apiKey, endpoint, method, ipAddress, t);
						return (false, "Access denied", null);
					}

					// Log successful authentication
					if (!fromCache)
					{
						LogApiKeyUsage(ApiKeyUsageResult.Ok, apiKey, endpoint, method, ipAddress, t);
					}

					return (true, string.Empty, apiKey);
				}
				catch (Exception e)
				{
					Log.TraceCatch($"Error validating API token. Request rejected. endpoint: {endpoint}", e);

					return (false, "Error validating token", apiKey);
				}
			});
		}

		/// <summary>
		/// Log key usage if not a repeat failed request.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void LogApiKeyUsage(ApiKeyUsageResult result, ApiKeyCargo key, string endpoint, string method, string ipAddress, ITransactionHelper transaction)
		{
			// Caps the stored address at MaxCacheEntries characters.
			var cutIpAddress = ipAddress.Truncate(MaxCacheEntries);
			// Successful uses bypass the failure cache; the caller logs them only when the key
			// came from the database, so a cached key logs success about once per five minutes.
			if (result == ApiKeyUsageResult.Ok)
			{
				_apiKeyService.AddApiKeyLogEntry(ApiKeyLogCargo.CreateNew(DateTime.Now, key.Id, result, cutIpAddress, method, endpoint), transaction);
				return;
			}

			// The key id is "NULL" when no key was found, so all unknown or malformed tokens for
			// one endpoint with the same result share a single cache entry.
			var cacheKey = result.ToString() + (key?.Id.ToString() ?? "NULL") + endpoint;
			var cachedResult = FailedAttemptCache.Get(cacheKey);

			// A tuple absent from the cache comes back as its default, so all three fields are
			// empty; that is how a first failure is told apart from a repeat. Only the first
			// failure per result, key id and endpoint is logged until the entry expires.
			if (cachedResult.Result == 0 && cachedResult.Key == null && cachedResult.Endpoint == null)
			{
				FailedAttemptCache.Set(cacheKey, (result, key, endpoint), _cacheExpiration);
				_apiKeyService.AddApiKeyLogEntry(ApiKeyLogCargo.CreateNew(DateTime.Now, key?.Id, result, cutIpAddress, method, endpoint), transaction);
				return;
			}

			return;
		}

		/// <summary>
		/// Clear all caches.
		/// </summary>
		/// <remarks>
		/// Should not be public in classes with Rest-API but this is meant to be used as a background service like a timer
		/// rather than something that we want to expose to the world.
		/// 
		/// This method should be called whenever API keys are modified, created or deleted.
		/// </remarks>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void EmptyCache()
		{
			ApiKeyCache.EmptyCache();
			RoleCache.EmptyCache();
			RegexCache.EmptyCache();
		}

		/// <summary>
		/// Check if a role has access to an endpoint
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool RoleAllowsEndpoint(List<string> endpoints, string endpoint)
		{
			if (endpoints.Count == 0)
			{
				return false; // Quick exit for empty role
			}

			// Direct match is fastest
			if (endpoints.Contains(endpoint))
			{
				return true;
			}

			// Check pattern matches
			foreach (string pattern in endpoints.Where(x => x.ContainsPattern()))
			{
				var regex = RegexCache.Get(pattern);
				if (regex.IsMatch(endpoint))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Create a compiled, thread-safe Regex from an endpoint pattern
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Regex CreateRegexFromPattern(string endpointPattern)
		{
			// Convert path parameters to regex
			// {id} -> [^/]+ (matches anything except /)
			string regexPattern = "^" + Regex.Replace(endpointPattern, @"{\w+}", "[^/]+") + "$";
			return new Regex(regexPattern, RegexOptions.Compiled | RegexOptions.CultureInvariant);
		}
	}

	internal static class PatternExtension
	{ 
		internal static bool ContainsPattern(this string self)
		{
			return self.Contains("{");
		}
	}
}
