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
        private readonly object m_lock = new object();
        private readonly List<Action<bool>> m_waiting = new List<Action<bool>>();
        private IDictionary<string, IList<HelpDeskNumber>> m_numbers;
        private bool? m_loaded;

        internal HelpDeskDataAccess(ILogger logger, Dispatcher dispatcher)
        {
            m_logger = logger;
            m_dispatcher = dispatcher;
        }

        /// <summary>
        /// Callbacks registered before the load get its result when notifyRegistered is true.
        /// </summary>
        public bool InitializeSynchronously(bool notifyRegistered)
        {
            bool loaded = Load();
            List<Action<bool>> waiting;
            lock (m_lock)
            {
                m_loaded = loaded;
                waiting = new List<Action<bool>>(m_waiting);
                m_waiting.Clear();
            }
            if (notifyRegistered)
            {
                waiting.ForEach(callback => Post(callback, loaded));
            }
            return loaded;
        }

        /// <summary>
        /// Posts the result at once after the load, or when the load finishes.
        /// </summary>
        public void RegisterForInitializationComplete(Action<bool> callback)
        {
            lock (m_lock)
            {
                if (m_loaded == null)
                {
                    m_waiting.Add(callback);
                    return;
                }
            }
            Post(callback, m_loaded.Value);
        }

        public bool GetAllPhoneNumbers(ref IDictionary<string, IList<HelpDeskNumber>> countryToNumbersMap)
        {
            lock (m_lock)
            {
                if (m_loaded != true)
                {
                    return false;
                }
                countryToNumbersMap = m_numbers;
                return true;
            }
        }

        private void Post(Action<bool> callback, bool result)
        {
            m_dispatcher.BeginInvoke(DispatcherPriority.Normal, callback, result);
        }

        private bool Load()
        {
            string path = Paths.ApplicationPath + DataFileName;
            try
            {
                var numbers = XDocument.Load(path).Root.Elements("country").ToDictionary(
                    country => (string)country.Attribute("name"),
                    country => (IList<HelpDeskNumber>)country.Elements("helpdesk").Select(helpdesk => new HelpDeskNumber
                    {
                        PhoneNumber = (string)helpdesk.Attribute("phonenumber") ?? string.Empty,
                        Description = (string)helpdesk.Attribute("description") ?? string.Empty
                    }).ToList().AsReadOnly());
                lock (m_lock)
                {
                    m_numbers = new ReadOnlyDictionary<string, IList<HelpDeskNumber>>(numbers);
                }
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is System.Xml.XmlException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                m_logger.LogError("Cannot read the help desk numbers from '" + path + "': " + e.Message);
                return false;
            }
        }
    }
}
