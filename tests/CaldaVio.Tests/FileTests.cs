using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class FileTests
{
    [Fact]
    public void StartShowsTheBoardAndTitle()
    {
        var ui = new Ui();
        AppSettings.SaveBoard(Ui.Board(new[] { "Alpha" }, new[] { "Beta", "Gamma" }), AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            Assert.Equal(8, Ui.All<FlowLayoutPanel>(f).Count());
            Assert.Equal("Alpha", Ui.Links(f, 0).Single().Text);
            Assert.Equal(new[] { "Beta", "Gamma" }, Ui.Links(f, 1).Select(l => l.Text));
            Assert.StartsWith($"links.kdlink  (既定) — CaldaVio {MainForm.Version}  [トライアル残り 14 日]", f.Text);
        });
    }

    [Fact]
    public void NewCreatesATimestampedBoard()
    {
        var ui = new Ui().Button("新規リンク集", "OK");
        ui.Run(f =>
        {
            Ui.Menu(f, "ファイル", "新規").PerformClick();
            var created = Directory.GetFiles(ui.DataDir, "links_*.kdlink").Single();
            Assert.StartsWith(Path.GetFileName(created) + " — CaldaVio", f.Text);
        });
    }

    [Fact]
    public void OpenSaveAndSaveAs()
    {
        var other = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".kdlink");
        var copy = Path.ChangeExtension(other, ".copy.kdlink");
        var ui = new Ui();
        AppSettings.SaveBoard(Ui.Board(new[] { "Other" }), other);
        ui.On("CaldaVio リンク集を開く", d => Ui.OpenFile(d, other))
          .On("名前を付けて保存", d => Ui.OpenFile(d, copy));
        ui.Run(f =>
        {
            Ui.Menu(f, "ファイル", "リンク集を開く").PerformClick();
            Assert.Equal("Other", Ui.Links(f, 0).Single().Text);
            Assert.StartsWith(Path.GetFileName(other), f.Text);

            Ui.Menu(f, "ファイル", "リンク集を保存").PerformClick();
            Assert.EndsWith("[保存しました]", f.Text);
            Assert.Equal(8, AppSettings.LoadBoard(other).Columns.Count);

            Ui.Menu(f, "ファイル", "名前を付けて保存").PerformClick();
            Assert.StartsWith(Path.GetFileName(copy), f.Text);
            Assert.Equal("Other", AppSettings.LoadBoard(copy).Columns[0].Items.Single().Label);
        });
    }

    [Fact]
    public void RecentFilesOpenDropMissingAndClear()
    {
        var ui = new Ui();
        var a = Path.Combine(ui.DataDir, "a.kdlink");
        var b = Path.Combine(ui.DataDir, "b.kdlink");
        AppSettings.SaveBoard(Ui.Board(new[] { "InA" }), a);
        AppSettings.SaveBoard(Ui.Board(), b);
        ui.On("CaldaVio リンク集を開く", d => Ui.OpenFile(d, a))
          .On("CaldaVio リンク集を開く", d => Ui.OpenFile(d, b))
          .Button("CaldaVio", "OK");
        ui.Run(f =>
        {
            Ui.Menu(f, "ファイル", "リンク集を開く").PerformClick();
            Ui.Menu(f, "ファイル", "リンク集を開く").PerformClick();
            var file = Ui.Menu(f, "ファイル");
            Ui.Open(file);
            var recent = Ui.Menu(f, "ファイル", "最近使ったリンク集");
            Assert.Equal(new[] { "&1. b.kdlink", "&2. a.kdlink", "&3. links.kdlink" },
                recent.DropDownItems.OfType<ToolStripMenuItem>().Take(3).Select(i => i.Text));
            recent.DropDownItems[1].PerformClick();
            Assert.Equal("InA", Ui.Links(f, 0).Single().Text);

            File.Delete(b);
            Ui.Open(file);
            recent.DropDownItems[1].PerformClick();
            Assert.Contains(b, ui.Messages.Single());
            Ui.Open(file);
            Assert.Equal(new[] { "&1. a.kdlink", "&2. links.kdlink" },
                recent.DropDownItems.OfType<ToolStripMenuItem>().Take(2).Select(i => i.Text));

            recent.DropDownItems.OfType<ToolStripMenuItem>().Last().PerformClick();
            Ui.Open(file);
            Assert.Equal("&1. a.kdlink", recent.DropDownItems[0].Text);
            Assert.Equal(3, recent.DropDownItems.Count);
        });
    }

    [Fact]
    public void PanelsCycleThroughTheFolderByName()
    {
        var ui = new Ui();
        AppSettings.SaveBoard(Ui.Board(), Path.Combine(ui.DataDir, "a.kdlink"));
        AppSettings.SaveBoard(Ui.Board(), Path.Combine(ui.DataDir, "b.kdlink"));
        AppSettings.SaveBoard(Ui.Board(), AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            Ui.Menu(f, "ファイル", "次のパネル").PerformClick();
            Assert.StartsWith("a.kdlink", f.Text);
            Ui.All<Button>(f).First(b => b.Text == "▶▶ 次へ").PerformClick();
            Assert.StartsWith("b.kdlink", f.Text);
            Ui.Menu(f, "ファイル", "前のパネル").PerformClick();
            Assert.StartsWith("a.kdlink", f.Text);
            Ui.All<Button>(f).First(b => b.Text == "◀◀ 前へ").PerformClick();
            Assert.StartsWith("links.kdlink", f.Text);
        });
    }

    [Fact]
    public void SavingOverAnExternalChangeAsksFirst()
    {
        var ui = new Ui();
        var path = AppSettings.DefaultBoardPath;
        AppSettings.SaveBoard(Ui.Board(new[] { "Mine" }), path);
        ui.Button("ファイル変更検出", "No").Button("ファイル変更検出", "Yes");
        ui.Run(f =>
        {
            AppSettings.SaveBoard(Ui.Board(new[] { "Theirs" }), path);
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddMinutes(1));
            var theirs = File.ReadAllText(path);

            Ui.Menu(f, "ファイル", "リンク集を保存").PerformClick();
            Assert.Contains("カラム 1: Theirs", ui.Messages[0]);
            Assert.Equal(theirs, File.ReadAllText(path));

            Ui.Menu(f, "ファイル", "リンク集を保存").PerformClick();
            Assert.Equal("Mine", AppSettings.LoadBoard(path).Columns[0].Items.Single().Label);
        });
    }

    [Fact]
    public void ClosingKeepsLayoutAndCurrentFile()
    {
        var ui = new Ui();
        var other = Path.Combine(ui.DataDir, "other.kdlink");
        AppSettings.SaveBoard(Ui.Board(), other);
        ui.On("CaldaVio リンク集を開く", d => Ui.OpenFile(d, other));
        ui.Run(f =>
        {
            Ui.Menu(f, "ファイル", "リンク集を開く").PerformClick();
            f.SetBounds(30, 40, 900, 600);
        });
        ui.Run(f =>
        {
            Assert.Equal(new System.Drawing.Rectangle(30, 40, 900, 600), f.Bounds);
            Assert.StartsWith("other.kdlink", f.Text);
        });
        // Xvfb has no window manager to maximize a window, so the saved flag is set here.
        var settings = AppSettings.Load();
        settings.WindowMaximized = true;
        settings.Save();
        using var restored = new MainForm();
        Assert.Equal(FormWindowState.Maximized, restored.WindowState);
    }

    [Fact]
    public void OpenFolderReachesExplorerWithTheCurrentFile()
    {
        var ui = new Ui();
        var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        var stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("EXPLORER_LOG", log);
        AppSettings.SaveBoard(Ui.Board(), AppSettings.DefaultBoardPath);
        ui.Run(f => Ui.Menu(f, "ファイル", "保存先フォルダを開く").PerformClick());
        for (var i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(50);
        Assert.Equal($"/select,{AppSettings.DefaultBoardPath}", File.ReadAllText(log).Trim());
    }
}
