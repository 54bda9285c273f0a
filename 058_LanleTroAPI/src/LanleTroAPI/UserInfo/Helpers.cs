/*
 * Turns a user-info DTO into an encrypted string and back. Encryption serializes to compact JSON
 * and then calls Crypto.Encrypt; decryption calls Crypto.Decrypt and then deserializes. Both
 * directions pass the same fixed argument list, which must stay identical for a stored string to
 * be readable. Failures are shown in an exception box instead of being thrown. A failed encryption
 * yields an empty string, which DecryptUserInfo maps to null without showing anything.
 */
namespace ModPlusAPI.UserInfo
{
    using System;
    using ModPlusAPI.Windows;
    using CyraVel.Dto;
    using Newtonsoft.Json;

    internal static class Helpers
    {
        internal static string EncryptUserInfo(UserInfoResponseDto userInfoResponse)
        {
            try
            {
                var info = JsonConvert.SerializeObject(userInfoResponse, Formatting.None);
                return Crypto.Encrypt(info, "<PASS_PHRASE>", "<SALT>", "SHA1", 3, "<INIT_VECTOR>", 256);
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return string.Empty;
            }
        }

        internal static UserInfoResponseDto DecryptUserInfo(string userInfoHash)
        {
            if (string.IsNullOrEmpty(userInfoHash))
                return null;
            try
            {
                var decryptedInfo = Crypto.Decrypt(userInfoHash, "<PASS_PHRASE>", "<SALT>", "SHA1", 3, "<INIT_VECTOR>", 256);
                return JsonConvert.DeserializeObject(decryptedInfo, typeof(UserInfoResponseDto),
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }) as UserInfoResponseDto;
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return null;
            }
        }
    }
}
