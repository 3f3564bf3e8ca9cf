/*
 * Coordinates local editing of cloud files: incoming protocol links are merged into
 * `_externalArgs`, and the last one is parsed and then opened. Opening a file means recording it
 * through the file handlers, downloading it when no local copy exists, and launching a dedicated
 * Office application that is registered in `_openedApps` by full path. Office before-close events
 * come back to `HandleBeforeCloseApp`, which either discards the file (unlock, then delete the
 * local record and copy) or passes it to `AttachToWorker`. `AttachToWorker` uploads saved files on
 * a `BackgroundWorker` through `UploadFileAsync`, or marks them Pending. Every status change goes
 * through `UpdateFileStatus`, which keeps the `_openedFiles` id set in step and refreshes the
 * reused `FilesListWindow`. Startup runs an update check first, and a file is opened only when no
 * update was launched.
 */
using AutoMapper;
using CyteNia.Services.SignalR.Infrastructure.Interfaces;
using CyteNia.Tools.Sidekick.Handlers.FileHandlers;
using CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers;
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Infrastructure.EventHandlerArgs;
using CyteNia.Tools.Sidekick.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick.Infrastructure.Helpers;
using CyteNia.Tools.Sidekick.ViewModels;
using Flurl;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;
using Keyboard = System.Windows.Input.Keyboard;
using MessageBox = System.Windows.MessageBox;
using Task = System.Threading.Tasks.Task;

namespace CyteNia.Tools.Sidekick.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private App App => (App)Application.Current;
        /// <summary>
        /// Protocol links still to handle, with no case-insensitive duplicates; the last entry is
        /// the next one opened, and it is removed once handled or when sign-in fails.
        /// </summary>
        private string[] _externalArgs;
        private readonly IUserPreferenceQueryHandler _userPreferenceQH;
        private readonly IUserPreferenceCommandHandler _userPreferenceCH;
        private readonly IFileCommandHandler _fileCH;
        private readonly IFileQueryHandler _fileQH;
        private readonly IMapper _mapper;
        private readonly ISignalRServiceBusHelper _signalRServiceBusHelper;
        private FilesListWindow _filesListWindow;
        /// <summary>
        /// Used as a set of file ids currently being worked on, since every value is null;
        /// `OpenFile` skips any id found here, entries are added on Opened or upload and removed on
        /// Failed or removal.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, object> _openedFiles = new ConcurrentDictionary<Guid, object>();
        /// <summary>
        /// Maps a local full path to the Office application object launched for it, so a document's
        /// close or `CloseDocumentApp` can quit that instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _openedApps = new ConcurrentDictionary<string, object>();

        public MainWindow(IFileCommandHandler fileCommandHandler,
            IFileQueryHandler fileQH,
            IUserPreferenceQueryHandler userPreferenceQH,
            IUserPreferenceCommandHandler userPreferenceCH,
            ISignalRServiceBusHelper signalRServiceBusHelper,
            IMapper mapper)
        {
            InitializeComponent();

            _fileCH = fileCommandHandler;
            _fileQH = fileQH;
            _userPreferenceQH = userPreferenceQH;
            _userPreferenceCH = userPreferenceCH;
            _signalRServiceBusHelper = signalRServiceBusHelper;
            _mapper = mapper;

            // Makes this window the application's main window even though it is resolved through
            // dependency injection rather than from the startup URI.
            Application.Current.MainWindow = this;

            // Removing before adding leaves at most one subscription of this window's handler;
            // `OnClosing` removes it again.
            App.SignInCompleted -= App_SignInCompleted;
            App.SignInCompleted += App_SignInCompleted;
        }

        /// <summary>
        /// On success the pending link is opened first and the list window is then shown as not
        /// user-initiated. On failure only the last link is dropped, so the rejected file is not
        /// retried while earlier links remain.
        /// </summary>
        private async void App_SignInCompleted(object sender, SignInEventArgs e)
        {
            if (e.Success)
            {
                await ReadArgsAndOpenFile();

                ShowListWindow(false);
            }
            else
            {
                if (_externalArgs?.Any() == true) //Discart current opening file
                {
                    // Example: links [a, b] become [a]; the same pop as in `ReadArgsAndOpenFile`.
                    List<string> newArgs = _externalArgs.ToList();
                    newArgs.RemoveAt(newArgs.Count - 1);
                    _externalArgs = newArgs.ToArray();
                }
            }
        }

        /// <summary>
        /// Merges links into `_externalArgs` and falls back to the process command line when `args`
        /// is null. Example: existing [`&lt;p&gt;1`], args [app.exe, `&lt;P&gt;1`, `&lt;p&gt;2`]
        /// gives [`&lt;p&gt;1`, `&lt;p&gt;2`]: app.exe lacks the protocol prefix and `&lt;P&gt;1`
        /// matches ignoring case.
        /// </summary>
        private void SetArguments(string[] args = null)
        {
            args = args ?? Environment.GetCommandLineArgs();

            // Empty input leaves `_externalArgs` as it was, which may still be null.
            if (args == null || args.Length == 0)
            {
                return;
            }

            // Input made only of blank strings is ignored as a whole.
            if (args.Any(x => !string.IsNullOrWhiteSpace(x)))
            {
                var previousArgs = _externalArgs?.ToList() ?? new List<string>();

                foreach (var arg in args)
                {
                    // Both tests lower-case their strings, so duplicates and the protocol prefix
                    // are matched without regard to case.
                    if (!previousArgs.Any(x => x.ToLower() == arg.ToLower()) 
                        && arg.ToLower().StartsWith(Config.CyteniaCloudProtocol.ToLower()))
                    {
                        previousArgs.Add(arg);
                    }
                }

                _externalArgs = previousArgs.ToArray();
            }
        }

        /// <summary>
        /// Shared entry point for startup and later link hand-offs. When nobody is signed in it
        /// only starts sign-in; the stored link stays queued, and `App_SignInCompleted` opens it
        /// after a successful sign-in.
        /// </summary>
        public async Task PrepareOpenFileAsync(string[] args = null)
        {
            SetArguments(args);

            if (!await AuthenticationHelper.IsUserSignedInAsync()) //Open sign in when doesnt have any accounts
            {
                GoToSignIn();
            }
            else
            {
                // Preferences are loaded before the link is opened, because `OpenFile` compares
                // the link's account with the stored one.
                await App.SetUserPreferenceAsync();

                await ReadArgsAndOpenFile();
            }
        }

        /// <summary>
        /// Resolves `FilesListWindow` once from the service provider and then reuses it. After
        /// placing it at the mouse, `Left` is overridden to sit 60 px from the right edge of the
        /// work area; for example, a 1920 px wide work area and a 400 px window give 1460.
        /// </summary>
        public async void ShowListWindow(bool isInteracted = true)
        {
            _filesListWindow = _filesListWindow ?? App.ServiceProvider.GetRequiredService<FilesListWindow>();
            WindowHelper.SetPositionFromMouse(_filesListWindow);
            _filesListWindow.Left = SystemParameters.WorkArea.Width - _filesListWindow.Width - 60;

            // The list is reloaded only when its own authentication check passes; otherwise it is
            // shown as it was.
            if (await _filesListWindow.CheckAuthentication())
            {
                await _filesListWindow.Refresh();
            }

            // When opened by code rather than by the user, the window stays topmost and
            // `IgnoreDeactive` is set for the activation below.
            if (!isInteracted)
            {
                _filesListWindow.Topmost = true;
                _filesListWindow.IgnoreDeactive = true;
            }

            _filesListWindow.Show();
            _filesListWindow.Activate();

            // The flag is cleared 500 ms after activation; `Topmost` set above stays true.
            if (_filesListWindow.IgnoreDeactive)
            {
                await Task.Delay(500);
                _filesListWindow.IgnoreDeactive = false;
            }
        }

        public void CloseListWindow()
        {
            // Hiding keeps the instance, so `ShowListWindow` shows the same window again.
            _filesListWindow?.Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            App.SignInCompleted -= App_SignInCompleted;
        }

        //Needed so we can show Login Window on no AccessToken found
        protected override async void OnSourceInitialized(EventArgs e)
        {
            // Notifications are initialised before anything can show one. A true result from
            // `CheckForUpdates` means the updater was started and the app is closing, so no file
            // is opened in that case.
            NotificationHelper.Initialize();

            if (!await CheckForUpdates(false))
            {
                await PrepareOpenFileAsync();
            }

            // Because of the awaits above, this base call runs only after the update check and the
            // file preparation have finished, by which time the override has already returned
            // control to WPF.
            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Returns true only when the updater was copied and started; every other path, including
        /// any exception (logged), returns false. Versions are compared as `System.Version`, so
        /// 1.2.10 is newer than 1.2.9. Nothing is checked when nobody is signed in.
        /// </summary>
        public async Task<bool> CheckForUpdates(bool showIsUpToDate = true)
        {
            Cursor = Cursors.Wait;

            try
            {
                if (await AuthenticationHelper.IsUserSignedInAsync())
                {
                    CyteniaApiClient cyteniaApiClient = new CyteniaApiClient();
                    var cyteniaSidekickVersion = await cyteniaApiClient.GetVersion();

                    if (cyteniaSidekickVersion != null)
                    {
                        // A version string that `Version` cannot parse throws and ends in the
                        // catch block, returning false.
                        Version currentVersion = new Version(Config.Version);
                        Version newVersion = new Version(cyteniaSidekickVersion.Version);

                        if (newVersion > currentVersion)
                        {
                            // Only Yes continues; No and Cancel fall through to the false result.
                            var r = MessageBox.Show($"Cytenia Sidekick v.{newVersion} is available. Do you want to update now?", "New version available", MessageBoxButton.YesNoCancel, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);

                            if (r == MessageBoxResult.Yes)
                            {
                                string oidcClientId = "";
                                string updaterFullName = "Updater";

                                // A non-blank id is appended in parentheses, e.g. id abc gives the
                                // file name "Updater (abc).exe".
                                if (!string.IsNullOrWhiteSpace(oidcClientId))
                                {
                                    updaterFullName += $" ({oidcClientId})";
                                }

                                string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"{updaterFullName}.exe");

                                // If no updater exists next to the executable, nothing happens and
                                // the method returns false.
                                if (File.Exists(updaterPath))
                                {
                                    string destPath = Path.Combine(Config.CommonAppDataLocation, $"{updaterFullName}.exe");

                                    // The updater is copied into the common application data
                                    // folder, overwriting any earlier copy, and is started from
                                    // there.
                                    File.Copy(updaterPath, destPath, true);

                                    updaterPath = destPath;

                                    var info = new ProcessStartInfo(updaterPath);
                                    info.UseShellExecute = true;
                                    info.Arguments = $"forceupdate sidekickversion:{Config.Version}";

                                    // The application is closed before the updater starts; the
                                    // true result then stops `OnSourceInitialized` from opening a
                                    // file.
                                    App.Close();

                                    Process.Start(info);

                                    return true;
                                }
                            }
                        }
                        else if (showIsUpToDate)
                        {
                            // The up-to-date message appears only for checks that ask for it; the
                            // startup call passes false.
                            MessageBox.Show($"Cytenia Sidekick v.{currentVersion} is up to date.", "No updates available", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex, true);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }

            return false;
        }

        private void GoToSignIn()
        {
            App.GoToSignIn();
        }

        /// <summary>
        /// On success this reruns `PrepareOpenFileAsync` with the process command line; a failed
        /// sign-in is ignored.
        /// </summary>
        private async void SignInWindow_SignInCompleted(object sender, SignInEventArgs e)
        {
            if (e.Success)
            {
                await PrepareOpenFileAsync();
            }
        }

        /// <summary>
        /// A null stream writes nothing. Otherwise any existing file at the path is overwritten
        /// from the start of the stream, since the stream is rewound first, which needs a seekable
        /// stream.
        /// </summary>
        private void CreateFile(Stream file, string filePath)
        {
            if (file != null)
            {
                using var fileStream = System.IO.File.Create(filePath);
                file.Seek(0, SeekOrigin.Begin);
                file.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Uploads a locally edited file, then unlocks it; the local record and copy are removed
        /// only when both calls succeed, and otherwise the status becomes Failed. Exceptions are
        /// logged and also set Failed, and the wait cursor is cleared on every path. Nothing
        /// happens when nobody is signed in.
        /// </summary>
        public async Task UploadFileAsync(FileViewModel fileData)
        {
            try
            {
                if (await AuthenticationHelper.IsUserSignedInAsync())
                {
                    // The id is marked as busy before the upload, so `OpenFile` ignores the same
                    // file while it is being sent.
                    AddFileToDictionary(fileData.Id);

                    this.ShowWaitCursor(true);

                    //Check if file is open:
                    bool isLocked = false;
                    FileStream fileStream = null;

                    // An open with `FileShare.None` succeeds only when no other handle is open on
                    // the file; each failure is swallowed and retried at once, so the upload
                    // starts only after exclusive access is held.
                    do
                    {
                        try
                        {
                            fileStream = new FileStream(fileData.FullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                            fileStream.Position = 0;
                            // The flag means this process now holds the exclusive handle, which is
                            // what ends the loop.
                            isLocked = true;
                        }
                        catch (Exception)
                        {
                        }
                    } while (!isLocked);

                    // Disposed on leaving, also when the upload or unlock throws, so the file is
                    // not left locked.
                    using (fileStream)
                    if (fileStream != null)
                    {
                        await UpdateFileStatus(fileData.Id, FileStatus.Uploading);

                        var userData = await GetUserPreferences();

                        CyteniaApiClient cyteniaApiClient = new CyteniaApiClient(userData.AccountId);
                        // With `ConfigureAwait(false)`, the statements after this await may run on
                        // a thread-pool thread rather than the UI thread.
                        bool responseSuccessContent = await cyteniaApiClient.UpdateFileContentsAsync(fileStream, fileData).ConfigureAwait(false);
                        
                        //Remove lock 
                        bool responseSuccessFileData = await UnlockFileAsync(fileData).ConfigureAwait(false);

                        // Both results must be true; the non-short-circuit `&` makes no difference
                        // here, because both calls have already run.
                        if (responseSuccessContent & responseSuccessFileData)
                        {
                            // Removes the busy mark and the local record, then deletes the local
                            // copy after the delay in `DeleteFile`.
                            await RemoveFileAsync(fileData);

                            await RefreshFileList();

                            // Asks the service bus to refresh the cloud table for the file's
                            // account, environment, record and folder.
                            RefreshCloudFilesTable(fileData.AccountId, fileData.EnvironmentId, fileData.RecordId, fileData.FolderId);

                            NotificationHelper.ShowNotification($"{fileData.Name} successfully uploaded!");
                        }
                        else
                        {
                            await UpdateFileStatus(fileData.Id, FileStatus.Failed);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await UpdateFileStatus(fileData.Id, FileStatus.Failed);
                LogHelper.LogElmah(ex);
            }
            finally
            {
                this.ShowWaitCursor(false);
            }
        }

        /// <summary>
        /// Sends the file data through `UpdateFileAsync` under the stored account; the returned
        /// flag is what upload and discard treat as the lock being released.
        /// </summary>
        public async Task<bool> UnlockFileAsync(FileViewModel fileData)
        {
            var userData = await GetUserPreferences();

            CyteniaApiClient cyteniaApiClient = new CyteniaApiClient(userData.AccountId);
            return await cyteniaApiClient.UpdateFileAsync(fileData);
        }

        /// <summary>
        /// A null argument does nothing. The order is: busy mark, then local record, then
        /// optionally the file on disk.
        /// </summary>
        public async Task RemoveFileAsync(FileViewModel fileData, bool deleteFile = true)
        {
            if (fileData != null)
            {
                RemoveFileFromDictionary(fileData.Id);
                await _fileCH.DeleteAsync(fileData.Id);

                if (deleteFile)
                {
                    await DeleteFile(fileData.FullPath);
                }
            }
        }

        /// <summary>
        /// Deletes only paths that `IsSidekickFile` accepts, waiting 2 s on the thread pool first;
        /// any error, including one from the delete itself (which is awaited), is logged and not
        /// rethrown.
        /// </summary>
        public async Task DeleteFile(string filePath)
        {
            try
            {
                if (filePath.IsSidekickFile())
                {
                    await Task.Run(async () =>
                    {
                        await Task.Delay(2000); //Give time to close the app to ensure file is not in used
                        System.IO.File.Delete(filePath);
                    }).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex);
            }
        }

        /// <summary>
        /// Looks up the stored preferences of the signed-in user; upload, unlock and open all take
        /// the account id from here.
        /// </summary>
        public async Task<DTOs.Responses.GetUserPreferenceResponse> GetUserPreferences()
        {
            var userId = await AuthenticationHelper.GetUserIdAsync();
            return await _userPreferenceQH.GetAsync(userId);
        }

        /// <summary>
        /// Ignores a null file or one whose id is already busy. It rejects unsupported extensions
        /// and files of another account before showing the wait cursor, then records the file,
        /// downloads it only when no local copy exists, and launches the matching Office
        /// application. The final status is Opened (which marks the id busy) or Failed.
        /// </summary>
        public async Task OpenFile(FileViewModel fileData)
        {
            if (fileData != null && !FileIsOpened(fileData.Id))
            {
                if (!fileData.Extension.IsValidExtension())
                {
                    NotificationHelper.ShowNotification($"Unsupported file type: {fileData.Extension}");
                    return;
                }

                var userPreferences = await GetUserPreferences();

                // Compares the link's account with the account in the stored preferences, so a
                // link for another account is refused.
                if (userPreferences.AccountId != fileData.AccountId)
                {
                    MessageBox.Show($"You are not authorized to open {fileData.Name}.", "Unauthorized", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                this.ShowWaitCursor(true);

                if (!Directory.Exists(fileData.Location))
                {
                    Directory.CreateDirectory(fileData.Location);
                }

                // The file's environment becomes the user's current environment before anything is
                // recorded.
                await UpdateCurrentEnvironment(fileData.EnvironmentId);

                // Pending is the status `AttachToWorker` sets on a file whose record exists, so
                // such a file gets no new record and no Downloading state.
                if (fileData.Status != FileStatus.Pending)
                {
                    await AddFileToDb(fileData);
                    await UpdateFileStatus(fileData.Id, FileStatus.Downloading);
                }

                bool opened = false;
                CyteniaApiClient cyteniaApiClient = new CyteniaApiClient(userPreferences.AccountId);

                // An existing local copy is reopened as it is and not downloaded again, so local
                // changes survive a reopen.
                if (!File.Exists(fileData.FullPath))
                {
                    var file = await cyteniaApiClient.GetFileContentsAsync(fileData);
                    // On a failed download the record added above is removed; deleting the missing
                    // local path is harmless, since `File.Delete` ignores absent files.
                    if (file == null)
                    {
                        await RemoveFileAsync(fileData);
                        this.ShowWaitCursor(false);
                        MessageBox.Show($"Failed to download {fileData.Name} from Cytenia Cloud.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    CreateFile(file, fileData.FullPath);
                }

                // An extension that maps to none of the three applications leaves `opened` false,
                // so the file ends as Failed.
                var app = fileData.Extension.GetAppByExtension();

                switch (app)
                {
                    case ExternalApp.Excel:
                        opened = OpenExcelDoc(fileData.FullPath);
                        break;

                    case ExternalApp.Word:
                        opened = OpenWordDoc(fileData.FullPath);
                        break;

                    case ExternalApp.PowerPoint:
                        opened = OpenPowerPointDoc(fileData.FullPath);
                        break;
                }

                await UpdateFileStatus(fileData.Id, opened ? FileStatus.Opened : FileStatus.Failed);
                RefreshCloudFilesTable(fileData.AccountId, fileData.EnvironmentId, fileData.RecordId, fileData.FolderId);
                this.ShowWaitCursor(false);
            }
        }

        /// <summary>
        /// Runs the service-bus notification on the thread pool and returns without waiting for it;
        /// the contact id is always sent as `Guid.Empty`.
        /// </summary>
        public void RefreshCloudFilesTable(Guid accountId, Guid environmentId, Guid recordId, Guid folderId)
        {
            Task.Run(async () =>
            {
                Guid contactId = Guid.Empty;
                await _signalRServiceBusHelper.RefreshFilesTableAsync(accountId, environmentId, contactId, recordId, folderId);
            });
        }

        /// <summary>
        /// Takes the last queued link and pops it before opening, whether or not it parsed, so a
        /// malformed link is never retried.
        /// </summary>
        private async Task ReadArgsAndOpenFile()
        {
            if (_externalArgs.Length > 0)
            {
                var fileData = GetFileDataFromArgs(_externalArgs);

                List<string> newArgs = _externalArgs.ToList();
                newArgs.RemoveAt(newArgs.Count - 1);
                _externalArgs = newArgs.ToArray();

                if (fileData != null)
                {
                    await OpenFile(fileData);
                }
            }
        }

        public void AddFileToDictionary(Guid fileId)
        {
            // Adding an id that is already present changes nothing, since `TryAdd` returns false.
            _openedFiles.TryAdd(fileId, null);
        }

        public bool FileIsOpened(Guid fileId)
        {
            // Equivalent to a key lookup, done by scanning all entries.
            return _openedFiles.Any(x => x.Key == fileId);
        }

        public void RemoveFileFromDictionary(Guid fileId)
        {
            _openedFiles.TryRemove(fileId, out var _);
        }

        /// <summary>
        /// Maps the view model to a create request and stamps it with the signed-in user's id,
        /// which the mapping alone does not supply.
        /// </summary>
        private async Task AddFileToDb(FileViewModel newFile)
        {
            var request = _mapper.Map<DTOs.Requests.CreateFileRequest>(newFile);
            var userId = await AuthenticationHelper.GetUserIdAsync();
            request.UserId = userId;
            await _fileCH.AddAsync(request);
        }

        /// <summary>
        /// Creates a preference record for the signed-in user from the file's environment and
        /// account.
        /// </summary>
        private async Task AddUserPreferences(FileViewModel file)
        {
            var userId = await AuthenticationHelper.GetUserIdAsync();

            await _userPreferenceCH.AddAsync(new DTOs.Requests.CreateUserPreferenceRequest
            {
                UserId = userId,
                CurrentEnvironmentId = file.EnvironmentId,
                AccountId = file.AccountId
            });
        }

        /// <summary>
        /// Stores the environment as the current one in the signed-in user's preferences.
        /// </summary>
        private async Task UpdateCurrentEnvironment(Guid environmentId)
        {
            var userId = await AuthenticationHelper.GetUserIdAsync();
            await _userPreferenceCH.UpdateCurrentEnvironment(userId, environmentId);
        }

        private void AddAppToDictionary(string filePath, object app)
        {
            // Removing first makes the newest application win when the same path is opened again.
            RemoveAppFromDictionary(filePath);
            _openedApps.TryAdd(filePath, app);
        }

        private void RemoveAppFromDictionary(string filePath)
        {
            _openedApps.TryRemove(filePath, out var _);
        }

        private bool OpenWordDoc(string filePath)
        {
            // Each document gets a new Word instance. The close handler is attached before the
            // document opens, so its close always reaches `HandleBeforeCloseApp`; the window is
            // made visible only after the document has loaded.
            return OpenDoc(filePath, () =>
            {
                var app = new Microsoft.Office.Interop.Word.Application();
                app.DocumentBeforeClose += (Microsoft.Office.Interop.Word.Document doc, ref bool cancel) => HandleBeforeCloseApp(doc, ref cancel);
                app.Documents.Open(filePath);
                app.Visible = true;
                return app;
            });
        }

        private bool OpenExcelDoc(string filePath)
        {
            // Same pattern as Word: a new Excel instance per workbook, with the close handler
            // attached before opening.
            return OpenDoc(filePath, () =>
            {
                var app = new Microsoft.Office.Interop.Excel.Application();
                app.WorkbookBeforeClose += (Microsoft.Office.Interop.Excel.Workbook xls, ref bool cancel) => HandleBeforeCloseApp(xls, ref cancel);
                app.Workbooks.Open(filePath);
                app.Visible = true;
                return app;
            });
        }

        private bool OpenPowerPointDoc(string filePath)
        {
            // Same pattern for PowerPoint, except that visibility uses the Office tri-state value
            // rather than a bool.
            return OpenDoc(filePath, () =>
            {
                var app = new Microsoft.Office.Interop.PowerPoint.Application();
                app.PresentationBeforeClose += (Microsoft.Office.Interop.PowerPoint.Presentation ppt, ref bool cancel) => HandleBeforeCloseApp(ppt, ref cancel);
                app.Presentations.Open(filePath);
                app.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                return app;
            });
        }

        /// <summary>
        /// Each document opens in an Office application of its own, registered under the file's path
        /// so the document's close can quit it. False, and logged, when the application fails.
        /// </summary>
        private bool OpenDoc(string filePath, Func<object> openApp)
        {
            try
            {
                // The application is registered only if `openApp` returns; when opening the
                // document throws, nothing is added and the result is false.
                AddAppToDictionary(filePath, openApp());
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex);
                return false;
            }
        }

        /// <summary>
        /// Parses the last link. The protocol prefix is stripped and the query string from the
        /// first "?" is read. Example:
        /// `&lt;p&gt;open?name=a.docx&amp;id=G1&amp;eid=G2&amp;aid=G3&amp;rid=G4&amp;fid=G5&amp;ename=Dev`
        /// yields a file named a.docx with those GUIDs and environment name Dev. A missing or
        /// non-GUID id, eid, aid, rid or fid, a blank or non-plain name, or no "?" gives null;
        /// ename is optional.
        /// </summary>
        private FileViewModel GetFileDataFromArgs(string[] args)
        {
            var fileLink = args.LastOrDefault();
            if (!string.IsNullOrWhiteSpace(fileLink) && fileLink.Contains("?"))
            {
                fileLink = fileLink.Replace(Config.CyteniaCloudProtocol, "");
                // The substring runs from the first "?" to the end, e.g. "open?a=1" gives "?a=1".
                var urlData = Url.ParseQueryParams(fileLink.Substring(fileLink.IndexOf("?"), fileLink.Length - fileLink.IndexOf("?")));
                string name = urlData.FirstOrDefault("name")?.ToString();

                var hasFileId = Guid.TryParse(urlData.FirstOrDefault("id")?.ToString(), out Guid fileId);

                var hasEnvId = Guid.TryParse(urlData.FirstOrDefault("eid")?.ToString(), out var envId);
                var hasAccountId = Guid.TryParse(urlData.FirstOrDefault("aid")?.ToString(), out var accountId);
                var hasRecordId = Guid.TryParse(urlData.FirstOrDefault("rid")?.ToString(), out var recordId);
                var hasFolderId = Guid.TryParse(urlData.FirstOrDefault("fid")?.ToString(), out var folderId);

                string environmentName = urlData.FirstOrDefault("ename")?.ToString();

                // The name must be a bare file name, so the local path built from it stays inside
                // the target folder.
                if (!string.IsNullOrWhiteSpace(name) & hasFileId
                    && hasAccountId && hasEnvId && hasFolderId && hasRecordId
                    && IsPlainFileName(name))
                {
                    return new FileViewModel()
                    {
                        Name = name,
                        Id = fileId,
                        EnvironmentId = envId,
                        AccountId = accountId,
                        FolderId = folderId,
                        RecordId = recordId,
                        EnvironmentName = environmentName
                    };
                }
            }

            return null;
        }

        private static bool IsPlainFileName(string name)
        {
            // Examples: "a.docx" passes; "..", "sub\a.docx" and "a?.docx" fail, the last two
            // through invalid characters or `GetFileName` returning a different value.
            return name != "." && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && Path.GetFileName(name) == name;
        }

        private MessageBoxResult ShowUnsavedMessageBox(string fileName)
        {
            // Yes is the default button, and the box is shown on the default desktop, so it can
            // appear over the Office window.
            return MessageBox.Show($"Do you want to save the changes you made to {fileName}?", "Save changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly);
        }

        /// <summary>
        /// Runs for every document closed in a registered Office instance and ignores files that
        /// `IsSidekickFile` rejects. Unsaved files prompt: Yes saves, No discards, Cancel keeps the
        /// document open. Afterwards `closeFromWorker` chooses the discard path, `closing` quits
        /// the registered Word or Excel instance, and every other case goes to `AttachToWorker`
        /// with the saved state.
        /// </summary>
        private void HandleBeforeCloseApp(object docObj, ref bool cancel)
        {
            bool closeFromWorker = false;
            bool isSaved = false;
            bool closing = false;
            string filePath = "";
            bool isCyteniaFile = false;

            if (docObj is Microsoft.Office.Interop.Word.Document doc)
            {
                filePath = doc.FullName;
                isCyteniaFile = filePath.IsSidekickFile();

                if (!isCyteniaFile)
                {
                    return;
                }

                isSaved = doc.Saved;

                if (!isSaved && isCyteniaFile)
                {
                    // Word's own close is cancelled, and the document is closed here instead,
                    // either after saving or without saving.
                    cancel = closing = true;
                    var r = ShowUnsavedMessageBox(doc.Name);

                    switch (r)
                    {
                        case MessageBoxResult.Yes:
                            {
                                doc.Save();
                                ((Microsoft.Office.Interop.Word._Document)doc).Close(Type.Missing, Type.Missing, Type.Missing);
                                isSaved = true;
                                break;
                            }

                        case MessageBoxResult.No:
                            {
                                closeFromWorker = true;
                                ((Microsoft.Office.Interop.Word._Document)doc).Close(false, Type.Missing, Type.Missing);
                                break;
                            }

                        // Cancel, or any other answer, returns with `cancel` still true, so the
                        // document stays open.
                        default: return;
                    }
                }
            }
            else if (docObj is Microsoft.Office.Interop.Excel.Workbook xls)
            {
                filePath = xls.FullName;
                isCyteniaFile = filePath.IsSidekickFile();

                if (!isCyteniaFile)
                {
                    return;
                }

                isSaved = xls.Saved;

                if (!isSaved && isCyteniaFile)
                {
                    closing = true;
                    // Marking the workbook saved stops Excel from asking its own save question
                    // once this handler returns.
                    xls.Saved = true;
                    var r = ShowUnsavedMessageBox(xls.Name);

                    switch (r)
                    {
                        case MessageBoxResult.Yes:
                            xls.Save();
                            isSaved = true;
                            break;

                        case MessageBoxResult.No:
                            closeFromWorker = true;
                            break;

                        // Restores the unsaved flag and cancels, so the workbook stays open with
                        // its changes.
                        case MessageBoxResult.Cancel:
                            xls.Saved = false;
                            cancel = true;
                            return;
                    }
                }
            }
            else if (docObj is Microsoft.Office.Interop.PowerPoint.Presentation ppt)
            {
                filePath = ppt.FullName;
                isCyteniaFile = filePath.IsSidekickFile();

                if (!isCyteniaFile)
                {
                    return;
                }

                // PowerPoint reports `Saved` as a tri-state, so only `msoTrue` counts as saved.
                isSaved = ppt.Saved == Microsoft.Office.Core.MsoTriState.msoTrue;

                if (!isSaved && isCyteniaFile)
                {
                    var r = ShowUnsavedMessageBox(ppt.Name);

                    switch (r)
                    {
                        case MessageBoxResult.Yes:
                            ppt.Save();
                            ppt.Saved = Microsoft.Office.Core.MsoTriState.msoTrue;
                            isSaved = true;
                            break;

                        case MessageBoxResult.No:
                            // Marking the presentation saved lets it close without PowerPoint's
                            // own prompt; `closing` is never set in this branch, so the instance
                            // is not quit here.
                            ppt.Saved = Microsoft.Office.Core.MsoTriState.msoTrue;
                            closeFromWorker = true;
                            break;

                        default:
                            cancel = true;
                            ppt.Saved = Microsoft.Office.Core.MsoTriState.msoFalse;
                            return;
                    }
                }
            }

            if (closeFromWorker)
            {
                var fileName = Path.GetFileName(filePath);
                var dir = Path.GetDirectoryName(filePath);
                // Finds the local record by file name and folder, waiting synchronously for the
                // query.
                var file = _fileQH.GetAsync(fileName, dir).Result;
                var fileData = _mapper.Map<FileViewModel>(file);

                if (fileData != null)
                {
                    // Started without being awaited; the close continues while the unlock and
                    // removal run.
                    DiscardAsync().ConfigureAwait(false);

                    // The local record and file go only once the lock is released; otherwise the
                    // file stays, marked Failed, as after a failed upload.
                    async Task DiscardAsync()
                    {
                        try
                        {
                            if (await UnlockFileAsync(fileData))
                                await RemoveFileAsync(fileData);
                            else
                                await UpdateFileStatus(fileData.Id, FileStatus.Failed);
                        }
                        catch (Exception ex)
                        {
                            await UpdateFileStatus(fileData.Id, FileStatus.Failed);
                            LogHelper.LogElmah(ex);
                        }
                    }
                }
            }

            if (closing)
            {
                //Officially closing apps:
                var app = _openedApps.FirstOrDefault(x => x.Key == filePath);
                if (app.Key != null)
                {
                    var fileApp = app.Value;

                    if (fileApp is Microsoft.Office.Interop.Word.Application wordApp)
                    {
                        ((Microsoft.Office.Interop.Word._Application)wordApp).Quit(Type.Missing, Type.Missing, Type.Missing);
                    }
                    else if (fileApp is Microsoft.Office.Interop.Excel.Application xlsApp)
                    {
                        xlsApp.Quit();
                    }
                }
            }

            // Covers documents that were already saved when closed, as well as those saved through
            // Yes; for example, closing a saved Word document reaches here with `isSaved` true and
            // is uploaded.
            if (!closeFromWorker)
            {
                //Need to close file first to manipulate it with backgroundWorker
                AttachToWorker(filePath, isSaved).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Quits whichever of the three Office applications is registered under the file's local
        /// path; an unknown id or unregistered path does nothing. The registration itself is not
        /// removed here.
        /// </summary>
        public async Task CloseDocumentApp(Guid fileId)
        {
            var file = await _fileQH.GetAsync(fileId);
            var fileData = _mapper.Map<FileViewModel>(file);

            if (fileData != null)
            {
                var openedApp = _openedApps.FirstOrDefault(x => x.Key == fileData.FullPath);
                if (openedApp.Key != null)
                {
                    var fileApp = openedApp.Value;

                    if (fileApp is Microsoft.Office.Interop.Word.Application wordApp)
                    {
                        ((Microsoft.Office.Interop.Word._Application)wordApp).Quit(Type.Missing, Type.Missing, Type.Missing);
                    }
                    else if (fileApp is Microsoft.Office.Interop.Excel.Application xlsApp)
                    {
                        xlsApp.Quit();
                    }
                    else if (fileApp is Microsoft.Office.Interop.PowerPoint.Application pptApp)
                    {
                        pptApp.Quit();
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters the path, then acts on the local record. A saved file is uploaded on a
        /// `BackgroundWorker`, an unsaved one becomes Pending, and a path with no record has its
        /// local file deleted. Errors are logged and set Failed once the record's id is known.
        /// </summary>
        private async Task AttachToWorker(string filePath, bool saved)
        {
            Guid fileId = Guid.Empty;

            try
            {
                RemoveAppFromDictionary(filePath);

                var dir = Path.GetDirectoryName(filePath);
                var fileName = Path.GetFileName(filePath);

                var file = await _fileQH.GetAsync(fileName, dir);
                if (file != null)
                {
                    fileId = file.Id;

                    if (saved)
                    {
                        // The worker runs `SaveDocumentToCloud` on a thread-pool thread with the
                        // path as its argument.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += SaveDocumentToCloud;
                        worker.RunWorkerAsync(filePath);
                    }
                    else
                    {
                        await UpdateFileStatus(file.Id, FileStatus.Pending);
                    }
                }
                else
                {
                    await DeleteFile(filePath);
                }
            }
            catch (Exception ex)
            {
                if (fileId != Guid.Empty)
                {
                    await UpdateFileStatus(fileId, FileStatus.Failed);
                }
                LogHelper.LogElmah(ex);
            }
        }

        /// <summary>
        /// Opened marks the id busy and Failed clears it, while other statuses leave the set alone.
        /// The status is then stored and the list window is refreshed.
        /// </summary>
        private async Task UpdateFileStatus(Guid fileId, FileStatus status)
        {
            switch (status)
            {
                case FileStatus.Opened:
                    AddFileToDictionary(fileId);
                    break;

                case FileStatus.Failed:
                    RemoveFileFromDictionary(fileId);
                    break;
            }

            // With `ConfigureAwait(false)`, the refresh below may run off the UI thread.
            await _fileCH.UpdateStatusAsync(fileId, status).ConfigureAwait(false);
            await RefreshFileList();
        }

        private async Task RefreshFileList()
        {
            // Does nothing until `ShowListWindow` has created the list window.
            if (_filesListWindow != null)
            {
                await _filesListWindow.Refresh().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// `DoWork` handler for uploads started by `AttachToWorker`. Being `async void`, it lets
        /// the worker finish at its first await while the lookup and upload continue afterwards.
        /// `UploadFileAsync` handles its own errors, so this catch covers the lookup and the
        /// mapping.
        /// </summary>
        private async void SaveDocumentToCloud(object sender, DoWorkEventArgs e)
        {
            Guid fileId = Guid.Empty;

            try
            {
                var filePath = e.Argument as string;

                var dir = Path.GetDirectoryName(filePath);
                var fileName = Path.GetFileName(filePath);

                var file = await _fileQH.GetAsync(fileName, dir);
                var fileData = _mapper.Map<FileViewModel>(file);

                if (fileData != null)
                {
                    fileId = fileData.Id;
                    await UploadFileAsync(fileData);
                }
            }
            catch (Exception ex)
            {
                if (fileId != Guid.Empty)
                {
                    await UpdateFileStatus(fileId, FileStatus.Failed);
                }
                LogHelper.LogElmah(ex);
            }
        }
    }
}
