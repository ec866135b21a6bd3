/*
 * Builds the link board as a grid of WinForms controls from the in-memory model and attaches a
 * context menu to each column header and link. RenderBoard discards every control from the
 * previous render and rebuilds the whole grid, with one top-to-bottom cell per displayed column
 * and one label per item from BuildLinkLabel. Search highlighting is read from the shared
 * _searchHits list and _searchCurrentIdx while the controls are built, so both must be up to date
 * before a render. Menu handlers capture a column index or model objects and call the editing
 * methods, which save and then call RenderBoard again. OpenUrl and CopyToClipboard are the two
 * actions that reach outside the app, through the shell and the clipboard.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void RenderBoard()
    {
        // The controls are copied to an array first because Clear empties the collection, and the
        // array is still needed to dispose them afterwards.
        var oldControls = _boardPanel.Controls.Cast<Control>().ToArray();
        _boardPanel.Controls.Clear();
        foreach (var old in oldControls) DisposeBoardControl(old);
        // The effective color is the board's own color, or a fixed gray in a secondary instance,
        // so every render repaints in the right mode.
        _boardPanel.BackColor = EffectiveBackgroundColor;

        // カラム数を保証
        while (_board.Columns.Count < _board.ColumnCount)
        {
            // Pads the model so that Columns[0..ColumnCount-1] exist before indexing. Surplus
            // columns are never trimmed, so with 7 stored and ColumnCount 5, only the first 5 are
            // shown and the other 2 are kept.
            _board.Columns.Add(new LinkColumn());
        }

        var layout = new TableLayoutPanel
        {
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = _board.ColumnCount,
            Padding = new Padding(8),
            BackColor = EffectiveBackgroundColor,
            Location = new Point(0, 0),
            // 区切り線 ON ならスプレッドシート風の見易い格子。OFF ならシームレス一面。
            CellBorderStyle = _board.ShowGridLines
                ? TableLayoutPanelCellBorderStyle.Single
                : TableLayoutPanelCellBorderStyle.None,
        };

        // Every column gets the same fixed pixel width, so changing ColumnWidth resizes all
        // columns together.
        for (var i = 0; i < _board.ColumnCount; i++)
        {
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, _board.ColumnWidth));
        }

        for (var columnIndex = 0; columnIndex < _board.ColumnCount; columnIndex++)
        {
            // A per-iteration copy is needed because a C# for-loop variable is shared by all
            // iterations; lambdas that captured columnIndex would all see the final value.
            var cellIdx = columnIndex;
            var cell = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = EffectiveBackgroundColor,
                Padding = new Padding(4),
            };

            var contextMenu = new ContextMenuStrip();
            var addLinkItem = new ToolStripMenuItem($"このカラムにリンク追加 (カラム {cellIdx + 1})");
            addLinkItem.Click += (_, _) => AddLinkToColumn(cellIdx);
            contextMenu.Items.Add(addLinkItem);

            var setHeaderItem = new ToolStripMenuItem($"カラム見出しを設定 (カラム {cellIdx + 1})");
            setHeaderItem.Click += (_, _) =>
            {
                // Reads the column at click time through the captured index, so the header shown
                // in the prompt is the current one.
                var current = _board.Columns[cellIdx].Header ?? "";
                var input = SimpleInputDialog.Prompt(this, $"カラム {cellIdx + 1} 見出し", "見出し文字列 (空にすると見出しなし):", current);
                if (input is null) return;
                // Blank or whitespace input is stored as null, which the render treats as no
                // header and shows in gray italics.
                _board.Columns[cellIdx].Header = string.IsNullOrWhiteSpace(input) ? null : input;
                Save();
                RenderBoard();
            };
            contextMenu.Items.Add(setHeaderItem);

            var setHeaderColorItem = new ToolStripMenuItem($"カラム見出し色を変更 (カラム {cellIdx + 1})...");
            setHeaderColorItem.Click += (_, _) => ChangeColumnHeaderColor(cellIdx);
            contextMenu.Items.Add(setHeaderColorItem);

            contextMenu.Items.Add(new ToolStripSeparator());
            var copyColumnItem = new ToolStripMenuItem($"全列コピー挿入 (カラム {cellIdx + 1} を右隣に複製)");
            copyColumnItem.Click += (_, _) => InsertColumnCopyAfter(cellIdx);
            contextMenu.Items.Add(copyColumnItem);

            var deleteColumnItem = new ToolStripMenuItem($"全列削除 (カラム {cellIdx + 1} を削除)");
            deleteColumnItem.Click += (_, _) => DeleteEntireColumn(cellIdx);
            contextMenu.Items.Add(deleteColumnItem);

            cell.ContextMenuStrip = contextMenu;

            var columnModel = _board.Columns[columnIndex];
            var hasHeader = !string.IsNullOrEmpty(columnModel.Header);
            // A set header uses its own color or falls back to the board's default text color; an
            // unset header is drawn in gray (160,160,160).
            var headerColor = hasHeader
                ? (!string.IsNullOrEmpty(columnModel.HeaderColor)
                    ? ColorTranslator.FromHtml(columnModel.HeaderColor!)
                    : ColorTranslator.FromHtml(_board.DefaultTextColor))
                : Color.FromArgb(160, 160, 160);
            // A hit whose item index is -1 stands for the column header. When that hit is also the
            // entry at _searchCurrentIdx, the header is treated as the cursor.
            var isCurrentHit = _searchHits.Any(h => h.col == columnIndex && h.item == -1);
            var isCursor = isCurrentHit && _searchCurrentIdx >= 0
                && _searchHits[_searchCurrentIdx].col == columnIndex
                && _searchHits[_searchCurrentIdx].item == -1;
            var headerDisplay = hasHeader
                ? $"{columnIndex + 1}: {columnModel.Header}"
                : $"{columnIndex + 1}: [未設定]";
            // Priority of background colors: orange for the cursor hit, yellow for any other hit,
            // otherwise the board background.
            var headerLabel = new Label
            {
                Text = headerDisplay,
                AutoSize = true,
                ForeColor = headerColor,
                Font = new Font("Yu Gothic UI", 10, hasHeader ? FontStyle.Bold : FontStyle.Italic),
                BackColor = isCursor ? Color.Orange : (isCurrentHit ? Color.Yellow : EffectiveBackgroundColor),
            };
            // The header label shares the cell's menu so that right-clicking either the label or
            // the empty part of the cell opens the same actions.
            headerLabel.ContextMenuStrip = contextMenu;
            cell.Controls.Add(headerLabel);

            for (var itemIndex = 0; itemIndex < columnModel.Items.Count; itemIndex++)
            {
                var item = columnModel.Items[itemIndex];
                // The render-time itemIndex is passed in only for search matching and enabling the
                // move items. The move handlers look the item up again by reference when clicked.
                cell.Controls.Add(BuildLinkLabel(item, columnModel, columnIndex, itemIndex));
            }

            // Every cell goes into row 0; each cell's FlowLayoutPanel stacks its labels
            // vertically.
            layout.Controls.Add(cell, columnIndex, 0);
        }

        _boardPanel.Controls.Add(layout);
    }

    // 再描画で外したパネル・ラベルを、それぞれのフォントとコンテキストメニューごと破棄する
    private static void DisposeBoardControl(Control control)
    {
        // Children are disposed first, from a copy of the child list, so the loop does not depend
        // on the collection while its members are disposed.
        foreach (var child in control.Controls.Cast<Control>().ToArray()) DisposeBoardControl(child);
        control.ContextMenuStrip?.Dispose();
        // Labels built here each get their own new Font, so that font is disposed along with the
        // label.
        if (control is Label) control.Font.Dispose();
        control.Dispose();
    }

    private Control BuildLinkLabel(LinkItem item, LinkColumn col, int columnIndex, int itemIndex)
    {
        // An item color overrides the board default. Both are HTML color strings parsed by
        // ColorTranslator.
        var textColor = !string.IsNullOrEmpty(item.TextColor)
            ? ColorTranslator.FromHtml(item.TextColor!)
            : ColorTranslator.FromHtml(_board.DefaultTextColor);
        var bgColor = EffectiveBackgroundColor;

        // 検索ヒット & 現在カーソル位置 → 太字 + 濃オレンジ強調 (現在項目を明示)
        // 検索ヒット & 現在カーソル以外 → 太字 + 黄色背景 (ピン留め)
        var isCurrentHit = _searchHits.Any(h => h.col == columnIndex && h.item == itemIndex);
        // The cursor test repeats the header logic: the item must be a hit and also the entry that
        // _searchCurrentIdx points to.
        var isCursor = isCurrentHit && _searchCurrentIdx >= 0
            && _searchHits[_searchCurrentIdx].col == columnIndex
            && _searchHits[_searchCurrentIdx].item == itemIndex;

        // Flags combine, so an item marked both bold and underlined gets Bold | Underline.
        var style = FontStyle.Regular;
        if (item.Bold) style |= FontStyle.Bold;
        if (item.Underline) style |= FontStyle.Underline;
        // ヒット中は強制的に太字
        if (isCurrentHit) style |= FontStyle.Bold;

        // This font is replaced below for empty labels; otherwise it is owned by the label and
        // disposed by DisposeBoardControl.
        var font = new Font("Yu Gothic UI", 9f, style);
        var isEmpty = string.IsNullOrWhiteSpace(item.Label);
        var displayText = isEmpty ? "[無題リンク]" : item.Label;

        // A height of 0 in MaximumSize means no height limit, so long text wraps within the
        // column. With ColumnWidth 200, labels wrap at 188 px.
        var lbl = new Label
        {
            Text = displayText,
            AutoSize = true,
            MaximumSize = new Size(_board.ColumnWidth - 12, 0),
            Font = font,
            Cursor = item.IsClickable ? Cursors.Hand : Cursors.Default,
            Padding = new Padding(2, 1, 2, 1),
        };

        // Branches are tried in order, so search highlighting wins over reversed colors, and both
        // win over the empty-label style.
        if (isCurrentHit)
        {
            // 通常ヒット = 黄色背景 / 現在カーソル = 濃オレンジ背景 + 黒文字 (強調)
            lbl.ForeColor = Color.Black;
            lbl.BackColor = isCursor ? Color.Orange : Color.Yellow;
        }
        else if (item.ReverseColors)
        {
            // Reversed colors swap foreground and background: text in the background color on a
            // block of the item's text color.
            lbl.ForeColor = bgColor;
            lbl.BackColor = textColor;
        }
        else if (isEmpty)
        {
            lbl.ForeColor = Color.FromArgb(160, 160, 160);
            // The empty-label style replaces the font, so the one created above is disposed at
            // once because nothing else refers to it.
            lbl.Font = new Font("Yu Gothic UI", 9f, FontStyle.Italic);
            font.Dispose();
            lbl.BackColor = bgColor;
        }
        else
        {
            lbl.ForeColor = textColor;
            lbl.BackColor = bgColor;
        }

        // 左クリックでサイトを開く
        if (item.IsClickable)
        {
            // Only items that report IsClickable get a click handler and a hand cursor.
            lbl.Click += (_, e) =>
            {
                // Click can arrive with plain EventArgs rather than MouseEventArgs. Only a mouse
                // click with a button other than Left is ignored.
                if (e is MouseEventArgs me && me.Button != MouseButtons.Left) return;
                OpenUrl(item.Url);
            };
        }

        var contextMenu = new ContextMenuStrip();
        var editItem = new ToolStripMenuItem("編集...");
        editItem.Click += (_, _) => EditLinkItem(col, item);
        contextMenu.Items.Add(editItem);

        // Credential entries are added one by one, only for fields that are non-empty, so an item
        // with only a user ID gets just the ID copy entry.
        if (item.HasCredentials)
        {
            contextMenu.Items.Add(new ToolStripSeparator());
            if (!string.IsNullOrEmpty(item.UserId))
            {
                var copyIdItem = new ToolStripMenuItem("ID をコピー");
                copyIdItem.Click += (_, _) => CopyToClipboard(item.UserId!, "ID");
                contextMenu.Items.Add(copyIdItem);
            }
            if (!string.IsNullOrEmpty(item.EncryptedPassword))
            {
                var copyPwItem = new ToolStripMenuItem("パスワードをコピー");
                copyPwItem.Click += (_, _) =>
                {
                    // Decryption happens only when the menu entry is clicked. A null result is
                    // treated as a failed decryption and shown as a warning instead of copying.
                    var pw = item.Password; // lazy decrypt
                    if (pw is not null) CopyToClipboard(pw, "パスワード");
                    else MessageBox.Show("パスワードの復号に失敗しました (別の Windows アカウントで暗号化された可能性)。", "CaldaVio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                contextMenu.Items.Add(copyPwItem);
            }
            if (!string.IsNullOrEmpty(item.AuthenticatorHint))
            {
                var authItem = new ToolStripMenuItem("Authenticator: " + item.AuthenticatorHint);
                authItem.Click += (_, _) =>
                    MessageBox.Show("このサイトの多要素認証は:\n\n  " + item.AuthenticatorHint + "\n\nスマホでこのアプリを開いてコードを確認してください。",
                        "Authenticator 確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
                contextMenu.Items.Add(authItem);
            }
            if (!string.IsNullOrEmpty(item.EncryptedNotes))
            {
                var copyNotesItem = new ToolStripMenuItem("機密ノートをコピー");
                copyNotesItem.Click += (_, _) =>
                {
                    var n = item.Notes;
                    if (n is not null) CopyToClipboard(n, "機密ノート");
                    else MessageBox.Show("機密ノートの復号に失敗しました (別の Windows アカウントで暗号化された可能性)。", "CaldaVio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                contextMenu.Items.Add(copyNotesItem);
            }
        }

        contextMenu.Items.Add(new ToolStripSeparator());
        // An active link offers disabling and a prefix-disabled one offers re-enabling. A link
        // that is neither gets no entry here.
        if (item.IsClickable)
        {
            var deprecateItem = new ToolStripMenuItem("一時無効化 (URL の先頭に - を付与、復活可)");
            deprecateItem.Click += (_, _) => DeprecateLinkItem(item);
            contextMenu.Items.Add(deprecateItem);
        }
        else if (item.IsDisabledWithPrefix)
        {
            var activateItem = new ToolStripMenuItem("再有効化 (先頭の - を外す)");
            activateItem.Click += (_, _) => ReactivateLinkItem(item);
            contextMenu.Items.Add(activateItem);
        }

        var insertBeforeItem = new ToolStripMenuItem("割り込み挿入");
        insertBeforeItem.Click += (_, _) => InsertLinkBefore(col, item);
        contextMenu.Items.Add(insertBeforeItem);

        // Up and top are disabled for the first item, down and bottom for the last. With 4 items,
        // index 0 can only move down and index 3 can only move up.
        var canMoveUp = itemIndex > 0;
        var canMoveDown = itemIndex >= 0 && itemIndex < col.Items.Count - 1;
        var moveMenu = new ToolStripMenuItem("移動");
        var upItem = new ToolStripMenuItem("↑ 上へ") { Enabled = canMoveUp };
        upItem.Click += (_, _) => MoveItemUp(col, item);
        moveMenu.DropDownItems.Add(upItem);
        var downItem = new ToolStripMenuItem("↓ 下へ") { Enabled = canMoveDown };
        downItem.Click += (_, _) => MoveItemDown(col, item);
        moveMenu.DropDownItems.Add(downItem);
        moveMenu.DropDownItems.Add(new ToolStripSeparator());
        var topItem = new ToolStripMenuItem("⇈ 先頭へ") { Enabled = canMoveUp };
        topItem.Click += (_, _) => MoveItemToTop(col, item);
        moveMenu.DropDownItems.Add(topItem);
        var bottomItem = new ToolStripMenuItem("⇊ 末尾へ") { Enabled = canMoveDown };
        bottomItem.Click += (_, _) => MoveItemToBottom(col, item);
        moveMenu.DropDownItems.Add(bottomItem);
        contextMenu.Items.Add(moveMenu);

        contextMenu.Items.Add(new ToolStripSeparator());
        var deleteItem = new ToolStripMenuItem("完全削除...");
        deleteItem.Click += (_, _) => DeleteLinkItem(col, item);
        contextMenu.Items.Add(deleteItem);

        lbl.ContextMenuStrip = contextMenu;
        return lbl;
    }

    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute hands the string to the Windows shell, which opens it with the
            // default handler for its scheme.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show("URL を開けませんでした:\n" + ex.Message,
                "CaldaVio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    private void CopyToClipboard(string text, string fieldName)
    {
        try
        {
            // Any exception from the clipboard call goes to the catch below, and the title is left
            // unchanged.
            Clipboard.SetText(text);
            // タイトルでコピー完了を一時表示 (1.5 秒後に通常タイトルへ戻す)
            Text += "   [" + fieldName + " をコピーしました]";
            // A one-shot WinForms timer puts the normal title back after 1.5 s through
            // UpdateTitle, then stops and disposes itself.
            var timer = new System.Windows.Forms.Timer { Interval = 1500 };
            timer.Tick += (_, _) => { UpdateTitle(); timer.Stop(); timer.Dispose(); };
            timer.Start();
        }
        catch (Exception ex)
        {
            MessageBox.Show("コピーに失敗しました:\n" + ex.Message,
                "CaldaVio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
