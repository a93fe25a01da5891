/*
 * Describes an API key record that stores only the SHA-256 hash of the key, plus name,
 * description, optional expiry and optional role. CreateNew generates random key bytes, hashes
 * them and returns the Base64 token together with the cargo. The cargo never holds the token, so
 * the returned tuple is the only place it can be read.
 */
using SupportLibrary.Extensions;
using System;

namespace Calmeria.Cargo.ApiKey
{
    public class ApiKeyCargo
    {
        /// <summary>
        /// -1 marks a record without an assigned id; IsNew tests for this value.
        /// </summary>
        public int Id { get; set; } = -1;
        public string Name { get; set; }
        public string Description { get; set; }
        public byte[] Sha256Hash { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int? RoleId { get; set; }
        public bool IsNew => Id == -1;
        public bool IsExpired(DateTime date)
        {
            if (ExpirationDate == null)
            {
                return false;
            }
            // A null expiry never expires. Otherwise the key counts as expired from the expiry
            // moment onward, so a date equal to ExpirationDate is already expired.
            return ExpirationDate.Value <= date;
        }

        public static (string utf8BearerToken, ApiKeyCargo cargo) CreateNew(string name, string description, int? role = null, DateTime? expirationDate = null)
        {
            var bytes = ApiKeyHelper.Create128BitApiKey();
            var hash = ApiKeyHelper.GetSha256HashFromKey(bytes);
            var utfBearerToken = ApiKeyHelper.GetUtfBearerTokenFromKey(bytes);

            var cargo = new ApiKeyCargo() 
            { 
                Name = name,
                Description = description,
                ExpirationDate = expirationDate,
                Sha256Hash = hash,
                RoleId = role
            };
            return (utfBearerToken, cargo);
        }

        public override string ToString()
        {
            // Example: id 5, no description, no expiry, no role gives "Apikey 5: name, Expiration:
            // Never, No role assigned."
            return $"Apikey {Id}: {Name}{(!string.IsNullOrEmpty(Description) ? " - " + Description : "")}, "
                + $"Expiration: {ExpirationDate?.ToWinTidShortDateString() ?? "Never"}"
                + $"{(RoleId.HasValue ? $", Assigned to Role id {RoleId.Value}" : ", No role assigned.")}";
        }
    }
}
