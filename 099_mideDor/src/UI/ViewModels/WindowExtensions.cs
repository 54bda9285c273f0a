/*
 * Win32 helpers for WPF windows. One reads a window's native handle. The other makes one native
 * window the owner of another by writing the owner handle through SetWindowLong at index -8.
 * Handles from GetHandler can feed SetOwnerWindowMultiThread.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace mideDor.UI.ViewModels
{
    /// <summary>
    /// Расширения для окон
    /// </summary>
    public static class WindowExtensions
    {
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(
            IntPtr hwnd,
            int index,
            int newStyle);

        /// <summary>
        /// Возвращает дескриптор окна
        /// </summary>
        /// <param name="window">Экземпляр окна</param>
        /// <returns>System.IntPtr</returns>
        internal static IntPtr GetHandler(this Window window)
        {
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's native window exists.
            // Passing that zero to SetOwnerWindowMultiThread then does nothing.
            WindowInteropHelper wih = new WindowInteropHelper(window);
            return wih.Handle;
        }

        public static void SetOwnerWindowMultiThread(
            IntPtr windowHandleOwned, 
            IntPtr intPtrOwner)
        {
            // If either handle is zero, nothing happens and no error is raised.
            if (windowHandleOwned != IntPtr.Zero && intPtrOwner != IntPtr.Zero)
            {
                // The value returned by SetWindowLong is discarded.
                SetWindowLong(windowHandleOwned, -8, intPtrOwner.ToInt32());
            }
        }
    }
}
