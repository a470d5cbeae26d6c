using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class SetupTests : IDisposable
{
    // Mono takes LocalApplicationData from XDG_DATA_HOME, so Install writes here and not in a real profile.
    readonly string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly string dir;

    public SetupTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        dir = Path.Combine(data, "Programs", "SOLVANEX-Weblink");
    }

    public void Dispose()
    {
        if (Directory.Exists(data))
        {
            Directory.Delete(data, true);
        }
    }

    static byte[] Resource(string name)
    {
        using (Stream resource = typeof(Setup).Assembly.GetManifestResourceStream(name))
        using (MemoryStream output = new MemoryStream())
        {
            resource.CopyTo(output);
            return output.ToArray();
        }
    }

    // Install is private, so it is called through reflection as the button calls it; what it throws
    // is handed back. Under Mono it throws at the shortcut step (no COM), after the app is in place.
    static Exception Install(Setup setup)
    {
        try
        {
            typeof(Setup).GetMethod("Install", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(setup, null);
            return null;
        }
        catch (TargetInvocationException failure)
        {
            return failure.InnerException;
        }
    }

    [Fact]
    public void WindowShowsLogoTextAndInstallButton()
    {
        using (Setup setup = new Setup())
        {
            setup.Show();
            Assert.Equal("SOLVANEX-Weblink Setup", setup.Text);
            Assert.NotNull(setup.Controls.OfType<PictureBox>().Single().Image);
            Assert.StartsWith("Install SOLVANEX-Weblink for your Windows account.", setup.Controls.OfType<Label>().Single().Text);
            Assert.Equal("Install SOLVANEX-Weblink", setup.Controls.OfType<Button>().Single().Text);
        }
    }

    [Fact]
    public void InstallPutsTheCarriedAppInPlaceFreshAndOverAnOlderExe()
    {
        string exe = Path.Combine(dir, "SOLVANEX-Weblink.exe");
        using (Setup setup = new Setup())
        {
            Install(setup);
            Assert.Equal(Resource("app"), File.ReadAllBytes(exe));
            Assert.Equal(new[] { exe }, Directory.GetFiles(dir));

            File.WriteAllBytes(exe, new byte[] { 1, 2, 3 });
            Install(setup);
            Assert.Equal(Resource("app"), File.ReadAllBytes(exe));
            Assert.Equal(new[] { exe }, Directory.GetFiles(dir));
        }
    }

    [Fact]
    public void InstallRefusesWhileTheAppRuns()
    {
        // Mono names a process after the runtime binary it runs in, so the stand-in that Setup carries
        // is run in a copy of the runtime under the app's name, as the app's own exe is named on Windows.
        Directory.CreateDirectory(data);
        string runtime = Path.Combine(data, "SOLVANEX-Weblink");
        string app = Path.Combine(data, "SOLVANEX-Weblink.exe");
        File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
        File.WriteAllBytes(app, Resource("app"));
        using (Process running = Process.Start(runtime, "\"" + app + "\""))
        using (Setup setup = new Setup())
        {
            try
            {
                Assert.True(SpinWait.SpinUntil(() => Process.GetProcessesByName("SOLVANEX-Weblink").Length > 0, 10000));
                Assert.Equal("Close SOLVANEX-Weblink before installing or updating.", Install(setup).Message);
                Assert.False(Directory.Exists(dir));
            }
            finally
            {
                running.Kill();
            }
        }
    }

    [Fact]
    public void UninstallScriptRemovesTheFolderAndTheShortcut()
    {
        string home = Path.Combine(data, "home");
        string link = Path.Combine(home, "Desktop", "SOLVANEX-Weblink.lnk");
        string script = Path.Combine(dir, "Uninstall.ps1");
        Directory.CreateDirectory(Path.GetDirectoryName(link));
        Directory.CreateDirectory(dir);
        File.WriteAllText(link, "");
        File.WriteAllBytes(Path.Combine(dir, "SOLVANEX-Weblink.exe"), Resource("app"));
        File.WriteAllBytes(script, Resource("uninstall"));

        ProcessStartInfo start = new ProcessStartInfo("pwsh", "-NoProfile -File \"" + script + "\"")
        {
            UseShellExecute = false,
            WorkingDirectory = data
        };
        // The desktop folder that pwsh finds is $HOME/Desktop.
        start.EnvironmentVariables["HOME"] = home;
        using (Process pwsh = Process.Start(start))
        {
            pwsh.WaitForExit();
            Assert.Equal(0, pwsh.ExitCode);
        }
        Assert.False(Directory.Exists(dir));
        Assert.False(File.Exists(link));
    }
}
