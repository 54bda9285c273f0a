// The nanoCAD add-in (solnoriaDimByLine) and the AutoCAD one (mpDimByLine) build this file, the namespace chosen by
// the symbol NANOCAD.
#if NANOCAD
namespace solnoriaDimByLine.models
#else
namespace mpDimByLine.models
#endif
{
    /// <summary>
    /// Элемент списка окна, который можно скрыть поиском по имени
    /// </summary>
    public interface IWindowData
    {
        /// <summary>
        /// Имя, по которому ищется элемент
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Виден ли элемент в списке
        /// </summary>
        bool IsVisible { get; set; }
    }
}
