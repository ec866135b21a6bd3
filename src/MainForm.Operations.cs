/*
 * Runs board-level commands from the menus and column context menus: colors, column count and
 * width, column headers, adding links, and deleting or copying whole columns. Input comes from
 * SimpleInputDialog, LinkEditDialog or ColorDialog, and invalid or cancelled input returns without
 * any change. Each successful change edits _board, then calls Save followed by RenderBoard.
 * ColumnCount sets how many columns are shown, while the Columns list may hold more.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void ChangeColumnHeaderColor(int columnIndex)
    {
        // Out-of-range indexes are ignored.
        if (columnIndex < 0 || columnIndex >= _board.Columns.Count) return;
        var col = _board.Columns[columnIndex];
        var current = !string.IsNullOrEmpty(col.HeaderColor)
            ? ColorTranslator.FromHtml(col.HeaderColor!)
            : ColorTranslator.FromHtml(_board.DefaultTextColor);
        using var cd = new ColorDialog { Color = current, FullOpen = true };
        if (cd.ShowDialog(this) != DialogResult.OK) return;
        // Stored as an HTML color string so that ColorTranslator.FromHtml can read it back when
        // rendering.
        col.HeaderColor = ColorTranslator.ToHtml(cd.Color);
        Save();
        RenderBoard();
    }

    private void ChangeBackgroundColor()
    {
        using var cd = new ColorDialog { Color = ColorTranslator.FromHtml(_board.BackgroundColor), FullOpen = true };
        if (cd.ShowDialog(this) != DialogResult.OK) return;
        _board.BackgroundColor = ColorTranslator.ToHtml(cd.Color);
        Save();
        RenderBoard();
    }

    private void ChangeColumnCount()
    {
        var input = SimpleInputDialog.Prompt(this, "カラム数を設定", "カラム数を入力してください (1-20):", _board.ColumnCount.ToString());
        if (input is null) return;
        // Non-numeric or out-of-range input is dropped without a message. Lowering the count does
        // not remove columns from the model; hidden columns come back when the count is raised
        // again.
        if (!int.TryParse(input, out var n) || n < 1 || n > 20) return;
        _board.ColumnCount = n;
        Save();
        RenderBoard();
    }

    private void ChangeColumnWidth()
    {
        var input = SimpleInputDialog.Prompt(this, "カラム幅を設定", "カラム幅 (px) を入力してください (80-600):", _board.ColumnWidth.ToString());
        if (input is null) return;
        // Widths outside 80–600 px are ignored. The lower bound keeps the label wrap width of
        // ColumnWidth-12 positive.
        if (!int.TryParse(input, out var px) || px < 80 || px > 600) return;
        _board.ColumnWidth = px;
        Save();
        RenderBoard();
    }

    private void PromptSetColumnHeader()
    {
        var input = SimpleInputDialog.Prompt(this, "カラム見出しを設定", $"対象カラム番号 (1〜{_board.ColumnCount}):", "1");
        if (input is null) return;
        if (!int.TryParse(input, out var n) || n < 1 || n > _board.ColumnCount) return;

        // Indexing by n-1 relies on RenderBoard having padded Columns to at least ColumnCount
        // entries.
        var current = _board.Columns[n - 1].Header ?? "";
        var header = SimpleInputDialog.Prompt(this, $"カラム {n} 見出し", "見出し文字列 (空にすると見出しなし):", current);
        if (header is null) return;
        _board.Columns[n - 1].Header = string.IsNullOrWhiteSpace(header) ? null : header;
        Save();
        RenderBoard();
    }

    private void PromptAddLink()
    {
        var input = SimpleInputDialog.Prompt(this, "リンク追加", $"追加先カラム番号 (1〜{_board.ColumnCount}):", "1");
        if (input is null) return;
        if (!int.TryParse(input, out var n) || n < 1 || n > _board.ColumnCount) return;

        AddLinkToColumn(n - 1);
    }

    private void AddLinkToColumn(int columnIndex)
    {
        // A null item with the last argument true asks the dialog for a new link; null means the
        // user cancelled.
        var newItem = LinkEditDialog.Edit(this, null, _board.DefaultTextColor, true);
        if (newItem is null) return;
        _board.Columns[columnIndex].Items.Add(newItem);
        Save();
        RenderBoard();
    }

    private void DeleteEntireColumn(int columnIndex)
    {
        if (columnIndex < 0 || columnIndex >= _board.Columns.Count) return;
        var col = _board.Columns[columnIndex];

        var name = !string.IsNullOrEmpty(col.Header) ? col.Header : "[未設定]";
        // The warning line is added if any item in the column has credentials.
        var hasCredentialsWarn = col.Items.Any(it => it.HasCredentials)
            ? "\n\n⚠ このカラムには認証情報が含まれています。削除すると復元できません。" : "";

        var confirm = $"カラム {columnIndex + 1}「{name}」を全列削除しますか?\n\n"
            + $"含まれる項目数: {col.Items.Count}" + hasCredentialsWarn + "\n\n"
            + "本当に削除してよろしいですか? (この操作は取り消せません)";

        if (MessageBox.Show(this, confirm, "全列削除",
            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
        {
            return;
        }

        _board.Columns.RemoveAt(columnIndex);
        // ColumnCount is set to the list length, so columns kept beyond the old count become
        // visible. With 7 stored and 5 shown, deleting one shows 6.
        _board.ColumnCount = _board.Columns.Count;
        Save();
        RenderBoard();
    }

    private void InsertColumnCopyAfter(int columnIndex)
    {
        if (columnIndex < 0 || columnIndex >= _board.Columns.Count) return;
        var src = _board.Columns[columnIndex];
        // Each item is rebuilt from its listed properties, so the copy and the original are
        // separate objects. The encrypted strings are copied exactly as stored.
        var newCol = new LinkColumn
        {
            Header = src.Header,
            HeaderColor = src.HeaderColor,
            Items = src.Items.Select(it => new LinkItem
            {
                Label = it.Label,
                Url = it.Url,
                TextColor = it.TextColor,
                Bold = it.Bold,
                Underline = it.Underline,
                ReverseColors = it.ReverseColors,
                UserId = it.UserId,
                EncryptedPassword = it.EncryptedPassword,
                AuthenticatorHint = it.AuthenticatorHint,
                PasswordHint = it.PasswordHint,
                EncryptedNotes = it.EncryptedNotes,
            }).ToList(),
        };
        _board.Columns.Insert(columnIndex + 1, newCol);
        _board.ColumnCount = _board.Columns.Count;
        Save();
        RenderBoard();
    }
}
