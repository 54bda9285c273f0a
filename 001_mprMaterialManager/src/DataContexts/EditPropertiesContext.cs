/*
 * Edits the properties of the materials currently selected in the main context, shown as one
 * combined set of values. UpdateSelectedProperties reads every selected MaterialWrapper and sets
 * each property to the value they all share, or to null when they differ. When the user then
 * changes a property, its setter writes the new value by name onto every selected wrapper through
 * reflection and raises HasPendingChanges. The two colour commands pass their work to
 * RevitEvent.Run. SetAppearanceColorCommand reads a colour from the Revit document inside a
 * transaction group that is then rolled back.
 */
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprMaterialManager.Models;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using static RenbeRia.ModPlus;
using Color = System.Windows.Media.Color;

namespace mprMaterialManager.DataContexts
{
    public class EditPropertiesContext : ObservableObject
    {
        /// <summary>
        /// The backing fields hold the combined value of the selection. Null, or a null Nullable
        /// for the value types, means the selected materials disagree, so nothing is shown and
        /// nothing is written back.
        /// </summary>
        private string _name;
        private string _appearanceAssetName;
        private string _appearanceAssetDescription;
        private string _appearanceAssetKeywords;
        private bool _canEditAppearanceAsset;
        private string _materialClass;
        private Color? _color;
        private bool? _useRenderAppearanceForShading;
        private Color? _surfaceForegroundColor;
        private Color? _surfaceBackgroundColor;
        private Color? _cutForegroundColor;
        private Color? _cutBackgroundColor;
        private FillPatternElementWrapper _cutForegroundPattern;
        private FillPatternElementWrapper _cutBackgroundPattern;
        private FillPatternElementWrapper _surfaceForegroundPattern;
        private FillPatternElementWrapper _surfaceBackgroundPattern;
        private int? _transparency;

        /// <summary>
        /// Supplies SelectedMaterials, which every setter writes into, and AllMaterials, which
        /// HasPendingChanges scans.
        /// </summary>
        private readonly MainContext _mainContext;

        public EditPropertiesContext(MainContext mainContext)
        {
            _mainContext = mainContext;
        }

        /// <summary>
        /// Name for the selection. It is null when the selected materials have different names.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // The early return keeps a repeated assignment from writing to the wrappers again
                // or raising extra notifications.
                if (value == _name)
                    return;
                _name = value;
                OnPropertyChanged();
                // A null value only marks the selection as mixed, so it is shown but not written.
                // For example, with three materials named "A", "A" and "B",
                // UpdateSelectedProperties sets Name to null and none of the three is renamed.
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(Name), _name);
                    UpdateChangedFlags();
                }

                // Raised outside the null check because CanSetAppearanceAssetNameFromName compares
                // Name with AppearanceAssetName, so its result can change even when the new value
                // is null.
                OnPropertyChanged(nameof(CanSetAppearanceAssetNameFromName));
            }
        }

        /// <summary>
        /// Same pattern as Name. It also re-raises CanSetAppearanceAssetNameFromName, because that
        /// flag compares the two names.
        /// </summary>
        public string AppearanceAssetName
        {
            get => _appearanceAssetName;
            set
            {
                if (value == _appearanceAssetName)
                    return;
                _appearanceAssetName = value;
                OnPropertyChanged();
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(AppearanceAssetName), _appearanceAssetName);
                    UpdateChangedFlags();
                }

                OnPropertyChanged(nameof(CanSetAppearanceAssetNameFromName));
            }
        }

        public string AppearanceAssetDescription
        {
            get => _appearanceAssetDescription;
            set
            {
                if (value == _appearanceAssetDescription)
                    return;
                _appearanceAssetDescription = value;
                OnPropertyChanged(nameof(AppearanceAssetDescription));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(AppearanceAssetDescription), _appearanceAssetDescription);
                    UpdateChangedFlags();
                }
            }
        }

        public string AppearanceAssetKeywords
        {
            get => _appearanceAssetKeywords;
            set
            {
                if (value == _appearanceAssetKeywords)
                    return;
                _appearanceAssetKeywords = value;
                OnPropertyChanged(nameof(AppearanceAssetKeywords));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(AppearanceAssetKeywords), _appearanceAssetKeywords);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// True only when every selected material has an appearance asset, as set in
        /// UpdateSelectedProperties. It is a view-only flag and is never written to the wrappers.
        /// </summary>
        public bool CanEditAppearanceAsset
        {
            get => _canEditAppearanceAsset;
            set
            {
                if (value == _canEditAppearanceAsset)
                    return;
                _canEditAppearanceAsset = value;
                OnPropertyChanged(nameof(CanEditAppearanceAsset));
                // AppearanceAssetHint and CanSetAppearanceAssetNameFromName are both derived from
                // this flag, so the view has to be told to read them again.
                OnPropertyChanged(nameof(AppearanceAssetHint));
                OnPropertyChanged(nameof(CanSetAppearanceAssetNameFromName));
            }
        }

        /// <summary>
        /// Localized hint text while the appearance asset can be edited, and an empty string
        /// otherwise.
        /// </summary>
        public string AppearanceAssetHint => CanEditAppearanceAsset ? Language.GetItem("t4") : string.Empty;

        /// <summary>
        /// Material class shared by the selection, or null when the selected materials differ.
        /// </summary>
        public string MaterialClass
        {
            get => _materialClass;
            set
            {
                if (value == _materialClass)
                    return;
                _materialClass = value;
                OnPropertyChanged(nameof(MaterialClass));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(MaterialClass), _materialClass);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// Shading colour shared by the selection. Equals on the nullable struct treats two nulls
        /// as equal and compares RGBA values otherwise.
        /// </summary>
        public Color? Color
        {
            get => _color;
            set
            {
                if (value.Equals(_color))
                    return;
                _color = value;
                OnPropertyChanged(nameof(Color));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(Color), value);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// The four pattern colours (surface and cut, foreground and background) follow the same
        /// rule: a non-null colour is written to every selected wrapper, and null means the colours
        /// are mixed.
        /// </summary>
        public Color? SurfaceForegroundColor
        {
            get => _surfaceForegroundColor;
            set
            {
                if (Nullable.Equals(value, _surfaceForegroundColor))
                    return;
                _surfaceForegroundColor = value;
                OnPropertyChanged(nameof(SurfaceForegroundColor));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(SurfaceForegroundColor), value);
                    UpdateChangedFlags();
                }
            }
        }

        public Color? SurfaceBackgroundColor
        {
            get => _surfaceBackgroundColor;
            set
            {
                if (Nullable.Equals(value, _surfaceBackgroundColor))
                    return;
                _surfaceBackgroundColor = value;
                OnPropertyChanged(nameof(SurfaceBackgroundColor));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(SurfaceBackgroundColor), value);
                    UpdateChangedFlags();
                }
            }
        }

        public Color? CutForegroundColor
        {
            get => _cutForegroundColor;
            set
            {
                if (Nullable.Equals(value, _cutForegroundColor))
                    return;
                _cutForegroundColor = value;
                OnPropertyChanged(nameof(CutForegroundColor));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(CutForegroundColor), value);
                    UpdateChangedFlags();
                }
            }
        }

        public Color? CutBackgroundColor
        {
            get => _cutBackgroundColor;
            set
            {
                if (Nullable.Equals(value, _cutBackgroundColor))
                    return;
                _cutBackgroundColor = value;
                OnPropertyChanged(nameof(CutBackgroundColor));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(CutBackgroundColor), value);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// Three-state flag: true or false when every selected material agrees, and null when they
        /// are mixed. The colour commands check for exactly false, so the mixed state is not
        /// treated as false.
        /// </summary>
        public bool? UseRenderAppearanceForShading
        {
            get => _useRenderAppearanceForShading;
            set
            {
                if (value == _useRenderAppearanceForShading)
                    return;
                _useRenderAppearanceForShading = value;
                OnPropertyChanged(nameof(UseRenderAppearanceForShading));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(UseRenderAppearanceForShading), value);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// The four fill-pattern properties compare wrappers with object.Equals before writing. In
        /// UpdateSelectedProperties, equality across the selection is decided by IsEqual instead.
        /// </summary>
        public FillPatternElementWrapper CutForegroundPattern
        {
            get => _cutForegroundPattern;
            set
            {
                if (Equals(value, _cutForegroundPattern))
                    return;
                _cutForegroundPattern = value;
                OnPropertyChanged(nameof(CutForegroundPattern));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(CutForegroundPattern), value);
                    UpdateChangedFlags();
                }
            }
        }

        public FillPatternElementWrapper CutBackgroundPattern
        {
            get => _cutBackgroundPattern;
            set
            {
                if (Equals(value, _cutBackgroundPattern))
                    return;
                _cutBackgroundPattern = value;
                OnPropertyChanged(nameof(CutBackgroundPattern));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(CutBackgroundPattern), value);
                    UpdateChangedFlags();
                }
            }
        }

        public FillPatternElementWrapper SurfaceForegroundPattern
        {
            get => _surfaceForegroundPattern;
            set
            {
                if (Equals(value, _surfaceForegroundPattern))
                    return;
                _surfaceForegroundPattern = value;
                OnPropertyChanged(nameof(SurfaceForegroundPattern));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(SurfaceForegroundPattern), value);
                    UpdateChangedFlags();
                }
            }
        }

        public FillPatternElementWrapper SurfaceBackgroundPattern
        {
            get => _surfaceBackgroundPattern;
            set
            {
                if (Equals(value, _surfaceBackgroundPattern))
                    return;
                _surfaceBackgroundPattern = value;
                OnPropertyChanged(nameof(SurfaceBackgroundPattern));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(SurfaceBackgroundPattern), value);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// Transparency shared by the selection, or null when the selected materials differ.
        /// </summary>
        public int? Transparency
        {
            get => _transparency;
            set
            {
                if (value == _transparency)
                    return;
                _transparency = value;
                OnPropertyChanged(nameof(Transparency));
                if (value != null)
                {
                    SetSelectedEntitiesProperty(nameof(Transparency), value);
                    UpdateChangedFlags();
                }
            }
        }

        /// <summary>
        /// Covers every loaded material, not only the selected ones, so it stays true after the
        /// selection moves away from an edited material.
        /// </summary>
        public bool HasPendingChanges => _mainContext.AllMaterials.Any(e => e.IsChanged);

        /// <summary>
        /// True only when exactly one material is selected, its asset is editable, Name is not
        /// blank and Name differs from AppearanceAssetName. For example, Name "Concrete" with asset
        /// name "Generic" gives true. After the command runs, both names are "Concrete" and the
        /// result becomes false.
        /// </summary>
        public bool
            CanSetAppearanceAssetNameFromName => _mainContext.SelectedMaterials is { Count: 1 } && CanEditAppearanceAsset &&
                                                 !string.IsNullOrWhiteSpace(Name) && Name != AppearanceAssetName;

        /// <summary>
        /// Copies Name into AppearanceAssetName. That setter then writes the value to the selected
        /// wrappers and re-raises the enabling flag.
        /// </summary>
        public ICommand SetAppearanceAssetNameFromNameCommand => new RelayCommand(() => AppearanceAssetName = Name);

        /// <summary>
        /// Applies one colour to all four pattern colours through their setters, so each one
        /// reaches every selected wrapper. The shading colour is also set only when render
        /// appearance is definitely off. When it is on or mixed, that colour is left to
        /// SetAppearanceColorCommand.
        /// </summary>
        public ICommand SetColorForAllModeCommand => new RelayCommand<Color>(color => RevitEvent.Run(() => SafeExecute.Execute(() =>
                                                                                {
                                                                                    SurfaceForegroundColor = color;
                                                                                    SurfaceBackgroundColor = color;
                                                                                    CutForegroundColor = color;
                                                                                    CutBackgroundColor = color;
                                                                                    if (UseRenderAppearanceForShading == false)
                                                                                    {
                                                                                        Color = color;
                                                                                    }
                                                                                })));

        /// <summary>
        /// Loads the render-appearance colour of the first selected material into Color. It does
        /// nothing when render appearance is definitely off, and runs when the flag is true or
        /// mixed. It expects at least one selected material.
        /// </summary>
        public ICommand SetAppearanceColorCommand => new RelayCommand(() => RevitEvent.Run(() => SafeExecute.Execute(() =>
                                                                          {
                                                                              if (UseRenderAppearanceForShading == false)
                                                                              {
                                                                                  return;
                                                                              }

                                                                              // get color from revit
                                                                              var currentSelection = UiApplication.ActiveUIDocument.Selection.GetElementIds();
                                                                              // The group wraps the transaction, so the committed
                                                                              // change can be undone after the colour has been
                                                                              // read.
                                                                              using (var tg = new TransactionGroup(UiApplication.ActiveUIDocument.Document))
                                                                              {
                                                                                  tg.Start("ServiceTransactionGroup");
                                                                                  using (var t = new Transaction(UiApplication.ActiveUIDocument.Document))
                                                                                  {
                                                                                      // Only the first selected material is probed. Its
                                                                                      // resulting colour is then applied to the whole
                                                                                      // selection through the Color setter.
                                                                                      var firstMaterial = _mainContext.SelectedMaterials.First().MaterialRevit;
                                                                                      t.Start("ServiceTransaction");
                                                                                      // Switching this flag on makes the material's Color
                                                                                      // report the colour taken from the render
                                                                                      // appearance, which is then read after Commit.
                                                                                      firstMaterial.UseRenderAppearanceForShading = true;
                                                                                      t.Commit();
                                                                                      // Assigning Color pushes the colour to every
                                                                                      // selected wrapper while the document change is
                                                                                      // still open.
                                                                                      Color = ToSystemColor(firstMaterial.Color);
                                                                                  }

                                                                                  // Rolling back the group undoes the committed flag
                                                                                  // change, so the Revit material is left as it was.
                                                                                  // Only the colour copied into the wrappers remains.
                                                                                  tg.RollBack();
                                                                              }

                                                                              // restore selection
                                                                              UiApplication.ActiveUIDocument.Selection.SetElementIds(currentSelection);
                                                                          })));

        /// <summary>
        /// Rebuilds every displayed value from the current selection. Call it whenever the
        /// selection changes. Each property receives either the first material's value, when all
        /// selected materials share it, or null to mark it as mixed.
        /// </summary>
        public void UpdateSelectedProperties()
        {
            var revitEntities = _mainContext.SelectedMaterials;
            // With nothing selected, the displayed values are kept and only the naming flag is
            // refreshed, since its Count check now fails.
            if (revitEntities.Count == 0)
            {
                OnPropertyChanged(nameof(CanSetAppearanceAssetNameFromName));
                return;
            }

            var firstMaterialWrapper = _mainContext.SelectedMaterials.First();

            // Assigning through the setters writes the shared value back onto the same wrappers
            // and raises HasPendingChanges. When the value is unchanged, the setter returns early
            // and nothing is written.
            Name = revitEntities.All(x => x.Name == firstMaterialWrapper.Name) ? firstMaterialWrapper.Name : null;
            AppearanceAssetName = revitEntities.All(x => x.AppearanceAssetName == firstMaterialWrapper.AppearanceAssetName)
                ? firstMaterialWrapper.AppearanceAssetName
                : null;
            AppearanceAssetDescription = revitEntities.All(x => x.AppearanceAssetDescription == firstMaterialWrapper.AppearanceAssetDescription)
                ? firstMaterialWrapper.AppearanceAssetDescription
                : null;
            AppearanceAssetKeywords = revitEntities.All(x => x.AppearanceAssetKeywords == firstMaterialWrapper.AppearanceAssetKeywords)
                ? firstMaterialWrapper.AppearanceAssetKeywords
                : null;

            // Appearance asset editing is allowed only when every selected material has an asset.
            // One material without an asset disables it for the whole selection.
            CanEditAppearanceAsset = revitEntities.All(x => x.HasAppearanceAsset);

            MaterialClass = revitEntities.All(x => x.MaterialClass == firstMaterialWrapper.MaterialClass)
                ? firstMaterialWrapper.MaterialClass
                : null;

            Color = revitEntities.All(x => x.Color == firstMaterialWrapper.Color)
                ? firstMaterialWrapper.Color
                : null;

            SurfaceForegroundColor = revitEntities.All(x => x.SurfaceForegroundColor == firstMaterialWrapper.SurfaceForegroundColor)
                ? firstMaterialWrapper.SurfaceForegroundColor
                : null;

            SurfaceBackgroundColor = revitEntities.All(x => x.SurfaceBackgroundColor == firstMaterialWrapper.SurfaceBackgroundColor)
                ? firstMaterialWrapper.SurfaceBackgroundColor
                : null;

            CutForegroundColor = revitEntities.All(x => x.CutForegroundColor == firstMaterialWrapper.CutForegroundColor)
                ? firstMaterialWrapper.CutForegroundColor
                : null;

            CutBackgroundColor = revitEntities.All(x => x.CutBackgroundColor == firstMaterialWrapper.CutBackgroundColor)
                ? firstMaterialWrapper.CutBackgroundColor
                : null;

            Transparency = revitEntities.All(x => x.Transparency == firstMaterialWrapper.Transparency)
                ? firstMaterialWrapper.Transparency
                : null;

            UseRenderAppearanceForShading = revitEntities.All(x => x.UseRenderAppearanceForShading == firstMaterialWrapper.UseRenderAppearanceForShading)
                ? firstMaterialWrapper.UseRenderAppearanceForShading
                : null;

            // Patterns are compared with IsEqual against the first material's wrapper, not by
            // reference.
            SurfaceForegroundPattern = revitEntities.All(x => x.SurfaceForegroundPattern.IsEqual(firstMaterialWrapper.SurfaceForegroundPattern))
                ? firstMaterialWrapper.SurfaceForegroundPattern
                : null;

            SurfaceBackgroundPattern = revitEntities.All(x => x.SurfaceBackgroundPattern.IsEqual(firstMaterialWrapper.SurfaceBackgroundPattern))
                ? firstMaterialWrapper.SurfaceBackgroundPattern
                : null;

            CutForegroundPattern = revitEntities.All(x => x.CutForegroundPattern.IsEqual(firstMaterialWrapper.CutForegroundPattern))
                ? firstMaterialWrapper.CutForegroundPattern
                : null;

            CutBackgroundPattern = revitEntities.All(x => x.CutBackgroundPattern.IsEqual(firstMaterialWrapper.CutBackgroundPattern))
                ? firstMaterialWrapper.CutBackgroundPattern
                : null;

            // Raised last because the flag depends on the Name, AppearanceAssetName and
            // CanEditAppearanceAsset values set above.
            OnPropertyChanged(nameof(CanSetAppearanceAssetNameFromName));
        }

        /// <summary>
        /// Only raises the change notification. HasPendingChanges is computed on read from the
        /// IsChanged flags.
        /// </summary>
        public void UpdateChangedFlags()
        {
            OnPropertyChanged(nameof(HasPendingChanges));
        }

        /// <summary>
        /// Writes a value to every selected MaterialWrapper through its public property of the same
        /// name. Each setter passes nameof of itself, so the names match. When no property has that
        /// name, the write is skipped without an error.
        /// </summary>
        private void SetSelectedEntitiesProperty(string propertyName, object value)
        {
            foreach (var entity in _mainContext.SelectedMaterials)
            {
                // The property is looked up once for each selected entity. The value is boxed as
                // object, so its runtime type must match the wrapper property for SetValue to
                // succeed.
                var property = typeof(MaterialWrapper).GetProperty(propertyName);
                if (property != null)
                {
                    property.SetValue(entity, value);
                }
            }
        }

        /// <summary>
        /// Converts a Revit colour to a WPF colour with full opacity. For example, Revit (128, 64,
        /// 0) becomes an opaque colour with alpha 255.
        /// </summary>
        private Color ToSystemColor(Autodesk.Revit.DB.Color color)
        {
            return System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
        }
    }
}
