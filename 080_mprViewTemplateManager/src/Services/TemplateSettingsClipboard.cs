namespace mprViewTemplateManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Буфер настроек шаблонов
    /// </summary>
    public class TemplateSettingsClipboard : ObservableObject
    {
        private ElementId _sourceId;
        private string _sourceName;
        /// <summary>
        /// Stores the document hash next to the id, because element ids are only meaningful inside
        /// the document they came from.
        /// </summary>
        private int _sourceDocHash;
        private int _activeDocHash;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="TemplateSettingsClipboard"/>
        /// </summary>
        /// <param name="activeDocHash">Хэш текущего документа Revit</param>
        public TemplateSettingsClipboard(int activeDocHash)
        {
            _activeDocHash = activeDocHash;
        }

        /// <summary>
        /// Признак: есть ли источник
        /// </summary>
        public bool HasSource => _sourceId != null && _sourceId != ElementId.InvalidElementId && _sourceDocHash == _activeDocHash;

        /// <summary>
        /// Название источника
        /// </summary>
        public string SourceName => _sourceName;

        /// <summary>
        /// Текст статуса буфера
        /// </summary>
        public string StatusText => HasSource
            ? string.Format(Language.GetItem("t58"), _sourceName)
            : Language.GetItem("t59");

        /// <summary>
        /// Скопировать настройки из шаблона
        /// </summary>
        /// <param name="source">Источник</param>
        public void Copy(ViewTemplateWrapper source)
        {
            _sourceId = source.Id;
            _sourceName = source.Name;
            // The source is bound to the document active at the moment of copying.
            _sourceDocHash = _activeDocHash;
            RaiseStateChanged();
        }

        /// <summary>
        /// Очистить буфер
        /// </summary>
        public void Clear()
        {
            _sourceId = null;
            _sourceName = null;
            _sourceDocHash = 0;
            RaiseStateChanged();
        }

        /// <summary>
        /// Обновить информацию о текущем документе
        /// </summary>
        /// <param name="docHash">Хэш текущего документа Revit</param>
        public void SetActiveDocument(int docHash)
        {
            // Notifies only on a real change, so the bound views are not refreshed without a
            // reason.
            if (_activeDocHash == docHash)
                return;
            _activeDocHash = docHash;
            RaiseStateChanged();
        }

        /// <summary>
        /// Найти шаблон-источник в переданной коллекции
        /// </summary>
        /// <param name="viewTemplates">Все шаблоны видов</param>
        /// <returns>Шаблон-источник либо null</returns>
        public ViewTemplateWrapper Resolve(IEnumerable<ViewTemplateWrapper> viewTemplates)
        {
            // Null when there is no valid source or the template no longer exists among those
            // given.
            return HasSource ? viewTemplates.FirstOrDefault(t => t.Id == _sourceId) : null;
        }

        private void RaiseStateChanged()
        {
            OnPropertyChanged(nameof(HasSource));
            OnPropertyChanged(nameof(SourceName));
            // All three properties depend on the same fields, so each state change raises all of
            // them.
            OnPropertyChanged(nameof(StatusText));
        }
    }
}
