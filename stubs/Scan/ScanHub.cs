// Stand-in for Garvora.Scan: the hub that hands barcode scans to whoever registered for them.
// Working replacement; the receivers that feed it are in Garvora.Scan.Windows.Hid.
using System.Windows;
using Garvora.Scan.Windows.Hid;

namespace Garvora.Scan;

public sealed class ScanHub
{
    /// <summary>Raised with each scanned code.</summary>
    internal event Action<string>? Scanned;

    /// <summary>Listens for keyboard-wedge scans typed into the element (a window).</summary>
    public WpfHidScanReceiver AttachHid(UIElement target) => new(target, code => Scanned?.Invoke(code));

    public void Detach(WpfHidScanReceiver hid) => hid.Dispose();
}
