using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ObdaRio.Tests
{
    // Every test uses the one Documents folder beside ObdaRio.exe, so they run one at a time, and
    // the same stand-in servers.
    [CollectionDefinition("Documents")]
    public class DocumentsCollection : ICollectionFixture<StandIns> { }

    /// <summary>The service's Documents folder in the test output, reset before each test.</summary>
    static class ServiceFolder
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(ObdaRioService).Assembly.Location);
        public static readonly string Documents = Path.Combine(Bin, "Documents");
        public static readonly string Repo = Path.GetFullPath(Path.Combine(Bin, "..", "..", "..", ".."));

        // Empties the queues and logs and puts back the shipped settings.
        public static void Reset()
        {
            foreach (string pattern in new[] { "*.xml", "*.zip", "*.txt" })
            {
                foreach (string file in Directory.GetFiles(Documents, pattern, SearchOption.AllDirectories))
                {
                    File.Delete(file);
                }
            }
            foreach (string ini in new[] { "UploadPath.ini", "WhatsAppData.ini" })
            {
                File.Copy(Path.Combine(Repo, "src", "Documents", ini), Path.Combine(Documents, ini), true);
            }
        }

        public static void SetIni(string ini, string key, string value)
        {
            string path = Path.Combine(Documents, ini);
            string text = Regex.Replace(File.ReadAllText(path), "^" + key + "=.*$", key + "=" + value, RegexOptions.Multiline);
            File.WriteAllText(path, text);
        }

        // Writes a file under Documents (a queue file, say) and gives its full path.
        public static string Write(string relativePath, string text)
        {
            string path = Path.Combine(Documents, relativePath);
            File.WriteAllText(path, text);
            return path;
        }

        public static string Read(string relativePath)
        {
            string path = Path.Combine(Documents, relativePath);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static string Log()
        {
            return Read(Path.Combine("Log", "BackUpLogFile_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
        }
    }
}
