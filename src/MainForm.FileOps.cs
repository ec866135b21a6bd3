/*
 * Handles the file-level commands: new board, open, save, save as, the recent-files menu, moving
 * to the neighbouring board file, showing the file in Explorer, and warning about passwords that
 * cannot be decrypted. Each path change sets _currentFilePath, reads a new modification-time
 * baseline into _fileMtimeAtLoad and adds the path to the recent list. Save uses that baseline to
 * detect changes made on disk by something else. OpenFile is the shared entry point for the
 * dialog, the recent menu and neighbour switching.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void FileNew()
    {
        // 現カレントファイルに影響を与えないよう、日時付きの新規ファイルに切り替える。
        var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
        // The new name has the current time to the second. If that file already exists, _2, _3 and
        // so on are appended until a free name is found.
        var newPath = Path.Combine(AppSettings.DefaultDataDir, "links_" + timestamp + ".kdlink");
        var counter = 2;
        while (File.Exists(newPath))
        {
            newPath = Path.Combine(AppSettings.DefaultDataDir, $"links_{timestamp}_{counter}.kdlink");
            counter++;
        }

        var confirm = "新しいリンク集を作成します。\n\n"
            + "現在のファイル (" + Path.GetFileName(_currentFilePath) + ") は自動保存済みです。\n"
            + "編集や廃止化は全てそのファイルに反映されています。\n\n"
            + "新規ファイル: " + newPath + "\n"
            + "(日時入りの新しい名前で作成するため、既存ファイルは上書きされません)\n\n"
            + "続行しますか?";
        if (MessageBox.Show(this, confirm, "新規リンク集",
            MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
        {
            return;
        }

        // The baseline is read before the first write while the file does not exist yet, so it is
        // DateTime.MinValue. That makes Save skip its external-change check, and Save then records
        // the real time.
        _currentFilePath = newPath;
        _board = new LinkBoard();
        _fileMtimeAtLoad = SafeGetMtime(_currentFilePath);
        Save();   // 新規パスでデフォルト中身を書き込み
        _settings.AddToRecent(_currentFilePath);
        UpdateTitle();
        RenderBoard();
    }

    private void FileOpen()
    {
        using var dlg = new OpenFileDialog
        {
            Title = "CaldaVio リンク集を開く",
            Filter = "CaldaVio リンク集 (*.kdlink)|*.kdlink|JSON (*.json)|*.json|すべて (*.*)|*.*",
            InitialDirectory = AppSettings.DefaultDataDir,
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        OpenFile(dlg.FileName);
    }

    private void OpenFile(string path)
    {
        if (!File.Exists(path))
        {
            MessageBox.Show(this, "ファイルが見つかりません:\n" + path, "CaldaVio",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // A missing file is removed from the recent list without comparing letter case. The
            // list is not saved here.
            _settings.RecentFiles.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
            return;
        }
        _currentFilePath = path;
        _board = AppSettings.LoadBoard(_currentFilePath);
        _fileMtimeAtLoad = SafeGetMtime(_currentFilePath);
        _settings.AddToRecent(_currentFilePath);
        UpdateTitle();
        // Search hits are rebuilt before the render because they hold column and item indexes that
        // must refer to the newly loaded board.
        RebuildSearchHits();
        RenderBoard();
        // Runs after the render so the warning appears over the board that is already on screen.
        CheckDpapiDecryptableAndWarn();
    }

    private void FileSave()
    {
        Save();
        // タイトルで保存完了を一時表示 (1.5 秒後に通常タイトルへ戻す)
        Text += "   [保存しました]";
        // The timer puts the normal title back after 1.5 s and disposes itself.
        var timer = new System.Windows.Forms.Timer { Interval = 1500 };
        timer.Tick += (_, _) => { UpdateTitle(); timer.Stop(); timer.Dispose(); };
        timer.Start();
    }

    private void FileSaveAs()
    {
        using var dlg = new SaveFileDialog
        {
            Title = "名前を付けて保存",
            Filter = "CaldaVio リンク集 (*.kdlink)|*.kdlink|JSON (*.json)|*.json|すべて (*.*)|*.*",
            FileName = Path.GetFileName(_currentFilePath),
            InitialDirectory = AppSettings.DefaultDataDir,
            DefaultExt = "kdlink",
            AddExtension = true,
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;

        _currentFilePath = dlg.FileName;
        // The baseline is taken from the chosen target before writing. An existing target then
        // counts as unchanged and is overwritten without a prompt; a new one gives MinValue, so no
        // check runs. The board itself is unchanged, so it is not re-rendered.
        _fileMtimeAtLoad = SafeGetMtime(_currentFilePath);
        Save();
        _settings.AddToRecent(_currentFilePath);
        UpdateTitle();
    }

    private void RebuildRecentMenu(ToolStripMenuItem recentMenu)
    {
        // Called each time the File menu opens, so the list reflects the current settings and
        // current file.
        recentMenu.DropDownItems.Clear();
        if (_settings.RecentFiles.Count == 0)
        {
            var none = new ToolStripMenuItem("(まだ最近使ったファイルはありません)") { Enabled = false };
            recentMenu.DropDownItems.Add(none);
            return;
        }

        for (var i = 0; i < _settings.RecentFiles.Count; i++)
        {
            var path = _settings.RecentFiles[i];
            var name = Path.GetFileName(path);
            // The first nine entries get &1–&9 access keys and the tenth gets &0. From the
            // eleventh on there is no access key: index 10 shows "11. ".
            var prefix = i < 9 ? $"&{i + 1}. " : (i == 9 ? "&0. " : $"{i + 1}. ");
            var item = new ToolStripMenuItem(prefix + name)
            {
                ToolTipText = path,
                Checked = string.Equals(path, _currentFilePath, StringComparison.OrdinalIgnoreCase),
            };
            item.Click += (_, _) => OpenFile(path);
            recentMenu.DropDownItems.Add(item);
        }
        recentMenu.DropDownItems.Add(new ToolStripSeparator());
        var clearItem = new ToolStripMenuItem("最近リストをクリア");
        // Clearing keeps the current file, so the list is never left empty while a board is open.
        clearItem.Click += (_, _) =>
        {
            _settings.RecentFiles.Clear();
            _settings.AddToRecent(_currentFilePath);  // 現在ファイルだけ残す
        };
        recentMenu.DropDownItems.Add(clearItem);
    }

    /// <summary>
    /// 現在ファイルと同じフォルダの *.kdlink をファイル名昇順でソートし、現在ファイルから前後に切り替える。
    /// 循環ナビゲーション (最後の次は最初、最初の前は最後)。
    /// </summary>
    private void SwitchToAdjacentByFilename(int direction)
    {
        var dir = Path.GetDirectoryName(_currentFilePath);
        if (string.IsNullOrEmpty(dir))
        {
            dir = AppSettings.DefaultDataDir;
        }

        // Does nothing when the folder is missing, cannot be listed, or holds fewer than two
        // .kdlink files.
        if (!Directory.Exists(dir)) return;

        string[] files;
        try
        {
            files = Directory.GetFiles(dir, "*.kdlink", SearchOption.TopDirectoryOnly);
        }
        catch
        {
            return;
        }

        if (files.Length < 2) return;

        // Sorted by file name alone, using the current culture, so the order matches what a user
        // sees by name and not by full path.
        Array.Sort(files, (a, b) =>
            string.Compare(Path.GetFileName(a), Path.GetFileName(b), StringComparison.CurrentCulture));

        var idx = Array.FindIndex(files,
            p => string.Equals(p, _currentFilePath, StringComparison.OrdinalIgnoreCase));
        // If the current file is not among the listed files, navigation counts from the first
        // file, so +1 opens the second and -1 opens the last.
        if (idx < 0) idx = 0;

        // The double modulo keeps the index in range for negative steps: with 4 files at index 0,
        // direction -1 gives ((-1 % 4) + 4) % 4 = 3.
        var nextIdx = ((idx + direction) % files.Length + files.Length) % files.Length;
        OpenFile(files[nextIdx]);
    }

    private void OpenContainingFolder()
    {
        try
        {
            if (File.Exists(_currentFilePath))
            {
                // The /select switch opens the folder with the file highlighted.
                Process.Start("explorer.exe", $"/select,\"{_currentFilePath}\"");
            }
            else
            {
                // GetDirectoryName can return null, for example for a root path, so the default
                // data folder is used instead.
                var folder = Path.GetDirectoryName(_currentFilePath) ?? AppSettings.DefaultDataDir;
                Process.Start("explorer.exe", $"\"{folder}\"");
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("エクスプローラを開けませんでした:\n" + ex.Message,
                "CaldaVio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// 現在のファイル内のリンク項目のうち、Password か Notes の
    /// 復号に失敗している項目を集計し、最初の数件を MessageBox で警告する。
    /// 暗号化データが空の項目は警告対象外。
    /// </summary>
    private void CheckDpapiDecryptableAndWarn()
    {
        var undecryptable = new List<LinkItem>();
        foreach (var col in _board.Columns)
        {
            foreach (var item in col.Items)
            {
                // A field counts as failed only when its encrypted text is non-empty and the
                // decrypted property returns null; items without encrypted data are never listed.
                var pwFailed = !string.IsNullOrEmpty(item.EncryptedPassword) && item.Password is null;
                var noteFailed = !string.IsNullOrEmpty(item.EncryptedNotes) && item.Notes is null;
                if (pwFailed || noteFailed)
                    undecryptable.Add(item);
            }
        }

        if (undecryptable.Count == 0) return;

        var preview = string.Join("\n",
            undecryptable.Take(5).Select(i =>
                "  ・ " + i.Label + (string.IsNullOrEmpty(i.PasswordHint) ? "" : "  (ヒント: " + i.PasswordHint + ")")));
        // At most five items are listed by name. With 8 failures, five lines appear followed by "他
        // 3 件".
        if (undecryptable.Count > 5) preview += $"\n  ... 他 {undecryptable.Count - 5} 件";

        MessageBox.Show(this,
            "このファイルは別の Windows アカウントで暗号化されたパスワードを含んでいます。\n"
            + "DPAPI の仕様により、このアカウントでは復号できません。\n\n"
            + $"復号できないリンク: {undecryptable.Count} 件\n"
            + preview
            + "\n\n対処: 各リンクを右クリック →「編集」で「パスワードヒント」を確認し、\n"
            + "覚えているパスワードを再入力してください。",
            "パスワード復号不可 (別環境で暗号化)", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
}
