using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace UnSetup.Tests
{
    public class MsiexecTests
    {
        [Fact]
        public void OneArgumentRemovesSilently()
        {
            string log = Path.GetTempFileName();
            try
            {
                string errors;
                // The expected list shows both kinds of quote mark gone from the name and silent
                // switches added after it.
                ProgramRun.Run("'My \"Client.msi'", new Dictionary<string, string> { { "MSIEXEC_LOG", log } }, out errors);

                Assert.Equal(new[] { "/x", "My Client.msi", "/quiet", "/passive", "/qn" }, ProgramRun.WaitForReport(log));
            }
            finally { File.Delete(log); }
        }

        [Fact]
        public void FormGuideRemovesWithTheInstallersOwnDialogs()
        {
            string log = Path.GetTempFileName();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", log);
            Environment.SetEnvironmentVariable("PATH", ProgramRun.Stubs + Path.PathSeparator + path);
            try
            {
                new UnSetup(UnSetupType.FormGuide, "{8E3DF770-77D0-4694-BFEB-8DF332C039C0}").Run();

                Assert.Equal(new[] { "/x", "{8E3DF770-77D0-4694-BFEB-8DF332C039C0}" }, ProgramRun.WaitForReport(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("MSIEXEC_LOG", null);
                File.Delete(log);
            }
        }
    }
}
