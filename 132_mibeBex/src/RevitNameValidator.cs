/*
 * Rejects a proposed Revit name that contains any character from a fixed prohibited set, by
 * throwing ArgumentException with a localized message that includes the name.
 */
using System;
using System.Linq;

namespace mibeBex
{
    internal static class RevitNameValidator
    {
        private static readonly char[] ProhibitedChars = ":{}[]|;<>?`~\\".ToCharArray();

        public static void ThrowIfInvalid(string name)
        {
            // A null or empty name passes without error.
            if (string.IsNullOrEmpty(name))
                return;

            if (name.Any(c => ProhibitedChars.Contains(c)))
            {
                var message = ModPlusAPI.Language.GetItem("invalidNameMessage");
                throw new ArgumentException(string.Format(message, name));
            }
        }
    }
}
