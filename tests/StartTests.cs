/*
 * Starts the built ObdaRio.exe as a real service under mono-service. It polls the day's backup log
 * until the "Info - Service Started" line appears, then stops the host with SIGTERM. The lock file
 * is deleted first, so an old one from an earlier run does not get in the way of the start.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ObdaRio.Tests
{
    [Collection("Documents")]
    public class StartTests
    {
        [Fact]
        public void ServiceStartsUnderTheServiceHost()
        {
            ServiceFolder.Reset();
            string lockFile = Path.Combine(Path.GetTempPath(), "ObdaRio.Tests.lock");
            File.Delete(lockFile);
            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                "--no-daemon -l:\"" + lockFile + "\" \"" + Path.Combine(ServiceFolder.Bin, "ObdaRio.exe") + "\"");
            start.UseShellExecute = false;
            // Mono's path mapping, so the paths the service uses resolve on this file system.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process host = Process.Start(start))
            {
                try
                {
                    // This waits up to 300 polls of 100 ms, about 30 seconds, before the final
                    // assertion.
                    for (int i = 0; i < 300 && !ServiceFolder.Log().Contains("Info - Service Started"); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Contains("Info - Service Started", ServiceFolder.Log());
                }
                finally
                {
                    // Stopped as the README stops it: SIGTERM, which also removes the lock file.
                    Process.Start("kill", host.Id.ToString()).WaitForExit();
                    // The wait lets the host exit before the using block disposes it.
                    host.WaitForExit();
                }
            }
        }
    }
}
