/*
 * Installs the app for the current user from resources embedded in this setup program. It stops
 * running copies, extracts the executable and the SSH library into a per-user programs folder,
 * adds a desktop shortcut and a per-user autostart entry, then launches the installed program.
 * Errors in the process-stopping, library, shortcut and registry steps are swallowed. Any other
 * failure, such as a missing embedded executable, skips the remaining steps and shows in a message
 * box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

internal static class SetupProgram
{
    [STAThread]
    static void Main()
    {
        try
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string installRoot = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs", "MeldeTo");
            Directory.CreateDirectory(installRoot);
            string exePath = Path.Combine(installRoot, "MeldeTo.exe");
            // сначала остановить текущий экземпляр(он с/заглушен и держит файл занятым)
            try
            {
                foreach (var p in Process.GetProcessesByName("MeldeTo"))
                {
                    // Skips this process, so a setup that itself runs under the same name does not
                    // kill itself.
                    if (p.Id == Process.GetCurrentProcess().Id) continue;
                    // Waits at most 50 × 100 ms = 5 seconds per process for it to exit.
                    try { p.Kill(); for (int i = 0; i < 50 && !p.HasExited; i++) System.Threading.Thread.Sleep(100); } catch { }
                }
                System.Threading.Thread.Sleep(400);
            }
            catch { }

            // File.Create overwrites any earlier copy.
            Extract("MeldeTo.exe", exePath);
            try { Extract("Renci.SshNet.dll", Path.Combine(installRoot, "Renci.SshNet.dll")); } catch { }
            // ярлык на рабочем столе
            try
            {
                object shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "MeldeTo.lnk");
                object sc = shell.GetType().InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { lnk });
                sc.GetType().InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { exePath });
                sc.GetType().InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { installRoot });
                sc.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);
            }
            catch { }
            try
            {
                using (RegistryKey run = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                {
                    // The quotes keep a path with spaces intact, and /tray is passed to the
                    // program at each logon.
                    if (run != null) run.SetValue("MeldeTo", "\"" + exePath + "\" /tray");
                }
            }
            catch { }
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = exePath;
            psi.WorkingDirectory = installRoot;
            psi.UseShellExecute = true;
            Process.Start(psi);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.ToString(), "MeldeTo Setup");
        }
    }

    /// <summary>
    /// Copies the embedded resource whose name ends with suffix to dest in 64 KB chunks.
    /// </summary>
    private static void Extract(string suffix, string dest)
    {
        Assembly asm = Assembly.GetExecutingAssembly();
        string res = null;
        foreach (string n in asm.GetManifestResourceNames())
        {
            // If several names match, the last one listed wins.
            if (n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase) || n == suffix) res = n;
        }
        if (res == null) throw new FileNotFoundException("MeldeTo.exe missing inside setup.");
        using (Stream s = asm.GetManifestResourceStream(res))
        using (FileStream f = File.Create(dest))
        {
            if (s == null) throw new FileNotFoundException("resource");
            byte[] buf = new byte[65536];
            int n;
            while ((n = s.Read(buf, 0, buf.Length)) > 0) f.Write(buf, 0, n);
        }
    }
}
