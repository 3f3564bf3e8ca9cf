/*
 * Drives the Updater end to end through the repository's start-updater.sh. Fake .msi releases are
 * written to a temporary folder, and the script receives it in the RELEASES variable. The script's
 * output is gathered on a queue that WaitForLine scans without removing anything, so a line can be
 * awaited more than once. Dialogs are answered with xdotool by exact window title. Dispose stops
 * the Updater's mono child, waits for the script, and deletes the releases and every path a
 * download could land on.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Xunit;

namespace Tests;

/// <summary>
/// Runs the real Updater under Mono through README's start script, against the stand-in server, on
/// the DISPLAY that xvfb-run gives the test run.
/// </summary>
public class UpdaterTests : IDisposable
{
    // Mono and .NET on Linux share the common application data folder; the Updater names its download
    // folder there with a backslash, which MONO_IOMAP maps.
    private static readonly string CommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    private static readonly string DownloadFolder = Path.Combine(CommonAppData, "VelroTia", "Cytenia Sidekick");

    /// <summary>
    /// Also used by SignalRTests to locate the stub's build output.
    /// </summary>
    internal static readonly string Root = FindRoot(AppContext.BaseDirectory);
    private readonly string _releases = Directory.CreateTempSubdirectory().FullName;
    private readonly ConcurrentQueue<string> _output = new();
    private readonly List<string> _downloads = new();
    private Process _script;

    /// <summary>
    /// Walks up from the test binaries until a folder holds the solution file.
    /// </summary>
    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "CyteNia.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder));

    public void Dispose()
    {
        // Ending the Updater lets the start script stop its server and remove its run folder.
        if (_script is { HasExited: false })
        {
            // Kills only the script's mono children and waits for the script. If it still runs
            // after 30 seconds, the whole process tree is killed.
            Process.Start("pkill", $"-P {_script.Id} mono").WaitForExit();
            if (!_script.WaitForExit(30_000))
                _script.Kill(true);
        }

        Directory.Delete(_releases, true);
        _downloads.ForEach(File.Delete);
    }

    private string Release(string version, bool opens = true)
    {
        var name = $"Cytenia Sidekick {version}.msi";
        // 300,000 bytes of a repeating pattern give the download comparison real content to check.
        var bytes = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7)).ToArray();
        // The installer stand-in opens only a compound file, as an .msi is.
        if (opens)
            new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }.CopyTo(bytes, 0);
        File.WriteAllBytes(Path.Combine(_releases, name), bytes);
        // Records where the Updater would save this release, so Dispose removes it whether or not
        // it was downloaded.
        _downloads.Add(Path.Combine(DownloadFolder, name));
        return name;
    }

    private void Start(params string[] args)
    {
        var info = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(Root, "start-updater.sh"));
        args.ToList().ForEach(info.ArgumentList.Add);
        info.Environment["RELEASES"] = _releases;
        _script = Process.Start(info);
        _script.OutputDataReceived += (_, e) => _output.Enqueue(e.Data);
        _script.BeginOutputReadLine();
        // Standard error is read but ignored, which keeps its pipe drained.
        _script.BeginErrorReadLine();
    }

    private string WaitForLine(string start)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < TimeSpan.FromSeconds(90))
        {
            // FirstOrDefault leaves lines queued. The null-conditional check skips the null line
            // that marks the end of output.
            var line = _output.FirstOrDefault(x => x?.StartsWith(start) == true);
            if (line != null)
                return line;
            Thread.Sleep(200);
        }

        throw new TimeoutException($"No line starting with '{start}': {string.Join("\n", _output)}");
    }

    private static int XDoTool(string arguments)
    {
        using var xdotool = Process.Start("xdotool", arguments);
        // The --sync searches wait until the window appears, so the 90-second bound is what turns
        // a missing window into a failure.
        Assert.True(xdotool.WaitForExit(90_000));
        return xdotool.ExitCode;
    }

    private static void Act(string title, string action)
    {
        // ^ and $ anchor the title, so only a window with exactly this name is found; it is
        // focused before the action runs.
        XDoTool($"search --sync --onlyvisible --name \"^{title}$\" windowfocus --sync {action}");
    }

    private static void AnswerInfo()
    {
        Act("Info", "key Return");
        // Waits up to 30 seconds for the Info window to close; xdotool reports that no window was
        // found with a nonzero exit code.
        SpinWait.SpinUntil(() => XDoTool("search --onlyvisible --name ^Info$") != 0, 30_000);
    }

    [Fact]
    public void ForcedUpdateDownloadsInstallsAndStartsTheSidekick()
    {
        var name = Release("9.1.0.0");
        // A second, lower release is offered, and only the higher one is expected in the msiexec
        // line.
        Release("1.5.0.0");

        Start("forceupdate", "sidekickversion:1.0.0.0");

        var msiexec = WaitForLine("msiexec");
        Assert.Equal($"msiexec [/i] [{CommonAppData}/VelroTia\\Cytenia Sidekick/{name}] [/passive] [/qb] [/norestart]", msiexec);
        Assert.Equal(File.ReadAllBytes(Path.Combine(_releases, name)), File.ReadAllBytes(Path.Combine(DownloadFolder, name)));

        AnswerInfo();
        WaitForLine("edicloud:");
        // The script exits once the Updater ends after launching the Sidekick.
        Assert.True(_script.WaitForExit(30_000));
    }

    [Fact]
    public void AFailedInstallIsReportedAndTheSidekickIsNotStarted()
    {
        // Without the compound-file header, the installer step fails.
        Release("9.1.0.0", opens: false);

        Start("forceupdate", "sidekickversion:1.0.0.0");

        WaitForLine("msiexec");
        Act("Error", "key Return");
        // The script still running after five seconds, with no "edicloud:" line, shows that the
        // Sidekick was not launched after the error.
        Assert.False(_script.WaitForExit(5_000));
        Assert.DoesNotContain(_output, x => x?.StartsWith("edicloud:") == true);
    }

    [Fact]
    public void NothingIsDownloadedWhenTheLatestVersionIsNotNewerAndTheButtonChecksAgain()
    {
        var name = Release("0.9.0.0");

        Start("forceupdate", "sidekickversion:1.0.0.0");

        AnswerInfo();
        // "Check for updates" sits at the bottom right of the window.
        Act("Cytenia Sidekick Updater", "mousemove --window %1 331 104 click 1");
        AnswerInfo();
        Assert.False(File.Exists(Path.Combine(DownloadFolder, name)));
        Assert.DoesNotContain(_output, x => x?.StartsWith("msiexec") == true);
    }
}
