/*
 * Holds storage and window helpers: saving the window layout and board on close, detecting a
 * second running copy, reading file modification times, and working out the board background
 * color. SafeGetMtime returns DateTime.MinValue for a missing or unreadable file, which Save reads
 * as having no baseline and which skips the external-change prompt. EffectiveBackgroundColor
 * replaces the board color with a fixed gray in a secondary instance, so its windows look
 * different.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void SaveCurrentLayout()
    {
        _settings.WindowMaximized = WindowState == FormWindowState.Maximized;
        // Bounds are stored only in the normal state, so closing while maximized or minimized
        // keeps the last restored size and position.
        if (WindowState == FormWindowState.Normal)
        {
            _settings.WindowWidth = Width;
            _settings.WindowHeight = Height;
            _settings.WindowLeft = Left;
            _settings.WindowTop = Top;
        }
        _settings.LastOpenedFilePath = _currentFilePath;
        _settings.Save();
        // The board is saved last. It may still show the external-change prompt, and the user can
        // decline it while the form is closing.
        Save();
    }

    private static bool DetectSecondaryInstance()
    {
        try
        {
            var me = Process.GetCurrentProcess();
            // Any other process with the same executable name counts, whichever one started first.
            // Errors are treated as no second instance.
            return Process.GetProcessesByName(me.ProcessName).Any(p => p.Id != me.Id);
        }
        catch
        {
            return false;
        }
    }

    private static DateTime SafeGetMtime(string path)
    {
        try
        {
            // Uses UTC so that comparisons are not affected by time zone or daylight-saving
            // changes.
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : DateTime.MinValue;
        }
        catch
        {
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// 表示色用の実効背景色。2 つ目以降のインスタンス (クローン起動) では灰色 (RGB 92,92,92) で表示し、
    /// 最初に起動したウィンドウと一目で見分けられるようにする。
    /// </summary>
    private static readonly Color SecondaryModeBackgroundColor = Color.FromArgb(92, 92, 92);

    /// <summary>
    /// Calculated on each read, so a background change or a file switch shows on the next render.
    /// </summary>
    private Color EffectiveBackgroundColor =>
        _isSecondaryInstance
            ? SecondaryModeBackgroundColor
            : ColorTranslator.FromHtml(_board.BackgroundColor);
}
