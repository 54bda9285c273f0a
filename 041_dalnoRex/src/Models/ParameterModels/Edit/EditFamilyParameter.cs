namespace dalnoRex.Models.ParameterModels.Edit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Abstractions;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using ModPlusStyle.Controls.Dialogs;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Views.Controls;
    using ViewModels;

    /// <summary>
    /// Parameters visible in Family editor
    /// </summary>
    public class EditFamilyParameter : EditBaseParameter
    {
        private readonly ElementId _id;
        private bool _isDifferentFormula;
        private bool _isVisibleByFormula = true;
        private bool _isVisibleByIsParameterLocked = true;

        /// <summary>
        /// One entry per distinct parameter; further families holding an equal parameter are merged
        /// into Map through TryAdd rather than creating new entries.
        /// </summary>
        public EditFamilyParameter(
            FamilyParameter familyParameter,
            FamilyWrapper family,
            bool isParameterLockable,
            bool isParameterLocked)
        {
            // Map starts with exactly this family, so FamiliesCount is never below one after
            // construction.
            Map = new Dictionary<FamilyWrapper, FamilyParameter> { { family, familyParameter } };
            _id = familyParameter.Id;
            Name = familyParameter.Definition.Name;
            // A negative element id marks a built-in parameter; the same test is used in TryAdd to
            // decide the matching rule.
            IsBuiltIn = familyParameter.Id.IsNegative();
            IsShared = familyParameter.IsShared;
            if (IsShared)
                Guid = familyParameter.GUID;
            InstanceOrType = familyParameter.IsInstance ? Enums.InstanceOrType.Instance : Enums.InstanceOrType.Type;
            if (IsShared)
            {
                CreationType = Language.GetItem("t20");
                CreationTypeForeground = (SolidColorBrush)Interop.GetCurrentWindow().Resources["SuccessBrush"];
            }
            else if (IsBuiltIn)
            {
                CreationType = Language.GetItem("t21");
                CreationTypeForeground = (SolidColorBrush)Interop.GetCurrentWindow().Resources["BlackBrush"];
            }
            else
            {
                CreationType = Language.GetItem("t22");
                CreationTypeForeground = Brushes.DarkOrange;
            }

            DataType = familyParameter.Definition.GetDataType();
            DataTypeLabel = GetDataTypeLabel(familyParameter);
            Group = LabelUtils.GetLabelForGroup(familyParameter.Definition.GetGroupTypeId());
            // Built-in parameters cannot be renamed, removed, regrouped or switched between
            // instance and type; non-shared user parameters may do all four, shared ones all but
            // rename.
            if (IsBuiltIn)
            {
                CanRename = false;
                CanRemove = false;
                CanChangeGroup = false;
                CanChangeInstanceOrType = false;
            }
            else
            {
                CanRename = !IsShared;
                CanChangeGroup = true;
                CanChangeInstanceOrType = true;
                CanRemove = true;
            }

            CanAssignFormula = familyParameter.CanAssignFormula;
            // The formula of the first family becomes the shown formula; later merges compare
            // against it.
            DisplayFormula = familyParameter.Formula;
            IsParameterLockable = isParameterLockable;
            IsParameterLocked = isParameterLocked;
        }

        /// <summary>
        /// Признак того, что параметр является встроенным
        /// </summary>
        public bool IsBuiltIn { get; }

        /// <summary>
        /// Является ли параметр параметром установленным в семействе
        /// </summary>
        public bool IsFamilyParameter => !IsBuiltIn && !IsShared;

        /// <summary>
        /// Словарь параметров, добавленных в семействе и при превышении одного - означает, что имеем дело с парамтером,
        /// одинаковым в разных семействах и поэтому он объединен 
        /// </summary>
        public Dictionary<FamilyWrapper, FamilyParameter> Map { get; }

        /// <summary>
        /// Количество вхождений в семейства
        /// </summary>
        public int FamiliesCount => Map.Count;

        /// <summary>
        /// Поддержиает ли параметр возможность устанавливать формулу
        /// </summary>
        public bool CanAssignFormula { get; }

        /// <summary>
        /// Возможность очистить формулу
        /// </summary>
        public bool CanClearFormula => CanAssignFormula && !string.IsNullOrEmpty(DisplayFormula);

        /// <summary>
        /// Текущее значение формулы
        /// </summary>
        public string DisplayFormula { get; private set; }

        /// <summary>
        /// Признак видимости параметра по поисковой строке и кнопкам переключателям разделов
        /// </summary>
        public bool IsVisibleByFormula
        {
            // Hidden if either this flag, the locked flag or the base filters say so; see
            // UpdateVisibility.
            get => _isVisibleByFormula;
            set
            {
                if (_isVisibleByFormula == value)
                    return;
                _isVisibleByFormula = value;
                OnPropertyChanged(nameof(IsVisibleByFormula));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Возможно ли для данного параметра установить и считать состояние <see cref="IsParameterLocked"/>
        /// </summary>
        public bool IsParameterLockable { get; }

        /// <summary>
        /// Признак состоянию параметра - зафиксирован или нет 
        /// </summary>
        public bool IsParameterLocked { get; }

        /// <summary>
        /// Зафиксирован ли параметр (отображаемое для пользователя значение)
        /// </summary>
        public string IsParameterLockedString =>
            IsParameterLockable
                ? IsParameterLocked ? Language.GetCommonItem("yes") : Language.GetCommonItem("no")
                : string.Empty;

        /// <summary>
        /// Признак видимости параметра по признаку Locked
        /// </summary>
        public bool IsVisibleByIsParameterLocked
        {
            get => _isVisibleByIsParameterLocked;
            set
            {
                if (_isVisibleByIsParameterLocked == value)
                    return;
                _isVisibleByIsParameterLocked = value;
                OnPropertyChanged(nameof(IsVisibleByIsParameterLocked));
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Можно ли скопировать формулу в буфер обмена
        /// <remarks>Нельзя, когда имеется в нескольких семействах и в них разные формулы</remarks>
        /// </summary>
        public bool IsEnabledCopyFormulaToClipboard =>
            !string.IsNullOrEmpty(DisplayFormula) && !_isDifferentFormula;

        /// <summary>
        /// Команда вывода информации по информации по сколькими семействами этот параметр
        /// </summary>
        public ICommand ShowFamiliesCommand =>
            new RelayCommand(
                () => SafeExecute.Execute(() =>
                {
                    var customControl = new CustomDialog
                    {
                        Title = Language.GetItem("t23"),
                    };
                    var c = new FamiliesListContext(
                        // ok button action
                        () => DialogManager.HideMetroDialogAsync(Interop.GetCurrentWindow(), customControl),
                        Map.Select(p => p.Key.Name),
                        Name);
                    customControl.Content = new FamiliesListControl { DataContext = c };
                    DialogManager.ShowMetroDialogAsync(Interop.GetCurrentWindow(), customControl);
                }));

        /// <summary>
        /// Попытка добавить параметр к этой группировке
        /// </summary>
        public bool TryAdd(
            FamilyParameter familyParameter,
            FamilyWrapper family,
            bool isParameterLockable,
            bool isParameterLocked)
        {
            // В групировке параметры с одинаковым именем и типом данных
            if (this.DataTypeLabel != GetDataTypeLabel(familyParameter))
                return false;
            if (IsParameterLockable != isParameterLockable)
                return false;
            if (IsParameterLocked != isParameterLocked)
                return false;
            if (InstanceOrType == Enums.InstanceOrType.Instance && !familyParameter.IsInstance)
                return false;
            if (InstanceOrType == Enums.InstanceOrType.Type && familyParameter.IsInstance)
                return false;

            // Если разные формулы - то объединять все равно не будем, так как в RUI есть параметр 10, 5 и др. и с формулами
            // И они будут объедены - а это не нужно, так как в семействах эти параметры отдельные
            if (!Interop.CommonSettings.CombineFamilyParametersWithDifferentFormulas)
            {
                if (!string.IsNullOrEmpty(familyParameter.Formula) && familyParameter.Formula != DisplayFormula)
                    return false;
            }

            // Shared parameters match by GUID, built-in ones by id, others by name; the branches
            // are tested in that order and a parameter of a different kind in each pair falls
            // through to the next.
            if (familyParameter.IsShared && IsShared)
            {
                if (Guid == familyParameter.GUID)
                {
                    Try();
                    return true;
                }
            }
            else if (familyParameter.Id.IsNegative() && IsBuiltIn)
            {
                if (_id == familyParameter.Id)
                {
                    Try();
                    return true;
                }
            }
            else
            {
                // Необходимо проверять, что они оба не отрицательные
                // Например, при выгрузке загружается параметр типа по умолчанию
                if (Name == familyParameter.Definition.Name &&
                    _id.IsPositive() &&
                    familyParameter.Id.IsPositive())
                {
                    Try();
                    return true;
                }
            }

            // Reaching here means the kind matched but the identity did not, so the caller should
            // start a new entry.
            return false;

            void Try()
            {
                try
                {
                    // Dictionary.Add throws if this family is already in the map; the catch
                    // rethrows unchanged, so a duplicate family surfaces to the caller.
                    Map.Add(family, familyParameter);
                    OnPropertyChanged(nameof(FamiliesCount));
                    if (Interop.CommonSettings.CombineFamilyParametersWithDifferentFormulas)
                    {
                        // Only a non-empty differing formula switches the entry to "different";
                        // the flag is never cleared here, only in RemoveIfContains.
                        if (!string.IsNullOrEmpty(familyParameter.Formula) && familyParameter.Formula != DisplayFormula)
                        {
                            SetDifferentDisplayFormula();
                        }
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Удаление из группировки семейства
        /// </summary>
        public void RemoveIfContains(FamilyWrapper family)
        {
            if (Map.ContainsKey(family))
            {
                Map.Remove(family);
                if (Interop.CommonSettings.CombineFamilyParametersWithDifferentFormulas)
                {
                    // Distinct counts null and empty formulas as separate values, so one family
                    // with a formula plus one without still gives two entries and "different".
                    var formulas = Map.Select(p => p.Value.Formula).Distinct().ToList();
                    if (formulas.Count > 1)
                    {
                        SetDifferentDisplayFormula();
                    }
                    else if (formulas.Count == 1)
                    {
                        DisplayFormula = formulas.First();
                        _isDifferentFormula = false;
                        OnPropertyChanged(nameof(DisplayFormula));
                        OnPropertyChanged(nameof(IsEnabledCopyFormulaToClipboard));
                    }
                }

                // Raised even when formulas are not recomputed so the count shown in the list
                // follows the removal.
                OnPropertyChanged(nameof(FamiliesCount));
            }
        }

        /// <summary>
        /// Falls back to a fixed label when the spec has no label, so the comparison in TryAdd
        /// still works for such parameters.
        /// </summary>
        private string GetDataTypeLabel(FamilyParameter familyParameter)
        {
            try
            {
                return LabelUtils.GetLabelForSpec(familyParameter.Definition.GetDataType());
            }
            catch
            {
                return Language.GetItem("t25");
            }
        }

        protected override void UpdateVisibility()
        {
            // The base result is computed first and then only narrowed; these filters can hide a
            // row but never show one the base hid.
            base.UpdateVisibility();
            if (!IsVisibleByFormula)
                IsVisible = false;
            if (!IsVisibleByIsParameterLocked)
                IsVisible = false;
        }

        /// <summary>
        /// Установка формулы на "Разные"
        /// </summary>
        private void SetDifferentDisplayFormula()
        {
            // Replaces the formula with a localized placeholder text, so DisplayFormula no longer
            // holds a real formula while _isDifferentFormula is set.
            DisplayFormula = Language.GetItem("t24");
            _isDifferentFormula = true;
            OnPropertyChanged(nameof(DisplayFormula));
            OnPropertyChanged(nameof(IsEnabledCopyFormulaToClipboard));
        }
    }
}
