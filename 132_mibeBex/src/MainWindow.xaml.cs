/*
 * Wires the window to its MainContext data context. Once the window is loaded, it listens for
 * property changes on the context and attaches to whichever SearchSettings instance is current,
 * re-attaching when the context replaces it. Attaching first removes the handlers from the
 * previous settings' category collection and search/replace pair collection, then hooks the new
 * ones, so only the current settings object calls back into the window. A change to the categories
 * rebuilds the parameter-name list that ParameterNameControl shows, from instances in the current
 * document. Adding a pair scrolls the pair list to the bottom.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using RenbeRia.Models;
using RenbeRia.Utils;
using RenbeRia.View.Controls;
using ModPlusAPI;
using ModPlusStyle.Controls;
using Autodesk.Revit.DB;
using SearchAndReplaceCore;
using SearchAndReplaceCore.Counters;

namespace mibeBex
{
    using ComboBox = System.Windows.Controls.ComboBox;
    using TextBox = System.Windows.Controls.TextBox;
    using MessageBox = ModPlusAPI.Windows.MessageBox;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModPlusWindow
    {
        /// <summary>
        /// The settings whose collections currently carry this window's handlers; it is kept so
        /// those handlers can be removed when the context switches to other settings.
        /// </summary>
        private SearchSettings _searchSettings;

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="MainWindow"/>
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Title = Language.GetPluginLocalName(new ModPlusConnector());
            // Subscribing to the context waits until Loaded, where DataContext is read and cast to
            // MainContext.
            Loaded += OnLoaded;
        }

        private void CategoryParameterNamesItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetCategoryParameterNameItems();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A direct cast, so a DataContext of any other type throws InvalidCastException here.
            var context = (MainContext)DataContext;
            context.PropertyChanged += ContextOnPropertyChanged;
            
            AttachToSearchSettings(context.SearchSettings);
        }

        private void ContextOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replacement of the whole SearchSettings object needs re-attaching; other
            // context properties are ignored.
            if (e.PropertyName == nameof(MainContext.SearchSettings))
                AttachToSearchSettings(((MainContext)DataContext).SearchSettings);
        }

        private void AttachToSearchSettings(SearchSettings searchSettings)
        {
            // Remove the handlers from the outgoing settings first, so its collections can no
            // longer rebuild the list or scroll this window.
            if (_searchSettings != null)
            {
                _searchSettings.ElementApplyFilter.Categories.CollectionChanged -= CategoryParameterNamesItemsOnCollectionChanged;
                _searchSettings.SearchReplacePairs.CollectionChanged -= SearchReplacePairsOnCollectionChanged;
            }

            _searchSettings = searchSettings;

            if (_searchSettings != null)
            {
                // The list is filled before subscribing, so the categories already in the new
                // settings show at once. A null settings object leaves the previous list in place.
                SetCategoryParameterNameItems();
                _searchSettings.ElementApplyFilter.Categories.CollectionChanged += CategoryParameterNamesItemsOnCollectionChanged;
                _searchSettings.SearchReplacePairs.CollectionChanged += SearchReplacePairsOnCollectionChanged;
            }
        }

        private void SetCategoryParameterNameItems()
        {
            if (_searchSettings == null)
                return;

            // Builds a new List on each change and assigns it to ParameterNameControl, rather than
            // editing the old list in place.
            ParameterNameControl.CategoryParameterNamesItems = new System.Collections.Generic.List<CategoryParameterNamesItem>(
                ElementApplyFilter.SearchParameterNamesFromInstancesInCurrentDocument(_searchSettings.ElementApplyFilter.Categories));
        }

        private void SearchReplacePairsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add scrolls; removing, moving or resetting pairs does not. BeginInvoke queues
            // the scroll for a later dispatcher pass instead of running it inside the
            // collection-change notification.
            if (e.Action == NotifyCollectionChangedAction.Add)
                Dispatcher.BeginInvoke(new Action(SearchReplaceScrollViewer.ScrollToBottom));
        }
    }
}
