/*
 * Runs the support window that gathers a diagnostic archive and lets the user upload it by HTTP
 * POST, show it in Explorer, or attach it to a new mail. The constructor gathers the archive once
 * into m_zipFileName, m_accountId and m_userId, and the upload and email handlers reuse or
 * regenerate it. On a command-line launch, a global named mutex and a registered window message
 * keep a single window. A second instance broadcasts the message, the first window's WndProc hook
 * brings itself forward, and the second reports bFirstInstance false. Upload builds the whole
 * multipart/form-data body in memory, and a return code in the server reply decides success.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Win32;
using Path = System.IO.Path;

using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.UI.Properties;

namespace ELVIRIA.Windows.Client.UI
{
    /// <summary>
    /// Interaction logic for UploadLogsToCustomerSupport.xaml
    /// </summary>
    public partial class UploadLogsToCustomerSupport : Window, IDisposable
    {
        #region Windows API
        /// <summary>
        /// Methods to allow only one instance of UploadLogs.exe window.
        /// </summary>
        public static readonly int WM_SHOWPREVIOUSINSTANCE = RegisterWindowMessage("WM_SHOWPREVIOUSINSTANCE");

        /// <summary>
        /// Returns the same message id for the same string in every process, so a second instance
        /// can post a message the first one recognises in WndProc.
        /// </summary>
        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
        /// <summary>
        /// Posting to this handle value sends the message to all top-level windows, so the first
        /// instance's window receives it without its handle being passed along.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        /// <summary>
        /// The Global\ prefix puts the mutex in the namespace shared by all sessions, so a second
        /// launch sees it even from another session.
        /// </summary>
        private const string ClientMutexName = @"Global\AGNS_UploadLogs_";
        /// <summary>
        /// Created by AllowSingleInstance and disposed either in the constructor's second-instance
        /// path or in Dispose.
        /// </summary>
        private ELVIRIAMutex UploadLogsMutex = null;
        #endregion
        #region LocalVariables
        private readonly ILogger m_logger = null;
        /// <summary>
        /// Sixty seconds, converted to 60000 milliseconds for the request timeout.
        /// </summary>
        private readonly TimeSpan MaxUploadWaitTime = new TimeSpan(0, 0, 60);
        /// <summary>
        /// Default upload endpoint, used unless the testing INI supplies a Misc/UploadLogsURL
        /// value.
        /// </summary>
        private readonly string UploadLogsURL = "https://upload.example/MRAS/upload";
        /// <summary>
        /// Set in the constructor; the email handler creates one if it is still null.
        /// </summary>
        private GatherLogs m_GatherLogs = null;
        /// <summary>
        /// Path of the gathered archive, filled through a ref parameter by
        /// CreateSupportLogForUpload; empty means no archive has been produced yet.
        /// </summary>
        private string m_zipFileName = String.Empty;
        /// <summary>
        /// Stays "unknown" unless CreateSupportLogForUpload writes it through its ref parameter;
        /// this and m_userId are posted as the acct and userid form fields.
        /// </summary>
        private string m_accountId = "unknown";
        private string m_userId = "unknown";
        #endregion

        #region Constructors
        /// <summary>
        /// bFirstInstance comes out false only when the command-line single-instance check finds
        /// another instance. In that case the constructor returns before the DataContext, icon and
        /// log gathering, so the caller must check the flag and not show the window.
        /// </summary>
        public UploadLogsToCustomerSupport(ILogger logger, out bool bFirstInstance)
        {
            InitializeComponent();

            m_logger = logger;
            bFirstInstance = true;

            //
            // Only allow one instance of Submit Diagnostic info window to open when it is lauched from NetHelp.
            //
            if (Globals.UploadLogLaunchedFromCommandLine && !Globals.SentMessageToUploadLogsWindow)
            {
                // May broadcast the wake-up message to the running instance before returning
                // false.
                bFirstInstance = AllowSingleInstance();
                if (!bFirstInstance)
                {
                    //
                    // We are not the first instance of Submit diagnostic information so release Mutex and return...
                    //
                    if (UploadLogsMutex != null)
                    {
                        // Acquire then Release, then Dispose, gives up this process's hold on the
                        // mutex; the field is nulled so the later Dispose call does nothing.
                        if (UploadLogsMutex.Acquire())
                        {
                            UploadLogsMutex.Release();
                        }
                        UploadLogsMutex.Dispose();
                        UploadLogsMutex = null;
                    }
                    return;
                }
            }
            // The window is its own binding source for the XAML.
            this.DataContext = this;

            if (Globals.UploadLogLaunchedFromCommandLine)
            {
                // Show in task manager
                this.ShowInTaskbar = true;
            }

            //
            // Disable open logs button if we are in winlogon desktop since explorer.exe won't launch in winlogon desktop.
            // we can only submit logs.
            //
            if (AppUtils.IsWinLogonDesktop())
            {
                m_btnView.IsEnabled = false;
                m_btnEmailDiagnosticInfo.IsEnabled = false;
            }

            WinUtils.LoadCustomIcon(this);

            m_GatherLogs = new GatherLogs(logger);

            // The archive is gathered synchronously on the UI thread, so the wait cursor covers
            // the whole blocking call.
            using (new WaitCursor())
            {
                m_GatherLogs.CreateSupportLogForUpload(ref m_zipFileName, ref m_accountId, ref m_userId);
            }
        }
        #endregion

        /// <summary>
        /// Close Window
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Validate firstname, lastname and email address
        /// </summary>
        private bool ValidateInputs()
        {
            //
            // Make sure text box has a valid value
            //
            if (String.IsNullOrEmpty(m_txtFirstName.Text))
            {
                // Checks run in the order first name, last name, ticket number, email and stop at
                // the first failure with one message box; only an empty string counts as missing,
                // so whitespace-only text passes.
                m_logger.LogInfo("First name is not entered!");
                MessageBox.Show(this, Properties.Resources.FirstNameError, Properties.Resources.DefaultMessageBoxTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (String.IsNullOrEmpty(m_txtLastName.Text))
            {
                m_logger.LogInfo("Last name is not entered!");
                MessageBox.Show(this, Properties.Resources.LastNameError, Properties.Resources.DefaultMessageBoxTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            if (String.IsNullOrEmpty(m_txtTicketNumber.Text))
            {
                m_logger.LogInfo("Ticketnumber is not entered!");
                MessageBox.Show(this, Properties.Resources.TicketNumberError, Properties.Resources.DefaultMessageBoxTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            //
            // Validate email address
            //
            if (!String.IsNullOrEmpty(m_txtEmail.Text) && !Validations.IsValidEmail(m_txtEmail.Text, m_logger))
            {
                // Email is optional: an empty box skips validation and is posted as an empty
                // useremail field.
                m_logger.LogInfo("Entered incorrect email address!");
                MessageBox.Show(this, Properties.Resources.EmailError, Properties.Resources.DefaultMessageBoxTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Utility function to allow the ui thread to update.
        /// </summary>
        private void AllowUIToUpdate()
        {
            // A nested dispatcher frame that ends as soon as the Render-priority callback below
            // runs.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                new DispatcherOperationCallback(delegate (object parameter)
                {
                    frame.Continue = false;
                    return null;
                }), null);

            // Blocks here, pumping messages, until the callback clears Continue; queued work at
            // Render priority or higher runs first, so the disabled button is drawn before the
            // long synchronous upload starts.
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Upload Diagnostic information to the HTTP SERVER...
        /// </summary>
        void UploadDiagnosticInfo_Click(object sender, RoutedEventArgs eventArgs)
        {
            // Becomes true only when the server answers 200 with return code 0; finally uses it to
            // leave the button disabled after a successful upload.
            bool bSucceeded = false;
            HttpWebRequest httpRequest = null;
            HttpWebResponse httpResponse = null;

            // Every return inside the try, including a failed validation, still passes through
            // finally, which re-enables the upload button.
            try
            {
                //
                //Disable Upload button..
                //
                m_btnUploadDiagnosticInfo.IsEnabled = false;

                //
                // Allow the UI to update
                //
                AllowUIToUpdate();

                using (new WaitCursor())
                {

                    //
                    // Validate the inputs in the text boxes.
                    //
                    if (!ValidateInputs())
                        return;

                    //
                    // It is ok for UploadLogsURL to be overridden..
                    //
                    string strUploadLogsURL = IniUtils.GetStringValue(IniUtils.TestingIniPath, "Misc", "UploadLogsURL");
                    // An empty or missing INI value falls back to the built-in endpoint.
                    if (String.IsNullOrEmpty(strUploadLogsURL))
                    {
                        strUploadLogsURL = this.UploadLogsURL;
                    }
                    

                    // Starts as an empty WebProxy; only when NetUtils reports a proxy is the
                    // system proxy used, and Expect100Continue is then switched off process-wide
                    // on ServicePointManager so the body is sent without waiting for a 100 reply.
                    IWebProxy proxy = new WebProxy();
                    if (NetUtils.connectingThroughProxy())
                    {
                        m_logger.LogInfo("Proxy settings are detected and attempting to use proxy settings to upload the logs.");
                        System.Net.ServicePointManager.Expect100Continue = false;
                        proxy = System.Net.WebRequest.GetSystemWebProxy();
                    }

                    //
                    // In case our temp log file is removed due to some reason, re-create them before uploading to the http server.
                    //
                    if (!String.IsNullOrEmpty(m_zipFileName) && !File.Exists(m_zipFileName))
                    {
                        // Regenerates only when a name exists but its file is gone. An empty
                        // m_zipFileName skips this block and reaches new FileInfo below, which
                        // throws and ends in the general catch.
                        m_GatherLogs.CreateSupportLogForUpload(ref m_zipFileName, ref m_accountId, ref m_userId);
                        if (!String.IsNullOrEmpty(m_zipFileName) && !File.Exists(m_zipFileName))
                        {
                            m_logger.LogError("Unable to gather support logs, Most likey NetTrace is already running and it won't allow multiple instances running at the same time.");
                            MessageBox.Show(this, Properties.Resources.GatherLogsFailed, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    StringBuilder encodedStringBuilder = new StringBuilder();
                    // Hex of the current tick count; for example, 255 ticks would give "ff",
                    // making the separators "--ff\r\n" between parts and "\r\n--ff--\r\n" at the
                    // end.
                    string boundary = DateTime.Now.Ticks.ToString("x");
                    // This "--boundary\r\n" text is both the opening delimiter and the separator
                    // that each form item writes after its value.
                    encodedStringBuilder.AppendFormat("--{0}\r\n", boundary);

                    // beginning and end delimiter
                    byte[] postDataBeginDelimiterBytes = Encoding.ASCII.GetBytes(encodedStringBuilder.ToString());
                    byte[] postDataEndDelimiterBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

                    // setup the connection
                    httpRequest = (HttpWebRequest)HttpWebRequest.Create(strUploadLogsURL);

                    // The header names the boundary without the leading dashes; the body lines add
                    // the two dashes themselves.
                    httpRequest.ContentType = String.Format("multipart/form-data;boundary={0}", boundary);
                    httpRequest.Method = "POST";
                    httpRequest.KeepAlive = true;
                    // Sends the logged-on user's Windows credentials if the server or proxy asks
                    // for authentication.
                    httpRequest.UseDefaultCredentials = true;
                    httpRequest.UserAgent = "UPLOADER_USER_AGENT_PLACEHOLDER";
                    httpRequest.Timeout = Convert.ToInt32(MaxUploadWaitTime.TotalMilliseconds);
                    httpRequest.Proxy = proxy;

                    // The whole body is assembled first because ContentLength has to be set before
                    // GetRequestStream is called.
                    MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(postDataBeginDelimiterBytes, 0, postDataBeginDelimiterBytes.Length);

                    // Each call writes one part followed by the separator, so after these eight
                    // items the stream is ready for the file part with no extra delimiter; the
                    // call order fixes the field order on the wire.
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "type", "AGNCU", ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "ticketnum", m_txtTicketNumber.Text, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "useremail", m_txtEmail.Text, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "firstname", m_txtFirstName.Text, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "lastname", m_txtLastName.Text, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "acct", m_accountId, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "userid", m_userId, ref memoryStream);
                    WriteFormDataItemToMemoryStream(encodedStringBuilder.ToString(), "probdesc", m_txtProblemDescription.Text, ref memoryStream);
                    
                    //
                    // Add zip file
                    //
                    string headerTemplate = String.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", "zipfile", Path.GetFileName(m_zipFileName));

                    // UTF-8 keeps a non-ASCII archive file name intact in the part header.
                    byte[] fileHeaderBytes = Encoding.UTF8.GetBytes(headerTemplate);
                    memoryStream.Write(fileHeaderBytes, 0, fileHeaderBytes.Length);

                    // Write file data
                    FileInfo fileInfo = new FileInfo(m_zipFileName);
                    long fileSize = fileInfo.Length;
                    using (FileStream fileStream = new FileStream(m_zipFileName, FileMode.Open, FileAccess.Read))
                    {
                        // The buffer is sized to the whole file, so one Read normally copies
                        // everything; the loop continues until Read returns 0, and an empty file
                        // writes no data bytes.
                        byte[] uploadBuffer = new byte[fileSize];

                        int bytesWritten;
                        while ((bytesWritten = fileStream.Read(uploadBuffer, 0, uploadBuffer.Length)) != 0)
                        {
                            memoryStream.Write(uploadBuffer, 0, bytesWritten);
                        }

                        fileStream.Close();
                        
                    }

                    // The leading CRLF of the end delimiter terminates the binary file data.
                    memoryStream.Write(postDataEndDelimiterBytes, 0, postDataEndDelimiterBytes.Length);

                    // set the content length of the request
                    httpRequest.ContentLength = memoryStream.Length;

                    // get request stream

                    using (Stream requestStream = httpRequest.GetRequestStream())
                    {
                        // WriteTo copies the whole buffer regardless of Position; resetting
                        // Position to 0 is what lets the StreamReader read the full body back for
                        // the debug log, archive bytes included as decoded text.
                        memoryStream.Flush();
                        memoryStream.Position = 0;
                        memoryStream.WriteTo(requestStream);
                        String requestData = (new StreamReader(memoryStream)).ReadToEnd();
                        m_logger.LogDebug(String.Format("Dumping the Http POST request:\r\n{0}", requestData));
                        memoryStream.Close();
                    }

                    m_logger.LogInfo(String.Format("Attempting to upload '{0}' to the server '{1}'.", Path.GetFileName(m_zipFileName), strUploadLogsURL));
                    // GetResponse throws WebException for error status codes and for the 60-second
                    // timeout, which the first catch turns into the connection message, so the
                    // non-OK branch below only sees other non-error codes.
                    httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                    if (httpResponse != null)
                    {
                        //Get Response Data
                        string responseData = (new StreamReader(httpResponse.GetResponseStream())).ReadToEnd();
                        if (httpResponse.StatusCode == HttpStatusCode.OK && !String.IsNullOrEmpty(responseData))
                        {
                            // IndexOf finds only the first occurrence; -1 skips the parse and
                            // leaves bSucceeded false.
                            int retVal = responseData.IndexOf("$$RETURNCODE=", 0);
                            // The server reply carries "$$RETURNCODE=" followed by an 8-character
                            // code; the length check makes sure those 8 characters exist before
                            // Substring, e.g. a match at index 10 needs a length of at least 33
                            // (10 + 13 + 8 + 2 more). Convert.ToInt32 throws on non-numeric text,
                            // which falls into the general catch and shows the failure message.
                            if (retVal >= 0 && responseData.Length > retVal + 22)
                            {
                                // Skips the 13 characters of "$$RETURNCODE=" and reads the next 8;
                                // only the value 0 counts as success, and every other outcome
                                // leaves bSucceeded false.
                                retVal = Convert.ToInt32(responseData.Substring(retVal + 13, 8));
                                if (retVal == 0)
                                {
                                    bSucceeded = true;
                                }
                            }

                            if (bSucceeded)
                            {
                                m_logger.LogInfo("Successfully uploaded the archive.");
                            }
                            else
                            {
                                m_logger.LogInfo(String.Format("Server received the request but failed to process it, server response is:\r\n{0}", responseData));
                            }
                        }
                        else
                        {
                            m_logger.LogInfo(String.Format("Failed to upload the archive, status code:{0}, server response is:\r\n{1}", httpResponse.StatusCode.ToString(), responseData));
                        }
                    }
                    else
                    {
                        m_logger.LogInfo("Failed to upload the archive as the response received from http server is empty.");
                    }

                    // One message box reports the outcome for every path that received a response;
                    // exceptions show their own box from the catch blocks.
                    MessageBox.Show(this, (bSucceeded ? Properties.Resources.UploadedSuccessfully : Properties.Resources.UploadFailed), Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, (bSucceeded ? MessageBoxImage.Information : MessageBoxImage.Error));
                }
            }
            catch (WebException webException)
            {
                // Both network catches show the same ConnectionError text, with an Information
                // icon rather than Error.
                m_logger.LogError("Unable to reach the http server, seems like no internet connection exist or server is not online.\r\n" + webException.Message);
                MessageBox.Show(this, Properties.Resources.ConnectionError, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (SocketException socketException)
            {
                m_logger.LogError("Unable to reach the http server, seems like no internet connection exist  or server is not online.\r\n" + socketException.Message);
                MessageBox.Show(this, Properties.Resources.ConnectionError, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            catch (Exception e)
            {
                // Anything else lands here with the generic failure text, including a
                // FormatException from parsing the return code and I/O errors on the archive.
                m_logger.LogError("Encountered an exception while uploading support logs to the server.\r\n" + e.ToString());
                MessageBox.Show(this, Properties.Resources.UploadFailed, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                //
                // Re-enable upload button if something bad happened..
                //
                if (!bSucceeded)
                {
                    m_btnUploadDiagnosticInfo.IsEnabled = true;
                }

                //
                // Cleanup - http request & response objects
                //
                if (httpResponse != null)
                {
                    //
                    //we need to close the response as http response can allocate unmanaged resources, which wont be cleaned in the next garbage collection...
                    //
                    httpResponse.Close();
                    // Closing the response releases its connection and stream.
                    httpResponse = null;
                }
                httpRequest = null;
            }
        }
        
        /// <summary>
        /// utility function to write request as multipart/form-data
        /// </summary>
        private void WriteFormDataItemToMemoryStream(string boundary, string key, string value, ref MemoryStream stream)
        {
            // The parameter called boundary is the full "--boundary\r\n" separator and is appended
            // after the value. For key "type", value "AGNCU" and separator "--ff\r\n", the call
            // writes the Content-Disposition line for name "type", a blank line, AGNCU, CRLF, then
            // --ff and CRLF.
            string formDataString = string.Empty;
            byte[] formDataBytes = null;

            StringBuilder encodedStringBuilder = new StringBuilder();
            encodedStringBuilder.Append("Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n");
            encodedStringBuilder.Append(boundary);

            // Key and value are format arguments, not format text, so braces typed by the user are
            // written unchanged; the appended separator is hex text and contains no braces.
            formDataString = string.Format(encodedStringBuilder.ToString(), key, value);
            formDataBytes = Encoding.UTF8.GetBytes(formDataString);
            // The ref parameter is only written through; the caller's stream object stays the
            // same.
            stream.Write(formDataBytes, 0, formDataBytes.Length);
        }

        /// <summary>
        /// Open logs.zip.
        /// </summary>
        void m_btnView_Click(object sender, RoutedEventArgs eventArgs)
        {
            try
            {
                // By default Explorer opens the data folder; once an archive name exists, Explorer
                // opens its folder with the file selected instead.
                string argument = Paths.DataPath;

                if (!String.IsNullOrEmpty(m_zipFileName))
                {
                    argument = String.Format(@"/Select, {0}", m_zipFileName);
                }

                Process.Start(new ProcessStartInfo(@"Explorer.exe", argument));
            }
            catch (Exception e)
            {
                // Failures are only logged; the user sees no message.
                m_logger.LogError("Failed to launch file explorer to show the path where support archive is created.\r\n" + e.ToString());
            }
        }

        /// <summary>
        /// Put Diagnostic info in Outlook to be emailed.
        /// </summary>
        void m_btnEmailDiagnosticInfo_Click(object sender, RoutedEventArgs eventArgs)
        {
            // Created on demand if the constructor did not set it.
            if (m_GatherLogs == null)
            {
                m_GatherLogs = new GatherLogs(m_logger);
            }

            using (new WaitCursor())
            {
                // Gathering runs only when no archive name exists yet; an existing name whose file
                // was deleted is not regenerated here and leads to GatherLogsFailed below.
                if (String.IsNullOrEmpty(m_zipFileName))
                {
                    m_GatherLogs.CreateSupportLogForUpload(ref m_zipFileName, ref m_accountId, ref m_userId);
                }

                if (!String.IsNullOrEmpty(m_zipFileName) && !File.Exists(m_zipFileName))
                {
                    m_logger.LogError("Unable to gather support logs, Most likey NetTrace is already running");
                    MessageBox.Show(this, Properties.Resources.GatherLogsFailed, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            // The App Paths key registers the executable's install folder in its Path value; a
            // missing key leaves regKey null and skips the launch.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe");
            Process proc = new Process();
            bool bSucceed = false;
            bool bIsFileExist = false;

            string strErrorMsg = Properties.Resources.UploadFailed;
            // The value is read before the key is closed; a missing value casts to null.
            string strPath = regKey != null ? (string)regKey.GetValue("Path") : null;
            if (regKey != null)
            {
                regKey.Close();
            }
            if (regKey != null && !string.IsNullOrEmpty(strPath))
            {
                string strLocation = Path.Combine(strPath, "Outlook.exe");
                // Accepts only a drive letter, a Program Files folder optionally followed by "
                // (x86)", the fixed root folder ending in Office plus exactly two digits, and then
                // the executable name; the pattern is anchored at the start only.
                Regex RegexPattern = new Regex(@"^[a-zA-Z]:\\Program Files( \(x86\))*\\Microsoft Office\\root\\Office\d\d\\Outlook.exe");
                // File location validation.
                if (RegexPattern.IsMatch(strLocation))
                {
                    // Changes the process-wide current directory so the relative file name below
                    // resolves inside the validated folder; the change stays in effect for the
                    // rest of the process.
                    Directory.SetCurrentDirectory(strPath);
                    proc.StartInfo.FileName = "Outlook.exe";
                    // The assignment inside the condition records whether the executable was
                    // found, which later decides whether the fallback text is added.
                    if (bIsFileExist = File.Exists(proc.StartInfo.FileName))
                    {
                        try
                        {
                            proc.StartInfo.UseShellExecute = false;
                            proc.StartInfo.CreateNoWindow = false;
                            // The archive path is quoted after /a so that a path with spaces stays
                            // one argument.
                            proc.StartInfo.Arguments = string.Format(" /a \"{0}\"", m_zipFileName);
                            bSucceed = proc.Start();
                        }
                        catch (Exception e)
                        {
                            // The exception text is appended to the message shown below, because
                            // bSucceed stays false.
                            strErrorMsg = strErrorMsg + "\n" + e.Message;
                        }
                    }
                }
                else
                {
                    // A path that fails validation is only logged here; bSucceed stays false, so
                    // the error box still appears.
                    m_logger.LogError(@"EmailDiagnosticInfo: Invalid path '" + strLocation + "'");
                    m_logger.LogError(@"EmailDiagnosticInfo: Failed path validation.");
                    m_logger.LogError(@"EmailDiagnosticInfo: We are looking for outlook under:");
                    // The hint depends only on OS bitness, while the pattern accepts either
                    // Program Files folder.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        m_logger.LogError(@"EmailDiagnosticInfo: \Program Files (x86)\Microsoft Office\root\OfficeXX\.");
                    }
                    else
                    {
                        m_logger.LogError(@"EmailDiagnosticInfo: \Program Files\Microsoft Office\root\OfficeXX\.");
                    }
                }
            }
            //
            // Atleast we have to be able to mailto: otherwise how can the user find a way to send us the logs!!
            //
            if (!bIsFileExist)
            {
                // Reached whenever the executable was never found, including a missing registry
                // key, an empty Path value or failed validation.
                strErrorMsg = strErrorMsg + "\n" + Properties.Resources.NoOutlookNoMapiNoMailToUrl;
            }
            proc.Dispose();

            // On success nothing is shown; the new mail window is the only feedback.
            if (!bSucceed)
            {
                MessageBox.Show(this, strErrorMsg, Properties.Resources.DefaultMessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                m_logger.LogError("EmailDiagnosticInfo: " + strErrorMsg);
                return;
            }
        }

        /// <summary>
        /// Methods to prevent multiple instances of UploadLogs.exe
        /// </summary>
        #region AllowSingleInstance
        protected override void OnSourceInitialized(System.EventArgs e)
        {

            // The hook can only be added here, once the HWND exists and PresentationSource can
            // return it.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(new HwndSourceHook(WndProc));
            base.OnSourceInitialized(e);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Compared at run time because the id comes from RegisterWindowMessage; handled is
            // never set and zero is returned, so every message also reaches WPF's own handling.
            if (msg == WM_SHOWPREVIOUSINSTANCE)
            {
                ShowPreviousInstance();
            }
            else
            {
                // If there's a need for this window to handle other messages.
            }
            return IntPtr.Zero;
        }

        private void ShowPreviousInstance()
        {
            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;
            
            Activate();
            // Switching Topmost on and then off raises the window above the others without leaving
            // it always on top.
            Topmost = true;
            Topmost = false;
            this.Focus();
        }

        private IntPtr FindOtherInstance(string processName)
        {
            IntPtr wHnd = IntPtr.Zero;
            // Exactly one process with the given name is taken as the other instance directly;
            // zero or several fall through to a search among processes sharing this process's
            // name.
            Process[] processes = Process.GetProcessesByName(processName);

            if (processes != null
                && processes.Length == 1)
            {
                return processes[0].MainWindowHandle;
            }

            Process currentProcess = Process.GetCurrentProcess();

            processes = null;
            processes = Process.GetProcessesByName(currentProcess.ProcessName);

            // Takes the first process whose id differs and stops. If its main window handle is
            // zero, it looks the window up by module name and title; with no other process, the
            // result stays zero.
            foreach (Process process in processes)
            {
                if (process.Id != currentProcess.Id)
                {
                    wHnd = process.MainWindowHandle;
                    if (wHnd == IntPtr.Zero)
                    {
                        wHnd = WinUtils.FindWindow(process.MainModule.ModuleName, "Submit Logs To Support");
                    }
                    break;
                }
            }

            return wHnd;
        }

        private bool AllowSingleInstance()
        {
            bool bFirst = true;
            UploadLogsMutex = new ELVIRIAMutex();

            // Check if we are the first instance of the agent by attempting to open the mutex...
            if (UploadLogsMutex.OpenExisting(ClientMutexName))
            {
                // Not first instance
                bFirst = false;

                // The handle is only tested for zero; the wake-up message itself is broadcast
                // rather than sent to this handle.
                IntPtr retHWND = FindOtherInstance("NetHelp");

                if (retHWND == IntPtr.Zero)
                {
                    m_logger.LogInfo("Detected another instance of NetHelp but cannot find its window handle.  Exiting..." );
                    // Stops the logger factory before returning; the constructor then releases the
                    // mutex and returns with bFirstInstance false.
                    ILoggerFactory.StopLogger();
                    return bFirst;
                }

                PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWPREVIOUSINSTANCE, IntPtr.Zero, IntPtr.Zero);
                m_logger.LogInfo("Another instance of UploadLogs is running, exiting");
                return bFirst;
            }

            // First process Create a mutex
            // If Mutex not created, Failed to assert ownership of mutex
            if (!UploadLogsMutex.Create(ClientMutexName, true, out bFirst))
            {
                // bFirst here is whatever Create wrote to its out parameter.
                m_logger.LogInfo("UploadLogs Mutex creation failed.  Exiting...");
                return bFirst;
            }

            // With initial ownership requested at creation, this instance holds the mutex until
            // Dispose, which is what makes later launches find it.
            return bFirst;
        }

        #endregion

        /// <summary>
        /// Ceanup mutex!
        /// </summary>
        public void Dispose()  
        {   
            // Null after the constructor's second-instance path, so nothing is disposed twice
            // there.
            if (UploadLogsMutex != null)
            {
                UploadLogsMutex.Dispose();
            }
        }
    }
}
