/*
 * Process-wide static flags that any UI code can read or set. Each starts false and carries no
 * logic of its own.
 */
using System.Linq;

namespace ELVIRIA.Windows.Client.UI
{
    class Globals
    {
        public static bool BypassHardwareRendering { get; set; }
        public static bool UploadLogLaunchedFromCommandLine { get; set; } //to process message from command Line
        public static bool SentMessageToUploadLogsWindow { get; set; }
    }
}
