/*
 * Resolves a reference picked in Revit to its element, either in the host document or, when the
 * reference points at a RevitLinkInstance, in that link's document. For links it keeps the
 * instance and its total transform, which the transform methods use to move lines and points.
 * Reference rebuilding works by composing stable representation strings that start with the link
 * instance's UniqueId and parsing them against the host document. Equality and hashing use only Id
 * and Document, which is what Distinct and Contains in ElementSelectorContext depend on.
 */
namespace mprInteriorPlanDimensions.Models.Wrappers
{
    using System;
    using System.ComponentModel;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;
    using RenbeRia.Utils;

    /// <summary>
    /// Wrapper for element or linked element that has been selected for processing
    /// </summary>
    public class SelectedElementWrapper : IEquatable<SelectedElementWrapper>
    {
        /// <summary>
        /// This is the host document, kept separately from Document. Stable-representation strings
        /// are always parsed against it.
        /// </summary>
        private readonly Document _doc;
        /// <summary>
        /// The reference exactly as picked. GetReference returns it unchanged for non-grid
        /// elements.
        /// </summary>
        private readonly Reference _reference;

        /// <summary>
        /// Создание экземпляра класса
        /// </summary>
        public SelectedElementWrapper(Document doc, Reference reference)
        {
            _doc = doc;
            _reference = reference;
            // If the picked ElementId resolves to a link instance in the host document, the pick
            // was made inside a linked model.
            if (doc.GetElement(reference.ElementId) is RevitLinkInstance linkInstance)
            {
                IsLinkedElement = true;
                // For linked picks, LinkedElementId is the element's id inside the link document,
                // not in the host.
                Id = reference.LinkedElementId;
                LinkedInstance = linkInstance;
                Document = linkInstance.GetLinkDocument();
                LinkedTransform = linkInstance.GetTotalTransform();
            }
            else
            {
                Id = reference.ElementId;
                Document = doc;
            }

            // The lookup uses whichever document was chosen above, so for links Element belongs to
            // the linked document.
            Element = Document.GetElement(Id);
            // GetReference reads Element, IsLinkedElement, LinkedInstance and Document, so it must
            // run after all of them are set.
            Reference = GetReference();
        }

        /// <summary>
        /// Exported linked transform
        /// </summary>
        public Transform LinkedTransform { get; }

        /// <summary>
        /// Element is linked
        /// </summary>
        public bool IsLinkedElement { get; }

        /// <summary>
        /// Processed reference
        /// </summary>
        public Reference Reference { get; }

        /// <summary>
        /// Element that has been selected for processing
        /// </summary>
        public Element Element { get; }

        /// <summary>Id проекта внутри которого находится элемент</summary>
        public ElementId Id { get; }

        /// <summary>Экземпляр связи, если элемент является связанным</summary>
        public RevitLinkInstance LinkedInstance { get; }

        /// <summary>Проект внутри которого находится элемент</summary>
        public Document Document { get; }

        /// <summary>
        /// Returns line transformed into of link document
        /// </summary>
        /// <param name="line">Line for transformation</param>
        public Line TransformLine(Line line)
        {
            // Host elements get the same Line instance back. LinkedTransform is null for them.
            if (!IsLinkedElement)
                return line;

            // Applies the link instance's total transform to the line.
            return (Line)line.CreateTransformed(LinkedTransform);
        }

        /// <summary>Returns line transformed into coordinates of root model</summary>
        /// <param name="line">Line for transformation</param>
        public Line TransformInverseLine(Line line)
        {
            if (!IsLinkedElement)
                return line;

            // The inverse undoes LinkedTransform, so passing a line through TransformLine and then
            // TransformInverseLine gives back the original geometry within floating-point
            // precision.
            var tempTransform = LinkedTransform.Inverse;

            return (Line)line.CreateTransformed(tempTransform);
        }

        /// <summary>
        /// Returns point transformed into coordinates of link document
        /// </summary>
        /// <param name="xyz">Point for transformation</param>
        public XYZ TransformXyz(XYZ xyz)
        {
            // Host elements get the same point back.
            if (!IsLinkedElement)
                return xyz;

            return LinkedTransform.OfPoint(xyz);
        }

        /// <inheritdoc />
        public bool Equals(SelectedElementWrapper other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Two wrappers are equal when they refer to the same element id in the same document.
            // The picked reference and the link instance play no part.
            return Id.Equals(other.Id) && Document.Equals(other.Document);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact-type check keeps a derived wrapper from comparing equal to a base one.
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((SelectedElementWrapper)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR spreads the id hash. Unchecked lets the
                // product wrap on overflow instead of throwing. Equal wrappers hash equally
                // because both inputs are the ones Equals compares.
                return (Id.GetHashCode() * 397) ^ Document.GetHashCode();
            }
        }

        /// <summary>
        /// Transform Reference that has been selected from linked document into Reference in current document
        /// (if there is no way to get Reference from link document)
        /// </summary>
        public Reference TransformReference(Reference reference)
        {
            // Host references are returned as given. The rebuilding below applies only to linked
            // elements.
            if (!IsLinkedElement)
                return reference;

            string refStr = null;
            if (reference is null)
                return null;

            // The element is looked up in the linked document. Grids, and ids that resolve to
            // nothing, leave refStr null, so the original reference comes back.
            var element = Document.GetElement(reference.ElementId);
            if (!(element is Grid) && element != null)
            {
                // The link reference is turned into a stable string relative to the link
                // instance's document. The tokens needed are then taken counting from the end of
                // that string.
                var linkRef = reference.CreateLinkReference(LinkedInstance);
                var linkElem = Document.GetElement(linkRef.LinkedElementId);

                /* Необходимо получить информацию о Reference относительно активного документа,
                     * с тем, чтобы можно было модифицировать Reference добавив остальную информацию*/
                var stableRefRelativeToActiveDocument = linkRef.ConvertToStableRepresentation(LinkedInstance.Document);
                var stableRefSplitted = stableRefRelativeToActiveDocument.Split(':');
                // The linked element's id, as text, becomes the element part of the rebuilt
                // string.
                var otherElru = $"{linkElem.Id}";
                var linkedUniqueId = LinkedInstance.UniqueId;

                if (linkElem is Wall || linkElem is Floor)
                {
                    // For walls and floors, the second-to-last token is kept and ":SURFACE" is
                    // appended. The result reads "{linkUniqueId}:0:RVTLINK:{id}:{token}:SURFACE".
                    var t = stableRefSplitted[stableRefSplitted.Length - 2];
                    refStr = FormatLinkReferenceString(linkedUniqueId, otherElru, t, ":SURFACE");
                }
                else if (linkElem.Category.Is(BuiltInCategory.OST_Columns)
                        || linkElem.Category.Is(BuiltInCategory.OST_StructuralColumns))
                {
                    // When the element is not a FamilyInstance, symbolId stays empty and the
                    // suffix becomes ":INSTANCE::{token}".
                    var symbolId = string.Empty;

                    if (linkElem is FamilyInstance familyInstance)
                    {
                        var familySymbolId = familyInstance.GetTypeId();
                        symbolId = $"{familySymbolId}";
                    }

                    if (linkElem.Category.Is(BuiltInCategory.OST_Columns))
                    {
                        // Plain columns take their middle part from the third-from-last token.
                        // Structural columns below take it from the fifth-from-last token. Both
                        // take their trailing part from the second-to-last token.
                        var nameUnique = stableRefSplitted[stableRefSplitted.Length - 3];
                        refStr = FormatLinkReferenceString(
                            linkedUniqueId,
                            otherElru,
                            nameUnique,
                            $":INSTANCE:{symbolId}:{stableRefSplitted[stableRefSplitted.Length - 2]}");
                    }
                    else
                    {
                        var nameUnique = stableRefSplitted[stableRefSplitted.Length - 5];
                        refStr = FormatLinkReferenceString(
                            linkedUniqueId,
                            otherElru,
                            nameUnique,
                            $":INSTANCE:{symbolId}:{stableRefSplitted[stableRefSplitted.Length - 2]}");
                    }
                }
                else if (linkElem is AreaReinforcement
                         || linkElem is FabricArea
                         || linkElem is FabricSheet
                         || linkElem is PathReinforcement)
                {
                    // Reinforcement elements keep the last two tokens unchanged as subId and
                    // suffix.
                    var t1 = stableRefSplitted[stableRefSplitted.Length - 2];
                    var t2 = stableRefSplitted[stableRefSplitted.Length - 1];

                    refStr = FormatLinkReferenceString(linkedUniqueId, otherElru, t1, $":{t2}");
                }
            }

            if (refStr != null)
            {
                // Parsing against the host document produces a reference usable there. Other
                // element kinds leave refStr null and get the input reference back.
                return Reference.ParseFromStableRepresentation(_doc, refStr);
            }
            else
                return reference;
        }

        /// <summary>
        /// Chooses the reference kept on the wrapper. A host grid gets a fresh Reference to the
        /// element. A linked grid gets a reference rebuilt from a stable string with sub part "0".
        /// Every other element keeps the picked reference.
        /// </summary>
        private Reference GetReference()
        {
            var element = Element;
            if (!IsLinkedElement && element is Grid grid)
            {
                return new Reference(element);
            }
            else if (IsLinkedElement && element is Grid gridInLink)
            {
                // _reference.LinkedElementId is the same id stored in Id, looked up in the link
                // document.
                var elementLink = Document.GetElement(_reference.LinkedElementId);
                var elementId = $"{elementLink.Id}";
                var uniqueId = LinkedInstance.UniqueId;
                var subId = "0";

                var stableRef = FormatLinkReferenceString(uniqueId, elementId, subId);

                return Reference.ParseFromStableRepresentation(_doc, stableRef);
            }

            return _reference;
        }

        private string FormatLinkReferenceString(
            string linkedUniqueId,
            string elementId,
            string subId,
            string lastPart = "")
        {
            // For example, with link UniqueId U, element id 42, sub part 0 and no suffix, this
            // gives "U:0:RVTLINK:42:0".
            return $"{linkedUniqueId}:0:RVTLINK:{elementId}:{subId}{lastPart}";
        }
    }
}
