/*
 * Tool form: the user picks a folder and it writes an HTML file listing that folder's tree
 * recursively (folders and their files as nested lists, names HTML-encoded) into the data folder,
 * then shows where the file was written.
 */
using System.Drawing;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace CaldaVio;

public sealed class RecursiveListForm : Form
{
    private readonly TextBox _folderTextBox;
    private readonly Label _resultLabel;

    public RecursiveListForm()
    {
        Text = "RecursiveList — ファイルツリー HTML 生成";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ClientSize = new Size(560, 150);

        var lblFolder = new Label { Text = "フォルダ", AutoSize = true, Location = new Point(14, 18) };
        _folderTextBox = new TextBox { Location = new Point(80, 15), Width = 370 };
        var btnBrowse = new Button { Text = "参照...", Location = new Point(458, 12), Width = 88, Height = 28 };
        btnBrowse.Click += (_, _) =>
        {
            using var fbd = new FolderBrowserDialog { SelectedPath = _folderTextBox.Text };
            if (fbd.ShowDialog(this) == DialogResult.OK) _folderTextBox.Text = fbd.SelectedPath;
        };
        var btnGenerate = new Button { Text = "HTML 生成", Location = new Point(80, 52), Width = 120, Height = 30 };
        btnGenerate.Click += (_, _) => Generate();
        _resultLabel = new Label { AutoSize = true, MaximumSize = new Size(530, 0), Location = new Point(14, 94) };
        var btnClose = new Button { Text = "閉じる", DialogResult = DialogResult.Cancel, Location = new Point(466, 52), Width = 80, Height = 30 };

        Controls.AddRange(new Control[] { lblFolder, _folderTextBox, btnBrowse, btnGenerate, _resultLabel, btnClose });
        AcceptButton = btnGenerate;
        CancelButton = btnClose;
    }

    private void Generate()
    {
        var folder = _folderTextBox.Text.Trim();
        if (!Directory.Exists(folder))
        {
            _resultLabel.Text = "フォルダが見つかりません: " + folder;
            return;
        }

        var root = new DirectoryInfo(folder);
        var html = new StringBuilder();
        html.AppendLine("<!DOCTYPE html>");
        html.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(root.Name) + "</title></head><body>");
        html.AppendLine("<h1>" + WebUtility.HtmlEncode(root.FullName) + "</h1>");
        AppendTree(html, root, 0);
        html.AppendLine("</body></html>");

        var outputPath = Path.Combine(AppSettings.DefaultDataDir, "RecursiveList_" + root.Name + ".html");
        Directory.CreateDirectory(AppSettings.DefaultDataDir);
        File.WriteAllText(outputPath, html.ToString(), Encoding.UTF8);
        _resultLabel.Text = "出力しました: " + outputPath;
    }

    private static void AppendTree(StringBuilder html, DirectoryInfo dir, int depth)
    {
        var indent = new string(' ', depth * 2);
        html.AppendLine(indent + "<ul>");
        foreach (var sub in dir.GetDirectories().OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
        {
            html.AppendLine(indent + "<li>" + WebUtility.HtmlEncode(sub.Name) + "/");
            AppendTree(html, sub, depth + 1);
            html.AppendLine(indent + "</li>");
        }
        foreach (var file in dir.GetFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
        {
            html.AppendLine(indent + "<li>" + WebUtility.HtmlEncode(file.Name) + "</li>");
        }
        html.AppendLine(indent + "</ul>");
    }
}
