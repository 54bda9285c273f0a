namespace miveNix.Services.Failures.Actions;

/// <summary>
/// Represents an element action key, which encapsulates an action to be performed on a set of elements
/// </summary>
public sealed class ElementActionKey
{
    /// <summary>
    /// The action is not checked for null, so invoking Action on such a key throws at call time.
    /// </summary>
    private ElementActionKey(
        string actionId,
        Action<IReadOnlyCollection<ElementId>> action,
        bool requiresCandidates)
    {
        if (string.IsNullOrWhiteSpace(actionId))
        {
            throw new ArgumentException(
                "Action ID cannot be null, empty, or whitespace.",
                nameof(actionId));
        }

        ActionId = actionId;
        Action = action;
        RequiresCandidates = requiresCandidates;
    }

    public string ActionId { get; }
    public bool RequiresCandidates { get; }

    public Action<IReadOnlyCollection<ElementId>> Action { get; }

    /// <summary>
    /// Создаёт новый элемент действия с уникальным идентификатором действия
    /// </summary>
    public static ElementActionKey CreateKey(
        Action<IReadOnlyCollection<ElementId>> action,
        bool requiresCandidates = true)
    {
        // This creates a random id with no dashes, so keys made this way never replace one another
        // in the registry.
        return new ElementActionKey(Guid.NewGuid().ToString("N"), action, requiresCandidates);
    }

    public static ElementActionKey CreateKey(
        string actionId,
        Action<IReadOnlyCollection<ElementId>> action,
        bool requiresCandidates = true)
    {
        return new ElementActionKey(actionId, action, requiresCandidates);
    }
}
