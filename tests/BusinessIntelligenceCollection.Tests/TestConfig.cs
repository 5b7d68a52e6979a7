using System;
using System.IO;
using System.Threading;
using BusinessIntelligenceCollection.Collection;
using BusinessIntelligenceCollection.ProxyImpl;
using Xunit;

namespace BusinessIntelligenceCollection.Tests
{
    /// <summary>
    /// Helpers for tests that share the library's static state; they run in one collection.
    /// </summary>
    internal static class TestConfig
    {
        internal const string Collection = "Static state";

        /// <summary>
        /// Sets a user configuration value through the dispatcher and waits for its notification.
        /// </summary>
        internal static void Set<T>(ConfigType type, T value)
        {
            using (var done = new ManualResetEventSlim())
            {
                EventHandler handler = (sender, args) => done.Set();
                IUserConfiguration.Context.UserConfigurationNotifyHandler += handler;
                try
                {
                    BusinessIntelligenceWin32Dispatcher.Context.SetUserConfig(type, value);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                }
                finally
                {
                    IUserConfiguration.Context.UserConfigurationNotifyHandler -= handler;
                }
            }
        }

        /// <summary>
        /// A new empty folder under the temp folder.
        /// </summary>
        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bi-tests", Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
