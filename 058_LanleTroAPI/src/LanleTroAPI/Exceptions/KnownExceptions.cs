/*
 * Recognises known kinds of failure anywhere in an exception tree and reports the first
 * KnownException description that fits. TryFind walks the exception and its inner exceptions
 * breadth-first and tests each one against Items in array order, so the array order sets priority.
 * The walk stops after a fixed number of exceptions, and any failure during detection yields
 * false. The predicates inspect types, WebException status codes, a property read by reflection
 * and message text. The network and HTML entries supply their own message selectors.
 */
namespace ModPlusAPI.Exceptions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Web;
using Web.Models.Exceptions;

internal static class KnownExceptions
{
    /// <summary>
    /// Caps how many exceptions are dequeued, which bounds the work for very deep chains or wide
    /// aggregates.
    /// </summary>
    private const int MaxCheckedExceptions = 20;

    /// <summary>
    /// WebException statuses treated as network failures; any other status, such as ProtocolError,
    /// does not match the network entry.
    /// </summary>
    private static readonly HashSet<WebExceptionStatus> NetworkWebExceptionStatuses = new HashSet<WebExceptionStatus>
    {
        WebExceptionStatus.ConnectFailure,
        WebExceptionStatus.NameResolutionFailure,
        WebExceptionStatus.ProxyNameResolutionFailure,
        WebExceptionStatus.SendFailure,
        WebExceptionStatus.ReceiveFailure,
        WebExceptionStatus.ConnectionClosed,
        WebExceptionStatus.KeepAliveFailure,
        WebExceptionStatus.PipelineFailure,
        WebExceptionStatus.SecureChannelFailure,
        WebExceptionStatus.TrustFailure,
        WebExceptionStatus.Timeout
    };

    /// <summary>
    /// Compared case-sensitively against the ToString of an HttpRequestError property that
    /// IsNetworkException reads by reflection.
    /// </summary>
    private static readonly HashSet<string> NetworkHttpRequestErrors = new HashSet<string>(StringComparer.Ordinal)
    {
        "NameResolutionError",
        "ConnectionError",
        "SecureConnectionError",
        "ProxyTunnelError",
        "ResponseEnded"
    };

    /// <summary>
    /// For a single exception the earliest matching entry wins. The network entry shows the joined
    /// inner-message chain, and the HTML entry replaces the raw markup with a localized text.
    /// </summary>
    private static readonly KnownException[] Items = new[]
    {
        new KnownException(
            IsRevitDesignLimitsException,
            "ke3",
            "ke4",
            "ke5"),
        new KnownException(
            exception => exception is MissingMethodException,
            "ke13",
            "ke14",
            "ke15")
        {
            LinkUrl = "https://installer.example/installer",
            LinkTextKey = "ke16"
        },
        new KnownException(
            IsNetworkException,
            "ke6",
            "ke7",
            "ke12",
            "ke8")
        {
            MessageSelector = GetExceptionChainMessage
        },
        new KnownException(
            IsHtmlResponseException,
            "ke9",
            "ke11",
            "ke12",
            "ke7",
            "ke8")
        {
            MessageSelector = _ => Language.GetItem("LanleTroAPI", "ke10")
        }
    };

    /// <summary>
    /// Breadth-first order, for example with an AggregateException holding A and B: the aggregate
    /// is tested, then A, then B, then A's inner exception, then B's.
    /// </summary>
    public static bool TryFind(Exception exception, out KnownException knownException, out Exception matchedException)
    {
        // Both outs are null on every false return, including the catch path.
        knownException = null;
        matchedException = null;

        if (exception == null)
            return false;

        try
        {
            var candidates = new Queue<Exception>();
            candidates.Enqueue(exception);

            var checkedCount = 0;
            // Exceptions still queued when the cap is reached are never examined, and the method
            // returns false.
            while (candidates.Count > 0 && checkedCount < MaxCheckedExceptions)
            {
                var current = candidates.Dequeue();
                checkedCount++;

                foreach (var item in Items)
                {
                    if (!item.IsMatch(current))
                        continue;

                    // matchedException may be an inner exception rather than the one passed in,
                    // and GetMessage is meant to receive it.
                    knownException = item;
                    matchedException = current;
                    return true;
                }

                // Every entry of InnerExceptions is followed, not only the first one that
                // InnerException exposes, so all branches are searched.
                if (current is AggregateException aggregateException)
                {
                    foreach (var innerException in aggregateException.InnerExceptions)
                    {
                        if (innerException != null)
                            candidates.Enqueue(innerException);
                    }
                }
                else if (current.InnerException != null)
                {
                    candidates.Enqueue(current.InnerException);
                }
            }
        }
        catch
        {
            // Detection must never hide the original exception handling.
        }

        return false;
    }

    public static bool IsKnown(Exception exception)
    {
        return TryFind(exception, out _, out _);
    }

    private static bool IsRevitDesignLimitsException(Exception exception)
    {
        // Needs both the type-name prefix and the phrase, matched case-insensitively. A null
        // Message makes the lifted comparison false.
        return IsRevitApiException(exception) &&
               exception.Message?.IndexOf("Revit design limits", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool IsRevitApiException(Exception exception)
    {
        // Matches by full type name only, so no type from that namespace is referenced here.
        return exception.GetType().FullName?.StartsWith("Autodesk.Revit.Exceptions.", StringComparison.Ordinal) == true;
    }

    private static bool IsNetworkException(Exception exception)
    {
        if (exception is NetworkUnavailableException)
            return true;

        if (exception is System.Net.Sockets.SocketException)
            return true;

        // A WebException is decided by its status alone and never reaches the reflection check
        // below.
        if (exception is WebException { Status: var status })
            return NetworkWebExceptionStatuses.Contains(status);

        // Reads a public property named HttpRequestError from the runtime type. A missing property
        // or a null value gives false.
        var httpRequestError = exception.GetType().GetProperty("HttpRequestError")?.GetValue(exception)?.ToString();
        return httpRequestError != null && NetworkHttpRequestErrors.Contains(httpRequestError);
    }

    private static bool IsHtmlResponseException(Exception exception)
    {
        // Only ClientException or an exception of exactly System.Exception passes this check;
        // subclasses of Exception are rejected.
        if (exception is not ClientException && exception.GetType() != typeof(Exception))
            return false;

        // Leading whitespace is trimmed, so "  <!DOCTYPE html>..." matches case-insensitively.
        var message = exception.Message?.TrimStart();
        return message != null &&
               (message.StartsWith("<html", StringComparison.OrdinalIgnoreCase) ||
                message.StartsWith("<!doctype html", StringComparison.OrdinalIgnoreCase));
    }

    private static string GetExceptionChainMessage(Exception exception)
    {
        var messages = new List<string>();
        // Follows only the InnerException chain, keeping up to 10 distinct trimmed non-empty
        // messages. Outer "A", inner "A", innermost "B" gives "A" and "B" on separate lines. An
        // empty result makes GetMessage fall back to Message.
        for (var current = exception; current != null && messages.Count < 10; current = current.InnerException)
        {
            var message = current.Message?.Trim();
            if (!string.IsNullOrEmpty(message) && !messages.Contains(message))
                messages.Add(message);
        }

        return string.Join(Environment.NewLine, messages);
    }
}
