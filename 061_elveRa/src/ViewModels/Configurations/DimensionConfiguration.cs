/*
 * Configures linear dimensioning for a whole document and owns the list of per-category
 * configurations. The constructor collects the document's linear dimension types and puts a
 * SetByMainConfiguration placeholder at index 0. It exposes the list without the placeholder for
 * its own choice, but passes the full list to every DimensionCategoryConfiguration it creates.
 * AllowableCategories lists fourteen categories sorted by display name; rebar is offered in its
 * InSection state. GetState and SetState persist the selected type by display name, MergeDimension
 * and the category states.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using elveRa.Services;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace elveRa.ViewModels.Configurations
{
    /// <summary>
    /// View-model for configuration of all for linear dimension
    /// </summary>
    public class DimensionConfiguration : AnnotateConfiguration
    {
        #region Private fields

        /// <summary>
        /// Full type list including the placeholder; it is shared by reference with each category
        /// configuration created here.
        /// </summary>
        private readonly List<RevitElementType> _types;
        private RevitElementType _selectedElementType;
        private bool _mergeDimension;
        #endregion

        /// <summary>
        /// View-model for configuration of all for linear dimension
        /// doc - доступный документ
        /// </summary>
        public DimensionConfiguration(string displayName, Document doc)
            : base(displayName)
        {
            _types = new CollectorService(doc)
                .GetLinerDimensionTypes()
                .Select(t => new RevitElementType(ElementTypeType.Revit, t)).ToList();
            // The placeholder has a null element, so category configurations can offer deferring
            // to this main configuration.
            _types.Insert(0, new RevitElementType(ElementTypeType.SetByMainConfiguration, null));
            // Skip(1) is deferred over _types, so the main configuration never offers the
            // placeholder. The selection is the first real type, or null if the document has none.
            ElementTypes = _types.Skip(1);
            SelectedElementType = ElementTypes.FirstOrDefault();
        }

        /// <inheritdoc />
        public override List<RevitBuiltInCategory> AllowableCategories { get; } = new[]
            {
                new RevitBuiltInCategory(BuiltInCategory.OST_Walls, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Columns, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_StructuralColumns, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Floors, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_StructuralFoundation, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Windows, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Doors, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_StructuralFraming, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Rebar, CategorySpecifiedState.InSection),
                new RevitBuiltInCategory(BuiltInCategory.OST_PipeCurves, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_DuctCurves, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_CableTray, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_Furniture, CategorySpecifiedState.Normal),
                new RevitBuiltInCategory(BuiltInCategory.OST_GenericModel, CategorySpecifiedState.Normal)
            }.OrderBy(c => c.DisplayName).ToList();

        /// <summary>
        /// Доступные типы
        /// </summary>
        public IEnumerable<RevitElementType> ElementTypes { get; protected set; }

        /// <summary>
        /// Выбранный тип
        /// </summary>
        public RevitElementType SelectedElementType
        {
            get => _selectedElementType;
            set
            {
                if (_selectedElementType == value)
                    return;
                _selectedElementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Объединять размеры (в том случае, если опорным объектом является та же категория)
        /// </summary>
        public bool MergeDimension
        {
            get => _mergeDimension;
            set
            {
                if (_mergeDimension == value)
                    return;
                _mergeDimension = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public override ICommand AddCategoryConfigurationCommand => new RelayCommand<RevitBuiltInCategory>(category =>
        {
            // Constructing a rebar category can throw, for example when no type has a document.
            // The error is shown in a box instead of escaping the command. A new RelayCommand is
            // created each time the property is read.
            try
            {
                // Categories added through the UI command start selected.
                CategoryConfigurations.Add(new DimensionCategoryConfiguration(category, _types) { IsSelected = true });
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <inheritdoc />
        public override CategoryConfiguration AddCategoryConfiguration(BuiltInCategory builtInCategory, CategorySpecifiedState categorySpecifiedState)
        {
            // Unlike the command, this path does not set IsSelected and lets exceptions reach the
            // caller. It returns the instance so the caller can apply a saved state to it.
            var c = new DimensionCategoryConfiguration(new RevitBuiltInCategory(builtInCategory, categorySpecifiedState), _types);
            CategoryConfigurations.Add(c);
            return c;
        }

        /// <inheritdoc />
        public override AnnotationConfigurationState GetState()
        {
            // Each category configuration contributes its own state object through its GetState
            // override.
            return new DimensionConfigurationState
            {
                Proceed = Proceed,
                OffsetFrom = OffsetFrom,
                SelectedElementType = SelectedElementType?.DisplayName ?? string.Empty,
                CategoryConfigurationStates =
                    CategoryConfigurations.Select(c => c.GetState()).ToList(),
                MergeDimension = MergeDimension
            };
        }

        /// <inheritdoc />
        public override void SetState(AnnotationConfigurationState state)
        {
            base.SetState(state);
            if (state is DimensionConfigurationState dimensionConfigurationState)
            {
                // The match is by DisplayName in the list without the placeholder. When nothing
                // matches, the constructor's default selection stays.
                var t = ElementTypes?.FirstOrDefault(c => c.DisplayName == dimensionConfigurationState.SelectedElementType);
                if (t != null)
                    SelectedElementType = t;
                MergeDimension = dimensionConfigurationState.MergeDimension;
            }
        }
    }
}
