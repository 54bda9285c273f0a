/*
 * Clears notification-area icons left behind by exited processes by sending WM_MOUSEMOVE messages
 * across the icon toolbars, because the shell drops such an icon when the pointer passes over it.
 * RemovePhantomIcons finds the toolbar under the taskbar's notification area and the one in the
 * hidden-icons overflow window, and passes each to SweepToolbar.
 */
namespace mpConfig.Helpers.TrayIconBuster
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Убирает из области уведомлений значки процессов, которые были завершены (например, модуля
    /// автообновления): оболочка удаляет такой значок, когда над ним проходит мышь
    /// </summary>
    public static class TrayIconBuster
    {
        private const uint WmMouseMove = 0x0200;

        /// <summary>
        /// Провести мышь (сообщениями) по всем панелям значков области уведомлений
        /// </summary>
        public static void RemovePhantomIcons()
        {
            // Each lookup uses the previous handle as its parent, following the taskbar window
            // chain down to its icon toolbar.
            var tray = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Shell_TrayWnd", null);
            var notify = FindWindowEx(tray, IntPtr.Zero, "TrayNotifyWnd", null);
            var pager = FindWindowEx(notify, IntPtr.Zero, "SysPager", null);
            SweepToolbar(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));

            // the overflow area of the hidden icons
            var overflow = FindWindowEx(IntPtr.Zero, IntPtr.Zero, "NotifyIconOverflowWindow", null);
            SweepToolbar(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
        }

        private static void SweepToolbar(IntPtr toolbar)
        {
            // Skips a toolbar that was not found or whose client rectangle could not be read.
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out var rect))
                return;
            // Steps 5 pixels in both directions, so a 40×20 area gets 8×4 = 32 messages.
            for (var x = rect.Left; x < rect.Right; x += 5)
            {
                for (var y = rect.Top; y < rect.Bottom; y += 5)
                    SendMessage(toolbar, WmMouseMove, IntPtr.Zero, (IntPtr)((y << 16) + x));
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetClientRect(IntPtr window, out Rect rect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout keeps the field order of the Win32 RECT that GetClientRect fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
