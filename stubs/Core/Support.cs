// Stand-in for Garvora.Core.Support: the framework's log.
namespace Garvora.Core.Support;

public interface ICoreLog
{
    void Info(string area, string message);
    void Warn(string area, string message, Exception? ex = null);
    void Error(string area, string message, Exception? ex = null);
}

/// <summary>A log that drops everything.</summary>
public static class NullCoreLog
{
    public static ICoreLog Instance { get; } = new Null();

    private sealed class Null : ICoreLog
    {
        public void Info(string area, string message) { }
        public void Warn(string area, string message, Exception? ex = null) { }
        public void Error(string area, string message, Exception? ex = null) { }
    }
}

/// <summary>A log that appends one line per entry to a file.</summary>
public sealed class FileCoreLog : ICoreLog
{
    private readonly string _path;
    private readonly Lock _lock = new();

    public FileCoreLog(string path)
    {
        _path = path;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    }

    public void Info(string area, string message) => Write("INFO", area, message, null);
    public void Warn(string area, string message, Exception? ex = null) => Write("WARN", area, message, ex);
    public void Error(string area, string message, Exception? ex = null) => Write("ERROR", area, message, ex);

    private void Write(string level, string area, string message, Exception? ex)
    {
        var line = $"{DateTimeOffset.Now:O} {level} [{area}] {message}{(ex is null ? "" : " | " + ex)}{Environment.NewLine}";
        try
        {
            using (_lock.EnterScope()) File.AppendAllText(_path, line);
        }
        catch (IOException)
        {
            // A log that can't be written loses the line, never the caller.
        }
    }
}
