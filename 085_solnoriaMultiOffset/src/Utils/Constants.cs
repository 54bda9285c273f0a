namespace solnoriaMultiOffset.Utils;

using HostMgd.EditorInput;
using Teigha.DatabaseServices;

/// <summary>
/// Постоянные поля
/// </summary>
public static class Constants
{
    /// <summary>
    /// Задержка предпросмотра
    /// </summary>
    public const int PreviewDelay = 300;

    /// <summary>
    /// Фильтр выбора объектов
    /// </summary>
    public static readonly SelectionFilter Filter = new(new[]
    {
        new TypedValue(
            (int)DxfCode.Start,
            "LINE,ARC,CIRCLE,LWPOLYLINE,POLYLINE,SPLINE,ELLIPSE")
    });
}
