/*
 * Checks that the help-desk data access loads its phone numbers and reports completion, and that
 * the load fails when the data file is absent. Each test initializes DataAccessManager with the
 * logger and the current thread's dispatcher, gets the access point, and calls Shutdown at the end
 * so the next test starts from fresh static state.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using ELVIRIA.Windows.Client.Model.DataAccess;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;
using Xunit;

namespace NetHelp.Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// Initialize must run before GetIHelpDeskDataAccess. Passing the current dispatcher ties
        /// completion callbacks to the test thread, which is the thread later pumped with
        /// PushFrame.
        /// </summary>
        private static IHelpDeskDataAccess StartDataAccess()
        {
            DataAccessManager.Initialize(ILoggerFactory.GetLogger(), Dispatcher.CurrentDispatcher);
            return DataAccessManager.GetIHelpDeskDataAccess();
        }

        [Fact]
        public void BuiltInNumbersReachTheWindowThroughTheDispatcher()
        {
            IHelpDeskDataAccess dataAccess = StartDataAccess();
            Assert.True(dataAccess.InitializeSynchronously(true));

            bool? result = null;
            var frame = new DispatcherFrame();
            dataAccess.RegisterForInitializationComplete(successful =>
            {
                result = successful;
                // Ends the nested loop started by PushFrame; if the callback never ran, PushFrame
                // would not return and the test would hang.
                frame.Continue = false;
            });
            // Still null although initialization already finished, so the callback is queued on
            // the dispatcher rather than run inside the register call.
            Assert.Null(result);
            Dispatcher.PushFrame(frame);
            Assert.True(result);

            IDictionary<string, IList<HelpDeskNumber>> numbers = null;
            Assert.True(dataAccess.GetAllPhoneNumbers(ref numbers));
            Assert.NotEmpty(numbers["United States"]);
            Assert.NotEmpty(numbers["United States"][0].PhoneNumber);
            DataAccessManager.Shutdown();
        }

        [Fact]
        public void MissingDataFileFailsTheLoad()
        {
            string dataFile = Paths.ApplicationPath + "HelpDeskNumbers.xml";
            // Renaming the file makes it missing; the finally block restores it and shuts down
            // even when an assert fails, so later tests still find it.
            File.Move(dataFile, dataFile + ".moved");
            try
            {
                IHelpDeskDataAccess dataAccess = StartDataAccess();
                Assert.False(dataAccess.InitializeSynchronously(true));
                IDictionary<string, IList<HelpDeskNumber>> numbers = null;
                Assert.False(dataAccess.GetAllPhoneNumbers(ref numbers));
                // A failed load is expected to leave the ref argument as the null it was given.
                Assert.Null(numbers);
            }
            finally
            {
                File.Move(dataFile + ".moved", dataFile);
                DataAccessManager.Shutdown();
            }
        }
    }
}
