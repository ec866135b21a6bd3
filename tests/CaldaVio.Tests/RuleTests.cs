/*
 * Checks settings rules that need no running window: the recent-files list, the fallback start
 * board and the vault's empty-to-null mapping.
 */
using Xunit;

namespace CaldaVio.Tests;

public class RuleTests
{
    [Fact]
    public void RecentListPutsNewestFirstWithoutDuplicatesAndStaysBounded()
    {
        var settings = new AppSettings();
        for (var i = 0; i < 25; i++) settings.AddToRecent($"/boards/{i}.kdlink");
        // Re-adding entry 23 with different case moves it to the front instead of adding a
        // duplicate. Of the 25 entries only the newest 20 remain.
        settings.AddToRecent("/BOARDS/23.KDLINK");
        Assert.Equal(20, settings.RecentFiles.Count);
        Assert.Equal(new[] { "/BOARDS/23.KDLINK", "/boards/24.kdlink", "/boards/22.kdlink" }, settings.RecentFiles.Take(3));
    }

    [Fact]
    public void StartFallsBackToTheDefaultBoardWhenTheLastOneIsGone()
    {
        var ui = new Ui();
        // The Ui is created only for its fresh data folder, so gone.kdlink never exists.
        var settings = new AppSettings { LastOpenedFilePath = Path.Combine(ui.DataDir, "gone.kdlink") };
        Assert.Equal(AppSettings.DefaultBoardPath, settings.ResolveInitialBoardPath());
    }

    [Fact]
    public void VaultMapsEmptyToNull()
    {
        Assert.Null(PasswordVault.Encrypt(""));
        Assert.Null(PasswordVault.Decrypt(null));
    }
}
