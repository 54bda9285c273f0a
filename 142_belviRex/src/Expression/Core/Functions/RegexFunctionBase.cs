namespace Expression.Core.Functions;

using System;
using System.Text.RegularExpressions;

/// <summary>
/// Represents a base class for all .NET RegEx functions.
/// </summary>
internal abstract class RegexFunctionBase : FunctionBase
{
    /// <summary>
    /// Resolves the pattern argument into its string value.
    /// </summary>
    /// <param name="argument">An unprocessed single function argument.</param>
    /// <param name="processor">The Func to process URI's.</param>
    /// <returns>The value of the given pattern argument.</returns>
    /// <exception cref="Exception">Thrown when an error occurs while performing an action.</exception>
    protected string GetPattern(string argument, Func<string, bool, string> processor)
    {
        // The argument is trimmed first so surrounding spaces do not affect the acceptability
        // check.
        argument = argument.Trim();
        // A pattern must be a string literal, or contain '~' or '(' so that it can resolve to a
        // value; other bare text is rejected.
        if (!IsAcceptablePatternArgument(argument))
        {
            throw new Exception(Options.LanguageProvider.GetItem("err104"));
        }

        var value = GetArgumentValue(argument, processor);
        // An empty pattern would match everywhere, so it is rejected rather than passed to the
        // regex engine.
        if (string.IsNullOrEmpty(value))
        {
            throw new Exception(Options.LanguageProvider.GetItem("err105"));
        }

        return value;
    }

    /// <summary>
    /// Resolves the given regex pattern into the corresponding <see cref="Regex"/> object
    /// and releases it into the injected action.
    /// </summary>
    /// <param name="pattern">Regular expression pattern.</param>
    /// <param name="action">An action to perform with the resulting <see cref="Regex"/> object.</param>
    /// <returns>The processed result of the injected <paramref name="action"/> implementation.</returns>
    /// <exception cref="Exception">Thrown when an error occurs while performing an action.</exception>
    protected string Apply(string pattern, Func<Regex, string> action)
    {
        Regex regex;

        try
        {
            // Any ArgumentException from building the regex is turned into a localized error that
            // names the pattern and the parser message.
            regex = Expression.RegexUtils.Get(pattern, Options.CaseSensitive);
        }
        catch (ArgumentException e)
        {
            throw new Exception(string.Format(Options.LanguageProvider.GetItem("err106"), pattern, e.Message));
        }

        try
        {
            // A match timeout thrown inside the action becomes a localized error instead of
            // escaping as a RegexMatchTimeoutException.
            return action(regex);
        }
        catch (RegexMatchTimeoutException)
        {
            throw new Exception(string.Format(Options.LanguageProvider.GetItem("err107"), pattern));
        }
    }

    /// <summary>
    /// Determines if the given argument value is acceptable as a pattern.
    /// </summary>
    /// <param name="argument">Function call argument value.</param>
    /// <returns>Returns <see langword="true"/> if the <paramref name="argument"/> is acceptable; otherwise, <see langword="false"/>.</returns>
    private static bool IsAcceptablePatternArgument(string argument)
    {
        // This only looks at the text of the argument; it does not evaluate it.
        return Expression.Utils.IsStringLiteralArgument(argument) ||
               argument.IndexOf('~') >= 0 ||
               argument.IndexOf('(') >= 0;
    }
}
