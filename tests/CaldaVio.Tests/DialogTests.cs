using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class DialogTests
{
    [Fact]
    public void ColumnHeadersAreSetFromBothMenus()
    {
        var ui = new Ui()
            .Input("カラム 1 見出し", "Work")
            .Input("カラム見出しを設定", "2").Input("カラム 2 見出し", "Home")
            .Input("カラム見出しを設定", "1").Input("カラム 1 見出し", " ")
            .Input("カラム見出しを設定", "9");
        ui.Run(f =>
        {
            Ui.Context(Ui.Cell(f, 0), "カラム見出しを設定");
            Assert.Equal("1: Work", Ui.Header(f, 0).Text);
            Ui.Menu(f, "編集", "カラム見出しを設定").PerformClick();
            Assert.Equal("2: Home", Ui.Header(f, 1).Text);
            Ui.Menu(f, "編集", "カラム見出しを設定").PerformClick();
            Assert.Equal("1: [未設定]", Ui.Header(f, 0).Text);
            Ui.Menu(f, "編集", "カラム見出しを設定").PerformClick();
        });
        Assert.Equal(new[] { null, "Home", null }, AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns.Take(3).Select(c => c.Header));
    }

    [Fact]
    public void AddedLinksGoToTheEndOfTheColumn()
    {
        static Action<Form> Fill(string label) => d =>
        {
            Ui.Boxes(d)[0].Text = label;
            Ui.Boxes(d)[1].Text = "https://example.com/" + label;
            Ui.Click(d, "OK");
        };
        var ui = new Ui().Input("リンク追加", "2").On("リンク追加", Fill("Menu")).On("リンク追加", Fill("Ctx"));
        AppSettings.SaveBoard(Ui.Board(new string[0], new[] { "Old" }), AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            Ui.Menu(f, "編集", "リンク追加").PerformClick();
            Ui.Context(Ui.Cell(f, 1), "このカラムにリンク追加");
            Assert.Equal(new[] { "Old", "Menu", "Ctx" }, Ui.Links(f, 1).Select(l => l.Text));
        });
        var saved = AppSettings.LoadBoard(AppSettings.DefaultBoardPath).Columns[1].Items;
        Assert.Equal(new[] { "Old", "Menu", "Ctx" }, saved.Select(i => i.Label));
        Assert.Equal("https://example.com/Ctx", saved[2].Url);
    }

    [Fact]
    public void ColumnCountAndWidthTakeOnlyTheirRange()
    {
        var ui = new Ui()
            .Input("カラム数を設定", "3").Input("カラム数を設定", "21").Input("カラム数を設定", "x")
            .Input("カラム幅を設定", "300").Input("カラム幅を設定", "79");
        ui.Run(f =>
        {
            for (var i = 0; i < 3; i++) Ui.Menu(f, "表示", "カラム数を設定").PerformClick();
            Assert.Equal(3, Ui.All<FlowLayoutPanel>(f).Count());
            for (var i = 0; i < 2; i++) Ui.Menu(f, "表示", "カラム幅を設定").PerformClick();
        });
        var board = AppSettings.LoadBoard(AppSettings.DefaultBoardPath);
        Assert.Equal((3, 300), (board.ColumnCount, board.ColumnWidth));
    }

    [Fact]
    public void RecursiveListWritesTheTreeAsHtml()
    {
        var ui = new Ui();
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "a", "b"));
        File.WriteAllText(Path.Combine(root, "a", "b", "deep.txt"), "");
        File.WriteAllText(Path.Combine(root, "a", "mid.txt"), "");
        File.WriteAllText(Path.Combine(root, "x<&>.txt"), "");
        string? result = null;
        ui.On("RecursiveList — ファイルツリー HTML 生成", d =>
        {
            Ui.Boxes(d)[0].Text = root;
            Ui.Click(d, "HTML 生成");
            result = Ui.All<Label>(d).Last().Text;
            Ui.Click(d, "閉じる");
        });
        ui.Run(f => Ui.Menu(f, "ツール", "RecursiveList").PerformClick());
        var html = File.ReadAllText(result!.Substring(result.IndexOf('/')));
        Assert.Contains("<ul>\n<li>a/\n  <ul>\n  <li>b/\n    <ul>\n    <li>deep.txt</li>\n    </ul>\n  </li>\n  <li>mid.txt</li>\n  </ul>\n</li>\n<li>x&lt;&amp;&gt;.txt</li>\n</ul>", html);
    }
}
