namespace dalnoRex.Enums;
/// <summary>
/// Which shared parameter file to load.
/// </summary>
public enum SpfLoadOption
{
    /// <summary>
    /// Текущий файл общих параметров
    /// </summary>
    Current,

    /// <summary>
    /// Выбранный файл общих параметров
    /// </summary>
    Select
}
