/*
 * Shows a system-tray icon whose menu items and double-click are forwarded as events for the
 * application to handle. The icon is read from a WPF pack URI resource when the object is
 * constructed, and it is visible immediately. Dispose hides the icon before releasing it.
 */
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;

namespace SoundBoard.Services;

// System-tray presence via WinForms NotifyIcon.
public class TrayIconService : IDisposable
{
    private readonly NotifyIcon _notifyIcon;

    public event Action? OpenRequested;
    public event Action? StopAllRequested;
    public event Action? ExitRequested;

    public TrayIconService(string iconPackUri, string tooltipText)
    {
        var menu = new ContextMenuStrip();
        menu.Items.Add("Open SoundBoard", null, (_, _) => OpenRequested?.Invoke());
        menu.Items.Add("Stop All Sounds", null, (_, _) => StopAllRequested?.Invoke());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Exit", null, (_, _) => ExitRequested?.Invoke());

        _notifyIcon = new NotifyIcon
        {
            Icon = LoadIcon(iconPackUri),
            Text = tooltipText,
            Visible = true,
            ContextMenuStrip = menu,
        };

        // A double-click raises the same event as the Open menu item.
        _notifyIcon.DoubleClick += (_, _) => OpenRequested?.Invoke();
    }

    private static Icon LoadIcon(string packUri)
    {
        // The URI must be absolute. If no resource is found, the constructor fails with
        // FileNotFoundException.
        var resource = System.Windows.Application.GetResourceStream(new Uri(packUri, UriKind.Absolute));

        if (resource is null)
        {
            throw new FileNotFoundException($"Tray icon resource not found: {packUri}");
        }

        using var stream = resource.Stream;
        return new Icon(stream);
    }

    public void ShowBalloon(string title, string text)
    {
        // The 2500 ms is passed as the balloon timeout.
        _notifyIcon.ShowBalloonTip(2500, title, text, ToolTipIcon.Info);
    }

    public void Dispose()
    {
        // The icon is hidden first so that it is removed from the tray when disposed.
        _notifyIcon.Visible = false;
        _notifyIcon.Dispose();
        GC.SuppressFinalize(this);
    }
}
