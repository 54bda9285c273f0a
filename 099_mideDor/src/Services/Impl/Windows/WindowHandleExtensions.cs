using System.Text;

namespace mideDor.Services.Impl.Windows
{
    /// <summary>
    /// Расширения класса <see cref="WindowHandle"/>.
    /// </summary>
    public static class WindowHandleExtensions
    {
        /// <summary>
        /// The is visible.
        /// </summary>
        /// <param name="windowHandle">
        /// The handle.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool IsVisible(this WindowHandle windowHandle)
        {
            return NativeMethods.IsWindowVisible(windowHandle.RawPtr);
        }

        /// <summary>
        /// Get window class.
        /// </summary>
        /// <param name="windowHandle">
        /// The handle.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetClassName(this WindowHandle windowHandle)
        {
            // The buffer starts at 255 characters and doubles after each call.
            var classNameCapacity = 255;
            int length;

            StringBuilder classBuffer;
            do
            {
                classBuffer = new StringBuilder(classNameCapacity);
                length = NativeMethods.GetClassName(windowHandle.RawPtr, classBuffer, classBuffer.Capacity);
                // Doubling before the loop test means the test compares against the new capacity,
                // not the one just used. For example, with 255 the test checks whether length
                // equals 509.
                classNameCapacity *= 2;
            }
            while (length == classNameCapacity - 1);

            return classBuffer.ToString();
        }

        /// <summary>
        /// The get window text.
        /// </summary>
        /// <param name="windowHandle">
        /// The window handle.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string GetWindowText(this WindowHandle windowHandle)
        {
            var titleLength = NativeMethods.GetWindowTextLength(windowHandle.RawPtr);
            // A length of zero covers windows with no title and failed calls alike; both return an
            // empty string.
            if (titleLength > 0)
            {
                // Adds one slot for the terminating null character, so the whole title fits.
                var titleBuffer = new StringBuilder(titleLength + 1);
                NativeMethods.GetWindowText(windowHandle.RawPtr, titleBuffer, titleBuffer.Capacity);

                return titleBuffer.ToString();
            }

            return string.Empty;
        }
    }
}
