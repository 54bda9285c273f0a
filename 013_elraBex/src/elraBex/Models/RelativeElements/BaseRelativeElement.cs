using Autodesk.Revit.DB;

namespace elraBex.Models.RelativeElements
{
    /// <summary>
    /// Базовый класс описания несущих или разделяющих конструкций в связанных файлах
    /// </summary>
    public abstract class BaseRelativeElement
    {
        private readonly RevitLinkInstance _revitLinkInstance;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="BaseRelativeElement"/>
        /// </summary>
        /// <param name="element">Элемент</param>
        /// <param name="revitLinkInstance">Связь</param>
        protected BaseRelativeElement(Element element, RevitLinkInstance revitLinkInstance)
        {
            _revitLinkInstance = revitLinkInstance;
            Element = element;
            Id = element.Id;
            // IsValid is set only once the solid has been read, so the element counts as valid
            // only if it has a solid of non-zero volume.
            GetSolid();
            if (Solid != null)
                IsValid = true;
        }

        /// <summary>
        /// Элемент является валидным
        /// </summary>
        public bool IsValid { get; }

        /// <summary>
        /// Элемент
        /// </summary>
        public Element Element { get; }

        /// <summary>
        /// Id элемента
        /// </summary>
        public ElementId Id { get; }

        /// <summary>
        /// Твердое тело
        /// </summary>
        public Solid Solid { get; protected set; }

        private void GetSolid()
        {
            Options opt = new Options
            {
                IncludeNonVisibleObjects = false,
                DetailLevel = ViewDetailLevel.Fine
            };
            var geometryElement = Element.get_Geometry(opt);

            if (geometryElement != null)
            {
                // Geometry from a linked model is moved into host coordinates by the link's total
                // transform; with no link the identity transform leaves it unchanged.
                geometryElement = geometryElement.GetTransformed(_revitLinkInstance?.GetTotalTransform() ?? Transform.Identity);
            }

            if (geometryElement != null)
            {
                foreach (GeometryObject geomObject in geometryElement)
                {
                    // Only the first solid with positive volume is kept; zero-volume solids and
                    // any further solids are skipped, and a nested geometry instance is searched
                    // one level down.
                    if (geomObject is Solid sol && sol.Volume > 0)
                    {
                        Solid = sol;
                        break;
                    }

                    if (geomObject is GeometryInstance instance)
                    {
                        foreach (GeometryObject instObject in instance.GetInstanceGeometry())
                        {
                            if (instObject is Solid instSol && instSol.Volume > 0)
                            {
                                Solid = instSol;
                                break;
                            }
                        }

                        if (Solid != null)
                            break;
                    }
                }
            }
        }
    }
}
