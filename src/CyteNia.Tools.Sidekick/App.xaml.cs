/*
 * Bootstraps a single-instance WPF desktop app. The constructor creates the per-user data folders,
 * loads embedded JSON settings, builds the dependency container and migrates the local database,
 * all before any window exists. OnStartup claims a per-user named mutex. A second launch writes
 * its command-line arguments, encrypted as JSON, to a dump file and shuts down, while the first
 * instance polls that file and passes the arguments to the main window. Sign-in uses a reused
 * dialog; a successful sign-in caches the account id and saves a user preference before
 * SignInCompleted is re-raised.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using CyteNia.Services.SignalR.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.Handlers.FileHandlers;
using CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers;
using CyteNia.Tools.Sidekick.Infrastructure.Helpers;
using CyteNia.Tools.Sidekick.Windows;
using BriteRa.Services.SqlServer.Repositories;

namespace CyteNia.Tools.Sidekick
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Events

        /// <summary>
        /// Raised after the sign-in window reports completion; for a successful sign-in, only after
        /// SetUserPreferenceAsync has finished.
        /// </summary>
        public event SignInWindow.SignInCompletedEventHandler SignInCompleted;

        #endregion

        #region Properties

        public IConfiguration Configuration { get; private set; }

        public IServiceProvider ServiceProvider { get; private set; }
        #endregion

        #region Members

        /// <summary>
        /// Kept open for the process lifetime so the named mutex keeps existing and later launches
        /// detect it.
        /// </summary>
        private Mutex _instanceMutex;
        private SignInWindow _signInWindow;
        private MainWindow _mainWindow;
        /// <summary>
        /// Handoff file between instances: a second launch writes it in OnStartup and FilesListener
        /// in the first instance consumes it.
        /// </summary>
        private string _dumpFilePath = Path.Combine(Config.UserAppDataLocation, "dump.bin");
        /// <summary>
        /// Guid.Empty means no account is cached; SetUserPreferenceAsync sets it and ResetAccountId
        /// clears it.
        /// </summary>
        private Guid _accountId = Guid.Empty;
        #endregion

        #region Constructors

        public App()
        {
            // Order matters: Initialize reads the Syncfusion license through Config.AppSettings,
            // which needs the Configuration that ConfigureServices assigns.
            ConfigureServices();
            Initialize();
        }

        #endregion

        #region Methods

        private void ConfigureServices()
        {
            //base folders
            if (!Directory.Exists(Config.UserAppDataLocation))
            {
                // The folders are created first so the database initialisation below and the dump
                // file have a location to use.
                Directory.CreateDirectory(Config.UserAppDataLocation);
            }
            if (!Directory.Exists(Config.CommonAppDataLocation))
            {
                Directory.CreateDirectory(Config.CommonAppDataLocation);
            }
            if (!Directory.Exists(Config.FilesLocation))
            {
                Directory.CreateDirectory(Config.FilesLocation);
            }


            //configuration
            string env = "Local";
            env = "Production";
            // The name must match an embedded resource exactly; with env "Production" it is
            // CyteNia.Tools.Sidekick.appsettings.Production.json.
            string json = "CyteNia.Tools.Sidekick.appsettings." + env + ".json";
            Configuration = new ConfigurationBuilder()
            .AddJsonStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(json))
            .Build();


            //services
            var services = new ServiceCollection();
            ConfigureServices(services);
            // Registers the code-page encodings outside the default set so Encoding.GetEncoding
            // can resolve them anywhere in the process.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            ServiceProvider = services.BuildServiceProvider();

            //migration
            using (var scope = ServiceProvider.CreateScope())
            {
                // AppDbContext is registered as scoped, so it is resolved inside a scope and
                // disposed with it once migration finishes.
                var dbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();
                dbContext.InitDbFile();
                // Applies pending migrations so the schema is current before any handler uses the
                // context.
                dbContext.Database.Migrate();
            }
        }

        private void ConfigureServices(ServiceCollection services)
        {
            #region Inject windows

            //dependency injection
            services.AddSingleton(x => Configuration);
            services.AddAutoMapper(typeof(App));
            // Windows are singletons, so OnStartup and GoToSignIn get the same instance for the
            // app lifetime.
            services.AddSingleton<MainWindow>();
            services.AddSingleton<SignInWindow>();
            services.AddSingleton<FilesListWindow>();

            #endregion

            #region Inject Services

            #region EntityFramework

            services.AddDbContext<AppDbContext>((Action<DbContextOptionsBuilder>)null, ServiceLifetime.Scoped);
            // Open generic registration: each closed IGenericRepository<,> resolves to the
            // matching GenericRepository<,>, with one instance per type pair.
            services.AddSingleton(typeof(IGenericRepository<,>), typeof(GenericRepository<,>));

            #endregion

            #region SignalR

            services.AddSignalRServiceBusHelper(x =>
            {
                // GetConnectionString reads ConnectionStrings:AzureStorageConnection from the
                // loaded JSON.
                x.ConnectionString = Configuration.GetConnectionString("AzureStorageConnection");
            });

            #endregion

            #region Handlers Services

            services.AddSingleton<IFileQueryHandler, FileQueryHandler>();
            services.AddSingleton<IFileCommandHandler, FileCommandHandler>();
            services.AddSingleton<IUserPreferenceCommandHandler, UserPreferenceCommandHandler>();
            services.AddSingleton<IUserPreferenceQueryHandler, UserPreferenceQueryHandler>();

            #endregion

            #endregion
        }

        private void Initialize()
        {
            // Get syncfusion license from appsettings
            SyncfusionLicenseProvider.RegisterLicense(Config.AppSettings.SyncfusionLicense);

            //Authentication Init
            Sidekick.Infrastructure.Helpers.AuthenticationHelper.Initialize();

            //Attach exception handler
            DispatcherUnhandledException -= App_DispatcherUnhandledException;
            // Removing the handler first ensures it is never attached twice.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// Cancelling the close keeps the singleton window reusable; Dispose detaches this handler
        /// before closing the window for real.
        /// </summary>
        private void _signInWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // We don't want to close the SignInWindow instance. Perhaps we will get it later.
            e.Cancel = true;

            _signInWindow.Hide();
        }

        private async void SignInWindow_SignInCompleted(object sender,
            Sidekick.Infrastructure.EventHandlerArgs.SignInEventArgs e)
        {
            // A failed sign-in skips the preference step but still raises the event, so listeners
            // see the result.
            if (e.Success)
            {
                await SetUserPreferenceAsync();
            }

            SignInCompleted?.Invoke(this, e);
        }


        public void OpenListWindow()
        {
            // Dispatcher.Invoke lets callers on any thread reach the UI; after Close, _mainWindow
            // is null and nothing happens.
            Dispatcher.Invoke(() =>
            {
                _mainWindow?.ShowListWindow(true);
            });
        }

        public async Task SetUserPreferenceAsync()
        {
            // Runs only while no account id is cached; once one is set, the method does nothing
            // until ResetAccountId clears it.
            var isSignedIn = _accountId == Guid.Empty;
            if (isSignedIn)
            {
                isSignedIn = await Sidekick.Infrastructure.Helpers.AuthenticationHelper.IsUserSignedInAsync();
            }

            if (isSignedIn)
            {
                //get account
                var apiClient = new Sidekick.Infrastructure.CyteniaApiClient();
                var account = await apiClient.GetUserAccountAsync();
                //get user
                var user = await Sidekick.Infrastructure.Helpers.AuthenticationHelper.GetUserIdAsync();
                if (account != null)
                {
                    //set id global
                    this._accountId = account.Account.Id;
                    var envId = Guid.Empty;
                    // The first environment becomes the current one; with none, Guid.Empty is
                    // stored.
                    if (account.Account.Environments?.Any() ?? false)
                    {
                        envId = account.Account.Environments.FirstOrDefault().Id;
                    }

                    await ServiceProvider.GetRequiredService<IUserPreferenceCommandHandler>()
                        .AddAsync(new Sidekick.DTOs.Requests.CreateUserPreferenceRequest
                        {
                            UserId = user,
                            CurrentEnvironmentId = envId,
                            AccountId = account.Account.Id
                        });
                }
            }
        }

        public void ResetAccountId()
        {
            _accountId = Guid.Empty;
        }

        public void GoToSignIn()
        {
            if (_signInWindow == null)
            {
                // Handlers are removed before being added so each one runs only once per event.
                _signInWindow = ServiceProvider.GetRequiredService<SignInWindow>();
                _signInWindow.SignInCompleted -= SignInWindow_SignInCompleted;
                _signInWindow.SignInCompleted += SignInWindow_SignInCompleted;
                _signInWindow.Closing -= _signInWindow_Closing;
                _signInWindow.Closing += _signInWindow_Closing;
                _signInWindow.Owner = Current.MainWindow;
            }

            // IsPageShown prevents a second ShowDialog on a window already shown; ShowDialog
            // blocks until the window is hidden.
            if (!_signInWindow.IsPageShown)
            {
                _signInWindow.ShowDialog();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // MutexSuffixName is formatted with the Windows user name, so each user gets one
            // instance; createdNew is false whenever another process holds that name open.
            _instanceMutex = new Mutex(true, string.Format(Config.MutexSuffixName, Environment.UserName),
                out bool createdNew);

            if (!createdNew)
            {
                var argString = JsonConvert.SerializeObject(Environment.GetCommandLineArgs());
                // The arguments are written as a JSON array and encrypted, overwriting any earlier
                // dump not yet consumed.
                File.WriteAllBytes(_dumpFilePath, EncryptionHelper.Encrypt(Encoding.UTF8.GetBytes(argString)));
                Close();
                return;
            }

            // Ownership is released at once, but the handle stays open in _instanceMutex until
            // Dispose, so later launches still find the name.
            _instanceMutex?.ReleaseMutex();
            // The listener runs off the UI thread; it reaches the window through
            // Dispatcher.Invoke.
            Task.Run(FilesListener);
            _mainWindow = ServiceProvider.GetRequiredService<MainWindow>();
            _mainWindow.Show();
            base.OnStartup(e);
        }

        private void FilesListener()
        {
            try
            {
                Task.Run(async () =>
                {
                    while (true)
                    {
                        // Polls once a second; the file is deleted after a successful decrypt and
                        // parse, and also when its data fails either.
                        Thread.Sleep(1000);
                        if (File.Exists(_dumpFilePath))
                        {
                            // An IOException, such as a file still being written or locked, leaves
                            // the file in place for the next pass.
                            try
                            {
                                // Reverses the write in OnStartup: decrypt, decode UTF-8, then
                                // parse the JSON string array.
                                var fileContent = EncryptionHelper.Decrypt(File.ReadAllBytes(_dumpFilePath));
                                var newArgs = JsonConvert.DeserializeObject<string[]>(Encoding.UTF8.GetString(fileContent));
                                // The file is deleted before dispatch so the same arguments are
                                // not handled on the next poll.
                                File.Delete(_dumpFilePath);
                                Dispatcher.Invoke(() =>
                                {
                                    // The returned task is not awaited, so Invoke returns once the
                                    // call has started.
                                    _mainWindow?.PrepareOpenFileAsync(newArgs).ConfigureAwait(false);
                                });
                            }
                            catch (IOException)
                            {
                            }
                            catch (Exception exception)
                            {
                                exception.LogElmah(false);
                                File.Delete(_dumpFilePath);
                            }
                        }
                    }
                });
            }
            catch (Exception exception)
            {
                // Catches only failures in starting the loop; errors inside the loop are handled
                // per iteration.
                exception.LogElmah(false);
            }
        }

        public void Close()
        {
            // Windows and the mutex handle are released before Shutdown.
            Dispose();
            Application.Current.Shutdown();
        }
        private void Dispose()
        {
            if (_signInWindow != null)
            {
                _signInWindow.SignInCompleted -= SignInWindow_SignInCompleted;
                _signInWindow.Closing -= _signInWindow_Closing;
                // Handlers are detached first so _signInWindow_Closing no longer cancels this
                // Close.
                _signInWindow.Close();
                _signInWindow = null;
            }

            if (_mainWindow != null)
            {
                _mainWindow.Close();
                _mainWindow = null;
            }

            // Closing the handle lets the next launch create the mutex anew.
            _instanceMutex?.Dispose();
            _instanceMutex = null;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception is only logged; e.Handled stays false, so WPF still treats it as
            // unhandled.
            e.Exception.LogElmah(false);
        }
        #endregion
    }
}
