using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using miveNix.Services.TreeBuilderService;
using ModPlusAPI;

namespace miveNix.WipeOptions
{
    /// <summary>
    /// Вариант общей очистки (лист дерева вариантов): удаляет все элементы документа, которые он находит
    /// </summary>
    public class WipeOption : TreeLeaf
    {
        private readonly Func<Document, IEnumerable<ElementId>> _getElementIds;
        private bool _isVisible = true;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WipeOption"/>
        /// </summary>
        /// <param name="id">Идентификатор (ключ имени в файле локализации и в сохраненных конфигурациях)</param>
        /// <param name="groupId">Идентификатор группы (ключ имени группы)</param>
        /// <param name="getElementIds">Поиск удаляемых элементов документа</param>
        public WipeOption(string id, string groupId, Func<Document, IEnumerable<ElementId>> getElementIds)
        {
            Id = id;
            Name = GetLocalName(id);
            LeafPath = new[] { GetLocalName(groupId), Name };
            _getElementIds = getElementIds;
        }

        /// <summary>
        /// Идентификатор варианта
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Вариант подходит под строку поиска
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Элементы документа, которые удаляет вариант
        /// </summary>
        /// <param name="doc">Документ</param>
        public WipeIdSet GetWipeIds(Document doc)
        {
            var wipeIds = new WipeIdSet();
            foreach (var elementId in _getElementIds(doc))
                wipeIds.Add(elementId);
            return wipeIds;
        }

        private static string GetLocalName(string key)
        {
            var localName = Language.GetItem(key);
            return string.IsNullOrEmpty(localName) ? key : localName;
        }
    }
}
