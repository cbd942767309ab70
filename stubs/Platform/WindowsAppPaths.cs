// Stand-in for Garvora.Platform: where a Windows app keeps its files, whether it runs packaged
// (MSIX), and its DPAPI-protected secrets. Working replacement: the folders are under the user's
// local app data, packaging is asked of the operating system, DPAPI is the system's own.
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Garvora.Core.Platform;

namespace Garvora.Platform;

public static class WindowsAppPaths
{
    public sealed record AppFolder(string Root);

    public sealed record PackageInfo(bool IsPackaged);

    /// <summary>The app's own folder under the user's local app data, made when missing.</summary>
    public static AppFolder For(string app)
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
            Environment.SpecialFolderOption.Create), "Garvora", app);
        Directory.CreateDirectory(root);
        return new(root);
    }

    public static PackageInfo Package()
    {
        if (!OperatingSystem.IsWindows()) return new(false);
        uint length = 0;
        // Without a package identity the call answers APPMODEL_ERROR_NO_PACKAGE; a packaged
        // process gets "buffer too small" for the empty buffer.
        return new(GetCurrentPackageFullName(ref length, IntPtr.Zero) != AppModelErrorNoPackage);
    }

    private const int AppModelErrorNoPackage = 15700;

    [DllImport("kernel32.dll")]
    private static extern int GetCurrentPackageFullName(ref uint packageFullNameLength, IntPtr packageFullName);
}

/// <summary>Secrets kept one file per name, each protected by DPAPI for the current user.</summary>
public static class DpapiSecretStore
{
    public static ISecretStore For(AppDataLayout layout, string name) =>
        new Store(Path.Combine(layout.Root, "secrets", name));

    private sealed class Store(string root) : ISecretStore
    {
        public string? Get(string name)
        {
            var path = PathOf(name);
            return File.Exists(path)
                ? Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser))
                : null;
        }

        public void Set(string name, string value)
        {
            Directory.CreateDirectory(root);
            File.WriteAllBytes(PathOf(name),
                ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        // A secret never set has no folder either, and File.Delete throws for a missing folder.
        public void Delete(string name)
        {
            if (File.Exists(PathOf(name))) File.Delete(PathOf(name));
        }

        private string PathOf(string name) =>
            Path.Combine(root, string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c is '-' or '.' ? c : '_')));
    }
}
