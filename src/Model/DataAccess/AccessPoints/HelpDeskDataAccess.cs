/*
 * Loads the help-desk numbers once into a read-only map of country name to its numbers, and serves
 * that map afterwards. InitializeSynchronously does the load and must come first; the other two
 * methods only report what it left in m_numbers, where null means the load failed or never ran.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using System.Xml.Linq;
using ELVIRIA.Windows.Client.Infrastructure.Log;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;

namespace ELVIRIA.Windows.Client.Model.DataAccess.AccessPoints
{
    /// <summary>
    /// Reads the built-in help-desk numbers from HelpDeskNumbers.xml in the program's folder.
    /// </summary>
    internal class HelpDeskDataAccess : IHelpDeskDataAccess
    {
        internal const string DataFileName = "HelpDeskNumbers.xml";

        private readonly ILogger m_logger;
        private readonly Dispatcher m_dispatcher;
        private IDictionary<string, IList<HelpDeskNumber>> m_numbers;

        internal HelpDeskDataAccess(ILogger logger, Dispatcher dispatcher)
        {
            m_logger = logger;
            m_dispatcher = dispatcher;
        }

        /// <summary>
        /// The load is finished when this returns, whatever waitForCompletion says.
        /// </summary>
        public bool InitializeSynchronously(bool waitForCompletion)
        {
            m_numbers = Load();
            return m_numbers != null;
        }

        /// <summary>
        /// Posts the result of the load; false before it.
        /// </summary>
        public void RegisterForInitializationComplete(Action<bool> callback)
        {
            // The flag is read at the time of this call, and the callback is queued on the
            // dispatcher, so it never runs inside this call.
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, m_numbers != null);
        }

        public bool GetAllPhoneNumbers(ref IDictionary<string, IList<HelpDeskNumber>> countryToNumbersMap)
        {
            if (m_numbers == null)
            {
                return false;
            }
            // The caller gets the shared map itself; adding to it or to a country's list throws
            // NotSupportedException.
            countryToNumbersMap = m_numbers;
            return true;
        }

        private IDictionary<string, IList<HelpDeskNumber>> Load()
        {
            string path = Paths.ApplicationPath + DataFileName;
            try
            {
                // A country without a name attribute gives a null key (ArgumentNullException), and
                // a repeated name gives an ArgumentException. Both are caught below, so one bad
                // country fails the whole load. A helpdesk entry with a missing attribute gets an
                // empty string instead.
                var numbers = XDocument.Load(path).Root.Elements("country").ToDictionary(
                    country => (string)country.Attribute("name"),
                    country => (IList<HelpDeskNumber>)country.Elements("helpdesk").Select(helpdesk => new HelpDeskNumber
                    {
                        PhoneNumber = (string)helpdesk.Attribute("phonenumber") ?? string.Empty,
                        Description = (string)helpdesk.Attribute("description") ?? string.Empty
                    }).ToList().AsReadOnly());
                return new ReadOnlyDictionary<string, IList<HelpDeskNumber>>(numbers);
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                m_logger.LogError("Cannot read the help desk numbers from '" + path + "': " + e.Message);
                return null;
            }
        }
    }
}
