/*
 * A small modal form, built in code, that asks for one line of text: OK (Enter) returns the text,
 * Cancel (Esc) or closing the window returns null.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVio;

public static class SimpleInputDialog
{
    public static string? Prompt(IWin32Window? owner, string title, string prompt, string defaultValue)
    {
        using var dlg = new Form
        {
            Text = title,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            MaximizeBox = false,
            ClientSize = new Size(420, 120)
        };

        var lblPrompt = new Label { Text = prompt, AutoSize = true, Location = new Point(14, 14) };
        var txtInput = new TextBox { Text = defaultValue, Location = new Point(14, 40), Width = 392 };
        var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(238, 78), Width = 80, Height = 30 };
        var btnCancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(326, 78), Width = 80, Height = 30 };

        dlg.Controls.AddRange(new Control[] { lblPrompt, txtInput, btnOk, btnCancel });
        dlg.AcceptButton = btnOk;
        dlg.CancelButton = btnCancel;

        return dlg.ShowDialog(owner) == DialogResult.OK ? txtInput.Text : null;
    }
}
