/*
 * Finds which model elements an annotation marks and stores them in TaggedElements. The source
 * depends on the runtime type: independent tags give their local tagged elements, room tags give
 * their room unless they tag a linked model, and area and space tags give their host. A
 * multi-reference annotation gives the elements referenced by its dimension. Any other element
 * type leaves the list empty.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace mprTagless.Models
{
    /// <summary>
    /// Обертка для марки с информацией об отмаркированном элементе
    /// </summary>
    public class TagWrapper
    {
        /// <summary>
        /// Списое отмаркированных элементов
        /// </summary>
        public List<Element> TaggedElements { get; } = new List<Element>();

        /// <summary>
        /// Инициализация класса
        /// </summary>
        /// <param name="tag">Марка</param>
        public TagWrapper(Element tag)
        {
            switch (tag)
            {
                case IndependentTag independentTag:
                    var taggedElements = independentTag.GetTaggedLocalElements();
                    // A null result is skipped, and null entries are filtered out before they are
                    // added.
                    if (taggedElements != null)
                        TaggedElements
                            .AddRange(taggedElements
                            .Where(x => x != null));
                    break;
                case RoomTag roomTag:
                {
                    // Rooms in linked models are not recorded, so such a tag yields an empty list.
                    if (roomTag.IsTaggingLink)
                        return;
                    var id = roomTag.TaggedLocalRoomId;
                    Room taggedRoom = null;
                    
                    // The id must be valid and must resolve to a Room in the tag's own document.
                    // Otherwise nothing is added.
                    if (id != null && id != ElementId.InvalidElementId 
                                   && tag.Document.GetElement(id) is Room room)
                        taggedRoom = room;
                    if (taggedRoom != null)
                        TaggedElements.Add(taggedRoom);
                    break;
                }
                case AreaTag areaTag: {
                    if (areaTag.Area != null)
                        TaggedElements.Add(areaTag.Area);
                    break;
                }
                case SpaceTag spaceTag: {
                    if (spaceTag.Space != null)
                        TaggedElements.Add(spaceTag.Space);
                    break;
                }
                case MultiReferenceAnnotation mra:
                    // The set collapses duplicates. For example, two dimension references to the
                    // same element produce a single entry.
                    var ids = new HashSet<ElementId>();
                    // Может быть марка Valve (multi reference annotation type = 14)
                    // при этом mra.DimensionId = ElementId.InvalidElementId
                    if (tag.Document.GetElement(mra.DimensionId) is Dimension dim)
                    {
                        foreach (var reference in dim.References.OfType<Reference>())
                        {
                            ids.Add(reference!.ElementId);
                        }
                    }

                    // When the dimension cannot be resolved, the set stays empty and no element is
                    // added.
                    foreach (var id in ids)
                    {
                        TaggedElements.Add(tag.Document.GetElement(id));
                    }

                    break;
            }
        }
    }
}
