// Stand-in for MeldeTo, the application that Setup installs; its real source is not part of this project.
// It opens one window and keeps running until that window is closed.
using System;
using System.Windows.Forms;

internal static class MeldeToProgram
{
    [STAThread]
    static void Main()
    {
        Application.Run(new Form { Text = "MeldeTo" });
    }
}
