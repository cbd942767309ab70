// Stand-in for Garvora.Core.Signal's object storage: the cloud's buckets, kept as a folder on
// this machine (one file per bucket/key under "store/" of the app's data root).
using System.Text;

namespace Garvora.Core.Signal;

/// <summary>The object storage the apps read and write documents in.</summary>
public interface IS3Storing
{
    /// <summary>The document's text; <see cref="FileNotFoundException"/> when there is none.</summary>
    Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct = default);

    Task UploadTextAsync(string bucket, string key, string body, CancellationToken ct = default);
}

/// <summary>Object storage on a folder: <c>{root}/{bucket}/{key}</c>.</summary>
public sealed class FolderStorage : IS3Storing
{
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public FolderStorage(string root) => Root = root;

    public string Root { get; }

    public async Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct = default)
    {
        var path = PathOf(bucket, key);
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!File.Exists(path)) throw new FileNotFoundException("no such key: " + bucket + "/" + key, key);
            return await File.ReadAllTextAsync(path, Encoding.UTF8, ct).ConfigureAwait(false);
        }
        finally { Gate.Release(); }
    }

    public async Task UploadTextAsync(string bucket, string key, string body, CancellationToken ct = default)
    {
        var path = PathOf(bucket, key);
        await Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var tmp = path + ".tmp";
            await File.WriteAllTextAsync(tmp, body, Encoding.UTF8, ct).ConfigureAwait(false);
            File.Move(tmp, path, overwrite: true);
        }
        finally { Gate.Release(); }
    }

    /// <summary>The keys under a prefix, for the stand-ins that list a folder of documents.</summary>
    public IReadOnlyList<string> List(string bucket, string prefix)
    {
        var dir = Path.Combine(Root, bucket);
        if (!Directory.Exists(dir)) return [];
        return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
            .Where(f => !f.EndsWith(".tmp", StringComparison.Ordinal))
            .Select(f => Path.GetRelativePath(dir, f).Replace('\\', '/'))
            .Where(k => k.StartsWith(prefix, StringComparison.Ordinal))
            .Order(StringComparer.Ordinal)
            .ToList();
    }

    public bool Exists(string bucket, string key) => File.Exists(PathOf(bucket, key));

    public void Delete(string bucket, string key) => File.Delete(PathOf(bucket, key));

    private string PathOf(string bucket, string key)
    {
        if (key.Contains("..", StringComparison.Ordinal) || Path.IsPathRooted(key))
            throw new ArgumentException("bad key " + key, nameof(key));
        return Path.Combine(Root, bucket, key.Replace('/', Path.DirectorySeparatorChar));
    }
}
