/*
 * Wraps a Revit element, possibly from a linked model, with its Id and a solid taken from its
 * fine-detail geometry, moved into host coordinates by the link's total transform. The constructor
 * reads the solid once, and IsValid records whether a solid with positive volume was found.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;

namespace elmeVio.Models.RelativeElements
{
    /// <summary>
    /// Базовый класс для пересекающих элементов
    /// </summary>
    public abstract class BaseRelativeElement
    {
        private readonly RevitLinkInstance _revitLinkInstance;

        /// <inheritdoc />
        protected BaseRelativeElement(Element element, RevitLinkInstance revitLinkInstance)
        {
            // The link and Element must both be set before GetSolid runs, because it reads both.
            _revitLinkInstance = revitLinkInstance;
            Element = element;
            Id = element.Id;
            GetSolid();
            if (Solid != null)
                IsValid = true;
        }

        /// <summary>
        /// Set only in the constructor, from the solid GetSolid found; it is not updated if a
        /// derived class assigns Solid later.
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Ревит-элемент
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// Id-элемента
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Твердотельная модель элемента
        /// </summary>
        public Solid Solid { get; protected set; }

        private void GetSolid()
        {
            var options = new Options
            {
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Fine
            };

            var solid = Element.get_Geometry(options);

            if (solid != null)
            {
                // A null link means the element is in the host model, so the identity transform
                // leaves its geometry where it is.
                solid = solid.GetTransformed(_revitLinkInstance?.GetTotalTransform() ?? Transform.Identity);
            }

            if (solid != null)
            {
                // Only direct children of the geometry are examined. The first solid with positive
                // volume is kept, and zero-volume solids are skipped; if none qualifies, Solid
                // stays null.
                foreach (var geometryObject in solid)
                {
                    if (geometryObject is Solid s && s.Volume > 0)
                    {
                        Solid = s;
                        break;
                    }
                }
            }
        }
    }
}
