/*
 * Holds a column's transverse shapes in a private observable list that is exposed read-only.
 * Shapes are created from definitions and kept only if they initialize. Every add or single
 * removal raises ShapeAdded or ShapeRemoved and reinitializes the move and stretch data of all
 * remaining shapes. Drawing updates from each kept shape are relayed as ShapeDrawDataUpdated. A
 * change of the working rebar cover, or a recalculation of working rebar positions, reruns the
 * constraint checks, and shapes that fail them are removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using elmeVio.Models.ReinforcementAdvancedData;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using Reinforcement.Common.Models.SaveDataObjects;
using Reinforcement.Common.Models.TransverseShapes;

namespace elmeVio.Models.TransverseShapes
{
    /// <summary>
    /// Поперечные фигуры.
    /// </summary>
    public class TransverseShapesPosition : ObservableObject
    {
        private readonly ObservableCollection<TransverseShape> _shapes;
        private TransverseShape _selectedShape;

        /// <summary>
        /// Only these property names on ColumnReinforcementData trigger a constraint recalculation;
        /// other notifications are ignored.
        /// </summary>
        private readonly string[] _propertiesToRaise =
        {
            nameof(ReinforcementAdvancedData.ColumnReinforcementData.WorkingRebarCover)
        };

        /// <summary>
        /// Shapes wraps the same list, so changes to _shapes show through it.
        /// ColumnReinforcementData stays null here, so it must be set before AddShape or
        /// GetSaveDataObject is called.
        /// </summary>
        protected TransverseShapesPosition()
        {
            _shapes = new ObservableCollection<TransverseShape>();
            Shapes = new ReadOnlyObservableCollection<TransverseShape>(_shapes);
        }

        public TransverseShapesPosition(ColumnReinforcementData columnReinforcementData)
            : this()
        {
            ColumnReinforcementData = columnReinforcementData;

            // After these subscriptions, changes in the data object can remove shapes from this
            // list on their own.
            ColumnReinforcementData.PropertyChanged += ColumnReinforcementDataOnPropertyChanged;
            ColumnReinforcementData.WorkRebarsPosition.Recalculated += WorkRebarsPositionOnRecalculated;
        }

        public event EventHandler<TransverseShape> ShapeAdded;
        public event EventHandler<TransverseShape> ShapeRemoved;
        public event EventHandler<ShapeDrawingData> ShapeDrawDataUpdated;

        public ColumnReinforcementData ColumnReinforcementData { get; set; }

        public ReadOnlyObservableCollection<TransverseShape> Shapes { get; }

        public TransverseShape SelectedShape
        {
            get => _selectedShape;
            set
            {
                if (_selectedShape == value)
                    return;
                _selectedShape = value;
                OnPropertyChanged(nameof(SelectedShape));
            }
        }

        public ICommand RemoveShapeCommand
        {
            // A new command is built on every read, and the removal runs wrapped in SafeExecute.
            get { return new RelayCommand<TransverseShape>(shape => SafeExecute.Execute(() => RemoveShape(shape))); }
        }

        public TransverseShapesPositionSdo GetSaveDataObject()
        {
            return new TransverseShapesPositionSdo
            {
                DisplaySize = ColumnReinforcementData.ColumnGeometry.DisplaySize,
                Shapes = Shapes.Select(s => s.GetSaveDataObject()).ToList()
            };
        }

        public TransverseShape AddShape(TransverseShapeDefinition definition, bool showMessage = true)
        {
            // The shape gets this object as its owner.
            var shape = new TransverseShape(definition, this)
            {
                // Значение по умолчанию для спиралей - основной шаг из формы
                SpiralPitch = ColumnReinforcementData.TransverseLayoutMainStep
            };

            // A shape that fails to initialize is not added and gets no handler. The call returns
            // null, showing a localized message only when showMessage is true.
            if (shape.TryInitialize())
            {
                shape.DrawingData.DataGenerated += DrawingDataOnDataGenerated;

                _shapes.Add(shape);

                ShapeAdded?.Invoke(this, shape);

                // Если это спираль, то уже имеющиеся фигуры нужно вызвать чтобы инициализировались данные перемещения
                // Т.к. опорные объекты вычисляются
                foreach (TransverseShape ts in _shapes)
                {
                    // The loop also covers the shape just added.
                    ts.InitMoveData();
                    ts.InitStretchData();
                }

                return shape;
            }

            if (showMessage)
            {
                MessageBox.Show(Language.GetItem("h72"), MessageBoxIcon.Close);
            }

            return null;
        }

        public void RemoveShape(TransverseShape transverseShape)
        {
            SafeExecute.Execute(() =>
            {
                // Detaching stops the removed shape's drawing updates from being relayed.
                // ShapeRemoved is raised even when the shape was not in the list.
                transverseShape.DrawingData.DataGenerated -= DrawingDataOnDataGenerated;
                _shapes.Remove(transverseShape);

                ShapeRemoved?.Invoke(this, transverseShape);

                // Если это спираль или последняя поперечная фигура, то уже имеющиеся фигуры нужно вызвать 
                // чтобы инициализировались данные перемещения
                foreach (TransverseShape ts in _shapes)
                {
                    ts.InitMoveData();
                    ts.InitStretchData();
                }
            });
        }

        public void RemoveAllShapes()
        {
            // Walks backwards and only detaches and removes. Unlike RemoveShape, it raises no
            // ShapeRemoved and reinitializes nothing.
            for (int i = _shapes.Count - 1; i >= 0; i--)
            {
                var shape = _shapes[i];
                shape.DrawingData.DataGenerated -= DrawingDataOnDataGenerated;
                _shapes.Remove(shape);
            }
        }

        private void DrawingDataOnDataGenerated(object sender, EventArgs e)
        {
            // The sender is cast to ShapeDrawingData, since this handler is attached only to a
            // shape's DrawingData.DataGenerated.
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
            // Нужен когда обновляются параметры x и y и в хомутных рядах поперечных фигур были изменения
            RecalculateShapesConstraints();
        }

        /// <summary>
        /// TryRecalculateConstraints runs on every shape. ToList collects the failures first, so
        /// the list is not changed while it is still being enumerated.
        /// </summary>
        private void RecalculateShapesConstraints()
        {
            // При изменении основных параметров форма пересчитывается, выходят за ограничения,
            // в таких случаях нужно просто удалять их
            var shapesWithErrors = _shapes
                .Where(transverseShape => !transverseShape.TryRecalculateConstraints()).ToList();
            // Each removal goes through RemoveShape, so the remaining shapes are reinitialized
            // once per removed shape.
            foreach (var shape in shapesWithErrors)
            {
                RemoveShape(shape);
            }
        }
    }
}
