/*
 * Formats a DateTime as text for folder names, choosing a pattern from DateTimeFolderType; hyphens
 * replace colons, so no result holds a colon.
 */
using System;

namespace mideDor.Services
{
    /// <summary>
    /// Конвертация дат и не только..
    /// </summary>
    internal static class ConvertUtils
    {

        /// <summary>
        /// C# prefers DateTime's own ToString overloads, so this extension runs only when the
        /// argument is a DateTimeFolderType. For 14:07, Time gives "14-07".
        /// </summary>
        public static string ToString(this DateTime dateTime, Enum.DateTimeFolderType dateTimeFolderType)
        {
            // Any value outside the five listed members throws ArgumentOutOfRangeException.
            return dateTimeFolderType switch
            {
                Enum.DateTimeFolderType.DateAndTime => dateTime.ToString("dd-MM-yyyy HH-mm"),
                Enum.DateTimeFolderType.Date => dateTime.ToString("dd-MM-yyyy"),
                Enum.DateTimeFolderType.Time => dateTime.ToString("HH-mm"),
                Enum.DateTimeFolderType.DateReverseAndTime => dateTime.ToString("yyyy-MM-dd HH-mm"),
                Enum.DateTimeFolderType.DateReverse => dateTime.ToString("yyyy-MM-dd"),
                _ => throw new ArgumentOutOfRangeException(nameof(dateTimeFolderType), dateTimeFolderType, null)
            };
        }


    }
}
