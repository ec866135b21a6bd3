/*
 * Saves a two-column board and drives the search box of the running window. "AL" hits Alpha, the
 * header ALgebra and salt, so matching ignores case. The current hit is orange and the other hits
 * are yellow. Enter, Shift+Enter and F3 move between hits and wrap at both ends. Escape and the
 * clear button empty the search.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class SearchTests
{
    [Fact]
    public void SearchMarksHitsAndMovesWithKeys()
    {
        var ui = new Ui();
        var board = Ui.Board(new[] { "Alpha", "Beta" }, new[] { "salt" });
        board.Columns[1].Header = "ALgebra";
        AppSettings.SaveBoard(board, AppSettings.DefaultBoardPath);
        ui.Run(f =>
        {
            var box = Ui.SearchBox(f);
            // Before any search the status label is the first label with empty text.
            var status = Ui.All<Label>(f).First(l => l.Text == "");
            box.Text = "AL";
            Assert.Equal("1 / 3 件", status.Text);
            Assert.Equal(Color.Orange, Ui.Links(f, 0)[0].BackColor);
            Assert.Equal(Color.Yellow, Ui.Header(f, 1).BackColor);
            Assert.Equal(Color.Yellow, Ui.Links(f, 1)[0].BackColor);
            // Hits are counted in column order, with a header before its links.
            Ui.Keys("{ENTER}");
            Assert.Equal("2 / 3 件", status.Text);
            Assert.Equal(Color.Orange, Ui.Header(f, 1).BackColor);
            Ui.Keys("+{ENTER}");
            Assert.Equal("1 / 3 件", status.Text);
            // Going back from the first hit wraps to the last one, 3 / 3.
            Ui.Keys("+{ENTER}");
            Assert.Equal("3 / 3 件", status.Text);
            // F3 from the last hit wraps to the first one.
            Ui.Post(box, Keys.F3);
            Assert.Equal("1 / 3 件", status.Text);
            Ui.Post(box, Keys.Escape);
            Assert.Equal("", box.Text);
            Assert.Equal("", status.Text);

            Assert.False(box.Focused);
            Ui.Keys("^f");
            Assert.True(box.Focused);
            box.Text = "al";
            // Ctrl+S after Enter must leave the position at 2 / 3.
            Ui.Keys("{ENTER}^s");
            Assert.Equal("2 / 3 件", status.Text);
            Ui.All<Button>(f).First(b => b.Text == "✕ クリア").PerformClick();
            Assert.Equal("", box.Text);
        });
    }
}
