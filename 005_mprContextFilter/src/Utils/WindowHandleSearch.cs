namespace mprContextFilter.Utils
{
    using System;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Окно-владелец по дескриптору главного окна Revit
    /// </summary>
    public class WindowHandleSearch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowHandleSearch"/> class.
        /// </summary>
        /// <param name="handle">Дескриптор главного окна Revit</param>
        public WindowHandleSearch(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// Дескриптор окна
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// Сделать окно Revit владельцем окна WPF
        /// </summary>
        /// <param name="window">Окно WPF</param>
        public void SetAsOwner(Window window)
        {
            if (Handle != IntPtr.Zero)
                _ = new WindowInteropHelper(window) { Owner = Handle };
        }
    }
}
