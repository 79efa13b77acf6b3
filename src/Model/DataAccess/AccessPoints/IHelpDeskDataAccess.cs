using System;
using System.Collections.Generic;

namespace ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints
{
    /// <summary>
    /// The built-in help-desk numbers by country.
    /// </summary>
    public interface IHelpDeskDataAccess
    {
        /// <summary>
        /// Loads the numbers on the calling thread; true when they loaded.
        /// </summary>
        bool InitializeSynchronously(bool waitForCompletion);

        /// <summary>
        /// The callback gets the result of the load on the dispatcher's thread.
        /// </summary>
        void RegisterForInitializationComplete(Action<bool> callback);

        /// <summary>
        /// Country to its numbers; false before a successful load.
        /// </summary>
        bool GetAllPhoneNumbers(ref IDictionary<string, IList<HelpDeskNumber>> countryToNumbersMap);
    }
}
