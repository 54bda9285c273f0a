using System;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using evtaFen.Enum;
using evtaFen.Services;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using MaterialFunctionAssignment = Autodesk.Revit.DB.MaterialFunctionAssignment;

namespace evtaFen.Model
{
    /// <summary>
    /// Обертка для слоя конструкции
    /// </summary>
    public class LayerWrapper : ObservableObject
    {
        private int _countInLayersOfOtherTypes;
        private bool _isSelected;

        /// <summary>
        /// Инициализация <see cref="LayerWrapper"/>
        /// </summary>
        public LayerWrapper(Material material, double width, bool isVariableWidth, MaterialFunctionAssignment function)
        {
            // A layer with no material gets an invalid id and a localized placeholder name, so the
            // name is never empty.
            MaterialId = material?.Id ?? ElementId.InvalidElementId;
            var materialName = material?.Name;
            MaterialName = string.IsNullOrEmpty(materialName) ? $"<{Language.GetItem("t40")}>" : materialName;
            Width = width;
            IsVariableWidth = isVariableWidth;
            Function = function.Convert();
            FunctionName = Function.ConvertToText();
        }

        /// <summary>
        /// Id материала
        /// </summary>
        public ElementId MaterialId { get; }
        
        /// <summary>
        /// Имя материала
        /// </summary>
        public string MaterialName { get; }
        
        /// <summary>
        /// Толщина слоя
        /// </summary>
        public double Width { get; }
        
        /// <summary>
        /// Слой переменной ширины
        /// </summary>
        public bool IsVariableWidth { get; }
        
        /// <summary>
        /// Имя функции
        /// </summary>
        public string FunctionName { get; }
        
        /// <summary>
        /// Функция
        /// </summary>
        public FunctionStructureLayer Function { get; }

        /// <summary>
        /// Количество этого же слоя в других типах для расчета текущего 
        /// </summary>
        public int CountInLayersOfOtherTypes
        {
            get => _countInLayersOfOtherTypes;
            set
            {
                if (_countInLayersOfOtherTypes == value)
                    return;
                _countInLayersOfOtherTypes = value;
                OnPropertyChanged(nameof(CountInLayersOfOtherTypes));
            }
        }

        /// <summary>
        /// Слой подсчитан
        /// </summary>
        public bool Counted { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Сравниваем данный слой с другим
        /// </summary>
        /// <param name="layerWrapper">Слой, который сравниваем</param>
        public bool Match(LayerWrapper layerWrapper)
        {
            // Two layers are equal if they have the same material name, widths within 0.0001 mm
            // and the same variable-width flag. The layer function is not compared.
            return MaterialName == layerWrapper.MaterialName && Math.Abs(Width - layerWrapper.Width) < 0.0001 && IsVariableWidth == layerWrapper.IsVariableWidth;
        }

        public bool MatchSearchCriteria(string searchString)
        {
            // Search ignores case; a null searchString throws.
            return MaterialName.IndexOf(searchString, StringComparison.InvariantCultureIgnoreCase) > -1;
        }
    }
}
