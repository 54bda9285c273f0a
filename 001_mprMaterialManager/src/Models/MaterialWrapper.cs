/*
 * Keeps an editable, change-tracked copy of a Revit material for a WPF view and writes edits back
 * to the document. MaterialWrapper reads the material's name, class, colors, fill patterns,
 * shading, transparency, identity parameters and appearance-asset name, description and keywords
 * into fields. It then snapshots every public settable property by reflection as the baseline, and
 * each setter compares a fresh snapshot with that baseline to set IsChanged.
 * SetAppearanceAssetValues pushes description and keyword edits through an appearance-asset edit
 * scope, and SetValue writes the rest and renames the asset. Both compare against the baseline, so
 * the asset values must be pushed before SetValue accepts the changes. RenderAppearanceWrapper
 * exposes a rendering asset's properties through a custom type descriptor.
 */
namespace mprMaterialManager.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Visual;
    using Autodesk.Revit.Exceptions;
    using ModPlusAPI;
    using ModPlusAPI.Enums;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusStyle.Controls;
    using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;
    using ArgumentException = Autodesk.Revit.Exceptions.ArgumentException;

    /// <summary>Wrapper for Material</summary>
    public class MaterialWrapper : ObservableObject
    {
        /// <summary>
        /// Names of the rendering-asset properties that hold the description and keyword string
        /// values.
        /// </summary>
        private const string DescriptionAssetPropertyName = "description";
        private const string KeywordAssetPropertyName = "keyword";
        /// <summary>
        /// Keywords are stored in the asset joined by this character with a leading one, e.g.
        /// ":wood:oak". KeywordsDisplaySeparator joins them for display as "wood, oak" and also
        /// joins element ids for the clipboard.
        /// </summary>
        private const char AssetPropertyValuesSeparator = ':';
        private const string KeywordsDisplaySeparator = ", ";

        /// <summary>
        /// Every element id registered through AddElementId; the set drops duplicates.
        /// </summary>
        private readonly HashSet<ElementId> _elementIds = new HashSet<ElementId>();
        /// <summary>
        /// Optional subset that replaces _elementIds for counting and listing while it is not null;
        /// null means no limit.
        /// </summary>
        private HashSet<ElementId> _limitedElementIds;
        private bool _isChanged;
        private string _name;
        /// <summary>
        /// Baseline snapshot keyed by property name. GetState fills it at the end of the
        /// constructor, and AcceptChanges and SyncAppearanceAssetValues refresh it. IsChanged is
        /// true whenever any current value differs from it.
        /// </summary>
        private readonly Dictionary<string, object> _originalState;
        private string _materialClass;
        private string _appearanceAssetName;
        private string _appearanceAssetDescription;
        private string _appearanceAssetKeywords;
        private System.Windows.Media.Color _color;
        private bool _useRenderAppearanceForShading;
        private int _transparency;
        private FillPatternElementWrapper _surfaceForegroundPattern;
        private FillPatternElementWrapper _surfaceBackgroundPattern;
        private FillPatternElementWrapper _cutForegroundPattern;
        private FillPatternElementWrapper _cutBackgroundPattern;
        private System.Windows.Media.Color _surfaceForegroundColor;
        private System.Windows.Media.Color _surfaceBackgroundColor;
        private System.Windows.Media.Color _cutForegroundColor;
        private System.Windows.Media.Color _cutBackgroundColor;
        private string _model;
        private string _manufacturer;
        private string _url;
        private double _cost;
        /// <summary>
        /// Shared list of available patterns, used to map the material's pattern ids to wrappers
        /// and to map them again after a failed assignment.
        /// </summary>
        private readonly IList<FillPatternElementWrapper> _fillPatternElements;

        /// <summary>Initializes a new instance of the <see cref="MaterialWrapper"/> class.</summary>
        /// <param name="material">Instance of <see cref="Autodesk.Revit.DB.Material"/></param>
        /// <param name="fillPatternElements">List of <see cref="Autodesk.Revit.DB.FillPatternElement"/></param>
        public MaterialWrapper(Material material, IList<FillPatternElementWrapper> fillPatternElements)
        {
            // Fields are assigned directly rather than through the setters. Each setter calls
            // CheckIfChanged, which reads _originalState, and that is only created on the last
            // line.
            _fillPatternElements = fillPatternElements;
            MaterialRevit = material;
            _name = material.Name;
            Id = material.Id;
            _color = ToSystemColor(material.Color);
            _surfaceForegroundColor = ToSystemColor(material.SurfaceForegroundPatternColor);
            _surfaceBackgroundColor = ToSystemColor(material.SurfaceBackgroundPatternColor);
            _cutForegroundColor = ToSystemColor(material.CutForegroundPatternColor);
            _cutBackgroundColor = ToSystemColor(material.CutBackgroundPatternColor);
            _materialClass = material.MaterialClass;
            _appearanceAssetName = GetAppearanceAssetName();
            _appearanceAssetDescription = GetAppearanceAssetPropertyValue(DescriptionAssetPropertyName);
            _appearanceAssetKeywords = GetAppearanceAssetKeywords();
            _useRenderAppearanceForShading = material.UseRenderAppearanceForShading;
            _transparency = material.Transparency;
            _model = GetParameterValue(BuiltInParameter.ALL_MODEL_MODEL);
            _manufacturer = GetParameterValue(BuiltInParameter.ALL_MODEL_MANUFACTURER);
            _url = GetParameterValue(BuiltInParameter.ALL_MODEL_URL);
            _cost = GetParameterValue(BuiltInParameter.ALL_MODEL_COST, 0D);
            // A pattern id not found in the list falls back to an empty wrapper, so the pattern
            // properties are not null after construction.
            _surfaceForegroundPattern = _fillPatternElements.FirstOrDefault(x => x.ElementId == material.SurfaceForegroundPatternId) ?? new FillPatternElementWrapper();
            _surfaceBackgroundPattern = _fillPatternElements.FirstOrDefault(x => x.ElementId == material.SurfaceBackgroundPatternId) ?? new FillPatternElementWrapper();
            _cutForegroundPattern = _fillPatternElements.FirstOrDefault(x => x.ElementId == material.CutForegroundPatternId) ?? new FillPatternElementWrapper();
            _cutBackgroundPattern = _fillPatternElements.FirstOrDefault(x => x.ElementId == material.CutBackgroundPatternId) ?? new FillPatternElementWrapper();
            // The snapshot is taken after every field is set, so a fresh wrapper starts with
            // IsChanged false.
            _originalState = GetState();
        }

        /// <summary>Material from Revit</summary>
        public Material MaterialRevit { get; }

        /// <summary>Use render appearance for shading</summary>
        public bool UseRenderAppearanceForShading
        {
            get => _useRenderAppearanceForShading;
            set
            {
                // Setters return early on an unchanged value, so neither a notification nor a
                // state comparison happens. Otherwise CheckIfChanged compares the whole state with
                // the baseline, so editing a value back to its original clears the flag.
                if (value == _useRenderAppearanceForShading)
                    return;
                _useRenderAppearanceForShading = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(UseRenderAppearanceForShading));
            }
        }

        /// <summary>Name</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (value == _name)
                    return;
                _name = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>Name of <see cref="AppearanceAssetElement"/></summary>
        public string AppearanceAssetName
        {
            get => _appearanceAssetName;
            set
            {
                if (value == _appearanceAssetName)
                    return;
                _appearanceAssetName = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(AppearanceAssetName));
            }
        }

        /// <summary>Description of the appearance asset</summary>
        public string AppearanceAssetDescription
        {
            get => _appearanceAssetDescription;
            set
            {
                if (value == _appearanceAssetDescription)
                    return;
                _appearanceAssetDescription = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(AppearanceAssetDescription));
            }
        }

        /// <summary>
        /// Keywords of the appearance asset.
        /// Comma-separated
        /// </summary>
        public string AppearanceAssetKeywords
        {
            get => _appearanceAssetKeywords;
            set
            {
                if (value == _appearanceAssetKeywords)
                    return;
                _appearanceAssetKeywords = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(AppearanceAssetKeywords));
            }
        }

        /// <summary>Checking for an AppearanceAsset for the material</summary>
        public bool HasAppearanceAsset =>
            MaterialRevit.AppearanceAssetId != ElementId.InvalidElementId;

        /// <summary>The Transparency value for the material.</summary>
        public int Transparency
        {
            get => _transparency;
            set
            {
                if (value == _transparency)
                    return;
                _transparency = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Transparency));
            }
        }

        /// <summary>Material Id</summary>
        public ElementId Id { get; }

        /// <summary>The structural classification of the Material.</summary>
        public string MaterialClass
        {
            get => _materialClass;
            set
            {
                if (value == _materialClass)
                    return;
                _materialClass = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(MaterialClass));
            }
        }

        /// <summary>Gets or sets the "Model"</summary>
        public string Model
        {
            get => _model;
            set
            {
                if (value == _model)
                    return;
                _model = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Model));
            }
        }

        /// <summary>Gets or sets the "Manufacturer"</summary>
        public string Manufacturer
        {
            get => _manufacturer;
            set
            {
                if (value == _manufacturer)
                    return;
                _manufacturer = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Manufacturer));
            }
        }

        /// <summary>Gets or sets the "Url"</summary>
        public string Url
        {
            get => _url;
            set
            {
                if (value == _url)
                    return;
                _url = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Url));
            }
        }

        /// <summary>Gets or sets the "Cost"</summary>
        public double Cost
        {
            get => _cost;
            set
            {
                // double.Equals treats two NaN values as equal, unlike ==, so assigning NaN again
                // does not re-run change tracking.
                if (value.Equals(_cost))
                    return;
                _cost = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Cost));
            }
        }

        /// <summary>Flag whether the wrapper has changed</summary>
        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                if (value == _isChanged)
                    return;
                _isChanged = value;
                // ChangedToolTip is derived from IsChanged, so its binding is notified along with
                // the flag.
                OnPropertyChanged(nameof(ChangedToolTip));
                OnPropertyChanged(nameof(IsChanged));
            }
        }

        /// <summary>Gets or sets the cutForegroundPattern FillPatternElementWrapper.</summary>
        public FillPatternElementWrapper CutForegroundPattern
        {
            get => _cutForegroundPattern;
            set
            {
                // object.Equals is null-safe and defers to the wrapper's own equality for non-null
                // values.
                if (Equals(value, _cutForegroundPattern))
                    return;
                _cutForegroundPattern = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(CutForegroundPattern));
            }
        }

        /// <summary>Gets or sets the cutBackgroundPattern FillPatternElementWrapper.</summary>
        public FillPatternElementWrapper CutBackgroundPattern
        {
            get => _cutBackgroundPattern;
            set
            {
                if (Equals(value, _cutBackgroundPattern))
                    return;
                _cutBackgroundPattern = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(CutBackgroundPattern));
            }
        }

        /// <summary>Gets or sets the surfaceForegroundPattern FillPatternElementWrapper.</summary>
        public FillPatternElementWrapper SurfaceForegroundPattern
        {
            get => _surfaceForegroundPattern;
            set
            {
                if (Equals(value, _surfaceForegroundPattern))
                    return;
                _surfaceForegroundPattern = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(SurfaceForegroundPattern));
            }
        }

        /// <summary>Gets or sets the surfaceBackgroundPattern FillPatternElementWrapper.</summary>
        public FillPatternElementWrapper SurfaceBackgroundPattern
        {
            get => _surfaceBackgroundPattern;
            set
            {
                if (Equals(value, _surfaceBackgroundPattern))
                    return;
                _surfaceBackgroundPattern = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(SurfaceBackgroundPattern));
            }
        }

        /// <summary>Gets or sets the color value.</summary>
        public System.Windows.Media.Color Color
        {
            get => _color;
            set
            {
                if (value.Equals(_color))
                    return;
                _color = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>Gets or sets the color of the foreground material pattern on a given surface.</summary>
        public System.Windows.Media.Color SurfaceForegroundColor
        {
            get => _surfaceForegroundColor;
            set
            {
                if (value.Equals(_surfaceForegroundColor))
                    return;
                _surfaceForegroundColor = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(SurfaceForegroundColor));
            }
        }

        /// <summary>Gets or sets the color of the background material pattern on a given surface.</summary>
        public System.Windows.Media.Color SurfaceBackgroundColor
        {
            get => _surfaceBackgroundColor;
            set
            {
                if (value.Equals(_surfaceBackgroundColor))
                    return;
                _surfaceBackgroundColor = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(SurfaceBackgroundColor));
            }
        }

        /// <summary>Gets or sets the color of the foreground material pattern of a cut fill type.</summary>
        public System.Windows.Media.Color CutForegroundColor
        {
            get => _cutForegroundColor;
            set
            {
                if (value.Equals(_cutForegroundColor))
                    return;
                _cutForegroundColor = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(CutForegroundColor));
            }
        }

        /// <summary>Gets or sets the color of the background material pattern of a cut fill type.</summary>
        public System.Windows.Media.Color CutBackgroundColor
        {
            get => _cutBackgroundColor;
            set
            {
                if (value.Equals(_cutBackgroundColor))
                    return;
                _cutBackgroundColor = value;
                CheckIfChanged();
                OnPropertyChanged(nameof(CutBackgroundColor));
            }
        }

        /// <summary>Tooltip "changed" or "no changes"</summary>
        public string ChangedToolTip => Language.GetItem(IsChanged ? "t7" : "t8");

        /// <summary>
        /// Counts the limited set when one is set, otherwise all registered ids. For example, 5
        /// registered ids and a limit of 2 give 2; an empty limit gives 0 and makes IsUsedTypeItem
        /// false.
        /// </summary>
        public int CountInstance => (_limitedElementIds ?? _elementIds).Count;
        /// <summary>
        /// Returns a new list on every read, so callers cannot alter the underlying sets.
        /// </summary>
        public List<ElementId> ElementIds => (_limitedElementIds ?? _elementIds).ToList();
        public bool IsUsedTypeItem => CountInstance > 0;

        /// <summary>
        /// Copies the listed ids, joined with ", ", to the clipboard and shows a short notification
        /// in the window passed as the command parameter. The body runs through
        /// SafeExecute.Execute.
        /// </summary>
        public ICommand CopyToClipboardCommand => new RelayCommand<ModPlusWindow>(win => SafeExecute.Execute(() =>
        {
            Clipboard.SetText(string.Join(KeywordsDisplaySeparator, ElementIds));
            win.ShowNotification(Language.GetCommonItem("copied"), NotificationPosition.BottomRight, 1000);
        }));

        /// <summary>
        /// Writes each value that differs from the material and leaves equal values untouched, then
        /// accepts the result as the new baseline. When Revit rejects a pattern assignment with
        /// ArgumentException, a warning is added and the wrapper is reset to the pattern the
        /// material still holds.
        /// </summary>
        public void SetValue(ResultService resultService)
        {
            if (MaterialRevit.Name != Name)
                MaterialRevit.Name = Name;
            if (MaterialRevit.MaterialClass != MaterialClass)
                MaterialRevit.MaterialClass = MaterialClass;

            // The appearance asset is renamed here, while _originalState still holds the old name
            // that SetAppearanceAssetName compares against.
            SetAppearanceAssetName(resultService);

            if (MaterialRevit.UseRenderAppearanceForShading != UseRenderAppearanceForShading)
                MaterialRevit.UseRenderAppearanceForShading = UseRenderAppearanceForShading;
            if (MaterialRevit.Transparency != Transparency)
                MaterialRevit.Transparency = Transparency;
            // Each color is converted to a Revit color and compared first, so unchanged colors are
            // not reassigned.
            var color = ToColor(Color);
            if (MaterialRevit.Color != color)
                MaterialRevit.Color = color;
            color = ToColor(SurfaceForegroundColor);
            if (MaterialRevit.SurfaceForegroundPatternColor != color)
                MaterialRevit.SurfaceForegroundPatternColor = color;
            color = ToColor(SurfaceBackgroundColor);
            if (MaterialRevit.SurfaceBackgroundPatternColor != color)
                MaterialRevit.SurfaceBackgroundPatternColor = color;
            color = ToColor(CutForegroundColor);
            if (MaterialRevit.CutForegroundPatternColor != color)
                MaterialRevit.CutForegroundPatternColor = color;
            color = ToColor(CutBackgroundColor);
            if (MaterialRevit.CutBackgroundPatternColor != color)
                MaterialRevit.CutBackgroundPatternColor = color;
            if (MaterialRevit.SurfaceForegroundPatternId != SurfaceForegroundPattern.ElementId)
            {
                MaterialRevit.SurfaceForegroundPatternId = SurfaceForegroundPattern.ElementId;
            }

            if (MaterialRevit.SurfaceBackgroundPatternId != SurfaceBackgroundPattern.ElementId)
            {
                try
                {
                    MaterialRevit.SurfaceBackgroundPatternId = SurfaceBackgroundPattern.ElementId;
                }
                catch (ArgumentException)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("msg5"), SurfaceBackgroundPattern.Name, Name),
                        ResultItemType.Warning);
                    // Re-reads the id left on the material after the failed assignment, so the
                    // wrapper and the material agree again. The setter marks the wrapper changed
                    // until AcceptChanges below.
                    SurfaceBackgroundPattern = _fillPatternElements.FirstOrDefault(
                                                   p => p.ElementId == MaterialRevit.SurfaceBackgroundPatternId) ??
                                               new FillPatternElementWrapper();
                }
            }

            if (MaterialRevit.CutForegroundPatternId != CutForegroundPattern.ElementId)
            {
                try
                {
                    MaterialRevit.CutForegroundPatternId = CutForegroundPattern.ElementId;
                }
                catch (ArgumentException)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("msg5"), CutForegroundPattern.Name, Name),
                        ResultItemType.Warning);
                    CutForegroundPattern = _fillPatternElements.FirstOrDefault(
                                               p => p.ElementId == MaterialRevit.CutForegroundPatternId) ??
                                           new FillPatternElementWrapper();
                }
            }

            if (MaterialRevit.CutBackgroundPatternId != CutBackgroundPattern.ElementId)
            {
                try
                {
                    MaterialRevit.CutBackgroundPatternId = CutBackgroundPattern.ElementId;
                }
                catch (ArgumentException)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("msg5"), CutBackgroundPattern.Name, Name),
                        ResultItemType.Warning);
                    CutBackgroundPattern = _fillPatternElements.FirstOrDefault(
                                               p => p.ElementId == MaterialRevit.CutBackgroundPatternId) ??
                                           new FillPatternElementWrapper();
                }
            }

            // Parameters that are absent or read-only on the material are skipped inside
            // SetParameterValue.
            SetParameterValue(BuiltInParameter.ALL_MODEL_MODEL, Model);
            SetParameterValue(BuiltInParameter.ALL_MODEL_MANUFACTURER, Manufacturer);
            SetParameterValue(BuiltInParameter.ALL_MODEL_URL, Url);
            SetParameterValue(BuiltInParameter.ALL_MODEL_COST, Cost);

            // Makes everything written above the new baseline, including patterns reset after a
            // warning, and clears IsChanged.
            AcceptChanges();
        }

        /// <summary>
        /// Copies the current reflected state over the baseline, key by key.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (var pair in GetState())
            {
                _originalState[pair.Key] = pair.Value;
            }

            IsChanged = false;
        }

        /// <summary>
        /// Assigns each baseline value back through its public setter by reflection, so each
        /// assignment raises its own notification and re-checks the flag. IsChanged is then cleared
        /// explicitly. Keys with no matching property are skipped by the null-conditional call.
        /// </summary>
        public void RejectChanges()
        {
            foreach (var pair in _originalState)
            {
                GetType()
                    .GetProperty(pair.Key)?
                    .SetValue(this, pair.Value);
            }

            IsChanged = false;
        }

        /// <summary>
        /// Pushes edited description and keywords into the rendering asset. It must run before
        /// SetValue or AcceptChanges, because the changed set is computed against _originalState
        /// and is empty once the baseline is refreshed. It does nothing when nothing changed or
        /// when the material's asset id does not resolve to an appearance asset element.
        /// </summary>
        public void SetAppearanceAssetValues()
        {
            var changedProperties = GetChangedAppearanceAssetProperties();
            if (changedProperties.Count == 0)
                return;

            if (!(MaterialRevit.Document.GetElement(MaterialRevit.AppearanceAssetId) is AppearanceAssetElement appearanceAssetElement))
                return;

            using (var appearanceAssetEditScope = new AppearanceAssetEditScope(MaterialRevit.Document))
            {
                try
                {
                    // Opens the asset for editing by element id; the edits reach the document only
                    // through the Commit call below.
                    var editableAsset = appearanceAssetEditScope.Start(appearanceAssetElement.Id);

                    foreach (var pair in changedProperties)
                    {
                        // currently only string properties are supported
                        if (editableAsset.FindByName(pair.Key) is AssetPropertyString assetProperty)
                            assetProperty.Value = pair.Value;
                    }

                    appearanceAssetEditScope.Commit(true);
                }
                catch (ApplicationException)
                {
                    // On a Revit application exception, Commit is not reached and the scope is
                    // disposed. The wrapper's description and keywords are then put back to their
                    // baseline values through the setters.
                    RejectAppearanceAssetValues();
                }
            }
        }

        /// <summary>
        /// Re-reads the asset name, description and keywords from the document into the fields and
        /// makes the values read the new baseline, so they do not count as user edits. A single
        /// CheckIfChanged at the end then reflects any other pending edits.
        /// </summary>
        public void SyncAppearanceAssetValues()
        {
            SyncAppearanceAssetValue(
                nameof(AppearanceAssetName),
                GetAppearanceAssetName(),
                _appearanceAssetName,
                value => _appearanceAssetName = value);

            SyncAppearanceAssetValue(
                nameof(AppearanceAssetDescription),
                GetAppearanceAssetPropertyValue(DescriptionAssetPropertyName),
                _appearanceAssetDescription,
                value => _appearanceAssetDescription = value);

            SyncAppearanceAssetValue(
                nameof(AppearanceAssetKeywords),
                GetAppearanceAssetKeywords(),
                _appearanceAssetKeywords,
                value => _appearanceAssetKeywords = value);

            CheckIfChanged();
        }

        /// <summary>
        /// The set ignores a duplicate id. No change notification is raised here.
        /// </summary>
        public void AddElementId(ElementId elementId)
        {
            _elementIds.Add(elementId);
        }

        /// <summary>
        /// Replaces the limit, where null removes it, and notifies the three derived properties.
        /// When there is no limit and none is given, nothing changes, so the notifications are
        /// skipped.
        /// </summary>
        public void LimitElementIds(HashSet<ElementId> elementIds)
        {
            if (_limitedElementIds == null && elementIds == null)
                return;
            _limitedElementIds = elementIds;
            OnPropertyChanged(nameof(ElementIds));
            OnPropertyChanged(nameof(CountInstance));
            OnPropertyChanged(nameof(IsUsedTypeItem));
        }

        /// <summary>
        /// Removes the material from its document by id; the wrapper keeps its copied values.
        /// </summary>
        public void Delete()
        {
            MaterialRevit.Document.Delete(MaterialRevit.Id);
        }

        /// <summary>
        /// Copies red, green and blue into an opaque WPF color. If reading the channels throws,
        /// black is returned instead.
        /// </summary>
        private System.Windows.Media.Color ToSystemColor(Color color)
        {
            try
            {
                return System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
            }
            catch
            {
                return System.Windows.Media.Color.FromRgb(0, 0, 0);
            }
        }

        /// <summary>
        /// Builds a Revit color from red, green and blue only; the WPF alpha channel is not carried
        /// over.
        /// </summary>
        private Color ToColor(System.Windows.Media.Color color)
        {
            return new Color(color.R, color.G, color.B);
        }

        /// <summary>
        /// A missing parameter and a null string both read as an empty string. This matches the
        /// normalization in SetParameterValue, so an untouched empty value is not rewritten.
        /// </summary>
        private string GetParameterValue(BuiltInParameter builtInParameter)
        {
            return MaterialRevit.get_Parameter(builtInParameter)?.AsString() ?? string.Empty;
        }

        /// <summary>
        /// An absent parameter yields defaultValue; the constructor passes 0 for cost.
        /// </summary>
        private double GetParameterValue(BuiltInParameter builtInParameter, double defaultValue)
        {
            var parameter = MaterialRevit.get_Parameter(builtInParameter);
            return parameter?.AsDouble() ?? defaultValue;
        }

        /// <summary>
        /// Skips absent or read-only parameters and treats null and empty as the same value. It
        /// writes only when the normalized text differs: null against a parameter that holds no
        /// string causes no write, while "x" against "" writes "x".
        /// </summary>
        private void SetParameterValue(BuiltInParameter builtInParameter, string value)
        {
            var parameter = MaterialRevit.get_Parameter(builtInParameter);
            if (parameter == null || parameter.IsReadOnly)
                return;

            var normalizedValue = value ?? string.Empty;
            var existValue = parameter.AsString() ?? string.Empty;
            if (existValue == normalizedValue)
                return;

            parameter.Set(normalizedValue);
        }

        /// <summary>
        /// Skips absent or read-only parameters, and writes only when the stored double is not
        /// exactly equal to the new value.
        /// </summary>
        private void SetParameterValue(BuiltInParameter builtInParameter, double value)
        {
            var parameter = MaterialRevit.get_Parameter(builtInParameter);
            if (parameter == null || parameter.IsReadOnly || parameter.AsDouble().Equals(value))
                return;

            parameter.Set(value);
        }

        /// <summary>
        /// Name of the appearance asset element the material references, or an empty string when
        /// the id does not resolve to such an element.
        /// </summary>
        private string GetAppearanceAssetName()
        {
            return MaterialRevit.Document.GetElement(MaterialRevit.AppearanceAssetId) is AppearanceAssetElement appearanceAssetElement
                ? appearanceAssetElement.Name
                : string.Empty;
        }

        /// <summary>
        /// Returns the string value of a named rendering-asset property. The result is empty when
        /// there is no asset element or rendering asset, or when the property is missing or not a
        /// string property.
        /// </summary>
        private string GetAppearanceAssetPropertyValue(string propertyName)
        {
            if (!(MaterialRevit.Document.GetElement(MaterialRevit.AppearanceAssetId) is AppearanceAssetElement appearanceAssetElement))
                return string.Empty;

            var asset = appearanceAssetElement.GetRenderingAsset();
            return asset?.FindByName(propertyName) is AssetPropertyString assetProperty
                ? assetProperty.Value
                : string.Empty;
        }

        /// <summary>
        /// Converts stored keyword text to display form: ":wood:oak" splits on ':' into wood and
        /// oak, which are joined as "wood, oak".
        /// </summary>
        private string GetAppearanceAssetKeywords()
        {
            var keywords = SplitValues(GetAppearanceAssetPropertyValue(KeywordAssetPropertyName), AssetPropertyValuesSeparator);
            return string.Join(KeywordsDisplaySeparator, keywords);
        }

        /// <summary>
        /// Inverse of GetAppearanceAssetKeywords, splitting on comma or colon. For example, "wood,
        /// oak ,,pine" gives wood, oak and pine and returns ":wood:oak:pine". No keywords gives an
        /// empty string rather than a lone separator.
        /// </summary>
        private string ToAssetKeywords(string keywords)
        {
            var keywordsList = SplitValues(keywords, ',', AssetPropertyValuesSeparator);
            return keywordsList.Count == 0
                ? string.Empty
                : $"{AssetPropertyValuesSeparator}{string.Join(AssetPropertyValuesSeparator.ToString(), keywordsList)}";
        }

        /// <summary>
        /// Null or whitespace input yields an empty list. Otherwise each piece is trimmed, and
        /// pieces that are empty after trimming, such as " " between two separators, are dropped.
        /// </summary>
        private List<string> SplitValues(string value, params char[] separators)
        {
            if (string.IsNullOrWhiteSpace(value))
                return new List<string>();

            return value
                .Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => v.Trim())
                .Where(v => !string.IsNullOrEmpty(v))
                .ToList();
        }

        /// <summary>
        /// Maps asset property names to new values for the description and keywords. A value is
        /// included only when it differs from both the baseline and the asset's current value, so
        /// an edit already in the asset is not written again. Keywords are compared in their stored
        /// colon form.
        /// </summary>
        private Dictionary<string, string> GetChangedAppearanceAssetProperties()
        {
            var changedProperties = new Dictionary<string, string>();

            if (IsChangedFromOriginalState(nameof(AppearanceAssetDescription), AppearanceAssetDescription) &&
                AppearanceAssetDescription != GetAppearanceAssetPropertyValue(DescriptionAssetPropertyName))
            {
                changedProperties.Add(DescriptionAssetPropertyName, AppearanceAssetDescription);
            }

            var keywordsValue = ToAssetKeywords(AppearanceAssetKeywords);
            if (IsChangedFromOriginalState(nameof(AppearanceAssetKeywords), AppearanceAssetKeywords) &&
                keywordsValue != GetAppearanceAssetPropertyValue(KeywordAssetPropertyName))
            {
                changedProperties.Add(KeywordAssetPropertyName, keywordsValue);
            }

            return changedProperties;
        }

        /// <summary>
        /// Restores through the setters, so change tracking and notifications run.
        /// </summary>
        private void RejectAppearanceAssetValues()
        {
            if (_originalState.TryGetValue(nameof(AppearanceAssetDescription), out var descriptionValue))
                AppearanceAssetDescription = descriptionValue as string;

            if (_originalState.TryGetValue(nameof(AppearanceAssetKeywords), out var keywordsValue))
                AppearanceAssetKeywords = keywordsValue as string;
        }

        /// <summary>
        /// Does nothing when the document value equals the current one. Otherwise it sets the field
        /// through the delegate, bypassing the setter and its per-property check, records the value
        /// as the baseline, and notifies the binding.
        /// </summary>
        private void SyncAppearanceAssetValue(string propertyName, string value, string currentValue, Action<string> setValue)
        {
            if (value == currentValue)
                return;

            setValue(value);
            _originalState[propertyName] = value;
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns false when the property has no baseline entry. Equals is null-safe, so null
        /// against "" counts as a change.
        /// </summary>
        private bool IsChangedFromOriginalState(string propertyName, object value)
        {
            return _originalState.TryGetValue(propertyName, out var originalValue) &&
                   !Equals(originalValue, value);
        }

        /// <summary>
        /// Renames the asset only when the edited name is not blank and differs from both the
        /// baseline and the element's current name. A rename rejected with ArgumentException adds a
        /// warning and resets the wrapper's name to the element's name.
        /// </summary>
        private void SetAppearanceAssetName(ResultService resultService)
        {
            if (string.IsNullOrWhiteSpace(AppearanceAssetName) ||
                !_originalState.TryGetValue(nameof(AppearanceAssetName), out var originalName) ||
                Equals(originalName, AppearanceAssetName))
                return;

            if (!(MaterialRevit.Document.GetElement(MaterialRevit.AppearanceAssetId) is AppearanceAssetElement appearanceAssetElement) ||
                appearanceAssetElement.Name == AppearanceAssetName)
                return;

            try
            {
                appearanceAssetElement.Name = AppearanceAssetName;
            }
            catch (ArgumentException)
            {
                resultService.Add(
                    string.Format(Language.GetItem("msg6"), AppearanceAssetName, Name),
                    ResultItemType.Warning);
                AppearanceAssetName = appearanceAssetElement.Name;
            }
        }

        private void CheckIfChanged()
        {
            IsChanged = !IsEqualToOriginalState();
        }

        /// <summary>
        /// Compares each baseline entry with a fresh reflected snapshot using object.Equals, so
        /// boxed colors and doubles compare by value. The first missing key or mismatch returns
        /// false.
        /// </summary>
        private bool IsEqualToOriginalState()
        {
            var state = GetState();
            foreach (var originalPair in _originalState)
            {
                if (!state.ContainsKey(originalPair.Key) || !Equals(state[originalPair.Key], originalPair.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reflects over public instance properties that have both a getter and a setter, excluding
        /// IsChanged so the flag does not track itself. Get-only members such as Id, MaterialRevit
        /// and the counts are left out. Any public settable property added later joins change
        /// tracking and RejectChanges automatically.
        /// </summary>
        private Dictionary<string, object> GetState()
        {
            var properties = GetType()
                .GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.Name != nameof(IsChanged));

            return properties
                .ToDictionary(p => p.Name, p => p.GetValue(this));
        }
    }

    /// <summary>Wrapper for AppearanceAssetElement</summary>
    public class RenderAppearanceWrapper : ICustomTypeDescriptor
    {
        /// <summary>
        /// The wrapped asset. Every forwarded TypeDescriptor call describes it, and it is returned
        /// as the owner of every property.
        /// </summary>
        private readonly Asset _asset;
        /// <summary>
        /// Built once in the constructor and returned for every GetProperties call.
        /// </summary>
        private PropertyDescriptorCollection _propertyDescriptors;

        /// <summary>
        /// Property descriptors are built here, so the list of wrapped properties is fixed at
        /// construction.
        /// </summary>
        public RenderAppearanceWrapper(Asset asset)
        {
            _asset = asset;
            GetAssetProperties();
        }

        /// <inheritdoc />
        public AttributeCollection GetAttributes()
        {
            // Forwards to TypeDescriptor for the asset with noCustomTypeDesc false, so custom type
            // description registered for the asset is considered; the other forwarding members
            // work the same way.
            return TypeDescriptor.GetAttributes(_asset, false);
        }

        /// <inheritdoc />
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(_asset, false);
        }

        /// <inheritdoc />
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(_asset, false);
        }

        /// <inheritdoc />
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(_asset, false);
        }

        /// <inheritdoc />
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(_asset, false);
        }

        /// <inheritdoc />
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(_asset, false);
        }

        /// <inheritdoc />
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(_asset, editorBaseType, false);
        }

        /// <inheritdoc />
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(_asset, attributes, false);
        }

        /// <inheritdoc />
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(_asset, false);
        }

        /// <inheritdoc />
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; the same prebuilt collection is returned.
            return _propertyDescriptors;
        }

        /// <inheritdoc />
        public PropertyDescriptorCollection GetProperties()
        {
            return _propertyDescriptors;
        }

        /// <inheritdoc />
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Consumers pass the asset, not this wrapper, as the component to the property
            // descriptors.
            return _asset;
        }

        /// <summary>
        /// Runs only once: the first call creates the collection and fills it, and later calls
        /// return at once. Each non-null property read by index from 0 to Size - 1 is wrapped in an
        /// AssetPropertyWrapper descriptor.
        /// </summary>
        private void GetAssetProperties()
        {
            if (_propertyDescriptors == null)
                _propertyDescriptors = new PropertyDescriptorCollection(System.Array.Empty<PropertyDescriptor>());
            else
                return;

            for (var i = 0; i < _asset.Size; i++)
            {
                var p = _asset.Get(i);
                if (p != null)
                {
                    var cur = new AssetPropertyWrapper(p);
                    _propertyDescriptors.Add(cur);
                }
            }
        }
    }
}
