/*
 * Positions and raises WinUI windows. Centering resizes the window to the given size within its
 * display's work area, falling back to the primary display; raising activates it, tops its
 * Z-order, then calls Win32 SetForegroundWindow.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices;
using WinRT.Interop;

namespace Velrero.Client.Dialogs;

public static class AppWindowsHelper
{

    public static void CenterWindow(Window window, int width, int height)
    {
        nint hWnd = WindowNative.GetWindowHandle(window);
        Microsoft.UI.WindowId windowId =
            Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
        AppWindow appWindow =
            AppWindow.GetFromWindowId(windowId);

        DisplayArea displayArea = DisplayArea.GetFromWindowId(
            windowId,
            DisplayAreaFallback.Primary);

        // Work area excludes the taskbar; e.g. work width 1920 and window width 800 give an X
        // offset of 560.
        int x = displayArea.WorkArea.X + (displayArea.WorkArea.Width - width) / 2;
        int y = displayArea.WorkArea.Y + (displayArea.WorkArea.Height - height) / 2;

        appWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, width, height));
    }

    public static void BringToFront(Window window)
    {
        window.Activate();
        window.AppWindow.MoveInZOrderAtTop();

        nint hWnd = WindowNative.GetWindowHandle(window);
        // Windows may refuse the focus change; the result is ignored.
        SetForegroundWindow(hWnd);
    }

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(nint hWnd);

}
