/*
 * Installs an app for the current Windows user from a small setup dialog. When the single button
 * is clicked, it copies an embedded executable into a folder under local application data and
 * creates desktop and Start-menu shortcuts to it. It then writes an embedded uninstall script
 * beside the executable and registers an uninstall entry under the current user's registry hive.
 * The constructor builds the controls, and the click handler runs Install and reports either
 * success or the exception message. Install runs its steps in order, so a failure partway leaves
 * the earlier steps in place.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

internal class Setup : Form
{
    /// <summary>
    /// Install folder, used by Install for the executable, the shortcuts' working directory, the
    /// uninstall script and the registry InstallLocation.
    /// </summary>
    string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "SOLVANEX-Weblink");

    public Setup()
    {
        Text = "SOLVANEX-Weblink Setup";
        ClientSize = new Size(520, 350);
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        BackColor = Color.White;
        Font = new Font("Segoe UI", 10);
        // Reuses the setup executable's own associated icon for the window.
        Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        Controls.Add(new PictureBox
        {
            Left = 30,
            Top = 15,
            Width = 460,
            Height = 155,
            SizeMode = PictureBoxSizeMode.Zoom,
            Image = Image.FromStream(typeof(Setup).Assembly.GetManifestResourceStream("logo"))
        });

        Controls.Add(new Label
        {
            Left = 30,
            Top = 185,
            Width = 460,
            Height = 65,
            Text = "Install SOLVANEX-Weblink for your Windows account.\nOpen the portal directly. No activation code required."
        });

        Button button;
        Controls.Add(button = new Button
        {
            Left = 30,
            Top = 265,
            Width = 460,
            Height = 45,
            Text = "Install SOLVANEX-Weblink"
        });

        // Any exception from Install, including the running-process check, is shown as its message
        // and the dialog stays open for a retry; only success closes it.
        button.Click += (sender, args) =>
        {
            try
            {
                Install();
                MessageBox.Show(
                    "SOLVANEX-Weblink installed. Use the desktop shortcut to open the portal.",
                    Text
                );
                Close();
            }
            catch (Exception failure)
            {
                MessageBox.Show(
                    "Installation failed: " + failure.Message,
                    Text
                );
            }
        };
    }

    void Install()
    {
        // GetProcessesByName matches the name without ".exe", so this finds a running copy of the
        // installed executable before it is overwritten.
        if (Process.GetProcessesByName("SOLVANEX-Weblink").Length > 0)
        {
            throw new Exception("Close SOLVANEX-Weblink before installing or updating.");
        }

        Directory.CreateDirectory(dir);

        string exe = Path.Combine(dir, "SOLVANEX-Weblink.exe");
        // Copying into a ".new" file first leaves any existing executable untouched until the
        // whole resource has been written.
        string staged = exe + ".new";

        using (
            Stream resource =
                typeof(Setup).Assembly.GetManifestResourceStream("app")
        )
        using (FileStream output = File.Create(staged))
        {
            resource.CopyTo(output);
        }

        if (File.Exists(exe))
        {
            // File.Replace swaps the staged file over the existing one, and null means no backup
            // copy is kept; File.Move is used otherwise because it throws when the target already
            // exists.
            File.Replace(staged, exe, null);
        }
        else
        {
            File.Move(staged, exe);
        }

        string[] folders =
        {
            Environment.GetFolderPath(
                Environment.SpecialFolder.DesktopDirectory
            ),
            Environment.GetFolderPath(
                Environment.SpecialFolder.Programs
            )
        };

        // WScript.Shell is created through COM by ProgID, and dynamic resolves CreateShortcut and
        // the link properties at run time.
        Type shellType = Type.GetTypeFromProgID("WScript.Shell");
        dynamic shell = Activator.CreateInstance(shellType);

        foreach (string folder in folders)
        {
            dynamic link = shell.CreateShortcut(
                Path.Combine(folder, "SOLVANEX-Weblink.lnk")
            );

            link.TargetPath = exe;
            link.WorkingDirectory = dir;
            // The ",0" suffix selects the first icon resource inside the executable.
            link.IconLocation = exe + ",0";
            link.Save();
        }

        using (
            Stream resource =
                typeof(Setup).Assembly.GetManifestResourceStream("uninstall")
        )
        using (
            FileStream output =
                File.Create(Path.Combine(dir, "Uninstall.ps1"))
        )
        {
            resource.CopyTo(output);
        }

        // CreateSubKey opens the key if it already exists, so a reinstall overwrites the same
        // values.
        using (
            RegistryKey registry =
                Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Uninstall\SOLVANEX-Weblink"
                )
        )
        {
            registry.SetValue("DisplayName", "SOLVANEX-Weblink");
            registry.SetValue("DisplayVersion", "2.0.1");
            registry.SetValue("DisplayIcon", exe);
            registry.SetValue("InstallLocation", dir);
            // This is the command Windows runs from its installed-apps list; the script path is
            // quoted so a folder containing spaces still works.
            registry.SetValue(
                "UninstallString",
                "powershell.exe -NoProfile -ExecutionPolicy Bypass -File \"" +
                Path.Combine(dir, "Uninstall.ps1") + "\""
            );
            // Setting NoModify and NoRepair to 1 hides the Modify and Repair options for this
            // entry.
            registry.SetValue("NoModify", 1);
            registry.SetValue("NoRepair", 1);
        }
    }

    /// <summary>
    /// WinForms and the WScript.Shell COM object both need a single-threaded apartment on the UI
    /// thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new Setup());
    }
}
