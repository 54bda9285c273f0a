/*
 * Turns a StatusBySpf value into a localized message by looking up a resource key through the
 * ModPlusAPI Language class.
 */
namespace dalnoRex.Extensions;

using Enums;
using ModPlusAPI;

/// <summary>
/// Extensions for enums
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// Gets string value of <see cref="StatusBySpf"/>
    /// </summary>
    /// <param name="statusBySpf">Status by SPF</param>
    public static string GetMessage(this StatusBySpf statusBySpf)
    {
        try
        {
            if (statusBySpf == StatusBySpf.NotFound)
                return Language.GetItem("spf1");
            if (statusBySpf == StatusBySpf.Found)
                return Language.GetItem("spf2");
            if (statusBySpf == StatusBySpf.FoundByName)
                return Language.GetItem("spf3");
            if (statusBySpf == StatusBySpf.FoundByGuid)
                return Language.GetItem("spf4");
            if (statusBySpf == StatusBySpf.SpfNotSpecified)
                return Language.GetItem("spf5");
            // Any status other than the five checked above falls back to the shared error text.
            return Language.GetCommonItem("error");
        }
        catch
        {
            // If a lookup throws, the caller gets an empty string instead of an exception.
            return string.Empty;
        }
    }
}
