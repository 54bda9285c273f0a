using Autodesk.Revit.DB;

namespace mprContextFilter.Models
{
    /// <summary>
    /// Parameter wrapper for transfer
    /// </summary>
    public class ParameterTransferElement
    {
        /// <summary>
        /// Parameter wrapper for transfer
        /// </summary>
        /// <param name="parameter"><see cref="Parameter"/></param>
        /// <param name="fromType">Is parameter from type</param>
        public ParameterTransferElement(Parameter parameter, bool fromType)
        {
            // FromType marks a parameter read from the element's type rather than from the
            // instance. One Definition name can therefore appear once from each source.
            Parameter = parameter;
            FromType = fromType;
        }

        /// <summary>
        /// Parameter
        /// </summary>
        public Parameter Parameter { get; }

        /// <summary>
        /// Is parameter from type
        /// </summary>
        public bool FromType { get; }
    }
}
