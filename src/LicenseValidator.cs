/*
 * Checks 16-character license keys whose last eight characters must equal the first eight hex
 * digits of a SHA-256 hash of the first eight joined with a fixed salt. Validate first cleans the
 * input with Normalize, then checks its length and character set, and finally compares the key
 * against ComputeChecksum. FormatForDisplay does no checking; it only regroups an already
 * normalized key.
 */
using System.Security.Cryptography;

namespace CaldaVio;

/// <summary>
/// 16 桁ライセンスキーの検証 (CaldaVio 専用)。
/// 構造: 16 文字 (大文字英数)
///   前半 8 文字 = ベース
///   後半 8 文字 = SHA256(ベース + 秘密ソルト) のチェックサム
/// 表示時はハイフン区切り (例: AB12-CD34-EF56-7890) を許容。
/// </summary>
public static class LicenseValidator
{
    private const string SECRET_SALT = "REPLACE_WITH_LICENSE_SALT";

    /// <summary>
    /// 入力キーを検証する。ハイフンや空白を除去して正規化してから判定。
    /// </summary>
    public static bool Validate(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return false;
        string normalized = Normalize(input);
        // Length is checked after normalization, so "AB12-CD34-EF56-7890" (19 characters) reaches
        // this line as 16 and passes.
        if (normalized.Length != 16) return false;

        // 文字種チェック (大文字英数のみ)
        if (!normalized.All(IsValidChar)) return false;

        string basePart  = normalized.Substring(0, 8);
        string givenCheck = normalized.Substring(8, 8);
        string expected  = ComputeChecksum(basePart);
        // Ordinal comparison works because BitConverter.ToString yields uppercase hex and Normalize
        // has already uppercased the given half.
        return string.Equals(givenCheck, expected, StringComparison.Ordinal);
    }

    /// <summary>ハイフン・空白を除去し、大文字に正規化する。</summary>
    public static string Normalize(string input)
    {
        // char.IsLetterOrDigit also keeps non-ASCII letters and full-width digits, so this step
        // alone does not guarantee A-Z/0-9; the IsValidChar pass in Validate rejects them.
        return new string(input.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
    }

    /// <summary>表示用にハイフンで 4-4-4-4 区切りして整形する。</summary>
    public static string FormatForDisplay(string normalized)
    {
        if (normalized.Length != 16) return normalized;
        return $"{normalized.Substring(0, 4)}-{normalized.Substring(4, 4)}-{normalized.Substring(8, 4)}-{normalized.Substring(12, 4)}";
    }

    private static bool IsValidChar(char c)
    {
        // A-Z と 0-9 (大文字のみ)
        return (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
    }

    private static string ComputeChecksum(string basePart)
    {
        using var sha = SHA256.Create();
        byte[] src = System.Text.Encoding.UTF8.GetBytes(basePart + SECRET_SALT);
        byte[] hash = sha.ComputeHash(src);
        string hex = BitConverter.ToString(hash).Replace("-", "");
        // Only 8 of the 64 hex characters are kept, to match the 8-character check half of the
        // key.
        return hex.Substring(0, 8);
    }
}
