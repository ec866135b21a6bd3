using System.Windows.Forms;
using Xunit;

namespace CaldaVio.Tests;

public class CredentialTests
{
    [Fact]
    public void EditStoresCredentialsEncryptedAndShowsThemAgain()
    {
        var ui = new Ui();
        var path = AppSettings.DefaultBoardPath;
        AppSettings.SaveBoard(Ui.Board(new[] { "Bank" }), path);
        string[]? shown = null;
        ui.On("リンク編集", d =>
        {
            var boxes = Ui.Boxes(d); // label, URL, user ID, password, hint, notes
            boxes[2].Text = "me";
            boxes[3].Text = "s3cret!";
            boxes[4].Text = "usual";
            boxes[5].Text = "code-1\r\ncode-2";
            d.Controls.OfType<ComboBox>().Single().Text = "Authy";
            Ui.Click(d, "OK");
        }).On("リンク編集", d =>
        {
            shown = Ui.Boxes(d).Select(b => b.Text).Append(d.Controls.OfType<ComboBox>().Single().Text).ToArray();
            Ui.Click(d, "キャンセル");
        });
        ui.Run(f =>
        {
            Ui.Context(Ui.Links(f, 0)[0], "編集");
            Ui.Context(Ui.Links(f, 0)[0], "編集");
        });
        var json = File.ReadAllText(path);
        Assert.DoesNotContain("s3cret!", json);
        Assert.DoesNotContain("code-1", json);
        var item = AppSettings.LoadBoard(path).Columns[0].Items[0];
        Assert.False(string.IsNullOrEmpty(item.EncryptedPassword) || string.IsNullOrEmpty(item.EncryptedNotes));
        Assert.Equal(new[] { "Bank", "https://example.com/Bank", "me", "s3cret!", "usual", "code-1\r\ncode-2", "Authy" }, shown);
    }

    [Fact]
    public void LinkMenuCopiesCredentials()
    {
        var ui = new Ui();
        var board = Ui.Board(new[] { "Bank" });
        var item = board.Columns[0].Items[0];
        item.UserId = "me";
        item.Password = "pw";
        item.Notes = "n1\nn2";
        item.AuthenticatorHint = "Authy";
        AppSettings.SaveBoard(board, AppSettings.DefaultBoardPath);
        ui.Button("Authenticator 確認", "OK");
        ui.Run(f =>
        {
            var link = Ui.Links(f, 0)[0];
            Ui.Context(link, "ID をコピー");
            Assert.Equal("me", Clipboard.GetText());
            Ui.Context(link, "パスワードをコピー");
            Assert.Equal("pw", Clipboard.GetText());
            Assert.EndsWith("[パスワード をコピーしました]", f.Text);
            Ui.Context(link, "機密ノートをコピー");
            Assert.Equal("n1\nn2", Clipboard.GetText());
            Ui.Context(link, "Authenticator: Authy");
        });
        Assert.Contains("Authy", ui.Messages.Single());
    }

    [Fact]
    public void WarnsAboutPasswordsEncryptedElsewhere()
    {
        const string warning = "パスワード復号不可 (別環境で暗号化)";
        var ui = new Ui();
        var board = Ui.Board(new[] { "Foreign", "Plain" });
        board.Columns[0].Items[0].EncryptedPassword = Convert.ToBase64String(new byte[64]);
        board.Columns[0].Items[0].PasswordHint = "usual four";
        var other = Path.Combine(ui.DataDir, "other.kdlink");
        AppSettings.SaveBoard(board, AppSettings.DefaultBoardPath);
        AppSettings.SaveBoard(board, other);
        ui.Button(warning, "OK").On("CaldaVio リンク集を開く", d => Ui.OpenFile(d, other)).Button(warning, "OK");
        ui.Run(f => Ui.Menu(f, "ファイル", "リンク集を開く").PerformClick());
        Assert.Equal(2, ui.Messages.Count);
        Assert.All(ui.Messages, m => Assert.Contains("1 件\n  ・ Foreign  (ヒント: usual four)\n\n", m));
    }
}
