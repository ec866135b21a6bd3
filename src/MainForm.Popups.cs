/*
 * Handles the license prompts: a startup check, a forced registration dialog and the dialog opened
 * from the menu. The startup check stops early for a registered license or a running trial. Only
 * an expired trial leads to the forced dialog, which exits the application unless it ends with OK
 * and a registered state. Both dialogs receive the shared _licenseState and the title is refreshed
 * afterwards, because the title shows the trial days left.
 */
using System.Windows.Forms;

namespace CaldaVio;

public partial class MainForm
{
    private void CheckLicenseOnStartup()
    {
        // 起動時にライセンス状態を検査。
        // 未登録 + トライアル切れ → 入力ダイアログを強制表示。登録されなければ Application.Exit()。
        // 登録済 / 未登録 + トライアル内 → そのまま開始 (タイトルに残り日数を表示するだけ)。
        if (_licenseState.IsRegistered)
        {
            return;
        }

        if (!_licenseState.IsTrialExpired)
        {
            return;
        }

        MessageBox.Show(this,
            $"トライアル期間 ({14} 日) が終了しています。\n\n"
            + "継続利用にはライセンスキーの登録が必要です。\n"
            + "ライセンス登録ダイアログを開きます。",
            "ライセンス登録のお願い", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        ForceLicenseDialogUntilRegisteredOrExit();
    }

    private void ForceLicenseDialogUntilRegisteredOrExit()
    {
        using var dlg = new LicenseRegistrationDialog(_licenseState);
        var result = dlg.ShowDialog(this);
        // Both conditions are required: closing with OK while the state is still unregistered also
        // exits.
        if (result == DialogResult.OK && _licenseState.IsRegistered)
        {
            UpdateTitle();
            return;
        }
        Application.Exit();
    }

    private void ShowLicenseDialog()
    {
        using var dlg = new LicenseRegistrationDialog(_licenseState);
        dlg.ShowDialog(this);
        // Refreshed whatever the dialog result, because registering removes the trial marker from
        // the title.
        UpdateTitle();
    }
}
