/*
 * Builds the main menu bar and connects each entry to a handler in the other parts of the form.
 * The recent-files submenu is filled only when the File menu opens, through RebuildRecentMenu, so
 * it always reflects current settings. The grid-lines toggle keeps its checkmark and the board
 * setting in step in both directions, saving and re-rendering whenever the setting changes. The
 * tools entry opens its form modally and disposes it afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private MenuStrip BuildMenuStrip()
    {
        var menu = new MenuStrip { Dock = DockStyle.Top, BackColor = Color.FromArgb(240, 244, 248), Font = new Font("Yu Gothic UI", 9f) };

        var fileMenu = new ToolStripMenuItem("ファイル(&F)");
        var newItem = new ToolStripMenuItem("新規(&N)") { ShortcutKeys = Keys.Control | Keys.N };
        newItem.Click += (_, _) => FileNew();
        fileMenu.DropDownItems.Add(newItem);
        var openItem = new ToolStripMenuItem("リンク集を開く(&O)...") { ShortcutKeys = Keys.Control | Keys.O };
        openItem.Click += (_, _) => FileOpen();
        fileMenu.DropDownItems.Add(openItem);
        var saveItem = new ToolStripMenuItem("リンク集を保存(&S)") { ShortcutKeys = Keys.Control | Keys.S };
        saveItem.Click += (_, _) => FileSave();
        fileMenu.DropDownItems.Add(saveItem);
        var saveAsItem = new ToolStripMenuItem("名前を付けて保存(&A)...") { ShortcutKeys = Keys.Control | Keys.Shift | Keys.S };
        saveAsItem.Click += (_, _) => FileSaveAs();
        fileMenu.DropDownItems.Add(saveAsItem);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        var recentMenu = new ToolStripMenuItem("最近使ったリンク集(&R)");
        fileMenu.DropDownItems.Add(recentMenu);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        var prevItem = new ToolStripMenuItem("前のパネル(&P)") { ShortcutKeys = Keys.Control | Keys.PageUp };
        prevItem.Click += (_, _) => SwitchToAdjacentByFilename(-1);
        fileMenu.DropDownItems.Add(prevItem);
        var nextItem = new ToolStripMenuItem("次のパネル(&E)") { ShortcutKeys = Keys.Control | Keys.PageDown };
        nextItem.Click += (_, _) => SwitchToAdjacentByFilename(+1);
        fileMenu.DropDownItems.Add(nextItem);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        var openFolderItem = new ToolStripMenuItem("保存先フォルダを開く(&L)");
        openFolderItem.Click += (_, _) => OpenContainingFolder();
        fileMenu.DropDownItems.Add(openFolderItem);
        fileMenu.DropDownItems.Add(new ToolStripSeparator());
        var exitItem = new ToolStripMenuItem("終了(&X)") { ShortcutKeys = Keys.Alt | Keys.F4 };
        exitItem.Click += (_, _) => Close();
        fileMenu.DropDownItems.Add(exitItem);
        // The recent submenu is rebuilt just before the File menu is shown, so it starts out empty
        // until then.
        fileMenu.DropDownOpening += (_, _) => RebuildRecentMenu(recentMenu);
        menu.Items.Add(fileMenu);

        var editMenu = new ToolStripMenuItem("編集(&E)");
        var setHeaderItem = new ToolStripMenuItem("カラム見出しを設定(&H)...");
        setHeaderItem.Click += (_, _) => PromptSetColumnHeader();
        editMenu.DropDownItems.Add(setHeaderItem);
        var addLinkItem = new ToolStripMenuItem("リンク追加(&L)...");
        addLinkItem.Click += (_, _) => PromptAddLink();
        editMenu.DropDownItems.Add(addLinkItem);
        editMenu.DropDownItems.Add(new ToolStripSeparator());
        var hintItem = new ToolStripMenuItem("(右クリックで既存項目を編集/廃止化/削除)") { Enabled = false };
        editMenu.DropDownItems.Add(hintItem);
        menu.Items.Add(editMenu);

        var viewMenu = new ToolStripMenuItem("表示(&V)");
        var bgItem = new ToolStripMenuItem("背景色を変更(&B)...");
        bgItem.Click += (_, _) => ChangeBackgroundColor();
        viewMenu.DropDownItems.Add(bgItem);
        var colCountItem = new ToolStripMenuItem("カラム数を設定(&C)...");
        colCountItem.Click += (_, _) => ChangeColumnCount();
        viewMenu.DropDownItems.Add(colCountItem);
        var colWidthItem = new ToolStripMenuItem("カラム幅を設定(&W)...");
        colWidthItem.Click += (_, _) => ChangeColumnWidth();
        viewMenu.DropDownItems.Add(colWidthItem);
        viewMenu.DropDownItems.Add(new ToolStripSeparator());
        var gridLinesItem = new ToolStripMenuItem("カラム間の区切り線を表示(&G)")
        {
            CheckOnClick = true,
            Checked = _board.ShowGridLines,
        };
        // CheckOnClick flips Checked before this handler runs, so the new value is copied into the
        // board, saved and rendered.
        gridLinesItem.CheckedChanged += (_, _) =>
        {
            _board.ShowGridLines = gridLinesItem.Checked;
            Save();
            RenderBoard();
        };
        viewMenu.DropDownOpening += (_, _) =>
        {
            // The checkmark is synced from the board each time the menu opens because another file
            // may have been opened since. If the value differs, this assignment raises
            // CheckedChanged, which writes the same value back, saves and re-renders.
            gridLinesItem.Checked = _board.ShowGridLines;
        };
        viewMenu.DropDownItems.Add(gridLinesItem);
        menu.Items.Add(viewMenu);

        var toolsMenu = new ToolStripMenuItem("ツール(&T)");
        var recursiveItem = new ToolStripMenuItem("RecursiveList — ファイルツリー HTML 生成");
        recursiveItem.Click += (_, _) => LaunchRecursiveList();
        toolsMenu.DropDownItems.Add(recursiveItem);
        menu.Items.Add(toolsMenu);

        var helpMenu = new ToolStripMenuItem("ヘルプ(&H)");
        var aboutItem = new ToolStripMenuItem("バージョン情報(&A)...");
        aboutItem.Click += (_, _) => MessageBox.Show(this,
            "CaldaVio " + Version + "\n\n"
            + "山田太郎による個人リンク集アプリの2026年版マイグレーション。\n"
            + ".NET 9 / C# / WinForms",
            "バージョン情報", MessageBoxButtons.OK, MessageBoxIcon.Information);
        helpMenu.DropDownItems.Add(aboutItem);
        menu.Items.Add(helpMenu);

        // This item sits directly on the menu bar, with no dropdown, so a single click opens the
        // license dialog.
        var licItem = new ToolStripMenuItem("ライセンス登録(&L)");
        licItem.Click += (_, _) => ShowLicenseDialog();
        menu.Items.Add(licItem);

        return menu;
    }

    private void LaunchRecursiveList()
    {
        // Shown modally over the main form and disposed when closed.
        using var dlg = new RecursiveListForm();
        dlg.ShowDialog(this);
    }
}
