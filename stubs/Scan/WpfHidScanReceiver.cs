// Stand-in for Garvora.Scan.Windows.Hid: a HID barcode scanner in keyboard-wedge mode, read from a
// WPF element's keyboard input. Working replacement: the scanner types its code much faster than a
// person and ends it with Enter; such a burst is one scan.
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace Garvora.Scan.Windows.Hid;

public sealed class WpfHidScanReceiver : IDisposable
{
    private const int MaxGapMs = 50;
    private const int MinLength = 3;

    private readonly UIElement _target;
    private readonly Action<string> _onScan;
    private readonly StringBuilder _code = new();
    private int _lastAt;

    internal WpfHidScanReceiver(UIElement target, Action<string> onScan)
    {
        _target = target;
        _onScan = onScan;
        target.PreviewTextInput += OnText;
        target.PreviewKeyDown += OnKeyDown;
    }

    private void OnText(object sender, TextCompositionEventArgs e)
    {
        if (e.Timestamp - _lastAt > MaxGapMs) _code.Clear();
        _code.Append(e.Text);
        _lastAt = e.Timestamp;
    }

    /// <summary>Enter right after a fast burst ends a scan; the Enter is then the scanner's, not the screen's.</summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        if (_code.Length >= MinLength && e.Timestamp - _lastAt <= MaxGapMs)
        {
            e.Handled = true;
            _onScan(_code.ToString());
        }
        _code.Clear();
    }

    public void Dispose()
    {
        _target.PreviewTextInput -= OnText;
        _target.PreviewKeyDown -= OnKeyDown;
    }
}
