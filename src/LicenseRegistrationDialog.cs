/*
 * Modal form, built in code, that shows the licence state and takes a key. OK registers the key
 * through LicenseState and closes with DialogResult.OK; a key that LicenseValidator rejects gives
 * a message, registers nothing and leaves the dialog open.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVio;

public sealed class LicenseRegistrationDialog : Form
{
    public LicenseRegistrationDialog(LicenseState state)
    {
        Text = "ライセンス登録";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(440, 160);

        var status = state.IsRegistered
            ? "登録済み: " + LicenseValidator.FormatForDisplay(state.LicenseKey!)
            : state.IsTrialExpired
                ? "トライアル期間は終了しました。"
                : $"トライアル残り {state.TrialDaysRemaining} 日";
        var lblStatus = new Label { Text = status, AutoSize = true, Location = new Point(14, 14) };
        var lblKey = new Label { Text = "ライセンスキー (例: AB12-CD34-EF56-7890)", AutoSize = true, Location = new Point(14, 48) };
        var txtKey = new TextBox { Location = new Point(14, 72), Width = 412 };
        var btnOk = new Button { Text = "OK", Location = new Point(258, 114), Width = 80, Height = 30 };
        var btnCancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(346, 114), Width = 80, Height = 30 };
        btnOk.Click += (_, _) =>
        {
            if (state.Register(txtKey.Text))
            {
                DialogResult = DialogResult.OK;
                return;
            }
            MessageBox.Show(this, "ライセンスキーが正しくありません。", "CaldaVio",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        };

        Controls.AddRange(new Control[] { lblStatus, lblKey, txtKey, btnOk, btnCancel });
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }
}
