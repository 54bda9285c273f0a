using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Autodesk.Revit.DB;
using ModPlusAPI.Mvvm;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using mprCopyElementsToOpenDocuments.Models.Interfaces;

namespace mprCopyElementsToOpenDocuments.ViewModels
{
    /// <summary>
    /// Вкладка окна: источник элементов, дерево элементов с поиском и отметками, документы, в которые копируются
    /// элементы
    /// </summary>
    public class ElementsTabContext
    {
        private readonly bool _isModelElements;
        private IElementSource _selectedSource;
        private LinkInstanceItem _selectedLinkInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ElementsTabContext"/> class.
        /// </summary>
        /// <param name="isModelElements">Вкладка элементов модели: поиск находит элементы и по их id</param>
        public ElementsTabContext(bool isModelElements)
        {
            _isModelElements = isModelElements;
        }

        /// <summary>
        /// Группы дерева элементов
        /// </summary>
        public ObservableCollection<IBrowserItem> Groups { get; } = new ObservableCollection<IBrowserItem>();

        /// <summary>
        /// Документы, в которые можно копировать (все открытые, кроме исходного)
        /// </summary>
        public ObservableCollection<RevitDocument> TargetDocuments { get; } = new ObservableCollection<RevitDocument>();

        /// <summary>
        /// Экземпляры выбранной связи
        /// </summary>
        public ObservableCollection<LinkInstanceItem> LinkInstances { get; } = new ObservableCollection<LinkInstanceItem>();

        /// <summary>
        /// Выбранный источник элементов. Исходный документ - его документ; для связи - с трансформацией выбранного
        /// экземпляра
        /// </summary>
        public IElementSource SelectedSource
        {
            get => _selectedSource;
            set
            {
                _selectedSource = value;
                FromDocument = value switch
                {
                    HostDocumentSource host => new RevitDocument(host.Document, Transform.Identity),
                    LinkDocumentSource link => new RevitDocument(link.LinkDocument, SelectedLinkInstance?.Transform),
                    _ => null
                };
            }
        }

        /// <summary>
        /// Выбранный экземпляр связи
        /// </summary>
        public LinkInstanceItem SelectedLinkInstance
        {
            get => _selectedLinkInstance;
            set
            {
                _selectedLinkInstance = value;
                if (_selectedSource is LinkDocumentSource link)
                    FromDocument = new RevitDocument(link.LinkDocument, value?.Transform);
            }
        }

        /// <summary>
        /// Выбор экземпляра связи виден, если источник - связь
        /// </summary>
        public bool IsLinkInstancesVisible => _selectedSource is LinkDocumentSource;

        /// <summary>
        /// Документ, из которого копируются элементы
        /// </summary>
        public RevitDocument FromDocument { get; set; }

        /// <summary>
        /// Строка поиска
        /// </summary>
        public string SearchString { get; set; }

        /// <summary>
        /// Строка поиска - регулярное выражение
        /// </summary>
        public bool SearchUseRegex { get; set; }

        /// <summary>
        /// Развернуть все
        /// </summary>
        public ICommand ExpandAllCommand => new RelayCommand(() => TreeOperationsHelper.SetIsExpandedDown(Groups, true));

        /// <summary>
        /// Свернуть все
        /// </summary>
        public ICommand CollapseAllCommand => new RelayCommand(() => TreeOperationsHelper.SetIsExpandedDown(Groups, false));

        /// <summary>
        /// Отметить все показываемые элементы
        /// </summary>
        public ICommand CheckAllCommand => new RelayCommand(() => Groups.ToList().ForEach(g => g.Checked = true));

        /// <summary>
        /// Снять все отметки
        /// </summary>
        public ICommand UncheckAllCommand => new RelayCommand(UncheckAll);

        /// <summary>
        /// Отметить все документы
        /// </summary>
        public ICommand SelectAllTargetDocumentsCommand => new RelayCommand(() => TargetDocuments.ToList().ForEach(d => d.Selected = true));

        /// <summary>
        /// Снять отметку со всех документов
        /// </summary>
        public ICommand UnselectAllTargetDocumentsCommand => new RelayCommand(() => TargetDocuments.ToList().ForEach(d => d.Selected = false));

        /// <summary>
        /// Поиск
        /// </summary>
        public ICommand SearchCommand => new RelayCommand(Search);

        /// <summary>
        /// Поиск по нажатию клавиши в строке поиска
        /// </summary>
        public ICommand SearchKeyDownCommand => new RelayCommand(Search);

        /// <summary>
        /// Заполнить список документов, в которые можно копировать: все открытые, кроме исходного, с отметкой у
        /// документов с заданными именами
        /// </summary>
        /// <param name="documents">Открытые документы</param>
        /// <param name="selectedTitles">Имена отмечаемых документов</param>
        public void RefillTargetDocuments(IEnumerable<RevitDocument> documents, List<string> selectedTitles)
        {
            TargetDocuments.Clear();
            foreach (var document in documents.Where(d => d.IsValid && d.Title != FromDocument?.Title))
            {
                TargetDocuments.Add(new RevitDocument(document.Document, Transform.Identity)
                {
                    Selected = selectedTitles.Contains(document.Title)
                });
            }
        }

        /// <summary>
        /// Очистить дерево
        /// </summary>
        public void ClearGroups() => Groups.Clear();

        /// <summary>
        /// Добавить группу в дерево
        /// </summary>
        /// <param name="group">Группа</param>
        public void AddGroup(IBrowserItem group) => Groups.Add(group);

        /// <summary>
        /// Отмеченные показываемые элементы дерева
        /// </summary>
        public IEnumerable<BrowserItem> GetCheckedItems() => Groups.SelectMany(TreeOperationsHelper.GetCheckedItems);

        /// <summary>
        /// Снять отметки со всех элементов дерева (и скрытых поиском)
        /// </summary>
        public void UncheckAll() => Groups.ToList().ForEach(Uncheck);

        /// <summary>
        /// Отметить элементы с заданными id
        /// </summary>
        /// <param name="ids">Id элементов</param>
        public void CheckItemsByIds(ICollection<ElementId> ids) => TreeOperationsHelper.CheckItemsByIds(Groups, ids);

        /// <summary>
        /// Показать в дереве элементы, подходящие под строку поиска (с их родителями, развернутыми, и вложенными
        /// элементами); пустая строка показывает все
        /// </summary>
        public void Search()
        {
            foreach (var group in Groups)
                ShowAll(group);
            if (string.IsNullOrEmpty(SearchString))
                return;

            Func<string, bool> isMatchText;
            if (SearchUseRegex)
            {
                try
                {
                    isMatchText = new Regex(SearchString, RegexOptions.IgnoreCase).IsMatch;
                }
                catch (ArgumentException)
                {
                    return;
                }
            }
            else
            {
                isMatchText = s => s.IndexOf(SearchString, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            var matches = TreeOperationsHelper.GetMatchSearchBrowserItems(Groups, item =>
                    isMatchText(item.Name ?? string.Empty) ||
                    (_isModelElements && item is BrowserItem browserItem && browserItem.Id.ToString() == SearchString))
                .ToHashSet();
            var visible = new HashSet<IBrowserItem>();
            foreach (var match in matches)
            {
                for (var item = match; item != null; item = item.ParentBrowserItem)
                    visible.Add(item);
            }

            foreach (var group in Groups)
                Show(group, visible, matches);
            foreach (var match in matches.Where(m => m.ParentBrowserItem != null))
                TreeOperationsHelper.SetIsExpandedUp(match.ParentBrowserItem, true);
        }

        private static void Show(IBrowserItem item, HashSet<IBrowserItem> visible, HashSet<IBrowserItem> matches)
        {
            if (matches.Contains(item))
            {
                ShowAll(item);
                return;
            }

            item.DisplayItems.Clear();
            foreach (var subItem in item.AllItems.Where(visible.Contains))
            {
                item.DisplayItems.Add(subItem);
                Show(subItem, visible, matches);
            }
        }

        private static void ShowAll(IBrowserItem item)
        {
            item.DisplayItems.Clear();
            foreach (var subItem in item.AllItems)
            {
                item.DisplayItems.Add(subItem);
                ShowAll(subItem);
            }
        }

        private static void Uncheck(IBrowserItem item)
        {
            if (item is BrowserItem browserItem)
                browserItem.Checked = false;
            item.AllItems.ForEach(Uncheck);
        }
    }
}
