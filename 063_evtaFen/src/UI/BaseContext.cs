/*
 * A base view model for windows that list Revit element types and their layers. Loaded types sit
 * in a private collection behind a filtered view, and the category, search and flag settings in
 * the user config file decide what is shown. When a configuration is set, or the settings panel
 * closes, the property-changed handler makes sure a settings object exists for the window kind. It
 * then fills the material name map, asks the subclass to rebuild results and loads types if none
 * are shown. A new configuration also refills the parameter pickers. Legacy XML settings are
 * imported into the configuration once, when configurations load.
 */
namespace evtaFen.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Xml.Linq;
    using Autodesk.Revit.DB;
    using Model;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusStyle.Controls;
    using Enum = evtaFen.Enum;

    /// <summary>
    /// Base context for main window at all plugins
    /// </summary>
    public abstract class BaseContext : ModPlusAPI.Contexts.ConfigurationsContext<Model.Configuration>
    {
        private bool _isSettingsOpen;
        /// <summary>
        /// Backing store for Types. Only AddType and ClearType change it, so filtering hides items
        /// but never removes them.
        /// </summary>
        private readonly ObservableCollection<BaseTypeWrapper> _types;
        /// <summary>
        /// Reads and writes the four filter flags below, so their values come from the user config
        /// file rather than from fields here.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        private string _selectedCategoryName;
        private string _searchString;
        /// <summary>
        /// Guards against re-entry: setting IsSelected on layers raises PropertyChanged, which
        /// would call LayerOnPropertyChanged again for every layer touched.
        /// </summary>
        private bool _isLayersHighlightProcess;
        /// <summary>
        /// The window's runtime type (StructureWindow or VolumeWindow) decides which settings
        /// context the handler and parameter lookup use.
        /// </summary>
        private readonly ModPlusWindow _mainWindow;

        /// <summary>
        /// Localized label for the catch-all category entry; when SelectedCategoryName equals it,
        /// the category filter is skipped.
        /// </summary>
        protected readonly string All;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseContext"/> class.
        /// </summary>
        /// <param name="modPlusWindow">The <see cref="ModPlusWindow"/></param>
        protected BaseContext(ModPlusWindow modPlusWindow)
                    : base(ModPlusConnector.Instance, modPlusWindow, false, forceWriteConfigurations: true)
        {
            _userConfigFileUtils = new UserConfigFileUtils(new ModPlusConnector());
            _types = new ObservableCollection<BaseTypeWrapper>();
            // The view wraps _types and is filtered by TypeListItemFilter, which is re-evaluated
            // when RefreshList calls Types.Refresh.
            Types = new ListCollectionView(_types);
            Types.Filter = TypeListItemFilter;
            CategoryNames = new ObservableCollection<string>();
            MultilineTextTypeParameters = new ObservableCollection<ParameterWrapper>();
            MultilineTextInstanceParameters = new ObservableCollection<ParameterWrapper>();
            TextParameters = new ObservableCollection<ParameterWrapper>();
            MaterialNameParameters = new ObservableCollection<ParameterWrapper>();
            Materials = new Dictionary<ElementId, string>();
            // Set before _selectedCategoryName so the initial category selection is the catch-all
            // entry, meaning no category filter.
            All = ModPlusAPI.Language.GetCommonItem("all");
            _selectedCategoryName = All;
            _mainWindow = modPlusWindow;
            PropertyChanged += BaseContextPropertyChanged;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the settings are open
        /// </summary>
        public bool IsSettingsOpen
        {
            get => _isSettingsOpen;
            set
            {
                if (_isSettingsOpen == value)
                    return;
                _isSettingsOpen = value;
                // Closing the panel (false) makes BaseContextPropertyChanged reload materials and
                // rebuild results when a configuration is set.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets Revit Document
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Gets types
        /// </summary>
        public ICollectionView Types { get; }

        /// <summary>
        /// Choices for the category filter, and also the categories whose parameters
        /// GetAvailableParameters scans.
        /// </summary>
        public ObservableCollection<string> CategoryNames { get; }

        public string SelectedCategoryName
        {
            get => _selectedCategoryName;
            set
            {
                if (_selectedCategoryName == value)
                    return;
                _selectedCategoryName = value;
                OnPropertyChanged();
                // Changing the category re-runs the filter and updates the visible counts.
                RefreshList();
            }
        }

        /// <summary>
        /// The four parameter lists are replaced as a whole by GetAvailableParameters, which raises
        /// their change notifications itself because these setters do not.
        /// </summary>
        public ObservableCollection<ParameterWrapper> MultilineTextTypeParameters { get; set; }

        public ObservableCollection<ParameterWrapper> MultilineTextInstanceParameters { get; set; }

        public ObservableCollection<ParameterWrapper> TextParameters { get; set; }

        public ObservableCollection<ParameterWrapper> MaterialNameParameters { get; set; }

        /// <summary>
        /// Keyed by material element id. GetMaterialsDict overwrites entries but never clears the
        /// map.
        /// </summary>
        public Dictionary<ElementId, string> Materials { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether filter types are needed without required parameters
        /// </summary>
        public bool ShowOnlyWithRequiredParameters
        {
            // Defaults to false when the key is absent. The setter has no equality check, so
            // assigning the same value still writes the file and refreshes the list.
            get => _userConfigFileUtils.GetValue(false, "ShowOnlyWithRequiredParameters");
            set
            {
                _userConfigFileUtils.SetValue(value, "ShowOnlyWithRequiredParameters");
                OnPropertyChanged();
                RefreshList();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether filter types are needed without or with used instances
        /// </summary>
        public bool ShowOnlyUsedTypes
        {
            get => _userConfigFileUtils.GetValue(false, "ShowOnlyUsedTypes");
            set
            {
                _userConfigFileUtils.SetValue(value, "ShowOnlyUsedTypes");
                OnPropertyChanged();
                RefreshList();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether filter types are needed without values to change and with changes to change
        /// </summary>
        public bool ShowOnlyChangesTypes
        {
            // Read by the last part of TypeListItemFilter: when true, only structure wrappers with
            // pending changes pass.
            get => _userConfigFileUtils.GetValue(false, "ShowOnlyChangesTypes");
            set
            {
                _userConfigFileUtils.SetValue(value, "ShowOnlyChangesTypes");
                OnPropertyChanged();
                RefreshList();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether filter types are visible with changes
        /// </summary>
        public bool IsVisibleChangesTypes
        {
            // Follows the same store-notify-refresh pattern as the other flags; TypeListItemFilter
            // does not read it.
            get => _userConfigFileUtils.GetValue(false, "IsVisibleChangesTypes");
            set
            {
                _userConfigFileUtils.SetValue(value, "IsVisibleChangesTypes");
                OnPropertyChanged();
                RefreshList();
            }
        }

        /// <summary>
        /// Gets or sets a search string
        /// </summary>
        public string SearchString
        {
            get => _searchString;
            set
            {
                if (_searchString == value)
                    return;
                _searchString = value;
                OnPropertyChanged();
                RefreshList();
            }
        }

        /// <summary>
        /// Counts every loaded type, including those the filter hides.
        /// </summary>
        public int TypesCount => _types.Count;

        /// <summary>
        /// Counts only the items currently visible in the filtered view, recomputed by enumeration
        /// on each read; RefreshList raises its change.
        /// </summary>
        public int TypesWithTemplateCount => Types.OfType<BaseTypeWrapper>().Count(t => t.HasTemplateParameterValue);

        public int TypesWillBeUpdateCount => Types.OfType<BaseTypeWrapper>().Count(t => t.Update);

        /// <summary>
        /// A new command object is created on each read; the toggle is what triggers the rebuild in
        /// BaseContextPropertyChanged.
        /// </summary>
        public ICommand OpenCloseSettingsCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() => { IsSettingsOpen = !IsSettingsOpen; });
        });

        /// <inheritdoc/>
        public override void OnLoaded()
        {
        }

        /// <inheritdoc/>
        public override void PrepareConfiguration(Model.Configuration configuration)
        {
        }

        /// <inheritdoc/>
        public override void OnConfigurationsLoaded()
        {
            try
            {
                // Legacy settings file; it exists only until both of its sections have been
                // imported.
                if (File.Exists(StorageFile.GetFileName()))
                {
                    var userSet = XDocument.Load(StorageFile.GetFileName());
                    var structureSettings = userSet.Root?.Element("Settings");
                    var volumeSettings = userSet.Root?.Element("VolumeSettings");

                    // Import runs only if the section exists and the configuration already has a
                    // structure settings object; otherwise the section is left for a later load.
                    if (structureSettings != null && Configuration?.SettingsContext != null)
                    {
                        Configuration.SettingsContext.TemplateParameter = (string)structureSettings.Element("TemplateParameter");
                        // The element is read by the exact name ResultParamter, so the file must
                        // use that spelling.
                        Configuration.SettingsContext.ResultTypeParameter = (string)structureSettings.Element("ResultParamter");
                        // A missing element casts to null and TryParse fails, so a missing or
                        // unknown value becomes ListNumberFormat.None.
                        Configuration.SettingsContext.ListNumberFormat = System.Enum.TryParse(
                            (string)structureSettings.Element("ListNumberFormat"), out Enum.ListNumberFormat lnf)
                            ? lnf
                            : Enum.ListNumberFormat.None;
                        Configuration.SettingsContext.ListNumberSeparator =
                            (string)structureSettings.Element("ListNumberSeparator");
                        // A missing or non-boolean value gives false, because TryParse fails and
                        // the && short-circuits.
                        Configuration.SettingsContext.TakeMaterialNameFromParameter = bool.TryParse((string)structureSettings.Element("TakeMaterialNameFromParameter"), out var b3) && b3;
                        Configuration.SettingsContext.MaterialNameParameter =
                            (string)structureSettings.Element("MaterialNameParameter");
                        Configuration.SettingsContext.ReverseResultParameter =
                            (string)structureSettings.Element("ReverseResultParameter");
                        Configuration.SettingsContext.VariableWidthParameter =
                            (string)structureSettings.Element("VariableWidthParameter");
                        Configuration.SettingsContext.FormatStandardLayer =
                            (string)structureSettings.Element("FormatStandardLayer");
                        Configuration.SettingsContext.FormatZeroLayer =
                            (string)structureSettings.Element("FormatZeroLayer");
                        Configuration.SettingsContext.FormatVariableWidthLayer =
                            (string)structureSettings.Element("FormatVariableWidthLayer");

                        // The migrated section is removed from the file, so it is imported at most
                        // once. If a volume section remains that cannot be applied here, the file is
                        // kept with only that section; otherwise it is deleted. The second section
                        // is still read from the XDocument already loaded into memory. Deleting a
                        // file that is already gone throws no error.
                        structureSettings.Remove();
                        if (volumeSettings != null && Configuration.VolumeSettingsContext == null)
                            userSet.Save(StorageFile.GetFileName());
                        else
                            File.Delete(StorageFile.GetFileName());
                        // The imported values are persisted first; the subclass then rebuilds
                        // results so they reflect the new template and format settings.
                        SaveConfigurations();
                        RebuildTypeResults();
                    }

                    // Checked independently of the structure branch, so a file with both sections
                    // can be fully imported in one call when both contexts exist.
                    if (volumeSettings != null && Configuration?.VolumeSettingsContext != null)
                    {
                        Configuration.VolumeSettingsContext.TemplateParameter = (string)volumeSettings.Element("TemplateParameter");
                        Configuration.VolumeSettingsContext.ResultTypeParameter = (string)volumeSettings.Element("ResultParamter");
                        Configuration.VolumeSettingsContext.ListNumberFormat = System.Enum.TryParse(
                            (string)volumeSettings.Element("ListNumberFormat"), out Enum.ListNumberFormat lnf)
                            ? lnf
                            : Enum.ListNumberFormat.None;
                        Configuration.VolumeSettingsContext.ListNumberSeparator =
                            (string)volumeSettings.Element("ListNumberSeparator");
                        Configuration.VolumeSettingsContext.TakeMaterialNameFromParameter = bool.TryParse((string)volumeSettings.Element("TakeMaterialNameFromParameter"), out var b3) && b3;
                        Configuration.VolumeSettingsContext.MaterialNameParameter =
                            (string)volumeSettings.Element("MaterialNameParameter");
                        Configuration.VolumeSettingsContext.Format = (string)volumeSettings.Element("Format");
                        // A missing or unparseable rounding value falls back to HalfCentimeter.
                        Configuration.VolumeSettingsContext.RoundType =
                           System.Enum.TryParse((string)volumeSettings.Element("RoundType"), out Enum.RoundType rt)
                               ? rt
                               : Enum.RoundType.HalfCentimeter;

                        volumeSettings.Remove();
                        // Mirrors the structure branch: the file is rewritten only if a structure
                        // section remains that could not be applied.
                        if (structureSettings != null && Configuration.SettingsContext == null)
                            userSet.Save(StorageFile.GetFileName());
                        else
                            File.Delete(StorageFile.GetFileName());
                        SaveConfigurations();
                        RebuildTypeResults();
                    }
                }
            }
            catch (Exception)
            {
                // ignore
            }
        }

        /// <inheritdoc/>
        public override void OnClosed()
        {
        }

        /// <inheritdoc/>
        public override void OnConfigurationsSaving()
        {
        }

        /// <summary>
        /// Called by BaseContextPropertyChanged only while the filtered view is empty; it is
        /// expected to fill _types through AddType.
        /// </summary>
        protected abstract void LoadTypes();

        /// <summary>
        /// Called after settings change, settings import, or panel close, to recompute per-type
        /// results from the current settings.
        /// </summary>
        protected abstract void RebuildTypeResults();

        /// <summary>
        /// Re-filters the view and re-raises the two filter-dependent counts; TypesCount is not
        /// raised because it ignores the filter.
        /// </summary>
        protected virtual void RefreshList()
        {
            Types.Refresh();
            OnPropertyChanged("TypesWillBeUpdateCount");
            OnPropertyChanged("TypesWithTemplateCount");
        }

        protected void AddType(BaseTypeWrapper type)
        {
            _types.Add(type);
        }

        /// <summary>
        /// Raises all three counts, since clearing changes both the total and the visible set.
        /// </summary>
        protected virtual void ClearType()
        {
            _types.Clear();
            OnPropertyChanged(nameof(TypesCount));
            OnPropertyChanged(nameof(TypesWillBeUpdateCount));
            OnPropertyChanged(nameof(TypesWithTemplateCount));
        }

        /// <summary>
        /// Groups equal layers across all visible types and stores the group size on each member.
        /// For example, if type A has layers a1 and a2, a2 matches a1, and type B has b1 matching
        /// a1, the group is {a1, a2, b1} and each gets 3. Counted flags are only set here, never
        /// reset.
        /// </summary>
        protected void CalculateSameLayersCount()
        {
            foreach (var baseTypeWrapper in Types.OfType<BaseTypeWrapper>())
            {
                // Where is lazy, so layers marked Counted while an earlier layer is grouped are
                // skipped when the outer loop reaches them; this keeps each layer in exactly one
                // group.
                foreach (var layerWrapper in baseTypeWrapper.Layers.Where(l => !l.Counted))
                {
                    layerWrapper.Counted = true;
                    var matchLayers = new List<LayerWrapper>() { layerWrapper };
                    foreach (var wrapper in baseTypeWrapper.Layers.Where(l => !l.Counted))
                    {
                        if (layerWrapper == wrapper)
                            continue;
                        if (wrapper.Match(layerWrapper))
                        {
                            wrapper.Counted = true;
                            matchLayers.Add(wrapper);
                        }
                    }

                    // Only other types in the filtered view are searched, so matches in hidden
                    // types are not counted.
                    foreach (var wrapper in Types.OfType<BaseTypeWrapper>())
                    {
                        if (baseTypeWrapper == wrapper)
                            continue;
                        foreach (var layerWrapper1 in wrapper.Layers.Where(l => !l.Counted))
                        {
                            if (layerWrapper.Match(layerWrapper1))
                            {
                                layerWrapper1.Counted = true;
                                matchLayers.Add(layerWrapper1);
                            }
                        }
                    }

                    // The count includes the layer itself, so a layer with no match anywhere gets
                    // 1.
                    var count = matchLayers.Count;
                    matchLayers.ForEach(l => l.CountInLayersOfOtherTypes = count);
                }
            }
        }

        /// <summary>
        /// Handler for a layer's PropertyChanged. Selecting or deselecting one layer sets
        /// IsSelected on every layer of the visible types to whether it matches the sender, so
        /// matching layers highlight together and all others clear.
        /// </summary>
        protected void LayerOnPropertyChanged(object sender, PropertyChangedEventArgs e) => SafeExecute.Execute(
         () =>
         {
             if (e.PropertyName == nameof(LayerWrapper.IsSelected)
                 && sender is LayerWrapper senderWrapper)
             {
                 if (_isLayersHighlightProcess)
                     return;
                 _isLayersHighlightProcess = true;
                 try
                 {
                     foreach (var baseTypeWrapper in Types.OfType<BaseTypeWrapper>())
                     {
                         foreach (var layerWrapper in baseTypeWrapper.Layers)
                         {
                             layerWrapper.IsSelected = layerWrapper.Match(senderWrapper);
                         }
                     }
                 }
                 finally
                 {
                     // Reset in finally so an exception during the loop does not leave
                     // highlighting permanently disabled.
                     _isLayersHighlightProcess = false;
                 }
             }
         });

        /// <summary>
        /// Items pass only if they clear every active filter in order: used, required parameters,
        /// category, search, then change status. With ShowOnlyChangesTypes on, non-structure
        /// wrappers always pass, and structure wrappers pass only with status
        /// HasChangesAndWillBeUpdated or HasChangesAndNotBeUpdated. Items that are not
        /// BaseTypeWrapper always pass.
        /// </summary>
        private bool TypeListItemFilter(object sender)
        {
            if (sender is BaseTypeWrapper typeWrapper)
            {
                if (ShowOnlyUsedTypes && typeWrapper.InstanceCount == 0)
                    return false;
                if (ShowOnlyWithRequiredParameters && !typeWrapper.HasRequiredParameters)
                    return false;
                // A null or empty selection, or the catch-all label, disables the category test.
                if (!string.IsNullOrEmpty(SelectedCategoryName) && SelectedCategoryName != All
                                                                && typeWrapper.CategoryName != SelectedCategoryName)
                    return false;
                if (!string.IsNullOrEmpty(SearchString) && !typeWrapper.MatchSearchCriteria(SearchString))
                    return false;
                if (!ShowOnlyChangesTypes)
                    return true;
                if (!(typeWrapper is TypeStructureWrapper structureWrapper))
                    return true;
                if (structureWrapper.Status == Enum.TypeStatus.HasChangesAndWillBeUpdated)
                    return true;
                if (structureWrapper.Status != Enum.TypeStatus.HasChangesAndNotBeUpdated)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Collects the names of parameters with the given data type by sampling the first instance
        /// and the first type element of each named category. Category names match
        /// case-insensitively, and names that match no category, or categories with no elements,
        /// add nothing. The result is a union across categories with no duplicate names. Any
        /// binding type other than TypeBinding reads instance parameters.
        /// </summary>
        public HashSet<string> GetParametersByBinding(Document document, ICollection<string> categoryNames, ForgeTypeId forgeTypeId, Type bindingType)
        {
            var returnedParameters = new HashSet<string>();
            foreach (string categoryName in categoryNames)
            {
                Category category = document.Settings.Categories.OfType<Category>().FirstOrDefault(c => c.Name.Equals(categoryName, StringComparison.InvariantCultureIgnoreCase));
                if (category is null)
                    continue;
                var catInt = (BuiltInCategory)category.Id.IntegerValue;
                Element first = new FilteredElementCollector(document).OfCategory(catInt).WhereElementIsNotElementType().FirstOrDefault();
                Element firstType = new FilteredElementCollector(document).OfCategory(catInt).WhereElementIsElementType().FirstOrDefault();

                var instanceParameters = first != null ? first.Parameters.OfType<Parameter>() : Enumerable.Empty<Parameter>();
                var typeParameters = firstType != null ? firstType.Parameters.OfType<Parameter>() : Enumerable.Empty<Parameter>();

                var parameters = bindingType == typeof(TypeBinding) ? typeParameters : instanceParameters;

                foreach (Parameter parameter in parameters)
                {
                    var definition = parameter.Definition;
                    if (!returnedParameters.Contains(definition.Name)
                        && definition.GetDataType() == forgeTypeId)
                    {
                        returnedParameters.Add(definition.Name);
                    }
                }
            }

            return returnedParameters;
        }

        protected void GetAvailableParameters(BaseSettings settings)
        {
            // The material category is scanned separately so material-name parameters come from
            // material instances, not from the listed type categories.
            var iCategoryNames = new string[] { Category.GetCategory(Document, BuiltInCategory.OST_Materials).Name };

            // Multiline text type params
            var tMlTypeParams = GetParametersByBinding(Document, CategoryNames, SpecTypeId.String.MultilineText, typeof(TypeBinding));

            // Multiline text instance params
            var tMlInstanceParams = GetParametersByBinding(Document, CategoryNames, SpecTypeId.String.MultilineText, typeof(InstanceBinding));

            // Text type params
            var tTypeParams = GetParametersByBinding(Document, CategoryNames, SpecTypeId.String.Text, typeof(TypeBinding));

            // Text instance params of materials
            var tInstanceParams = GetParametersByBinding(Document, iCategoryNames, SpecTypeId.String.Text, typeof(InstanceBinding));

            // Document parameters get false as the second argument; names added below only because
            // the settings refer to them get true.
            MultilineTextTypeParameters = new ObservableCollection<ParameterWrapper>(tMlTypeParams.Select(p =>
                new ParameterWrapper(p, false)));

            MultilineTextInstanceParameters = new ObservableCollection<ParameterWrapper>(tMlInstanceParams.Select(p =>
               new ParameterWrapper(p, false)));

            TextParameters = new ObservableCollection<ParameterWrapper>(tTypeParams.Select(p =>
                new ParameterWrapper(p, false)));

            MaterialNameParameters = new ObservableCollection<ParameterWrapper>(tInstanceParams.Select(p =>
                new ParameterWrapper(p, false)));

            // Only for configuration which defined not in this document
            if (settings.TemplateParameter != null
                && MultilineTextTypeParameters.All(p => p.Name != settings.TemplateParameter))
                MultilineTextTypeParameters.Add(new ParameterWrapper(settings.TemplateParameter, true));

            if (settings.ResultTypeParameter != null
                && MultilineTextTypeParameters.All(p => p.Name != settings.ResultTypeParameter))
                MultilineTextTypeParameters.Add(new ParameterWrapper(settings.ResultTypeParameter, true));

            if (settings.MaterialNameParameter != null
                && MaterialNameParameters.All(p => p.Name != settings.MaterialNameParameter))
                MaterialNameParameters.Add(new ParameterWrapper(settings.MaterialNameParameter, true));

            if (settings is SettingsContext currentSettings)
            {
                if (currentSettings.ReverseResultParameter != null
                    && MultilineTextTypeParameters.All(p => p.Name != currentSettings.ReverseResultParameter))
                    MultilineTextTypeParameters.Add(new ParameterWrapper(currentSettings.ReverseResultParameter, true));

                if (currentSettings.VariableWidthParameter != null
                    && TextParameters.All(p => p.Name != currentSettings.VariableWidthParameter))
                    TextParameters.Add(new ParameterWrapper(currentSettings.VariableWidthParameter, true));
            }

            if (settings is VolumeSettingsContext volumeSettings)
            {
                if (volumeSettings.ResultInstanceParameter != null
                    && MultilineTextInstanceParameters.All(p => p.Name != volumeSettings.ResultInstanceParameter))
                    MultilineTextInstanceParameters.Add(
                        new ParameterWrapper(volumeSettings.ResultInstanceParameter, true));
            }

            // The properties were replaced rather than edited, so the bindings must be told
            // explicitly.
            OnPropertyChanged("MultilineTextTypeParameters");
            OnPropertyChanged("MultilineTextInstanceParameters");
            OnPropertyChanged("TextParameters");
            OnPropertyChanged("MaterialNameParameters");

            // Defaults to the first material-name parameter. If the list is empty, First throws
            // InvalidOperationException, and this path is not wrapped in SafeExecute when called
            // from the handler.
            if (string.IsNullOrWhiteSpace(settings.MaterialNameParameter))
                settings.MaterialNameParameter = MaterialNameParameters.First().Name;
        }

        /// <summary>
        /// Runs when a configuration is set or when the settings panel closes. It creates missing
        /// settings objects, otherwise refreshes the material names, rebuilds the results, and
        /// loads types only once while the list is empty. The parameter lists are rebuilt only when
        /// the configuration changes, and a null configuration clears the type list (closing the
        /// settings with no configuration selected does nothing).
        /// </summary>
        private void BaseContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both triggers need a configuration, so closing the settings with none selected does
            // nothing here.
            if ((e.PropertyName == nameof(Configuration) && Configuration != null) ||
                (e.PropertyName == nameof(IsSettingsOpen) && !IsSettingsOpen && Configuration != null))
            {
                SafeExecute.Execute(() =>
                {
                    if (_mainWindow is StructureWindow)
                    {
                        if (Configuration.SettingsContext == null)
                            Configuration.SettingsContext = new SettingsContext();
                        else
                            GetMaterialsDict(Configuration.SettingsContext);
                    }

                    if (_mainWindow is VolumeWindow)
                    {
                        if (Configuration.VolumeSettingsContext == null)
                            Configuration.VolumeSettingsContext = new VolumeSettingsContext();
                        else
                            GetMaterialsDict(Configuration.VolumeSettingsContext);
                    }

                    // Runs even when the settings object was just created, in which case
                    // GetMaterialsDict was skipped for this pass.
                    RebuildTypeResults();

                    // Checks the filtered view, so types hidden entirely by the filters also count
                    // as empty and cause LoadTypes to run again.
                    if (Types.IsEmpty)
                    {
                        LoadTypes();
                    }
                });
            }

            // Runs outside SafeExecute, after the block above has created any missing settings
            // object, so GetAvailableParameters receives a non-null context.
            if (e.PropertyName == nameof(Configuration) && Configuration != null)
            {
                if (_mainWindow is StructureWindow)
                    GetAvailableParameters(Configuration.SettingsContext);

                if (_mainWindow is VolumeWindow)
                    GetAvailableParameters(Configuration.VolumeSettingsContext);
            }
            else if (e.PropertyName == nameof(Configuration) && Configuration == null)
            {
                ClearType();
            }
        }

        /// <summary>
        /// Maps every material in the document either to the value read through the settings'
        /// parameter or to its element name, depending on TakeMaterialNameFromParameter.
        /// </summary>
        private void GetMaterialsDict(BaseSettings settings)
        {
            var docMat = new FilteredElementCollector(Document).OfClass(typeof(Material)).OfType<Material>();
            foreach (var material in docMat)
            {
                if (settings.TakeMaterialNameFromParameter)
                    Materials[material.Id] = settings.GetMaterialNameFromParameter(material);
                else
                    Materials[material.Id] = material.Name;
            }
        }
    }
}
