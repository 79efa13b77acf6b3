/*
 * Builds a support archive for upload. It first deletes old zip files in the data directory. It
 * writes `netstat -r` output to netstat.log (overwritten) and `ipconfig /all` output to
 * ipconfig.log (appended). It then runs NetTrace.exe with a timestamped name and waits up to 210
 * seconds. Finally it reads account and user ids from the matching file name.
 * CreateSupportLogForUpload is the entry point and returns its results through ref parameters. If
 * NetTrace cannot be started or times out, zipFileName stays empty.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;

namespace ELVIRIA.Windows.Client.UI
{
    /// <summary>
    /// Class to collect a support archive
    /// </summary>
    internal class GatherLogs
    {
        private ILogger m_logger;

        // Time allowed for collecting the support archive
        private readonly System.TimeSpan MaxLogsGatherWaitTime = new System.TimeSpan(0, 3, 30); //210 seconds

        internal GatherLogs(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Generate network diagnostics and write the results (stdout) to a log file
        /// </summary>
        private void GenerateNetInfoLog(string processName, string arguments, bool bAppend = false)
        {
            // Runs a program from the system folder with no window. UseShellExecute must be false
            // for standard output to be redirected.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.Arguments = arguments;
            psi.FileName = string.Format("{0}\\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), processName);
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;

            // Get the result (stdout)
            string result = string.Empty;
            using (Process proc = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, so the child is not blocked on a
                // full output pipe while this thread waits.
                result = proc.StandardOutput.ReadToEnd();
                // Process to end before proceeding
                proc.WaitForExit();
            }

            // Add result to the log file
            if (!string.IsNullOrEmpty(result))
            {
                // The log name is the program name up to its last period, so processName must
                // contain one. For example, "ipconfig.exe" gives index 8, then "ipconfig", then
                // DataPath + "ipconfig.log".
                int period = processName.LastIndexOf('.');
                string logFileName = processName.Substring(0, period);
                string fullPathName = string.Format("{0}{1}.log", Paths.DataPath, logFileName);
                // With bAppend false the file is overwritten, and with true new output is added to
                // the end.
                using (StreamWriter sw = new StreamWriter(fullPathName, bAppend))
                {
                    System.DateTime dt = System.DateTime.Now;
                    int nTID = Thread.CurrentThread.ManagedThreadId;
                    // The entry is prefixed with local month/day time and the thread id as four
                    // hex digits, for example thread 10 gives "000A".
                    string logEntry = dt.ToString("MM/dd HH:mm:ss.fff ") + nTID.ToString("X4") + ": " + result;
                    sw.WriteLine(logEntry);
                }
            }
        }

        /// <summary>
        /// Remove any Zip files if previously found
        /// </summary>
        private void RemoveAllPreviousZipFiles()
        {
            // Deletes every .zip file directly inside the data directory. Subfolders are not
            // searched.
            string[] prevZipDocName = null;

            // Checks for zip file names in the data directory
            prevZipDocName = Directory.GetFiles(Paths.DataPath, "*.zip");
            if (prevZipDocName == null)
            {
                m_logger.LogDebug(string.Format("No previous zip files are found in the following path '{0}'.", Paths.DataPath));
                return;
            }

            foreach (string filename in prevZipDocName)
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
            }
        }

        /// <summary>
        /// This will invoke NetTrace to gather logs
        /// </summary>
        internal void CreateSupportLogForUpload(ref string zipFileName, ref string accountId, ref string userId)
        {
            try
            {
                // Cleared first so that every early return reports no archive.
                zipFileName = string.Empty;
                RemoveAllPreviousZipFiles();

                // Grab netstat and ipconfig results
                GenerateNetInfoLog("netstat.exe", "-r");
                GenerateNetInfoLog("ipconfig.exe", "/all", true);

                StringBuilder gatherLogsProcessName = new StringBuilder();
                gatherLogsProcessName.AppendFormat("{0}NetTrace.exe", Paths.ApplicationPath);

                string sDateTimeStamp = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
                StringBuilder gatherLogsArguments = new StringBuilder();
                // The argument has the form "pd_w_unknown_unknown_yyyyMMdd_HHmmss". The timestamp
                // is what GetActiveUserInfo later searches for.
                gatherLogsArguments.AppendFormat("pd_w_unknown_unknown_{0}", sDateTimeStamp);

                using (Process process = Process.Start(gatherLogsProcessName.ToString(), gatherLogsArguments.ToString()))
                {
                    // Process.Start can return null when no new process is started.
                    if (process == null)
                    {
                        m_logger.LogInfo("Failed to gather logs as there seems to be a trouble launching NetTrace process.");
                        return;
                    }

                    // The timeout is 210,000 ms. On timeout NetTrace is left running and
                    // zipFileName stays empty.
                    if (!process.WaitForExit((int)MaxLogsGatherWaitTime.TotalMilliseconds))
                    {
                        m_logger.LogError("Failed to gather logs as NetTrace didn't finished gathering logs in the alloted time.");
                        return;
                    }
                }

                // The expected archive path is used unless GetActiveUserInfo finds a file carrying
                // the timestamp.
                zipFileName = string.Format("{0}{1}.zip", Paths.DataPath, gatherLogsArguments.ToString());

                // Gets the account and user ids from the archive file name
                GetActiveUserInfo(sDateTimeStamp, ref zipFileName, ref accountId, ref userId);
            }
            catch (System.Exception ex)
            {
                m_logger.LogError(string.Format("Encountered an exception while trying to create a support archive. {0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Get account/user info from the archive name
        /// </summary>
        private void GetActiveUserInfo(string dateTimeStamp, ref string filename, ref string accountId, ref string userId)
        {
            // Scans every file in the data directory whose path contains the timestamp, and splits
            // the file name on '_'. With more than four parts, part 2 is the account id and part 3
            // the user id. For example, "pd_w_A_U_yyyyMMdd_HHmmss.zip" gives A and U, and the
            // default argument gives "unknown" for both. Later matches overwrite earlier ones.
            string[] foundZipDocName = null;
            string[] splitzipfilename = null;

            // Checks the current data directory for the file name holding the time stamp and gets
            // the account and user ids from the file name
            foundZipDocName = Directory.GetFiles(Paths.DataPath);
            if (foundZipDocName == null)
            {
                m_logger.LogInfo(string.Format("Unable to find any zip documents in the following path '{0}'.", Paths.DataPath));
                return;
            }

            foreach (string file in foundZipDocName)
            {
                if (file.Contains(dateTimeStamp))
                {
                    splitzipfilename = Path.GetFileName(file).Split('_');
                    if (splitzipfilename.Length > 4)
                    {
                        if (!string.IsNullOrEmpty(splitzipfilename[2]))
                        {
                            accountId = splitzipfilename[2];
                        }
                        if (!string.IsNullOrEmpty(splitzipfilename[3]))
                        {
                            userId = splitzipfilename[3];
                        }
                        filename = file;
                    }
                }
            }
        }
    }
}
