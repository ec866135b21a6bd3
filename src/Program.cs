using System.Windows.Forms;

namespace CaldaVio;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Application.Run(new MainForm());
    }
}
