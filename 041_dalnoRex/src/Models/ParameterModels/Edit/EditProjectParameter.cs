/*
 * Builds an editable row for a project parameter from either a SharedParameterElement or a
 * ParameterElement. Each constructor sets its capability flags first and then calls FillFrom.
 * FillFrom reads the definition's name, data type and group, then looks the definition up in the
 * document's binding map to derive instance or type, the category list and the VariesAcrossGroups
 * state, and it can turn some flags back off. Visibility is the base result narrowed by two extra
 * filter flags, whose setters rerun UpdateVisibility. The copy command turns the Categories list
 * into prefixed text for the clipboard.
 */
namespace dalnoRex.Models.ParameterModels.Edit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Autodesk.Revit.DB;
    using Enums;
    using Extensions;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusStyle.Controls;

    /// <summary>
    /// Параметр проекта в режиме редактирования семейства
    /// </summary>
    public class EditProjectParameter : EditBaseParameter
    {
        /// <summary>
        /// Both filter flags start true, so a new row is hidden only by the base visibility rules
        /// until a filter clears one of them.
        /// </summary>
        private bool _isVisibleByVariesAcrossGroups = true;
        private bool _isVisibleByCategoryDisplayString = true;

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="parameter">Параметр из коллекии</param>
        public EditProjectParameter(SharedParameterElement parameter)
        {
            Id = parameter.Id;
            // This read-only property is what FillFrom reads everything from, so it must be
            // assigned before FillFrom runs.
            InternalDefinition = parameter.GetDefinition();
            // These are only starting values: FillFrom sets CanChangeInstanceOrType and
            // CanChangeGroup to false when the definition has no binding.
            CanChangeGroup = true;
            CanChangeInstanceOrType = true;
            CanRemove = true;
            CanRename = false;
            // IsShared must be set before FillFrom, which copies it into CanChangeCategories for a
            // bound parameter.
            IsShared = true;
            Guid = parameter.GuidValue;
            FillFrom(parameter.Document);
            CreationType = Language.GetItem("t20");
            CreationTypeForeground = (SolidColorBrush)Interop.GetCurrentWindow().Resources["SuccessBrush"];
        }

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="parameter">Параметр из коллекии</param>
        public EditProjectParameter(ParameterElement parameter)
        {
            Id = parameter.Id;
            InternalDefinition = parameter.GetDefinition();
            // Non-shared parameters start with group and instance/type changes off, and because
            // IsShared is false they also end with CanChangeCategories false.
            CanChangeGroup = false;
            CanChangeInstanceOrType = false;
            CanRemove = true;
            CanRename = false;
            IsShared = false;
            Guid = Guid.Empty;
            FillFrom(parameter.Document);
            CreationType = Language.GetItem("t26");
            CreationTypeForeground = (SolidColorBrush)Interop.GetCurrentWindow().Resources["BlackBrush"];
        }

        /// <summary>
        /// Id
        /// </summary>
        public ElementId Id { get; private set; }

        /// <summary>
        /// Свойство
        /// </summary>
        public InternalDefinition InternalDefinition { get; }

        /// <summary>
        /// Параметр привязки
        /// </summary>
        public Binding Binding { get; protected set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public bool VariesAcrossGroups { get; private set; }

        /// <summary>
        /// Отображаемое значение
        /// </summary>
        public string VariesAcrossGroupsDisplayValue { get; private set; }

        /// <summary>
        /// Признак того, что можно выполнять изменение значения VariesAcrossGroups
        /// </summary>
        public bool CanChangeVariesAcrossGroups { get; private set; }

        /// <summary>
        /// Признак видимости параметра по значению <see cref="VariesAcrossGroups"/>
        /// </summary>
        public bool IsVisibleByVariesAcrossGroups
        {
            get => _isVisibleByVariesAcrossGroups;
            set
            {
                if (_isVisibleByVariesAcrossGroups == value)
                    return;
                _isVisibleByVariesAcrossGroups = value;
                OnPropertyChanged(nameof(IsVisibleByVariesAcrossGroups));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Отображаемый список категорий
        /// </summary>
        public string CategoryDisplayString { get; private set; }

        /// <summary>
        /// Признак видимости параметра по значению <see cref="CategoryDisplayString"/>
        /// </summary>
        public bool IsVisibleByCategoryDisplayString
        {
            get => _isVisibleByCategoryDisplayString;
            set
            {
                if (_isVisibleByCategoryDisplayString == value)
                    return;
                _isVisibleByCategoryDisplayString = value;
                OnPropertyChanged(nameof(IsVisibleByCategoryDisplayString));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Список категорий
        /// </summary>
        public List<BuiltInCategory> Categories { get; private set; }

        /// <summary>
        /// Признак того, что можно выполнять изменение списка категорий
        /// </summary>
        public bool CanChangeCategories { get; private set; }

        /// <summary>
        /// Признак того, что можно скопировать список категорий в буфер обмена
        /// </summary>
        public bool CanCopyCategoriesToClipboard { get; private set; }

        /// <summary>
        /// Копирование списка категорий в буфер обмена
        /// </summary>
        public ICommand CopyCategoriesToClipBoardCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    // Enum values are joined by their names, e.g. walls and doors give
                    // "PARAMETER_CATEGORIES:OST_Walls;OST_Doors"; for an unbound parameter
                    // Categories is empty and the text is the prefix alone.
                    var copyText = "PARAMETER_CATEGORIES:" + string.Join(";", Categories);
                    // CopyToClipboard reports success as a bool, which chooses between the copied
                    // and the error notification.
                    if (ClipboardUtils.CopyToClipboard(copyText))
                        Interop.GetCurrentWindow()
                            .ShowNotification(
                                Language.GetCommonItem("copied"),
                                NotificationPosition.BottomRight,
                                1000);
                    else
                        Interop.GetCurrentWindow()
                            .ShowNotification(
                                Language.GetCommonItem("error"),
                                NotificationPosition.BottomRight,
                                1000);
                }));

        private void FillFrom(Document doc)
        {
            Name = InternalDefinition.Name;

            // If GetDataType throws, DataType stays unset and only the fallback label is stored;
            // if only GetLabelForSpec throws, DataType has already been assigned.
            try
            {
                DataType = InternalDefinition.GetDataType();
                DataTypeLabel = LabelUtils.GetLabelForSpec(InternalDefinition.GetDataType());
            }
            catch
            {
                DataTypeLabel = Language.GetItem("t25");
            }

            Group = LabelUtils.GetLabelForGroup(InternalDefinition.GetGroupTypeId());
            // A fresh list is created on each call, so categories are never appended to an earlier
            // list.
            Categories = new List<BuiltInCategory>();
            // The binding map is indexed by definition; a null result means the definition has no
            // entry in the document's binding map.
            Binding = doc.ParameterBindings[InternalDefinition];
            if (Binding == null)
            {
                // An unbound parameter gets the NotInBindingMap marker and loses its change and
                // copy capabilities but keeps CanRemove; an indented placeholder replaces the
                // category list.
                InstanceOrType = InstanceOrType.NotInBindingMap;
                CanChangeInstanceOrType = false;
                CanChangeGroup = false;
                CanChangeVariesAcrossGroups = false;
                CategoryDisplayString = "    " + Language.GetItem("t158");
                CanChangeCategories = false;
                CanCopyCategoriesToClipboard = false;
            }
            else
            {
                InstanceOrType = Binding is InstanceBinding ? InstanceOrType.Instance : InstanceOrType.Type;
                // Must follow the line above, because CheckCanChangeVariesAcrossGroups reads
                // InstanceOrType.
                CanChangeVariesAcrossGroups = CheckCanChangeVariesAcrossGroups();
                // Instance and type bindings are both ElementBindings, so the cast covers either
                // case; OfType narrows the category set to Category items.
                var categories = ((ElementBinding)Binding).Categories.OfType<Category>().ToList();
                CategoryDisplayString = string.Join(", ", categories.Select(c => c.Name));
                Categories.AddRange(categories.Select(c => c.Id.ToBuiltInCategory()));
                CanChangeCategories = IsShared; // Семейственные параметры не поддерживают категории
                CanCopyCategoriesToClipboard = true;
            }

            // Read from the definition whether or not a binding exists.
            VariesAcrossGroups = InternalDefinition.VariesAcrossGroups;
            VariesAcrossGroupsDisplayValue = InternalDefinition.VariesAcrossGroups ? Language.GetItem("t19") : Language.GetItem("t27");
        }

        /// <summary>
        /// Type parameters can never vary across groups. For instance parameters the answer comes
        /// from the data type, and any exception while reading it yields false.
        /// </summary>
        private bool CheckCanChangeVariesAcrossGroups()
        {
            if (InstanceOrType == InstanceOrType.Type)
                return false;
            try
            {
                return RevitTypesGuessExtensions.GuessCanChangeVaryByGroup(InternalDefinition.GetDataType());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The extra flags can only hide a row that the base logic shows, never reveal one that it
        /// hides.
        /// </summary>
        protected override void UpdateVisibility()
        {
            base.UpdateVisibility();
            if (!IsVisibleByVariesAcrossGroups)
                IsVisible = false;
            if (!IsVisibleByCategoryDisplayString)
                IsVisible = false;
        }
    }
}
