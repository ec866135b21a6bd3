/*
 * Encrypts passwords and secret notes with DPAPI for the current user and stores them as Base64
 * text. Data that this user cannot decrypt (made by another account or PC) decrypts to null.
 */
using System.Security.Cryptography;
using System.Text;

namespace CaldaVio;

public static class PasswordVault
{
    public static string? Encrypt(string? plain)
    {
        if (string.IsNullOrEmpty(plain)) return null;
        var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
        return Convert.ToBase64String(data);
    }

    public static string? Decrypt(string? encrypted)
    {
        if (string.IsNullOrEmpty(encrypted)) return null;
        try
        {
            var data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return null;
        }
    }
}
