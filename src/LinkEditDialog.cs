/*
 * Shows a modal form, built entirely in code, that edits one link and returns an edited copy when
 * the user presses OK. The source is cloned first, the clone's values fill the controls, and only
 * after OK are the control values written back into the clone, with blank text turned into null.
 * The caller's item is only read, so cancelling leaves nothing changed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CaldaVio;

/// <summary>
/// リンク 1 件の編集ダイアログ。
/// Label / Url に加え、認証情報 (UserId / Password / AuthenticatorHint)、
/// パスワードヒントと機密ノートの入力欄を並べる。
/// </summary>
public static class LinkEditDialog
{
    /// <summary>編集結果を新しい LinkItem で返す。キャンセル時は null。</summary>
    public static LinkItem? Edit(IWin32Window? owner, LinkItem? source, string defaultTextColor, bool isNew)
    {
        // A null source (a new link) becomes a default LinkItem, so the copy below needs no null
        // checks.
        var src = source ?? new LinkItem();
        // The encrypted fields are copied as stored rather than through Password and Notes; the
        // controls below then decrypt them via the clone's getters.
        var item = new LinkItem
        {
            Label = src.Label,
            Url = src.Url,
            TextColor = src.TextColor,
            Bold = src.Bold,
            Underline = src.Underline,
            ReverseColors = src.ReverseColors,
            UserId = src.UserId,
            EncryptedPassword = src.EncryptedPassword,
            AuthenticatorHint = src.AuthenticatorHint,
            PasswordHint = src.PasswordHint,
            EncryptedNotes = src.EncryptedNotes
        };

        // Disposed by using when Edit returns. All controls sit at fixed pixel positions in a
        // 660x870 client area, so adding a field means shifting the Y of every later control and
        // possibly ClientSize.
        using var dlg = new Form
        {
            Text = isNew ? "リンク追加" : "リンク編集",
            FormBorderStyle = FormBorderStyle.FixedDialog,
            StartPosition = FormStartPosition.CenterParent,
            MinimizeBox = false,
            MaximizeBox = false,
            ClientSize = new Size(660, 870)
        };

        var lblLabel = new Label { Text = "表示文字列", AutoSize = true, Location = new Point(14, 18) };
        var txtLabel = new TextBox { Text = item.Label, Location = new Point(160, 15), Width = 480 };

        var lblUrl = new Label { Text = "URL", AutoSize = true, Location = new Point(14, 53) };
        var txtUrl = new TextBox { Text = item.Url ?? "", Location = new Point(160, 50), Width = 480 };

        var lblColor = new Label { Text = "文字色", AutoSize = true, Location = new Point(14, 90) };
        // The swatch shows the link's own colour, or the board default when it has none;
        // ColorTranslator.FromHtml parses strings such as "#FFFFFF".
        var pickedColor = !string.IsNullOrEmpty(item.TextColor) ? ColorTranslator.FromHtml(item.TextColor) : ColorTranslator.FromHtml(defaultTextColor);
        var colorSwatch = new Panel { Location = new Point(160, 88), Size = new Size(60, 22), BackColor = pickedColor, BorderStyle = BorderStyle.FixedSingle };
        var btnColor = new Button { Text = "色を選択...", Location = new Point(230, 84), Width = 100, Height = 28 };
        var btnDefaultColor = new Button { Text = "既定に戻す", Location = new Point(335, 84), Width = 100, Height = 28 };
        // picked stays null while the link uses the default, so pressing OK without choosing keeps
        // TextColor null instead of fixing the current default into the link. Example: default
        // "#FFFFFF" and no own colour give a white swatch, picked null, and TextColor null on
        // save.
        Color? picked = string.IsNullOrEmpty(item.TextColor) ? null : pickedColor;
        btnColor.Click += (_, _) =>
        {
            // The colour dialog opens on the swatch's current colour, which may be the default,
            // but picked changes only if the user confirms.
            using var cd = new ColorDialog { Color = colorSwatch.BackColor, FullOpen = true };
            if (cd.ShowDialog() == DialogResult.OK)
            {
                picked = cd.Color;
                colorSwatch.BackColor = cd.Color;
            }
        };
        btnDefaultColor.Click += (_, _) =>
        {
            // Resetting clears picked, so on OK the link follows the board default again.
            picked = null;
            colorSwatch.BackColor = ColorTranslator.FromHtml(defaultTextColor);
        };

        var chkBold = new CheckBox { Text = "太字", Checked = item.Bold, AutoSize = true, Location = new Point(160, 125) };
        var chkUnderline = new CheckBox { Text = "下線 (強調マーカー)", Checked = item.Underline, AutoSize = true, Location = new Point(240, 125) };
        var chkReverse = new CheckBox { Text = "リバース (頻出強調)", Checked = item.ReverseColors, AutoSize = true, Location = new Point(400, 125) };

        var lblHint = new Label
        {
            Text =
                "URL の運用パターン (FIST 流):\n" +
                "・通常: https://... → クリックで開く\n" +
                "・一時無効化: 先頭に - を付ける (例: -https://...) → URL 保存、クリック不可\n" +
                "・完全廃止: 空欄 → URL は失われ、ラベルだけ残る",
            AutoSize = true,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8.5f, FontStyle.Italic),
            MaximumSize = new Size(620, 0),
            Location = new Point(22, 160)
        };

        // ---- 認証情報ブロック ----
        var lblSep1 = new Label { Text = "─── 認証情報 (任意) ───", AutoSize = true, ForeColor = Color.SteelBlue, Font = new Font("Yu Gothic UI", 9f, FontStyle.Bold), Location = new Point(22, 250) };

        var lblUserId = new Label { Text = "ユーザー ID", AutoSize = true, Location = new Point(14, 285) };
        var txtUserId = new TextBox { Text = item.UserId ?? "", Location = new Point(160, 282), Width = 480 };

        var lblPw = new Label { Text = "パスワード", AutoSize = true, Location = new Point(14, 320) };
        // item.Password decrypts through PasswordVault to fill the box, which stays masked until
        // pwShowBtn toggles it.
        var pwText = new TextBox { Text = item.Password ?? "", Location = new Point(160, 317), Width = 410, UseSystemPasswordChar = true };
        var pwShowBtn = new Button { Text = "表示", Location = new Point(575, 313), Width = 65, Height = 28 };
        pwShowBtn.Click += (_, _) =>
        {
            // Flips the masking and relabels the button to name the next action.
            pwText.UseSystemPasswordChar = !pwText.UseSystemPasswordChar;
            pwShowBtn.Text = pwText.UseSystemPasswordChar ? "表示" : "隠す";
        };

        var lblPwNote = new Label
        {
            Text = "パスワードは Windows DPAPI で暗号化して保存 (このユーザーアカウントのみ復号可)。別 PC / 別ユーザーでは復号できません — その時は下の「パスワードヒント」が手がかりになります。",
            AutoSize = true,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8.5f, FontStyle.Italic),
            MaximumSize = new Size(620, 0),
            Location = new Point(22, 350)
        };

        var lblPwHint = new Label { Text = "パスワードヒント", AutoSize = true, Location = new Point(14, 400) };
        var txtPwHint = new TextBox { Text = item.PasswordHint ?? "", Location = new Point(160, 397), Width = 480 };

        var lblPwHintNote = new Label
        {
            Text = "別 PC へ持ち出した時の合言葉。パスワード本体は書かず、思い出す手がかりだけ書く (例: 「いつもの 4 桁 + 末尾記号」)。平文 JSON に保存されます。",
            AutoSize = true,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8.5f, FontStyle.Italic),
            MaximumSize = new Size(620, 0),
            Location = new Point(22, 430)
        };

        var lblAuth = new Label { Text = "Authenticator", AutoSize = true, Location = new Point(14, 480) };
        var cmbAuth = new ComboBox
        {
            Location = new Point(160, 477),
            Width = 480,
            DropDownStyle = ComboBoxStyle.DropDown,
            Text = item.AuthenticatorHint ?? ""
        };
        // The empty first entry lets the user choose none. DropDown style also accepts free text,
        // and that text is what gets saved.
        cmbAuth.Items.AddRange(["", "MS Authenticator", "Google Authenticator", "Authy", "SMS", "メールリンク"]);

        var lblAuthNote = new Label
        {
            Text = "多要素認証で「どのアプリのコードを使うか」のヒントだけ保存します。ワンタイムコードそのものは保存しません (毎回スマホアプリで生成)。",
            AutoSize = true,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8.5f, FontStyle.Italic),
            MaximumSize = new Size(620, 0),
            Location = new Point(22, 510)
        };

        var lblNotes = new Label { Text = "機密ノート", AutoSize = true, Location = new Point(14, 565) };
        // AcceptsReturn makes Enter insert a newline here instead of triggering the dialog's
        // AcceptButton.
        var txtNotes = new TextBox
        {
            Text = item.Notes ?? "",
            Location = new Point(160, 562),
            Width = 480,
            Height = 180,
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            AcceptsReturn = true,
            Font = new Font("Consolas", 9.5f)
        };
        var lblNotesNote = new Label
        {
            Text = "パスキー名 / リカバリコード一覧 / 予備の TOTP コードなど、複数行の機密情報を保存。Windows DPAPI で暗号化されます (このユーザーアカウントのみ復号可)。別 PC へ持ち出した時はパスワードヒント同様、内容は失われます。",
            AutoSize = true,
            ForeColor = Color.DimGray,
            Font = new Font("Yu Gothic UI", 8.5f, FontStyle.Italic),
            MaximumSize = new Size(620, 0),
            Location = new Point(22, 750)
        };

        // Setting DialogResult on the buttons closes the modal form with that result, with no
        // Click handlers.
        var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(478, 820), Width = 80, Height = 32 };
        var btnCancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point(566, 820), Width = 80, Height = 32 };

        dlg.Controls.AddRange(new Control[]
        {
            lblLabel, txtLabel, lblUrl, txtUrl, lblColor, colorSwatch, btnColor, btnDefaultColor,
            chkBold, chkUnderline, chkReverse, lblHint,
            lblSep1,
            lblUserId, txtUserId, lblPw, pwText, pwShowBtn, lblPwNote,
            lblPwHint, txtPwHint, lblPwHintNote,
            lblAuth, cmbAuth, lblAuthNote,
            lblNotes, txtNotes, lblNotesNote,
            btnOk, btnCancel
        });
        // Enter maps to OK and Esc to Cancel, except inside txtNotes, as noted above.
        dlg.AcceptButton = btnOk;
        dlg.CancelButton = btnCancel;

        // Any result but OK (Cancel, Esc, or closing the window) returns null and discards every
        // edit.
        if (dlg.ShowDialog(owner) != DialogResult.OK) return null;

        // The label is stored as typed: it is not trimmed and may be empty.
        item.Label = txtLabel.Text;
        item.Url = string.IsNullOrWhiteSpace(txtUrl.Text) ? null : txtUrl.Text.Trim();
        // A null picked leaves the link on the board default; a chosen colour is turned back into
        // an HTML colour string.
        item.TextColor = picked == null ? null : ColorTranslator.ToHtml(picked.Value);
        item.Bold = chkBold.Checked;
        item.Underline = chkUnderline.Checked;
        item.ReverseColors = chkReverse.Checked;
        // Blank user IDs become null; non-blank ones are kept untrimmed.
        item.UserId = string.IsNullOrWhiteSpace(txtUserId.Text) ? null : txtUserId.Text;
        // Assigning Password re-encrypts through the setter even when the text is unchanged; a
        // blank box passes null to it.
        item.Password = string.IsNullOrWhiteSpace(pwText.Text) ? null : pwText.Text;
        item.PasswordHint = string.IsNullOrWhiteSpace(txtPwHint.Text) ? null : txtPwHint.Text;
        item.AuthenticatorHint = string.IsNullOrWhiteSpace(cmbAuth.Text) ? null : cmbAuth.Text;
        // Notes go through the same encrypting setter; the lines are kept exactly as typed, apart
        // from blank input becoming null.
        item.Notes = string.IsNullOrWhiteSpace(txtNotes.Text) ? null : txtNotes.Text;
        return item;
    }
}
