using System.Windows.Threading;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints;

namespace ELVIRIA.Windows.Client.Model.DataAccess
{
    /// <summary>
    /// Creates the program's data access, bound to the dispatcher that its callbacks run on.
    /// </summary>
    public static class DataAccessManager
    {
        private static IHelpDeskDataAccess s_helpDeskDataAccess;

        public static void Initialize(ILogger logger, Dispatcher dispatcher)
        {
            s_helpDeskDataAccess = new HelpDeskDataAccess(logger, dispatcher);
        }

        public static IHelpDeskDataAccess GetIHelpDeskDataAccess()
        {
            return s_helpDeskDataAccess;
        }

        public static void Shutdown()
        {
            s_helpDeskDataAccess = null;
        }
    }
}
