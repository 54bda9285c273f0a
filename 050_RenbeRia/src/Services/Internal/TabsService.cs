/*
 * Customizes Revit's document tab strip, which is hosted in an AvalonDock DockingManager. It can
 * switch the pane to a multi-row tab panel styled for the light or dark theme, sort tabs by
 * tooltip, keep tabs of one document together, color tabs by document or by view according to a
 * color scheme, and attach a context menu of view and document commands to the selected tab.
 * Initialize loads the settings and applies each feature once. After that, Revit document and view
 * events subscribe a one-shot Idling handler that refreshes titles, grouping, coloring and menus,
 * with the WPF work queued on the Revit window's dispatcher. Per-document state such as titles and
 * cached color rules is keyed by the pointer from GetDocumentPointer and is dropped when that
 * document closes.
 */
namespace RenbeRia.Services.Internal;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Enums;
using global::ModPlus.GongSolutions.Wpf.DragDrop.Utilities;
using RenbeRia.Models.Internal;
using RenbeRia.View.Internal;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using UIFramework;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Color = System.Windows.Media.Color;
using ColorRule = Models.Internal.ColorRule;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

/// <summary>
/// Keeps the Revit event wiring, the generated pane styles and the per-document caches. Settings
/// stays null until Initialize runs, and most members dereference it with the null-forgiving
/// operator, so Initialize has to run before any event handler does real work.
/// </summary>
internal class TabsService : BaseTabsService
    {
        /// <summary>
        /// Resource group passed to Language.GetItem for every context menu header and tooltip.
        /// </summary>
        private const string RevitDlls = "RevitDlls";

        /// <summary>
        /// Substring that marks a color scheme name as a dark-theme scheme when the scheme is
        /// synced with Revit's theme.
        /// </summary>
        private const string DarkColorizeSchemeMarker = "(Dark Theme)";

        /// <summary>
        /// Exact scheme name picked when Revit switches back to the light theme.
        /// </summary>
        private const string DefaultLightColorizeSchemeName = "Rainbow Pastels";

        /// <summary>
        /// Resolved once in the constructor. All style swaps, layout refreshes and the mouse-up
        /// grouping hook go through it.
        /// </summary>
        private readonly DockingManager _dockingManager;
        /// <summary>
        /// Pane style as it was before this service changed anything. It is the template that the
        /// multi-row styles are cloned from, and it is restored when multi-row mode is off.
        /// </summary>
        private readonly Style _documentPaneControlSourceStyle;
        /// <summary>
        /// Multi-row variants built by CreateStyles. They stay null if building fails, and
        /// ChangeMultiRowState then leaves the pane style alone.
        /// </summary>
        private Style? _documentPaneControlMultiRowLightStyle;
        private Style? _documentPaneControlMultiRowDarkStyle;
        /// <summary>
        /// Theme-dependent tab brushes. Border-zone coloring uses them for tab background and text,
        /// chosen through the GetActive/GetInactive/GetTabDefault helpers according to
        /// _isDarkTheme.
        /// </summary>
        private readonly SolidColorBrush _lightThemeActiveTabBackground = Brushes.White;

        private readonly SolidColorBrush _lightThemeInactiveTabBackground =
            (SolidColorBrush)new BrushConverter().ConvertFromString("#cccccc")!;

        private readonly SolidColorBrush _lightThemeTabTextColor = Brushes.Black;

        private readonly SolidColorBrush _darkThemeActiveTabBackground =
            (SolidColorBrush)new BrushConverter().ConvertFromString("#222933")!;

        private readonly SolidColorBrush _darkThemeInactiveTabBackground =
            (SolidColorBrush)new BrushConverter().ConvertFromString("#454f61")!;

        private readonly SolidColorBrush _darkThemeTabTextColor =
            (SolidColorBrush)new BrushConverter().ConvertFromString("#f5f5f5")!;

        /// <summary>
        /// Mirrors Revit's current UI theme. It is set in the constructor and refreshed on
        /// ThemeChanged before the pane style is re-applied.
        /// </summary>
        private bool _isDarkTheme;
        /// <summary>
        /// Dispatcher of Revit's main window when its HwndSource is found, otherwise the
        /// constructing thread's dispatcher. It is used to defer Colorize, BuildContextMenu and
        /// grouping to Render or Background priority.
        /// </summary>
        private readonly Dispatcher? _dispatcher;
        /// <summary>
        /// Becomes true on the first ViewActivated, so the sort order is applied only on that first
        /// activation.
        /// </summary>
        private bool _firstViewActivated;
        /// <summary>
        /// Color rule picked for each open document, keyed by document pointer. It keeps a
        /// document's color stable across idle passes and lets unmasked coloring hand out rules
        /// that no other document uses yet. It is cleared in Initialize and on theme change.
        /// </summary>
        private readonly Dictionary<long, ColorRule> _cachedColorRules;

        /// <summary>
        /// Titles of non-linked open documents by document pointer. They are exposed through
        /// GetDocumentTitle and rebuilt only when they really change.
        /// </summary>
        private readonly Dictionary<long, string> _documentTitles = new();
        /// <summary>
        /// One generated TabItem style per combination of active-tab resize flag and inactive
        /// opacity, so tabs with equal settings share a single Style instance.
        /// </summary>
        private readonly Dictionary<(bool ChangeSizeOfCurrent, double InactiveOpacity), Style> _tabSizeStyleCache = new();
        /// <summary>
        /// Close button style captured from the first colored tab that has one. Colored
        /// close-button styles are based on it, and SetDefaultTabColors puts it back.
        /// </summary>
        private Style? _tabCloseButtonDefaultStyle;
        /// <summary>
        /// The tab style that was in effect before coloring, captured once from the first tab
        /// processed. The flag below records whether it came from a local value or from an implicit
        /// resource, which decides how it is restored.
        /// </summary>
        private Style? _originalTabItemStyle;
        private bool _originalTabItemStyleCaptured;
        private bool _originalTabItemStyleWasLocal;

        /// <summary>
        /// Persists TabsSettings under its own settings key.
        /// </summary>
        private readonly UserSettingsService _userSettingsService;
        /// <summary>
        /// Used for item views that are not ListCollectionView: an ascending sort on
        /// LayoutContent.ToolTip.
        /// </summary>
        private readonly SortDescription _sortDescription;
        /// <summary>
        /// Used for ListCollectionView through CustomSort. Reference checks against this same
        /// instance tell whether the sort is already applied.
        /// </summary>
        private readonly IComparer _tabComparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="TabsService" /> class.
        /// </summary>
        /// <param name="uiApplication"><see cref="UIApplication" />.</param>
        /// <param name="uiControlledApplication"><see cref="UIControlledApplication" />.</param>
        public TabsService(UIApplication uiApplication, UIControlledApplication uiControlledApplication)
            : base(uiApplication, uiControlledApplication)
        {
            _userSettingsService = new UserSettingsService("RevitTabsSettings");
            // Revit's main window handle leads to the UI dispatcher. If no HwndSource is found,
            // the current thread's dispatcher is used, and the null-conditional calls elsewhere
            // cover the nullable type.
            _dispatcher = HwndSource.FromHwnd(Autodesk.Windows.ComponentManager.ApplicationWindow)
                ?.Dispatcher ?? Dispatcher.FromThread(Thread.CurrentThread);
            _dockingManager = GetDockingManager();
            // Captured before CreateStyles and before any style swap, because CreateStyles clones
            // it and non-multi-row mode restores exactly this instance.
            _documentPaneControlSourceStyle = _dockingManager.DocumentPaneControlStyle;
            // A left-button release anywhere in the docking manager, such as after a tab drag,
            // re-runs grouping after the current input has been handled.
            _dockingManager.PreviewMouseLeftButtonUp += DockingManagerOnPreviewMouseLeftButtonUp;

            // Регион событий
            UiApplication.ViewActivated += UiApplicationOnViewActivated;
            // Document lifecycle events do no work of their own. Each one adds a subscription to
            // the one-shot Idling handler, so titles, grouping, colors and menus are refreshed
            // once Revit is idle. Each added subscription leads to one idle run, and each run
            // removes one subscription.
            UiApplication.Application.DocumentOpened +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            UiApplication.Application.DocumentCreated +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            UiApplication.Application.DocumentSaving +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            UiApplication.Application.DocumentSavingAs +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            UiApplication.Application.DocumentSavedAs +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            UiApplication.Application.DocumentSaved +=
                (_, _) => UiControlledApplication.Idling += UiControlledApplicationOnIdling;
            // Closing needs immediate cleanup of per-document caches rather than an idle pass.
            UiApplication.Application.DocumentClosing += ApplicationOnDocumentClosing;
            UiApplication.ThemeChanged += UiApplicationOnThemeChanged;

            _isDarkTheme = UIThemeManager.CurrentTheme == UITheme.Dark;

            _cachedColorRules = new Dictionary<long, ColorRule>();

            // Must follow the assignment of _documentPaneControlSourceStyle, which it serializes.
            CreateStyles();

            // ToolTip is sorted rather than Title. TabToolTipComparer reads the same property.
            _sortDescription = new SortDescription(nameof(LayoutContent.ToolTip), ListSortDirection.Ascending);
            _tabComparer = new TabToolTipComparer(new OrdinalStringComparer());
        }

        /// <summary>
        /// Set only in Initialize, once ColorizeTabs has been on. Colorize does nothing until then.
        /// Because it is never reset here, turning coloring off later still lets Colorize restore
        /// the default colors on tabs it had colored.
        /// </summary>
        private bool _coloringWasActivated;

        /// <summary>
        /// Null until Initialize or an external assignment runs.
        /// </summary>
        public TabsSettings? Settings { get; private set; }

        public bool IsDarkTheme => _isDarkTheme;

        /// <summary>
        /// Gets the document title.
        /// </summary>
        /// <param name="documentPointer">The document pointer.</param>
        /// <returns>document title</returns>
        public string? GetDocumentTitle(long documentPointer) =>
            _documentTitles.TryGetValue(documentPointer, out var title) ? title : null;

        /// <summary>
        /// Applies the current settings to all panes. It can run again after settings change.
        /// Titles are refreshed before the multi-row style is applied, so a layout refresh sees
        /// current titles, and sorting is set before grouping so GroupTabsByDocument can skip
        /// itself when sorting by name is on. The color cache is cleared so rules are chosen again
        /// from the current scheme, and coloring is queued at Render priority.
        /// </summary>
        public void Initialize()
        {
            Settings = LoadSettings();
            RefreshDocumentTitles();
            ChangeMultiRowState();
            SetSortOrder();
            GroupTabsByDocument();
            // With the menu option off, menus set by an earlier BuildContextMenu are removed right
            // away. With it on, menus are built on the next idle pass.
            if (!Settings.ActiveTabContextMenu)
            {
                ResetTabsContextMenu();
            }

            if (Settings.ColorizeTabs) _coloringWasActivated = true;

            _cachedColorRules.Clear();
            _dispatcher?.BeginInvoke(Colorize, DispatcherPriority.Render);
        }

        /// <summary>
        /// Any failure while reading or deserializing the stored settings falls back to a fresh
        /// TabsSettings with its defaults instead of stopping startup.
        /// </summary>
        public TabsSettings LoadSettings()
        {
            try
            {
                return _userSettingsService.Get<TabsSettings>(null);
            }
            catch (Exception)
            {
                return new TabsSettings();
            }
        }

        /// <summary>
        /// Custom color schemes are saved first, and then the settings object is stored under its
        /// key. A failure in the store call is handled by SafeExecute rather than being rethrown
        /// here.
        /// </summary>
        public void SaveSettings(TabsSettings settings)
        {
            settings.SaveCustomColorSchemes();
            SafeExecute.Execute(() => _userSettingsService.Set(settings, null));
        }

        /// <summary>
        /// Builds the two multi-row pane styles by round-tripping the original style through XAML
        /// text. The XAML is serialized, edited and parsed back, and then the parsed Template
        /// replaces only the Template setter of a new style based on the original. Every other
        /// setter keeps its original value. Everything runs inside SafeExecute, so on any failure
        /// one or both multi-row styles stay null.
        /// </summary>
        private void CreateStyles()
        {
            SafeExecute.Execute(() =>
            {
                var styleXaml = XamlWriter.Save(_documentPaneControlSourceStyle);
                var root = XElement.Parse(styleXaml);
                // Declares the mpcontrols prefix for this assembly's namespace, so the substituted
                // panel type below resolves when XamlReader parses the text.
                root.SetAttributeValue(
                    XNamespace.Xmlns + "mpcontrols",
                    "clr-namespace:RenbeRia.Services.Internal;assembly=RenbeRia");

                // The element named mMenuDropDownButton is collapsed in both variants.
                var menuDropDownButtonTemplate = root.Descendants().FirstOrDefault(e =>
                    e.Attribute("Name")?.Value is "mMenuDropDownButton");
                if (menuDropDownButtonTemplate != null)
                {
                    menuDropDownButtonTemplate.SetAttributeValue("Visibility", "Collapsed");
                }

                styleXaml = root.ToString();
                // Plain text replacement swaps the stock DocumentPaneTabPanel for
                // MultiRowDocumentPaneTabPanel everywhere it appears in the template.
                styleXaml = styleXaml.Replace(
                    "xcad:DocumentPaneTabPanel",
                    "mpcontrols:MultiRowDocumentPaneTabPanel");
                // The two color literals are swapped in opposite directions. The dark text has
                // every occurrence of the first literal turned into the second, and the light text
                // has every occurrence of the second turned into the first, so each variant ends
                // up with a single consistent value.
                var darkStyleXaml = styleXaml.Replace(
                    "#663C3C3C",
                    "#66F5F5F5");
                styleXaml = styleXaml.Replace(
                    "#66F5F5F5",
                    "#663C3C3C");

                // Parsed only to borrow its Template setter value. The new style below is based on
                // the original style, so resources and triggers defined there still apply.
                var multiRowSourceStyle = (Style)XamlReader.Parse(styleXaml);

                _documentPaneControlMultiRowLightStyle = new Style(typeof(LayoutDocumentPaneControl))
                {
                    BasedOn = _documentPaneControlSourceStyle
                };
                foreach (var sourceSetter in _documentPaneControlSourceStyle.Setters.OfType<Setter>())
                {
                    var overrideValue = sourceSetter.Value;
                    // First throws if the parsed style has no Template setter. SafeExecute catches
                    // that, and the style being built here is never assigned, so the field keeps
                    // its previous value.
                    if (sourceSetter.Property.Equals(Control.TemplateProperty))
                    {
                        overrideValue = multiRowSourceStyle.Setters.OfType<Setter>()
                            .First(s => s.Property.Equals(sourceSetter.Property))
                            .Value;
                    }

                    _documentPaneControlMultiRowLightStyle.Setters.Add(
                        new Setter(sourceSetter.Property, overrideValue, sourceSetter.TargetName));
                }

                var multiRowDarkSourceStyle = (Style)XamlReader.Parse(darkStyleXaml);

                _documentPaneControlMultiRowDarkStyle = new Style(typeof(LayoutDocumentPaneControl))
                {
                    BasedOn = _documentPaneControlSourceStyle
                };
                foreach (var sourceSetter in _documentPaneControlSourceStyle.Setters.OfType<Setter>())
                {
                    var overrideValue = sourceSetter.Value;
                    if (sourceSetter.Property.Equals(Control.TemplateProperty))
                    {
                        overrideValue = multiRowDarkSourceStyle.Setters.OfType<Setter>()
                            .First(s => s.Property.Equals(sourceSetter.Property))
                            .Value;
                    }

                    _documentPaneControlMultiRowDarkStyle.Setters.Add(
                        new Setter(sourceSetter.Property, overrideValue, sourceSetter.TargetName));
                }
            });
        }

        /// <summary>
        /// Puts the dark or light multi-row style on the docking manager according to _isDarkTheme,
        /// or restores the captured original style when multi-row mode is off. The reference checks
        /// keep an already active style from being assigned again. A null multi-row style, left by
        /// a failed CreateStyles, leaves the current pane style unchanged.
        /// </summary>
        private void ChangeMultiRowState()
        {
            if (Settings!.MultiRow)
            {
                if (_isDarkTheme)
                {
                    if (_documentPaneControlMultiRowDarkStyle != null
                        && !ReferenceEquals(_dockingManager.DocumentPaneControlStyle, _documentPaneControlMultiRowDarkStyle))
                    {
                        _dockingManager.DocumentPaneControlStyle = _documentPaneControlMultiRowDarkStyle;
                    }
                }
                else
                {
                    if (_documentPaneControlMultiRowLightStyle != null
                        && !ReferenceEquals(_dockingManager.DocumentPaneControlStyle, _documentPaneControlMultiRowLightStyle))
                    {
                        _dockingManager.DocumentPaneControlStyle = _documentPaneControlMultiRowLightStyle;
                    }
                }

                // Even when the style did not change, the multi-row panels are asked to re-layout,
                // because settings such as one document per row may have changed without any style
                // swap.
                RefreshDocumentTabLayout();
            }
            else
            {
                if (!ReferenceEquals(_dockingManager.DocumentPaneControlStyle, _documentPaneControlSourceStyle))
                {
                    _dockingManager.DocumentPaneControlStyle = _documentPaneControlSourceStyle;
                }
            }
        }

        /// <summary>
        /// Forces every MultiRowDocumentPaneTabPanel to measure, arrange and render again on the
        /// docking manager's dispatcher at Render priority. Callers use it after title or grouping
        /// data changes that are held in plain dictionaries, which raise no WPF change
        /// notification.
        /// </summary>
        private void RefreshDocumentTabLayout()
        {
            _dockingManager?.Dispatcher.BeginInvoke(() =>
            {
                foreach (var panel in GetMultiRowDocumentPaneTabPanels())
                {
                    panel.InvalidateMeasure();
                    panel.InvalidateArrange();
                    panel.InvalidateVisual();
                }
            }, DispatcherPriority.Render);
        }

        /// <summary>
        /// Drops the closing document's cached color rule and title. The tab layout is refreshed
        /// only when a title was actually removed, so closing a document that was never recorded,
        /// such as a linked one, costs nothing.
        /// </summary>
        private void ApplicationOnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            var documentPointer = GetDocumentPointer(e.Document);
            if (_cachedColorRules.ContainsKey(documentPointer))
                _cachedColorRules.Remove(documentPointer);
            if (_documentTitles.Remove(documentPointer))
                RefreshDocumentTabLayout();
        }

        /// <summary>
        /// Rebuilds the pointer-to-title map from Revit's non-linked documents. A document whose
        /// pointer or Title throws is skipped, so a half-closed document cannot break the whole
        /// refresh.
        /// </summary>
        private void RefreshDocumentTitles() =>
            SafeExecute.Execute(() =>
            {
                var newTitles = new Dictionary<long, string>();
                foreach (Document document in UiApplication.Application.Documents)
                {
                    if (document.IsLinked)
                        continue;

                    try
                    {
                        newTitles[GetDocumentPointer(document)] = document.Title;
                    }
                    catch
                    {
                        // Ignore invalid Revit document proxies during document lifecycle changes.
                    }
                }

                // Early exit when the maps are identical: same count and every new key present
                // with an equal title. For example, two open documents with unchanged titles
                // return here, while a Save As that renames one of them falls through and rebuilds
                // the map.
                if (newTitles.Count == _documentTitles.Count &&
                    newTitles.All(kv => _documentTitles.TryGetValue(kv.Key, out var title) && title == kv.Value))
                    return;

                // The field is cleared and refilled rather than replaced, because it is readonly
                // and GetDocumentTitle reads this same instance.
                _documentTitles.Clear();
                foreach (var kvp in newTitles)
                    _documentTitles[kvp.Key] = kvp.Value;

                RefreshDocumentTabLayout();
            });

        /// <summary>
        /// One-shot idle work: refresh titles, regroup, then queue coloring and, if enabled, menu
        /// building at Render priority. The finally block unsubscribes even if a step throws, so
        /// the handler never stays attached after a failure.
        /// </summary>
        private void UiControlledApplicationOnIdling(object? sender, IdlingEventArgs e)
        {
            try
            {
                RefreshDocumentTitles();
                GroupTabsByDocument();
                _dispatcher?.BeginInvoke(Colorize, DispatcherPriority.Render);
                if (Settings!.ActiveTabContextMenu)
                {
                    _dispatcher?.BeginInvoke(BuildContextMenu, DispatcherPriority.Render);
                }
            }
            finally
            {
                UiControlledApplication.Idling -= UiControlledApplicationOnIdling;
            }
        }

        /// <summary>
        /// Each view activation queues one idle refresh, so colors and menus follow the newly
        /// active tab.
        /// </summary>
        private void UiApplicationOnViewActivated(object? sender, ViewActivatedEventArgs e)
        {
            if (!_firstViewActivated)
                SetSortOrder();
            _firstViewActivated = true;
            UiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <summary>
        /// Re-applies the theme-matching multi-row style, optionally switches the color scheme to
        /// match the theme, and clears the color cache so every document picks its rule again
        /// before the idle pass recolors the tabs.
        /// </summary>
        private void UiApplicationOnThemeChanged(object? sender, ThemeChangedEventArgs e)
        {
            _isDarkTheme = UIThemeManager.CurrentTheme == UITheme.Dark;
            ChangeMultiRowState();
            // The scheme follows Revit's theme only while ModPlus.IsSettingsApplied is false.
            if (!ModPlus.IsSettingsApplied)
                SyncColorizeSchemeWithRevitTheme();
            _cachedColorRules.Clear();
            UiControlledApplication.Idling += UiControlledApplicationOnIdling;
        }

        /// <summary>
        /// Switches the selected color scheme to match Revit's theme and saves the settings. Only
        /// schemes with IsEnabledToModify false are switched, and nothing happens when the scheme
        /// already matches the theme or no matching scheme exists. For example, when Revit turns
        /// dark and the selected scheme's name lacks the dark marker, the first scheme whose name
        /// contains the marker is selected. When Revit turns light, the scheme named exactly as the
        /// default light name is selected.
        /// </summary>
        private void SyncColorizeSchemeWithRevitTheme()
        {
            var current = Settings?.SelectedColorizeScheme;
            if (current == null || current.IsEnabledToModify) return;

            // Name-based test: a scheme counts as dark if its name contains the marker anywhere.
            var currentIsDarkScheme = current.Name.Contains(DarkColorizeSchemeMarker);
            if (currentIsDarkScheme == _isDarkTheme) return;

            var opposite = _isDarkTheme
                ? Settings!.ColorizeSchemes.FirstOrDefault(s => s.Name.Contains(DarkColorizeSchemeMarker))
                : Settings!.ColorizeSchemes.FirstOrDefault(s => s.Name == DefaultLightColorizeSchemeName);
            if (opposite == null) return;

            Settings.SelectedColorizeScheme = opposite;
            SaveSettings(Settings);
        }

        /// <summary>
        /// Applies or removes name sorting on every document pane's item view: the view of
        /// ItemsSource when one is set, otherwise the control's own Items. A ListCollectionView
        /// gets the shared tooltip comparer as CustomSort, with its SortDescriptions cleared first.
        /// Any other view gets the tooltip SortDescription followed by a Refresh. Turning sorting
        /// off undoes both forms, leaving Revit's own order.
        /// </summary>
        private void SetSortOrder()
        {
            foreach (var lpc in GetLayoutDocumentPaneControls())
            {
                var icw = lpc.ItemsSource == null
                    ? lpc.Items
                    : CollectionViewSource.GetDefaultView(lpc.ItemsSource);
                if (Settings!.SortByDocumentName)
                {
                    // Sort by document name
                    if (icw is ListCollectionView lcw)
                    {
                        // The reference check keeps the view from being re-sorted when the
                        // comparer is already in place.
                        if (!ReferenceEquals(lcw.CustomSort, _tabComparer))
                        {
                            if (lcw.SortDescriptions.Count > 0)
                                lcw.SortDescriptions.Clear();
                            lcw.CustomSort = _tabComparer;
                        }
                    }
                    else if (!icw.SortDescriptions.Contains(_sortDescription))
                    {
                        icw.SortDescriptions.Add(_sortDescription);
                        icw.Refresh();
                    }
                }
                else
                {
                    // Revit standard group
                    if (icw is ListCollectionView lcw && lcw.CustomSort != null)
                        lcw.CustomSort = null;

                    // Removal and Refresh run only when this exact description is present, so the
                    // pane's other sort descriptions are kept.
                    if (icw.SortDescriptions.Contains(_sortDescription))
                    {
                        icw.SortDescriptions.Remove(_sortDescription);
                        icw.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Background priority runs the grouping after the current input processing finishes, so it
        /// sees the tab order that results from the drag or click.
        /// </summary>
        private void DockingManagerOnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dispatcher?.BeginInvoke(GroupTabsByDocument, DispatcherPriority.Background);
        }

        /// <summary>
        /// Groups tabs of the same Revit document into one consecutive block.
        /// Active only when the multi-row mode with each document on a new row is on
        /// and sorting by document name is off.
        /// </summary>
        private void GroupTabsByDocument()
        {
            // Grouping only makes sense when multi-row mode puts each document on its own row and
            // name sorting is off, since sorting already places tabs in an order of its own. Each
            // pane's LayoutDocumentPane is found through the first tab whose content has one as
            // its parent, and panes with no such tab are skipped.
            SafeExecute.Execute(() =>
            {
                if (Settings is not { MultiRow: true, EachDocumentOnNewRow: true })
                    return;
                if (Settings.SortByDocumentName)
                    return;

                foreach (var pane in GetLayoutDocumentPaneControls())
                {
                    var layoutDocumentPane = GetDocumentTabs(pane)
                        .Select(tabItem => (tabItem.Content as LayoutContent)?.Parent as LayoutDocumentPane)
                        .FirstOrDefault(layoutDocumentPane => layoutDocumentPane != null);
                    if (layoutDocumentPane != null)
                        GroupPaneChildren(layoutDocumentPane);
                }
            });
        }

        /// <summary>
        /// Reorders the pane's contents so that the contents of one document follow each other,
        /// keeping the order in which the documents first appear.
        /// </summary>
        private void GroupPaneChildren(LayoutDocumentPane pane)
        {
            var children = pane.Children.ToList();
            // With fewer than three children, any order already keeps each document's tabs
            // adjacent, so there is nothing to move.
            if (children.Count < 3)
                return;

            // Buckets children by document id and records each id on first sight. Concatenating
            // the buckets in that order gives the target order. Content without an MFC document
            // gets id -1 and forms one bucket of its own.
            var groups = new Dictionary<long, List<LayoutContent>>();
            var orderedDocumentIds = new List<long>();
            foreach (var child in children)
            {
                var documentId = GetLayoutContentDocumentId(child);
                if (!groups.TryGetValue(documentId, out var group))
                {
                    group = new List<LayoutContent>();
                    groups[documentId] = group;
                    orderedDocumentIds.Add(documentId);
                }

                group.Add(child);
            }

            var groupedChildren = orderedDocumentIds
                .SelectMany(documentId => groups[documentId])
                .ToList();
            // If the target order equals the current one, the pane is not touched.
            if (groupedChildren.SequenceEqual(children))
                return;

            // Walks the target order and moves each child forward to its slot. Earlier slots are
            // already final, so a child is never found before its slot, and only forward moves are
            // needed. Example: A1 B1 A2 B2 becomes A1 A2 B1 B2. A1 stays at index 0, A2 moves from
            // index 2 to 1, and then B1 and B2 are already in place.
            for (var targetIndex = 0; targetIndex < groupedChildren.Count; targetIndex++)
            {
                var currentIndex = pane.Children.IndexOf(groupedChildren[targetIndex]);
                if (currentIndex > targetIndex)
                    pane.MoveChild(currentIndex, targetIndex);
            }
        }

        /// <summary>
        /// Reads the native document handle from a tab's MFC frame host as a long. It returns -1
        /// when the content is not an MFC child frame hosting a frame host or when reading it
        /// throws.
        /// </summary>
        private static long GetLayoutContentDocumentId(LayoutContent layoutContent)
        {
            try
            {
                if (layoutContent?.Content is MFCMDIChildFrameControl content &&
                    content.Content is MFCMDIFrameHost host)
                {
                    return host.document.ToInt64();
                }
            }
            catch
            {
                // Ignore content without an MFC document proxy.
            }

            return -1;
        }

        /// <summary>
        /// Builds a context menu for the selected tab of each pane, per non-linked document. Other
        /// tabs of that document get their menu removed, so only the active tab carries one. Each
        /// menu item is built in its own try block, so one item that fails to build is left out
        /// without losing the others. The handlers capture this document, its active graphical view
        /// and the tab item at build time.
        /// </summary>
        private void BuildContextMenu()
        {
            SafeExecute.Execute(() =>
            {
                var layoutDocumentPaneControls = GetLayoutDocumentPaneControls().ToList();
                if (layoutDocumentPaneControls.Count == 0)
                    return;
                foreach (Document document in UiApplication.Application.Documents)
                {
                    if (document.IsLinked)
                        continue;
                    var documentPointer = GetDocumentPointer(document);
                    foreach (var layoutDocumentPaneControl in layoutDocumentPaneControls)
                    {
                        var tabItems = GetDocumentTabs(layoutDocumentPaneControl).ToList();
                        var selectedContent = layoutDocumentPaneControl.SelectedItem;
                        // Tabs are matched to the document by comparing GetTabDocumentId with the
                        // document pointer, the same key used for titles and colors.
                        foreach (var tabItem in tabItems.Where(p => GetTabDocumentId(p) == documentPointer))
                        {
                            if (!ReferenceEquals(tabItem.Content, selectedContent))
                            {
                                tabItem.ContextMenu = null;
                                continue;
                            }

                            // Without an active UI document there is no active view to build view
                            // commands from, so the selected tab gets no new menu.
                            if (UiApplication.ActiveUIDocument == null)
                            {
                                continue;
                            }

                            var activeView = UiApplication.ActiveUIDocument.ActiveGraphicalView;
                            var contextMenu = new ContextMenu();

                            // 'Activate associated view' menu item
                            try
                            {
                                // Posts Revit's Activate command. Posting only queues the command,
                                // and Revit runs it after the menu click returns.
                                var item = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm3") };
                                item.Click += (_, _) => SafeExecute.Execute(() =>
                                    UiApplication.PostCommand(RevitCommandId.LookupPostableCommandId(
                                        PostableCommand.Activate)));
                                contextMenu.Items.Add(item);
                            }
                            catch 
                            {
                            }

                            // sheets for view
                            try
                            {
                                var sheetMenuItem = new MenuItem
                                {
                                    Header = Language.GetItem(RevitDlls, "tcm4"),
                                    ToolTip = Language.GetItem(RevitDlls, "tcm5")
                                };
                                ToolTipService.SetInitialShowDelay(sheetMenuItem, 200);
                                ToolTipService.SetShowOnDisabled(sheetMenuItem, true);

                                // Finds the sheets that place the active view. A schedule is
                                // placed through ScheduleSheetInstance, whose owner view is the
                                // sheet. Other views are placed through Viewport, whose SheetId is
                                // the sheet. Both results are mapped to Sheet wrappers.
                                List<Sheet> sheets;
                                if (activeView.ViewType != ViewType.Schedule)
                                {
                                    sheets = new FilteredElementCollector(document).WhereElementIsNotElementType()
                                        .OfClass(typeof(Viewport)).OfType<Viewport>()
                                        .Where(v => v.ViewId != null && v.ViewId == activeView.Id)
                                        .Select(v => document.GetElement(v.SheetId))
                                        .OfType<ViewSheet>().Select(v => new Sheet(v)).ToList();
                                }
                                else
                                {
                                    sheets = new FilteredElementCollector(document).WhereElementIsNotElementType()
                                        .OfClass(typeof(ScheduleSheetInstance)).OfType<ScheduleSheetInstance>()
                                        .Where(s => s.ScheduleId != null && s.ScheduleId == activeView.Id)
                                        .Select(s => document.GetElement(s.OwnerViewId))
                                        .OfType<ViewSheet>().Select(v => new Sheet(v)).ToList();
                                }

                                // With no sheets the item is disabled. ShowOnDisabled above keeps
                                // its tooltip visible in that state.
                                if (sheets.Any())
                                {
                                    sheetMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                    {
                                        var sheetIds = new List<ElementId>();
                                        // One sheet opens directly. Several open a modal picker,
                                        // and cancelling it leaves the list empty, so nothing
                                        // happens. Each chosen sheet is made active in turn, so
                                        // the last one selected ends up as the active view.
                                        if (sheets.Count == 1)
                                        {
                                            sheetIds.Add(sheets.First().Id);
                                        }
                                        else
                                        {
                                            var selectSheetWindow = new SelectSheetWindow(sheets);
                                            if (ModPlus.ShowModal(selectSheetWindow) == true)
                                                sheetIds.AddRange(selectSheetWindow.LbSheets.SelectedItems
                                                    .OfType<Sheet>().Select(s => s.Id));
                                        }

                                        foreach (var sheetId in sheetIds)
                                        {
                                            UiApplication.ActiveUIDocument!.ActiveView =
                                                (ViewSheet)document.GetElement(sheetId);
                                        }
                                    });
                                }
                                else
                                    sheetMenuItem.IsEnabled = false;

                                contextMenu.Items.Add(sheetMenuItem);
                            }
                            catch 
                            {
                            }

                            // Separator
                            contextMenu.Items.Add(new Separator());

                            // Copy file path
                            try
                            {
                                var copyPathMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm6") };
                                // Enabled state is re-checked each time the menu opens, because
                                // the file may be saved, moved or deleted after the menu was
                                // built. A document with no file on disk disables both file items.
                                contextMenu.Opened += (_, _) =>
                                    copyPathMenuItem.IsEnabled = File.Exists(document.PathName);
                                // Opens Explorer with the document's file selected. The next item
                                // puts the path itself on the clipboard.
                                copyPathMenuItem.Click += (_, _) =>
                                    SafeExecute.Execute(() => FileSystemHelper.OpenExplorerAndSelectFile(
                                        document.PathName));
                                contextMenu.Items.Add(copyPathMenuItem);

                                var copyCatalogMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm7") };
                                contextMenu.Opened += (_, _) =>
                                    copyCatalogMenuItem.IsEnabled = File.Exists(document.PathName);
                                copyCatalogMenuItem.Click += (_, _) =>
                                    SafeExecute.Execute(() => Clipboard.SetText(document.PathName));
                                contextMenu.Items.Add(copyCatalogMenuItem);
                            }
                            catch 
                            {
                            }

                            // Copy model path
                            try
                            {
                                var copyModelPathMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm8") };
                                // Only workshared documents have a model path: the central model
                                // path, falling back to the cloud model path. A non-workshared
                                // document, a null path or an empty path disables the item.
                                var modelPath = document.IsWorkshared
                                    ? document.GetWorksharingCentralModelPath() ?? document.GetCloudModelPath()
                                    : null;
                                if (modelPath != null && !modelPath.Empty)
                                {
                                    copyModelPathMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                        Clipboard.SetText(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath)));
                                }
                                else
                                    copyModelPathMenuItem.IsEnabled = false;
                                contextMenu.Items.Add(copyModelPathMenuItem);
                            }
                            catch 
                            {
                            }

                            // Separator
                            contextMenu.Items.Add(new Separator());

                            // Close all associated views
                            try
                            {
                                var closeAllViewsMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm9") };
                                // Closes every open UI view of the active document except the
                                // captured active view, ignoring views that refuse to close. It
                                // then runs the tab's own close command, found by the button name,
                                // to close the remaining view.
                                closeAllViewsMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var viewId = activeView.Id;
                                    foreach (var uiView in UiApplication.ActiveUIDocument.GetOpenUIViews())
                                    {
                                        if (uiView.ViewId == viewId)
                                            continue;
                                        try
                                        {
                                            uiView.Close();
                                        }
                                        catch 
                                        {
                                        }
                                    }

                                    // ReSharper disable once PossibleNullReferenceException
                                    var buttonsObject =  tabItem.GetVisualDescendents<Button>().ToList();
                                    var closeButton = buttonsObject
                                        .FirstOrDefault(i => i.Name == "mDocumentCloseButton");
                                    if (closeButton != null && closeButton.Command != null)
                                    {
                                        closeButton.Command?.Execute(null);
                                    }
                                });
                                contextMenu.Items.Add(closeAllViewsMenuItem);
                            }
                            catch 
                            {
                            }

                            // Close other views
                            try
                            {
                                var closeOtherViewsMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm11") };
                                contextMenu.Opened += (_, _) =>
                                {
                                    closeOtherViewsMenuItem.IsEnabled =
                                        UiApplication.ActiveUIDocument.GetOpenUIViews().Count > 1;
                                };
                                closeOtherViewsMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var viewId = activeView.Id;
                                    foreach (var uiView in UiApplication.ActiveUIDocument.GetOpenUIViews())
                                    {
                                        if (uiView.ViewId == viewId)
                                            continue;
                                        try
                                        {
                                            uiView.Close();
                                        }
                                        catch 
                                        {
                                        }
                                    }
                                });
                                contextMenu.Items.Add(closeOtherViewsMenuItem);
                            }
                            catch 
                            {
                            }

                            // Close all except current one
                            try
                            {
                                var closeAllExceptCurrentOneMenuItem = new MenuItem
                                    { Header = Language.GetItem(RevitDlls, "tcm10") };
                                // The close button is looked up lazily on first open and then
                                // reused. The item is enabled only when the button and its command
                                // exist.
                                Button? closeButton = null;
                                contextMenu.Opened += (_, _) =>
                                {
                                    if (closeButton == null)
                                        closeButton = tabItem.GetVisualDescendents<Button>()
                                            .FirstOrDefault(c => c.Name == "mDocumentCloseButton");
                                    closeAllExceptCurrentOneMenuItem.IsEnabled =
                                        closeButton != null && closeButton.Command != null;
                                };
                                closeAllExceptCurrentOneMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                    closeButton!.Command.Execute(null));
                                contextMenu.Items.Add(closeAllExceptCurrentOneMenuItem);
                            }
                            catch 
                            {
                            }

                            // Separator
                            contextMenu.Items.Add(new Separator());

                            // Save all documents
                            try
                            {
                                var saveAllFilesMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm12") };
                                // Saves and closes every other non-linked document, then posts
                                // Revit's Close command for the active one. The collection is
                                // copied with ToList first, since closing documents changes it
                                // while it is being walked.
                                saveAllFilesMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var activeDocument = UiApplication.ActiveUIDocument.Document;
                                    foreach (var documentToClose in UiApplication.Application.Documents
                                                 .OfType<Document>().ToList())
                                    {
                                        if (documentToClose.Equals(activeDocument) || documentToClose.IsLinked)
                                            continue;
                                        new UIDocument(documentToClose).SaveAndClose();
                                    }

                                    UiApplication.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand
                                        .Close));
                                });
                                contextMenu.Items.Add(saveAllFilesMenuItem);
                            }
                            catch 
                            {
                            }

                            // Save other documents
                            try
                            {
                                var saveOtherFilesMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm13") };
                                // Enabled only when Revit holds more than one document. Linked
                                // documents count toward Size, so the item can be enabled even
                                // when every other document is a link.
                                contextMenu.Opened += (_, _) =>
                                {
                                    saveOtherFilesMenuItem.IsEnabled = UiApplication.Application.Documents.Size > 1;
                                };

                                saveOtherFilesMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var activeDocument = UiApplication.ActiveUIDocument.Document;
                                    foreach (var documentToClose in UiApplication.Application.Documents
                                                 .OfType<Document>().ToList())
                                    {
                                        if (documentToClose.Equals(activeDocument) || documentToClose.IsLinked)
                                            continue;
                                        new UIDocument(documentToClose).SaveAndClose();
                                    }
                                });
                                contextMenu.Items.Add(saveOtherFilesMenuItem);
                            }
                            catch 
                            {
                            }

                            // Close all
                            try
                            {
                                var closeAllFilesMenuItem = new MenuItem { Header = Language.GetItem(RevitDlls, "tcm14") };
                                // Closes every other non-linked document, passing false to Close,
                                // and then posts Revit's Close command for the active document.
                                closeAllFilesMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var activeDocument = UiApplication.ActiveUIDocument.Document;
                                    foreach (var documentToClose in UiApplication.Application.Documents
                                                 .OfType<Document>())
                                    {
                                        if (documentToClose.Equals(activeDocument) || documentToClose.IsLinked)
                                            continue;
                                        documentToClose.Close(false);
                                    }

                                    UiApplication.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand
                                        .Close));
                                });
                                contextMenu.Items.Add(closeAllFilesMenuItem);
                            }
                            catch 
                            {
                            }

                            // Close other documents
                            try
                            {
                                var closeOtherFilesMenuItem = new MenuItem
                                    { Header = Language.GetItem(RevitDlls, "tcm15") };
                                contextMenu.Opened += (_, _) =>
                                {
                                    closeOtherFilesMenuItem.IsEnabled = UiApplication.Application.Documents.Size > 1;
                                };
                                closeOtherFilesMenuItem.Click += (_, _) => SafeExecute.Execute(() =>
                                {
                                    var activeDocument = UiApplication.ActiveUIDocument.Document;
                                    foreach (var documentToClose in
                                             UiApplication.Application.Documents.OfType<Document>())
                                    {
                                        if (documentToClose.Equals(activeDocument) || documentToClose.IsLinked)
                                            continue;
                                        documentToClose.Close(false);
                                    }
                                });
                                contextMenu.Items.Add(closeOtherFilesMenuItem);
                            }
                            catch 
                            {
                            }

                            // Assigned only after all items have been added, replacing any menu
                            // from an earlier build.
                            tabItem.ContextMenu = contextMenu;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Removes every tab's context menu in all panes, including menus built by
        /// BuildContextMenu.
        /// </summary>
        private void ResetTabsContextMenu()
        {
            foreach (var layoutDocumentPaneControl in GetLayoutDocumentPaneControls())
            {
                var tabItems = GetDocumentTabs(layoutDocumentPaneControl).ToList();
                foreach (var tabItem in tabItems)
                {
                    tabItem.ContextMenu = null;
                }
            }
        }

        /// <summary>
        /// Colors the tabs of each non-linked document, or resets them to default colors when
        /// ColorizeTabs is off. Family documents use their own family settings unless
        /// UseProjectSettingsForFamilyTabs is set. There are three modes. Document mask: one rule
        /// matched from the title and cached per document. View mask: each tab is matched from its
        /// tooltip, nothing cached. Neither mask: each document gets a distinct rule from the
        /// scheme. A tab with no rule gets the default colors.
        /// </summary>
        private void Colorize()
        {
            // Does nothing until coloring has been turned on at least once, so tabs that were
            // never colored keep Revit's own look.
            if (!_coloringWasActivated) return;

            var layoutDocumentPaneControls = GetLayoutDocumentPaneControls().ToList();
            if (layoutDocumentPaneControls.Count == 0)
                return;

            foreach (Document document in UiApplication.Application.Documents)
            {
                // Линки могут открываться и закрываться, поэтому ищем активные
                if (document.IsLinked)
                    continue;
                var documentPointer = GetDocumentPointer(document);
                if (Settings!.ColorizeTabs)
                {
                    // Настройку раскраски для FAMILY документа можно переопределить
                    var colorizeByDocMask = Settings.ColorizeByDocumentMask;
                    var colorizeByViewMask = Settings.ColorizeByViewMask;
                    var selectedColorizeScheme = Settings.SelectedColorizeScheme;

                    var isFamilyDoc = false;
                    if (document.IsFamilyDocument && !Settings.UseProjectSettingsForFamilyTabs)
                    {
                        isFamilyDoc = true;
                        colorizeByDocMask = Settings.FamilyColorizeByDocumentMask;
                        colorizeByViewMask = Settings.FamilyColorizeByViewMask;
                        selectedColorizeScheme = Settings.FamilySelectedColorizeScheme;
                    }

                    ColorRule? colorRule = null;
                    // A title that matches no rule caches nothing, so the document is matched
                    // again on every pass and gets a color as soon as its title starts to match.
                    if (colorizeByDocMask)
                    {
                        if (!_cachedColorRules.TryGetValue(documentPointer, out var cachedDocRule))
                        {
                            if (selectedColorizeScheme.IsValidDocumentTitle(document.Title, isFamilyDoc,
                                    out var matchedDocRule))
                            {
                                cachedDocRule = matchedDocRule;
                                _cachedColorRules[documentPointer] = matchedDocRule;
                            }
                        }

                        colorRule = cachedDocRule;
                    }
                    else if (!colorizeByViewMask)
                    {
                        // Gives the document the first scheme rule that matches no rule already
                        // cached for another document, so open documents get different colors.
                        // Example: with rules R1, R2, R3 and R1 already cached for the first
                        // document, the second document gets R2. Once every rule is used, the
                        // result is null and the document's tabs keep default colors.
                        if (!_cachedColorRules.TryGetValue(documentPointer, out var cachedDocRule))
                        {
                            cachedDocRule = selectedColorizeScheme.ColorRules.FirstOrDefault(
                                r => _cachedColorRules.All(c => !c.Value.Match(r)));
                            if (cachedDocRule != null)
                            {
                                _cachedColorRules[documentPointer] = cachedDocRule;
                            }
                        }

                        colorRule = cachedDocRule;
                    }

                    // Runs for every mode, because each tab's close button style is captured
                    // before any coloring changes it.
                    foreach (var layoutDocumentPaneControl in layoutDocumentPaneControls)
                    {
                        var tabItems = GetDocumentTabs(layoutDocumentPaneControl);
                        foreach (var tabItem in tabItems.Where(tabItem => GetTabDocumentId(tabItem) == documentPointer))
                        {
                            CacheTabCloseButtonStyle(tabItem);

                            // The tooltip, not the header, is matched against view masks. The
                            // tooltip is expected to be non-null here, and the code dereferences
                            // it directly.
                            if (colorizeByViewMask)
                            {
                                // Сравнение с подсказкой - если подсказка равна заголовку - то значит вид был закрыт
                                if (selectedColorizeScheme.IsValidViewTabToolTip(tabItem.ToolTip.ToString()!,
                                        isFamilyDoc, out var colorRuleByViewTitle))
                                {
                                    ColorizeTab(tabItem, colorRuleByViewTitle, document.IsFamilyDocument);
                                }
                                else
                                {
                                    SetDefaultTabColors(tabItem);
                                }
                            }
                            else if (colorRule != null)
                            {
                                ColorizeTab(tabItem, colorRule, document.IsFamilyDocument);
                            }
                            else
                            {
                                SetDefaultTabColors(tabItem);
                            }
                        }
                    }
                }
                else
                {
                    // Set tab items default colors
                    foreach (var layoutDocumentPaneControl in layoutDocumentPaneControls)
                    {
                        var tabItems = GetDocumentTabs(layoutDocumentPaneControl);
                        foreach (var tabItem in tabItems.Where(tabItem => GetTabDocumentId(tabItem) == documentPointer))
                        {
                            SetDefaultTabColors(tabItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes everything ColorizeTab sets. The original tab style comes back first, then local
        /// brush, border and opacity-mask values are cleared so the style and theme supply them
        /// again, and the close button gets its captured default style. The close button is left
        /// alone while no default style has been captured.
        /// </summary>
        private void SetDefaultTabColors(TabItem tabItem)
        {
            RestoreOriginalTabItemStyle(tabItem);
            tabItem.ClearValue(Control.BackgroundProperty);
            tabItem.ClearValue(Control.ForegroundProperty);
            tabItem.ClearValue(Control.BorderBrushProperty);
            tabItem.ClearValue(Control.BorderThicknessProperty);
            tabItem.ClearValue(UIElement.OpacityMaskProperty);

            if (_tabCloseButtonDefaultStyle != null)
            {
                Button button = GetCloseButton(tabItem);
                if (button != null)
                {
                    button.Style = _tabCloseButtonDefaultStyle;
                }
            }
        }

        /// <summary>
        /// Applies one color rule to a tab, using the family variants of every setting for family
        /// documents unless project settings are shared. In Background zone the rule's brush fills
        /// the tab and the rule's text brush is used, with a border whose width and color depend on
        /// whether the tab is selected. In the border zones the tab keeps theme default backgrounds
        /// and text, and only the chosen border sides are drawn in the rule's color.
        /// </summary>
        private void ColorizeTab(TabItem tabItem, ColorRule colorRule, bool isFamilyDocument)
        {
            var colorizeTabsZone = Settings!.ColorizeTabsZone;
            var activeBorderThickness = Settings.ActiveBorderThickness;
            var activeBorderColor = Settings.ActiveBorderColor;
            var inactiveBorderThickness = Settings.InactiveBorderThickness;
            var inactiveBorderColor = Settings.InactiveBorderColor;
            var colorizeTabsBorderThickness = Settings.ColorizeTabsBorderThickness;
            var resizeActiveTab = Settings.ResizeActiveTab;
            // The stored opacity is a percentage, so 70 becomes 0.7.
            var inactiveTabsOpacity = Settings.InactiveTabsOpacity / 100.0;

            if (isFamilyDocument && !Settings.UseProjectSettingsForFamilyTabs)
            {
                colorizeTabsZone = Settings.FamilyColorizeTabsZone;
                activeBorderThickness = Settings.FamilyActiveBorderThickness;
                activeBorderColor = Settings.FamilyActiveBorderColor;
                inactiveBorderThickness = Settings.FamilyInactiveBorderThickness;
                inactiveBorderColor = Settings.FamilyInactiveBorderColor;
                colorizeTabsBorderThickness = Settings.FamilyColorizeTabsBorderThickness;
                resizeActiveTab = Settings.FamilyResizeActiveTab;
                inactiveTabsOpacity = Settings.FamilyInactiveTabsOpacity / 100.0;
            }

            // In Background zone the rule's brush is also assigned to BorderBrush and OpacityMask,
            // and the selection branch below then replaces BorderBrush.
            if (colorizeTabsZone == TabColorizeZone.Background)
            {
                tabItem.BorderBrush = colorRule.Brush;
                tabItem.Background = colorRule.Brush;
                tabItem.OpacityMask = colorRule.Brush;
                if (tabItem.IsSelected)
                {
                    tabItem.BorderThickness = new Thickness(activeBorderThickness);
                    tabItem.BorderBrush = new SolidColorBrush(activeBorderColor);
                }
                else
                {
                    tabItem.BorderThickness = new Thickness(inactiveBorderThickness);
                    tabItem.BorderBrush = new SolidColorBrush(inactiveBorderColor);
                }

                tabItem.Foreground = colorRule.TextBrush;
            }
            else
            {
                if (tabItem.IsSelected)
                {
                    tabItem.Background = GetActiveTabDefaultBackground();
                    tabItem.OpacityMask = GetActiveTabDefaultBackground();
                }
                else
                {
                    tabItem.Background = GetInactiveTabDefaultBackground();
                    tabItem.OpacityMask = GetInactiveTabDefaultBackground();
                }

                // Only one zone matches, and it sets the thickness of its side or sides to
                // ColorizeTabsBorderThickness. For example, BorderLeft with thickness 3 gives
                // Thickness(3, 0, 0, 0). A zone matching no branch keeps the tab's current
                // thickness.
                if (colorizeTabsZone == TabColorizeZone.BorderLeft)
                    tabItem.BorderThickness = new Thickness(colorizeTabsBorderThickness, 0, 0, 0);
                else if (colorizeTabsZone == TabColorizeZone.BorderBottom)
                    tabItem.BorderThickness = new Thickness(0, 0, 0, colorizeTabsBorderThickness);
                else if (colorizeTabsZone == TabColorizeZone.BorderTop)
                    tabItem.BorderThickness = new Thickness(0, colorizeTabsBorderThickness, 0, 0);
                else if (colorizeTabsZone == TabColorizeZone.BorderRight)
                    tabItem.BorderThickness = new Thickness(0, 0, colorizeTabsBorderThickness, 0);
                else if (colorizeTabsZone == TabColorizeZone.BorderAll)
                    tabItem.BorderThickness = new Thickness(colorizeTabsBorderThickness);

                tabItem.BorderBrush = colorRule.Brush;
                tabItem.Foreground = GetTabDefaultTextColor();
            }

            // The size style is applied after colors are set. The close button color is taken from
            // the final Foreground, so the button follows the tab text in both zone modes.
            ApplyTabSizeStyle(tabItem, resizeActiveTab, inactiveTabsOpacity);
            ApplyCloseButtonStyle(tabItem, ((SolidColorBrush)tabItem.Foreground).Color);
        }

        /// <summary>
        /// Records, only once for the whole service, the style the first processed tab had before
        /// any change. A locally set style is kept as a local value. Otherwise the implicit TabItem
        /// style found through resources is kept, and the flag records which case applied.
        /// </summary>
        private void CaptureOriginalTabItemStyle(TabItem tabItem)
        {
            if (_originalTabItemStyleCaptured)
                return;

            if (tabItem.ReadLocalValue(FrameworkElement.StyleProperty) is Style localStyle)
            {
                _originalTabItemStyle = localStyle;
                _originalTabItemStyleWasLocal = true;
            }
            else
            {
                _originalTabItemStyle = tabItem.TryFindResource(typeof(TabItem)) as Style;
                _originalTabItemStyleWasLocal = false;
            }

            _originalTabItemStyleCaptured = true;
        }

        /// <summary>
        /// Puts the shared size and opacity style on the tab, building it on first use for that
        /// resize and opacity pair. It is based on the captured original style. Inactive tabs are
        /// 20 high at the given opacity and aligned to the bottom. The selected trigger makes the
        /// tab 26 high when resizing is on, otherwise 20, at full opacity. Bottom alignment keeps a
        /// taller selected tab growing upward.
        /// </summary>
        private void ApplyTabSizeStyle(TabItem tabItem, bool resizeActiveTab, double inactiveOpacity)
        {
            CaptureOriginalTabItemStyle(tabItem);

            // Cache key example: resize on with opacity 0.7 produces one style, reused by every
            // tab colored with those settings until they change.
            var cacheKey = (resizeActiveTab, inactiveOpacity);
            if (!_tabSizeStyleCache.TryGetValue(cacheKey, out var style))
            {
                style = new Style(typeof(TabItem), _originalTabItemStyle);
                style.Setters.Add(new Setter(FrameworkElement.HeightProperty, 20d));
                style.Setters.Add(new Setter(UIElement.OpacityProperty, inactiveOpacity));
                style.Setters.Add(new Setter(
                    FrameworkElement.VerticalAlignmentProperty,
                    VerticalAlignment.Bottom));

                var selectedTrigger = new Trigger { Property = TabItem.IsSelectedProperty, Value = true };
                selectedTrigger.Setters.Add(new Setter(FrameworkElement.HeightProperty, resizeActiveTab ? 26d : 20d));
                selectedTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 1d));
                style.Triggers.Add(selectedTrigger);

                _tabSizeStyleCache[cacheKey] = style;
            }

            // Skipped when the tab already has this exact style, to avoid a redundant style change
            // on each pass.
            if (!ReferenceEquals(tabItem.Style, style))
                tabItem.Style = style;
        }

        /// <summary>
        /// Returns the tab to its pre-coloring style. A captured local style is assigned again.
        /// Otherwise the local value is cleared so the implicit style applies once more.
        /// </summary>
        private void RestoreOriginalTabItemStyle(TabItem tabItem)
        {
            CaptureOriginalTabItemStyle(tabItem);

            if (_originalTabItemStyleWasLocal)
            {
                if (!ReferenceEquals(tabItem.Style, _originalTabItemStyle))
                    tabItem.Style = _originalTabItemStyle;
            }
            else
            {
                tabItem.ClearValue(FrameworkElement.StyleProperty);
            }
        }

        /// <summary>
        /// Gives the tab's close button a new style based on the captured default that shows the
        /// tab's text color and switches to a contrasting hover color when the mouse is over it.
        /// Tabs without a close button are left as they are.
        /// </summary>
        private void ApplyCloseButtonStyle(TabItem tabItem, Color textColor)
        {
            var closeButton = GetCloseButton(tabItem);
            if (closeButton == null)
                return;

            var textBrush = new SolidColorBrush(textColor);
            var hoverColor = GetHoverColor(textColor);
            var hoverBrush = new SolidColorBrush(hoverColor);

            var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
            hoverTrigger.Setters.Add(new Setter(Control.ForegroundProperty, hoverBrush));

            Style closeButtonStyle = new Style(typeof(Button), _tabCloseButtonDefaultStyle);
            closeButtonStyle.Setters.Add(new Setter(Control.ForegroundProperty, textBrush));
            closeButtonStyle.Triggers.Add(hoverTrigger);
            closeButton.Style = closeButtonStyle;
        }

        /// <summary>
        /// Returns a hover color with visible contrast. Colors with relative luminance above 0.18
        /// are darkened by 40 percent, and darker ones are lightened by 40 percent toward white.
        /// For example, white has luminance 1.0 and becomes 153,153,153, while black has luminance
        /// 0 and becomes 102,102,102.
        /// </summary>
        private Color GetHoverColor(Color color)
        {
            double luminance = GetLuminance(color);

            if (luminance > 0.18)
            {
                return DarkenColor(color, 0.4);
            }
            else
            {
                return LightenColor(color, 0.4);
            }
        }

        /// <summary>
        /// Relative luminance of an sRGB color, from 0 for black to 1 for white. Alpha is ignored.
        /// </summary>
        private double GetLuminance(Color color)
        {
            double r = color.R / 255.0;
            double g = color.G / 255.0;
            double b = color.B / 255.0;

            // Converts each channel from gamma-encoded sRGB to linear light, with a linear segment
            // at the dark end and a power curve elsewhere.
            r = (r <= 0.04045) ? r / 12.92 : Math.Pow((r + 0.055) / 1.055, 2.4);
            g = (g <= 0.04045) ? g / 12.92 : Math.Pow((g + 0.055) / 1.055, 2.4);
            b = (b <= 0.04045) ? b / 12.92 : Math.Pow((b + 0.055) / 1.055, 2.4);

            // Weights the linear channels, with green counting most and blue least.
            return 0.2126 * r + 0.7152 * g + 0.0722 * b;
        }

        /// <summary>
        /// Scales each channel toward zero and keeps alpha. A factor of 0.4 leaves 60 percent, so
        /// 200 becomes 120. The byte cast truncates the fraction.
        /// </summary>
        private Color DarkenColor(Color color, double factor)
        {
            return Color.FromArgb(
                color.A,
                (byte)(color.R * (1 - factor)),
                (byte)(color.G * (1 - factor)),
                (byte)(color.B * (1 - factor))
            );
        }

        /// <summary>
        /// Moves each channel the given fraction of the way to 255 and keeps alpha. With 0.4, 100
        /// becomes 100 + 155 * 0.4 = 162.
        /// </summary>
        private Color LightenColor(Color color, double factor)
        {
            return Color.FromArgb(
                color.A,
                (byte)(color.R + (255 - color.R) * factor),
                (byte)(color.G + (255 - color.G) * factor),
                (byte)(color.B + (255 - color.B) * factor)
            );
        }

        /// <summary>
        /// The close button is found by the name mDocumentCloseButton among the tab's visual
        /// children, and the result is null when the template holds no such button.
        /// </summary>
        private Button GetCloseButton(TabItem tabItem) =>
            tabItem.FindVisualChildren<Button>().FirstOrDefault(b => b.Name == "mDocumentCloseButton");

        /// <summary>
        /// Captures the close button style only once, from the first tab that has a close button.
        /// Later calls return early, so the captured style is never replaced by a colored one.
        /// </summary>
        private void CacheTabCloseButtonStyle(TabItem tabItem)
        {
            if (_tabCloseButtonDefaultStyle != null)
                return;

            Button button = GetCloseButton(tabItem);
            if (button != null)
                _tabCloseButtonDefaultStyle = button.Style;
        }

        private SolidColorBrush GetActiveTabDefaultBackground() =>
            _isDarkTheme ? _darkThemeActiveTabBackground : _lightThemeActiveTabBackground;

        private SolidColorBrush GetInactiveTabDefaultBackground() =>
            _isDarkTheme ? _darkThemeInactiveTabBackground : _lightThemeInactiveTabBackground;

        private SolidColorBrush GetTabDefaultTextColor() =>
            _isDarkTheme ? _darkThemeTabTextColor : _lightThemeTabTextColor;

        /// <summary>
        /// Orders tab contents by tooltip text through the supplied string comparer. Anything that
        /// is not LayoutContent, or has no tooltip, sorts under the empty string.
        /// </summary>
        private sealed class TabToolTipComparer : IComparer
        {
            private readonly IComparer<string> _stringComparer;

            public TabToolTipComparer(IComparer<string> stringComparer)
            {
                _stringComparer = stringComparer;
            }

            public int Compare(object? x, object? y)
            {
                return _stringComparer.Compare(GetSortKey(x), GetSortKey(y));
            }

            private static string GetSortKey(object? item) =>
                (item as LayoutContent)?.ToolTip?.ToString() ?? string.Empty;
        }
    }
