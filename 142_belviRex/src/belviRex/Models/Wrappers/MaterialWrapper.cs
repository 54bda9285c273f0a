using System;
using Autodesk.Revit.DB;

namespace belviRex.Models.Wrappers
{
    /// <summary>Wrapper for material</summary>
    internal class MaterialWrapper : ElementWrapper
    {
        /// <summary>
        /// Null means not yet read; once read it is never null, because a missing parameter caches
        /// an empty string.
        /// </summary>
        private string _nameByParameter;
        
        /// <summary>Init new instance of <see cref="MaterialWrapper" /></summary>
        /// <param name="material"></param>
        public MaterialWrapper(Material material)
            : base(material)
        {
            Material = material;
        }

        /// <summary>Material element</summary>
        public Material Material { get; }

        /// <summary>Name by BuiltInParameterExtensions.ALL_MODEL_TYPE_NAME</summary>
        public string NameByParameter => _nameByParameter ??
                                         (_nameByParameter =
                                             Material.get_Parameter(
                                                     BuiltInParameter.ALL_MODEL_TYPE_NAME)?.AsString() ??
                                             string.Empty);

        /// <summary>Checking by material name and by name by parameter (ALL_MODEL_TYPE_NAME = '{name}')</summary>
        /// <param name="name"></param>
        public bool Match(string name)
        {
            // Case-insensitive on both names, so "Concrete" matches "concrete"; a material whose
            // type-name parameter is missing falls back to an empty string, which matches only an
            // empty query.
            return Name.Equals(name, StringComparison.OrdinalIgnoreCase) ||
                   NameByParameter.Equals(name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
