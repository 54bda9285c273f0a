/*
 * Declares user32 functions for finding and inspecting top-level windows. EnumWindows walks those
 * windows through an EnumWindowsProc callback, while the class name, title, visibility and
 * foreground functions let callers filter them, and SendMessage addresses them. The text functions
 * use Unicode, so the StringBuilder capacities and maxCount values are in characters.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace mideDor.Services.Impl.Windows
{
    /// <summary>
    /// Функции user32 для работы с окнами верхнего уровня
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Функция обратного вызова EnumWindows: true - продолжить перебор
        /// </summary>
        internal delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

        /// <summary>
        /// GetClassName and GetWindowText return the number of characters copied, or 0 on failure;
        /// a title buffer needs one place more than GetWindowTextLength for the terminating null.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
