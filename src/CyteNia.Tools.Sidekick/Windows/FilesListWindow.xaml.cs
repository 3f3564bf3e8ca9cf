/*
 * Shows the signed-in user's files in a popup window, or a sign-in panel when no user is signed
 * in. On initialization and after a successful sign-in, it reads the user's preference record,
 * fetches files for the stored account and current environment, maps them into view models and
 * corrects stale open statuses. Upload, discard, open and update actions are passed to the
 * MainWindow reached through App.MainWindow. The window listens to App.SignInCompleted from
 * construction until it closes. It asks the main window to close it when it loses focus, unless
 * IgnoreDeactive is set.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AutoMapper;
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick.Infrastructure.Helpers;
using CyteNia.Tools.Sidekick.Handlers.FileHandlers;
using CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataFormats = System.Windows.DataFormats;
using DragDrop    = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using File = System.IO.File;
using Grid = System.Windows.Controls.Grid;

namespace CyteNia.Tools.Sidekick.Windows
{

    /// <summary>
    /// Interaction logic for FilesListWindow.xaml
    /// </summary>
    public partial class FilesListWindow
    {
        private readonly IMapper _mapper;
        /// <summary>
        /// Read from DataContext on every access, so it is null unless DataContext holds a
        /// FileListWindowViewModel by the time GetFiles updates the list.
        /// </summary>
        private ViewModels.FileListWindowViewModel _viewModel => DataContext as ViewModels.FileListWindowViewModel;
        private readonly IFileQueryHandler _fileQH;
        private readonly IUserPreferenceQueryHandler _userPreferenceQH;
        /// <summary>
        /// When true, OnDeactivated returns early and the window stays open after losing focus.
        /// </summary>
        public bool IgnoreDeactive;

        /// <summary>
        /// Resolved on every access and null when the application's main window is not a
        /// MainWindow.
        /// </summary>
        private MainWindow _parentMainWindow => App.MainWindow as MainWindow;

        private App App => Application.Current.GetApp();


        public FilesListWindow(IFileQueryHandler fileQH, IUserPreferenceQueryHandler userPreferenceQH, IMapper mapper)
        {
            InitializeComponent();
            CalculateSize();

            // Removing the handler before adding it means this instance holds at most one
            // subscription; OnClosed removes it again.
            App.SignInCompleted -= App_SignInCompleted;
            App.SignInCompleted += App_SignInCompleted;

            _fileQH = fileQH;
            _mapper = mapper;
            _userPreferenceQH = userPreferenceQH;
        }

        public async Task Refresh()
        {
            await GetFiles();
        }

        /// <summary>
        /// Returns true when signed in and switches between the sign-in panel and the list. Only
        /// the signed-out branch collapses grid_EmptyState; when signed in, the empty state is left
        /// for ShowList to decide after loading.
        /// </summary>
        public async Task<bool> CheckAuthentication()
        {
            var HasntLogin = !await AuthenticationHelper.IsUserSignedInAsync();
            if (HasntLogin)
            {
                panel_SignIn.Visibility = Visibility.Visible;
                scrollView_List.Visibility = Visibility.Collapsed;
                dDownItem_SignIn.Visibility = Visibility.Visible;
                dDownItem_SignOut.Visibility = Visibility.Collapsed;
                grid_EmptyState.Visibility = Visibility.Collapsed;
                dDownItem_CheckUpdates.Visibility = Visibility.Collapsed;
            }
            else
            {
                panel_SignIn.Visibility = Visibility.Collapsed;
                scrollView_List.Visibility = Visibility.Visible;
                dDownItem_SignIn.Visibility = Visibility.Collapsed;
                dDownItem_SignOut.Visibility =Visibility.Visible;
                dDownItem_CheckUpdates.Visibility = Visibility.Visible;
            }
        
            return !HasntLogin;
        }
        
        /// <summary>
        /// Does nothing when no user is signed in. Files are fetched only when a preference record
        /// exists with a non-empty UserId and CurrentEnvironmentId; otherwise showList stays false
        /// and the empty state is shown.
        /// </summary>
        private async Task GetFiles()
        {
            if (await AuthenticationHelper.IsUserSignedInAsync())
            {
                await ShowProgressRing(true);

                var showList = false;

                var userId = await AuthenticationHelper.GetUserIdAsync();
                var userPreference = await _userPreferenceQH.GetAsync(userId);

                if (userPreference != null && userPreference.UserId != Guid.Empty && userPreference.CurrentEnvironmentId != Guid.Empty)
                {
                    var filesResult = await _fileQH.GetAllAsync(userPreference.AccountId, userPreference.CurrentEnvironmentId);
                    // The empty-state decision comes from the handler result before mapping, so an
                    // empty result shows the empty-state grid.
                    showList = filesResult.Any();
                    var list = _mapper.Map<List<ViewModels.FileViewModel>>(filesResult);

                    // The bound collection is cleared and refilled on the UI thread; Invoke blocks
                    // until the whole list is rebuilt.
                    Dispatcher.Invoke(() =>
                    {
                        _viewModel.Files.Clear();
                        foreach (var item in list)
                        {
                            // A stored Opened or Uploading status can be stale. For example, an
                            // item marked Opened whose document the main window no longer reports
                            // as open, but whose file still exists on disk, becomes Pending and so
                            // gets the action menu. If the file is gone, the status is kept.
                            var docIsOpened =
                                item.Status == FileStatus.Opened || item.Status == FileStatus.Uploading;

                            if (docIsOpened)
                            {
                                var fileStillExists = File.Exists(item.FullPath);
                                var docIsReallyClosed = !_parentMainWindow.FileIsOpened(item.Id);

                                if (docIsReallyClosed && fileStillExists)
                                {
                                    item.Status = FileStatus.Pending;
                                }
                            }

                            _viewModel.Files.Add(item);
                        }

                    });
                }

                // The ring is hidden and the list or empty state chosen even when the preference
                // check skipped the fetch.
                await ShowProgressRing(false);

                ShowList(showList);
            }
        }

        /// <summary>
        /// Shows either the list or the empty-state grid, never both.
        /// </summary>
        private void ShowList(bool show)
        {
            Dispatcher.Invoke(() =>
            {
                scrollView_List.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                grid_EmptyState.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        /// <summary>
        /// Ring and overlay are toggled together, and awaiting InvokeAsync ensures the change is
        /// queued on the UI thread before loading continues.
        /// </summary>
        private async Task ShowProgressRing(bool show)
        {
            await Dispatcher.InvokeAsync(() =>
            {
                progressRing.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                progressRingOverlay.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            });
        }   

        /// <summary>
        /// The base call runs first so the window finishes initializing, then files are loaded only
        /// if the sign-in check passes.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
       
            var isUserSignedIn = await CheckAuthentication();
            if (isUserSignedIn)
            {
                await GetFiles();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        /// <summary>
        /// Detaching here stops the application from calling into a closed window on later
        /// sign-ins.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            App.SignInCompleted -= App_SignInCompleted;
            base.OnClosed(e);
        }

        /// <summary>
        /// Closing is left to the main window through CloseListWindow, run on this window's
        /// dispatcher.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            if (IgnoreDeactive)
                return;

            Dispatcher.Invoke(() => _parentMainWindow.CloseListWindow());
        }

        /// <summary>
        /// A failed sign-in leaves the window as it is; on success the list panel is shown and
        /// files are reloaded.
        /// </summary>
        private async void App_SignInCompleted(object sender, Infrastructure.EventHandlerArgs.SignInEventArgs e)
        {
            if (e.Success)
            {
               
                await Dispatcher.InvokeAsync(() =>
                {
                    panel_SignIn.Visibility = Visibility.Collapsed;
                    scrollView_List.Visibility = Visibility.Visible;
                });

                await GetFiles();
            }
        }
        
        /// <summary>
        /// Sizes relative to the primary screen: on 1920x1080 the window becomes 480 wide and 648
        /// high.
        /// </summary>
        private void CalculateSize()
        {
            Width = SystemParameters.PrimaryScreenWidth * 0.25;
            Height = SystemParameters.PrimaryScreenHeight * 0.6;
        }
  
        private void GoToSignIn()
        {            
            App.GoToSignIn();
        }

        private void bttn_Settings_Click(object sender, RoutedEventArgs e)
        {
           
        }
        
        /// <summary>
        /// The menu is found two levels above the button (Button, then Grid, then Border). It opens
        /// only for Failed, Pending or Opened files; for other statuses such as Uploading, IsOpen
        /// is set to false. Each MenuItem gets the clicked file as DataContext so the menu click
        /// handlers can read it.
        /// </summary>
        private void bttn_FileAction_Click(object sender, RoutedEventArgs e)
        {
            var button = e.OriginalSource as Button;

            if (button == null)
                return;
    
            var file = button.DataContext as ViewModels.FileViewModel;

            var showMenu = file.Status == FileStatus.Failed || 
                           file.Status == FileStatus.Pending || 
                           file.Status == FileStatus.Opened;

            if (button.Parent is Grid grid)
            {
                if (grid.Parent is Border border)
                {
                    if (border.ContextMenu != null)
                    {
                        if (showMenu)
                        {
                            foreach (var item in border.ContextMenu.Items)
                            {
                                var menutItem = item as MenuItem;

                                if (menutItem != null)
                                {
                                    menutItem.DataContext = file;
                                }
                            }

                            // Positions the menu relative to the file list control rather than the
                            // row's border.
                            border.ContextMenu.PlacementTarget = listControl_Files;
                        }

                        border.ContextMenu.IsOpen = showMenu;
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the file attached to the menu item through the main window; any exception is
        /// logged through LogHelper instead of propagating.
        /// </summary>
        private async void menuItem_UploadVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (sender as MenuItem);
                var fileViewModel = item.DataContext as ViewModels.FileViewModel;

                await _parentMainWindow.UploadFileAsync(fileViewModel);
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex, true);
            }
        }

        /// <summary>
        /// Steps run in a fixed order: remove the local file (the second argument is true only for
        /// Pending files), unlock it, close its document application, then refresh the main
        /// window's cloud files table for the file's account, environment, record and folder. The
        /// list refreshes even when no file was attached.
        /// </summary>
        private async void menuItem_DiscardVersion_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (sender as MenuItem);
                ViewModels.FileViewModel? file = item.DataContext as ViewModels.FileViewModel;

                if (file != null)
                {
                    await _parentMainWindow.RemoveFileAsync(file, file.Status == FileStatus.Pending);
                    await _parentMainWindow.UnlockFileAsync(file);
                    await _parentMainWindow.CloseDocumentApp(file.Id);
                    _parentMainWindow.RefreshCloudFilesTable(file.AccountId, file.EnvironmentId, file.RecordId, file.FolderId);
                }
             
                await Refresh();
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex, true);
            }
        }
      
        private async void menuItem_OpenFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (sender as MenuItem);
                var fileViewModel = item.DataContext as ViewModels.FileViewModel;

                // Opening is handled by the main window; failures are logged like the other menu
                // actions.
                await _parentMainWindow.OpenFile(fileViewModel);
            }
            catch (Exception ex)
            {
                LogHelper.LogElmah(ex, true);
            }
        }

        private void bttn_SignIn_Click(object sender, RoutedEventArgs e)
        {         
            GoToSignIn();
        }

        private async void dDownItem_SignOut_Click(object sender, RoutedEventArgs e)
        {
            // The account id is reset before signing out. CheckAuthentication then switches the
            // window back to the sign-in panel.
            App.ResetAccountId();

            await AuthenticationHelper.SignOutAsync();
            await CheckAuthentication();
        }

        private void dDownItem_SignIn_Click(object sender, RoutedEventArgs e)
        {
            GoToSignIn();
        }

        private async void dDownItem_CheckUpdates_Click(object sender, RoutedEventArgs e)
        {
            // The update check runs in the main window.
            await _parentMainWindow.CheckForUpdates(true);
        }

        
    }
}
