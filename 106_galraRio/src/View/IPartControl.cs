using galraRio.Enums;

namespace galraRio.View
{
    /// <summary>
    /// Панель настроек способа разрезания
    /// </summary>
    public interface IPartControl
    {
        /// <summary>Способ разрезания панели</summary>
        SplitMethod SplitMethod { get; }
    }
}
