/*
 * Program entry point: starts logging and reads the command line. It either starts the tray
 * executable in silent mode or builds and shows the help desk window. Globals flags are set before
 * any window exists, and WindowProperties reads BypassHardwareRendering when a window's source is
 * initialized. If another instance is already running and an upload was requested, it tries the
 * upload logs window instead. Data access is shut down in every case where Run is reached. The
 * logger is started before Run and stopped after it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.Model.DataAccess;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;


namespace ELVIRIA.Windows.Client.UI
{
    public  class Startup
    {
        private ILogger m_logger;

        private void Run(string[] args)
        {
            m_logger.LogInfo("Starting NetHelp");

            try
            {
                var startSilent = false;
                // ParseCommandLine always assigns both out values, so these starting values are
                // never read.
                bool showUploadLogs = true;

                ParseCommandLine(args, out startSilent, out showUploadLogs);

                if (startSilent)
                {
                    // The file name is appended without a separator, so ApplicationPath needs to
                    // end with one.
                    string sTrayExePath = Paths.ApplicationPath + "NetTrace.exe";

                    try
                    {
                        var p = new Process();
                        p.StartInfo.FileName = sTrayExePath;
                        p.StartInfo.Arguments = "/silent";
                        p.Start();
                    }
                    catch (Win32Exception e)
                    {
                        // Only a Win32Exception from Process.Start is handled here. Any other
                        // exception reaches the outer catch.
                        m_logger.LogError("Cannot start " + sTrayExePath + ": \n" + e.Message);
                    }
                    m_logger.LogInfo("Nethelp -silent commandline executed");

                    ILoggerFactory.StopLogger();
                }
                else
                {
                    AppUtils.SetLanguage(m_logger);

                    if (AppUtils.BypassHardwareRenderingEnabled())
                    {
                        Globals.BypassHardwareRendering = true;
                        m_logger.LogInfo("BypassHardwareRendering is enabled for NetHelp");
                    }
                    else
                        Globals.BypassHardwareRendering = false;

                    // Both flags are reset before the CustomerSupport constructor runs, and
                    // SentMessageToUploadLogsWindow is read again only after it.
                    Globals.UploadLogLaunchedFromCommandLine = false;
                    Globals.SentMessageToUploadLogsWindow = false;

                    if (showUploadLogs)
                    {
                        Globals.UploadLogLaunchedFromCommandLine = true;
                    }

                    DataAccessManager.Initialize(m_logger, Dispatcher.CurrentDispatcher);
                    var dataAccessAgent = DataAccessManager.GetIHelpDeskDataAccess();
                    m_logger.LogInfo("Initialize help desk data access");

                    // If data access fails to initialize, no window is shown and execution goes
                    // straight to the finally block.
                    if (dataAccessAgent.InitializeSynchronously(true) == true)
                    {
                        bool bFirstInstance = true;

                        // The constructor reports through bFirstInstance. When it is false, this
                        // window is never shown.
                        CustomerSupport window = new CustomerSupport(m_logger,dataAccessAgent,out bFirstInstance);

                        if (bFirstInstance == false)
                        {
                            // The upload logs window is tried only when "-upload" was given and no
                            // message was sent during the constructor above.
                            if (Globals.UploadLogLaunchedFromCommandLine == true && Globals.SentMessageToUploadLogsWindow == false)
                            {
                                m_logger.LogInfo("No instance of NetHelp is found and now look for Upload logs window instance.");
                                bool bFirstUploadLogsInstance = true;
                                UploadLogsToCustomerSupport logsWindow = new UploadLogsToCustomerSupport(m_logger, out bFirstUploadLogsInstance);
                                if (bFirstUploadLogsInstance == false)
                                {
                                    // Main returns 0 on every path, so this matches the process
                                    // result.
                                    Environment.ExitCode = 0;
                                    m_logger.LogInfo("Detected another instance of UploadLogs window is running, exiting now.");
                                }
                                else
                                {
                                    logsWindow.Show();
                                    // No ShutdownMode is set here, so this App keeps the WPF
                                    // default, unlike the main window's application.
                                    App logsApplication = new App();
                                
                                    logsApplication.MainWindow = logsWindow;
                                    m_logger.LogInfo("Run msg loop for UploadLogs window.");
                                    logsApplication.Run();
                                }
                            }
                            else
                            {
                                Environment.ExitCode = 0;
                                ILoggerFactory.StopLogger();
                                // Returning still runs the finally block, so data access is shut
                                // down here too.
                                return;
                            }
                        }
                        else
                        {
                            window.Show();
                            App application = new App();
                            application.MainWindow = window;
                            // The message loop ends when the CustomerSupport window closes, even
                            // if other windows remain open.
                            application.ShutdownMode = ShutdownMode.OnMainWindowClose;
                            m_logger.LogInfo("Run msg loop for NetHelp");
                            application.Run();
                        }
                    }
                    else
                    {
                        m_logger.LogError("Could not initialize help desk data access!");
                    }
                }

            }
            catch (Exception e)
            {
                // Only the message is logged, and the exception is not rethrown, so Main's catch
                // does not see it.
                m_logger.LogError("Run Exception: " + e.Message);
            }
            finally
            {
                DataAccessManager.Shutdown();
                m_logger.LogInfo("NetHelp Closing");
            }
        }

        /// <summary>
        /// Both flags start false, so null or empty args give a normal start without upload.
        /// Matching is by case-insensitive substring, so "--Silent" and "/x-upload" both match. An
        /// argument containing both words counts only as silent. For example, {"-Upload", "-x"}
        /// sets only showUploadLogs.
        /// </summary>
        private void ParseCommandLine(string[] args, out bool startSilent, out bool showUploadLogs)
        {
            startSilent = false;
            showUploadLogs = false;

            if (args != null && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    if (arg.IndexOf("-silent", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        startSilent = true;
                    }
                    else if (arg.IndexOf("-upload", StringComparison.CurrentCultureIgnoreCase) != -1)
                    {
                        m_logger.LogInfo("NetHelp is launched with '-upload' command line argument.");
                        showUploadLogs = true;
                    }
                }
            }
        }

        /// <summary>
        /// WPF windows and Application need a single-threaded apartment thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Startup startup = new Startup();
            // The logger has to exist before Run, which logs on its first line.
            startup.InitLogger();

            try
            {
                startup.Run(args);
            }
            catch (Exception e)
            {
                // When there is no inner exception, an empty string is passed in its place.
                startup.LogException("Main Exception:" + e.Message, e.InnerException != null ? e.InnerException.ToString() : string.Empty);
            }
            finally
            {
                startup.CleanupResources();
            }

            return 0;
        }

        private void CleanupResources()
        {
            // On the silent and second-instance paths, StopLogger has already been called once in
            // Run before this call.
            ILoggerFactory.StopLogger();
        }

        private void LogException(string sException, string sInnerException)
        {
            // This is logged at info level, not as an error.
            m_logger.LogInfo("Initialization failed \n Callstack:" + sException + "\n InnerException: " + sInnerException);
        }

        private void InitLogger()
        {
            ILoggerFactory.InitLogger();
            m_logger = ILoggerFactory.GetLogger();
        }

    }
}
