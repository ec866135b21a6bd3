/*
 * Trial and licence state, kept as license.json beside the settings. The 14-day trial starts at
 * the first start; a stored key counts only while LicenseValidator accepts it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CaldaVio;

public sealed class LicenseState
{
    public const int TrialDays = 14;

    public DateTime TrialStartedUtc { get; set; }
    public string? LicenseKey { get; set; }

    private static string StatePath => Path.Combine(AppSettings.DefaultDataDir, "license.json");

    [JsonIgnore]
    public bool IsRegistered => LicenseKey is not null && LicenseValidator.Validate(LicenseKey);

    [JsonIgnore]
    public bool IsTrialExpired => DateTime.UtcNow >= TrialEndsUtc;

    [JsonIgnore]
    public int TrialDaysRemaining => Math.Max(0, (int)Math.Ceiling((TrialEndsUtc - DateTime.UtcNow).TotalDays));

    private DateTime TrialEndsUtc => TrialStartedUtc.AddDays(TrialDays);

    /// <summary>保存済みの状態を読む。初回起動ならトライアル開始日時を記録する。</summary>
    public static LicenseState LoadOrInitialize()
    {
        if (File.Exists(StatePath))
        {
            var loaded = JsonSerializer.Deserialize<LicenseState>(File.ReadAllText(StatePath));
            if (loaded is not null) return loaded;
        }
        var state = new LicenseState { TrialStartedUtc = DateTime.UtcNow };
        state.Save();
        return state;
    }

    /// <summary>キーが有効なら正規化して保存し true を返す。無効なら何もしない。</summary>
    public bool Register(string key)
    {
        if (!LicenseValidator.Validate(key)) return false;
        LicenseKey = LicenseValidator.Normalize(key);
        Save();
        return true;
    }

    private void Save()
    {
        Directory.CreateDirectory(AppSettings.DefaultDataDir);
        File.WriteAllText(StatePath, JsonSerializer.Serialize(this));
    }
}
