/*
 * Drives checking for and installing updates of the companion application from one window. On load
 * and on each button click, CheckVersions reads the installed version, then fetches the latest
 * version and its installer URL from the API gateway with a bearer token, and compares the two.
 * When the latest version is newer, and the user confirms or the force-update flag is set, the
 * form downloads the .msi into the common app-data folder. It then runs the installer with
 * msiexec, relaunches the application and exits. The version strings, download URL and local
 * installer path are fields shared between these steps, so each step relies on earlier ones having
 * filled them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Handlers;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyteNia.Tools.Sidekick.Updater.DTOs.Responses;
using CyteNia.Tools.Sidekick.Updater.Infrastructure.Helpers;
using Flurl.Http;
using Timer = System.Windows.Forms.Timer;

namespace CyteNia.Tools.Sidekick.Updater;

public partial class MainForm : Form
{
    /// <summary>
    /// Base executable name without extension; set once in the constructor and used to find the
    /// installed .exe.
    /// </summary>
    string _sidekickAppName = "";
    private string _latestVersion = "";
    private string _latestVersionUrl = "";
    private string _installedFullPath = "";
    private string _installedVersion = "";
    /// <summary>
    /// Local path of the installer; set by IsAlreadyDownloaded or DownloadUpdateAsync and read by
    /// InstallUpdate.
    /// </summary>
    private string _updateFilePath = "";

    public MainForm()
    {
        InitializeComponent();
        SetSidekickAppName();
    }

    /// <summary>
    /// Runs the full check as soon as the form loads; the button click runs the same path again.
    /// </summary>
    private async void MainForm_Load(object sender, EventArgs e)
    {
        await CheckVersions();
    }

    private void SetSidekickAppName()
    {
        // Only the first call sets the name; the instance suffix in parentheses is added only when
        // instanceName is non-blank.
        if (string.IsNullOrWhiteSpace(_sidekickAppName))
        {
            var name = "Cytenia Sidekick";

            var instanceName = "";
            if (!string.IsNullOrWhiteSpace(instanceName))
                _sidekickAppName = $"{name} ({instanceName})";
            else _sidekickAppName = name;
        }
    }

    /// <summary>
    /// The installed version must be read first, because CheckForUpdatesAsync parses
    /// _installedVersion.
    /// </summary>
    private async Task CheckVersions()
    {
        GetInstalledVersion();
        await CheckForUpdatesAsync();
    }

    private void GetInstalledVersion()
    {
        try
        {
            lblInstalledVerValue.Text = "Loading...";

            // A version passed on the command line takes precedence, so the executable is not
            // inspected at all in that case.
            if (!string.IsNullOrWhiteSpace(Program.CurrentVersion))
            {
                _installedVersion = lblInstalledVerValue.Text = Program.CurrentVersion;
                return;
            }

            // Looks for the executable next to the updater itself. A missing file ends in the
            // catch, which shows Error in the label and logs without a dialog.
            _installedFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{_sidekickAppName}.exe");
            var versionInfo = FileVersionInfo.GetVersionInfo(_installedFullPath);

            _installedVersion = lblInstalledVerValue.Text = $"{versionInfo.FileVersion}";
        }
        catch (Exception ex)
        {
            lblInstalledVerValue.Text = "Error";
            ex.LogElmah();
        }
    }

    private async Task CheckForUpdatesAsync()
    {
        try
        {
            // Disabled while the gateway call runs, so a second click cannot start an overlapping
            // check.
            btnCheckUpdates.Enabled = false;

            await GetLatestVersionAsync();

            btnCheckUpdates.Enabled = true;

            // Also reached after GetLatestVersionAsync has shown its own error dialog, when no
            // earlier check stored a version.
            if (string.IsNullOrWhiteSpace(_latestVersion))
            {
                MessageBox.Show("Latest version not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Version parsing throws on an empty or malformed string, for example when the
            // installed version could not be read; the catch then logs the error and shows its
            // message.
            var installedVer = new Version(_installedVersion);
            var latestVer = new Version(_latestVersion);

            // Versions are compared component by component: 2.1.0 against 2.0.9 is greater, so the
            // prompt appears. Only Yes proceeds; No and Cancel do nothing.
            if (latestVer.CompareTo(installedVer) > 0)
            {
                if (Program.ForceUpdate || MessageBox.Show(
                        "There is a new version available for download. Do you want to download and install now?",
                        "Update", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
                    await DownloadUpdateAsync();
            }
            else if (latestVer.CompareTo(installedVer) == 0)
            {
                MessageBox.Show("You are already using the latest version.", "Info", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("You are using a newer version than the latest version.", "Info", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }
        catch (Exception ex)
        {
            ex.LogElmah(true);
        }
    }

    /// <summary>
    /// Looks in the common app-data folder for an .msi whose name matches the last segment of the
    /// download URL, ignoring case. For example, a URL path /files/Setup.msi matches setup.MSI. A
    /// match is stored in _updateFilePath.
    /// </summary>
    private bool IsAlreadyDownloaded()
    {
        try
        {
            var files = Directory.GetFiles(Config.CommonAppDataLocation, "*.msi", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var url = new Uri(_latestVersionUrl);
                var serverFileName = Path.GetFileName(url.LocalPath);
                if (fileName.ToLower() != serverFileName.ToLower()) continue;
                _updateFilePath = file;
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            ex.LogElmah();
            return false;
        }
    }

    private async Task DownloadUpdateAsync()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_latestVersionUrl))
            {
                MessageBox.Show("Latest version url not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Any earlier copy of the same installer is deleted, so the file is always downloaded
            // fresh.
            if (IsAlreadyDownloaded())
                DeleteDownloadedFiles();

            btnCheckUpdates.Enabled = false;

            // Wraps the normal handler so receive progress can be reported; redirects are
            // followed, so the URL may point at a redirecting location.
            var messageHandler = new ProgressMessageHandler(
                new HttpClientHandler
                {
                    AllowAutoRedirect = true
                });

            progressBar.Visible = lblProgressBar.Visible = true;
            lblProgressBar.Text = "Downloading...";

            // Progress events may arrive off the UI thread, so control updates are marshalled to
            // it with BeginInvoke and Invoke.
            messageHandler.HttpReceiveProgress += (_, args) =>
            {
                double transferred = args.BytesTransferred;
                double totalBytes = args.TotalBytes.GetValueOrDefault();

                // Without a Content-Length there is no total, so the bar is left unchanged instead
                // of dividing by zero.
                if (totalBytes <= 0)
                    return;

                // 512 of 2048 bytes gives 25.0, which is truncated to 25; at 100 the label
                // switches to the completion text.
                var progress = transferred / totalBytes * 100;
                var percentageInt = (int)progress;

                progressBar.BeginInvoke(new Action(() => { progressBar.Value = percentageInt; }));

                lblProgressBar.Invoke(new MethodInvoker(() =>
                {
                    lblProgressBar.Text = $"Downloading... {percentageInt}%";

                    if (percentageInt >= 100)
                        lblProgressBar.Text = "Download completed.";
                }));
            };

            var uri = new Uri(_latestVersionUrl);
            var fileName = Path.GetFileName(uri.LocalPath);
            // The local file keeps the server's file name, which is also what IsAlreadyDownloaded
            // and DeleteDownloadedFiles match on.
            _updateFilePath = Path.Combine(Config.CommonAppDataLocation, fileName);

            using var client = new HttpClient(messageHandler);

            // With the default completion option, GetAsync buffers the whole body before
            // returning, so the progress events finish before this line completes.
            using var result = await client.GetAsync(uri);

            btnCheckUpdates.Enabled = true;

            if (result.IsSuccessStatusCode)
            {
                // The whole installer is held in memory and written in one call, overwriting any
                // file with that name.
                var content = await result.Content.ReadAsByteArrayAsync();
                File.WriteAllBytes(_updateFilePath, content);

                if (File.Exists(_updateFilePath))
                {
                    if (Program.ForceUpdate || MessageBox.Show("Update downloaded successfully. Do you want to install now?",
                            "Update", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) == DialogResult.Yes)
                        InstallUpdate();
                }
                else
                {
                    MessageBox.Show("Update download failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("Update download failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        catch (Exception ex)
        {
            // Re-enabled here because an exception before the response arrives skips the re-enable
            // above.
            btnCheckUpdates.Enabled = true;
            ex.LogElmah(true);
        }
    }

    /// <summary>
    /// Deletes each .msi in the folder whose name matches the download URL's file name, ignoring
    /// case; other installers are kept.
    /// </summary>
    private void DeleteDownloadedFiles()
    {
        try
        {
            var files = Directory.GetFiles(Config.CommonAppDataLocation, "*.msi", SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var url = new Uri(_latestVersionUrl);
                var serverFileName = Path.GetFileName(url.LocalPath);
                if (fileName.ToLower() == serverFileName.ToLower())
                    File.Delete(file);
            }
        }
        catch (Exception ex)
        {
            ex.LogElmah();
        }
    }

    private void InstallUpdate()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_updateFilePath))
            {
                MessageBox.Show("Update file not found.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            TopLevel = false;

            // msiexec is taken from System32 under the Windows folder. /i installs the file,
            // /passive and /qb show only progress, and /norestart suppresses a reboot.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\msiexec.exe"),
                    Arguments = $"/i \"{_updateFilePath}\" /passive /qb /norestart",
                    UseShellExecute = true,
                    CreateNoWindow = true
                }
            };

            process.Start();
            // Blocks the UI thread until the installer exits, so ExitCode can be read below.
            process.WaitForExit();

            TopLevel = true;

            // A failed or cancelled install keeps the Updater open for another try. 3010 is a
            // finished install that waits for a restart, which /norestart leaves to the user.
            if (process.ExitCode != 0 && process.ExitCode != 3010)
            {
                MessageBox.Show("Update installation failed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            MessageBox.Show("Update installed successfully.", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);

            // The application is relaunched before Application.Exit, so the new version starts as
            // the updater closes.
            StartSidekick();
            Application.Exit();
        }
        catch (Exception ex)
        {
            ex.LogElmah(true);
        }
    }

    private void StartSidekick()
    {
        try
        {
            // With UseShellExecute the shell resolves this target through its registered handler.
            // A failure is logged and shown, but the exit that follows in InstallUpdate still
            // happens.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "edicloud:"
                    , UseShellExecute = true
                }
            };

            process.Start();
        }
        catch (Exception ex)
        {
            ex.LogElmah(true);
        }
    }

    /// <summary>
    /// Fetches the latest version and installer URL from the gateway's main/sidekick/version path,
    /// authenticated with a bearer token.
    /// </summary>
    private async Task GetLatestVersionAsync()
    {
        try
        {
            lblCurrentVerValue.Text = "Loading...";

            var accessToken = await GetAccessTokenAsync();

            var url = Config.AppSettings.CyteniaApiGatewayUrl
                .WithOAuthBearerToken(accessToken)
                .AppendPathSegment("main")
                .AppendPathSegment("sidekick")
                .AppendPathSegment("version");

            // AllowAnyHttpStatus stops Flurl from throwing on error statuses, so an error reply is
            // still read as JSON; a reply without Version shows Not found.
            var response = await url
                .AllowAnyHttpStatus()
                .GetJsonAsync<GetSidekickVersionResponse>();

            // When an exception occurs earlier, these fields keep the values from any previous
            // check.
            _latestVersion = response?.Version;
            _latestVersionUrl = response?.Url;

            lblCurrentVerValue.Text = !string.IsNullOrWhiteSpace(_latestVersion) ? _latestVersion : "Not found";
        }
        catch (Exception ex)
        {
            lblCurrentVerValue.Text = "Error";
            ex.LogElmah(true);
        }
    }

    /// <summary>
    /// Discards the expiry, so a new token is requested on every check.
    /// </summary>
    private async Task<string> GetAccessTokenAsync()
    {
        var authResult = await AuthenticationHelper.AuthenticateAsync();
        return authResult.Item1;
    }

    private async void btnCheckUpdates_Click(object sender, EventArgs e)
    {
        await CheckVersions();
    }
}
