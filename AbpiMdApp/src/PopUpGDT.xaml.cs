/*
 * Window that minimizes to the system tray. The constructor creates a tray icon from an embedded
 * resource; double-clicking the icon shows and restores the window. Minimizing hides the window
 * instead of leaving it on the taskbar.
 */
using System;
using System.Windows;

namespace AbpiMdApp;

/// <summary>
///     Interaction logic for PopUpGDT.xaml
/// </summary>
public partial class PopUpGDT : Window
{
    public PopUpGDT()
    {
        InitializeComponent();

        var notifyIcon = new System.Windows.Forms.NotifyIcon();
        var handle = Properties.Resources.GARRIDOR.Handle;
        notifyIcon.Icon = System.Drawing.Icon.FromHandle(handle);
        notifyIcon.Visible = true;
        // Show must come before setting the state, because the window is hidden while minimized.
        notifyIcon.DoubleClick += delegate
        {
            Show();
            WindowState = WindowState.Normal;
        };
        // The icon leaves the tray with the window.
        Closed += delegate { notifyIcon.Dispose(); };
    }

    protected override void OnStateChanged(EventArgs e)
    {
        // Hides the window and leaves the tray icon as the only way back.
        if (WindowState == WindowState.Minimized) Hide();

        base.OnStateChanged(e);
    }
}
