/*
 * The main window keeps the current board, its file path and search state, and builds the layout,
 * title and search bar. The constructor loads settings and the board, detects a second instance,
 * applies the stored window bounds, then builds the UI. Startup checks are deferred to Shown and
 * layout saving to FormClosing. Save is the single write path: it compares the file's modification
 * time with _fileMtimeAtLoad, lists differences and asks before overwriting, then rebuilds search
 * hits while trying to keep the cursor on the same object. Search is recomputed from _searchQuery
 * over column headers and item labels, and RenderBoard reads _searchHits to highlight them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm : Form
{
    public const string Version = "2026-v001.07";

    private readonly AppSettings _settings;
    private LinkBoard _board;
    private string _currentFilePath;
    private readonly Panel _boardPanel;
    private Panel _searchPanel = null!;
    private TextBox _searchTextBox = null!;
    private Label _searchStatusLabel = null!;
    private Button _searchPrevBtn = null!;
    private Button _searchNextBtn = null!;
    private Button _searchClearBtn = null!;
    private Label _searchHintLabel = null!;
    private Button _panelPrevBtn = null!;
    private Button _panelNextBtn = null!;

    // 検索状態
    private string _searchQuery = "";
    /// <summary>
    /// Each hit is a column index and an item index, with -1 as the item meaning the column header.
    /// Hits are stored column by column, each header before its items.
    /// </summary>
    private readonly List<(int col, int item)> _searchHits = new();
    /// <summary>
    /// -1 means there is no cursor. Otherwise it indexes _searchHits.
    /// </summary>
    private int _searchCurrentIdx = -1;

    // ライセンス状態
    private readonly LicenseState _licenseState;
    private readonly bool _isSecondaryInstance;

    // ファイル変更検出用: 保存時に直近の mtime を比較し、外部変更があれば警告する
    private DateTime _fileMtimeAtLoad = DateTime.MinValue;

    public MainForm()
    {
        _boardPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        _settings = AppSettings.Load();
        // The settings object chooses which board file to open at startup. The board and its
        // baseline time are loaded from that path before any UI exists.
        _currentFilePath = _settings.ResolveInitialBoardPath();
        _board = AppSettings.LoadBoard(_currentFilePath);
        _fileMtimeAtLoad = SafeGetMtime(_currentFilePath);
        _settings.AddToRecent(_currentFilePath);

        // ライセンス状態復元/初期化
        _licenseState = LicenseState.LoadOrInitialize();
        // Worked out before BuildLayout, UpdateTitle and RenderBoard, which all read it.
        _isSecondaryInstance = DetectSecondaryInstance();

        // Manual start position is needed for the stored Left and Top to take effect.
        StartPosition = FormStartPosition.Manual;
        Width = _settings.WindowWidth;
        Height = _settings.WindowHeight;
        Left = _settings.WindowLeft;
        Top = _settings.WindowTop;
        if (_settings.WindowMaximized)
        {
            WindowState = FormWindowState.Maximized;
        }

        BuildLayout();
        UpdateTitle();
        RenderBoard();

        // Shown handlers run in the order they were added, so the password warning appears before
        // the license check.
        Shown += (_, _) => CheckDpapiDecryptableAndWarn();
        Shown += (_, _) => CheckLicenseOnStartup();
        FormClosing += (_, _) => SaveCurrentLayout();
    }

    // ------------------------------------------------------------
    // ファイル変更検出つき保存
    // ------------------------------------------------------------

    private void Save()
    {
        // With no baseline (MinValue) the external-change check is skipped.
        if (_fileMtimeAtLoad != DateTime.MinValue)
        {
            var diskMtime = SafeGetMtime(_currentFilePath);
            // Only a newer time on disk triggers the prompt. Declining returns without writing and
            // keeps the old baseline, so the next save asks again.
            if (diskMtime > _fileMtimeAtLoad)
            {
                // ディスク上の最新内容と in-memory の差分を取得 (誤 Overwrite 対策)
                var diffs = ComputeDiskMemoryDifferences(_currentFilePath, _board);
                var diffDetail = "";
                if (diffs.Count > 0)
                {
                    // At most ten differences are shown. With 13, ten lines appear plus "他 3 件".
                    var take = diffs.Take(10).ToList();
                    diffDetail = "\n\nディスク上で違う内容の項目 (上書きで失われる可能性):\n"
                        + string.Join("\n", take.Select(s => "  ・" + s));
                    if (diffs.Count > 10)
                        diffDetail += $"\n  ... (他 {diffs.Count - 10} 件)";
                }
                var dialogResult = MessageBox.Show(this,
                    "このファイルは別の場所で更新されています。\n\n"
                    + $"ファイル: {_currentFilePath}\n"
                    + $"このアプリが読み込んだ時刻: {_fileMtimeAtLoad.ToLocalTime():yyyy-MM-dd HH:mm:ss}\n"
                    + $"現在のファイル時刻:       {diskMtime.ToLocalTime():yyyy-MM-dd HH:mm:ss}\n\n"
                    + "このまま保存すると、他の場所で行われた変更が上書きされる可能性があります。"
                    + diffDetail
                    + "\n\n上書き保存しますか?",
                    "ファイル変更検出", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dialogResult != DialogResult.Yes)
                {
                    return;
                }
            }
        }

        try
        {
            AppSettings.SaveBoard(_board, _currentFilePath);
            // The baseline moves to the time of this write, so the app's own saves never count as
            // external changes.
            _fileMtimeAtLoad = SafeGetMtime(_currentFilePath);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this,
                "ファイル保存に失敗しました。\n\n"
                + $"ファイル: {_currentFilePath}\n"
                + $"エラー: {ex.GetType().Name} — {ex.Message}\n\n"
                + "考えられる原因:\n"
                + "・別の CaldaVio インスタンスが同じファイルを開いている\n"
                + "・ファイルが読み取り専用 / 別アプリでロック中\n"
                + "・ディスク容量不足や書き込み権限の問題\n\n"
                + "原因を解消してから再度操作してください。",
                "保存失敗", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // On failure the baseline and the search hits are left as they were.
            return;
        }
        // Runs after each successful save because the board may have changed, which can shift the
        // indexes stored in the hits.
        RebuildSearchHitsPreservingCursor();
    }

    /// <summary>
    /// 保存後に検索ヒットを再構築し、カーソル位置を復元する。
    /// 旧カーソルが指していたカラム/項目が新しいヒット集合にも含まれていれば、そのインデックスに戻す。
    /// </summary>
    private void RebuildSearchHitsPreservingCursor()
    {
        // 旧カーソルが指していたオブジェクト (カラム or 項目) を退避
        object? cursorTarget = null;
        // The cursor's target is saved as an object reference because indexes change after
        // inserts, moves and deletes. An item moved from (0,3) to the top is found again at (0,0).
        if (_searchCurrentIdx >= 0 && _searchCurrentIdx < _searchHits.Count)
        {
            var (cursorCol, cursorItem) = _searchHits[_searchCurrentIdx];
            if (cursorCol < _board.Columns.Count)
            {
                if (cursorItem == -1)
                {
                    cursorTarget = _board.Columns[cursorCol];
                }
                else if (cursorItem < _board.Columns[cursorCol].Items.Count)
                {
                    cursorTarget = _board.Columns[cursorCol].Items[cursorItem];
                }
            }
        }

        // Resets the cursor to 0 when there are hits. That stays in place if the old target no
        // longer matches.
        RebuildSearchHits();

        // 旧カーソルと同じオブジェクトがまだヒットしていれば、そのインデックスに戻す
        if (cursorTarget is not null)
        {
            for (var i = 0; i < _searchHits.Count; i++)
            {
                var (hitCol, hitItem) = _searchHits[i];
                object hitTarget = hitItem != -1
                    ? _board.Columns[hitCol].Items[hitItem]
                    : _board.Columns[hitCol];
                if (ReferenceEquals(hitTarget, cursorTarget))
                {
                    _searchCurrentIdx = i;
                    UpdateSearchStatus();
                    return;
                }
            }
        }
    }

    /// <summary>タイトルバーに起動日時を含める (誰の PC でも「いつ起動したか」が一目で分る)</summary>
    private readonly DateTime _startupTime = DateTime.Now;

    private void UpdateTitle()
    {
        var name = Path.GetFileName(_currentFilePath);
        // The default-file marker compares paths without regard to letter case.
        var marker = string.Equals(_currentFilePath, AppSettings.DefaultBoardPath, StringComparison.OrdinalIgnoreCase)
            ? "  (既定)" : "";
        var trialMarker = "";
        // The trial marker is shown only while unregistered and still inside the trial.
        if (_licenseState is not null && !_licenseState.IsRegistered && !_licenseState.IsTrialExpired)
        {
            trialMarker = $"  [トライアル残り {_licenseState.TrialDaysRemaining} 日]";
        }
        var secondaryMarker = _isSecondaryInstance ? "  --  クローンモードで起動しています。" : "";
        var startupMarker = $"  起動日時 {_startupTime:yyyy-MM-dd HH:mm:ss}";
        Text = $"{name}{marker} — CaldaVio {Version}{trialMarker}{startupMarker}{secondaryMarker}";
    }

    // ------------------------------------------------------------
    // UI 構築
    // ------------------------------------------------------------

    private void BuildLayout()
    {
        // WinForms docks controls in reverse order of the collection, so adding the fill panel
        // first and the menu last puts the menu at the very top, the search bar under it and the
        // board in the remaining space.
        Controls.Add(_boardPanel);
        BuildSearchBar();
        var menu = BuildMenuStrip();
        Controls.Add(menu);
        MainMenuStrip = menu;

        // KeyPreview lets the form see keys such as Ctrl+F and F3 even while a child control has
        // focus.
        KeyPreview = true;
        KeyDown += MainForm_KeyDown;
    }

    private void BuildSearchBar()
    {
        _searchPanel = new Panel
        {
            Dock = DockStyle.Top,
            Height = 36,
            Padding = new Padding(8, 4, 8, 4),
            BackColor = Color.FromArgb(255, 252, 220),
            Visible = true,
        };

        var searchLabel = new Label
        {
            Text = "🔍 検索:",
            AutoSize = true,
            Location = new Point(6, 8),
            Font = new Font("Yu Gothic UI", 9, FontStyle.Bold),
        };

        _searchTextBox = new TextBox
        {
            Location = new Point(72, 6),
            Width = 280,
            Font = new Font("Yu Gothic UI", 10),
        };
        // Each keystroke rebuilds the hits and re-renders the whole board.
        _searchTextBox.TextChanged += (_, _) => OnSearchTextChanged();
        _searchTextBox.KeyDown += SearchTextBox_KeyDown;

        _searchClearBtn = new Button
        {
            Text = "✕ クリア",
            Location = new Point(358, 4),
            Width = 80,
            Height = 26,
            Enabled = false,
        };
        _searchClearBtn.Click += (_, _) => ClearSearch();

        _searchPrevBtn = new Button
        {
            Text = "↑ 前へ",
            Location = new Point(442, 4),
            Width = 70,
            Height = 26,
            Enabled = false,
        };
        _searchPrevBtn.Click += (_, _) => MoveSearchCursor(-1);

        _searchNextBtn = new Button
        {
            Text = "↓ 次へ",
            Location = new Point(516, 4),
            Width = 70,
            Height = 26,
            Enabled = false,
        };
        _searchNextBtn.Click += (_, _) => MoveSearchCursor(+1);

        _searchStatusLabel = new Label
        {
            Text = "",
            AutoSize = true,
            Location = new Point(596, 8),
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 9),
        };

        _searchHintLabel = new Label
        {
            Text = "対象: リンク項目名 + カラム見出し  (Enter / Shift+Enter で前後、Esc でクリア、Ctrl+F でフォーカス)",
            AutoSize = false,
            AutoEllipsis = true,
            Location = new Point(668, 6),
            Height = 24,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8, FontStyle.Italic),
            TextAlign = ContentAlignment.MiddleLeft,
        };

        // パネル切替ボタン: 検索バー右端に配置
        _panelPrevBtn = MakePanelNavButton("◀◀ 前へ");
        // These buttons step through neighbouring board files, not search hits.
        _panelPrevBtn.Click += (_, _) => SwitchToAdjacentByFilename(-1);
        _panelNextBtn = MakePanelNavButton("▶▶ 次へ");
        _panelNextBtn.Click += (_, _) => SwitchToAdjacentByFilename(+1);

        _searchPanel.Controls.AddRange(new Control[]
        {
            searchLabel, _searchTextBox,
            _searchPrevBtn, _searchNextBtn, _searchClearBtn,
            _searchStatusLabel, _searchHintLabel,
            _panelPrevBtn, _panelNextBtn,
        });

        // The nav buttons are right-aligned, so they are repositioned on each resize and once now
        // for the starting size.
        _searchPanel.SizeChanged += (_, _) => LayoutPanelNavButtons();
        LayoutPanelNavButtons();
        Controls.Add(_searchPanel);
    }

    private static Button MakePanelNavButton(string text)
    {
        return new Button
        {
            Text = text,
            Width = 92,
            Height = 28,
            Top = 3,
            FlatStyle = FlatStyle.Flat,
            BackColor = Color.FromArgb(0, 84, 153),
            ForeColor = Color.White,
            Font = new Font("Yu Gothic UI", 9, FontStyle.Bold),
            Cursor = Cursors.Hand,
            TabStop = false,
            FlatAppearance = { BorderColor = Color.FromArgb(0, 60, 110) },
        };
    }

    private void LayoutPanelNavButtons()
    {
        // Does nothing until the panel and both buttons exist.
        if (_searchPanel is null || _panelPrevBtn is null || _panelNextBtn is null) return;

        // With a client width of 1000 and right padding 8, rightEdge is 992. Next then sits at
        // 900, Prev at 900-6-92=802, and the hint label gets 802-12-668=122 px.
        var rightEdge = _searchPanel.ClientSize.Width - _searchPanel.Padding.Right;
        _panelNextBtn.Location = new Point(rightEdge - _panelNextBtn.Width, 3);
        _panelPrevBtn.Location = new Point(_panelNextBtn.Left - 6 - _panelPrevBtn.Width, 3);

        // ヒントラベル幅もパネル切替ボタン左端に追従
        if (_searchHintLabel is not null)
        {
            var maxWidth = _panelPrevBtn.Left - 12 - _searchHintLabel.Left;
            // Clamped at 0 so a narrow window cannot give the label a negative width.
            _searchHintLabel.Width = Math.Max(0, maxWidth);
        }
    }

    private void FocusSearchBox()
    {
        if (_searchTextBox is null) return;
        _searchTextBox.Focus();
        _searchTextBox.SelectAll();
    }

    private void ClearSearch()
    {
        if (_searchTextBox is null) return;
        _searchQuery = "";
        _searchTextBox.Text = "";
        // Clears the stored query too, so RenderBoard draws no highlights and the form-level Esc
        // handler stops reacting.
        _searchHits.Clear();
        _searchCurrentIdx = -1;
        RenderBoard();
        // フォーカスをボードに戻す
        _boardPanel.Focus();
    }

    private void OnSearchTextChanged()
    {
        _searchQuery = _searchTextBox?.Text ?? "";
        RebuildSearchHits();
        RenderBoard();
    }

    /// <summary>
    /// 現在のクエリで全リンク項目をスキャンし、ヒット位置リストを再構築する。
    /// カーソル位置は 0 にリセット (ヒット 1 件以上なら)。
    /// </summary>
    private void RebuildSearchHits()
    {
        _searchHits.Clear();
        if (string.IsNullOrEmpty(_searchQuery))
        {
            _searchCurrentIdx = -1;
            UpdateSearchStatus();
            return;
        }

        var q = _searchQuery;
        // Columns beyond ColumnCount are not searched, which matches what the board shows.
        for (var c = 0; c < _board.Columns.Count && c < _board.ColumnCount; c++)
        {
            var col = _board.Columns[c];

            // カラム見出しもマッチ対象 (item == -1 で見出しを表す)
            if (!string.IsNullOrEmpty(col.Header)
                && col.Header!.Contains(q, StringComparison.OrdinalIgnoreCase))
            {
                _searchHits.Add((c, -1));
            }

            for (var i = 0; i < col.Items.Count; i++)
            {
                var label = col.Items[i].Label;
                if (string.IsNullOrEmpty(label)) continue;
                // Matching is case-insensitive ordinal substring search. Items with empty labels
                // are never hits.
                if (label.Contains(q, StringComparison.OrdinalIgnoreCase))
                {
                    _searchHits.Add((c, i));
                }
            }
        }

        // 初回ヒットを「現在のカーソル」に設定 (Enter 1 回目で 1/N が出る)
        _searchCurrentIdx = _searchHits.Count > 0 ? 0 : -1;
        UpdateSearchStatus();
    }

    private void UpdateSearchStatus()
    {
        if (_searchStatusLabel is null) return;

        if (string.IsNullOrEmpty(_searchQuery))
        {
            _searchStatusLabel.Text = "";
        }
        else if (_searchHits.Count == 0)
        {
            _searchStatusLabel.Text = "0 件";
            _searchStatusLabel.ForeColor = Color.Firebrick;
        }
        else
        {
            // Shows the cursor position counting from 1, such as "2 / 5 件".
            _searchStatusLabel.Text = $"{_searchCurrentIdx + 1} / {_searchHits.Count} 件";
            _searchStatusLabel.ForeColor = Color.DimGray;
        }

        // Prev and Next are enabled only with two or more hits. With one hit there is nowhere to
        // move.
        var canNav = _searchHits.Count >= 2;
        if (_searchPrevBtn is not null) _searchPrevBtn.Enabled = canNav;
        if (_searchNextBtn is not null) _searchNextBtn.Enabled = canNav;
        if (_searchClearBtn is not null) _searchClearBtn.Enabled = !string.IsNullOrEmpty(_searchQuery);
    }

    /// <summary>検索カーソルを前後に移動し、ボードを再描画する。</summary>
    private void MoveSearchCursor(int direction)
    {
        if (_searchHits.Count == 0) return;
        // Wraps around at both ends: with 3 hits, stepping back from 0 gives ((0-1)%3+3)%3 = 2,
        // and stepping forward from 2 gives 0.
        _searchCurrentIdx = ((_searchCurrentIdx + direction) % _searchHits.Count + _searchHits.Count)
            % _searchHits.Count;
        UpdateSearchStatus();
        RenderBoard();
        // 現在項目はボード再描画後に太字 + オレンジ強調される (RenderBoard 内で判定)
    }

    private void SearchTextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape)
        {
            ClearSearch();
            e.Handled = true;
        }
        else if (e.KeyCode == Keys.Enter)
        {
            MoveSearchCursor(e.Shift ? -1 : +1);
            e.Handled = true;
            // SuppressKeyPress also keeps the Enter character out of the single-line TextBox.
            e.SuppressKeyPress = true; // ビープ抑止
        }
        else if (e.KeyCode == Keys.F3)
        {
            // F3 works the same way as Enter but does not suppress the key press.
            MoveSearchCursor(e.Shift ? -1 : +1);
            e.Handled = true;
        }
    }

    private void MainForm_KeyDown(object? sender, KeyEventArgs e)
    {
        // Ctrl+F: 検索ボックスにフォーカス
        if (e.Control && e.KeyCode == Keys.F)
        {
            FocusSearchBox();
            e.Handled = true;
            e.SuppressKeyPress = true;
        }
        // F3: 次のヒットへ (Shift で前へ)
        else if (e.KeyCode == Keys.F3)
        {
            MoveSearchCursor(e.Shift ? -1 : +1);
            e.Handled = true;
        }
        // Esc: 検索中なら検索クリア (検索ボックスにフォーカス中だと上のハンドラが処理)
        else if (e.KeyCode == Keys.Escape && !string.IsNullOrEmpty(_searchQuery))
        {
            ClearSearch();
            e.Handled = true;
        }
    }
}
