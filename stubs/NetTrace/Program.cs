// Stand-in for NetTrace.exe, the tracer that NetHelp starts from its own folder. The real tracer
// is not part of NetHelp; this one does only what NetHelp's calls need:
//   pd_w_<account>_<user>_<yyyyMMdd_HHmmss>  writes <DataPath><that name>.zip with DataPath's .log files
//   /gatherlogs                              the same, named from the current time
//   /silent or nothing                       records in DataPath's NetTrace.log that tracing was asked for
using System;
using System.IO;
using System.IO.Compression;

namespace NetTrace
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Computed as NetHelp computes Paths.DataPath.
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NetHelp", "NetHelp");
            Directory.CreateDirectory(dataPath);

            string argument = args.Length > 0 ? args[0] : "/silent";
            if (argument.Equals("/silent", StringComparison.OrdinalIgnoreCase))
            {
                File.AppendAllText(Path.Combine(dataPath, "NetTrace.log"),
                    DateTime.Now.ToString("MM/dd HH:mm:ss.fff") + ": detailed tracing requested" + Environment.NewLine);
                return 0;
            }

            string archiveName = argument.Equals("/gatherlogs", StringComparison.OrdinalIgnoreCase)
                ? "pd_w_unknown_unknown_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")
                : argument;
            if (!archiveName.StartsWith("pd_w_") || archiveName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                Console.Error.WriteLine("Usage: NetTrace [/silent | /gatherlogs | pd_w_<account>_<user>_<yyyyMMdd_HHmmss>]");
                return 1;
            }

            string zipPath = Path.Combine(dataPath, archiveName + ".zip");
            using (var zip = new ZipArchive(new FileStream(zipPath, FileMode.Create), ZipArchiveMode.Create))
            {
                foreach (string log in Directory.GetFiles(dataPath, "*.log"))
                {
                    // NetHelp keeps its own log open for writing, so the file is shared.
                    using (var source = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (Stream entry = zip.CreateEntry(Path.GetFileName(log)).Open())
                    {
                        source.CopyTo(entry);
                    }
                }
            }
            Console.WriteLine("Wrote " + zipPath);
            return 0;
        }
    }
}
