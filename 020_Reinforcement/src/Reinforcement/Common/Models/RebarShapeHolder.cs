using Autodesk.Revit.DB.Structure;
using ModPlusAPI;

namespace Reinforcement.Common.Models
{
    /// <summary>
    /// Holder for <see cref="RebarShape"/> and RebarStyle
    /// </summary>
    public class RebarShapeHolder : IRebarShapeMapHolder
    {
        /// <summary>
        /// Initializes new instance of <see cref="RebarShapeHolder"/>
        /// </summary>
        /// <param name="rebarShape"> <see cref="RebarShape"/> </param>
        public RebarShapeHolder(RebarShape rebarShape)
        {
            RebarShape = rebarShape;
            // A null shape gets an empty Name, the key used for lookups and saving, but a
            // localized "auto" DisplayName.
            Name = rebarShape?.Name ?? string.Empty;
            DisplayName = rebarShape == null ? Language.GetCommonItem("auto") : rebarShape.Name;
            RebarStyle = rebarShape?.RebarStyle;
        }

        /// <summary>
        /// Gets <see cref="RebarShape"/>
        /// </summary>
        public RebarShape RebarShape { get; }

        /// <summary>
        /// Gets name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets name for display in UI
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets <see cref="RebarStyle"/>
        /// </summary>
        public RebarStyle? RebarStyle { get; }
    }
}
