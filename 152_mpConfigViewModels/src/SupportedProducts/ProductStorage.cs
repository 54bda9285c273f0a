namespace SupportedProducts
{
    using System.Collections.Generic;
    using System.Linq;
    using Products;

    /// <summary>
    /// Установленные продукты, к которым подключается ModPlus. Читаются при создании
    /// </summary>
    public class ProductStorage
    {
        /// <summary>
        /// Ищет установленные продукты в <see cref="SupportProductInteraction.ProgramFilesDirectory"/>
        /// </summary>
        public ProductStorage()
        {
            Autocad = AutocadProduct.FindInstalled().ToList();
            Revit = RevitProduct.FindInstalled().ToList();
            Renga = RengaProduct.FindInstalled().ToList();
        }

        /// <summary>Установленные версии AutoCAD</summary>
        public List<AutocadProduct> Autocad { get; }

        /// <summary>Установленные версии Revit</summary>
        public List<RevitProduct> Revit { get; }

        /// <summary>Установленные версии Renga</summary>
        public List<RengaProduct> Renga { get; }

        /// <summary>
        /// Не найдено ни одного продукта
        /// </summary>
        public bool IsEmpty() => !Autocad.Any() && !Revit.Any() && !Renga.Any();
    }
}
