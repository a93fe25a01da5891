/*
 * Serializable carrier for a user id, a manager flag and an encrypted reset-token timestamp. All
 * three are set by its only constructor and remain settable afterwards.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class UserPasswordResetCargo
    {
        public UserPasswordResetCargo(string userId, bool isManager, string encryptedResetTokenTimestamp)
        {
            UserId = userId;
            IsManager = isManager;
            EncryptedResetTokenTimestamp = encryptedResetTokenTimestamp;
        }

        public bool IsManager { get; set; }

        public string UserId { get; set; }

        public string EncryptedResetTokenTimestamp { get; set; }
    }
}
