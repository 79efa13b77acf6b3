/*
 * Checks ELVIRIAMutex as a named lock shared between instances. Opening fails before creation and
 * succeeds once another instance has created and owns the mutex. Acquiring from another thread
 * then fails, and after both instances are disposed the name no longer opens.
 */
using System.Threading;
using ELVIRIA.Windows.Client.Infrastructure.Utilities;
using Xunit;

namespace NetHelp.Tests
{
    public class MutexTests
    {
        [Fact]
        public void SecondInstanceFindsTheOwnedMutexButCannotAcquireIt()
        {
            // The GUID suffix keeps the name unique, so no leftover mutex from another run can
            // collide.
            string name = "NetHelpTests_" + System.Guid.NewGuid().ToString("N");
            var first = new ELVIRIAMutex();
            var second = new ELVIRIAMutex();

            Assert.False(second.OpenExisting(name));
            Assert.True(first.Create(name, true, out bool createdNew));
            Assert.True(createdNew);
            Assert.True(second.OpenExisting(name));
            bool acquired = true;
            // Acquire runs on a new thread, not the one that created the mutex with initial
            // ownership. The expected false shows Acquire returns instead of blocking while the
            // first instance holds it.
            var other = new Thread(() => acquired = second.Acquire());
            other.Start();
            other.Join();
            Assert.False(acquired);

            first.Dispose();
            second.Dispose();
            Assert.False(new ELVIRIAMutex().OpenExisting(name));
        }
    }
}
