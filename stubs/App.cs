// Stands in for the SOLVANEX-Weblink app that Setup installs, a separate program that is not part of
// this project: it shows one message and runs until that is closed, so that it can be seen running.
using System.Windows.Forms;

internal static class App
{
    static void Main()
    {
        MessageBox.Show("Stand-in for the installed SOLVANEX-Weblink app.", "SOLVANEX-Weblink");
    }
}
