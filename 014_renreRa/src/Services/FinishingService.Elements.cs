namespace renreRa.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Enums;
    using Helpers;
    using Models;

    /// <summary>
    /// Сервис-менеджер создания отделки: созданные элементы отделки помещений
    /// </summary>
    public partial class FinishingService
    {
        /// <summary>
        /// Удаляет созданные для помещения элементы отделки заданных видов и их id в хранилище помещения
        /// </summary>
        private void RemoveCreatedElements(RoomWrapper room, IEnumerable<BuildingElementType> elementTypes)
        {
            using (var t = new Transaction(_doc, "Remove created finishing"))
            {
                var failureHandlingOptions = t.GetFailureHandlingOptions();
                failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
                failureHandlingOptions.SetClearAfterRollback(true);
                t.SetFailureHandlingOptions(failureHandlingOptions);
                t.Start();
                foreach (var elementType in elementTypes)
                {
                    foreach (var elementId in room.Room.GetElementIdsInExtStorage(elementType).Where(ElementExists))
                        _doc.Delete(elementId);
                    room.Room.DeleteElementIdsInExtStorage(elementType);
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Существующие элементы отделки заданных видов, id которых хранятся в помещении
        /// </summary>
        private CreatedElementsCollector CreateCollectorForElementTypes(Room room, IEnumerable<BuildingElementType> elementTypes) =>
            new CreatedElementsCollector(
                elementTypes
                    .SelectMany(room.GetElementIdsInExtStorage)
                    .Distinct()
                    .Select(id => _doc.GetElement(id))
                    .Where(e => e != null)
                    .ToList());

        /// <summary>
        /// Набор существующих созданных элементов отделки помещения
        /// </summary>
        private sealed class CreatedElementsCollector
        {
            private readonly IList<Element> _elements;

            public CreatedElementsCollector(IList<Element> elements) => _elements = elements;

            /// <summary>Элементы набора</summary>
            public IList<Element> ToElements() => _elements.ToList();

            /// <summary>Id первого элемента набора (InvalidElementId для пустого набора)</summary>
            public ElementId GetElementId() => _elements.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        }
    }
}
