/*
 * Runs MainForm through Ui to check the trial countdown, the refusal of a wrong registration key
 * and the forced dialog once the trial has run out. Between runs the tests rewrite the stored
 * license state to move the trial's start date. TrialStarted replaces the state file with one that
 * holds only a start time.
 */
using System.Text.Json;
using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class LicenseTests
{
    /// <summary>
    /// Evaluated on every access rather than stored, so each test reads it only after creating its
    /// own Ui.
    /// </summary>
    private static string StatePath => Path.Combine(AppSettings.DefaultDataDir, "license.json");

    /// <summary>
    /// Writes a whole new state with only the start time set; TrialStarted(3) puts the start three
    /// days before now.
    /// </summary>
    private static void TrialStarted(double daysAgo) =>
        File.WriteAllText(StatePath, JsonSerializer.Serialize(new LicenseState { TrialStartedUtc = DateTime.UtcNow.AddDays(-daysAgo) }));

    [Fact]
    public void TrialCountsDownFromTheFirstStart()
    {
        var ui = new Ui();
        ui.Run(f => Assert.Contains("[トライアル残り 14 日]", f.Text));
        // A second launch moments after the first must keep the same start and still show 14.
        ui.Run(f => Assert.Contains("[トライアル残り 14 日]", f.Text));
        // Moving the start three days back between runs leaves 14 − 3 = 11.
        TrialStarted(3);
        ui.Run(f => Assert.Contains("[トライアル残り 11 日]", f.Text));
    }

    [Fact]
    public void RegistrationRefusesAWrongKey()
    {
        var ui = new Ui();
        string? status = null;
        // The registration dialog's OK opens a message box titled CaldaVio while this action is
        // still running; the queued Button step answers it, and only then does Cancel close the
        // dialog.
        ui.On("ライセンス登録", d =>
        {
            status = string.Join("|", d.Controls.OfType<Label>().Select(l => l.Text));
            Ui.Boxes(d)[0].Text = "AB12-CD34-EF56-7890";
            Ui.Click(d, "OK");
            Ui.Click(d, "キャンセル");
        }).Button("CaldaVio", "OK");
        ui.Run(f =>
        {
            Ui.Menu(f, "ライセンス登録").PerformClick();
            Assert.Contains("[トライアル残り 14 日]", f.Text);
        });
        Assert.StartsWith("トライアル残り 14 日|", status);
        // Single() also requires that exactly one message box was answered.
        Assert.Contains("正しくありません", ui.Messages.Single());
        Assert.False(LicenseState.LoadOrInitialize().IsRegistered);
        // The refused key must not be written to the state file either.
        Assert.DoesNotContain("AB12", File.ReadAllText(StatePath));
    }

    [Fact]
    public void ExpiredTrialForcesTheDialogAndEnds()
    {
        var ui = new Ui();
        // No run has created the data folder yet, and File.WriteAllText fails on a missing
        // directory.
        Directory.CreateDirectory(ui.DataDir);
        // Slightly more than 14 days back puts the trial just past its end.
        TrialStarted(14.01);
        string? status = null;
        var ran = false;
        ui.Button("ライセンス登録のお願い", "OK")
          .On("ライセンス登録", d =>
          {
              status = d.Controls.OfType<Label>().First().Text;
              Ui.Click(d, "キャンセル");
          });
        // The program ends before the script is posted, so ran stays false and the form comes back
        // disposed.
        var form = ui.Run(_ => ran = true);
        Assert.False(ran);
        Assert.True(form.IsDisposed);
        Assert.Equal("トライアル期間は終了しました。", status);
        Assert.Contains("14 日", ui.Messages.Single());
        Assert.DoesNotContain("トライアル残り", form.Text);
    }

    /// <summary>
    /// Each row differs from the four-group upper-case shape used above in one way: empty, one
    /// group short, a non-ASCII letter, or lower case.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("AB12-CD34-EF56")]
    [InlineData("ÄB12-CD34-EF56-7890")]
    [InlineData("ab12-cd34-ef56-7890")]
    public void ValidatorRejectsKeys(string key) => Assert.False(LicenseValidator.Validate(key));
}
