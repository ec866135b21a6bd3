using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class EditTests
{
    private static List<string> Saved(int column = 0) =>
        AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns[column].Items.Select(i => i.Label).ToList();

    [Fact]
    public void LinkMenuDisablesInsertsMovesAndDeletes()
    {
        var ui = new Ui().Button("リンク削除", "No").Button("リンク削除", "Yes");
        AppSettings.SaveBoard(Ui.Board(new[] { "A", "B", "C" }), AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            Label Link(int i) => Ui.Links(f, 0)[i];
            var (first, menu) = (Link(0), Link(0).ContextMenuStrip!);
            Ui.Context(first, "一時無効化");
            Assert.True(first.IsDisposed && menu.IsDisposed, "a re-render disposes the old labels and menus");
            Assert.Equal("-https://example.com/A", AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns[0].Items[0].Url);
            Assert.Equal(Cursors.Default, Link(0).Cursor);
            Ui.Context(Link(0), "再有効化");
            Assert.Equal("https://example.com/A", AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns[0].Items[0].Url);
            Ui.Context(Link(1), "割り込み挿入");
            Assert.Equal(new[] { "A", "予約", "B", "C" }, Saved());
            Ui.Context(Link(3), "⇈ 先頭へ");
            Ui.Context(Link(0), "↓ 下へ");
            Assert.Equal(new[] { "A", "C", "予約", "B" }, Saved());
            Ui.Context(Link(0), "⇊ 末尾へ");
            Ui.Context(Link(3), "↑ 上へ");
            Assert.Equal(new[] { "C", "予約", "A", "B" }, Saved());
            Ui.Context(Link(1), "完全削除");
            Assert.Equal(4, Saved().Count);
            Ui.Context(Link(1), "完全削除");
            Assert.Equal(new[] { "C", "A", "B" }, Saved());
            Assert.Equal(new[] { "C", "A", "B" }, Ui.Links(f, 0).Select(l => l.Text));
        });
    }

    [Fact]
    public void EditChangesTheLinkAndCancelKeepsIt()
    {
        var ui = new Ui();
        AppSettings.SaveBoard(Ui.Board(new[] { "Old" }), AppSettings.DefaultBoardPath);
        ui.On("リンク編集", d =>
        {
            Ui.Boxes(d)[0].Text = "New";
            Ui.Boxes(d)[1].Text = " https://new.example ";
            foreach (var box in d.Controls.OfType<CheckBox>()) box.Checked = true;
            Ui.Click(d, "色を選択...");
            Ui.Click(d, "OK");
        }).On("Color", d => Ui.PickColor(d, "#102030"))
          .On("リンク編集", d =>
        {
            Ui.Boxes(d)[0].Text = "Cancelled";
            Ui.Click(d, "キャンセル");
        }).On("リンク編集", d =>
        {
            Ui.Boxes(d)[0].Text = "";
            Ui.Click(d, "OK");
        });
        ui.Run(f =>
        {
            Ui.Context(Ui.Links(f, 0)[0], "編集");
            var item = AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns[0].Items[0];
            Assert.Equal(("New", "https://new.example", "#102030", true, true, true),
                (item.Label, item.Url, item.TextColor, item.Bold, item.Underline, item.ReverseColors));
            Ui.Context(Ui.Links(f, 0)[0], "編集");
            Assert.Equal("New", Saved().Single());
            Ui.Context(Ui.Links(f, 0)[0], "編集");
            Assert.Equal("[無題リンク]", Ui.Links(f, 0)[0].Text);
        });
    }

    [Fact]
    public void ColumnMenuColoursCopiesAndDeletes()
    {
        var ui = new Ui().On("Color", d => Ui.PickColor(d, "#FF8000"))
            .Button("全列削除", "No").Button("全列削除", "Yes");
        var board = Ui.Board(new[] { "Bank" }, new[] { "Next" });
        board.Columns[0].Header = "Money";
        board.Columns[0].Items[0].UserId = "me";
        AppSettings.SaveBoard(board, AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            Ui.Context(Ui.Cell(f, 0), "カラム見出し色を変更");
            Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), Ui.Header(f, 0).ForeColor.ToArgb());
            Ui.Context(Ui.Cell(f, 0), "全列コピー挿入");
            Assert.Equal(new[] { "Bank", "Bank", "Next" }, AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns.Take(3).Select(c => c.Items[0].Label));
            Assert.Equal("2: Money", Ui.Header(f, 1).Text);
            Ui.Context(Ui.Cell(f, 1), "全列削除");
            Assert.Equal(9, AppSettings.LoadBoard(AppSettings.DefaultBoardPath).ColumnCount);
            Ui.Context(Ui.Cell(f, 1), "全列削除");
        });
        var saved = AppSettings.LoadBoard(AppSettings.DefaultBoardPath);
        Assert.Equal((8, "Next"), (saved.ColumnCount, saved.Columns[1].Items[0].Label));
        Assert.Equal("#FF8000", saved.Columns[0].HeaderColor);
        Assert.All(ui.Messages, m => Assert.Contains("⚠ このカラムには認証情報が含まれています", m));
    }

    [Fact]
    public void BackgroundAndGridLinesAreSaved()
    {
        var ui = new Ui().On("Color", d => Ui.PickColor(d, "#203040"));
        ui.Run(f =>
        {
            Ui.Menu(f, "表示", "背景色を変更").PerformClick();
            Ui.Menu(f, "表示", "カラム間の区切り線を表示").PerformClick();
            Assert.Equal(TableLayoutPanelCellBorderStyle.Single, Ui.All<TableLayoutPanel>(f).Single().CellBorderStyle);
        });
        var board = AppSettings.LoadBoard(AppSettings.DefaultBoardPath);
        Assert.Equal(("#203040", true), (board.BackgroundColor, board.ShowGridLines));
    }

    [Fact]
    public void AboutShowsTheVersionAndExitSaves()
    {
        var ui = new Ui().Button("バージョン情報", "OK");
        ui.Run(f =>
        {
            Ui.Menu(f, "ヘルプ", "バージョン情報").PerformClick();
            Ui.Menu(f, "ファイル", "終了").PerformClick();
            Assert.False(f.Visible);
        });
        Assert.Contains("CaldaVio " + MainForm.Version, ui.Messages.Single());
        Assert.Equal(AppSettings.DefaultBoardPath, AppSettings.Load().LastOpenedFilePath);
        Assert.True(File.Exists(AppSettings.DefaultBoardPath));
    }
}
