/*
 * Wraps a Revit element with the transform it is placed by, storing its id, a display name and,
 * for walls only, a WallWrapper built with the same transform. The name is the wall type name for
 * walls, the family name for family instances, and empty for anything else. IsFromLink compares
 * the element's document with the active document each time it is read.
 */
using Autodesk.Revit.DB;
using RenbeRia;

namespace renreRa.Models
{
    /// <inheritdoc />
    public class BaseElementWrapper
    {
        /// <inheritdoc />
        public BaseElementWrapper(Element baseElement, Transform transform)
        {
            BaseElement = baseElement;
            Id = baseElement.Id;
            Transform = transform;

            switch (baseElement)
            {
                case Wall wall:
                    Name = wall.WallType.Name;
                    // Any element that is not a wall leaves WallWrapper null, so callers must
                    // check for null before using it.
                    WallWrapper = new WallWrapper(wall, transform);
                    break;
                case FamilyInstance fi:
                    Name = fi.Symbol.FamilyName;
                    break;
                default:
                    Name = string.Empty;
                    break;
            }
        }

        /// <summary>
        ///     From link
        /// </summary>
        public bool IsFromLink => !ModPlus.UiApplication.ActiveUIDocument.Document
            .Equals(BaseElement.Document);

        /// <summary>
        ///     Is empty
        /// </summary>
        public bool IsEmpty { get; set; }

        /// <summary>
        ///     Base element
        /// </summary>
        public Element BaseElement { get; }

        /// <summary>
        ///     Transform for link
        /// </summary>
        public Transform Transform { get; }

        /// <summary>
        ///     Name
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Element Id
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        ///     Base wall
        /// </summary>
        public WallWrapper WallWrapper { get; }
    }
}
