/*
 * Describes one recognised kind of failure: a predicate that decides whether an exception matches,
 * plus cause, solution and link texts that are looked up through Language.GetItem under a fixed
 * node each time they are read. IsMatch and GetMessage both catch anything thrown by the delegates
 * they are given. A predicate that throws counts as no match. A selector that throws or returns
 * blank text falls back to the exception's own Message.
 */
namespace ModPlusAPI.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One recognisable failure: a match test plus cause, solution and link texts looked up by key
/// under the ModPlusAPI node.
/// </summary>
internal sealed class KnownException
{
    /// <summary>
    /// Node name used for every key lookup in this class.
    /// </summary>
    private const string LangNode = "LanleTroAPI";

    private readonly Func<Exception, bool> _predicate;
    private readonly string _causeKey;
    /// <summary>
    /// A null solution list becomes empty, so Solutions then yields an empty list rather than
    /// failing.
    /// </summary>
    private readonly string[] _solutionKeys;

    public KnownException(Func<Exception, bool> predicate, string causeKey, params string[] solutionKeys)
    {
        _predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        _causeKey = causeKey;
        _solutionKeys = solutionKeys ?? Array.Empty<string>();
    }

    /// <summary>
    /// Resolved on every read and never cached, so the text follows the current language.
    /// </summary>
    public string Cause => Language.GetItem(LangNode, _causeKey);

    /// <summary>
    /// Keeps the constructor's key order and builds a new list on each read.
    /// </summary>
    public IReadOnlyList<string> Solutions => _solutionKeys
        .Select(k => Language.GetItem(LangNode, k))
        .ToList();

    public Func<Exception, string> MessageSelector { get; set; }

    public string LinkUrl { get; set; }

    public string LinkTextKey { get; set; }

    /// <summary>
    /// With no LinkTextKey, the raw LinkUrl itself is shown as the link text.
    /// </summary>
    public string LinkText => string.IsNullOrEmpty(LinkTextKey)
        ? LinkUrl
        : Language.GetItem(LangNode, LinkTextKey);

    /// <summary>
    /// A non-blank selector result wins; otherwise the matched exception's Message is returned, or
    /// null for a null exception.
    /// </summary>
    public string GetMessage(Exception matchedException)
    {
        if (MessageSelector != null)
        {
            try
            {
                var selectedMessage = MessageSelector(matchedException);
                if (!string.IsNullOrWhiteSpace(selectedMessage))
                    return selectedMessage;
            }
            catch
            {
                // Deterministically fall back to the original exception message below.
            }
        }

        return matchedException?.Message;
    }

    public bool IsMatch(Exception exception)
    {
        try
        {
            // A null exception returns false without calling the predicate.
            return exception != null && _predicate(exception);
        }
        catch
        {
            return false;
        }
    }
}
