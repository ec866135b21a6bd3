/*
 * Board data model round-tripped through System.Text.Json: LinkBoard holds display settings and an
 * ordered list of LinkColumn, each holding ordered LinkItem entries. Password and Notes are
 * JsonIgnore views that go through PasswordVault, so only the Encrypted* properties are written.
 * HasCredentials is excluded, but IsClickable and IsDisabledWithPrefix carry no JsonIgnore, so
 * they are written too; having no setter, they are not read back.
 */
using System.Text.Json.Serialization;

namespace CaldaVio;

/// <summary>
/// 見出し付き列 + リンクの一覧盤。
/// </summary>
public sealed class LinkBoard
{
    /// <summary>背景色(#RRGGBB)。</summary>
    public string BackgroundColor { get; set; } = "#4682B4";

    /// <summary>文字色の既定値(#RRGGBB)。各リンクで色指定がなければこの色を使う。</summary>
    public string DefaultTextColor { get; set; } = "#FFFFFF";

    /// <summary>行区切り線を表示するか。</summary>
    public bool ShowGridLines { get; set; }

    /// <summary>列数。</summary>
    public int ColumnCount { get; set; } = 8;

    /// <summary>列幅(px)。</summary>
    public int ColumnWidth { get; set; } = 180;

    /// <summary>各列の定義(位置 = 列番号)。</summary>
    public List<LinkColumn> Columns { get; set; } = new();
}

/// <summary>
/// Header and HeaderColor may both be null; Items starts as an empty list rather than null, so
/// callers can add to it directly.
/// </summary>
public sealed class LinkColumn
{
    /// <summary>列見出し(任意)。</summary>
    public string? Header { get; set; }

    /// <summary>見出しの文字色(#RRGGBB、任意)。</summary>
    public string? HeaderColor { get; set; }

    /// <summary>列内の明細(上から順)。</summary>
    public List<LinkItem> Items { get; set; } = new();
}

/// <summary>
/// One link entry; Label defaults to an empty string, every other string is nullable, and null
/// means not set.
/// </summary>
public sealed class LinkItem
{
    /// <summary>表示文字列。</summary>
    public string Label { get; set; } = "";

    /// <summary>
    /// URL。空 = 廃止、先頭 "-" = 一時無効化 (URL は保存、クリック不可)。
    /// </summary>
    public string? Url { get; set; }

    /// <summary>文字色(#RRGGBB)。null = 既定色。</summary>
    public string? TextColor { get; set; }

    /// <summary>太字。</summary>
    public bool Bold { get; set; }

    /// <summary>下線 / 強調マーカー。</summary>
    public bool Underline { get; set; }

    /// <summary>リバース色。</summary>
    public bool ReverseColors { get; set; }

    /// <summary>ユーザー ID。空 = なし。</summary>
    public string? UserId { get; set; }

    /// <summary>
    /// パスワード。.NET DPAPI (PasswordVault) で暗号化した EncryptedPassword として保存する。
    /// </summary>
    [JsonIgnore]
    public string? Password
    {
        // No field holds the plaintext: every read decrypts EncryptedPassword again and every
        // write replaces it, and assigning null passes null straight to PasswordVault.Encrypt.
        get => PasswordVault.Decrypt(EncryptedPassword);
        set => EncryptedPassword = PasswordVault.Encrypt(value);
    }

    /// <summary>暗号化済みのパスワード。Password プロパティ経由で暗号化・復号する。</summary>
    public string? EncryptedPassword { get; set; }

    /// <summary>
    /// Authenticator / 多要素認証アプリのヒント。
    /// 例: "MS Authenticator" / "Google Authenticator" / "Authy" / "SMS" / "メールリンク"。
    /// null/空 = 多要素なし。
    /// </summary>
    public string? AuthenticatorHint { get; set; }

    /// <summary>パスワードのヒント(任意)。暗号化なしで保存する。</summary>
    public string? PasswordHint { get; set; }

    /// <summary>
    /// 機密ノート(複数行、任意)。
    /// DPAPI で暗号化して保存する。
    /// </summary>
    [JsonIgnore]
    public string? Notes
    {
        // Same pattern as Password, backed by EncryptedNotes; each access calls PasswordVault
        // again.
        get => PasswordVault.Decrypt(EncryptedNotes);
        set => EncryptedNotes = PasswordVault.Encrypt(value);
    }

    /// <summary>暗号化済みの機密ノート。Notes プロパティ経由で暗号化・復号する。</summary>
    public string? EncryptedNotes { get; set; }

    /// <summary>認証情報を何か含むか。</summary>
    [JsonIgnore]
    public bool HasCredentials =>
        !string.IsNullOrEmpty(UserId) ||
        !string.IsNullOrEmpty(EncryptedPassword) ||
        !string.IsNullOrEmpty(AuthenticatorHint) ||
        !string.IsNullOrEmpty(PasswordHint) ||
        !string.IsNullOrEmpty(EncryptedNotes);

    /// <summary>クリック可能か(Url 空 / 先頭 "-" でない)。</summary>
    public bool IsClickable
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Url)) return false;
            // The same trimmed dash test drives IsDisabledWithPrefix, so a whitespace-only Url is
            // neither clickable nor disabled.
            if (Url.TrimStart().StartsWith("-")) return false;
            return true;
        }
    }

    /// <summary>一時無効化中か(先頭 "-" = URL あり / クリック不可)。</summary>
    public bool IsDisabledWithPrefix => !string.IsNullOrWhiteSpace(Url) && Url.TrimStart().StartsWith("-");
}
