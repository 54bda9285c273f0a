/*
 * Stores the on/off choice for the holiday decoration as a registry parameter and reports whether
 * the current local date falls inside the holiday window; the two checks are independent, so
 * callers combine them.
 */
using System;
using ModPlusAPI;

namespace ModPlus.Services.Internal
{
    internal static class NewYearDecorationService
    {
        /// <summary>
        /// Runs before any member is first used, so a missing parameter defaults to enabled while a
        /// saved choice is kept.
        /// </summary>
        static NewYearDecorationService()
        {
            if (!RegistryUtils.HasParameter("NewYearDecoration"))
            {
                RegistryUtils.SetValue("NewYearDecoration", "true");
            }
        }

        /// <summary>
        /// Отображать декор
        /// </summary>
        internal static void Enable()
        {
            RegistryUtils.SetValue("NewYearDecoration", "true");
        }

        /// <summary>
        /// Не отображать декор
        /// </summary>
        internal static void Disable()
        {
            RegistryUtils.SetValue("NewYearDecoration", "false");
        }

        internal static bool IsInDate()
        {
            var date = DateTime.Now;
            var year = date.Year;
            var start = new DateTime(year, 12, 25);

            var end = new DateTime(year + 1, 1, 7);

            // In early January, start moves back into the previous year's December so the window
            // that began then still covers today.
            if (date.Month == 1 && date.Day <= 7)
            {
                start = new DateTime(year - 1, 12, 25);
            }

            if (date >= start && date <= end)
            {
                return true;
            }

            return false;
        }
    }
}
