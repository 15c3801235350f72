/*
 * Code-behind for the tile download window. While the window closes, a view-model DataContext
 * tears down its tile renderer, and then the window disposes itself. Disposal detaches the map
 * view, content, command bindings and data context, and forces garbage collection. Hyperlinks open
 * in the shell's default handler.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Win32.SafeHandles;

namespace BRAVEBEX.Maps.Elevation.TileDownloadDialog;

public partial class ElevationMenuWindow : Window, IDisposable
{
    private bool _disposed;
    private SafeHandle? _handle = new SafeFileHandle(IntPtr.Zero, true);

    public ElevationMenuWindow()
    {
        InitializeComponent();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.Collect();
    }

    /// <summary>
    /// The _disposed flag makes later calls do nothing, so the double path from closing and Dispose
    /// runs the cleanup only once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            _handle?.Dispose();
            RemoveLogicalChild(MyMapView);
            Content = null;
            MyMapView = null!;
            CommandBindings.Clear();
            DataContext = null;
        }

        _disposed = true;
    }

    private void ElevationMenuWindow_OnClosing(object sender, CancelEventArgs e)
    {
        // The view model must be torn down before Dispose, because Dispose clears DataContext and
        // the view model reference would be lost.
        if (DataContext is ElevationMenuVM vm)
        {
            vm.DisposeTileRenderer();
            Dispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// Failures to launch the link are swallowed, so a bad link cannot crash the window.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo { FileName = e.Uri.AbsoluteUri, UseShellExecute = true });
        }
        catch (Exception)
        {
        }
    }
}
