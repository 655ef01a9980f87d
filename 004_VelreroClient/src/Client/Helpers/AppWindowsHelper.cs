using System;
using System.Runtime.InteropServices;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace Velrero.Client.Helpers
{
	public static class AppWindowsHelper

	{
		// WinUI 3: center any window at a given size, falling back to the primary monitor
		public static void CenterWindow(Window window, int width, int height)
		{
			var hWnd = WindowNative.GetWindowHandle(window);
			var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
			var appWindow = AppWindow.GetFromWindowId(windowId);

			// The primary-monitor fallback still yields a work area when the window is not on any
			// display.
			var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);
			var workArea = displayArea.WorkArea;

			// Calculate top-left for centered window
			int left = workArea.X + (workArea.Width - width) / 2;
			// The work area excludes the taskbar. Example: X 0, width 1920, window 800 gives left
			// 560; a window wider than the area starts before X.
			int top = workArea.Y + (workArea.Height - height) / 2;

			// Set position and size
			appWindow.MoveAndResize(new Windows.Graphics.RectInt32(left, top, width, height));
		}

		// Bring a window to the front
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(nint hWnd);
		public static void BringToFront(Window window)
		{
			window.Activate();                         // bring window to top (WinRT-safe)
			window.AppWindow.MoveInZOrderAtTop();       // raise in z-order

			// Windows-specific foreground call
			SetForegroundWindow(WindowNative.GetWindowHandle(window));
		}
	}
}
