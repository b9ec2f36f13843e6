/*
 * Starts the Stubs program as a child process and lets tests read what each server kind wrote into
 * the outbox. As the Documents collection fixture, one process serves every test in that
 * collection and is killed on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ObdaRio.Tests
{
    /// <summary>Runs the stand-in servers (stubs/) for the tests, with an outbox of its own.</summary>
    public class StandIns : IDisposable
    {
        /// <summary>
        /// A fixed temp folder, shared with the Stubs process through its command line.
        /// </summary>
        public readonly string Outbox = Path.Combine(Path.GetTempPath(), "ObdaRio.Tests.outbox");
        private readonly Process process;

        public StandIns()
        {
            // Clearing at start keeps files from an earlier run out of the results.
            Clear();
            // This is Bin's parent folder name, so a Bin ending in bin/Debug/<framework> gives
            // Debug. The stubs are then taken from the same configuration.
            string configuration = Path.GetFileName(Path.GetDirectoryName(ServiceFolder.Bin));
            string program = Path.Combine(ServiceFolder.Repo, "stubs", "bin", configuration, "net10.0", "Stubs.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + program + "\" \"" + Outbox + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            // ReadLine blocks until the child writes its first line, and returns null if it exits
            // first. That line is what confirms the servers are ready.
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("Stand-ins listening"))
            {
                throw new InvalidOperationException("The stand-ins did not start: " + line);
            }
        }

        public void Clear()
        {
            if (Directory.Exists(Outbox))
            {
                Directory.Delete(Outbox, true);
            }
        }

        // What the stand-in server of that kind accepted, oldest first.
        public string[] Accepted(string kind)
        {
            string folder = Path.Combine(Outbox, kind);
            // Files are read oldest first by name. A kind with no folder yet gives an empty array.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public void Dispose()
        {
            // The process is killed, then waited on, so it has exited before the fixture goes
            // away.
            process.Kill();
            process.WaitForExit();
        }
    }
}
