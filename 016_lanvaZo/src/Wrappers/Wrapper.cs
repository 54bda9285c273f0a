using Autodesk.Revit.DB;
using RenbeRia.Utils;
using System;
using FloorWrapper = lanvaZo.Wrappers.FloorWrapper;

namespace lanvaZo.Wrappers
{
    /// <summary>
    /// Basic wrapper around elements that can be sweeped
    /// </summary>
    public abstract class Wrapper
    {
        /// <summary>
        /// Solid and top point are computed on first access and then cached, so each abstract
        /// getter runs at most once per wrapper.
        /// </summary>
        private readonly Lazy<Solid> _solid;
        private readonly Lazy<XYZ> _topPoint;

        /// <summary>
        /// Gets element solid
        /// </summary>
        /// <returns></returns>
        protected abstract Solid GetSolid();

        /// <summary>
        /// Gets max Z coordinate for element 
        /// </summary>
        /// <returns></returns>
        protected abstract XYZ GetTopPoint();

        /// <summary>
        /// Descendant wrapper
        /// </summary>
        /// <param name="element"></param>
        /// <param name="revitLinkInstance"></param>
        protected Wrapper(Element element, RevitLinkInstance revitLinkInstance)
        {
            RevitElement = element;
            // Lazy delays the virtual calls until after the derived constructor has run; calling
            // GetSolid here directly would run the override before the descendant has set its
            // fields.
            _solid = new Lazy<Solid>(GetSolid);
            _topPoint = new Lazy<XYZ>(GetTopPoint);
            // Null when the element belongs to the current document rather than a link.
            LinkTransform = revitLinkInstance?.GetTotalTransform();
        }

        /// <summary>
        /// Gets transformation link document >
        /// </summary>
        public Transform LinkTransform { get; }

        /// <summary>
        /// Gets wrapped element solid
        /// </summary>
        public Solid ElementSolid => _solid.Value;

        /// <summary>
        /// Gets max top of element
        /// </summary>
        public XYZ TopPoint => _topPoint.Value;

        /// <summary>
        /// Gets element that wraps
        /// </summary>
        public Element RevitElement { get; }

        /// <summary>
        /// Gets or sets floor of element pass through segment
        /// </summary>
        public FloorWrapper BotFloor { get; set; }

        /// <summary>
        /// Gets or sets floor of element pass segment with its top
        /// </summary>
        public FloorWrapper TopFloor { get; set; }
    }
}
