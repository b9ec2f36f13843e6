// The stand-ins' outbox: one file for each thing a stand-in server accepted, in a folder per server.
namespace ObdaRio.Stubs;

public class Outbox
{
    private readonly string folder;
    private int count;

    public Outbox(string folder)
    {
        this.folder = folder;
    }

    public string Save(string kind, string name, byte[] content)
    {
        string dir = Path.Combine(folder, kind);
        Directory.CreateDirectory(dir);
        string path = Path.Combine(dir, Interlocked.Increment(ref count).ToString("D4") + "-" + name);
        File.WriteAllBytes(path, content);
        return path;
    }
}
