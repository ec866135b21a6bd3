// Drives MainForm as Program starts it (Application.Run) and answers its modal dialogs from a
// WinForms timer, the way a person at the screen would.
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaVio.Tests;

/// <summary>
/// One instance owns a queue of dialog answers and one data folder; Run can be called several
/// times, and each call asserts that the queue is empty when it ends.
/// </summary>
public sealed class Ui
{
    /// <summary>
    /// Used to reach private fields of Mono's forms through reflection.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Steps are consumed strictly in order: a later step waits until a dialog with the head step's
    /// title is open.
    /// </summary>
    private readonly Queue<(string title, Action<Form> act)> _steps = new();

    /// <summary>The app-data folder of this test (Mono reads XDG_CONFIG_HOME for it).</summary>
    public string DataDir { get; }
    /// <summary>
    /// Texts of the answered message boxes, in the order they were answered.
    /// </summary>
    public List<string> Messages { get; } = new();

    public Ui()
    {
        // A unique root per instance keeps the state of different runs apart. Because the variable
        // is process-wide, the assembly attribute makes the tests run one at a time.
        var root = Path.Combine(Path.GetTempPath(), "caldavio-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
        DataDir = Path.Combine(root, "CaldaVio");
    }

    /// <summary>Queues an answer for the next modal form whose title is <paramref name="title"/>.</summary>
    public Ui On(string title, Action<Form> act)
    {
        _steps.Enqueue((title, act));
        return this;
    }

    public Ui Button(string title, string button) => On(title, f => Click(f, button));

    /// <summary>
    /// Fills the first TextBox found anywhere in the dialog, then presses OK.
    /// </summary>
    public Ui Input(string title, string text) => On(title, f =>
    {
        All<TextBox>(f).First().Text = text;
        Click(f, "OK");
    });

    /// <summary>Runs the program's main window with <paramref name="script"/>; returns when Application.Run does.</summary>
    public MainForm Run(Action<MainForm>? script = null)
    {
        var form = new MainForm();
        Exception? failure = null;
        // A WinForms timer ticks on the UI thread, including inside the nested loop of a
        // ShowDialog, so modal dialogs are still seen.
        var timer = new System.Windows.Forms.Timer { Interval = 40 };
        var started = DateTime.Now;
        var answered = new HashSet<Form>();
        timer.Tick += (_, _) =>
        {
            // Forms already answered are skipped, so a dialog whose action is still pending is
            // never matched twice.
            var open = Application.OpenForms.Cast<Form>().Where(f => f != form && f.Visible && !answered.Contains(f)).ToList();
            // LastOrDefault takes the most recently opened form with that title.
            if (_steps.Count > 0 && open.LastOrDefault(f => f.Text == _steps.Peek().title) is { } dlg)
            {
                var (_, act) = _steps.Dequeue();
                answered.Add(dlg);
                // The text is read before the action runs, because the action closes the box.
                if (Message(dlg) is { } text) Messages.Add(text);
                // Posting the action lets the tick return first; the action may itself open
                // further dialogs that later ticks answer.
                dlg.BeginInvoke(new Action(() =>
                {
                    try { act(dlg); }
                    catch (Exception ex) { failure ??= ex; dlg.DialogResult = DialogResult.Cancel; }
                }));
            }
            else if (DateTime.Now - started > TimeSpan.FromSeconds(30))
            {
                // The 30 seconds count from the start of Run. Cancelling the open dialogs and
                // closing the main form lets Application.Run return instead of hanging.
                failure ??= new TimeoutException("unanswered: " + string.Join(", ", open.Select(f => f.Text)));
                foreach (var f in open) f.DialogResult = DialogResult.Cancel;
                form.Close();
            }
        };
        form.Shown += (_, _) =>
        {
            if (!form.IsHandleCreated) return; // the program has ended (Application.Exit)
            // Posting the script lets Shown finish first. Closing the form afterwards ends
            // Application.Run.
            form.BeginInvoke(new Action(() =>
            {
                try { script?.Invoke(form); }
                catch (Exception ex) { failure ??= ex; }
                if (!form.IsDisposed) form.Close();
            }));
        };
        timer.Start();
        Application.Run(form);
        timer.Dispose();
        // Rethrows only the first failure recorded, keeping its original stack trace.
        if (failure is not null) ExceptionDispatchInfo.Capture(failure).Throw();
        // Steps still queued mean their dialogs never appeared.
        Assert.True(_steps.Count == 0, "dialogs never shown: " + string.Join(", ", _steps.Select(s => s.title)));
        return form;
    }

    public static void Keys(string keys)
    {
        // Waits up to 60 × 50 ms = 3 s for an active window, since SendKeys goes to the focused
        // one.
        for (var i = 0; i < 60 && Form.ActiveForm is null; i++) Thread.Sleep(50);
        SendKeys.SendWait(keys);
        // Processes the resulting messages so the caller's assertions see their effect.
        Application.DoEvents();
    }

    /// <summary>Posts a key press to <paramref name="target"/>: Mono's SendKeys types "r" for {F3}.</summary>
    public static void Post(Control target, Keys key)
    {
        // Calls Mono's internal XplatUI.PostMessage with message 0x0100 (WM_KEYDOWN) and the key
        // code as wParam.
        var xplat = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
        var msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
        xplat.GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)!
            .Invoke(null, new object[] { target.Handle, Enum.ToObject(msg, 0x0100), (IntPtr)(int)key, IntPtr.Zero });
        Application.DoEvents();
    }

    /// <summary>
    /// Yields null for forms that lack Mono's msgbox_text field.
    /// </summary>
    public static string? Message(Form f) => f.GetType().GetField("msgbox_text", Any)?.GetValue(f) as string;

    /// <summary>
    /// Walks depth first, a parent before its children, in Controls order; the root itself is not
    /// included.
    /// </summary>
    public static IEnumerable<T> All<T>(Control root) where T : Control =>
        root.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : Array.Empty<T>()).Concat(All<T>(c)));

    /// <summary>
    /// Falls back to a private buttons array for forms whose buttons are not among their controls.
    /// If neither has the button, it throws, naming the button and the form.
    /// </summary>
    public static void Click(Form f, string text)
    {
        var button = All<Button>(f).FirstOrDefault(b => b.Text == text)
            ?? (f.GetType().GetField("buttons", Any)?.GetValue(f) as Button[])?.First(b => b.Text == text)
            ?? throw new InvalidOperationException($"no button {text} on {f.Text}");
        button.PerformClick();
    }

    /// <summary>Answers a Mono common dialog (file or colour) through its own OK button.</summary>
    public static void Common(Form f, Action<CommonDialog> set, string button)
    {
        // The dialog form's private owner field holds the CommonDialog. The button field is looked
        // up on the base type first, then on the dialog's own type.
        var dialog = (CommonDialog)f.GetType().GetField("owner", Any)!.GetValue(f);
        set(dialog);
        ((Button)dialog.GetType().BaseType!.GetField(button, Any)?.GetValue(dialog)
            ?? (Button)dialog.GetType().GetField(button, Any)!.GetValue(dialog)).PerformClick();
    }

    public static void OpenFile(Form f, string path) =>
        Common(f, d => ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any)!.GetValue(d)).Text = path, "openSaveButton");

    public static void PickColor(Form f, string html) =>
        Common(f, d => ((ColorDialog)d).Color = System.Drawing.ColorTranslator.FromHtml(html), "okButton");

    /// <summary>
    /// At each level the first item whose text starts with the name is taken, and its drop-down
    /// becomes the next level.
    /// </summary>
    public static ToolStripMenuItem Menu(MainForm form, params string[] path)
    {
        var items = form.MainMenuStrip!.Items;
        ToolStripMenuItem? item = null;
        foreach (var name in path)
        {
            item = items.OfType<ToolStripMenuItem>().First(i => i.Text.StartsWith(name));
            items = item.DropDownItems;
        }
        return item!;
    }

    /// <summary>
    /// Opens and closes the drop-down without leaving it shown, so handlers that run on opening
    /// have run.
    /// </summary>
    public static void Open(ToolStripDropDownItem menu)
    {
        menu.ShowDropDown();
        menu.HideDropDown();
    }

    /// <summary>
    /// Searches top-level items, then one level of their submenus, and clicks the first item
    /// matched by prefix.
    /// </summary>
    public static void Context(Control target, string text)
    {
        var items = target.ContextMenuStrip!.Items.OfType<ToolStripMenuItem>();
        items.Concat(items.SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()))
            .First(i => i.Text.StartsWith(text)).PerformClick();
    }

    /// <summary>
    /// The index counts every FlowLayoutPanel of the form in All's depth-first order.
    /// </summary>
    public static FlowLayoutPanel Cell(MainForm form, int column) =>
        All<FlowLayoutPanel>(form).ElementAt(column);

    public static Label Header(MainForm form, int column) => (Label)Cell(form, column).Controls[0];

    /// <summary>
    /// The first control of a cell is its header; the rest are its links.
    /// </summary>
    public static List<Label> Links(MainForm form, int column) =>
        Cell(form, column).Controls.Cast<Label>().Skip(1).ToList();

    /// <summary>
    /// Only direct children of the dialog, unlike SearchBox, which searches the whole tree.
    /// </summary>
    public static List<TextBox> Boxes(Form dialog) => dialog.Controls.OfType<TextBox>().ToList();

    public static TextBox SearchBox(MainForm form) => All<TextBox>(form).First();

    /// <summary>
    /// Each array becomes one column, with its headers left unset and each URL built from the
    /// label.
    /// </summary>
    public static LinkBoard Board(params string[][] columns) => new()
    {
        Columns = columns.Select(c => new LinkColumn
        {
            Items = c.Select(l => new LinkItem { Label = l, Url = "https://example.com/" + l }).ToList(),
        }).ToList(),
    };
}
