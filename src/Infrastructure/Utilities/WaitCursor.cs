using System;
using System.Windows.Input;

namespace ELVIRIA.Windows.Client.Infrastructure.Utilities
{
    /// <summary>
    /// Shows the wait cursor for the whole program until disposed, then puts back the one before.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor m_previousCursor;

        public WaitCursor()
        {
            m_previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = m_previousCursor;
        }
    }
}
