namespace ModPlusAPI.Windows;

/// <summary>Окно ввода префикса и суффикса</summary>
public static class PrefixSuffixBox
{
    /// <summary>
    /// Показать окно ввода префикса
    /// </summary>
    /// <returns>Введенный префикс</returns>
    public static string ShowGetPrefix()
    {
        // ShowDialog blocks until the window closes, so the text is read at close time. Closing
        // without pressing OK still returns whatever was typed.
        var win = new SetPrefixSuffixWin(true, false);
        win.ShowDialog();
        return win.TbPrefix.Text;
    }

    /// <summary>
    /// Показать окно ввода суффикса
    /// </summary>
    /// <returns>Введенный суффикс</returns>
    public static string ShowGetSuffix()
    {
        var win = new SetPrefixSuffixWin(false, true);
        win.ShowDialog();
        return win.TbSuffix.Text;
    }

    /// <summary>
    /// Показать окно ввода префикса и суффикса
    /// </summary>
    /// <returns>Введенные префикс и суффикс</returns>
    public static string[] ShowGetPrefixAndSuffix()
    {
        // Index 0 holds the prefix and index 1 holds the suffix.
        var win = new SetPrefixSuffixWin(true, true);
        win.ShowDialog();
        return [win.TbPrefix.Text, win.TbSuffix.Text];
    }
}
