using System;
using System.Threading;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// A named mutex that keeps count of the ownership it holds, so that Release and Dispose
    /// give up only what was taken.
    /// </summary>
    public class ELVIRIAMutex : IDisposable
    {
        private Mutex m_mutex;
        private int m_ownedCount;

        /// <summary>
        /// Opens the mutex of that name when it exists and keeps its handle.
        /// </summary>
        public bool OpenExisting(string name)
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(name, out mutex))
            {
                return false;
            }
            Close();
            m_mutex = mutex;
            return true;
        }

        /// <summary>
        /// Creates the mutex, or opens it when it exists; false when it can't be had.
        /// </summary>
        public bool Create(string name, bool initiallyOwned, out bool createdNew)
        {
            createdNew = false;
            try
            {
                Mutex mutex = new Mutex(initiallyOwned, name, out createdNew);
                Close();
                m_mutex = mutex;
                if (initiallyOwned && createdNew)
                {
                    m_ownedCount = 1;
                }
                return true;
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is WaitHandleCannotBeOpenedException)
            {
                return false;
            }
        }

        /// <summary>
        /// Takes ownership without waiting; an abandoned mutex counts as taken.
        /// </summary>
        public bool Acquire()
        {
            if (m_mutex == null)
            {
                return false;
            }
            bool acquired;
            try
            {
                acquired = m_mutex.WaitOne(0);
            }
            catch (AbandonedMutexException)
            {
                acquired = true;
            }
            if (acquired)
            {
                m_ownedCount++;
            }
            return acquired;
        }

        public void Release()
        {
            if (m_mutex != null && m_ownedCount > 0)
            {
                m_mutex.ReleaseMutex();
                m_ownedCount--;
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            while (m_ownedCount > 0)
            {
                Release();
            }
            if (m_mutex != null)
            {
                m_mutex.Dispose();
                m_mutex = null;
            }
        }
    }
}
