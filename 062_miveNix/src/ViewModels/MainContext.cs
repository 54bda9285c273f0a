/*
 * Backs the main window: it builds the list of general wipe options once, groups them into a tree
 * for display and filters them by search text. Wipe deletes the ids of the checked options through
 * a FailuresService that is also published as the static instance, then checks which elements
 * survived and records one result per option. Separate CleanerContext objects drive selective
 * removal, each given the document, a collecting function and a caption. All of them are refreshed
 * after a wipe so that their lists match the changed document.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using miveNix.Models;
using miveNix.Services;
using miveNix.Services.Failures;
using miveNix.Services.TreeBuilderService;
using miveNix.WipeOptions;
using miveNix.WipeOptions.ViewModel;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Mvvm;

namespace miveNix.ViewModels
{
    /// <summary>
    /// Контекст главного окна: дерево вариантов общей очистки с результатами и списки элементов для выборочного
    /// удаления
    /// </summary>
    public class MainContext : ObservableObject
    {
        /// <summary>
        /// The document that every wipe option and collector works on; it is fixed for the life of
        /// the context.
        /// </summary>
        private readonly Document _doc;
        private string _searchText;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainContext"/>
        /// </summary>
        /// <param name="doc">Документ</param>
        public MainContext(Document doc)
        {
            _doc = doc;
            // The options must exist before the tree, which is built from them.
            WipeOptions = CreateWipeOptions();
            WipeOptionsTree = TreeBuilder.BuildTree(WipeOptions);
            WipeCommand = new RelayCommand(Wipe);

            ProjectParameters = new CleanerContext<ProjectParameter>(doc, WipeItemsCollector.GetProjectParameters, "Remove project parameters");
            SharedParameters = new CleanerContext<SharedParameter>(doc, WipeItemsCollector.GetSharedParameters, "Remove shared parameters");
            UnusedSharedParameters = new CleanerContext<SharedParameter>(doc, WipeItemsCollector.GetUnusedSharedParameters, "Remove unused shared parameters");
            ViewFilters = new CleanerContext<ViewFilter>(doc, WipeItemsCollector.GetViewFilters, "Remove view filters");
            Schedules = new CleanerContext<Schedule>(doc, WipeItemsCollector.GetSchedules, "Remove schedules");
            UnplacedRooms = new CleanerContext<SpatialElementWrapper>(doc, WipeItemsCollector.GetUnplacedRooms, "Remove rooms");
            UnplacedAreas = new CleanerContext<SpatialElementWrapper>(doc, WipeItemsCollector.GetUnplacedAreas, "Remove areas");
            UnplacedSpaces = new CleanerContext<SpatialElementWrapper>(doc, WipeItemsCollector.GetUnplacedSpaces, "Remove spaces");
            // Line patterns for selective removal are collected with false as the second argument,
            // while the unused-pattern wipe option passes true.
            LinePatterns = new CleanerContext<LinePatternWrapper>(doc, d => WipeItemsCollector.GetLinePatterns(d, false), "Remove line patterns");
        }

        /// <summary>
        /// Варианты общей очистки
        /// </summary>
        public IReadOnlyList<WipeOption> WipeOptions { get; }

        /// <summary>
        /// Дерево вариантов общей очистки по группам
        /// </summary>
        public ObservableCollection<TreeItem> WipeOptionsTree { get; }

        /// <summary>
        /// Строка поиска вариантов: группы без подходящих вариантов скрываются, с подходящими - раскрываются
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged();
                // Matching trims the text and ignores case, and empty or whitespace text makes
                // every option visible. Example: " filter " becomes "filter" and matches any name
                // containing "Filter".
                foreach (var wipeOption in WipeOptions)
                {
                    wipeOption.IsVisible = string.IsNullOrWhiteSpace(value) ||
                                           wipeOption.Name.IndexOf(value.Trim(), System.StringComparison.OrdinalIgnoreCase) >= 0;
                }

                // Runs after the option loop, so the nodes are updated once every option's
                // visibility is set; each top-level node is told whether a search is active.
                foreach (var node in WipeOptionsTree.OfType<TreeNode>())
                    node.UpdateVisibilityFromSearch(!string.IsNullOrWhiteSpace(value));
            }
        }

        /// <summary>
        /// Результаты последней общей очистки, по варианту
        /// </summary>
        public ObservableCollection<ResultMessageViewModel> Results { get; } = new ObservableCollection<ResultMessageViewModel>();

        /// <summary>
        /// Выполнить общую очистку отмеченными вариантами
        /// </summary>
        public ICommand WipeCommand { get; }

        /// <summary>Параметры проекта</summary>
        public CleanerContext<ProjectParameter> ProjectParameters { get; }

        /// <summary>Общие параметры</summary>
        public CleanerContext<SharedParameter> SharedParameters { get; }

        /// <summary>Неиспользуемые общие параметры</summary>
        public CleanerContext<SharedParameter> UnusedSharedParameters { get; }

        /// <summary>Фильтры видов</summary>
        public CleanerContext<ViewFilter> ViewFilters { get; }

        /// <summary>Спецификации</summary>
        public CleanerContext<Schedule> Schedules { get; }

        /// <summary>Неразмещенные помещения</summary>
        public CleanerContext<SpatialElementWrapper> UnplacedRooms { get; }

        /// <summary>Неразмещенные зоны</summary>
        public CleanerContext<SpatialElementWrapper> UnplacedAreas { get; }

        /// <summary>Неразмещенные пространства</summary>
        public CleanerContext<SpatialElementWrapper> UnplacedSpaces { get; }

        /// <summary>Образцы линий</summary>
        public CleanerContext<LinePatternWrapper> LinePatterns { get; }

        /// <summary>
        /// Удалить элементы отмеченных вариантов (ошибки Revit - через сервис обработки ошибок) и записать по
        /// каждому варианту, сколько элементов удалено и какие остались
        /// </summary>
        public void Wipe()
        {
            // Earlier results are cleared even if nothing ends up checked, so the list reflects
            // only the last run.
            Results.Clear();
            var failuresService = new FailuresService(_doc);
            // Makes this document's service the one returned by FailuresService.Instance while the
            // wipe runs.
            FailuresService.Instance = failuresService;
            // Only options whose IsChecked is exactly true take part. Ids are turned into lists up
            // front, so the same ids are deleted and later checked. Options with no ids are
            // dropped and get no result line.
            var requests = WipeOptions
                .Where(o => o.IsChecked == true)
                .Select(o => (Option: o, ElementIds: o.GetWipeIds(_doc).Items.Select(i => i.AsElementId()).ToList()))
                .Where(r => r.ElementIds.Count > 0)
                .ToList();
            // Each option's ids are handed to the service under the option name, and the failures
            // of all removals are then handled together in one ProcessFailures call after the last
            // RemoveByIds.
            foreach (var request in requests)
                failuresService.RemoveByIds(request.ElementIds, request.Option.Name);
            failuresService.ProcessFailures();

            foreach (var request in requests)
            {
                // An id counts as failed when the document still resolves it to an element after
                // processing. Example: 10 ids with 2 still present give the message built from 8
                // and 2, a Warning, and the 2 ids attached.
                var failed = request.ElementIds.Where(id => _doc.GetElement(id) != null).ToList();
                Results.Add(new ResultMessageViewModel(
                    request.Option.Name,
                    string.Format(Language.GetItem("m1"), request.ElementIds.Count - failed.Count, failed.Count),
                    failed.Count == 0 ? ResultItemType.Success : ResultItemType.Warning,
                    failed));
            }

            // Every selective list is reloaded because a wipe can remove elements that any of them
            // shows.
            foreach (var refresh in new System.Action[]
                     {
                         ProjectParameters.Refresh, SharedParameters.Refresh, UnusedSharedParameters.Refresh,
                         ViewFilters.Refresh, Schedules.Refresh, UnplacedRooms.Refresh, UnplacedAreas.Refresh,
                         UnplacedSpaces.Refresh, LinePatterns.Refresh
                     })
            {
                refresh();
            }
        }

        private static IReadOnlyList<WipeOption> CreateWipeOptions()
        {
            // Each option has a name, a group key and a function returning ids. The view filter,
            // schedule and line pattern options keep only items that are unused or unplaced, while
            // the parameter and spatial options take the collector's result as it is.
            return new List<WipeOption>
            {
                new WipeOption("UnusedSharedParameters", "gParameters",
                    d => WipeItemsCollector.GetUnusedSharedParameters(d).Select(p => p.Id)),
                new WipeOption("UnusedViewFilters", "gViews",
                    d => WipeItemsCollector.GetViewFilters(d).Where(f => !f.IsUsed).Select(f => f.Id)),
                new WipeOption("UnplacedSchedules", "gViews",
                    d => WipeItemsCollector.GetSchedules(d).Where(s => !s.IsPlaced).Select(s => s.Id)),
                new WipeOption("UnplacedRooms", "gSpatialElements",
                    d => WipeItemsCollector.GetUnplacedRooms(d).Select(r => r.Id)),
                new WipeOption("UnplacedAreas", "gSpatialElements",
                    d => WipeItemsCollector.GetUnplacedAreas(d).Select(a => a.Id)),
                new WipeOption("UnplacedSpaces", "gSpatialElements",
                    d => WipeItemsCollector.GetUnplacedSpaces(d).Select(s => s.Id)),
                new WipeOption("UnusedLinePatterns", "gStyles",
                    d => WipeItemsCollector.GetLinePatterns(d, true).Where(l => !l.IsUsed).Select(l => l.Id))
            };
        }
    }
}
