using System;
using System.Collections.Generic;
using System.Linq;

namespace mideDor.Services.Impl.Windows
{
    /// <summary>
    /// Представляет набор вспомогательных методов для взаимодействия с окнами.
    /// </summary>
    public static class TopLevelWindowUtils
    {
        /// <summary>
        /// The get foreground window.
        /// </summary>
        /// <returns>
        /// Окно переднего плана.
        /// </returns>
        public static WindowHandle GetForegroundWindow()
        {
            var foregroundWindowPointer = NativeMethods.GetForegroundWindow();
            return new WindowHandle(foregroundWindowPointer);
        }

        /// <summary>
        /// Возвращает все окна верхнего уровня, соответствующие указанному предикату.
        /// </summary>
        /// <param name="windowPredicate">
        /// The window predicate.
        /// </param>
        /// <returns>
        /// Коллекция найденных окон.
        /// </returns>
        public static IEnumerable<WindowHandle> FindWindows(Predicate<WindowHandle> windowPredicate)
        {
            if (windowPredicate == null)
                throw new ArgumentNullException(nameof(windowPredicate));

            // The list is created only when the first match is found, so an empty result allocates
            // nothing and returns an empty sequence, never null.
            List<WindowHandle> windows = null;
            NativeMethods.EnumWindows(
                (ptr, _) =>
            {
                var windowHandle = new WindowHandle(ptr);
                if (windowPredicate(windowHandle))
                {
                    if (windows == null)
                        windows = new List<WindowHandle>();
                    windows.Add(windowHandle);
                }

                // Returning true keeps EnumWindows going, so every top-level window is tested.
                return true;
            },
                IntPtr.Zero);
            return windows ?? Enumerable.Empty<WindowHandle>();
        }

        /// <summary>
        /// Ищет дескриптор окна верхнего уровня, соответствующий заданному предикату.
        /// </summary>
        /// <param name="callback">
        /// Предикат поиска окна.
        /// </param>
        /// <returns>
        /// The <see cref="WindowHandle"/>.
        /// </returns>
        public static WindowHandle FindWindow(Predicate<WindowHandle> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            // If nothing matches, the result stays Invalid; callers check IsValid.
            var found = WindowHandle.Invalid;
            NativeMethods.EnumWindows(
                (wnd, _) =>
            {
                var windowHandle = new WindowHandle(wnd);
                if (callback(windowHandle))
                {
                    found = windowHandle;
                    // Returning false stops EnumWindows at the first match.
                    return false;
                }

                return true;
            },
                IntPtr.Zero);
            return found;
        }
    }
}
