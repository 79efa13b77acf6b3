/*
 * Shows help-desk phone numbers by country in a WPF window, copies selected rows to the clipboard,
 * and launches NetTrace.exe or an upload-logs dialog. The constructor first runs a single-instance
 * check on a named global mutex. When the check fails, it may broadcast a registered window
 * message to the running window, and then it returns before loading anything. The
 * country-to-numbers map is filled either synchronously from custom help-desk numbers or later in
 * the data-access callback. Both paths then bind the country combo box and restore the country
 * saved in the registry. WndProc is hooked once the window handle exists and reacts to that
 * broadcast and to system color changes.
 */
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.Model.DataAccess;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;
using Microsoft.Win32;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Media = System.Windows.Media;

namespace ELVIRIA.Windows.Client.UI
{
    /// <summary>
    /// Interaction logic for CustomerSupport.xaml
    /// </summary>
    public partial class CustomerSupport : Window, IComponentConnector, IDisposable // Fortify Fix: FORWIN.NET_BAD_PRACTICES.IDISPOSABLE_NOT_DISPOSED
    {
        #region Multiple Instance

        /// <summary>
        /// Win32 returns the same message id for the same string in every process, which lets
        /// separate instances agree on WM_SHOWPREVIOUSINSTANCE.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "RegisterWindowMessage")]
        public static extern int RegisterWindowMessage(string message);

        /// <summary>
        /// Posting to HWND_BROADCAST puts the message in the queue of every top-level window and
        /// does not wait for it to be handled.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Registered once per process when the type is initialized. Because the string is fixed,
        /// the sending instance and the running instance get the same id.
        /// </summary>
        public static readonly int WM_SHOWPREVIOUSINSTANCE = RegisterWindowMessage("WM_SHOWPREVIOUSINSTANCE");
        /// <summary>
        /// The Global\ prefix puts the mutex in the machine-wide kernel namespace, so instances in
        /// different sessions see the same object.
        /// </summary>
        private const string ClientMutexName = @"Global\AGNS_NetHelp_";
        /// <summary>
        /// Set in AllowSingleInstance. It is released and disposed either in the constructor, when
        /// this is not the first instance, or in CustomerSupport_Closing.
        /// </summary>
        private ELVIRIAMutex NetHelpMutex = null;

        /// <summary>
        /// Win32 broadcast handle; used as the PostMessage target so any window that registered the
        /// message can react.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// Returns the main window handle of a single process named processName. With zero or
        /// several such processes, it takes the first process sharing this process's name but with
        /// a different Id. If that process has no main window handle, it falls back to
        /// WinUtils.FindWindow with the module name. Returns IntPtr.Zero when nothing matches.
        /// </summary>
        private IntPtr FindOtherInstance(string processName)
        {
            IntPtr hWnd = IntPtr.Zero;
            var aProcesses = Process.GetProcessesByName(processName);
            if (aProcesses != null && aProcesses.Length == 1)
            {
                return aProcesses[0].MainWindowHandle;
            }

            Process thisProcess = Process.GetCurrentProcess();
            aProcesses = null;
            aProcesses = Process.GetProcessesByName(thisProcess.ProcessName);
            foreach (Process process in aProcesses)
            {
                if (process.Id != thisProcess.Id)
                {
                    hWnd = process.MainWindowHandle;
                    if (hWnd == IntPtr.Zero)
                    {
                        hWnd = WinUtils.FindWindow(process.MainModule.ModuleName, null);
                    }
                    break;
                }
            }
            return hWnd;
        }

        /// <summary>
        /// Returns true only when this process creates the mutex as its first owner. If the mutex
        /// already exists, it posts the show message to the running window and returns false. It
        /// returns false without posting when that window cannot be found. On each path that
        /// returns false, it stops the logger first.
        /// </summary>
        private bool AllowSingleInstance()
        {
            bool bFirstInstance = true;
            NetHelpMutex = new ELVIRIAMutex();
            if (NetHelpMutex.OpenExisting(ClientMutexName))
            {
                bFirstInstance = false;
                IntPtr wnd = IntPtr.Zero;
                wnd = this.FindOtherInstance("NetHelp");
                if (wnd == IntPtr.Zero)
                {
                    m_logger.LogInfo(@"Detected another instance of NetHelp but cannot find its window handle.  Exiting...");
                    ILoggerFactory.StopLogger();
                    return bFirstInstance;
                }


                // wParam 1 asks the running window to also click its upload-logs button (see
                // WndProc). wParam 0 only brings that window forward.
                if (Globals.UploadLogLaunchedFromCommandLine == true)
                {
                    Globals.SentMessageToUploadLogsWindow = true;
                    CustomerSupport.PostMessage((IntPtr)CustomerSupport.HWND_BROADCAST, CustomerSupport.WM_SHOWPREVIOUSINSTANCE, (IntPtr)1, IntPtr.Zero);
                }
                else
                {
                    CustomerSupport.PostMessage((IntPtr)CustomerSupport.HWND_BROADCAST, CustomerSupport.WM_SHOWPREVIOUSINSTANCE, IntPtr.Zero, IntPtr.Zero);
                }
                m_logger.LogInfo(@"Another instance is running, exiting");
                ILoggerFactory.StopLogger();
                return bFirstInstance;
            }


            /* The NetHelp mutex doesn't exist, create it and take ownership */
            if (Globals.UploadLogLaunchedFromCommandLine == true)
            {
                // With no instance running, a command-line upload request still reports false and
                // never creates the mutex, so the constructor skips all loading.
                bFirstInstance = false;
            }
            else if (NetHelpMutex.Create(ClientMutexName, true, out bFirstInstance) == false)
            {
                // On a failed Create, the result is whatever Create wrote to bFirstInstance.
                m_logger.LogInfo(@"CustomerSupport Mutex creation failed.  Exiting...");
                ILoggerFactory.StopLogger();
                return bFirstInstance;
            }

            return bFirstInstance;
        }

        #endregion

        #region Color Scheme Change

        /// <summary>
        /// Raised with true from WndProc on WM_SYSCOLORCHANGE, and handled by ColorSchemeChange.
        /// </summary>
        public delegate void ColorSchemeChangedHandler(bool Changed);
        public event ColorSchemeChangedHandler ColorSchemeChanged;

        /// <summary>
        /// In high contrast, the alternating row background is bound as a resource reference to the
        /// system window brush, so it follows later theme changes. Otherwise it is reset to
        /// AliceBlue only when Changed is true. The startup call with false therefore keeps the
        /// XAML value.
        /// </summary>
        public void ColorSchemeChange(bool Changed)
        {
            if (SystemParameters.HighContrast)
            {
                m_phoneTable.SetResourceReference(DataGrid.AlternatingRowBackgroundProperty, SystemColors.WindowBrushKey);
            }
            else if (Changed)
            {
                m_phoneTable.AlternatingRowBackground = Brushes.AliceBlue;
            }
        }


        #endregion
        /// <summary>
        /// Its executed handler, ExecuteClearLogs, clears the logs through ILoggerFactory.
        /// </summary>
        public static RoutedCommand ClearLogs = new RoutedCommand("ClearLogs", typeof(CustomerSupport));

        private readonly ILogger m_logger;

        private UICustomization uicustomersupport;
        private bool bUseCustomization = false;
        private readonly IHelpDeskDataAccess m_dataAccess;
        /// <summary>
        /// Keys are the country names shown in CountryList, and each value is the list bound to
        /// m_phoneTable. It is filled either from custom numbers or by the data-access callback.
        /// </summary>
        private IDictionary<string, IList<HelpDeskNumber>> m_countryToNumbersMap;
        /// <summary>
        /// Non-null only while the modal upload dialog is open.
        /// </summary>
        private UploadLogsToCustomerSupport m_uploadLogsDlg = null;
        private string strSelectedCountry = string.Empty;


        /// <summary>
        /// Initializes a new instance of the CustomerSupport class.
        /// </summary>
        public CustomerSupport(ILogger logger, IHelpDeskDataAccess dataAccess, out bool bFirstInstance)
        {
            InitializeComponent();
            // The logger must be assigned before AllowSingleInstance, because that method logs.
            m_logger = logger;
            bFirstInstance = AllowSingleInstance();
            if (!bFirstInstance)
            {
                // A non-first instance gives up its mutex handle here, because the Closing handler
                // is not relied on for a window that never loads.
                if (NetHelpMutex != null)
                {
                    if (NetHelpMutex.Acquire() == true)
                    {
                        NetHelpMutex.Release();
                    }

                    NetHelpMutex.Dispose();
                    NetHelpMutex = null;
                }
                return;
            }

            WinUtils.LoadCustomIcon(this);
            LoadCustomBanner();

            m_logger.LogInfo(@"Loading Customer Support Window");

            uicustomersupport = new UICustomization(m_logger);
            bUseCustomization = uicustomersupport.IsUsingDynamicCustomizations();
            if (bUseCustomization)
            {
                uicustomersupport.ProcessUICustomization();
            }

            // Custom numbers take precedence. In that case m_dataAccess is never assigned, and
            // DataAccessInitComplete is not registered.
            if (uicustomersupport.ExistsCutomHelpDeskNumbers())
            {
                uicustomersupport.LoadHelpDeskNumbers(out m_countryToNumbersMap);
                FillUIControls();
                strSelectedCountry = GetPreviousSelectedCountry();
                // A null result, or a country not in the list, is taken to mean no saved country.
                if (strSelectedCountry != null && m_countryToNumbersMap.ContainsKey(strSelectedCountry))
                {
                    CountryList.SelectedItem = strSelectedCountry;
                }
                else
                {
                    // When no listed country is saved, the first custom country is selected.
                    CountryList.SelectedIndex = 0;
                }
            }
            else
            {
                m_dataAccess = dataAccess;
                // The busy cursor stays until DataAccessInitComplete restores it.
                UIUtils.SetBusyMousePointer();
                m_dataAccess.RegisterForInitializationComplete(DataAccessInitComplete);
            }
            // Customization is applied after the custom-number path has filled the controls.
            if (bUseCustomization)
            {
                uicustomersupport.ApplyUICustomization(this);
            }
            ColorSchemeChanged += new ColorSchemeChangedHandler(this.ColorSchemeChange);

            // Applies the high-contrast brush once at startup. With false, no other color change
            // is made.
            ColorSchemeChange(false);
        }

        /// <summary>
        /// Runs when data access finishes initializing. It restores the cursor first so it is not
        /// left busy on a failure path. On failure it logs, may show a development message, and
        /// leaves the combo box unfilled.
        /// </summary>
        private void DataAccessInitComplete(bool successful)
        {
            UIUtils.RestoreMousePointer();

            if (!successful)
            {
                DisplayDevelopmentErrorMsg(this, m_logger, "Helpdesk data access initialization failed");
                return;
            }

            // The map is filled through the ref argument, and false means the numbers could not be
            // read.
            if (!m_dataAccess.GetAllPhoneNumbers(ref m_countryToNumbersMap))
            {
                DisplayDevelopmentErrorMsg(this, m_logger, "Helpdesk internal failure");
                return;
            }

            FillUIControls();
            strSelectedCountry = GetPreviousSelectedCountry();
            if (strSelectedCountry != null && m_countryToNumbersMap.ContainsKey(strSelectedCountry))
            {
                CountryList.SelectedItem = strSelectedCountry;
            }
            else
            {
                // When no listed country is saved, this country is chosen by default for built-in
                // numbers.
                CountryList.SelectedItem = "United States";
            }
        }

        /// <summary>
        /// Copies the map keys into the combo box. They are sorted alphabetically only for built-in
        /// numbers, so custom numbers keep their loaded order. The selection handler is attached
        /// after ItemsSource is set, so the selection the caller makes next is what fills the phone
        /// table. If customization collapsed the combo box, nothing is bound and no handler is
        /// attached.
        /// </summary>
        private void FillUIControls()
        {
            List<string> countries = m_countryToNumbersMap.Keys.ToList();
            if (CountryList.Visibility != Visibility.Collapsed)
            {
                if (!uicustomersupport.ExistsCutomHelpDeskNumbers())
                {
                    countries.Sort();
                }
                CountryList.ItemsSource = countries;
                UIUtils.SetTextualComboBoxMinWidth(CountryList);
                CountryList.SelectionChanged += HandleCountrySelectionChanged;
            }
        }

        /// <summary>
        /// Reads the saved country from HKCU first. If that value is null, it falls back to the
        /// RegUtils.GetString overload that takes no hive. It returns null when both reads return
        /// null.
        /// </summary>
        private string GetPreviousSelectedCountry()
        {
            string strCountry = string.Empty;

            strCountry = ELVIRIA.Windows.Client.Infrastructure.Utilities.RegUtils.GetString(Microsoft.Win32.Registry.CurrentUser, "CurrentInstall", "CustomerSupportCountry");
            if (strCountry != null)
            {
                return strCountry;
            }

            strCountry = ELVIRIA.Windows.Client.Infrastructure.Utilities.RegUtils.GetString("CurrentInstall", "CustomerSupportCountry");
            return strCountry;
        }

        private void HandleCountrySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Not all users have access to HKCU. Worst case scenario is that the previous country selection would not be restorable if HKCU is not available.
            ELVIRIA.Windows.Client.Infrastructure.Utilities.RegUtils.SetValue(Microsoft.Win32.Registry.CurrentUser, 
                "CurrentInstall", "CustomerSupportCountry", CountryList.SelectedItem);

            // Rebinds the phone table to the selected country's list, then hides the phone-number
            // column when no entry in that list has a number.
            m_phoneTable.ItemsSource = m_countryToNumbersMap[(string)CountryList.SelectedItem];
            if (GetPhoneNumberCount() == 0)
            {
                m_phoneNumberColumn.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_phoneNumberColumn.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Counts entries in the selected country's list whose PhoneNumber is non-empty. For
        /// example, three entries where one has only a description give 2, so the column stays
        /// visible. A null or empty list gives 0.
        /// </summary>
        private int GetPhoneNumberCount()
        {
            int nPhoneNumberCount = 0;

            IList<HelpDeskNumber> hdl = m_countryToNumbersMap[(string)CountryList.SelectedItem];
            if (hdl != null && hdl.Count > 0)
            {
                foreach (HelpDeskNumber hdn in hdl)
                {
                    if (hdn.PhoneNumber.Length > 0)
                    {
                        nPhoneNumberCount++;
                    }
                }
            }
            return nPhoneNumberCount;
        }

        /// <summary>
        /// Builds one line per selected row in the form "number&lt;tab&gt;description&lt;CRLF&gt;",
        /// so two selected rows give two lines. Setting Handled stops the DataGrid's default copy
        /// from replacing this text.
        /// </summary>
        private void HandlePhoneTableCopy(object sender, ExecutedRoutedEventArgs e)
        {
            string clipboard = string.Empty;
            foreach (HelpDeskNumber helpDeskNumber in m_phoneTable.SelectedItems)
            {
                clipboard = clipboard + helpDeskNumber.PhoneNumber + "\t" + helpDeskNumber.Description + "\r\n";
            }
            Clipboard.SetText(clipboard);
            e.Handled = true;
        }


        /* m_gatherLogsButton */
        private void m_gatherLogsButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            /* Fortify Fix: FORWIN.NET_BAD_PRACTICES.ARBITRARY_COMMAND_EXECUTION
             * This targets a trusted program, NetTrace.exe, which is normally invoked in this way
             */
            // Not a file download to execute issue. Not invoking a URL. Just a local file.

            string filename = ELVIRIA.Windows.Client.Infrastructure.Utilities.Paths.ApplicationPath + @"NetTrace.exe";
            // Starts NetTrace.exe with /gatherlogs and does not wait. Disposing the Process object
            // does not stop the started program. Only Win32Exception, raised for example when the
            // file is missing, is caught and logged.
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = filename;
                startInfo.Arguments = @"/gatherlogs";
                using (Process proc = new Process())
                {
                    proc.StartInfo = startInfo;
                    proc.Start();
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                m_logger.LogError(@"Cannot start " + filename + ": \n" + e.ToString());
            }
        }


        /* m_detailedTracingButton */
        private void m_detailedTracingButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            /* Fortify Fix: FORWIN.NET_BAD_PRACTICES.ARBITRARY_COMMAND_EXECUTION
            * This targets a trusted program, NetTrace.exe, which is normally invoked in this way
            */
            // Not a file download to execute issue. Not invoking a URL. Just a local file.

            StringBuilder strBuild = new StringBuilder();
            strBuild.AppendFormat(@"{0}NetTrace.exe", Paths.ApplicationPath);

            try
            {
                // A NetTrace process that is already running, found by name, is left alone, so
                // repeated clicks do not start more copies.
                if (Process.GetProcessesByName("NetTrace").Length == 0)
                {
                    Process.Start(strBuild.ToString());
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                m_logger.LogError(@"Cannot start " + strBuild.ToString() + ": \n" + e.ToString());
            }
        }


        /// <summary>
        /// Always logs msg. A message box appears only when AppUtils allows development messages
        /// for this assembly, and it is owned by owner when owner is non-null.
        /// </summary>
        private void DisplayDevelopmentErrorMsg(Window owner, ILogger logger, string msg)
        {
            logger.LogError(msg);
            if (AppUtils.CanDisplayDevelopmentMessage(Assembly.GetExecutingAssembly()))
            {
                if (owner != null)
                {
                    MessageBox.Show(owner, msg, "Open QA Problem", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
                else
                {
                    MessageBox.Show(msg, "Open QA Problem", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        /// <summary>
        /// An optional CustomBanner.png in the application folder replaces the header image. If the
        /// file is missing or fails to load, the XAML image stays and the error is logged.
        /// </summary>
        private void LoadCustomBanner()
        {
            string installPath = Paths.ApplicationPath;
            installPath += @"\" + "CustomBanner.png";
            if (File.Exists(installPath))
            {
                try
                {
                    BitmapImage biImage = new BitmapImage();
                    // BitmapImage.UriSource must be in a BeginInit/EndInit block
                    biImage.BeginInit();
                    biImage.UriSource = new Uri(installPath, UriKind.RelativeOrAbsolute);
                    // OnLoad reads the whole file during EndInit, so the image does not keep the
                    // file open afterward.
                    biImage.CacheOption = BitmapCacheOption.OnLoad;
                    biImage.EndInit();

                    ATTHeaderImage.Source = biImage;

                }
                catch (Exception Ex)
                {
                    m_logger.LogError("LoadCustomBanner failed: " + Ex.ToString());
                }
            }
        }

        private void ExecuteClearLogs(object sender, ExecutedRoutedEventArgs args)
        {
            ILoggerFactory.ClearLogs();
        }

        /// <summary>
        /// The HwndSource exists only once the window handle has been created, so the hook is added
        /// here rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Always returns zero and never sets handled, so WPF still processes every message
        /// normally.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SYSCOLORCHANGE = 0x0015;
            if (msg == WM_SHOWPREVIOUSINSTANCE)
            {
                this.ShowPreviousInstance();
                // A value of 1 comes from an instance launched from the command line to upload
                // logs. Raising Click here opens the dialog, or activates it if it is already
                // open.
                if (wParam == (System.IntPtr)1)
                {
                    this.m_uploadLogsButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            // Will call the ColorsChanged event and the handler for backgroundSettingsChanged will handle the UI color changes
            else if (msg == WM_SYSCOLORCHANGE)
            {
                if (ColorSchemeChanged != null)
                {
                    ColorSchemeChanged(true);
                }
            }

            return IntPtr.Zero;
        }

        private void ShowPreviousInstance()
        {
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
            // Making the window topmost for a moment raises it above other windows. Clearing the
            // flag right away keeps it from staying on top.
            this.Topmost = true;  // important
            this.Topmost = false; // important
            this.Focus();         // important
        }


        /// <summary>
        /// Acquires and releases the mutex before disposing it, then clears the field so a later
        /// Dispose finds null. Removing with a new delegate works because delegates compare equal
        /// by target and method.
        /// </summary>
        private void CustomerSupport_Closing(object sender, CancelEventArgs e)
        {
            if (NetHelpMutex != null)
            {
                if (NetHelpMutex.Acquire() == true)
                {
                    NetHelpMutex.Release();
                }

                NetHelpMutex.Dispose();
                NetHelpMutex = null;
            }

            ColorSchemeChanged -= new ColorSchemeChangedHandler(this.ColorSchemeChange);
            return;
        }

        // Fortify Fix: FORWIN.NET_BAD_PRACTICES.IDISPOSABLE_NOT_DISPOSED
        public void Dispose()
        {
            // Disposes the mutex only when the Closing handler has not already cleared it.
            if (NetHelpMutex != null)
            {
                NetHelpMutex.Dispose();
            }
        }

        /* m_uploadLogsButton */
        private void m_uploadLogsButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            // ShowDialog blocks until the dialog closes, and the field is reset afterward. A Click
            // that arrives while the dialog is open, such as one raised from WndProc, activates it
            // instead of opening a second one. Exceptions are logged at info level.
            try
            {
                if (m_uploadLogsDlg == null)
                {
                    bool bFirstInstance = true;
                    m_uploadLogsDlg = new UploadLogsToCustomerSupport(m_logger, out bFirstInstance);
                    m_uploadLogsDlg.Owner = Application.Current.MainWindow;
                    m_uploadLogsDlg.ShowDialog();
                    m_uploadLogsDlg = null;
                }
                else if (m_uploadLogsDlg.IsVisible)
                {
                    m_uploadLogsDlg.Activate();
                }
                eventArgs.Handled = true;
            }
            catch (System.Exception ex)
            {
                m_logger.LogInfo("Encountered an exception while launching the Upload logs dialog." + ex.ToString());
            }
        }

    }
}
