using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Settings, MessagingCenter and Application.Current are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppClient002.Tests
{
    static class TestSetup
    {
        // The settings store of these tests lives in a folder of their own.
        [ModuleInitializer]
        internal static void Init()
        {
            var home = Path.Combine(Path.GetTempPath(), "appclient002-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("APPCLIENT_HOME", home);
        }
    }
}
