using System;
using System.Linq;
using System.Windows;

namespace ModPlusAPI.IO
{
    /// <summary>
    /// Utils for Clipboard
    /// </summary>
    public static class ClipboardUtils
    {
        /// <summary>
        /// Copy string to clipboard
        /// </summary>
        /// <param name="str">Coped value</param>
        /// <returns>If data clipboarded - return true</returns>
        public static bool CopyToClipboard(this string str)
        {
            // The clipboard may be held open by another process, so the call is tried up to 10
            // times with 10 ms pauses, about 100 ms in total.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetText(str);
                    return true;
                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                }
            }

            return false;
        }

        /// <summary>
        /// Get text from clipboard
        /// </summary>
        /// <returns>String</returns>
        public static string GetFromClipboard()
        {
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    // If all attempts fail, the result is the same as for an empty clipboard.
                    return Clipboard.GetText();
                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                }
            }

            return string.Empty;
        }
    }
}
