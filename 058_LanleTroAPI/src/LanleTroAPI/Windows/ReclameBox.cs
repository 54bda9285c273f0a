namespace ModPlusAPI.Windows;

/// <summary>
/// Показать окно рекламы
/// </summary>
public static class ReclameBox
{
    /// <summary>
    /// Показать окно рекламы
    /// </summary>
    public static void Show()
    {
        // The showing is recorded before the window opens, so it counts even if the user dismisses
        // it at once.
        Statistic.SendReclameShowing();
        var reclame = new Reclame();
        reclame.ShowDialog();
    }
}
