/*
 * Wraps one Revit host-object type with a compound structure as a row for a grid. At construction
 * it records the type's category, name and instance count, and builds one LayerWrapper per
 * structure layer from its material, its width in millimetres and its variable-width flag. The
 * view binds to the observable properties, and the two commands copy this row's template value or
 * Update flag onto the other selected rows. The helper methods serve result building:
 * GetLayerNumber extracts the bracketed part of the template value, GetLayerNumbers splits such
 * text into integers, and NumberingExceptFirst splits a built result into lines and prefixes list
 * numbers following BaseSettings.
 */
using Autodesk.Revit.DB;
using evtaFen.UI;
using evtaFen.Utils;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace evtaFen.Model
{
    /// <summary>
    /// Базовый класс для типов
    /// </summary>
    public class BaseTypeWrapper : ObservableObject
    {
        private bool _hasRequiredParameters;
        private LayerWrapper _selectedLayer;
        private string _templateParameterValue;
        private bool _canEditTemplate;
        private bool _update;

        /// <summary>
        /// Localized placeholder for a type with no template parameter value.
        /// HasTemplateParameterValue treats it the same as an empty value.
        /// </summary>
        protected readonly string NoParameter;

        /// <summary>
        /// Stays InvalidElementId until a derived class assigns it.
        /// </summary>
        public ElementId TemplateParameterId { get; protected set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Инициализация <see cref="BaseTypeWrapper"/>
        /// </summary>
        public BaseTypeWrapper(HostObjAttributes elementType, CompoundStructure compoundStructure, int instanceCount)
        {
            ElementType = elementType;
            InstanceCount = instanceCount;
            CategoryName = elementType.Category.Name;
            Name = elementType.Name;
            Layers = new List<LayerWrapper>();
            FillLayers(compoundStructure, elementType.Document);
            NoParameter = $"<{Language.GetItem("t41")}>";
        }

        /// <summary>
        /// Элемент, с которым работаем
        /// </summary>
        public HostObjAttributes ElementType { get; }

        /// <summary>
        /// Имя категории типа
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Количество экземпляров
        /// </summary>
        public int InstanceCount { get; }

        /// <summary>
        /// Список слоев
        /// </summary>
        public List<LayerWrapper> Layers { get; }

        /// <summary>
        /// Выбранный (активный) слой
        /// </summary>
        public LayerWrapper SelectedLayer
        {
            get => _selectedLayer;
            set
            {
                if (_selectedLayer == value)
                    return;
                _selectedLayer = value;
                OnPropertyChanged(nameof(SelectedLayer));
            }
        }

        /// <summary>
        /// Значение параметра шаблона
        /// </summary>
        public string TemplateParameterValue
        {
            get => _templateParameterValue;
            set
            {
                if (_templateParameterValue == value)
                    return;
                _templateParameterValue = value;
                OnPropertyChanged(nameof(TemplateParameterValue));
            }
        }

        /// <summary>
        /// Значение параметра шаблона существует
        /// </summary>
        public bool HasTemplateParameterValue => !string.IsNullOrEmpty(TemplateParameterValue) && TemplateParameterValue != NoParameter;

        /// <summary>
        /// Флаг возможности ред-я шаблона (параметра шаблона) для типа
        /// </summary>
        public bool CanEditTemplate
        {
            get => _canEditTemplate;
            set
            {
                if (_canEditTemplate == value)
                    return;
                _canEditTemplate = value;
                OnPropertyChanged(nameof(CanEditTemplate));
            }
        }

        /// <summary>
        /// Имеются ли необходимые параметры для типа
        /// </summary>
        public bool HasRequiredParameters
        {
            get => _hasRequiredParameters;
            protected set
            {
                if (value == _hasRequiredParameters)
                    return;
                _hasRequiredParameters = value;
                OnPropertyChanged(nameof(HasRequiredParameters));
            }
        }

        /// <summary>
        /// Per-row flag bound in the view; ChangeUpdateForSelected copies it to the other selected
        /// rows.
        /// </summary>
        public bool Update
        {
            get => _update;
            set
            {
                if (_update == value)
                    return;
                _update = value;
                OnPropertyChanged(nameof(Update));
            }
        }

        /// <summary>
        /// Команда для изменения значения для выбранных строк
        /// </summary>
        public ICommand ChangeTemplateForSelected => new RelayCommand<IList<object>>(objects =>
        {
            // The command receives the grid's selected items. Items that are not wrappers are
            // ignored, and this row is skipped because it already holds the value. Each assignment
            // goes through the setter, so only rows whose value actually differs raise a change
            // notification.
            foreach (var typeWrapper in objects.OfType<BaseTypeWrapper>().Where(t => t != this))
            {
                typeWrapper.TemplateParameterValue = TemplateParameterValue;
            }
        });

        public ICommand ChangeUpdateForSelected => new RelayCommand<IList<object>>(objects =>
        {
            // Same pattern as the template command, applied to the Update flag.
            foreach (var typeWrapper in objects.OfType<BaseTypeWrapper>().Where(t => t != this))
            {
                typeWrapper.Update = Update;
            }
        });

        /// <summary>
        /// Есть ли совпадения в строке поиска
        /// </summary>
        /// <param name="searchString">Строка поиска</param>
        public bool MatchSearchCriteria(string searchString)
        {
            // A type matches when the material name of any of its layers contains the search text,
            // or else when its own name does. Both checks ignore case using invariant culture
            // rules. An empty search string matches every type, because IndexOf returns 0 for it.
            foreach (var layer in Layers)
            {
                if (layer.MatchSearchCriteria(searchString))
                    return true;
            }

            return Name.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) > -1;
        }

        /// <summary>
        /// Получить номер слоя из значения шаблона
        /// </summary>
        public string GetLayerNumber()
        {
            var result = string.Empty;
            // The pattern needs a '[' with no earlier '[' before it, then a non-empty lazily
            // matched body, then a ']', then a tail with no ']'. For "Wall [1.3] outer" the result
            // is "1.3". For "[]" or text without brackets the match fails and the result is empty.
            var regex = new Regex(@"^[^\[]*\[(.+?)\][^\]]*$");
            var m = regex.Match(TemplateParameterValue);
            if (m.Success)
            {
                result = m.Groups[1].Value;
            }

            return result;
        }

        public List<int> GetLayerNumbers(string layerNumber)
        {
            // Blank or whitespace-only input yields an empty list.
            if (string.IsNullOrWhiteSpace(layerNumber))
                return new List<int>();

            // Splits on dots and commas and drops empty pieces and pieces that are not integers,
            // keeping order and duplicates. For example, "1.3, x,3" gives 1, 3, 3.
            return layerNumber
                .Split(new[] { '.', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => int.TryParse(x.Trim(), out var converted) ? (int?)converted : null)
                .OfType<int>().ToList();
        }

        public List<string> NumberingExceptFirst(string result, BaseSettings baseSettings)
        {
            // Only CRLF separates lines, and empty lines are dropped, so "A\r\n\r\nB" yields two
            // entries.
            var resultList = result.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (resultList.Count > 0)
            {
                var startIndex = 0;
                // A caret anywhere in the first line marks that line as a header. Every caret is
                // removed from it, and numbering starts from the second line.
                if (resultList[0].Contains('^'))
                {
                    resultList[0] = resultList[0].Replace("^", string.Empty);
                    startIndex = 1;
                }

                if (baseSettings.UseNumbering)
                {
                    for (var i = startIndex; i < resultList.Count; i++)
                    {
                        // Subtracting startIndex restarts the count at zero for the first numbered
                        // line. For example, with separator ". " the lines "^Title" and "Brick"
                        // become "Title" and the format's first number followed by ". Brick".
                        var number = Utils.Utils.GetNumber(i - startIndex, baseSettings.ListNumberFormat);
                        resultList[i] = number + baseSettings.ListNumberSeparator + resultList[i];
                    }
                }
            }

            return resultList;
        }

        /// <summary>
        /// Adds one wrapper per layer, in the order GetLayers returns them. Widths come in Revit's
        /// internal feet and are converted with FtToMm, then rounded to one decimal. The variable
        /// flag is set on the layer whose id equals the structure's VariableLayerIndex. A material
        /// id that resolves to no Material gives the wrapper a null material.
        /// </summary>
        private void FillLayers(CompoundStructure compoundStructure, Document doc)
        {
            foreach (var layer in compoundStructure.GetLayers())
            {
                Layers.Add(
                    new LayerWrapper(
                        doc.GetElement(layer.MaterialId) as Material,
                        Math.Round(layer.Width.FtToMm(), 1),
                        compoundStructure.VariableLayerIndex == layer.LayerId,
                        layer.Function));
            }
        }
    }
}
