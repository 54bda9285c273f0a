using System;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;
using belviRex.Services;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Обертка для типа материала
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class MaterialWrapper : ElementWrapper
    {
        private string _nameByParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialWrapper"/> class.
        /// </summary>
        /// <param name="material"><see cref="Material"/></param>
        public MaterialWrapper(Material material)
        : base(material)
        {
            Material = material;
        }

        /// <summary>
        /// Тип материала
        /// </summary>
        public Material Material { get; }

        /// <summary>
        /// Имя материала по его внутреннему параметру "Название (материал)"
        /// </summary>
        public string NameByParameter
        {
            get
            {
                // Read once and cached. A missing parameter or a null string becomes empty, so
                // Match never compares against null and never repeats the lookup.
                return _nameByParameter
                       ??= Material.get_Parameter(BuiltInParameter.MATERIAL_NAME)?.AsString() ??
                           string.Empty;
            }
        }

        /// <summary>
        /// Соотвествует ли имя искомому
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Match(string name)
        {
            // A name matches if it equals either the wrapper's Name or the material-name
            // parameter, ignoring case. For example, "concrete" matches "Concrete".
            return Name.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                   NameByParameter.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
