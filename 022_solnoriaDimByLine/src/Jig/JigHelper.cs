using HostMgd.ApplicationServices;

namespace solnoriaDimByLine.Jig;

/// <summary>
/// Вспомогательный класс для работы с конструкциями ввода в AutoCAD (см. <see cref="HostMgd.EditorInput.DrawJig"/>)
/// </summary>
public static class JigHelper
{
    /// <summary>
    /// Проверка включения привязки
    /// </summary>
    public static bool IsOrthoOrPolarEnabled()
    {
        // Object snap is also included, so any running snap mode makes every cursor move count as
        // significant.
        return IsPolarEnabled() || IsOrthoEnabled() || IsOSnapEnabled();
    }

    /// <summary>
    /// Проверка включения привязки
    /// </summary>
    public static bool IsOSnapEnabled() =>
        Application.GetSystemVariable("OSMODE") is int osModeValue && osModeValue > 0;

    /// <summary>
    /// Проверка включенного полярного отслеживания
    /// </summary>
    public static bool IsPolarEnabled() =>
        Application.GetSystemVariable("AUTOSNAP") is int autoSnapValue && (autoSnapValue & 8) != 0;

    /// <summary>
    /// Проверка включенного орто
    /// </summary>
    public static bool IsOrthoEnabled() =>
        Application.GetSystemVariable("ORTHOMODE") is int ortoValue && ortoValue != 0;
}
