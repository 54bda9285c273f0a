/*
 * Acts as the view model of the configurator's main window. The constructor sets up language,
 * themes, proxy settings, installed host products and desktop-shortcut state, then starts
 * background loading of component versions, plugins and user authorization. Plugins come from the
 * remote function list and from DLLs under the Functions folder; they fill Plugins, which drives
 * the filtered catalogue and the ActiveCuiPlugins list that can be dragged into the menu editor.
 * The menu editor keeps one CuiHeader in CuiMenu, built from XML by ParseCuiFromXElement,
 * rearranged by DragOver and Drop, and written back through ParseCuiToXElement and
 * SaveCuiToRegistry. Collections filled from worker threads are registered with
 * BindingOperations.EnableCollectionSynchronization and guarded by _lockObject, _pluginsLock or
 * _versionsLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Linq;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using ModPlusAPI;
using ModPlusAPI.Annotations;
using ModPlusAPI.Enums;
using ModPlusAPI.Exceptions;
using ModPlusAPI.LicenseServer;
using ModPlusAPI.Mvvm;
using ModPlusAPI.RegistryData;
using ModPlusAPI.UserInfo;
using ModPlusAPI.Web;
using ModPlusAPI.Windows;
using ModPlusAPI.Windows.Helpers;
using CyraVel.Dto;
using ModPlusStyle;
using ModPlusStyle.Controls.Dialogs;
using mpConfig.Helpers;
using mpConfig.Models;
using mpConfig.Views;
using mpConfigMvvm.Models;
using SupportedProducts;
using SupportedProducts.Products;
using File = System.IO.File;
using MessageBox = ModPlusAPI.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using IDropInfo = GongSolutions.Wpf.DragDrop.IDropInfo;

namespace mpConfig.ViewModels
{
    /// <summary>
    /// Главная модель представления
    /// </summary>
    public class MainViewModel : ObservableObject, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Shared by ActiveCuiPlugins and the three change-story collections. The same object is
        /// passed to EnableCollectionSynchronization, so WPF takes this lock when it reads those
        /// collections while worker code adds to them.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Set to false by GetMenuXElement when the menu comes from the organization config file.
        /// While it is false, SaveCuiToRegistry writes nothing and only refreshes the menu
        /// warnings.
        /// </summary>
        private bool _isEnabledEditCurrentMenu = true;
        /// <summary>
        /// The initial filter value. After the first change-story load, LoadChangeStory replaces it
        /// with the localized "all" text, which ChangeStoryItemsVisibility compares against.
        /// </summary>
        private string _changeStoryComponent = "All";
        /// <summary>
        /// Starts as true, so the first LoadChangeStory call fetches data. ChangeStoryYear and
        /// CurrentLanguage set it to true again so that the next call reloads.
        /// </summary>
        private bool _needToReloadChangeStory = true;
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// Captured once at construction. OnClosed compares it with the language in effect at close
        /// to decide whether the updater process must be restarted.
        /// </summary>
        private readonly string _langOnStartUp;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <remarks>Only for design mode</remarks>
        public MainViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="parentWindow"></param>
        public MainViewModel([NotNull] MainWindow parentWindow)
        {
            // Order matters in the steps below. The cancellation source exists before any
            // background task reads its token, ReadSupportedProducts fills AutodeskProducts before
            // LoadSortingData looks at it, and Plugins and ActiveCuiPlugins exist before
            // LoadPluginsAndAuthorization fills them.
            IsReloading = false;
            _parentWindow = parentWindow;
            // Worker loops and Task.Run calls started later in this constructor check this
            // source's IsCancellationRequested or pass its Token.
            AppCancellationTokenSource = new CancellationTokenSource();
            App.ShowMessage("13. set language provider");
            Language.SetLanguageProviderForModPlusWindow(_parentWindow);
            Languages = Language.GetLanguagesByFiles();
            _langOnStartUp = Language.CurrentLanguageName;
            // Writes the backing field instead of the CurrentLanguage property. The setter would
            // otherwise re-apply language providers, re-read versions and relocalize plugins
            // during construction. FirstOrDefault leaves it null when no language file matches the
            // current name.
            _currentLanguage = Languages.FirstOrDefault(x => x.Name.Equals(Language.CurrentLanguageName));

            App.ShowMessage("14. fill themes and colors");
            FillStyles();

            App.ShowMessage("15. load proxy settings");
            // LoadProxySettings writes the saved password into
            // _parentWindow.Settings.TbProxyPassword, so the window's settings view must already
            // exist when this constructor runs.
            LoadProxySettings();

            App.ShowMessage("18. Read components versions");
            // Synchronization is registered before ReadComponentVersionsAsync starts adding items
            // from a pool thread. Those adds take _versionsLock, the same object handed to WPF
            // here.
            BindingOperations.EnableCollectionSynchronization(Versions, _versionsLock);
            // Fire-and-forget: the constructor continues at once while versions, and the DwgBase
            // installation that precedes them, run in the background.
            ReadComponentVersionsAsync();
            
            App.ShowMessage("20. Check shortcut");
            // Sets the shortcut button caption and _desktopShortcutFile before the window is
            // shown.
            HasShortCut();

            App.ShowMessage("21. Read autodesk products");
            // Fills ProductStorage, AutodeskProducts and the per-product visibilities.
            // LoadSortingData on the next line depends on AutodeskProducts being filled already.
            ReadSupportedProducts();
            LoadSortingData();

            App.ShowMessage("22. functions works");
            // Created empty here. LoadPluginsAndAuthorization fills it from a Task.Run worker,
            // which is why it is registered with _pluginsLock just below.
            Plugins = new ObservableCollection<ModPlusPlugin>();
            BindingOperations.EnableCollectionSynchronization(Plugins, _pluginsLock);

            // Guarded by _lockObject because AddActivePlugin inserts into it from the same worker
            // that loads plugins.
            ActiveCuiPlugins = new ObservableCollection<ActiveCuiPlugin>();
            BindingOperations.EnableCollectionSynchronization(ActiveCuiPlugins, _lockObject);

            // The single menu header. Removing any sub item from it re-evaluates which active
            // plugins to show.
            var modPlusCuiHeader = new CuiHeader("ModPlus", this);
            modPlusCuiHeader.OnSubItemRemoved += (_, _) =>
            {
                ChangeActivePluginsVisibility();
            };
            // CuiMenu is created holding only this header, and the rest of the class reads it as
            // CuiMenu[0].
            CuiMenu = new ObservableCollection<CuiHeader>
            {
                modPlusCuiHeader
            };
            // Hooked after the initial fill, so creating the collection does not trigger a
            // visibility pass.
            CuiMenu.CollectionChanged += CuiMenuOnCollectionChanged;
            RevitSwitchableMenuNames = [];
            // Must run before any menu XML is parsed, because ParseCuiFromXElement and AddGroup
            // fall back to RevitSwitchableMenuNames.First().
            FillSwitchableMenuItems();
            App.ShowMessage("23. close splashScreen");
            // Blocks the constructing thread for one second before the splash screen is closed.
            Thread.Sleep(1000);
            App.SplashScreen.Close();
            App.ShowMessage("24. load functions");
            PlatformUtils.CheckAndRunUpdater();
            // async void, so the constructor does not wait for it. FunctionsLoaded stays false
            // until it finishes, which keeps SaveCuiToRegistry from writing and OnClosing from
            // prompting.
            LoadPluginsAndAuthorization();
            // Created once and stored. Most other commands in this class are expression-bodied and
            // build a new command object on every read.
            CheckProxyCommand = new AsyncCommand(CheckProxy);
            // The change-story collections are created empty and synchronized with _lockObject,
            // because LoadChangeStory fills them inside Task.Run.
            ChangeStory = [];
            BindingOperations.EnableCollectionSynchronization(ChangeStory, _lockObject);
            ChangeStoryComponents = [];
            BindingOperations.EnableCollectionSynchronization(ChangeStoryComponents, _lockObject);
            ChangeStoryYears = [];
            BindingOperations.EnableCollectionSynchronization(ChangeStoryYears, _lockObject);
            Statistic.SendConfiguratorStarting();
        }

        public ObservableCollection<ModPlusPlugin> Plugins { get; set; }
        public ObservableCollection<CuiHeader> CuiMenu { get; set; }
        /// <summary>
        /// Holds four fixed entries added by FillSwitchableMenuItems. Groups use the first entry as
        /// their default.
        /// </summary>
        public ObservableCollection<SwitchableMenuItem> RevitSwitchableMenuNames { get; }

        /// <summary>
        /// Null until a menu product is chosen. SaveCuiToRegistry and BuildStandardCui do nothing
        /// while it has no value.
        /// </summary>
        private ModPlusAPI.Enums.SupportedProduct? _autodeskProductForMenu;
        private Visibility _menuVariantsForAutoCadVisibility;
        private Visibility _addStackedPanelButtonVisibility;

        /// <summary>
        /// Filled by ReadSupportedProducts with AutoCAD, Revit and Renga, in that order, for each
        /// family that has at least one installation.
        /// </summary>
        public ObservableCollection<ModPlusAPI.Enums.SupportedProduct> AutodeskProducts { get; } =
            new ObservableCollection<ModPlusAPI.Enums.SupportedProduct>();

        /// <summary>
        /// Builds a new collection on every read, leaving out Renga, so the menu editor offers only
        /// the other installed products. ImportCuiFromXml also checks imported files against this
        /// list.
        /// </summary>
        public ObservableCollection<ModPlusAPI.Enums.SupportedProduct> AutodeskProductsForMenu =>
            new ObservableCollection<ModPlusAPI.Enums.SupportedProduct>(AutodeskProducts.Where(p =>
                p != ModPlusAPI.Enums.SupportedProduct.Renga));

        /// <summary>
        /// A public field that loading loops poll through IsCancellationRequested and that Task.Run
        /// calls receive as their token.
        /// </summary>
        public CancellationTokenSource AppCancellationTokenSource;

        #region Menu

        /// <summary>
        /// Opens each file as a zip archive and extracts it into directory, or into
        /// ModPlusAPI.Constants.CurrentDirectory when directory is null or empty. With onlyFiles
        /// the ExtractToDirectoryOnlyFiles extension is used instead of ExtractToDirectory; both
        /// get concreteFileNames and true.
        /// </summary>
        private static void InstallMpifNoCatch(IEnumerable<string> files, string directory = null, bool onlyFiles = false, List<string> concreteFileNames = null)
        {
            try
            {
                // The try wraps the whole loop, so the first failing archive stops processing of
                // every archive after it.
                foreach (var file in files)
                {
                    // ZipArchiveMode.Update opens the archive file for reading and writing, so a
                    // read-only or locked file fails here rather than during extraction.
                    using (var archive = ZipFile.Open(file, ZipArchiveMode.Update))
                    {
                        if (onlyFiles)
                            archive.ExtractToDirectoryOnlyFiles(!string.IsNullOrEmpty(directory) ? directory : ModPlusAPI.Constants.CurrentDirectory, true, concreteFileNames);
                        else
                            archive.ExtractToDirectory(!string.IsNullOrEmpty(directory) ? directory : ModPlusAPI.Constants.CurrentDirectory, true, concreteFileNames);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An access failure is not reported to the user. It only raises this flag, which
                // App.CheckNeedToRestart and InstallPlugin look at later.
                App.NeedToReloadWithAdminRights = true;
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Shows a yes/no dialog on the main window with localized button captions. Callers await
        /// the returned task and compare its result with MessageDialogResult.Affirmative.
        /// </summary>
        public Task<MessageDialogResult> QuestionToUserAsync(string title, string message)
        {
            return DialogManager.ShowMessageAsync(
                _parentWindow,
                title,
                message,
                MessageDialogStyle.AffirmativeAndNegative,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetItem("ModPlusAPI", "yes"),
                    NegativeButtonText = Language.GetItem("ModPlusAPI", "no")
                });
        }

        /// <summary>
        /// Returns true when the user declines one of the warnings below, and false when closing
        /// may go ahead. The menu is saved first, before any check.
        /// </summary>
        public bool OnClosing()
        {
            // Runs before the early return, so menu edits are saved even when the window closes
            // for a reload or before plugins have finished loading.
            SaveCuiToRegistry();
            // No warnings while reloading, or while plugins are still loading, because the product
            // connection state may not be settled yet.
            if (IsReloading || !FunctionsLoaded)
                return false;

            // For AutoCAD installations: if none is connected, ask msg6; otherwise, if no
            // adaptation Order value is stored, ask msg7. A "no" to either keeps the window open.
            if (ProductStorage.Autocad.Any())
            {
                if (ProductStorage.Autocad.All(a => !a.IsConnected))
                {
                    if (!MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg6")))
                        return true;
                }
                else if (string.IsNullOrEmpty(RegistryUtils.GetValue(@"Adaptation\AutoCAD", "Order")) &&
                    !MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg7")))
                {
                    // Reached only when at least one AutoCAD is connected, the Order registry
                    // value is empty, and the user answered no.
                    return true;
                }
            }

            // The same two-step check for Revit, using msg8 and msg9 and the Adaptation\Revit
            // Order value.
            if (ProductStorage.Revit.Any())
            {
                if (ProductStorage.Revit.All(r => !r.IsConnected))
                {
                    if (!MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg8")))
                        return true;
                }
                else if (string.IsNullOrEmpty(RegistryUtils.GetValue(@"Adaptation\Revit", "Order")) &&
                         !MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg9")))
                {
                    return true;
                }
            }

            // Renga gets only the not-connected question, because this method reads no adaptation
            // order for it.
            if (ProductStorage.Renga.Any() && ProductStorage.Renga.All(r => !r.IsConnected) && !MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg23")))
                return true;

            // Every applicable check passed or was confirmed, so closing is allowed.
            return false;
        }

        /// <summary>
        /// Skipped while reloading. Otherwise it acts only when the language changed during the
        /// session and the updater executable sits in the current directory.
        /// </summary>
        public void OnClosed()
        {
            if (IsReloading)
                return;
            if (!Language.CurrentLanguageName.Equals(_langOnStartUp) &&
                File.Exists(Path.Combine(ModPlusAPI.Constants.CurrentDirectory, "mpAutoUpdater.exe")))
            {
                // close updater
                var closed = false;
                // Each pass looks up the processes again and kills the first one found. The loop
                // ends only when the lookup returns none.
                while (!closed)
                {
                    var processes = Process.GetProcessesByName("mpAutoUpdater");
                    if (processes.Any())
                    {
                        try
                        {
                            processes[0].Kill();
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                    else
                    {
                        closed = true;
                    }
                }
                // Starts the updater again after every running instance is gone.
                Process.Start(Path.Combine(ModPlusAPI.Constants.CurrentDirectory, "mpAutoUpdater.exe"));
                try
                {
                    // Any exception from removing tray icons is sent to statistics with this
                    // assembly's name and version instead of being shown.
                    Helpers.TrayIconBuster.TrayIconBuster.RemovePhantomIcons();
                }
                catch (Exception ex)
                {
                    var asmName = Assembly.GetExecutingAssembly().GetName();
                    Statistic.SendException(
                        ex,
                        asmName.Name,
                        asmName.Version.ToString(),
                        nameof(OnClosed));
                }
            }
        }

        /// <summary>
        /// Adds four entries in a fixed order. Only the first entry is used as a fallback for
        /// groups whose stored SwitchableMenu value matches none of them.
        /// </summary>
        private void FillSwitchableMenuItems()
        {
            RevitSwitchableMenuNames.Add(new SwitchableMenuItem
            {
                Name = "General",
            });
            RevitSwitchableMenuNames.Add(new SwitchableMenuItem
            {
                Name = "ACM",
            });
            RevitSwitchableMenuNames.Add(new SwitchableMenuItem
            {
                Name = "View",
            });
            RevitSwitchableMenuNames.Add(new SwitchableMenuItem
            {
                Name = "Manage",
            });
            // Display names are set after all items exist. CurrentLanguage calls SetDisplayName
            // again when the language changes.
            foreach (var item in RevitSwitchableMenuNames)
            {
                item.SetDisplayName();
            }
        }

        /// <summary>
        /// Guards Plugins. It is registered with WPF for that collection and taken by
        /// DisplayPluginsCount and by the plugin loaders.
        /// </summary>
        private readonly object _pluginsLock = new object();

        [UsedImplicitly]
        public int DisplayPluginsCount
        {
            get
            {
                lock (_pluginsLock)
                {
                    return Plugins.Count(p => p.IsVisible);
                }
            }
        }

        private bool _functionsLoaded;

        [UsedImplicitly]
        public bool FunctionsLoaded
        {
            get => _functionsLoaded;
            set
            {
                _functionsLoaded = value;
                OnPropertyChanged();
            }
        }

        private Visibility _hasInternetMessage = Visibility.Collapsed;

        [UsedImplicitly]
        public Visibility HasInternetMessage
        {
            get => _hasInternetMessage;
            set
            {
                _hasInternetMessage = value;
                OnPropertyChanged();
            }
        }

        [UsedImplicitly]
        public Visibility FunctionsLoadProgressVisibility
        {
            get => _functionsLoadProgressVisibility;
            set
            {
                _functionsLoadProgressVisibility = value;
                OnPropertyChanged();
            }
        }

        [UsedImplicitly]
        public Visibility ProductVersionsSelectorVisibility
        {
            get => _productVersionsSelectorVisibility;
            set
            {
                if(Equals(value, _productVersionsSelectorVisibility))
                    return;
                _productVersionsSelectorVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read creates a new RelayCommand wrapping InstallAllPlugins. The same pattern is
        /// used by the two commands below.
        /// </summary>
        public ICommand InstallAllPluginsCommand => new RelayCommand(InstallAllPlugins);

        public ICommand EnableAllDisplayPluginsCommand => new RelayCommand(EnableAllDisplayPlugins);

        public ICommand DisableAllDisplayPluginsCommand => new RelayCommand(DisableAllDisplayPlugins);

        #region Sorting

        private ModPlusAPI.Enums.SupportedProduct _supportedProductForSort;
        private Visibility _functionsLoadProgressVisibility;


        private Visibility _productVersionsSelectorVisibility;

        /// <summary>
        /// Picks the product filter at startup. The stored SelectedSupportedProduct is used when it
        /// parses and that product is installed; otherwise the first installed one is taken in the
        /// order AutoCAD, Revit, Renga. For example, with Revit stored but only AutoCAD installed,
        /// the result is AutoCAD.
        /// </summary>
        private void LoadSortingData()
        {
            // Holds the value written by the SupportedProductForSort setter in an earlier session.
            var productSelected = RegistryUtils.GetValue("SelectedSupportedProduct");
            if (Enum.TryParse<ModPlusAPI.Enums.SupportedProduct>(productSelected, out var sp) &&
                AutodeskProducts.Contains(sp))
            {
                SupportedProductForSort = sp;
            }
            else
            {
                // If no product family is installed, none of these branches runs and the property
                // keeps its previous value.
                if (AutodeskProducts.Contains(ModPlusAPI.Enums.SupportedProduct.AutoCAD))
                    SupportedProductForSort = ModPlusAPI.Enums.SupportedProduct.AutoCAD;
                else if (AutodeskProducts.Contains(ModPlusAPI.Enums.SupportedProduct.Revit))
                    SupportedProductForSort = ModPlusAPI.Enums.SupportedProduct.Revit;
                else if (AutodeskProducts.Contains(ModPlusAPI.Enums.SupportedProduct.Renga))
                    SupportedProductForSort = ModPlusAPI.Enums.SupportedProduct.Renga;
            }

            // Re-applies the stored version for the chosen family, falling back to the first
            // version in AutodeskProductVersionsForSort when the stored one is no longer
            // installed.
            if (SupportedProductForSort == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
            {
                var version = RegistryUtils.GetValue("AutocadVersionSelected");
                AutodeskProductVersionForSort = AutodeskProductVersionsForSort.Contains(version)
                    ? version
                    : AutodeskProductVersionsForSort[0];
            }
            else if (SupportedProductForSort == ModPlusAPI.Enums.SupportedProduct.Revit)
            {
                var version = RegistryUtils.GetValue("RevitVersionSelected");
                AutodeskProductVersionForSort = AutodeskProductVersionsForSort.Contains(version)
                    ? version
                    : AutodeskProductVersionsForSort[0];
            }
            else if (SupportedProductForSort == ModPlusAPI.Enums.SupportedProduct.Renga)
            {
                // Renga plugins carry an empty AvailProductExternalVersion, so an empty version
                // string is what FunctionsFilter compares them against.
                AutodeskProductVersionForSort = string.Empty;
            }
        }

        /// <summary>Product for displaying available and active functions</summary>
        [UsedImplicitly]
        public ModPlusAPI.Enums.SupportedProduct SupportedProductForSort
        {
            get => _supportedProductForSort;
            // Setting the product rebuilds AutodeskProductVersionsForSort, selects a version and
            // stores the choice, every time it is set, even when the value is unchanged.
            set
            {
                _supportedProductForSort = value;
                OnPropertyChanged();
                var versionSelected = string.Empty;

                // Clear and fill AutodeskProductVersionsForSort
                AutodeskProductVersionsForSort.Clear();

                // Lists each distinct ExternalVersion of the installed AutoCAD products once. For
                // example, two installations reporting the same external version add a single
                // entry.
                if(value == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
                {
                    foreach(AutocadProduct product in ProductStorage.Autocad)
                    {
                        // The Contains check removes duplicates while keeping the order of
                        // ProductStorage.Autocad.
                        if(!AutodeskProductVersionsForSort.Contains(product.ExternalVersion))
                            AutodeskProductVersionsForSort.Add(product.ExternalVersion);
                    }
                    // read sort version from registry
                    versionSelected = RegistryUtils.GetValue("AutocadVersionSelected");
                    // Shows the version selector because AutoCAD and Revit plugins are filtered
                    // per version.
                    ProductVersionsSelectorVisibility = Visibility.Visible;
                }
                else if(value == ModPlusAPI.Enums.SupportedProduct.Revit)
                {
                    foreach(RevitProduct product in ProductStorage.Revit)
                    {
                        if(!AutodeskProductVersionsForSort.Contains(product.ExternalVersion))
                            AutodeskProductVersionsForSort.Add(product.ExternalVersion);
                    }
                    // read sort version from registry
                    versionSelected = RegistryUtils.GetValue("RevitVersionSelected");
                    ProductVersionsSelectorVisibility = Visibility.Visible;
                }
                else if (value == ModPlusAPI.Enums.SupportedProduct.Renga)
                {
                    // Renga has one pseudo-version, the empty string, which matches the empty
                    // AvailProductExternalVersion of Renga plugins. The selector is hidden because
                    // there is nothing to choose.
                    AutodeskProductVersionsForSort.Add(string.Empty);
                    versionSelected = string.Empty;
                    ProductVersionsSelectorVisibility = Visibility.Collapsed;
                }

                // Keeps the stored version when it is among the listed ones, otherwise takes the
                // first entry. The chosen family therefore needs at least one entry in the list
                // for index 0 to exist.
                AutodeskProductVersionForSort = AutodeskProductVersionsForSort.Contains(versionSelected)
                    ? versionSelected
                    : AutodeskProductVersionsForSort[0];

                // save current selected in registry
                RegistryUtils.DeleteValue("AutodeskProductSelected");
                // Stores the selection under SelectedSupportedProduct, the key LoadSortingData
                // reads at startup. The older AutodeskProductSelected value is deleted just
                // before.
                RegistryUtils.SetValue("SelectedSupportedProduct", value.ToString());
            }
        }

        /// <summary>
        /// Switching the menu product clears the editor and loads that product's stored or
        /// organization-provided menu. Assigning the same value again does nothing.
        /// </summary>
        [UsedImplicitly]
        public ModPlusAPI.Enums.SupportedProduct? AutodeskProductForMenu
        {
            get => _autodeskProductForMenu;
            set
            {
                if (_autodeskProductForMenu == value)
                    return;
                _autodeskProductForMenu = value;

                // The enum name becomes the menu root name, for example "Revit". It is used both
                // to look up the menu and as the registry value written at the end.
                var rootName = value.ToString();

                // Clears without saving, so the previous product's stored menu is not overwritten
                // with an empty one.
                CuiMenu[0].ClearWithoutSaving();
                // Passing true lets GetMenuXElement lock editing when the menu comes from the
                // organization config file, and unlock it otherwise.
                var confCui = GetMenuXElement(rootName, true);
                
                // Not awaited: the menu fills in asynchronously, with short delays between items,
                // while the rest of this setter runs. The continuation only discards the task.
                ParseCuiFromXElement(confCui)
                    .ContinueWith(_ => { });
                // visibility variants for AutoCAD menu
                if (value == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
                {
                    // For an AutoCAD menu the add-stacked-panel button is hidden and the AutoCAD
                    // menu variants are shown. A Revit menu gets the opposite.
                    AddStackedPanelButtonVisibility = Visibility.Collapsed;
                    MenuVariantsForAutoCadVisibility = Visibility.Visible;
                }
                else if (value == ModPlusAPI.Enums.SupportedProduct.Revit)
                {
                    AddStackedPanelButtonVisibility = Visibility.Visible;
                    MenuVariantsForAutoCadVisibility = Visibility.Hidden;
                }

                OnPropertyChanged();
                // ActiveCuiPlugins can be null only before the constructor has created it, so the
                // visibility pass runs only once the list exists.
                if(ActiveCuiPlugins != null)
                    ChangeActivePluginsVisibility();
                // Stores the chosen menu product under the AutodeskProductForMenu registry value.
                RegistryUtils.SetValue("AutodeskProductForMenu", rootName);
            }
        }

        [UsedImplicitly]
        public Visibility MenuVariantsForAutoCadVisibility
        {
            get => _menuVariantsForAutoCadVisibility;
            set
            {
                if (_menuVariantsForAutoCadVisibility == value)
                    return;
                _menuVariantsForAutoCadVisibility = value;
                OnPropertyChanged();
            }
        }

        [UsedImplicitly]
        public Visibility AddStackedPanelButtonVisibility
        {
            get => _addStackedPanelButtonVisibility;
            set
            {
                if (_addStackedPanelButtonVisibility == value)
                    return;
                _addStackedPanelButtonVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary> Добавление функции в список активных </summary>
        private void AddActivePlugin(ModPlusPlugin modPlusPlugin)
        {
            // Only plugins that may go on the ribbon and whose DLL exists on disk become active
            // entries, so catalogue items that are not installed are skipped.
            if (!modPlusPlugin.CanAddToRibbon || !File.Exists(modPlusPlugin.Path))
                return;

            // проверяем наличие в списке, чтобы исключить дублирование функций
            if (ActiveCuiPlugins.Any(f => f.Name == modPlusPlugin.Name))
                return;

            // The insert takes _lockObject, the lock registered for ActiveCuiPlugins, because
            // plugin loading calls this from a worker thread.
            lock (_lockObject)
            {
                // инициализируем и добавляем в список
                var item = new ActiveCuiPlugin
                {
                    Name = modPlusPlugin.Name,
                    LName = modPlusPlugin.LName,
                    CanAddToRibbon = modPlusPlugin.CanAddToRibbon,
                    BigIconUrl = modPlusPlugin.BigIconUri,
                    SmallIconUrl = modPlusPlugin.SmallIconUri,
                    ProductFor = modPlusPlugin.ProductFor,
                    IsVisible = true
                };
                // New entries go to the front and start visible. ChangeActivePluginsVisibility
                // later hides those that do not belong to the current menu product.
                ActiveCuiPlugins.Insert(0, item);
            }
        }

        #endregion

        #region ActiveCuiFunctions

        /// <summary>
        /// Plugins that can be dragged into the menu editor. Drop copies from these entries and
        /// never removes them.
        /// </summary>
        public ObservableCollection<ActiveCuiPlugin> ActiveCuiPlugins { get; }

        /// <summary>
        /// This flag and the three below read and write Variables directly and keep no copy in the
        /// view model.
        /// </summary>
        public bool ChkRibbon
        {
            get => Variables.Ribbon;
            set
            {
                Variables.Ribbon = value;
                OnPropertyChanged();
            }
        }

        public bool ChkFloatMenu
        {
            get => Variables.FloatMenu;
            set
            {
                Variables.FloatMenu = value;
                OnPropertyChanged();
            }
        }

        public bool ChkDrwsOnMnu
        {
            get => Variables.DrawingsInFloatMenu;
            set
            {
                Variables.DrawingsInFloatMenu = value;
                OnPropertyChanged();
            }
        }

        public bool ChkPalette
        {
            get => Variables.Palette;
            set
            {
                Variables.Palette = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Asks for confirmation before clearing. See ClearCuiMenu.
        /// </summary>
        public ICommand ClearCuiMenuCommand => new RelayCommand(ClearCuiMenu);

        /// <summary>
        /// An AsyncCommand over BuildStandardCui, which rebuilds the menu from the standard layout
        /// after confirmation.
        /// </summary>
        public ICommand BuildStandardCuiCommand => new AsyncCommand(BuildStandardCui);

        public ICommand AddGroupCommand => new RelayCommand(AddGroup);

        /// <summary>
        /// Only collapses the groups of the single header in the view. Nothing is saved.
        /// </summary>
        public ICommand CollapseAllGroupsCommand => new RelayCommand(() =>
        {
            foreach (var group in CuiMenu[0].Groups)
            {
                group.IsExpanded = false;
            }
        });

        /// <summary>
        /// Exports the editor's current state, not the stored copy. See ExportCuiToXml.
        /// </summary>
        public ICommand ExportCuiToXmlCommand => new RelayCommand(ExportCuiToXml);

        public ICommand ImportCuiFromXmlCommand => new RelayCommand(ImportCuiFromXml);

        #endregion

        #region cui methods


        /// <summary>
        /// Native shell notification used by DeleteShortCut after it removes the desktop shortcut
        /// file.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Нужно ли отображать неактивные добавленные функции
        /// </summary>
        [UsedImplicitly]
        public bool ShowUnusedActiveFunctions
        {
            // Reads the registry value on every access. A missing or unparsable value counts as
            // false.
            get => bool.TryParse(RegistryUtils.GetValue("ShowUnusedActiveFunctions"), out var v) && v;
            set
            {
                // Stores the flag and immediately recomputes which active plugins are shown.
                RegistryUtils.SetValue("ShowUnusedActiveFunctions", value.ToString());
                ChangeActivePluginsVisibility();
                OnPropertyChanged();
            }
        }

        /// <summary>Добавляем возможность разрешать или запрещать редактирование меню</summary>
        public bool IsEnabledEditCurrentMenu
        {
            // Equal values raise no notification. GetMenuXElement is the only writer apart from
            // binding.
            get => _isEnabledEditCurrentMenu;
            set
            {
                if(_isEnabledEditCurrentMenu == value)
                    return;
                _isEnabledEditCurrentMenu = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Проверяем активные функции, чтобы в случае добавления функции в ленту,
        /// а потом ее удаления - в списке активных функций эта функция бы оставалась неактивной.
        /// </summary>
        public void ChangeActivePluginsVisibility()
        {
            // An active plugin is hidden whenever its ProductFor differs from
            // AutodeskProductForMenu, including when no menu product is chosen. For the matching
            // product it is always shown, unless ShowUnusedActiveFunctions is on; then it is shown
            // only while it is absent from the menu.
            foreach (var activeFunction in ActiveCuiPlugins)
            {
                // Example: with a Revit menu, the option on and plugin X already in a group, X is
                // hidden; removing X from the menu and calling this again shows it.
                if (AutodeskProductForMenu == activeFunction.ProductFor)
                {
                    if (ShowUnusedActiveFunctions)
                        activeFunction.IsVisible = !HasPluginInMenu(activeFunction.Name);
                    else
                        activeFunction.IsVisible = true;
                }
                else
                    activeFunction.IsVisible = false;
            }
        }

        /// <summary>
        /// Проверка наличия элемента в меню
        /// </summary>
        /// <param name="pluginName"></param>
        /// <returns></returns>
        private bool HasPluginInMenu(string pluginName)
        {
            // Searches CuiMenu[0] two levels deep: group items, functions inside stacked panels,
            // and the sub-functions of both. Names are compared with ordinal, case-sensitive
            // equality.
            foreach (var group in CuiMenu[0].Groups)
            {
                foreach (var item in group.Items)
                {
                    // Items of any other type match neither case and are skipped.
                    switch (item)
                    {
                        case CuiStackedPanel:
                            var sp = (CuiStackedPanel)item;
                            foreach (var spc in sp.Functions)
                            {
                                if (spc.Name == pluginName)
                                    return true;
                                foreach (var scsp in spc.SubFunctions)
                                {
                                    if (scsp.Name == pluginName)
                                        return true;
                                }
                            }
                            break;
                        case CuiPlugin:
                            var cuiPlugin = (CuiPlugin)item;
                            if (cuiPlugin.Name == pluginName)
                                return true;
                            foreach (var cp in cuiPlugin.SubFunctions)
                            {
                                if (cp.Name == pluginName)
                                    return true;
                            }
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>Получаем локаль наименование функции для отображения в меню</summary>
        private string GetFunctionLName(string fName)
        {
            // Returns the LName of the first plugin with exactly this name. Plugins gets new
            // entries at the front, so the most recently added entry wins when a name appears once
            // per product version.
            foreach (var modPlusPlugin in Plugins)
            {
                if (modPlusPlugin.Name.Equals(fName))
                    return modPlusPlugin.LName;
            }
            // Falls back to the raw name so that menu items for unknown plugins still show some
            // text.
            return fName;
        }

        private string GetIconForFunctionToCui(string functionName, string iconName)
        {
            // iconName must be exactly "BigIconUrl" or "SmallIconUrl". Any other value, or no
            // plugin with that name, yields an empty string, and so does any exception while
            // scanning.
            try
            {
                foreach (var modPlusPlugin in Plugins)
                {
                    if (modPlusPlugin.Name.Equals(functionName))
                    {
                        // If the name matches but iconName is neither string, the loop goes on to
                        // later plugins and ends with an empty string.
                        if (iconName.Equals("BigIconUrl"))
                            return modPlusPlugin.BigIconUri;
                        if (iconName.Equals("SmallIconUrl"))
                            return modPlusPlugin.SmallIconUri;
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>Проверяем наличие данной функции в списке имеющихся функций</summary>
        private bool HasFunctionInFunctionsList(string functionName)
        {
            // True only when a plugin with this name exists and its Path points to an existing
            // file, so entries for plugins that are not installed are dropped from parsed menus.
            try
            {
                foreach (var modPlusPlugin in Plugins)
                {
                    // File.Exists returns false for a null or empty path, so catalogue entries
                    // that were never installed fail this test without throwing.
                    if (modPlusPlugin.Name.Equals(functionName) && File.Exists(modPlusPlugin.Path))
                        return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// async void because it is bound through RelayCommand. The confirmation dialog is awaited
        /// before the result is read.
        /// </summary>
        private async void ClearCuiMenu()
        {
            var quest = QuestionToUserAsync(Language.GetItem(App.LangItem, "cui13"), string.Empty);
            await quest;
            if (quest.Result == MessageDialogResult.Affirmative)
            {
                // The short delay before clearing follows the same pattern used after the
                // confirmation in BuildMenuForCurrentSupportedProduct.
                await Task.Delay(100);
                CuiMenu[0].ClearWithoutSaving();
                ChangeActivePluginsVisibility();
                // saveIfEmpty is needed because SaveCuiToRegistry normally skips a menu with no
                // groups. Without it, the cleared state would never reach the stored menu.
                SaveCuiToRegistry(saveIfEmpty: true);
            }
        }

        /// <summary>
        /// Does nothing while no menu product is chosen. Otherwise it rebuilds that product's menu
        /// after asking the user.
        /// </summary>
        private async Task BuildStandardCui()
        {
            if (AutodeskProductForMenu.HasValue)
                await BuildMenuForCurrentSupportedProduct(AutodeskProductForMenu.Value, ask: true);
        }

        /// <summary>
        /// Replaces the current menu with the standard layout, downloaded when the connection check
        /// passes and read from a local XML file beside the assembly otherwise. ask controls
        /// whether the user confirms first. InstallPlugin and InstallAllPlugins pass false.
        /// </summary>
        private async Task BuildMenuForCurrentSupportedProduct(
            ModPlusAPI.Enums.SupportedProduct supportedProduct, bool ask)
        {
            // With ask false, isOk stays true and no dialog is shown.
            var isOk = true;
            if (ask)
            {
                var quest = QuestionToUserAsync(Language.GetItem(App.LangItem, "cui12"), string.Empty);
                await quest;
                // Без этого таска окно сообщения открывает повторно
                await Task.Delay(100);
                if (quest.Result != MessageDialogResult.Affirmative)
                    isOk = false;
            }

            if (!isOk)
                return;

            // Chooses between the download path and the local-file path.
            if (await App.HasAllConnections(1))
            {
                // Есть соединение с сайтом
                try
                {
                    var xmlUrl = string.Empty;

                    // Only the AutoCAD and Revit values have a download address. For any other
                    // product xmlUrl stays empty and the method returns below.
                    if (supportedProduct == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
                        xmlUrl = "https://www.vendor.example/Downloads/StandardCUI.xml";
                    if (supportedProduct == ModPlusAPI.Enums.SupportedProduct.Revit)
                        xmlUrl = "https://www.vendor.example/Downloads/StandardCUIRevit2.xml";

                    // A return inside the try still runs the finally save, but it skips the
                    // visibility refresh at the end of the method.
                    if (string.IsNullOrEmpty(xmlUrl))
                        return;
                    var content = string.Empty;
                    using (var client = Connection.GetWebClient())
                    {
                        // Downloads synchronously through the WebClient returned by
                        // Connection.GetWebClient, blocking the current thread until the text
                        // arrives.
                        content = client.DownloadString(xmlUrl);
                    }

                    // Parsed before the editor is cleared, so invalid XML leaves the current menu
                    // untouched and goes to the catch.
                    var xCui = XElement.Parse(content);

                    // Clears without saving. The save happens once ParseCuiFromXElement has filled
                    // the menu.
                    CuiMenu[0].ClearWithoutSaving();
                    // добавляем новую структуру кнопок по спецификации
                    await ParseCuiFromXElement(xCui);
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
                finally
                {
                    // Runs on success and on failure. After a failure it saves whatever is in the
                    // editor, which SaveCuiToRegistry skips when the menu has no groups.
                    SaveCuiToRegistry();
                }
            }
            else
            {
                // Нет соединения с сайтом
                try
                {
                    // Reads a file named after the product next to the executing assembly, for
                    // example "Revit standard menu.xml" for the Revit value.
                    var xCui = XElement.Load(Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, $"{supportedProduct} standard menu.xml"));
                    CuiMenu[0].ClearWithoutSaving();
                    // добавляем новую структуру кнопок по спецификации
                    await ParseCuiFromXElement(xCui);
                }
                catch (Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
                finally
                {
                    SaveCuiToRegistry();
                }
            }

            // Re-evaluates active-plugin visibility against the rebuilt menu.
            ChangeActivePluginsVisibility();
        }

        #region Export / Import

        /// <summary>Сохранение в реестр</summary>
        /// <param name="saveIfEmpty">Сохранять ли, если в списке нет групп. По умолчанию - нет</param>
        public void SaveCuiToRegistry(bool saveIfEmpty = false)
        {
            // No saving before plugins are loaded, because the catalogue is not complete until
            // then.
            if(!FunctionsLoaded)
                return;
            // Without a chosen menu product there is no root name to save under.
            if(!AutodeskProductForMenu.HasValue)
                return;

            // An organization-supplied menu is never written back; only the per-plugin menu
            // warnings are refreshed.
            if(!IsEnabledEditCurrentMenu) {
                ChangeWarningAboutMenuVisibility();
                return;
            }

            // The root element name and the storage key, for example "AutoCAD".
            var rootName = AutodeskProductForMenu.ToString();

            try
            {
                // Saves when the header has at least one group and reports IsValidForSave, or
                // unconditionally when saveIfEmpty is set, for example after an explicit clear.
                if ((CuiMenu[0].Groups.Any() && CuiMenu[0].IsValidForSave()) || saveIfEmpty)
                    Adaptation.SaveCuiFromXElement(rootName, ParseCuiToXElement());

                // Runs after the save because ChangeWarningAboutMenuVisibility reads the stored
                // menus, not the editor.
                ChangeWarningAboutMenuVisibility();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Marks every non-Renga plugin whose name appears in neither the stored Revit menu nor the
        /// stored AutoCAD menu. The check is by name only, so it does not look at the plugin's own
        /// product.
        /// </summary>
        private void ChangeWarningAboutMenuVisibility()
        {
            // Can be called before the constructor has created Plugins; in that case there is
            // nothing to mark.
            if (Plugins == null) return;
            
            // ToList runs the lazy iterator once, instead of re-reading both stored menus for
            // every plugin's Contains call.
            var pluginsInMenu = GetPluginNamesFromMenu().ToList();
            foreach (var modPlusPlugin in Plugins.Where(p=>p.ProductFor != ModPlusAPI.Enums.SupportedProduct.Renga))
            {
                modPlusPlugin.IsVisibleWarningAboutMenu = !pluginsInMenu.Contains(modPlusPlugin.Name);
            }
        }

        /// <summary>Парсинг элемента ленты</summary>
        /// <param name="confCuiXel">XML-элемент ленты из настроек конфигуратора</param>
        private async Task ParseCuiFromXElement(XElement confCuiXel)
        {
            // Builds groups into CuiMenu[0] from the root's Group children. Only installed plugins
            // are kept, groups left empty are deleted, and the whole result is saved once at the
            // end.
            try
            {
                // Turned off while items are added one by one, and turned back on in the finally,
                // even when parsing throws.
                CuiMenu[0].SaveOnInteraction = false;

                // группа
                foreach (var groupXel in confCuiXel.Elements("Group"))
                {
                    // Group names go through Language.TryGetCuiLocalGroupName; a missing GroupName
                    // attribute passes null. The switchable-menu selector is shown only when the
                    // root element is named Revit.
                    var cuiGroup = new CuiGroup(Language.TryGetCuiLocalGroupName(groupXel.Attribute("GroupName")?.Value), this, CuiMenu[0])
                    {
                        IsVisibleSwitchableMenuSelection = confCuiXel.Name == "Revit"
                    };

                    // A missing or unknown SwitchableMenu value falls back to the first switchable
                    // item.
                    var switchableMenu = groupXel.Attribute("SwitchableMenu")?.Value ?? string.Empty;
                    cuiGroup.SwitchableMenuItem = RevitSwitchableMenuNames.FirstOrDefault(i => i.Name == switchableMenu)
                                                  ?? RevitSwitchableMenuNames.First();
                    
                    // Removing anything from this group later re-evaluates which active plugins
                    // are shown.
                    cuiGroup.OnSubItemRemoved += (_, _) =>
                    {
                        ChangeActivePluginsVisibility();
                    };
                    // The group is added before its items, so it appears in the view and fills as
                    // parsing goes on.
                    CuiMenu[0].AddGroup(cuiGroup);

                    foreach (var item in groupXel.Elements())
                    {
                        switch (item.Name.ToString())
                        {
                            // A stacked panel keeps at most three installed functions. Functions
                            // that are not installed are skipped without counting; for example,
                            // with five children of which the second is missing, the first, third
                            // and fourth are kept.
                            case "StackedPanel":
                                // Добавляем стопку кнопок
                                var stPanel = new CuiStackedPanel(this, cuiGroup);
                                stPanel.OnSubItemRemoved += (_, _) =>
                                {
                                    ChangeActivePluginsVisibility();
                                };
                                // Counts only the functions actually added. Together with the
                                // limit of three it mirrors the panel capacity that DragOver and
                                // Drop enforce.
                                var panelButtonsCount = 0;
                                foreach (var spButton in item.Elements("Function"))
                                {
                                    if(panelButtonsCount == 3)
                                        break;
                                    var spFName = spButton.Attribute("Name")?.Value;
                                    // An empty or missing Name fails HasFunctionInFunctionsList,
                                    // so such entries are dropped.
                                    if (HasFunctionInFunctionsList(spFName))
                                    {
                                        panelButtonsCount++;
                                        // Имя, локаль-имя, группа, функции для расположения, родительской класс
                                        var spPlugin = new CuiPlugin(
                                            spFName,
                                            GetFunctionLName(spFName),
                                            stPanel,
                                            this,
                                            false)
                                        {
                                            WH = 16,
                                            BigIconUrl = GetIconForFunctionToCui(spFName, "BigIconUrl"),
                                            SmallIconUrl = GetIconForFunctionToCui(spFName, "SmallIconUrl")
                                        };
                                        // Panel buttons are always built at 16 with the small
                                        // icon, whatever size the XML gave.
                                        spPlugin.Icon = spPlugin.SmallIconUrl;
                                        spPlugin.OnSubItemRemoved += (_, _) =>
                                        {
                                            ChangeActivePluginsVisibility();
                                        };
                                        stPanel.Functions.Add(spPlugin);
                                    }
                                }

                                // Если стопка содержит хоть 1 кнопку, то добавляем её в группу
                                if (stPanel.Functions.Any())
                                    cuiGroup.Items.Add(stPanel);
                                // The short delay yields after each panel so that, when called
                                // from the UI thread, pending UI work can run and the menu appears
                                // progressively.
                                await Task.Delay(5);
                                break;
                            // A plain function entry, possibly with SubFunction children.
                            case "Function":
                                var fName = item.Attribute("Name")?.Value;
                                var allow = true;
                                // Computed before the installation check because it also decides
                                // the icon and the forced size below.
                                var hasSubItems = item.Elements("SubFunction").Any();
                                // The last CuiPlugin constructor argument is false for any Revit
                                // root and for functions that already have SubFunction children,
                                // and true otherwise.
                                if (confCuiXel.Name == "Revit")
                                {
                                    // В ревите заведомо нет функций с подсубкомандами
                                    allow = false;
                                }
                                else
                                {
                                    if (hasSubItems)
                                        allow = false;
                                }
                                
                                // Uninstalled functions are skipped together with all their
                                // sub-functions.
                                if (HasFunctionInFunctionsList(fName))
                                {
                                    // WH comes from the WH attribute; a missing or non-integer
                                    // value becomes 32. Both icon URLs are copied from the
                                    // matching catalogue plugin.
                                    var cuiPlugin = new CuiPlugin(
                                        fName,
                                        GetFunctionLName(fName),
                                        cuiGroup,
                                        this,
                                        allow)
                                    {
                                        WH = int.TryParse(item.Attribute("WH")?.Value,
                                            out var wh)
                                            ? wh
                                            : 32,
                                        BigIconUrl = GetIconForFunctionToCui(fName,
                                            "BigIconUrl"),
                                        SmallIconUrl = GetIconForFunctionToCui(fName,
                                            "SmallIconUrl")
                                    };
                                    // A function with sub-functions always uses the big icon at
                                    // size 32, whatever its WH attribute says.
                                    if (hasSubItems)
                                    {
                                        cuiPlugin.Icon = cuiPlugin.BigIconUrl;
                                        cuiPlugin.WH = 32;
                                        foreach (var subItem in item.Elements("SubFunction"))
                                        {
                                            var sFName = subItem.Attribute("Name")?.Value;
                                            var subPlugin = new CuiSubPlugin(sFName, GetFunctionLName(sFName),
                                                cuiPlugin)
                                            {
                                                BigIconUrl = GetIconForFunctionToCui(sFName, "BigIconUrl"),
                                                SmallIconUrl =
                                                    GetIconForFunctionToCui(sFName, "SmallIconUrl")
                                            };
                                            // Each sub-plugin object is built first but attached
                                            // only when that sub-function is installed.
                                            if (HasFunctionInFunctionsList(sFName))
                                            {
                                                cuiPlugin.SubFunctions.Add(subPlugin);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without sub-functions the icon follows the size: 16
                                        // picks the small icon and any other value the big one.
                                        cuiPlugin.Icon = cuiPlugin.WH == 16
                                            ? cuiPlugin.SmallIconUrl
                                            : cuiPlugin.BigIconUrl;
                                    }

                                    cuiPlugin.OnSubItemRemoved += (_, _) =>
                                    {
                                        ChangeActivePluginsVisibility();
                                    };
                                    // Added to the group only after its sub-functions and event
                                    // handler are in place.
                                    cuiGroup.Items.Add(cuiPlugin);
                                    await Task.Delay(5);
                                }

                                break;
                        }
                    }

                    // Если группа пуста - удаляем её
                    if (!cuiGroup.Items.Any())
                        CuiMenu[0].DeleteGroup(cuiGroup);

                    // Groups whose items were all filtered out have been deleted just above,
                    // before this delay.
                    await Task.Delay(5);
                }

                // A single save after the whole menu is built; it is skipped if parsing threw
                // first.
                SaveCuiToRegistry();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // Restored in every case, so later user edits go through the header's normal save
                // behaviour.
                CuiMenu[0].SaveOnInteraction = true;
            }
        }

        /// <summary>Парсинг Cui в XElement для сохранения меню</summary>
        private XElement ParseCuiToXElement()
        {
            // The root element is named after the menu product, for example <Revit>. This is the
            // name ParseCuiFromXElement and ImportCuiFromXml check on the way back in.
            var root = new XElement(AutodeskProductForMenu.ToString());
            foreach (var cuiGroup in CuiMenu[0].Groups)
            {
                var group = new XElement("Group");
                group.SetAttributeValue("GroupName", cuiGroup.GroupName);
                // Written for every group, whatever the product. Groups created by parsing or by
                // AddGroup always have a SwitchableMenuItem.
                group.SetAttributeValue("SwitchableMenu", cuiGroup.SwitchableMenuItem.Name);
                foreach (var groupItem in cuiGroup.Items)
                {
                    // stacked panel
                    if (groupItem is CuiStackedPanel cuiStackedPanel)
                    {
                        var stackedPanel = new XElement("StackedPanel");
                        foreach (var cuiPlugin in cuiStackedPanel.Functions)
                        {
                            var function = new XElement("Function");
                            function.SetAttributeValue("Name", cuiPlugin.Name);
                            function.SetAttributeValue("WH", cuiPlugin.WH);
                            stackedPanel.Add(function);
                        }

                        // Empty stacked panels are left out of the saved XML.
                        if(stackedPanel.HasElements)
                            group.Add(stackedPanel);
                    }
                    // function
                    if (groupItem is CuiPlugin cuiPlugin1)
                    {
                        // Plain functions keep their WH, so ParseCuiFromXElement can restore the
                        // 16 or 32 size.
                        var function = new XElement("Function");
                        function.SetAttributeValue("Name", cuiPlugin1.Name);
                        function.SetAttributeValue("WH", cuiPlugin1.WH);
                        // SubFunction children carry only the Name. Their icons are looked up
                        // again from the catalogue when parsed.
                        if (cuiPlugin1.SubFunctions.Count > 0)
                        {
                            foreach (var cuiSubPlugin in cuiPlugin1.SubFunctions)
                            {
                                var subFunction = new XElement("SubFunction");
                                subFunction.SetAttributeValue("Name", cuiSubPlugin.Name);
                                function.Add(subFunction);
                            }
                        }
                        group.Add(function);
                    }
                }

                // Groups with no items are left out, matching ParseCuiFromXElement, which drops
                // empty groups as well.
                if(group.HasElements)
                    root.Add(group);
            }
            // Used for both the registry save and ExportCuiToXml, so exported files have the same
            // format as the stored menu.
            return root;
        }

        /// <summary>Добавление новой группы для пункта CUI</summary>
        private async void AddGroup()
        {
            // Asks for a group name with localized accept and cancel captions. The returned task
            // gives null or an empty string when nothing was entered.
            var result = DialogManager.ShowInputAsync(
                _parentWindow,
                Language.GetItem(App.LangItem, "cui4"),
                string.Empty,
                new MetroDialogSettings
                {
                    AffirmativeButtonText = Language.GetItem("ModPlusAPI", "accept"),
                    NegativeButtonText = Language.GetItem("ModPlusAPI", "cancel")
                });
            await result;
            // An empty result, including cancel, adds nothing.
            if (!string.IsNullOrEmpty(result.Result))
            {
                // New groups default to the first switchable item. The selector is shown only when
                // editing a Revit menu.
                var cuiGroup = new CuiGroup(result.Result, this, CuiMenu[0])
                {
                    IsVisibleSwitchableMenuSelection = AutodeskProductForMenu == ModPlusAPI.Enums.SupportedProduct.Revit,
                    SwitchableMenuItem = RevitSwitchableMenuNames.First()
                };
                CuiMenu[0].AddGroup(cuiGroup);
            }
        }

        /// <summary>
        /// Called by GongSolutions drag-drop while dragging over the menu tree. It sets the adorner
        /// and the effect for each allowed combination of dragged item and target; combinations not
        /// listed here get no effect assigned.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            var sourceData = dropInfo.Data;
            var targetData = dropInfo.TargetItem;
            // The default drag adorner is turned off at the start of each call and turned back on
            // only in the plain-function and sub-function branches below.
            _parentWindow.Customize.TvCuiMainMenu.SetValue(
                GongSolutions.Wpf.DragDrop.DragDrop.UseDefaultDragAdornerProperty, false);

            // Groups can only be reordered among groups.
            if (sourceData is CuiGroup && targetData is CuiGroup)
            {
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }

            // Перетаскивание обычной функции
            if (sourceData is CuiPlugin sourcePlugin)
            {
                // Если перетаскиваемая функция содержит сабкоманды
                if (sourcePlugin.SubFunctions.Any())
                {
                    // A function with sub-functions may drop into the centre of a group
                    // (highlight) or next to another function (insert). It is never offered to
                    // stacked panels or sub-function lists.
                    if (targetData is CuiGroup && dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = DragDropEffects.Move;
                    }

                    if (targetData is CuiPlugin)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = DragDropEffects.Move;
                    }
                }
                else
                {
                    // Dragging a plain function uses the library's default drag adorner.
                    _parentWindow.Customize.TvCuiMainMenu.SetValue(
                        GongSolutions.Wpf.DragDrop.DragDrop.UseDefaultDragAdornerProperty,
                        true); // для перетаскиваемого элемента NoDrop

                    // Over the centre of a function the drop is offered only when that function
                    // belongs to a group, where it will become a sub-function. Near the edges it
                    // inserts beside it.
                    if (targetData is CuiPlugin target)
                    {
                        if (dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                        {
                            if (target.Owner is CuiGroup) // Если цель вставки - группа функций
                            {
                                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                                dropInfo.Effects = DragDropEffects.Move;
                            }
                        }
                        else
                        {
                            dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                            dropInfo.Effects = DragDropEffects.Move;
                        }
                    }

                    // Dropping on a sub-function turns the function into a sub-function at that
                    // position.
                    if (targetData is CuiSubPlugin)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = DragDropEffects.Move;
                    }

                    // Only the centre of a group accepts the function. Edge positions over a group
                    // offer nothing here.
                    if (targetData is CuiGroup 
                        && dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = DragDropEffects.Move;
                    }

                    // Three is the stacked panel capacity, also enforced by ParseCuiFromXElement.
                    // A full panel offers no drop.
                    if (targetData is CuiStackedPanel panel && panel.Functions.Count < 3)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = DragDropEffects.Move;
                    }
                }
            }

            // Перетаскивание подфункции
            if (sourceData is CuiSubPlugin sourceSubPlugin)
            {
                // Sub-functions, like plain functions, show the default drag adorner.
                _parentWindow.Customize.TvCuiMainMenu.SetValue(
                    GongSolutions.Wpf.DragDrop.DragDrop.UseDefaultDragAdornerProperty,
                    true); // для перетаскиваемого элемента NoDrop

                if (targetData is CuiGroup)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Move;
                }

                if (targetData is CuiPlugin target)
                {
                    if (dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                    {
                        // Dropping a sub-function into the centre of its own parent is not
                        // offered, since it is already there.
                        if (!ReferenceEquals(sourceSubPlugin.OwnerCuiPlugin, target))
                        {
                            dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                            dropInfo.Effects = DragDropEffects.Move;
                        }
                    }
                    else
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = DragDropEffects.Move;
                    }
                }

                if (targetData is CuiSubPlugin)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }

            // Перетаскивание стопки
            if (sourceData is CuiStackedPanel)
            {
                // A stacked panel may move into a group, next to a function that is not itself
                // inside a panel, or next to another panel.
                if (targetData is CuiGroup)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Move;
                }

                // A function inside a panel is excluded, because panels do not nest.
                if (targetData is CuiPlugin cp && cp.Owner is not CuiStackedPanel)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }

                if (targetData is CuiStackedPanel)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                }
            }

            // Active-list entries use Copy, because Drop creates new menu items and leaves the
            // active list unchanged.
            if (sourceData is ActiveCuiPlugin)
            {
                if (targetData is CuiPlugin cp)
                {
                    // Inserting next to a function inside a stacked panel is offered only while
                    // that panel has fewer than three functions.
                    if (cp.Owner is CuiStackedPanel panel && panel.Functions.Count < 3)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = DragDropEffects.Copy;
                    }

                    // For a function in a group, the centre makes the new item its sub-function
                    // and the edges insert beside it.
                    if (dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter) && cp.Owner is CuiGroup)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                        dropInfo.Effects = DragDropEffects.Copy;
                    }
                    else if (cp.Owner is CuiGroup)
                    {
                        dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                        dropInfo.Effects = DragDropEffects.Copy;
                    }
                }

                if (targetData is CuiSubPlugin)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Copy;
                }

                if (targetData is CuiGroup)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Copy;
                }

                // A stacked panel accepts a copy only while it has room, the same limit of three.
                if (targetData is CuiStackedPanel panel1 && panel1.Functions.Count < 3)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Carries out the move or copy that DragOver offered, according to the types of the
        /// dragged item and the target. Any exception is shown in ExceptionBox and the menu stays
        /// as far as it got.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                var sourceData = dropInfo.Data;
                var targetData = dropInfo.TargetItem;

                // Each case changes the owning collections directly and updates the item's Owner
                // or OwnerGroup, so later drags and ParseCuiToXElement see the new structure.
                switch (sourceData)
                {
                    // Группа
                    case CuiGroup sourceGroup
                        when targetData is CuiGroup targetGroup:
                    {
                        // Group reorder: ObservableCollection-style Move from the source index to
                        // the target index on the header, so the dragged group takes the target's
                        // place.
                        var cm = targetGroup.OwnerCuiHeader.Groups;
                        var sourceIndex = cm.IndexOf(sourceGroup);
                        var targetIndex = cm.IndexOf(targetGroup);
                        targetGroup.OwnerCuiHeader.Move(sourceIndex, targetIndex);
                        break;
                    }
                    // обычная функция
                    case CuiPlugin sourcePlugin:
                    {
                        // A function with sub-functions is moved as the same object, since its
                        // sub-functions must stay attached.
                        if (sourcePlugin.SubFunctions.Any())
                        {
                            if (targetData is CuiPlugin target)
                            {
                                // Within the same group it is a reorder. Example: for items
                                // [A,B,C], dropping C after A gives target index 0 with
                                // AfterTargetItem, so Move(2,1) yields [A,C,B]; otherwise
                                // Move(source,target) puts it at the target's position.
                                if (ReferenceEquals(sourcePlugin.Owner, target.Owner))
                                {
                                    var itemsCollection = ((CuiGroup)target.Owner).Items;
                                    var sourceIndex = itemsCollection.IndexOf(sourcePlugin);
                                    var targetIndex = itemsCollection.IndexOf(target);
                                    if (targetIndex == 0 && dropInfo.InsertPosition ==
                                        GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                        itemsCollection.Move(sourceIndex, targetIndex + 1);
                                    else
                                        itemsCollection.Move(sourceIndex, targetIndex);
                                }
                                else
                                {
                                    // The target index is read before the source is removed. The
                                    // source lives in another group, so removing it does not shift
                                    // this index.
                                    var itemsCollection = ((CuiGroup)target.Owner).Items;
                                    var indexTargetItem = itemsCollection.IndexOf(target);
                                    ((CuiGroup)sourcePlugin.Owner).Items.Remove(sourcePlugin);
                                    sourcePlugin.Owner = target.Owner;
                                    // Insertion rule used throughout Drop. If the target is the
                                    // last item and not the only one, append. If the target is the
                                    // only item and the drop is after it, append. Otherwise insert
                                    // before it. Example: target B in [A,B,C] gives [A,S,B,C];
                                    // target C gives [A,B,C,S].
                                    if (indexTargetItem == itemsCollection.Count - 1 &&
                                        indexTargetItem != 0)
                                        itemsCollection.Add(sourcePlugin);
                                    else if (indexTargetItem == 0 && itemsCollection.Count == 1 &&
                                             dropInfo.InsertPosition ==
                                             GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                        itemsCollection.Add(sourcePlugin);
                                    else
                                        itemsCollection.Insert(indexTargetItem, sourcePlugin);
                                }
                            }

                            // Dropped on a group, the function moves to the end of that group's
                            // items.
                            if (targetData is CuiGroup groupData)
                            {
                                ((CuiGroup)sourcePlugin.Owner).Items.Remove(sourcePlugin);
                                sourcePlugin.Owner = groupData;
                                groupData.Items.Add(sourcePlugin);
                            }
                        }
                        else
                        {
                            // A plain function dropped on a sub-function is rebuilt as a
                            // CuiSubPlugin under that sub-function's parent, keeping name and
                            // icons, and the original is removed from its group or panel.
                            if (targetData is CuiSubPlugin target)
                            {
                                var collection = target.OwnerCuiPlugin.SubFunctions;
                                var index = collection.IndexOf(target);
                                // Built before removal so the name and icons are taken from the
                                // original function.
                                var spl = new CuiSubPlugin(sourcePlugin.Name, sourcePlugin.LName, target.OwnerCuiPlugin)
                                {
                                    BigIconUrl = sourcePlugin.BigIconUrl,
                                    SmallIconUrl = sourcePlugin.SmallIconUrl
                                };
                                (sourcePlugin.Owner as CuiGroup)?.Items.Remove(sourcePlugin);
                                (sourcePlugin.Owner as CuiStackedPanel)?.Functions.Remove(sourcePlugin);
                                // Same positioning rule as for group items, applied to the
                                // sub-function list.
                                if (index == collection.Count - 1 && index != 0)
                                    collection.Add(spl);
                                else if (index == 0 && collection.Count == 1 && dropInfo.InsertPosition ==
                                         GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                    collection.Add(spl);
                                else
                                    collection.Insert(index, spl);
                            }

                            // Into a panel with room, a new 16-sized plugin with the small icon is
                            // created and the original removed. A re-drop onto its own panel
                            // therefore moves it to the end. A full panel rejects the drop even
                            // then, because the count is checked first.
                            if (targetData is CuiStackedPanel swsssp && swsssp.Functions.Count < 3)
                            {
                                var plugin = new CuiPlugin(
                                    sourcePlugin.Name,
                                    sourcePlugin.LName,
                                    swsssp,
                                    this,
                                    false)
                                {
                                    BigIconUrl = sourcePlugin.BigIconUrl,
                                    SmallIconUrl = sourcePlugin.SmallIconUrl,
                                    Icon = sourcePlugin.SmallIconUrl,
                                    WH = 16
                                };
                                (sourcePlugin.Owner as CuiGroup)?.Items.Remove(sourcePlugin);
                                (sourcePlugin.Owner as CuiStackedPanel)?.Functions.Remove(sourcePlugin);
                                swsssp.Functions.Add(plugin);
                            }

                            // Moving into a different group keeps the same object and appends it.
                            // Dropping on the group it is already in changes nothing.
                            if (targetData is CuiGroup cuiGroup && 
                                !ReferenceEquals(sourcePlugin.Owner, cuiGroup))
                            {
                                (sourcePlugin.Owner as CuiGroup)?.Items.Remove(sourcePlugin);
                                (sourcePlugin.Owner as CuiStackedPanel)?.Functions.Remove(sourcePlugin);
                                sourcePlugin.Owner = cuiGroup;
                                cuiGroup.Items.Add(sourcePlugin);
                            }

                            // Dropped on another function: a reorder when both share an owner,
                            // otherwise a move into the target's group or panel.
                            if (targetData is CuiPlugin target2)
                            {
                                // Same owner: a plain Move to the target's index, in either the
                                // group's items or the panel's functions.
                                if (ReferenceEquals(sourcePlugin.Owner, target2.Owner))
                                {
                                    if (sourcePlugin.Owner is CuiGroup cg)
                                    {
                                        var indexSourceItem = cg.Items.IndexOf(sourcePlugin);
                                        var indexTargetItem = cg.Items.IndexOf(target2);
                                        cg.Items.Move(indexSourceItem, indexTargetItem);
                                    }
                                    else if (sourcePlugin.Owner is CuiStackedPanel sp1)
                                    {
                                        var indexSourceItem = sp1.Functions.IndexOf(sourcePlugin);
                                        var indexTargetItem = sp1.Functions.IndexOf(target2);
                                        sp1.Functions.Move(indexSourceItem, indexTargetItem);
                                    }
                                }
                                else
                                {
                                    // Into another group, the object keeps its current WH and
                                    // icon, unlike the panel-target branch above, which rebuilds
                                    // it at 16.
                                    if (target2.Owner is CuiGroup groupTargetParent)
                                    {
                                        var indexTargetItem = groupTargetParent.Items.IndexOf(target2);
                                        var collection = groupTargetParent.Items;
                                        (sourcePlugin.Owner as CuiGroup)?.Items.Remove(sourcePlugin);
                                        (sourcePlugin.Owner as CuiStackedPanel)?.Functions.Remove(sourcePlugin);
                                        sourcePlugin.Owner = groupTargetParent;
                                        if (indexTargetItem == collection.Count - 1 && indexTargetItem != 0)
                                            collection.Add(sourcePlugin);
                                        else if (indexTargetItem == 0 && collection.Count == 1 &&
                                                 dropInfo.InsertPosition ==
                                                 GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                            collection.Add(sourcePlugin);
                                        else
                                            collection.Insert(indexTargetItem, sourcePlugin);
                                    }

                                    // Into another panel only while it has fewer than three
                                    // functions; otherwise the drop does nothing.
                                    if (target2.Owner is CuiStackedPanel panelTarget)
                                    {
                                        // The count is taken before the source is removed, so a
                                        // move between two panels needs room in the target panel.
                                        if (panelTarget.Functions.Count < 3)
                                        {
                                            var indexTargetItem = panelTarget.Functions.IndexOf(target2);
                                            var collection = panelTarget.Functions;
                                            (sourcePlugin.Owner as CuiGroup)?.Items.Remove(sourcePlugin);
                                            (sourcePlugin.Owner as CuiStackedPanel)?.Functions.Remove(sourcePlugin);
                                            sourcePlugin.Owner = panelTarget;
                                            if (indexTargetItem == collection.Count - 1 && indexTargetItem != 0)
                                                collection.Add(sourcePlugin);
                                            else if (indexTargetItem == 0 && collection.Count == 1 &&
                                                     dropInfo.InsertPosition ==
                                                     GongSolutions.Wpf.DragDrop.RelativeInsertPosition
                                                         .AfterTargetItem)
                                                collection.Add(sourcePlugin);
                                            else
                                                collection.Insert(indexTargetItem, sourcePlugin);
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }
                    // Подфункция
                    case CuiSubPlugin sourceSubPlugin:
                    {
                        // A sub-function dropped on a group becomes a 32-sized top-level function
                        // with the big icon and is appended. The last constructor argument is true
                        // unless the menu product is Revit.
                        if (targetData is CuiGroup cuiGroup)
                        {
                            var name = sourceSubPlugin.Name;
                            var lName = sourceSubPlugin.LName;
                            // The constructor flag follows the same rule as in
                            // ParseCuiFromXElement: false for Revit menus.
                            var plugin = new CuiPlugin(name, lName, cuiGroup, this,
                                AutodeskProductForMenu != ModPlusAPI.Enums.SupportedProduct.Revit)
                            {
                                BigIconUrl = sourceSubPlugin.BigIconUrl,
                                SmallIconUrl = sourceSubPlugin.SmallIconUrl,
                                Icon = sourceSubPlugin.BigIconUrl,
                                WH = 32
                            };
                            sourceSubPlugin.OwnerCuiPlugin.SubFunctions.Remove(sourceSubPlugin);
                            cuiGroup.Items.Add(plugin);
                        }

                        // Dropped on a function: the centre makes it that function's sub-function,
                        // and the edges make it a top-level function beside it.
                        if (targetData is CuiPlugin target)
                        {
                            if (dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                            {
                                // Dropping into its own parent's centre is ignored; DragOver does
                                // not offer it either.
                                if (!ReferenceEquals(sourceSubPlugin.OwnerCuiPlugin, target))
                                {
                                    var subPlugin = new CuiSubPlugin(
                                        sourceSubPlugin.Name,
                                        sourceSubPlugin.LName,
                                        target)
                                    {
                                        BigIconUrl = sourceSubPlugin.BigIconUrl,
                                        SmallIconUrl = sourceSubPlugin.SmallIconUrl
                                    };
                                    // A function that gains a sub-function is enlarged from 16 to
                                    // 32, matching ParseCuiFromXElement, where functions with
                                    // sub-functions are always 32.
                                    if (target.WH == 16)
                                        target.WH = 32;
                                    target.SubFunctions.Add(subPlugin);
                                    sourceSubPlugin.OwnerCuiPlugin.SubFunctions.Remove(sourceSubPlugin);
                                }
                            }
                            else
                            {
                                // Edge drop: the target is assumed to sit in a group. The new
                                // top-level function is placed by the usual insertion rule.
                                var panelItems = ((CuiGroup)target.Owner).Items;
                                var index = panelItems.IndexOf(target);
                                var name = sourceSubPlugin.Name;
                                var lName = sourceSubPlugin.LName;
                                var plugin = new CuiPlugin(name, lName, target.Owner, this,
                                    AutodeskProductForMenu != ModPlusAPI.Enums.SupportedProduct.Revit)
                                {
                                    BigIconUrl = sourceSubPlugin.BigIconUrl,
                                    SmallIconUrl = sourceSubPlugin.SmallIconUrl,
                                    Icon = sourceSubPlugin.BigIconUrl,
                                    WH = 32
                                };
                                sourceSubPlugin.OwnerCuiPlugin.SubFunctions.Remove(sourceSubPlugin);
                                if (index == panelItems.Count - 1 && index != 0)
                                    panelItems.Add(plugin);
                                else if (index == 0 && panelItems.Count == 1 && dropInfo.InsertPosition ==
                                         GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                    panelItems.Add(plugin);
                                else
                                    panelItems.Insert(index, plugin);
                            }
                        }

                        // Dropped on another sub-function: a reorder within the same parent, or a
                        // copy into the other parent's list.
                        if (targetData is CuiSubPlugin target2)
                        {
                            // если стопка подфункций родительская
                            if (ReferenceEquals(sourceSubPlugin.OwnerCuiPlugin,
                                    target2.OwnerCuiPlugin))
                            {
                                // Same parent: Move from the source's index to the target's, in a
                                // single collection.
                                var collection = target2.OwnerCuiPlugin.SubFunctions;
                                var index1 = collection.IndexOf(sourceSubPlugin);
                                var index2 = collection.IndexOf(target2);
                                collection.Move(index1, index2);
                            }
                            else
                            {
                                // Different parent: the index is read before the source is removed
                                // from its old parent. The lists differ, so the index stays valid.
                                var collection = target2.OwnerCuiPlugin.SubFunctions;
                                var index = collection.IndexOf(target2);
                                var spl = new CuiSubPlugin(sourceSubPlugin.Name, sourceSubPlugin.LName,
                                        target2.OwnerCuiPlugin)
                                    { BigIconUrl = sourceSubPlugin.BigIconUrl, SmallIconUrl = sourceSubPlugin.SmallIconUrl };
                                sourceSubPlugin.OwnerCuiPlugin.SubFunctions.Remove(sourceSubPlugin);
                                if (index == collection.Count - 1 && index != 0)
                                    collection.Add(spl);
                                else if (index == 0 && collection.Count == 1 && dropInfo.InsertPosition ==
                                         GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                    collection.Add(spl);
                                else
                                    collection.Insert(index, spl);
                            }
                        }

                        break;
                    }
                    // A stacked panel is moved as the same object; only its owning group and
                    // position change.
                    case CuiStackedPanel stackedPanel:
                    {
                        // Dropped on a group, it is appended at the end of that group.
                        if (targetData is CuiGroup cuiGroup)
                        {
                            stackedPanel.OwnerGroup.Items.Remove(stackedPanel);
                            stackedPanel.OwnerGroup = cuiGroup;
                            cuiGroup.Items.Add(stackedPanel);
                        }

                        // Dropped next to a function: a reorder within the same group, or a move
                        // into the function's group by the usual insertion rule.
                        if (targetData is CuiPlugin target)
                        {
                            // Если стопка и цель находятся в одной группе
                            if (ReferenceEquals(stackedPanel.OwnerGroup, target.Owner))
                            {
                                var cuiItemsCollection = ((CuiGroup)target.Owner).Items;
                                var sourceIndex = cuiItemsCollection.IndexOf(stackedPanel);
                                var targetIndex = cuiItemsCollection.IndexOf(target);
                                cuiItemsCollection.Move(sourceIndex, targetIndex);
                            }
                            else
                            {
                                // The target index is read before the panel leaves its old group.
                                var cuiItemsCollection = ((CuiGroup)target.Owner).Items;
                                var targetIndex = cuiItemsCollection.IndexOf(target);
                                // окончательно перетаскиваем 
                                stackedPanel.OwnerGroup.Items.Remove(stackedPanel);
                                stackedPanel.OwnerGroup = (CuiGroup)target.Owner;
                                if (targetIndex == cuiItemsCollection.Count - 1 && targetIndex != 0)
                                    cuiItemsCollection.Add(stackedPanel);
                                else if (targetIndex == 0 && cuiItemsCollection.Count == 1 &&
                                         dropInfo.InsertPosition ==
                                         GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                    cuiItemsCollection.Add(stackedPanel);
                                else
                                    cuiItemsCollection.Insert(targetIndex, stackedPanel);
                            }
                        }

                        break;
                    }
                    // Добавление активной функции в список меню
                    case ActiveCuiPlugin sourceActiveFunction:
                    {
                        // Active-list drops always create new items; sourceActiveFunction itself
                        // is never moved.
                        if (targetData is CuiPlugin cuiPlugin)
                        {
                            // The centre of a function adds a sub-function copy and enlarges a
                            // 16-sized target to 32.
                            if (dropInfo.InsertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                            {
                                var subPlugin = new CuiSubPlugin(
                                    sourceActiveFunction.Name,
                                    sourceActiveFunction.LName,
                                    cuiPlugin)
                                {
                                    BigIconUrl = sourceActiveFunction.BigIconUrl,
                                    SmallIconUrl = sourceActiveFunction.SmallIconUrl
                                };
                                if (cuiPlugin.WH == 16)
                                    cuiPlugin.WH = 32;
                                cuiPlugin.SubFunctions.Add(subPlugin);
                            }
                            else
                            {
                                // Если целевая функция добавляется в стопку
                                if (cuiPlugin.Owner is CuiStackedPanel sp)
                                {
                                    // Next to a function inside a panel, the copy is a 16-sized
                                    // panel button with the small icon, placed by the usual
                                    // insertion rule.
                                    var collection = sp.Functions;
                                    var indexTargetItem = collection.IndexOf(cuiPlugin);
                                    var plugin = new CuiPlugin(
                                        sourceActiveFunction.Name,
                                        sourceActiveFunction.LName,
                                        sp,
                                        this,
                                        false)
                                    {
                                        BigIconUrl = sourceActiveFunction.BigIconUrl,
                                        SmallIconUrl = sourceActiveFunction.SmallIconUrl,
                                        Icon = sourceActiveFunction.SmallIconUrl,
                                        WH = 16
                                    };
                                    if (indexTargetItem == collection.Count - 1 && indexTargetItem != 0)
                                        collection.Add(plugin);
                                    else if (indexTargetItem == 0 && collection.Count == 1 &&
                                             dropInfo.InsertPosition ==
                                             GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                        collection.Add(plugin);
                                    else
                                        collection.Insert(indexTargetItem, plugin);
                                }

                                // Next to a function in a group, the copy is a 32-sized top-level
                                // function with the big icon. Its constructor flag is false only
                                // for Revit menus.
                                if (cuiPlugin.Owner is CuiGroup owner)
                                {
                                    // Если целевая функция добавляется в группу
                                    var collection = owner.Items;
                                    var indexTargetItem = collection.IndexOf(cuiPlugin);
                                    var plugin = new CuiPlugin(
                                        sourceActiveFunction.Name,
                                        sourceActiveFunction.LName,
                                        owner,
                                        this,
                                        AutodeskProductForMenu != ModPlusAPI.Enums.SupportedProduct.Revit)
                                    {
                                        BigIconUrl = sourceActiveFunction.BigIconUrl,
                                        SmallIconUrl = sourceActiveFunction.SmallIconUrl,
                                        Icon = sourceActiveFunction.BigIconUrl,
                                        WH = 32
                                    };
                                    // Same insertion rule as elsewhere in Drop.
                                    if (indexTargetItem == collection.Count - 1 && indexTargetItem != 0)
                                        collection.Add(plugin);
                                    else if (indexTargetItem == 0 && collection.Count == 1 &&
                                             dropInfo.InsertPosition ==
                                             GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                        collection.Add(plugin);
                                    else
                                        collection.Insert(indexTargetItem, plugin);
                                }
                            }
                        }

                        // Dropped on a sub-function, the copy becomes a sub-function of the same
                        // parent at that position.
                        if (targetData is CuiSubPlugin cuiSubPlugin)
                        {
                            var collection = cuiSubPlugin.OwnerCuiPlugin.SubFunctions;
                            var index = collection.IndexOf(cuiSubPlugin);
                            var spl = new CuiSubPlugin(
                                    sourceActiveFunction.Name,
                                    sourceActiveFunction.LName,
                                    cuiSubPlugin.OwnerCuiPlugin)
                                {BigIconUrl = sourceActiveFunction.BigIconUrl, SmallIconUrl = sourceActiveFunction.SmallIconUrl };
                            if (index == collection.Count - 1 && index != 0)
                                collection.Add(spl);
                            else if (index == 0 && collection.Count == 1 && dropInfo.InsertPosition ==
                                     GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem)
                                collection.Add(spl);
                            else
                                collection.Insert(index, spl);
                        }

                        // Dropped on a group, a 32-sized function is appended at the end.
                        if (targetData is CuiGroup group)
                        {
                            var collection = group.Items;
                            var plugin = new CuiPlugin(
                                sourceActiveFunction.Name,
                                sourceActiveFunction.LName,
                                group,
                                this,
                                AutodeskProductForMenu != ModPlusAPI.Enums.SupportedProduct.Revit)
                            {
                                BigIconUrl = sourceActiveFunction.BigIconUrl,
                                SmallIconUrl = sourceActiveFunction.SmallIconUrl,
                                Icon = sourceActiveFunction.BigIconUrl,
                                WH = 32
                            };
                            collection.Add(plugin);
                        }

                        // Into a panel only while it holds fewer than three functions, as a
                        // 16-sized button with the small icon.
                        if (targetData is CuiStackedPanel panel && panel.Functions.Count < 3)
                        {
                            var plugin = new CuiPlugin(
                                sourceActiveFunction.Name,
                                sourceActiveFunction.LName,
                                panel,
                                this,
                                false)
                            {
                                BigIconUrl = sourceActiveFunction.BigIconUrl,
                                SmallIconUrl = sourceActiveFunction.SmallIconUrl,
                                Icon = sourceActiveFunction.SmallIconUrl,
                                WH = 16
                            };
                            panel.Functions.Add(plugin);
                        }

                        // With ShowUnusedActiveFunctions on, the dragged entry is hidden right
                        // after the drop, as a plugin that is now in the menu would be.
                        if (ShowUnusedActiveFunctions)
                            sourceActiveFunction.IsVisible = false;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Only removals from CuiMenu trigger a visibility refresh; additions and other changes are
        /// ignored.
        /// </summary>
        private void CuiMenuOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                ChangeActivePluginsVisibility();
            }
        }

        // экспорт в xml
        private void ExportCuiToXml()
        {
            // Any failure, including from the dialog, is shown in ExceptionBox.
            try
            {
                // A WinForms save dialog with a default name built from the menu product, for
                // example "Revit menu.xml", opening in the user data directory.
                var sfd = new System.Windows.Forms.SaveFileDialog
                {
                    OverwritePrompt = true,
                    Filter = @"xml|*.xml",
                    AddExtension = true,
                    DefaultExt = "xml",
                    FileName = $"{AutodeskProductForMenu} menu",
                    InitialDirectory = ModPlusAPI.Constants.UserDataDirectory
                };
                if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Serializes the editor's current state, not the copy stored in the registry.
                    ParseCuiToXElement().Save(sfd.FileName);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Loads a menu XML file chosen by the user, switches the editor to the product named by
        /// its root element, and parses it into the editor.
        /// </summary>
        private async void ImportCuiFromXml()
        {
            try
            {
                var ofd = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = @"xml|*.xml",
                    InitialDirectory = ModPlusAPI.Constants.CurrentDirectory,
                    Multiselect = false,
                    CheckFileExists = true
                };
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // XElement.Load throws for malformed XML; the catch below shows the error.
                    var xml = XElement.Load(ofd.FileName);
                    ModPlusAPI.Enums.SupportedProduct? product = null;
                    // The root may be a product enum name, such as the element <Revit>, or one of
                    // the names CUI and CUIRevit. For a CUIRevit root, the checks in
                    // ParseCuiFromXElement that compare the root name with Revit do not match.
                    if (Enum.TryParse<ModPlusAPI.Enums.SupportedProduct>(xml.Name.LocalName, out var supportedProduct))
                        product = supportedProduct;
                    else if (xml.Name == "CUI")
                        product = ModPlusAPI.Enums.SupportedProduct.AutoCAD;
                    else if (xml.Name == "CUIRevit")
                        product = ModPlusAPI.Enums.SupportedProduct.Revit;

                    // Files for products that are not installed, or for Renga, are ignored without
                    // a message.
                    if (product != null && AutodeskProductsForMenu.Contains(product.Value))
                    {
                        var isOk = true;
                        // Confirmation is asked only when the editor already has groups. Message
                        // msg34 is used for AutoCAD and msg35 otherwise.
                        if (CuiMenu[0].Groups.Any())
                        {
                            var quest = await QuestionToUserAsync(
                                Language.GetItem(App.LangItem,
                                    product == ModPlusAPI.Enums.SupportedProduct.AutoCAD ? "msg34" : "msg35"),
                                Language.GetItem(App.LangItem, "b9") + @"?");
                            isOk = quest == MessageDialogResult.Affirmative;
                        }
                        if (isOk)
                        {
                            CuiMenu[0].ClearWithoutSaving();
                            // Writes the backing field instead of the setter. The setter would
                            // clear the editor, load the stored menu for that product and start a
                            // second parse.
                            _autodeskProductForMenu = product.Value;
                            OnPropertyChanged(nameof(AutodeskProductForMenu));

                            // Awaited here, unlike in the AutodeskProductForMenu setter, so the
                            // save below sees the fully built menu.
                            await ParseCuiFromXElement(xml);

                            SaveCuiToRegistry();
                        }
                        // Runs after a successful import and after a declined one.
                        ChangeActivePluginsVisibility();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>Получение имен всех подключенных функций из настроек продукта (Autocad/Revit)</summary>
        private IEnumerable<string> GetPluginNamesFromMenu()
        {
            // Reads the stored Revit menu and then the stored AutoCAD menu, passing false so that
            // editing permission is not changed. The enumeration is lazy and may yield the same
            // name more than once.
            var src = GetMenuXElement(ModPlusAPI.Enums.SupportedProduct.Revit.ToString(), false);

            // A Function or SubFunction element without a Name attribute makes the enumeration
            // throw.
            foreach (var function in src.Descendants("Function"))
            {
                yield return function.Attribute("Name").Value;
            }

            foreach (var subFunction in src.Descendants("SubFunction"))
            {
                yield return subFunction.Attribute("Name").Value;
            }

            // The AutoCAD menu is read only when the caller enumerates this far.
            src = GetMenuXElement(ModPlusAPI.Enums.SupportedProduct.AutoCAD.ToString(), false);
            foreach (var function in src.Descendants("Function"))
            {
                yield return function.Attribute("Name").Value;
            }
            foreach (var subFunction in src.Descendants("SubFunction"))
            {
                yield return subFunction.Attribute("Name").Value;
            }
        }

        /// <summary>
        /// An organization config file can point each menu name to a file. When that file exists it
        /// takes precedence over the stored adaptation menu, and with
        /// changeIsEnabledEditCurrentMenu it also locks editing.
        /// </summary>
        private XElement GetMenuXElement(string menuName, bool changeIsEnabledEditCurrentMenu)
        {
            try
            {
                // Without an organization config file, or without a Menu entry for this name, the
                // code falls through to the adaptation copy.
                if (OrganizationConfigFile.Exists)
                {
                    var menuPath = OrganizationConfigFile.GetValue("Menu", menuName);
                    if (!string.IsNullOrEmpty(menuPath) && File.Exists(menuPath))
                    {
                        // Editing is locked only when the organization file is actually used.
                        if (changeIsEnabledEditCurrentMenu)
                            IsEnabledEditCurrentMenu = false;

                        // Opened with FileAccess.Read, so a read-only organization file still
                        // loads.
                        using (var fileStream = new FileStream(menuPath, FileMode.Open, FileAccess.Read))
                        {
                            return XElement.Load(fileStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionBox.ShowInExceptionBox(ex);
            }

            // Reached when no organization file was used or loading it failed. Editing is unlocked
            // again in that case.
            if (changeIsEnabledEditCurrentMenu)
                IsEnabledEditCurrentMenu = true;
            // Falls back to the menu stored through Adaptation under the same name.
            return Adaptation.GetCuiAsXElement(menuName);
        }
        #endregion

        #endregion

        #endregion
        #region What's new?

        /// <summary>
        /// Holds items for the selected year only. Filtering by component changes each item's
        /// Visibility instead of removing items.
        /// </summary>
        public ObservableCollection<ChangeStoryItem> ChangeStory { get; }

        public ObservableCollection<string> ChangeStoryComponents { get; }
        public ObservableCollection<int> ChangeStoryYears { get; }

        private Visibility _changeStoryVisibility;

        /// <summary>
        /// Collapsed when the site cannot be reached, so the change-story view is hidden.
        /// </summary>
        public Visibility ChangeStoryVisibility
        {
            get => _changeStoryVisibility;
            set
            {
                _changeStoryVisibility = value;
                OnPropertyChanged();
            }
        }

        private Visibility _loadChangeStoryProgressVisibility;

        public Visibility LoadChangeStoryProgressVisibility
        {
            get => _loadChangeStoryProgressVisibility;
            set
            {
                if (_loadChangeStoryProgressVisibility == value)
                    return;
                _loadChangeStoryProgressVisibility = value;
                OnPropertyChanged();
            }
        }

        private bool _isEnabledChangeStoryControl;
        /// <summary>
        /// Disabled while LoadChangeStory runs, and re-enabled in its finally block.
        /// </summary>
        public bool IsEnabledChangeStoryControl
        {
            get => _isEnabledChangeStoryControl;
            set
            {
                if (_isEnabledChangeStoryControl == value)
                    return;
                _isEnabledChangeStoryControl = value;
                OnPropertyChanged();
            }
        }

        private int _changeStoryYear;

        /// <summary>
        /// Choosing another year forces a full reload for that year. LoadChangeStory writes the
        /// backing field directly so it does not re-enter this setter.
        /// </summary>
        public int ChangeStoryYear
        {
            get => _changeStoryYear;
            set
            {
                if (_changeStoryYear == value)
                    return;
                _changeStoryYear = value;
                OnPropertyChanged();
                // Set before the call, because LoadChangeStory returns immediately while this flag
                // is false.
                _needToReloadChangeStory = true;
                LoadChangeStory();
            }
        }

        /// <summary>
        /// Changing the component only re-filters the loaded items; nothing is downloaded.
        /// </summary>
        public string ChangeStoryComponent
        {
            get => _changeStoryComponent;
            set
            {
                if (_changeStoryComponent == value)
                    return;
                _changeStoryComponent = value;
                OnPropertyChanged();
                ChangeStoryItemsVisibility();
            }
        }

        private int _changItemsCount;

        /// <summary>
        /// Количество отображаемых элементов (для обновления)
        /// </summary>
        public int ChangItemsCount
        {
            // The number of visible change-story items. Loading counts up as items arrive, and
            // filtering recounts from zero.
            get => _changItemsCount;
            set
            {
                if (_changItemsCount == value) return;
                _changItemsCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Load change story from website
        /// </summary>
        /// <remarks>Загружаем всю историю обновлений, а уже потом ее фильтруем</remarks>
        public async void LoadChangeStory()
        {
            // Repeated calls do nothing until the year or language marks the data stale again.
            if(!_needToReloadChangeStory)
                return;

            // Reset at once, so a second call made while this one is still loading returns
            // immediately.
            _needToReloadChangeStory = false;
            LoadChangeStoryProgressVisibility = Visibility.Visible;
            IsEnabledChangeStoryControl = false;
            ChangItemsCount = 0;
            
            // Years are not cleared, so the year list is built once per session.
            lock (_lockObject)
            {
                ChangeStory.Clear();
                ChangeStoryComponents.Clear();
            }

            // Fixed half-second pause before the connection check.
            await Task.Delay(500);

            try
            {
                // Without a connection the view is collapsed and the collections stay empty.
                if (await Connection.CheckConnectionToSiteAsync())
                {
                    ChangeStoryVisibility = Visibility.Visible;
                    // The feed language follows whether the current language is in
                    // Language.RusWebLanguages; every other language gets the other feed.
                    var xmlUrl = Language.RusWebLanguages.Contains(Language.CurrentLanguageName) ?
                        "https://vendor.example/Downloads/ChangeStory/ChangeStory_RU.xml" :
                        "https://vendor.example/Downloads/ChangeStory/ChangeStory_EN.xml";

                    // Downloads and parses synchronously on the calling thread. A network or XML
                    // error goes to the catch below.
                    var xDoc = XElement.Load(xmlUrl);

                    // Parsing and filling run on a pool thread. Each collection add takes
                    // _lockObject, which WPF also takes when reading these collections.
                    await Task.Run(async () =>
                    {
                        // Years
                        if (!ChangeStoryYears.Any())
                        {
                            // Years are distinct and sorted newest first.
                            foreach (var year in ParseChangeStoryYears(xDoc)
                                         .Distinct()
                                         .OrderByDescending(i => i))
                            {
                                if(AppCancellationTokenSource.IsCancellationRequested)
                                    break;

                                lock (_lockObject)
                                {
                                    ChangeStoryYears.Add(year);
                                }
                            }

                            // Prefers the current calendar year. Otherwise LastOrDefault on the
                            // newest-first list gives the oldest year, and 0 when no item had a
                            // parsable date.
                            _changeStoryYear = ChangeStoryYears.Contains(DateTime.Now.Year)
                                ? DateTime.Now.Year
                                : ChangeStoryYears.LastOrDefault();

                            // Written to the field and announced by name, so the ChangeStoryYear
                            // setter does not start a nested reload.
                            OnPropertyChanged(nameof(ChangeStoryYear));
                        }

                        // Collects component names as items arrive, to build the component filter
                        // afterwards.
                        var displayNames = new List<string>();
                        // ChangeStoryYear now returns the year chosen above, or the one the user
                        // set.
                        foreach (var changeStoryItem in ParseChangeStory(xDoc, ChangeStoryYear))
                        {
                            if(AppCancellationTokenSource.IsCancellationRequested)
                                break;

                            lock (_lockObject)
                            {
                                displayNames.Add(changeStoryItem.ComponentDisplayName);
                                ChangeStory.Add(changeStoryItem);
                                ChangItemsCount++;
                            }

                            // Items are added one at a time with a small delay between them.
                            await Task.Delay(5);
                        }

                        // The localized "all" entry always comes first in the component list.
                        lock (_lockObject)
                        {
                            ChangeStoryComponents.Add(Language.GetItem(App.LangItem, "all"));
                        }

                        // Component names are distinct and sorted alphabetically after the "all"
                        // entry.
                        foreach (var displayName in displayNames.Distinct().OrderBy(i => i))
                        {
                            if(AppCancellationTokenSource.IsCancellationRequested)
                                break;

                            lock (_lockObject)
                            {
                                ChangeStoryComponents.Add(displayName);
                            }
                        }

                        // Resets the filter to "all" through the field, skipping
                        // ChangeStoryItemsVisibility; every newly added item is already counted.
                        _changeStoryComponent = Language.GetItem(App.LangItem, "all");
                        OnPropertyChanged(nameof(ChangeStoryComponent));
                    }, AppCancellationTokenSource.Token);
                }
                else
                {
                    ChangeStoryVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The progress indicator is hidden and the controls re-enabled on success, failure
                // or no connection.
                LoadChangeStoryProgressVisibility = Visibility.Collapsed;
                IsEnabledChangeStoryControl = true;
            }
        }

        /// <summary>
        /// Get list with of ChangeStoryItem
        /// </summary>
        /// <param name="xDoc">XML content from web</param>
        /// <param name="year">Фильтр по дате</param>
        /// <returns></returns>
        private static IEnumerable<ChangeStoryItem> ParseChangeStory(XContainer xDoc, int year)
        {
            // Lazily yields the items whose Date parses and falls in the given year; items with a
            // missing or unparsable date are skipped. DateTime.TryParse uses the current culture's
            // rules.
            foreach (var csItem in xDoc.Elements("Item"))
            {
                if (DateTime.TryParse(csItem.Attribute("Date")?.Value, out var date) && date.Year == year)
                {
                    yield return new ChangeStoryItem(csItem);
                }
            }
        }

        private static IEnumerable<int> ParseChangeStoryYears(XContainer xDoc)
        {
            // One year per item with a parsable date. The caller removes duplicates.
            foreach (var csItem in xDoc.Elements("Item"))
            {
                if (DateTime.TryParse(csItem.Attribute("Date")?.Value, out var date))
                {
                    yield return date.Year;
                }
            }
        }

        private void ChangeStoryItemsVisibility()
        {
            // The component value is compared with the localized "all" text, which LoadChangeStory
            // stores as the default.
            var all = Language.GetItem(App.LangItem, "all");
            ChangItemsCount = 0;
            foreach (var item in ChangeStory)
            {
                // An item stays visible when the filter is "all" or equals its
                // ComponentDisplayName; the count covers only those.
                if (ChangeStoryComponent != all && ChangeStoryComponent != item.ComponentDisplayName)
                    item.Visibility = Visibility.Collapsed;
                else
                {
                    item.Visibility = Visibility.Visible;
                    ChangItemsCount++;
                }
            }
        }

        #endregion

        #region Versions

        /// <summary>
        /// Rebuilt on every ReadComponentVersionsAsync call, including after a language change, so
        /// the headers follow the language.
        /// </summary>
        public ObservableCollection<ComponentVersion> Versions { get; set; } = [];
        /// <summary>
        /// The lock registered for Versions in the constructor and taken for each Add below.
        /// </summary>
        private readonly object _versionsLock = new object();

        /// <summary>
        /// Runs GetComponentsVersions on a pool thread with the application token.
        /// </summary>
        private void ReadComponentVersionsAsync()
        {
            // Если сделать синхронно, то при загрузке (когда используется прокси) - 
            // весь конфигуратор зависает при обращении к веб-ресурсам
            Task.Run(
                GetComponentsVersions,
                AppCancellationTokenSource.Token);
        }

        /// <summary>
        /// First installs or refreshes the DwgBase component, then lists seven local component
        /// versions in a fixed order, and finally fills the local and remote general versions.
        /// </summary>
        private async void GetComponentsVersions()
        {
            // Versions are read only after the installation attempt, so a freshly extracted
            // DwgBase is reported with its new version.
            await InstallDwgBase();

            // Clears the previous list before seven entries are added again.
            Versions.Clear();

            var item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header29"),
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };
            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header30")
            };
            // A null version means the component was not found. The entry then shows a localized
            // error text and is flagged IsMissing.
            var updateVersion = VersionUtils.GetAutoUpdateModuleVersion();
            if (updateVersion != null)
                item.Version = updateVersion.ToString();
            else
            {
                // The updater uses the err6 text, while the other components use the "missing"
                // text.
                item.Version = Language.GetItem(App.LangItem, "err6");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header31")
            };
            // The same lookup-or-missing pattern is repeated for each module and for both
            // databases.
            var autocadModuleVersion = VersionUtils.GetAutoCADModuleVersion();
            if (autocadModuleVersion != null)
                item.Version = autocadModuleVersion.ToString();
            else
            {
                item.Version = Language.GetItem(App.LangItem, "missing");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header32")
            };
            var revitModuleVersion = VersionUtils.GetRevitModuleVersion();
            if (revitModuleVersion != null)
                item.Version = revitModuleVersion.ToString();
            else
            {
                item.Version = Language.GetItem(App.LangItem, "missing");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header88")
            };
            var rengaModuleVersion = VersionUtils.GetRengaModuleVersion();
            if (rengaModuleVersion != null)
                item.Version = rengaModuleVersion.ToString();
            else
            {
                item.Version = Language.GetItem(App.LangItem, "missing");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header33")
            };
            var dataBaseVersion = VersionUtils.GetDataBaseVersion();
            if (dataBaseVersion != null)
                item.Version = dataBaseVersion.ToString();
            else
            {
                item.Version = Language.GetItem(App.LangItem, "missing");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            item = new ComponentVersion
            {
                Header = Language.GetItem(App.LangItem, "header34")
            };
            var dwgBaseVersion = VersionUtils.GetDwgBaseVersion();
            if (dwgBaseVersion != null)
                item.Version = dwgBaseVersion.ToString();
            else
            {
                item.Version = Language.GetItem(App.LangItem, "missing");
                item.IsMissing = true;
            }

            lock (_versionsLock)
            {
                Versions.Add(item);
            }

            // Общая версия
            using (var apiClient = await UpdateApiClient.CreateClientAsync())
            {
                // Each general-version lookup has its own try, so a failure in one still lets the
                // other run. Failures show the localized "err" text.
                try
                {
                    // Remote functions are passed through GetMissedPlugins, which keeps those for
                    // product families with no connected or installed host, before
                    // VersionUtils.GetGeneralVersion computes the local version.
                    CurrentGeneralVersion = VersionUtils
                        .GetGeneralVersion(GetMissedPlugins(await apiClient.GetAllFunctions()).ToList())
                        .ToString();
                }
                catch
                {
                    CurrentGeneralVersion = Language.GetItem(App.LangItem, "err");
                }

                try
                {
                    RemoteGeneralVersion = (await apiClient.GetGeneralVersion()).ToString();
                }
                catch
                {
                    RemoteGeneralVersion = Language.GetItem(App.LangItem, "err");
                }
            }
        }

        // Current local general version
        private string _currentGeneralVersion;

        /// <summary>
        /// The local general version, or the error text. Equal values raise no notification.
        /// </summary>
        public string CurrentGeneralVersion
        {
            get => _currentGeneralVersion;
            set
            {
                if(_currentGeneralVersion == value)
                    return;
                _currentGeneralVersion = value;
                OnPropertyChanged();
            }
        }

        // Remote server general version
        private string _remoteGeneralVersion;

        /// <summary>
        /// The general version reported by the update service, or the error text.
        /// </summary>
        public string RemoteGeneralVersion
        {
            get => _remoteGeneralVersion;
            set
            {
                if (_remoteGeneralVersion == value)
                    return;
                _remoteGeneralVersion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Установка базы Авто библиотеки
        /// </summary>
        public async Task InstallDwgBase()
        {
            // Downloads the current DwgBase component package and extracts its files into the
            // DwgBase directory. Errors other than access problems are shown; the installation
            // directory is always emptied afterwards.
            try
            {
                // The return happens inside the try, so the finally cleanup still runs but
                // App.CheckNeedToRestart at the end does not.
                if (!await App.HasAllConnections(3))
                    return;
                using (var storageClient = StorageApiClient.CreateClient())
                {
                    using (var apiClient = await UpdateApiClient.CreateClientAsync())
                    {
                        // A null component list leaves dwgBaseComponent null through the
                        // null-conditional call, and nothing is installed.
                        var components = await apiClient.GetAllComponents();
                        var dwgBaseComponent = components?.FirstOrDefault(c => c.ComponentType == CyraVel.Dto.Enums.ComponentType.DwgBase);
                        if (dwgBaseComponent != null)
                        {
                            // The server file name includes the component version, for example
                            // DwgBase_ followed by the version and the .mpif extension.
                            var fileOnServer = $"DwgBase_{dwgBaseComponent.Version}.mpif";

                            // The local copy always gets the fixed name DwgBase.mpif inside the
                            // installation directory.
                            var newFile = Path.Combine(ModPlusAPI.Constants.InstallationDirectory, "DwgBase.mpif");

                            // Tries the storage service first and falls back to the update API
                            // when storage returns no stream.
                            var stream = await storageClient.DownloadComponentMpif(fileOnServer);

                            if (stream == null)
                                stream = await apiClient.DownloadInstallationFile(fileOnServer);

                            if (stream != null)
                            {
                                // FileMode.Create overwrites any earlier download with the same
                                // name.
                                using (var fileStream = new FileStream(newFile, FileMode.Create))
                                {
                                    stream.Seek(0, SeekOrigin.Begin);
                                    await stream.CopyToAsync(fileStream);
                                }
                                stream.Dispose();
                            }

                            // Extraction depends only on the file existing, so it also runs on a
                            // DwgBase.mpif already in the directory when neither source returned a
                            // stream.
                            if (File.Exists(newFile))
                            {
                                // onlyFiles is true, so ExtractToDirectoryOnlyFiles is used with
                                // DwgBaseDirectory as the target.
                                InstallMpifNoCatch(new [] { newFile }, ModPlusAPI.Constants.DwgBaseDirectory, true);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An access failure is not shown; the flag is checked by App.CheckNeedToRestart
                // below.
                App.NeedToReloadWithAdminRights = true;
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The installation directory is treated as scratch space: every file and subfolder
                // in it is deleted, whatever created them, and failures are ignored.
                try
                {
                    if (Directory.Exists(ModPlusAPI.Constants.InstallationDirectory))
                    {
                        var di = new DirectoryInfo(ModPlusAPI.Constants.InstallationDirectory);
                        foreach (var fi in di.GetFiles())
                        {
                            fi.Delete();
                        }
                        foreach (var dri in di.GetDirectories())
                        {
                            dri.Delete(true);
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }

            // Called after cleanup whenever the connection check passed, so an access failure
            // flagged above or during extraction can lead to a restart.
            App.CheckNeedToRestart();
        }
        #endregion

        #region Interface

        /// <summary>
        /// Set before shutting down for a settings reset. OnClosing then skips its prompts and
        /// OnClosed skips the updater handling.
        /// </summary>
        public bool IsReloading { get; set; }

        /// <summary>Доступные языки</summary>
        public List<Language.LangItem> Languages { get; }

        /// <summary>
        /// Holds the language chosen at construction, set through the field so the setter's work is
        /// skipped there.
        /// </summary>
        private Language.LangItem _currentLanguage;

        /// <summary>Текущий язык</summary>
        public Language.LangItem CurrentLanguage
        {
            get => _currentLanguage;
            set
            {
                // The setter applies the new language everywhere in the window and in the data it
                // owns. It runs the full sequence even when the same language is chosen again.
                _currentLanguage = value;
                OnPropertyChanged();

                // Stores the language first, so every lookup below uses it.
                Language.SetCurrentLanguage(value.Name);
                // Language providers are re-applied to the window for the default, LangApi and
                // LangCommon dictionaries.
                Language.SetLanguageProviderForModPlusWindow(_parentWindow);
                
                Language.SetLanguageProviderForModPlusWindow(_parentWindow, "LangApi");
                Language.SetLanguageProviderForModPlusWindow(_parentWindow, "LangCommon");
                // Each child UserControl has its own resources, which get the default and LangApi
                // providers.
                foreach (var userControl in _parentWindow.FindChildren<UserControl>())
                {
                    Language.SetLanguageProviderForResourceDictionary(userControl.Resources);
                    Language.SetLanguageProviderForResourceDictionary(userControl.Resources, "LangApi");
                }

                // Rebuilds Versions so that the headers appear in the new language.
                ReadComponentVersionsAsync();

                // Only marks the change story as stale. The next LoadChangeStory call, for example
                // when the view is opened, downloads the feed in the new language.
                _needToReloadChangeStory = true;

                // Catalogue names and descriptions are looked up again by plugin name.
                foreach (var item in Plugins)
                {
                    item.LName = Language.GetPluginLocalName(item.Name);
                    item.Description = Language.GetPluginShortDescription(item.Name);
                }

                foreach (var activeCuiFunction in ActiveCuiPlugins)
                {
                    activeCuiFunction.LName = Language.GetPluginLocalName(activeCuiFunction.Name);
                }
                // Walks the menu the same way HasPluginInMenu does, relocalizing functions in
                // stacked panels, plain functions and their sub-functions.
                foreach (var group in CuiMenu[0].Groups)
                {
                    foreach (var item in group.Items)
                    {
                        switch (item)
                        {
                            case CuiStackedPanel:
                                var sp = (CuiStackedPanel)item;
                                foreach (var spc in sp.Functions)
                                {
                                    spc.LName = Language.GetPluginLocalName(spc.Name);
                                    foreach (var spcc in spc.SubFunctions)
                                    {
                                        spcc.LName = Language.GetPluginLocalName(spcc.Name);
                                    }
                                }
                                break;
                            case CuiPlugin:
                                var dc = (CuiPlugin)item;
                                dc.LName = Language.GetPluginLocalName(dc.Name);
                                foreach (var dcc in dc.SubFunctions)
                                {
                                    dcc.LName = Language.GetPluginLocalName(dcc.Name);
                                }
                                break;
                        }
                    }
                }
                // A second pass over the active list copies LName from the first catalogue plugin
                // with the same name, replacing the value set by the earlier loop when one is
                // found.
                foreach (var activeCuiFunction in ActiveCuiPlugins)
                {
                    var model = Plugins.FirstOrDefault(i => i.Name == activeCuiFunction.Name);
                    if(model != null)
                        activeCuiFunction.LName = model.LName;
                }

                // Re-reads the shortcut state so the button caption is in the new language.
                HasShortCut();
                _parentWindow.Title = Language.GetItem("Configurator", "title1");
                // ProxyStatus is computed on read, so a notification is enough to show it in the
                // new language.
                OnPropertyChanged(nameof(ProxyStatus));

                // Language display names and switchable-menu names are refreshed last.
                Languages.ForEach(l => l.UpdateDisplayName());
                foreach (var switchableMenuItem in RevitSwitchableMenuNames)
                {
                    switchableMenuItem.SetDisplayName();
                }
            }
        }

        /// <summary>
        /// A straight pass-through to Variables, without change notification.
        /// </summary>
        public bool ChangeCurrentLanguageBySupportedProduct
        {
            get => Variables.ChangeCurrentLanguageBySupportedProduct;
            set => Variables.ChangeCurrentLanguageBySupportedProduct = value;
        }

        #region Themes

        /// <summary>Доступные темы</summary>
        public IEnumerable<Theme> Themes { get; private set; }

        /// <summary>
        /// Takes a snapshot list of the themes known to ThemeManager.
        /// </summary>
        private void FillStyles()
        {
            Themes = ThemeManager.Themes.ToList();
        }

        /// <summary>Текущая тема функций</summary>
        public Theme PluginStyle
        {
            // Resolved from the stored theme name on every read; the setter stores only the Name.
            get => ModPlusStyle.ThemeManager.GetTheme(Variables.PluginStyle);
            set
            {
                // Only the name is saved, and the plugin windows' theme is not applied here.
                Variables.PluginStyle = value.Name;
                OnPropertyChanged();
            }
        }

        /// <summary>Текущая тема программы</summary>
        public Theme ConfiguratorStyle
        {
            // Looked up by the stored name on every read, like PluginStyle.
            get => ModPlusStyle.ThemeManager.GetTheme(Variables.ConfiguratorStyle);
            set
            {
                Variables.ConfiguratorStyle = value.Name;
                // The configurator theme is applied to the window's resources immediately, not
                // just stored.
                ThemeManager.ChangeTheme(_parentWindow.Resources, value);
                OnPropertyChanged();
            }
        }

        #endregion

        #region Settings
        /// <summary>
        /// Missing or unparsable registry values count as false. The setter stores the value
        /// without raising a notification.
        /// </summary>
        public bool SaveWindowsPosition
        {
            get
            {
                // bool.TryParse accepts "True" and "False" in any letter case, which matches the
                // bool.ToString output written by the setter.
                if (bool.TryParse(RegistryUtils.GetValue("SaveWindowsPosition"), out var v))
                    return v;
                return false;
            }
            set => RegistryUtils.SetValue("SaveWindowsPosition", value.ToString());
        }

        /// <summary>
        /// The local and web license servers are mutually exclusive. Enabling one turns the other
        /// off through its setter, which raises the other's notification; disabling one leaves the
        /// other unchanged.
        /// </summary>
        public bool IsLocalLicenseServerEnable
        {
            get => Variables.IsLocalLicenseServerEnable;
            set
            {
                Variables.IsLocalLicenseServerEnable = value;
                OnPropertyChanged();
                // The recursion stops after one step, because the other setter receives false and
                // does not call back.
                if (value)
                    IsWebLicenseServerEnable = false;
            }
        }

        /// <summary>
        /// Cached after the first read, so the organization config file is asked at most once per
        /// view model.
        /// </summary>
        private bool? _isLocalLicenseServerSettingsSetByOrganization;

        public bool IsLocalLicenseServerSettingsSetByOrganization
        {
            get
            {
                // A null cache means it has not been read yet; afterwards the stored value is
                // returned.
                if (_isLocalLicenseServerSettingsSetByOrganization == null)
                    _isLocalLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsLocalLicenseServerSettingsSet;

                return _isLocalLicenseServerSettingsSetByOrganization.Value;
            }
        }

        /// <summary>
        /// The mirror of IsLocalLicenseServerEnable: enabling web licensing switches local
        /// licensing off.
        /// </summary>
        public bool IsWebLicenseServerEnable
        {
            get => Variables.IsWebLicenseServerEnable;
            set
            {
                Variables.IsWebLicenseServerEnable = value;
                OnPropertyChanged();
                if (value)
                    IsLocalLicenseServerEnable = false;
            }
        }

        /// <summary>
        /// Cached the same way as the local-server flag above.
        /// </summary>
        private bool? _isWebLicenseServerSettingsSetByOrganization;

        public bool IsWebLicenseServerSettingsSetByOrganization
        {
            get
            {
                if (_isWebLicenseServerSettingsSetByOrganization == null)
                    _isWebLicenseServerSettingsSetByOrganization = OrganizationConfigFile.IsWebLicenseServerSettingsSet;

                return _isWebLicenseServerSettingsSetByOrganization.Value;
            }
        }

        /// <summary>
        /// Pass-through to Variables, with no notification and no validation.
        /// </summary>
        public string LocalLicenseServerIpAddress
        {
            get => Variables.LocalLicenseServerIpAddress;
            set => Variables.LocalLicenseServerIpAddress = value;
        }

        /// <summary>
        /// Null when no port is stored. The connection check message then shows nothing after the
        /// colon.
        /// </summary>
        public int? LocalLicenseServerPort
        {
            get => Variables.LocalLicenseServerPort;
            set => Variables.LocalLicenseServerPort = value;
        }

        /// <summary>
        /// An empty string clears the stored GUID and a parsable string replaces it; both reload
        /// the license server data. Any other text is ignored, leaving the stored value and data
        /// unchanged.
        /// </summary>
        public string WebLicenseServerGuid
        {
            get => Variables.WebLicenseServerGuid.ToString();
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Variables.WebLicenseServerGuid = Guid.Empty;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }
                else if (Guid.TryParse(value, out var result))
                {
                    // Reloading right after the change makes WebLicenseServerClient use the new
                    // GUID.
                    Variables.WebLicenseServerGuid = result;
                    WebLicenseServerClient.Instance.ReloadLicenseServerData();
                }
            }
        }

        /// <summary>
        /// Every assignment, even an unchanged one, stores the email and reloads the license server
        /// data.
        /// </summary>
        public string WebLicenseServerUserEmail
        {
            get => Variables.WebLicenseServerUserEmail;
            set
            {
                Variables.WebLicenseServerUserEmail = value;
                WebLicenseServerClient.Instance.ReloadLicenseServerData();
            }
        }

        /// <summary>
        /// Availability is checked when the command executes, not when the command is created. The
        /// message includes the address and port, for example "host:port".
        /// </summary>
        public ICommand CheckLocalLicenseServerConnectionCommand =>
            new AsyncCommand(() => DialogManager.ShowMessageAsync(
                _parentWindow,
                ClientStarter.IsLicenseServerAvailable() ? Language.GetItem(App.LangItem, "header95") : Language.GetItem(App.LangItem, "header94"),
                $"{Language.GetItem(App.LangItem, "header96")} {LocalLicenseServerIpAddress}:{LocalLicenseServerPort}"));

        /// <summary>
        /// The connection check runs on a pool thread under the window's indeterminate progress.
        /// The closure passes the result back for the dialog.
        /// </summary>
        public ICommand CheckWebLicenseServerConnectionCommand => new RelayCommand(async () =>
        {
            var result = false;
            await _parentWindow.InvokeWithIndeterminateProgress(Task.Run(async () =>
            {
                result = await WebLicenseServerClient.Instance.CheckConnection();
            }));
            // A failed check shows header94 with the h116 text formatted around the configured
            // GUID.
            if (result)
            {
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    Language.GetItem(App.LangItem, "header95"),
                    string.Empty);
            }
            else
            {
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    Language.GetItem(App.LangItem, "header94"),
                    string.Format(Language.GetItem(App.LangItem, "h116"), WebLicenseServerGuid),
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings {DialogTitleFontSize = 18});
            }
        });

        /// <summary>
        /// Checks whether the configured email is allowed on the configured web license server, and
        /// reports the result in a dialog.
        /// </summary>
        public ICommand CheckIsUserAllowForWebLicenseServerCommand => new RelayCommand(async () =>
        {
            var result = false;
            await _parentWindow.InvokeWithIndeterminateProgress(Task.Run(async () =>
            {
                result = await WebLicenseServerClient.Instance.CheckIsValidForUser();
            }));
            // h118 and h119 are both formatted with the email first and the GUID second.
            if (result)
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    string.Format(Language.GetItem(App.LangItem, "h118"), WebLicenseServerUserEmail, WebLicenseServerGuid),
                    string.Empty,
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings {DialogTitleFontSize = 18});
            else
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    string.Format(Language.GetItem(App.LangItem, "h119"), WebLicenseServerUserEmail, WebLicenseServerGuid),
                    Language.GetItem(App.LangItem, "h120"),
                    MessageDialogStyle.Affirmative,
                    new MetroDialogSettings {DialogTitleFontSize = 18});
        });
        #endregion


        /// <summary>Сброс настроек Конфигуратора при выходе</summary>
        public ICommand DeleteAllSettingsCommands => new RelayCommand(DeleteAllSettings);
        /// <summary>
        /// After confirmation, wipes the application's settings, marks the session as reloading and
        /// shuts the application down.
        /// </summary>
        private async void DeleteAllSettings()
        {
            try
            {
                // The task is awaited before its Result is read, so Result does not block.
                var quest = QuestionToUserAsync(
                    Language.GetItem(App.LangItem, "tt48"),
                    Language.GetItem(App.LangItem, "msg20"));
                
                await quest;
                if (quest.Result == MessageDialogResult.Affirmative)
                {
                    // Runs before the shutdown so the registry and the config file are removed
                    // while the window is still open.
                    RemoveAllAppSettings();
                    // Set before Shutdown so the closing handlers see it; OnClosing then skips its
                    // prompts and OnClosed returns early.
                    IsReloading = true;
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Removes Renga attachments, the current user's registry tree, the user config file with
        /// its backup, and the desktop shortcut, in that order.
        /// </summary>
        private void RemoveAllAppSettings()
        {
            ProductHelpers.RemoveAllAttachments(ProductStorage.Renga);

            // With throwOnMissingSubKey set to false, a missing registry tree is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ModPlus", false);

            // The file steps are skipped when no user config file name is known or the file does
            // not exist.
            if (!string.IsNullOrEmpty(UserConfigFile.FullFileName))
            {
                if (File.Exists(UserConfigFile.FullFileName))
                {
                    try
                    {
                        // The backup is deleted only if deleting the main file succeeded, because
                        // both calls share one try.
                        File.Delete(UserConfigFile.FullFileName);
                        // The backup sits next to the config file with the same base name and a
                        // .backup extension; for example, settings.xml pairs with settings.backup.
                        var backup = Path.Combine(new FileInfo(UserConfigFile.FullFileName).DirectoryName,
                            Path.GetFileNameWithoutExtension(UserConfigFile.FullFileName) + ".backup");
                        if (File.Exists(backup))
                            File.Delete(backup);
                    }
                    catch (AuthenticationException)
                    {
                        // An AuthenticationException is shown as a warning naming the file; any
                        // other error goes to ExceptionBox.
                        MessageBox.Show($"{Language.GetItem(App.LangItem, "msg21")}\r\n{UserConfigFile.FullFileName}", MessageBoxIcon.Warning);
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.Show(exception);
                    }
                }
            }
            // The shortcut is removed even if the config file could not be deleted.
            DeleteShortCut();
        }

        #region HasShortCut

        private string _desktopShortcutName;

        /// <summary>
        /// The shortcut button caption: b13 when a shortcut to this executable exists, b14
        /// otherwise.
        /// </summary>
        public string DesktopShortcutName
        {
            get => _desktopShortcutName;
            set
            {
                _desktopShortcutName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The path of the found or created shortcut; an empty string means none.
        /// CreateOrDeleteShortcut uses it to decide which action to take.
        /// </summary>
        private string _desktopShortcutFile;

        public ICommand DesktopShortcutCommand => new RelayCommand(CreateOrDeleteShortcut);

        private void CreateOrDeleteShortcut()
        {
            // An empty path means no shortcut is known, so the command creates one; otherwise it
            // deletes the existing one.
            if (string.IsNullOrEmpty(_desktopShortcutFile))
                CreateShortcut();
            else
                DeleteShortCut();
        }

        /// <summary>Создание ярлыка модуля</summary>
        private void CreateShortcut()
        {
            try
            {
                // Passed by reference because WshShell.SpecialFolders.Item takes its index
                // argument by ref.
                object desktopFolder = "Desktop";
                var shell = new WshShell();
                // The shortcut always gets the fixed name ModPlus.lnk on the desktop; an existing
                // file with that name is overwritten on Save.
                string shortcutAddress = (string) shell.SpecialFolders.Item(ref desktopFolder) + @"\ModPlus.lnk";
                var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutAddress);
                shortcut.Description = "vendor.example";
                // Points at mpConfig.exe in the folder of the executing assembly, the same path
                // HasShortCut and DeleteShortCut compare against.
                shortcut.TargetPath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                    "mpConfig.exe");
                shortcut.Save();
                DesktopShortcutName = Language.GetItem(App.LangItem, "b13");
                // Recorded only after a successful save, so a failed save leaves the no-shortcut
                // state set in the catch.
                _desktopShortcutFile = shortcutAddress;
            }
            catch
            {
                DesktopShortcutName = Language.GetItem(App.LangItem, "b14");
                _desktopShortcutFile = string.Empty;
            }
        }

        /// <summary>Проверяем на наличие ярлыка модуля на рабочем столе по пути файла его модуля</summary>
        private void HasShortCut()
        {
            try
            {
                // Scans the desktop's top-level .lnk files for one whose TargetPath equals this
                // executable's path. Any failure counts as no shortcut.
                var shell = new WshShell();
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mpConfig.exe");
                var dPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                // Set to true when a matching shortcut is found; the first match ends the scan.
                var createShortcutMessageNotSend = false;
                foreach (var file in Directory.GetFiles(dPath, "*.lnk", SearchOption.TopDirectoryOnly))
                {
                    var sc = (IWshShortcut)shell.CreateShortcut(file);
                    // Ordinal, case-sensitive comparison, so a shortcut whose target differs only
                    // in letter case is not recognized.
                    if(sc.TargetPath.Equals(path))
                    {
                        createShortcutMessageNotSend = true;
                        DesktopShortcutName = Language.GetItem(App.LangItem, "b13");
                        _desktopShortcutFile = file;
                        break;
                    }
                }
                // No match leaves the no-shortcut caption and an empty path.
                if (!createShortcutMessageNotSend)
                {
                    DesktopShortcutName = Language.GetItem(App.LangItem, "b14");
                    _desktopShortcutFile = string.Empty;
                }
            }
            catch
            {
                DesktopShortcutName = Language.GetItem(App.LangItem, "b14");
                _desktopShortcutFile = string.Empty;
            }
        }

        private void DeleteShortCut()
        {
            try
            {
                // Deletes the first desktop shortcut targeting this executable, by target rather
                // than by file name, so a renamed shortcut is found as well.
                var shell = new WshShell();
                var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "mpConfig.exe");
                foreach (var file in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "*.lnk", SearchOption.TopDirectoryOnly))
                {
                    var sc = (IWshShortcut)shell.CreateShortcut(file);
                    if (sc.TargetPath.Equals(path))
                    {
                        // After deleting the file, SHChangeNotify tells the shell a change
                        // happened, and the scan stops at the first deleted shortcut.
                        File.Delete(file);
                        DesktopShortcutName = Language.GetItem(App.LangItem, "b14");
                        _desktopShortcutFile = string.Empty;

                        // https://stackoverflow.com/a/2007540
                        SHChangeNotify(0x08000000, 0x1000, IntPtr.Zero, IntPtr.Zero);
                        break;
                    }
                }
            }
            catch
            {
                DesktopShortcutName = Language.GetItem(App.LangItem, "b14");
                _desktopShortcutFile = string.Empty;
            }
        }

        #endregion

        #region proxy
        /// <summary>
        /// Computed on every read. Manual settings report ps3; otherwise the system proxy for the
        /// site address decides between a direct connection (ps1) and ps2 followed by the proxy
        /// address.
        /// </summary>
        public string ProxyStatus
        {
            get
            {
                if (Proxy.UseProxySettings)
                    return Language.GetItem(App.LangItem, "ps3");
                // A null proxy object also counts as a direct connection.
                IWebProxy wp = Proxy.GetWebProxy();
                if (wp != null)
                {
                    Uri uri = new Uri("https://vendor.example/");
                    // IWebProxy.GetProxy returns the destination address itself when the request
                    // bypasses the proxy, which the equality check below detects.
                    Uri uriProxy = wp.GetProxy(uri);
                    if (uriProxy == null || uriProxy.AbsoluteUri.Equals(uri.AbsoluteUri))
                        return Language.GetItem(App.LangItem, "ps1");
                    return Language.GetItem(App.LangItem, "ps2") + " " + uriProxy.AbsoluteUri;
                }
                return Language.GetItem(App.LangItem, "ps1");
            }
        }

        private Visibility _needUseManualProxySettingsVisibility;

        public Visibility NeedUseManualProxySettingsVisibility
        {
            get => _needUseManualProxySettingsVisibility;
            set
            {
                _needUseManualProxySettingsVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggling manual settings changes the outcome of ProxyStatus, so both notifications are
        /// raised.
        /// </summary>
        public bool SetupProxyManual
        {
            get => Proxy.UseProxySettings;
            set
            {
                Proxy.UseProxySettings = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProxyStatus));
            }
        }

        private string _proxyAddress;

        public string ProxyAddress
        {
            get => _proxyAddress;
            set
            {
                _proxyAddress = value;
                // Each of the three fields saves all proxy values at once, with the password taken
                // from the settings view's PasswordBox.
                SaveProxySettings();
                OnPropertyChanged();
            }
        }

        private string _proxyPort;

        public string ProxyPort
        {
            get => _proxyPort;
            set
            {
                _proxyPort = value;
                SaveProxySettings();
                OnPropertyChanged();
            }
        }

        private string _proxyLogin;

        public string ProxyLogin
        {
            get => _proxyLogin;
            set
            {
                _proxyLogin = value;
                SaveProxySettings();
                OnPropertyChanged();
            }
        }

        private void LoadProxySettings()
        {
            // The manual-settings section is shown only when the connection goes through a proxy.
            NeedUseManualProxySettingsVisibility = Proxy.IsConnectingThroughProxy()
                ? Visibility.Visible
                : Visibility.Collapsed;

            // Loads into the backing fields through out parameters, so the property setters, which
            // would save immediately, are not run.
            Proxy.LoadProxySettings(out _proxyAddress, out _proxyPort, out _proxyLogin, out var password);
            // The password goes into the PasswordBox directly, because PasswordBox.Password is not
            // a bindable dependency property.
            _parentWindow.Settings.TbProxyPassword.Password = password;
        }

        public void SaveProxySettings()
        {
            // Passes the current field values together with the PasswordBox content to
            // Proxy.SaveProxySettings.
            Proxy.SaveProxySettings(ProxyAddress, ProxyPort, ProxyLogin, _parentWindow.Settings.TbProxyPassword.Password);
        }

        public ICommand CheckProxyCommand { get; }

        /// <summary>
        /// Runs the connection check and shows its result as the title of a message dialog.
        /// </summary>
        private async Task CheckProxy()
        {
            try
            {
                // The connection check is awaited before the dialog opens. msg22 means success and
                // header69 means failure.
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    await App.HasAllConnections(3)
                        ? Language.GetItem(App.LangItem, "msg22")
                        : Language.GetItem(App.LangItem, "header69"),
                    string.Empty);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        #endregion

        #endregion

        #region Functions

        /// <summary>
        /// Lazily keeps the remote functions whose product family has no usable host. AutoCAD and
        /// Revit need at least one connected installation; Renga only needs an installation. For
        /// example, with AutoCAD installed but not connected, every AutoCAD function is yielded.
        /// </summary>
        private IEnumerable<VersionUtils.RemotePluginInfo> GetMissedPlugins(
            List<FunctionDto> remotePlugins)
        {
            // The connection state is read once, before iterating.
            var hasAutocad = ProductStorage.Autocad.Any(a => a.IsConnected);
            var hasRevit = ProductStorage.Revit.Any(r => r.IsConnected);
            // Renga counts as available when installed, because it is checked with Any() instead
            // of IsConnected.
            var hasRenga = ProductStorage.Renga.Any();
            foreach (var rp in remotePlugins)
            {
                // && binds tighter than ||, so each product's condition is evaluated as its own
                // pair.
                if (rp.ProductFor == CyraVel.Dto.Enums.ProductFor.AutoCAD && !hasAutocad ||
                    rp.ProductFor == CyraVel.Dto.Enums.ProductFor.Revit && !hasRevit ||
                    rp.ProductFor == CyraVel.Dto.Enums.ProductFor.Renga && !hasRenga)
                {
                    yield return new VersionUtils.RemotePluginInfo(rp.Name, rp.ProductFor.ToString(), rp.Version);
                }
            }
        }

        /// <summary>
        /// Created once in ReadSupportedProducts and read by sorting, loading, closing prompts and
        /// installation.
        /// </summary>
        public ProductStorage ProductStorage { get; private set; }

        private Visibility _autocadsVisibility;
        private Visibility _revitsVisibility;
        private Visibility _rengaVisibility;

        public Visibility AutocadsVisibility
        {
            get => _autocadsVisibility;
            set
            {
                _autocadsVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility RevitsVisibility
        {
            get => _revitsVisibility;
            set
            {
                _revitsVisibility = value;
                OnPropertyChanged();
            }
        }

        public Visibility RengaVisibility
        {
            get => _rengaVisibility;
            set
            {
                if (Equals(value, _rengaVisibility))
                    return;
                _rengaVisibility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Читаем установленные версии AutoCAD и Revit, прописанные функции из registry</summary>
        private void ReadSupportedProducts()
        {
            // Error callbacks, the extensions directory and the Renga no-permission message are
            // set on SupportProductInteraction before the ProductStorage is built below.
            SupportProductInteraction.ShowExceptionAction =
                exception => { ExceptionBox.ShowInExceptionBox(exception); };
            // This callback wraps only the message in a UserException instead of passing the
            // original exception.
            SupportProductInteraction.ShowExceptionActionWithoutLog =
                exception => ExceptionBox.ShowInExceptionBox(new UserException(exception.Message, true));

            SupportProductInteraction.ExtensionsDirectory = ModPlusAPI.Constants.ExtensionsDirectory;
            SupportProductInteraction.MessageForRengaNoPermissionException = Language.GetItem("Configurator", "msg37");

            // Builds the list of installed host products used by the rest of the view model.
            ProductStorage = new ProductStorage();

            // Each product family that has installations gets its section shown and is added to
            // AutodeskProducts, in the order AutoCAD, Revit, Renga.
            if (ProductStorage.Autocad.Any())
            {
                AutocadsVisibility = Visibility.Visible;
                AutodeskProducts.Add(ModPlusAPI.Enums.SupportedProduct.AutoCAD);
            }
            else
            {
                AutocadsVisibility = Visibility.Collapsed;
            }

            if (ProductStorage.Revit.Any())
            {
                RevitsVisibility = Visibility.Visible;
                AutodeskProducts.Add(ModPlusAPI.Enums.SupportedProduct.Revit);
            }
            else
            {
                RevitsVisibility = Visibility.Collapsed;
            }

            if (ProductStorage.Renga.Any())
            {
                RengaVisibility = Visibility.Visible;
                AutodeskProducts.Add(ModPlusAPI.Enums.SupportedProduct.Renga);
            }
            else
            {
                RengaVisibility = Visibility.Collapsed;
            }

            // With no supported product installed, the sorting, plugin-command, menu and
            // active-function areas of the window are disabled.
            if (ProductStorage.IsEmpty())
            {
                _parentWindow.Configuration.StackPanelFuncSort.IsEnabled = false;
                _parentWindow.Configuration.StackPanelPluginsCommands.IsEnabled = false;
                _parentWindow.Customize.GridMenu.IsEnabled = false;
                _parentWindow.Customize.StackPanelMenuControls.IsEnabled = false;
                _parentWindow.Customize.GridActiveFunctions.IsEnabled = false;
            }
        }

        /// <summary>
        /// Distinct external versions of the chosen product family, or a single empty string for
        /// Renga. Rebuilt by the SupportedProductForSort setter.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> AutodeskProductVersionsForSort { get; } = new System.Collections.ObjectModel.ObservableCollection<string>();

        private string _autodeskProductVersionForSort;

        /// <summary>Product version for displaying available and active functions</summary>
        [UsedImplicitly]
        public string AutodeskProductVersionForSort
        {
            // Changing the version re-filters the catalogue and stores the choice per family. The
            // Renga value is not stored.
            get => _autodeskProductVersionForSort;
            set
            {
                _autodeskProductVersionForSort = value;
                OnPropertyChanged();

                // Runs before the version is stored, so the catalogue is updated even if the
                // registry write fails.
                FilteringFunctions();

                // Each family keeps its own stored version, read back by LoadSortingData and the
                // SupportedProductForSort setter.
                if (SupportedProductForSort == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
                    RegistryUtils.SetValue("AutocadVersionSelected", value);
                if (SupportedProductForSort == ModPlusAPI.Enums.SupportedProduct.Revit)
                    RegistryUtils.SetValue("RevitVersionSelected", value);
            }
        }

        private string _searchFunction;

        /// <summary>
        /// Every change re-runs the filter over all plugins.
        /// </summary>
        [UsedImplicitly]
        public string SearchFunction
        {
            get => _searchFunction;
            set
            {
                _searchFunction = value;
                OnPropertyChanged();
                FilteringFunctions();
            }
        }

        private bool _displayPaidPlugins;

        /// <summary>
        /// Shows only paid plugins. Every assignment, including false, clears the free-only flag
        /// and re-filters, so the two flags are never both true.
        /// </summary>
        [UsedImplicitly]
        public bool DisplayPaidPlugins
        {
            get => _displayPaidPlugins;
            set
            {
                _displayPaidPlugins = value;
                OnPropertyChanged();

                // Writes the other flag's backing field directly, so its setter does not clear
                // this flag in turn.
                _displayFreePlugins = false;
                OnPropertyChanged(nameof(DisplayFreePlugins));

                FilteringFunctions();
            }
        }

        private bool _displayFreePlugins;

        [UsedImplicitly]
        public bool DisplayFreePlugins
        {
            get => _displayFreePlugins;
            set
            {
                // Unlike DisplayPaidPlugins, this setter ignores an unchanged value. Otherwise it
                // clears the paid-only flag.
                if(_displayFreePlugins == value)
                    return;
                _displayFreePlugins = value;
                OnPropertyChanged();

                _displayPaidPlugins = false;
                OnPropertyChanged(nameof(DisplayPaidPlugins));

                FilteringFunctions();
            }
        }
        /// <summary>
        /// Backs DisplayUninstalledPlugins, a filter that hides plugins already installed.
        /// </summary>
        private bool _displayUninstalledPlugins;

        public bool DisplayUninstalledPlugins
        {
            get => _displayUninstalledPlugins;
            set
            {
                _displayUninstalledPlugins = value;
                OnPropertyChanged();

                FilteringFunctions();
            }
        }

        /// <summary>
        /// Recomputes IsVisible for every plugin. Each change fires the handler from
        /// InsertPluginToCollection, which refreshes DisplayPluginsCount.
        /// </summary>
        private void FilteringFunctions()
        {
            if (Plugins != null)
            {
                foreach (var function in Plugins)
                {
                    function.IsVisible = FunctionsFilter(function);
                }
            }
        }

        /// <summary>
        /// A plugin passes only when its product and version equal the current sort product and
        /// version. After that, the three toggles can exclude it, and a non-empty search must match
        /// its name, localized name or description.
        /// </summary>
        private bool FunctionsFilter(ModPlusPlugin plugin)
        {
            // The version is compared as a string; Renga plugins and the Renga sort value are both
            // empty strings.
            if (plugin.ProductFor == SupportedProductForSort &&
                plugin.AvailProductExternalVersion == AutodeskProductVersionForSort)
            {
                // Exclusions: paid-only hides price 0, free-only hides any non-zero price, and the
                // uninstalled toggle hides plugins whose download button is not visible.
                if (DisplayPaidPlugins && plugin.PriceRub == 0 || 
                    DisplayUninstalledPlugins && plugin.BtDownloadVisibility != Visibility.Visible ||
                    DisplayFreePlugins && plugin.PriceRub != 0)
                    return false;
                // An empty search shows every plugin that passed the checks above.
                if (!string.IsNullOrEmpty(SearchFunction))
                {
                    // Case-insensitive substring match through ToLower; for example, the search
                    // text "Tab" finds a plugin whose localized name is "Tables".
                    var s = SearchFunction.ToLower();
                    if (plugin.Name.ToLower().Contains(s) ||
                        plugin.LName.ToLower().Contains(s) ||
                        plugin.Description.ToLower().Contains(s))
                        return true;
                }
                else
                    return true;
            }
            // Reached for another product or version, or when a search found no match.
            return false;
        }

        // Exceptions
        public List<Tuple<string, Exception>> LoadPluginsExceptions { get; private set; }

        // Загружаем плагины
        private async void LoadPluginsAndAuthorization()
        {
            // Errors from single plugins are collected here instead of stopping the load, and are
            // shown together at the end.
            LoadPluginsExceptions = new List<Tuple<string, Exception>>();
            // Stays null when authorization is skipped or fails; purchase visibility is then left
            // as the loaders set it.
            UserInfoResponseDto userInfo = null;
            try
            {
                // With a connection, the remote catalogue is merged with local files; without one,
                // only local files are loaded.
                if (await App.HasAllConnections(3))
                {
                    HasInternetMessage = Visibility.Collapsed;

                    // Stays null when the catalogue request fails. The failure is reported to
                    // statistics and not to the user.
                    List<FunctionDto> remoteFunctions = null;
                    try
                    {
                        using (var apiClient = await UpdateApiClient.CreateClientAsync())
                        {
                            var functions = await apiClient.GetAllFunctions();
                            // Unpublished functions are dropped before loading.
                            remoteFunctions = functions.Where(p => p.IsPublished).ToList();
                        }
                    }
                    catch (Exception ex)
                    {
                        var asmName = Assembly.GetExecutingAssembly().GetName();
                        Statistic.SendException(
                            ex,
                            asmName.Name,
                            asmName.Version.ToString(),
                            $"{nameof(MainViewModel)}.{nameof(LoadAllPlugins)}");
                    }

                    // A missing or empty remote list tells the user and falls back to local-only
                    // loading.
                    if (remoteFunctions == null || !remoteFunctions.Any())
                    {
                        await DialogManager.ShowMessageAsync(
                            _parentWindow, 
                            Language.GetItem(App.LangItem, "msg31"), 
                            string.Empty);
                        // Runs on a pool thread with the application token.
                        await Task.Run(LoadOnlyLocalPlugins, AppCancellationTokenSource.Token);
                    }
                    else
                    {
                        // The merge of catalogue and local files also runs on a pool thread.
                        await Task.Run(() =>
                        {
                            LoadAllPlugins(remoteFunctions);
                        }, AppCancellationTokenSource.Token);
                    }

                    // Authorization runs after the plugins exist, so purchase state can be applied
                    // to them below.
                    userInfo = await AuthorizationOnStartup(true);
                }
                else
                {
                    // The no-internet message is shown and authorization uses the stored offline
                    // data.
                    HasInternetMessage = Visibility.Visible;
                    await Task.Run(LoadOnlyLocalPlugins, AppCancellationTokenSource.Token);
                    userInfo = await AuthorizationOnStartup(false);
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }

            // These steps run even if loading threw, so the window always leaves its loading
            // state.
            FunctionsLoaded = true;
            FunctionsLoadProgressVisibility = Visibility.Hidden;
            _parentWindow.Configuration.LbFunctions.Opacity = 1;
            // The per-plugin work is skipped when nothing was loaded.
            if (Plugins.Any())
            {
                // Save plugins to registry
                foreach (var plugin in Plugins)
                {
                    // Every loaded plugin, including those found only on disk, is written to the
                    // registry.
                    plugin.SavePluginToRegistry();
                }

                ChangeActivePluginsVisibility();
                // Purchase buttons are updated only with user info; otherwise the loaders'
                // defaults stay.
                if(userInfo != null)
                    ChangePluginsBuyVisibility(userInfo);
                // Runs once the catalogue is complete, which SaveCuiToRegistry's checks rely on.
                ChangeWarningAboutMenuVisibility();
            }

            // All collected errors are joined into one text, each with its label, message and
            // stack trace between separator lines.
            if (LoadPluginsExceptions.Any())
            {
                var message = Language.GetItem(App.LangItem, "err22") + Environment.NewLine;
                foreach (var tuple in LoadPluginsExceptions)
                {
                    message += $"===================================================================" + Environment.NewLine +
                              $"{tuple.Item1}{Environment.NewLine}" +
                              $"===================================================================" + Environment.NewLine +
                              $"ERROR:{Environment.NewLine}{tuple.Item2.Message}{Environment.NewLine}{tuple.Item2.StackTrace}" +
                              Environment.NewLine;
                }

                // The combined text is handed to ModPlusAPI.IO.String.ShowTextWithNotepad with the
                // err21 title.
                ModPlusAPI.IO.String.ShowTextWithNotepad(message, Language.GetItem(App.LangItem, "err21"));
            }
        }

        /// <summary>Добавление плагинов</summary>
        private void LoadAllPlugins(IEnumerable<FunctionDto> remotePlugins)
        {
            // Builds catalogue entries for each remote plugin and matching host version, then adds
            // local plugin files that matched no catalogue entry.
            try
            {
                // With no supported product installed, nothing is loaded, local files included.
                if (ProductStorage.IsEmpty())
                    return; // no supported products found

                // Every DLL under Functions, at any depth, is wrapped in a LocalPluginFile.
                // GetModPlusPluginFromDto removes entries it matches.
                var localPlugins = Directory
                    .GetFiles(Path.Combine(ModPlusAPI.Constants.CurrentDirectory, "Functions"), "*.dll", SearchOption.AllDirectories)
                    .Select(f => new LocalPluginFile(f))
                    .ToList();

                // Each remote plugin is handled in its own try, so one failure is recorded and the
                // loop goes on.
                foreach (var rp in remotePlugins)
                {
                    try
                    {
                        if (AppCancellationTokenSource.IsCancellationRequested)
                            break;

                        // A Renga plugin gets one entry with an empty version, and only when Renga
                        // is installed.
                        if (rp.ProductFor == CyraVel.Dto.Enums.ProductFor.Renga)
                        {
                            if (ProductStorage.Renga.Count == 0)
                                continue;
                            var mp = GetModPlusPluginFromDto(rp, string.Empty, localPlugins);
                            if (mp != null)
                            {
                                lock (_pluginsLock)
                                {
                                    AddActivePlugin(mp);
                                    InsertPluginToCollection(mp);
                                }
                            }
                        }
                        else
                        {
                            // AutoCAD and Revit plugins get one entry per listed external version
                            // that an installed product reports. For example, a plugin listing two
                            // versions with only the second installed gets one entry.
                            foreach (var availProductExternalVersion in rp.AvailProductExternalVersion)
                            {
                                if (AppCancellationTokenSource.IsCancellationRequested)
                                    break;

                                // Versions no installed product reports are skipped.
                                if (rp.ProductFor == CyraVel.Dto.Enums.ProductFor.AutoCAD &&
                                    ProductStorage.Autocad.All(a => !a.ExternalVersion.Equals(availProductExternalVersion)))
                                    continue;
                                if (rp.ProductFor == CyraVel.Dto.Enums.ProductFor.Revit &&
                                    ProductStorage.Revit.All(a => !a.ExternalVersion.Equals(availProductExternalVersion)))
                                    continue;
                                
                                // May return null, when building the entry threw; the error is
                                // already recorded.
                                var mp = GetModPlusPluginFromDto(rp, availProductExternalVersion, localPlugins);
                                if (mp != null)
                                {
                                    lock (_pluginsLock)
                                    {
                                        AddActivePlugin(mp);
                                        InsertPluginToCollection(mp);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The label names the plugin that failed, and the loop continues with the
                        // next one.
                        LoadPluginsExceptions.Add(new Tuple<string, Exception>($"Error on load plugin: {rp.Name}", ex));
                    }
                }

                // Only local files not matched to a catalogue entry remain, for example plugins
                // missing from the remote list.
                foreach (var localPlugin in localPlugins)
                {
                    if (AppCancellationTokenSource.IsCancellationRequested)
                        break;
                    // GetPluginFromFile returns null for files it cannot map to an installed
                    // product, or when it throws.
                    var mp = GetPluginFromFile(localPlugin.File);
                    if (mp != null)
                    {
                        AddActivePlugin(mp);
                        InsertPluginToCollection(mp);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-plugin loop, such as a missing Functions
                // directory.
                LoadPluginsExceptions.Add(new Tuple<string, System.Exception>($"Error in method {nameof(LoadAllPlugins)}()", ex));
            }
        }

        /// <summary>
        /// Every plugin added to the catalogue goes through here, so DisplayPluginsCount stays
        /// correct when IsVisible changes later.
        /// </summary>
        private void InsertPluginToCollection(ModPlusPlugin plugin)
        {
            // The handler lives as long as the plugin and re-raises the count on each IsVisible
            // change.
            plugin.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(ModPlusPlugin.IsVisible))
                    OnPropertyChanged(nameof(DisplayPluginsCount));
            };
            // New plugins are inserted at the front, so the list ends up in reverse loading order.
            Plugins.Insert(0, plugin);
            OnPropertyChanged(nameof(DisplayPluginsCount));
        }

        private ModPlusPlugin GetModPlusPluginFromDto(
            FunctionDto pluginDto, 
            string availProductExternalVersion,
            IList<LocalPluginFile> localPlugins)
        {
            // Builds a catalogue entry from a remote DTO for one host version and marks it
            // installed when a matching local DLL is found. Any exception is recorded and yields
            // null.
            try
            {
                // HasIcon is true because catalogue entries get icon addresses; entries built from
                // local files set it to false.
                var mp = new ModPlusPlugin(this) { HasIcon = true };
                {
                    mp.Name = pluginDto.Name;
                    mp.ProductFor = ConvertProduct(pluginDto.ProductFor);
                    mp.AvailProductExternalVersion = availProductExternalVersion;
                    mp.LName = Language.GetPluginLocalName(pluginDto.Name);
                    mp.Description = Language.GetPluginShortDescription(pluginDto.Name);
                    // The cast truncates any fractional price toward zero; for example, 99.9
                    // becomes 99.
                    mp.PriceRub = (int)pluginDto.Price;
                    mp.LastVersion = pluginDto.Version;
                    mp.VideoUrls = pluginDto.VideoUrls ?? new List<string>();
                    mp.CanAddToRibbon = pluginDto.CanAddToRibbon;
                    // Both icon addresses follow a fixed pattern from the plugin name, with 32x32
                    // and 16x16 suffixes.
                    mp.BigIconUri = $"https://vendor.example/images/Icons/{pluginDto.Name}_32x32.png";
                    mp.SmallIconUri = $"https://vendor.example/images/Icons/{pluginDto.Name}_16x16.png";
                    // The video button appears only when the DTO lists at least one video.
                    if (pluginDto.VideoUrls != null)
                        mp.BtVideoVisibility = pluginDto.VideoUrls.Any() ? Visibility.Visible : Visibility.Collapsed;
                    else
                        mp.BtVideoVisibility = Visibility.Collapsed;
                    // Hidden rather than Collapsed for free plugins, so the button keeps its
                    // layout space. ChangePluginsBuyVisibility may change it again after
                    // authorization.
                    mp.BtBuyVisibility =
                        Convert.ToDouble(pluginDto.Price) > 0 ? Visibility.Visible : Visibility.Hidden;

                    // Определяем локально установленную версию
                    var hasPlugin = false;
                    // Takes the first local file with the same name and product version.
                    for (var i = 0; i < localPlugins.Count; i++)
                    {
                        var localPlugin = localPlugins[i];
                        // Renga entries pass an empty version, which matches local Renga files,
                        // whose product version is empty too.
                        if (localPlugin.Name == mp.Name &&
                            localPlugin.ProductVersion == mp.AvailProductExternalVersion)
                        {
                            hasPlugin = true;
                            // An unparsable or missing FileVersion throws here, and the whole
                            // entry is recorded as an error.
                            mp.Version = Version.Parse(FileVersionInfo.GetVersionInfo(localPlugin.File).FileVersion);
                            mp.Path = localPlugin.File;
                            // Removing the matched file keeps it from being loaded a second time
                            // as a local-only plugin in LoadAllPlugins.
                            localPlugins.RemoveAt(i);
                            break;
                        }
                    }

                    // Installed entries show the on/off control; entries that are not installed
                    // show the download button.
                    if (hasPlugin)
                    {
                        mp.OnOffVisibility = Visibility.Visible;
                        mp.BtDownloadVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        mp.OnOffVisibility = Visibility.Collapsed;
                        mp.BtDownloadVisibility = Visibility.Visible;
                    }

                    // Compares the installed version with LastVersion.
                    var hasNewVersion = mp.HasNewVersion();
                    mp.NewVersionVisibility = hasNewVersion ? Visibility.Visible : Visibility.Collapsed;
                    
                    // Restores the stored on/off state without running the setter's side effects.
                    mp.SetOnOffWithoutSetterLogic(ModPlusAPI.RegistryData.Plugins.GetPluginOnOff(mp.Name, mp.AvailProductExternalVersion));
                    // Visibility follows the current filter right away, so items appear filtered
                    // while loading is still going on.
                    mp.IsVisible = FunctionsFilter(mp);
                }
                return mp;
            }
            catch (Exception ex)
            {
                // The recorded label is a fixed text.
                LoadPluginsExceptions.Add(new Tuple<string, System.Exception>("Error in method GetModPlusFunctionFromXmlElement()", ex));
                return null;
            }
        }

        /// <summary>
        /// Used when the remote catalogue is unavailable: builds an entry for every DLL under
        /// Functions that maps to an installed product.
        /// </summary>
        private void LoadOnlyLocalPlugins()
        {
            // Directory.GetFiles throws when Functions does not exist; the exception reaches
            // LoadPluginsAndAuthorization's catch.
            var localPlugins = Directory.GetFiles(
                Path.Combine(ModPlusAPI.Constants.CurrentDirectory, "Functions"),
                "*.dll",
                SearchOption.AllDirectories);

            foreach (var localPlugin in localPlugins)
            {
                // Skips files that vanished between listing and processing.
                if (File.Exists(localPlugin))
                {
                    if (AppCancellationTokenSource.IsCancellationRequested)
                        break;

                    // Each plugin is built and added under _pluginsLock, because this runs on a
                    // pool thread.
                    lock (_pluginsLock)
                    {
                        var mp = GetPluginFromFile(localPlugin);
                        if (mp != null)
                        {
                            // Visibility is set from the current filter before the plugin enters
                            // the collections.
                            mp.IsVisible = FunctionsFilter(mp);
                            AddActivePlugin(mp);
                            InsertPluginToCollection(mp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives product, name and product version from the file's location and name. Returns
        /// null when the file does not map to an installed product or any step throws.
        /// </summary>
        private ModPlusPlugin GetPluginFromFile(string file)
        {
            try
            {
                // Local-only entries have no icon addresses, hence HasIcon false.
                var mp = new ModPlusPlugin(this) {HasIcon = false};
                var pluginName = Path.GetFileNameWithoutExtension(file);
                // The product is the name of the folder two levels up. For example,
                // Functions\Revit\mpX\mpX_V1.dll gives Revit.
                var product = new DirectoryInfo(Path.GetDirectoryName(file)).Parent.Name;
                string name;
                string productVersion;
                // A name with an underscore is read as name_version, the AutoCAD and Revit file
                // pattern. A name without one is treated as a Renga plugin.
                if (pluginName.Contains('_'))
                {
                    // Поиск среди локально добавленных плагинов
                    name = pluginName.Split(new[] { '_' })[0];
                    // Only the first two underscore-separated parts are used; for example, a_b_c
                    // gives name a and version b.
                    productVersion = pluginName.Split(new[] { '_' })[1];
                    // The version must be reported by an installed product of that family,
                    // otherwise the file is ignored.
                    if (product == "AutoCAD")
                    {
                        if(ProductStorage.Autocad.All(a => !a.ExternalVersion.Equals(productVersion)))
                            return null;
                    }
                    else
                    {
                        if (product == "Revit")
                        {
                            if (ProductStorage.Revit.All(a => !a.ExternalVersion.Equals(productVersion)))
                                return null;
                        }
                        else
                            return null;
                    }
                }
                else
                {
                    // Files without a version part are ignored unless Renga is installed. The
                    // product still comes from the folder name.
                    if (ProductStorage.Renga.Count == 0)
                        return null;
                    name = pluginName;
                    productVersion = string.Empty;
                }

                // ConvertProduct throws for folder names other than the three products, and the
                // catch turns that into null.
                mp.ProductFor = ConvertProduct(product);
                mp.AvailProductExternalVersion = productVersion;
                mp.Name = name;
                mp.LName = Language.GetPluginLocalName(name);
                mp.Description = Language.GetPluginShortDescription(name);
                // An unparsable FileVersion also ends in the catch and yields null.
                mp.Version = Version.Parse(FileVersionInfo.GetVersionInfo(file).FileVersion);
                mp.Path = file;
                // Local-only plugins have no DTO flag, so ribbon eligibility comes from the fixed
                // name list in GetCanAddToRibbon.
                mp.CanAddToRibbon = GetCanAddToRibbon(name);
                mp.SetOnOffWithoutSetterLogic(ModPlusAPI.RegistryData.Plugins.GetPluginOnOff(name, productVersion));
                mp.OnOffVisibility = Visibility.Visible;
                mp.NewVersionVisibility = Visibility.Collapsed;
                mp.BtBuyVisibility = Visibility.Hidden;
                mp.BtVideoVisibility = Visibility.Collapsed;
                mp.BtDownloadVisibility = Visibility.Collapsed;
                // A local-only entry is marked installed, with no buy, video, download or
                // new-version indicators.
                return mp;
            }
            catch
            {
                // Every failure is silent; the file simply does not appear in the catalogue.
                return null;
            }
        }

        /// <summary>
        /// Returns false for the two named plugins and true for every other name.
        /// </summary>
        private bool GetCanAddToRibbon(string pluginName)
        {
            var r = pluginName == "mpESKD" || pluginName == "mprTools";
            if (r) return false;
            return true;
        }

        /// <summary>
        /// Returns every type the assembly defines. On a partial load failure it returns those that
        /// did load, dropping the null slots of ReflectionTypeLoadException.Types.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // ReflectionTypeLoadException.Types holds null for each type that failed to load,
                // so the nulls are filtered out.
                return e.Types.Where(t => t != null);
            }
        }

        #endregion

        #region AllPlugins

        /// <summary>
        /// Installs every catalogue plugin that has no local path as one downloaded package, after
        /// a connection check and confirmation, then offers to rebuild a menu.
        /// </summary>
        private async void InstallAllPlugins()
        {
            // Without a connection the user is told and nothing is downloaded.
            if (!await App.HasAllConnections(3))
            {
                await DialogManager.ShowMessageAsync(
                    _parentWindow, 
                    Language.GetItem(App.LangItem, "header69"), 
                    string.Empty);
                return;
            }

            // The task is awaited first and its Result read afterwards.
            var quest = QuestionToUserAsync(
                Language.GetItem(App.LangItem, "msg16"), 
                string.Empty);
            await quest;
            if (quest.Result != MessageDialogResult.Affirmative)
                return;

            // Null until the progress dialog opens, so the catch only closes a dialog that exists.
            var dialogMessageController = (ProgressDialogController)null;

            // Collects the localized names of plugins whose package was unpacked but whose DLL was
            // not found afterwards.
            var hasNotInstalled = string.Empty;
            try
            {
                // List of functions to install
                var pluginsToInstall = Plugins.Where(f => string.IsNullOrEmpty(f.Path)).ToList();
                // Plugins whose Path is empty are the ones not installed. If there are none the
                // method returns, and the finally still cleans the installation directory.
                if (!pluginsToInstall.Any())
                    return;

                // The negative button text is set, but the progress dialog below is opened as not
                // cancelable.
                var dialogSettings = new MetroDialogSettings
                {
                    NegativeButtonText = Language.GetItem(App.LangItem, "b10"),
                    AnimateShow = true,
                    AnimateHide = true,
                    DialogTitleFontSize = 20
                };
                
                // Opened once and reused for downloading, installing and reporting.
                dialogMessageController = await DialogManager.ShowProgressAsync(
                    _parentWindow,
                    Language.GetItem(App.LangItem, "ftp20"),
                    string.Empty, 
                    false,
                    dialogSettings);

                // Pairs each plugin with its expected package file name.
                var pluginInstallItems = new List<PluginInstallItem>(pluginsToInstall.Select(p=> new PluginInstallItem(p)));
                foreach (var pluginInstallItem in pluginInstallItems)
                {
                    var mp = pluginInstallItem.ModPlusPlugin;
                    // AutoCAD and Revit packages are named name_version_lastversion.mpif, and
                    // Renga packages name_lastversion.mpif. A plugin of any other product keeps an
                    // empty name and is skipped by both downloaders.
                    if (mp.ProductFor == ModPlusAPI.Enums.SupportedProduct.AutoCAD ||
                        mp.ProductFor == ModPlusAPI.Enums.SupportedProduct.Revit)
                        pluginInstallItem.InstallationFile = $"{mp.Name}_{mp.AvailProductExternalVersion}_{mp.LastVersion}.mpif";
                    else if(mp.ProductFor == ModPlusAPI.Enums.SupportedProduct.Renga)
                        pluginInstallItem.InstallationFile = $"{mp.Name}_{mp.LastVersion}.mpif";
                }

                // A fresh GUID-named subfolder of the installation directory receives the package
                // and its extracted files.
                var installationDirectory = GetRandomInstallationDirectory();
                
                // The combined package gets a GUID file name inside that folder.
                var packageFile = Path.Combine(installationDirectory, $"{Guid.NewGuid()}.zip");
                // try to download from storage
                if (!await DownloadPluginsFromStorage(packageFile, pluginInstallItems, dialogMessageController))
                {
                    // download from service
                    await DownloadPluginsFromService(packageFile, pluginInstallItems, dialogMessageController);
                }

                // Brief pause before extraction.
                await Task.Delay(10);

                // Throws if no package was written, for example when the service download failed;
                // the catch then closes the dialog and shows the error.
                ZipFile.ExtractToDirectory(packageFile, installationDirectory);
                // The progress range switches from download progress to one step per plugin.
                dialogMessageController.Minimum = 0;
                dialogMessageController.Maximum = pluginInstallItems.Count;
                dialogMessageController.SetTitle(Language.GetItem(App.LangItem, "ftp22"));
                // Lets pending window messages be processed so the dialog repaints during the
                // synchronous install loop.
                System.Windows.Forms.Application.DoEvents();
                var k = 0;
                var productsOfInstalledPlugins = new List<ModPlusAPI.Enums.SupportedProduct>();
                // Each plugin is installed from its own file inside the extracted package, matched
                // by exact file name.
                foreach (var pluginInstallItem in pluginInstallItems)
                {
                    k++;
                    var mp = pluginInstallItem.ModPlusPlugin;
                    dialogMessageController.SetMessage($"{mp.LName} {mp.AvailProductExternalVersion}");
                    dialogMessageController.SetProgress(k);
                    System.Windows.Forms.Application.DoEvents();

                    // включаем эти плагины в состав установки
                    var selectedInstallationFile = Directory.EnumerateFiles(
                            installationDirectory, 
                            "*.mpif", 
                            SearchOption.TopDirectoryOnly)
                        .FirstOrDefault(f => Path.GetFileName(f) == pluginInstallItem.InstallationFile);
                    // A plugin whose file is not in the package is neither installed nor listed as
                    // failed.
                    if (!string.IsNullOrEmpty(selectedInstallationFile) && File.Exists(selectedInstallationFile))
                    {
                        try
                        {
                            // Extracts into the current directory. An access problem only sets
                            // App.NeedToReloadWithAdminRights.
                            InstallMpifNoCatch(new[] { selectedInstallationFile });
                            // The DLL path is derived from product, name and version, because one
                            // package may hold files for several versions.
                            var installedFile = FindInstalledFile(mp);
                            // Success is judged by the DLL existing after extraction, not by
                            // extraction completing without error.
                            if (File.Exists(installedFile))
                            {
                                mp.Path = installedFile;
                                mp.BtDownloadVisibility = Visibility.Collapsed;
                                mp.OnOffVisibility = Visibility.Visible;
                                mp.Version = Version.Parse(FileVersionInfo.GetVersionInfo(installedFile).FileVersion);
                                mp.NewVersionVisibility = Visibility.Collapsed;
                                mp.SavePluginToRegistry();
                                productsOfInstalledPlugins.Add(mp.ProductFor);
                                AddActivePlugin(mp);
                                continue;
                            }

                            // Listed as not installed when the package was extracted but the
                            // expected DLL is missing.
                            hasNotInstalled += $"{mp.LName}{Environment.NewLine}";
                        }
                        catch (Exception exception)
                        {
                            // An exception for one plugin shows its message in the dialog and the
                            // loop moves on.
                            dialogMessageController.SetMessage(exception.Message);
                        }
                    }
                }

                // The dialog closes before any message boxes, so they are not hidden behind it.
                await dialogMessageController.CloseAsync();

                if (!string.IsNullOrEmpty(hasNotInstalled))
                {
                    MessageBox.Show(string.Format(Language.GetItem(App.LangItem, "ftp29"), hasNotInstalled));
                }

                // The menu offer concerns only AutoCAD and Revit. Installs that only touched Renga
                // skip the question.
                if (productsOfInstalledPlugins.Any())
                {
                    // Asks once, whatever the number of products installed.
                    if (productsOfInstalledPlugins.Any(p => p != ModPlusAPI.Enums.SupportedProduct.Renga) &&
                        MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg24")))
                    {
                        // AutoCAD takes precedence: when both were installed, only the AutoCAD
                        // menu is rebuilt.
                        if (productsOfInstalledPlugins.Any(p => p == ModPlusAPI.Enums.SupportedProduct.AutoCAD))
                        {
                            // Set through the field plus a notification, so the setter does not
                            // load the stored menu before the rebuild below replaces it.
                            _autodeskProductForMenu = ModPlusAPI.Enums.SupportedProduct.AutoCAD;
                            OnPropertyChanged(nameof(AutodeskProductForMenu));
                            await BuildMenuForCurrentSupportedProduct(ModPlusAPI.Enums.SupportedProduct.AutoCAD, false);
                        }
                        else if (productsOfInstalledPlugins.Any(p => p == ModPlusAPI.Enums.SupportedProduct.Revit))
                        {
                            _autodeskProductForMenu = ModPlusAPI.Enums.SupportedProduct.Revit;
                            OnPropertyChanged(nameof(AutodeskProductForMenu));
                            await BuildMenuForCurrentSupportedProduct(ModPlusAPI.Enums.SupportedProduct.Revit, false);
                        }
                    }
                }
                // Active-list visibility is refreshed even when no menu was rebuilt.
                ChangeActivePluginsVisibility();
            }
            catch (Exception exception)
            {
                // Closes the progress dialog if it opened before showing the error.
                if (dialogMessageController != null)
                    await dialogMessageController.CloseAsync();
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The whole installation directory is emptied afterwards, including the random
                // subfolder and package, whatever the outcome.
                try
                {
                    if (Directory.Exists(ModPlusAPI.Constants.InstallationDirectory))
                    {
                        var di = new DirectoryInfo(ModPlusAPI.Constants.InstallationDirectory);
                        foreach (var fi in di.GetFiles())
                        {
                            fi.Delete();
                        }
                        foreach (var dri in di.GetDirectories())
                        {
                            dri.Delete(true);
                        }
                    }
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Pairs a plugin with the package file name expected for it. An empty InstallationFile
        /// means that plugin is skipped by the downloaders.
        /// </summary>
        internal class PluginInstallItem
        {
            public PluginInstallItem(ModPlusPlugin modPlusPlugin)
            {
                ModPlusPlugin = modPlusPlugin;
            }

            public ModPlusPlugin ModPlusPlugin { get; }

            /// <summary>
            /// Set by InstallAllPlugins from product, name and versions.
            /// </summary>
            public string InstallationFile { get; set; }
        }

        /// <summary>
        /// Установка или обновление плагина
        /// </summary>
        public async void InstallPlugin(ModPlusPlugin plugin)
        {
            // Null until the progress dialog opens. The catch closes it only if it was opened.
            ProgressDialogController controller = null;
            var installationFile = string.Empty;
            try
            {
                // Without a connection, an alert is shown and nothing else happens.
                if (!await App.HasAllConnections(3))
                {
                    MessageBox.Show(Language.GetItem(App.LangItem, "header69"), MessageBoxIcon.Alert);
                    return;
                }
                var dialogSettings = new MetroDialogSettings
                {
                    NegativeButtonText = Language.GetItem(App.LangItem, "b10"),
                    AnimateShow = true,
                    AnimateHide = true,
                    DialogTitleFontSize = 20
                };

                // The dialog title combines the install caption with the plugin's localized name
                // and host version.
                controller = await DialogManager.ShowProgressAsync(
                    _parentWindow,
                    Language.GetItem(App.LangItem, "ftp22") + " " + plugin.LName + " " +
                    plugin.AvailProductExternalVersion,
                    string.Empty,
                    false,
                    dialogSettings);
                // The short delays below only pace the progress messages.
                await Task.Delay(500);
                controller.SetIndeterminate();
                await Task.Delay(300);

                // The server-side file name, built with the same rule as in InstallAllPlugins.
                var mpifName = string.Empty;
                if (plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.AutoCAD ||
                    plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.Revit)
                    mpifName = $"{plugin.Name}_{plugin.AvailProductExternalVersion}_{plugin.LastVersion}.mpif";
                else if(plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.Renga)
                    mpifName = $"{plugin.Name}_{plugin.LastVersion}.mpif";

                // The local file always uses the three-part name, even for Renga. For example, a
                // Renga plugin P with LastVersion 1.0 is requested as P_1.0.mpif and saved as
                // P__1.0.mpif, because its host version is empty.
                installationFile = Path.Combine(
                    ModPlusAPI.Constants.InstallationDirectory, 
                    $"{plugin.Name}_{plugin.AvailProductExternalVersion}_{plugin.LastVersion}.mpif");

                controller.SetMessage(Language.GetItem(App.LangItem, "ftp23"));
                await Task.Delay(300);
                controller.SetMessage(Language.GetItem(App.LangItem, "ftp24"));
                await Task.Delay(300);

                // Both clients are disposed when the block ends, after the download is written.
                using (var storageClient = StorageApiClient.CreateClient())
                using (var apiClient = await UpdateApiClient.CreateClientAsync())
                {
                    // The storage service is asked first, by product, host version, name and
                    // latest version.
                    var stream = await storageClient.DownloadPluginMpif(
                        plugin.ProductFor.ToString(), 
                        plugin.AvailProductExternalVersion, 
                        plugin.Name, 
                        plugin.LastVersion.ToString());
                    // The update API is tried only when storage returns no stream, using the
                    // server-side file name.
                    if(stream == null)
                        stream = await apiClient.DownloadInstallationFile(mpifName);

                    if (stream != null)
                    {
                        // FileMode.Create replaces any leftover file with the same name.
                        using (var fileStream = new FileStream(installationFile, FileMode.Create))
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            await stream.CopyToAsync(fileStream);
                        }

                        stream.Dispose();
                    }
                }

                await Task.Delay(300);
                var installedFile = string.Empty;
                // A missing file means neither source delivered the package.
                if (File.Exists(installationFile))
                {
                    controller.SetMessage(Language.GetItem(App.LangItem, "ftp25"));
                    // Extracts into the current directory. An access failure only sets the
                    // admin-rights flag checked below.
                    InstallMpifNoCatch(new[] { installationFile });
                    // Success is judged by the expected DLL existing afterwards.
                    installedFile = FindInstalledFile(plugin);
                    if (File.Exists(installedFile))
                    {
                        controller.SetMessage(Language.GetItem(App.LangItem, "ftp26"));
                        await Task.Delay(300);
                        plugin.Path = installedFile;
                        plugin.BtDownloadVisibility = Visibility.Collapsed;
                        plugin.OnOffVisibility = Visibility.Visible;
                        plugin.Version = Version.Parse(FileVersionInfo.GetVersionInfo(installedFile).FileVersion);
                        plugin.NewVersionVisibility = Visibility.Collapsed;
                        plugin.SavePluginToRegistry();
                        AddActivePlugin(plugin);
                        // After a successful install the user may rebuild the standard menu for
                        // the plugin's product without a second confirmation.
                        if (MessageBox.ShowYesNo(Language.GetItem(App.LangItem, "msg24")))
                        {
                            await BuildMenuForCurrentSupportedProduct(plugin.ProductFor, false);
                        }
                    }
                }
                else
                {
                    // Shown when the download produced no file; the ftp28 message below follows as
                    // well.
                    MessageBox.Show(Language.GetItem(App.LangItem, "ftp27"), MessageBoxIcon.Alert);
                }

                // Also true after a failed download, because installedFile is still empty then.
                if (!File.Exists(installedFile))
                {
                    // When extraction hit an access problem, the restart check runs before the
                    // failure message.
                    if (App.NeedToReloadWithAdminRights)
                        App.CheckNeedToRestart();
                    MessageBox.Show(
                        string.Format(Language.GetItem(App.LangItem, "ftp28"), plugin.LName + " " + plugin.AvailProductExternalVersion));
                }

                // Active-list visibility is refreshed whether or not the install succeeded.
                ChangeActivePluginsVisibility();
                await controller.CloseAsync();
            }
            catch (Exception exception)
            {
                if (controller != null)
                    await controller.CloseAsync();
                ExceptionBox.Show(exception);
            }
            finally
            {
                // Only the downloaded package file is deleted, not the whole installation
                // directory.
                try
                {
                    if (File.Exists(installationFile))
                        File.Delete(installationFile);
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Downloads every package file from the storage service into a temporary folder and zips
        /// the folder into packageFile. Returns true only when every file arrived and the zip was
        /// written.
        /// </summary>
        private async Task<bool> DownloadPluginsFromStorage(
            string packageFile,
            List<PluginInstallItem> pluginInstallItems, 
            ProgressDialogController controller)
        {
            // The folder name is taken from the unique name Path.GetTempFileName produces, without
            // its extension.
            var temp = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetTempFileName()));
            Directory.CreateDirectory(temp);

            try
            {
                // Items without an installation file name are dropped. The filtered list is local
                // to this method and does not change the caller's list.
                pluginInstallItems = pluginInstallItems.Where(i => !string.IsNullOrEmpty(i.InstallationFile)).ToList();
                using (var storageClient = StorageApiClient.CreateClient())
                {
                    // Progress runs from 1 to the number of files.
                    controller.Minimum = 0;
                    controller.Maximum = pluginInstallItems.Count;
                    var downloaded = 0;
                    // Downloads sequentially; the first missing file ends the loop.
                    while (downloaded < pluginInstallItems.Count)
                    {
                        var pluginInstallItem = pluginInstallItems[downloaded];

                        controller.SetMessage($"{downloaded + 1}/{pluginInstallItems.Count}");
                        controller.SetProgress(downloaded + 1);

                        var stream = await storageClient.DownloadPluginMpif(
                            pluginInstallItem.ModPlusPlugin.ProductFor.ToString(),
                            pluginInstallItem.ModPlusPlugin.AvailProductExternalVersion,
                            pluginInstallItem.ModPlusPlugin.Name,
                            pluginInstallItem.ModPlusPlugin.LastVersion.ToString());
                        // The stream is rewound before copying, so it is written from its start.
                        if (stream != null)
                        {
                            stream.Seek(0, SeekOrigin.Begin);
                            using (var fileStream = new FileStream(
                                       Path.Combine(temp, pluginInstallItem.InstallationFile), FileMode.Create))
                            {
                                stream.Position = 0;
                                await stream.CopyToAsync(fileStream);
                            }

                            stream.Dispose();
                        }
                        else
                        {
                            // One missing file makes the whole storage attempt fail. Files already
                            // downloaded are discarded when the temporary folder is deleted.
                            return false;
                        }

                        downloaded++;
                    }
                }
                // CreateFromDirectory throws if packageFile already exists; the catch then returns
                // false.
                ZipFile.CreateFromDirectory(temp, packageFile);
                return true;
            }
            catch
            {
                // Any exception counts as failure, and the caller falls back to
                // DownloadPluginsFromService.
                return false;
            }
            finally
            {
                // The temporary folder is always deleted, and errors while deleting are ignored.
                try
                {
                    Directory.Delete(temp, true);
                }
                catch
                {
                    // ignore
                }
            }
        }

        /// <summary>
        /// Asks the update service for a single package holding all requested files and writes it
        /// to packageFile, reporting percentage progress. Exceptions reach InstallAllPlugins'
        /// catch.
        /// </summary>
        private async Task DownloadPluginsFromService(
            string packageFile, 
            List<PluginInstallItem> pluginInstallItems, 
            ProgressDialogController controller)
        {
            // This path reports a percentage, so the range is 0 to 100.
            controller.Minimum = 0;
            controller.Maximum = 100;

            using (var apiClient = await UpdateApiClient.CreateClientAsync())
            {
                // The download address comes from the API client; HttpClientDownloadWithProgress
                // does the transfer.
                var url = apiClient.GetUrlForDownloadInstallationPackageWithProgress();
                var client = new HttpClientDownloadWithProgress(apiClient, url, packageFile);
                // Shows downloaded and total size in readable units. The percentage is applied
                // only when the total size is known.
                client.ProgressChanged += (size, downloaded, percentage) =>
                {
                    controller.SetMessage($"{GetBytesReadable(downloaded)}/{GetBytesReadable(size)}");
                    if (percentage.HasValue)
                        controller.SetProgress(percentage.Value);
                };
                // Only non-empty installation file names are requested.
                var filesToDownload = pluginInstallItems
                    .Where(p => !string.IsNullOrEmpty(p.InstallationFile))
                    .Select(p => p.InstallationFile).ToArray();

                // Completes when the package has been written to packageFile.
                await client.StartDownloadInstallationPackage(filesToDownload);
                
            }
        }

        /// <summary>
        /// The enable and disable commands both go through OnOffAllDisplayPlugins.
        /// </summary>
        private void EnableAllDisplayPlugins() => OnOffAllDisplayPlugins(true);

        private void DisableAllDisplayPlugins() => OnOffAllDisplayPlugins(false);

        /// <summary>
        /// Switches every visible plugin of the current sort product and version to the given state
        /// and stores it. Plugins already in that state are left alone.
        /// </summary>
        private void OnOffAllDisplayPlugins(bool onOf)
        {
            // Only plugins the user can currently see are affected, so search and price filters
            // narrow the change.
            foreach (var function in Plugins.Where(f => f.IsVisible))
            {
                // The product and version checks repeat what FunctionsFilter requires of visible
                // plugins.
                if (function.ProductFor.Equals(SupportedProductForSort) &&
                    function.AvailProductExternalVersion.Equals(AutodeskProductVersionForSort) &&
                    function.OnOff != onOf)
                {
                    // без прогрузки логики
                    function.SetOnOffWithoutSetterLogic(onOf);
                    // Stored right away, because the setter that would normally persist the change
                    // is bypassed.
                    function.SavePluginToRegistry();
                }
            }
        }

        /// <summary>Нахождение установленного плагина
        /// Это необходимо для корректного отображения информации
        /// в случае, если mpif-файл содержал более одной версии модуля (Autocad/Revit)</summary>
        private static string FindInstalledFile(ModPlusPlugin plugin)
        {
            // Returns the DLL path an installed plugin should have:
            // Functions\<product>\<name>\<name>_<host version>.dll for AutoCAD and Revit, and
            // <name>.dll for Renga, under the current directory. Returns an empty string when that
            // file does not exist.
            if (plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.AutoCAD)
            {
                // AutoCAD module
                var fileAutoCadModule = Path.Combine(
                    ModPlusAPI.Constants.CurrentDirectory,
                    "Functions",
                    "AutoCAD",
                    plugin.Name,
                    $"{plugin.Name}_{plugin.AvailProductExternalVersion}.dll");
                // Only the exact host version's DLL counts, even when the package held several.
                if (File.Exists(fileAutoCadModule))
                    return fileAutoCadModule;
            }

            if (plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.Revit)
            {
                // Revit module
                var fileRevitModule = Path.Combine(
                    ModPlusAPI.Constants.CurrentDirectory,
                    "Functions",
                    "Revit",
                    plugin.Name,
                    $"{plugin.Name}_{plugin.AvailProductExternalVersion}.dll");
                if (File.Exists(fileRevitModule))
                    return fileRevitModule;
            }

            if (plugin.ProductFor == ModPlusAPI.Enums.SupportedProduct.Renga)
            {
                // Renga module
                var fileRengaModule = Path.Combine(
                    ModPlusAPI.Constants.CurrentDirectory,
                    "Functions",
                    "Renga",
                    plugin.Name,
                    $"{plugin.Name}.dll");
                if (File.Exists(fileRengaModule))
                    return fileRengaModule;
            }

            // Callers pass this to File.Exists, which returns false for an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Проверка активности кнопки Купить для платных плагинов
        /// </summary>
        private void ChangePluginsBuyVisibility(UserInfoResponseDto userInfo)
        {
            // Does nothing while Plugins has not been created.
            if (Plugins != null)
            {
                foreach (var plugin in Plugins)
                {
                    // Paid plugins hide the buy button when the user bought that name for that
                    // host version. Free plugins always hide it.
                    if (Convert.ToDouble(plugin.PriceRub) > 0)
                    {
                        plugin.BtBuyVisibility = UserInfoService.IsFunctionBought(
                            plugin.Name,
                            plugin.AvailProductExternalVersion,
                            userInfo)
                            ? Visibility.Hidden 
                            : Visibility.Visible;
                    }
                    else
                        plugin.BtBuyVisibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Maps the DTO product enum to the API product enum. Any other value throws
        /// ArgumentOutOfRangeException, which GetModPlusPluginFromDto records as a load error.
        /// </summary>
        private static ModPlusAPI.Enums.SupportedProduct ConvertProduct(CyraVel.Dto.Enums.ProductFor productFor) =>
            productFor switch
            {
                CyraVel.Dto.Enums.ProductFor.AutoCAD => ModPlusAPI.Enums.SupportedProduct.AutoCAD,
                CyraVel.Dto.Enums.ProductFor.Revit => ModPlusAPI.Enums.SupportedProduct.Revit,
                CyraVel.Dto.Enums.ProductFor.Renga => ModPlusAPI.Enums.SupportedProduct.Renga,
                _ => throw new ArgumentOutOfRangeException(nameof(productFor), productFor, null)
            };

        /// <summary>
        /// Maps a product folder name to the API enum, matching exact letter case. Any other name
        /// throws, which GetPluginFromFile turns into null.
        /// </summary>
        private static ModPlusAPI.Enums.SupportedProduct ConvertProduct(string productFor) =>
            productFor switch
            {
                "AutoCAD" => ModPlusAPI.Enums.SupportedProduct.AutoCAD,
                "Revit" => ModPlusAPI.Enums.SupportedProduct.Revit,
                "Renga" => ModPlusAPI.Enums.SupportedProduct.Renga,
                _ => throw new ArgumentOutOfRangeException(nameof(productFor), productFor, null)
            };

        #region Helpers

        /// <summary>
        /// Creates a new GUID-named subfolder of the installation directory on every call. It is
        /// removed when the installation directory is emptied.
        /// </summary>
        private static string GetRandomInstallationDirectory()
        {
            var result = Path.Combine(ModPlusAPI.Constants.InstallationDirectory, Guid.NewGuid().ToString());
            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// A null size, for example an unknown total while downloading, is shown as "0.00".
        /// </summary>
        private string GetBytesReadable(long? i)
        {
            if (i != null)
                return GetBytesReadable(i.Value);
            return "0.00";
        }

        /// <summary>
        /// Picks the largest binary unit the absolute size reaches. Each branch shifts by ten bits
        /// less than the unit needs, and the final division by 1024 supplies the last step with a
        /// fractional part.
        /// </summary>
        private string GetBytesReadable(long i)
        {
            // Get absolute value
            var absoluteI = i < 0 ? -i : i;
            // Determine the suffix and readable value
            string suffix;
            // Holds the value after the shift; the division by 1024 below gives up to three
            // decimal places.
            double readable;
            // Cases are tested from the largest threshold down, so the first one reached wins.
            switch (absoluteI)
            {
                // Exabyte
                case >= 0x1000000000000000:
                    // Exabyte branch: shifted by 50, then divided by 1024 below.
                    suffix = "EB";
                    readable = i >> 50;
                    break;
                // Petabyte
                case >= 0x4000000000000:
                    suffix = "PB";
                    readable = i >> 40;
                    break;
                // Terabyte
                case >= 0x10000000000:
                    suffix = "TB";
                    readable = i >> 30;
                    break;
                // Gigabyte
                case >= 0x40000000:
                    suffix = "GB";
                    readable = i >> 20;
                    break;
                // Megabyte
                case >= 0x100000:
                    suffix = "MB";
                    readable = i >> 10;
                    break;
                // Kilobyte
                case >= 0x400:
                    suffix = "KB";
                    readable = i;
                    break;
                default:
                    // Below 1024 the value is printed as whole bytes; for example, 512 gives "512
                    // B".
                    return i.ToString("0 B"); // Byte
            }
            // Example: 1536 bytes reaches the KB branch with readable 1536, and 1536/1024 gives
            // 1.5. For 3,145,728 bytes, the MB branch shifts right by 10 to 3072, and dividing by
            // 1024 gives 3.
            readable /= 1024;

            // The format keeps up to three decimals followed by a space, so the examples above
            // become "1.5 KB" and "3 MB".
            return readable.ToString("0.### ") + suffix;
        }
        #endregion

        #endregion

        #region Authorization

        /// <summary>
        /// Set by ProcessUserInfo; empty when no user is authorized.
        /// </summary>
        private string _userName;

        public string UserName
        {
            get => _userName;
            set
            {
                if (Equals(value, _userName))
                    return;
                _userName = value;
                OnPropertyChanged();
            }
        }

        private bool _isUserAuthorized;

        /// <summary>
        /// Equal values raise no notification. Set by ProcessUserInfo, and set to false when
        /// startup authorization throws.
        /// </summary>
        public bool IsUserAuthorized
        {
            get => _isUserAuthorized;
            set
            {
                if (Equals(value, _isUserAuthorized))
                    return;
                _isUserAuthorized = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A new AsyncCommand on each read, wrapping AuthorizationAsync.
        /// </summary>
        public ICommand AuthorizationCommand => new AsyncCommand(AuthorizationAsync);

        /// <summary>
        /// Opens the user's notification settings; any error is shown in ExceptionBox.
        /// </summary>
        public ICommand NotificationSettingsCommand => new RelayCommand(() =>
        {
            try
            {
                UserInfoService.ShowUserNotificationSettings();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <summary>
        /// Opens the feedback window, with errors shown the same way.
        /// </summary>
        public ICommand FeedbackCommand => new RelayCommand(() =>
        {
            try
            {
                UserInfoService.ShowFeedback();
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <summary>
        /// Асинхронное принудительное обновление статуса авторизации
        /// </summary>
        private async Task AuthorizationAsync()
        {
            // Opens the user info window. Its boolean result decides whether the application
            // restarts at the end.
            var result = UserInfoService.ShowUserInfo();
            // The online hash is tried first and the offline hash second; both may be empty, which
            // gives null.
            var userInfo = UserInfoService.GetUserInfoResponseFromHash(Variables.UserInfoHash) ??
                           UserInfoService.GetUserInfoResponseFromHash(Variables.UserInfoHashNoConnection);
            // Updates the user name and authorization flag and then the purchase buttons from the
            // same user info.
            ProcessUserInfo(userInfo);
            ChangePluginsBuyVisibility(userInfo);
            // When the user info window returns true, the user is told and the application
            // restarts.
            if (result)
            {
                await DialogManager.ShowMessageAsync(
                    _parentWindow,
                    Language.GetItem(App.LangItem, "msg32"),
                    string.Empty);
                // Writes the IsRestarting registry value before the restart is requested.
                RegistryUtils.SetValue("IsRestarting", "True");
                // Starts a new instance through WinForms Application.Restart, then shuts down the
                // current WPF application.
                System.Windows.Forms.Application.Restart();
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        private async Task<UserInfoResponseDto> AuthorizationOnStartup(bool hasConnection)
        {
            // Runs once after plugin loading. Online it asks the service with the stored user id
            // and token; offline it reads the stored offline hash. Any exception clears
            // authorization and yields null.
            try
            {
                // The online hash is cleared first, so a stale value is not used if this attempt
                // fails.
                Variables.UserInfoHash = string.Empty;
                UserInfoResponseDto userInfo = null;
                // hasConnection comes from the connection check in LoadPluginsAndAuthorization.
                if (hasConnection)
                {
                    var userId = Variables.UserId;
                    var userAuthToken = Variables.UserAuthToken;
                    // A zero user id or an empty token skips the request, leaving userInfo null,
                    // which ProcessUserInfo treats as not authorized.
                    if (userId != 0 && !string.IsNullOrEmpty(userAuthToken))
                        userInfo = await UserInfoService.GetUserInfoResponseAsync(userId, userAuthToken);
                }
                else
                {
                    // Offline, user info comes only from the stored offline hash when one exists.
                    if (!string.IsNullOrEmpty(Variables.UserInfoHashNoConnection))
                        userInfo = UserInfoService.GetUserInfoResponseFromHash(Variables.UserInfoHashNoConnection);
                }

                // Applied before returning, so the name and authorization flag are set even when
                // the caller ignores the result.
                ProcessUserInfo(userInfo);
                return userInfo;
            }
            catch
            {
                // Only the flag is reset here; UserName keeps its previous value in this path.
                IsUserAuthorized = false;
                return null;
            }
        }

        /// <summary>
        /// A non-null user info marks the user authorized and shows the name. Null clears both.
        /// </summary>
        private void ProcessUserInfo(UserInfoResponseDto userInfo)
        {
            if (userInfo != null)
            {
                IsUserAuthorized = true;
                UserName = userInfo.Name;
            }
            else
            {
                IsUserAuthorized = false;
                UserName = string.Empty;
            }
        }
        #endregion
    }
}
