/*
 * Declares user32 imports for reading the cursor position and for finding, testing and bringing
 * forward windows. The imports that return BOOL are marshalled as the 4-byte Win32 Bool, so C#
 * reads their result as true or false correctly.
 */
namespace mprContextFilter.Utils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Функции Windows для окон и курсора
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Точка экрана
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            /// <summary>
            /// The fields follow the order of the Win32 POINT structure, and Sequential layout
            /// keeps that order when the struct is passed by reference.
            /// </summary>
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
