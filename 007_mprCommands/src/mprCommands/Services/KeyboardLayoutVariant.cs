/*
 * Immutable value pairing a text with two native-sized integer layout values, a source and a
 * target, all set once by the constructor and read-only afterwards.
 */
namespace mprCommands.Services;

/// <summary>
/// Вариант текста в другой раскладке клавиатуры
/// </summary>
public readonly struct KeyboardLayoutVariant
{
    public KeyboardLayoutVariant(string text, nint sourceLayout, nint targetLayout)
    {
        Text = text;
        SourceLayout = sourceLayout;
        TargetLayout = targetLayout;
    }

    public string Text { get; }

    public nint SourceLayout { get; }

    public nint TargetLayout { get; }
}
