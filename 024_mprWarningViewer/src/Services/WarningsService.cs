namespace mprWarningViewer.Services
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI.IO;
    using mprWarningViewer.Models;
    using mprWarningViewer.ViewModels;

    /// <summary>
    /// Предупреждения модели для списка
    /// </summary>
    public static class WarningsService
    {
        /// <summary>
        /// Прочитать предупреждения документа, кроме исключенных, в списки предупреждений и групп (по тексту, в порядке
        /// текста)
        /// </summary>
        /// <param name="document">Документ</param>
        /// <param name="exceptions">Исключения</param>
        /// <param name="failureMessages">Предупреждения (заполняются заново)</param>
        /// <param name="categories">Группы (заполняются заново)</param>
        public static void Read(
            Document document,
            ExceptionContext exceptions,
            ObservableCollection<FailureMessageWrapper> failureMessages,
            ObservableCollection<FailureMessageCategory> categories)
        {
            failureMessages.Clear();
            categories.Clear();
            var comparer = new OrdinalStringComparer();
            var messages = document.GetWarnings()
                .Where(w => !exceptions.CheckDescription(w.GetDescriptionText(), w.GetFailureDefinitionId()))
                .Select(w => new FailureMessageWrapper(w, document))
                .OrderBy(w => w.Description, comparer)
                .ToList();
            foreach (var group in messages.GroupBy(m => m.Description))
            {
                var category = new FailureMessageCategory(group.Key);
                foreach (var message in group)
                {
                    failureMessages.Add(message);
                    category.FailureMessageWrappers.Add(message);
                }

                categories.Add(category);
            }
        }
    }
}
