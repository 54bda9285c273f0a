using System;
using Autodesk.Revit.DB;

namespace mprEqualCurtainWalls.Model
{
    /// <summary>
    /// Represents information for retrieving <see cref="Parameter"/>
    /// </summary>
    public class ParameterDefinition
    {
        /// <summary>
        /// Instantiate a new instance of <see cref="ParameterDefinition"/>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="guid"></param>
        /// <param name="builtInParameter"></param>
        public ParameterDefinition(string name, Guid guid, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            // An empty Guid means the parameter is not shared; lookup then falls back to the
            // built-in id or the name.
            Guid = guid;
            // INVALID means the parameter has no built-in id.
            BuiltInParameter = builtInParameter;
            Name = name;
        }

        /// <summary>
        /// Instantiate a new instance of <see cref="ParameterDefinition"/>
        /// </summary>
        public ParameterDefinition()
            : this(string.Empty, Guid.Empty, BuiltInParameter.INVALID)
        {
        }

        /// <summary>
        /// <see cref="Guid"/>
        /// </summary>
        public Guid Guid { get; set; }
        
        /// <summary>
        /// <see cref="BuiltInParameter"/>
        /// </summary>
        public BuiltInParameter BuiltInParameter { get; set; }
        
        /// <summary>
        /// <see cref="Parameter"/> name
        /// </summary>
        public string Name { get; set; }
    }
}
