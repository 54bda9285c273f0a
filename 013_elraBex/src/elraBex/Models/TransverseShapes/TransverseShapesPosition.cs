/*
 * Keeps the transverse shapes placed on one beam's reinforcement data and keeps them consistent
 * with it. A shape is added only if its own initialization succeeds, and its drawing-data updates
 * are then forwarded to listeners as ShapeDrawDataUpdated. When one of the three cover properties
 * changes, or the working rebars are recalculated, every shape recalculates its constraints.
 * Shapes that fail this are removed through RemoveShape, which raises ShapeRemoved. After each add
 * or remove, all remaining shapes rebuild their move and stretch data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using elraBex.Models.ReinforcementAdvancedData;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using Reinforcement.Common.Models.SaveDataObjects;
using Reinforcement.Common.Models.TransverseShapes;

namespace elraBex.Models.TransverseShapes
{
    /// <summary>
    /// Класс описания позиционируемых поперечных фигур
    /// </summary>
    public class TransverseShapesPosition : ObservableObject
    {
        /// <summary>
        /// Private backing list behind the read-only Shapes view; changes go through the methods
        /// below so that drawing-data subscriptions are added and removed together with the shape.
        /// </summary>
        private readonly ObservableCollection<TransverseShape> _shapes;
        private TransverseShape _selectedShape;
        /// <summary>
        /// Only these three property names of the beam data trigger a constraint recalculation; any
        /// other PropertyChanged notification is ignored.
        /// </summary>
        private readonly string[] _propertiesToRaise = { nameof(BeamReinforcementData.BottomWorkingRebarCover), nameof(BeamReinforcementData.TopWorkingRebarCover), nameof(BeamReinforcementData.SideWorkingRebarCover) };

        /// <summary>
        /// Creates the list and its read-only wrapper; BeamReinforcementData stays null until the
        /// public constructor or the setter assigns it.
        /// </summary>
        protected TransverseShapesPosition()
        {
            _shapes = new ObservableCollection<TransverseShape>();
            Shapes = new ReadOnlyObservableCollection<TransverseShape>(_shapes);
        }

        /// <summary>
        /// Инициализация нового экземпляра класса <see cref="TransverseShapesPosition"/>
        /// </summary>
        /// <param name="beamReinforcementData">Данные по армированию балки</param>
        public TransverseShapesPosition(BeamReinforcementData beamReinforcementData)
            : this()
        {
            BeamReinforcementData = beamReinforcementData;
            // Both subscriptions lead to RecalculateShapesConstraints; WorkRebarsPosition must be
            // non-null at this point.
            BeamReinforcementData.PropertyChanged += ColumnReinforcementDataOnPropertyChanged;
            BeamReinforcementData.WorkRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;
        }

        /// <summary>
        /// Добавлена новая фигура
        /// </summary>
        public event EventHandler<TransverseShape> ShapeAdded;

        /// <summary>
        /// Удалена фигура
        /// </summary>
        public event EventHandler<TransverseShape> ShapeRemoved;

        /// <summary>
        /// Обновлены данные для отрисовки фигуры
        /// </summary>
        public event EventHandler<ShapeDrawingData> ShapeDrawDataUpdated;

        /// <summary>
        /// Данные по армированию балки
        /// </summary>
        public BeamReinforcementData BeamReinforcementData { get; set; }

        /// <summary>
        /// Существующие фигуры
        /// </summary>
        public ReadOnlyObservableCollection<TransverseShape> Shapes { get; }

        /// <summary>
        /// Выделенная фигура
        /// </summary>
        public TransverseShape SelectedShape
        {
            get => _selectedShape;
            set
            {
                // Reassigning the same shape raises no PropertyChanged.
                if (_selectedShape == value)
                    return;
                _selectedShape = value;
                OnPropertyChanged(nameof(SelectedShape));
            }
        }

        /// <summary>
        /// Команда удаления фигуры
        /// </summary>
        public ICommand RemoveShapeCommand => new RelayCommand<TransverseShape>(shape =>
            SafeExecute.Execute(() => RemoveShape(shape)));

        /// <summary>
        /// Получить объект для сохранения
        /// </summary>
        public TransverseShapesPositionSdo GetSaveDataObject() => new TransverseShapesPositionSdo
        {
            DisplaySize = BeamReinforcementData.BeamGeometry.DisplaySize,
            Shapes = Shapes.Select(s => s.GetSaveDataObject()).ToList()
        };

        /// <summary>
        /// Добавить фигуру
        /// </summary>
        /// <param name="definition">Данные по фигуре</param>
        /// <param name="showMessage">Нужно сообщение об ошибке или нет</param>
        /// <returns></returns>
        public TransverseShape AddShape(TransverseShapeDefinition definition, bool showMessage = true)
        {
            TransverseShape transverseShape = new TransverseShape(definition, this);
            // A shape that fails initialization is never stored or subscribed; the method then
            // returns null.
            if (transverseShape.TryInitialize())
            {
                transverseShape.DrawingData.DataGenerated += DrawingDataOnDataGenerated;
                _shapes.Add(transverseShape);
                ShapeAdded?.Invoke(this, transverseShape);

                // The loop includes the shape just added, so every shape rebuilds its move and
                // stretch data against the new collection.
                foreach (TransverseShape shape in _shapes)
                {
                    shape.InitMoveData();
                    shape.InitStretchData();
                }

                return transverseShape;
            }

            if (showMessage)
            {
                // Warning text comes from the localized resource key.
                MessageBox.Show(Language.GetItem("h72"), MessageBoxIcon.Warning);
            }

            return null;
        }

        /// <summary>
        /// Удалить фигуру
        /// </summary>
        public void RemoveShape(TransverseShape transverseShape)
        {
            // Unsubscribing first means later updates from the removed shape are no longer
            // forwarded as ShapeDrawDataUpdated.
            transverseShape.DrawingData.DataGenerated -= DrawingDataOnDataGenerated;
            _shapes.Remove(transverseShape);
            ShapeRemoved?.Invoke(this, transverseShape);

            foreach (TransverseShape shape in _shapes)
            {
                shape.InitMoveData();
                shape.InitStretchData();
            }
        }

        /// <summary>
        /// Удаление всех фигур
        /// </summary>
        public void RemoveAllShapes()
        {
            // Walks backwards so removals do not shift the indices still to be visited; unlike
            // RemoveShape, it raises no ShapeRemoved and rebuilds no move or stretch data.
            for (int i = _shapes.Count - 1; i >= 0; i--)
            {
                TransverseShape shape = _shapes[i];
                shape.DrawingData.DataGenerated -= DrawingDataOnDataGenerated;
                _shapes.Remove(shape);
            }
        }

        /// <summary>
        /// Обновлены данные в одной из фигур (нужно для перерисовки кадра)
        /// </summary>
        private void DrawingDataOnDataGenerated(object sender, EventArgs e)
        {
            // The sender is cast to ShapeDrawingData, which relies on DataGenerated being raised
            // by a shape's DrawingData object.
            ShapeDrawDataUpdated?.Invoke(this, (ShapeDrawingData)sender);
        }

        private void ColumnReinforcementDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_propertiesToRaise.Contains(e.PropertyName))
            {
                RecalculateShapesConstraints();
            }
        }

        private void WorkRebarsPositionOnRecalculated(object sender, EventArgs e)
        {
            RecalculateShapesConstraints();
        }

        private void RecalculateShapesConstraints()
        {
            // TryRecalculateConstraints runs on every shape as a side effect of the filter, and
            // the list keeps the ones that returned false. ToList materializes the result before
            // removal, so the collection is not changed while it is being enumerated. Example:
            // with three shapes where only the second fails, the list holds that one shape.
            List<TransverseShape> permissibleShapes =
                _shapes.Where(transverseShape => !transverseShape.TryRecalculateConstraints()).ToList();

            foreach (TransverseShape transverseShape in permissibleShapes)
            {
                // Each removal raises ShapeRemoved and rebuilds the move and stretch data of the
                // shapes that remain.
                RemoveShape(transverseShape);
            }
        }
    }
}
