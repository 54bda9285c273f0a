using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Enums;
using ModPlusAPI.DrawingControl.Interfaces;

namespace ModPlusAPI.DrawingControl.Geometry
{
    /// <summary>
    /// Базовый класс для геомертрии чертежа
    /// </summary>
    public abstract class BaseGeometry : IGeometry, INotifyPropertyChanged
    {
        private bool _isReadOnly;
        private bool _isSelected;
        private bool _isMouseHover;
        /// <summary>
        /// A new shape starts as Inside until GetPlacementState reports otherwise.
        /// </summary>
        private PlacementInAreaState _placementInAreaState = PlacementInAreaState.Inside;
        private string _name = "BaseGeometry";
        private bool _canBeSelected = true;
        private string _note = string.Empty;
        private int _zIndex = 0;

        /// <inheritdoc />
        public Guid GeometryGuid { get; } = Guid.NewGuid();

        /// <summary>
        /// Флаг инициализации
        /// </summary>
        public abstract bool IsInitialized { get; }

        /// <summary>
        /// Имя свойства - только для чтения
        /// </summary>
        public static string PropReadonly
        {
            // These strings act as property keys shared by GetDisplayProperties, GetPropertyValue
            // and SetPropertyValue. Changing one changes the key in all three.
            get { return "Readonly"; }
        }

        /// <summary>
        /// Имя свойства - можно выделять
        /// </summary>
        public static string PropCanBeSelected
        {
            get { return "Can be selected"; }
        }

        /// <summary>
        /// Имя свойства - Z индекс
        /// </summary>
        public static string PropZIndex
        {
            get { return "Z index"; }
        }

        // для каждой ручки храним список зависимых объектов от нее
        /// <inheritdoc />
        public Dictionary<int, List<IGeometryRelation>> Dependencies { get; } = new Dictionary<int, List<IGeometryRelation>>();

        /// <inheritdoc />
        public PlacementInAreaState PlacementInAreaState
        {
            get { return _placementInAreaState; }
            set
            {
                if (!Equals(value, _placementInAreaState))
                    _placementInAreaState = value;
            }
        }

        /// <inheritdoc />
        public string Name
        {
            get { return _name; }
            set
            {
                if (!string.Equals(value, _name))
                    _name = value;
            }
        }

        /// <inheritdoc />
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (!value.Equals(_isReadOnly))
                    _isReadOnly = value;
            }
        }

        /// <inheritdoc />
        public int ZIndex
        {
            get { return _zIndex; }
            set
            {
                // Assigning the same value does nothing. Like the other setters here, this one
                // does not raise PropertyChanged, so only the SetPropertyValue path notifies.
                if (value == _zIndex)
                    return;
                _zIndex = value;
            }
        }

        /// <inheritdoc />
        public bool CanBeSelected
        {
            get { return _canBeSelected; }
            set
            {
                if (value == _canBeSelected)
                    return;
                _canBeSelected = value;
                // A shape that cannot be selected must not stay selected, so selection is dropped
                // together with the flag.
                if (!_canBeSelected && _isSelected)
                    _isSelected = false;
            }
        }

        /// <inheritdoc />
        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (!value.Equals(_isSelected))
                    _isSelected = value;
            }
        }

        /// <inheritdoc />
        public virtual bool IsMouseHover
        {
            get { return _isMouseHover; }
            set
            {
                if (!value.Equals(_isMouseHover))
                    _isMouseHover = value;
            }
        }

        /// <inheritdoc />
        public string Note
        {
            get { return _note; }
            set
            {
                if (Equals(value, _note))
                    return;
                _note = value;
            }
        }

        /// <inheritdoc />
        public virtual ICompositeGeometry CompositeGeometry
        {
            get { return null; }
        }

        #region Method

        #region Необходимо переопределить в классах-потомках

        /// <summary>
        /// Bounding box
        /// </summary>
        /// <param name="botLeftPnt"></param>
        /// <param name="topRightPnt"></param>
        public abstract void BoundBox(out Point botLeftPnt, out Point topRightPnt);

        /// <summary>
        /// Устанавливает точку. Помещает функцию рисования геометрии объекта между вызовами функций IDrawingContext.BeginPainting и EndPainting.
        /// </summary>
        /// <param name="globalPoint">pointer position in the picture coordinates</param>
        /// <param name="bInit">false - moving the cursor, true - input point</param>
        /// <param name="drawingInfo">информация о чертеже</param>
        /// <param name="geomUnderPnt">указатель на геометрию, находящуюся в точке setting</param>
        /// <returns>
        /// Returns true if the user input was completed
        /// </returns>
        public abstract bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary>
        /// Прорисовка объекта. Помещает функцию рисования геометрии объекта
        /// между вызовами функций {B IDrawingContext.BeginPainting} и {B IDrawingContext.EndPainting}.
        /// </summary>
        /// <param name="cs">Система координат</param>
        /// <param name="selectionParameters">Параметры выделенного состояния</param>
        /// <param name="dc">DrawingContext</param>
        public abstract void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc);

        /// <summary>
        /// Точка Вставки
        /// </summary>
        public abstract Dictionary<IGeometryGripPoint, Point> GetGripPoints();

        /// <summary>
        /// Определяет точку, которая управляет формами
        /// </summary>
        /// <param name="gripPntInfo"></param>
        /// <param name="gripGlobalPoint">gripPnt in the picture coordinates</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="geomUnderPnt">Указатель на объект под точкой gripGlobalPoint.</param>
        /// <returns>Если true, то объект был успешно хвать, иначе false.</returns>
        public abstract bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary>
        /// Получить статус расположения объекта относительно указанной области
        /// </summary>
        /// <param name="rectangle">Координаты области</param>
        public abstract PlacementInAreaState GetPlacementState(Rect rectangle);

        /// <summary>
        /// Определяет точку, ближайшую к указанной точке
        /// </summary>
        /// <param name="globalPnt">Точка</param>
        public abstract Point GetNearestPoint(Point globalPnt);

        /// <summary>
        /// Метод перемещает геометрию в заданном направлении
        /// </summary>
        /// <param name="dragDropGlobalPoint">Точка, определяющее смещение.</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        public abstract void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo);

        /// <summary>
        /// Создание копии объекта
        /// </summary>
        /// <param name="oldToNewGeometryMap">old-to-new геометрическое отображение</param>
        protected abstract IGeometry CloneGeometry(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap);

        /// <summary>
        /// Список геометрических свойств, доступных для отображения в PropertyEditor
        /// </summary>
        public abstract List<string> GetDisplayGeometryProperties();

        /// <summary>
        /// Переместить объект на заданное расстояние
        /// </summary>
        /// <param name="moveOffset">смещение для перемещения</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="bRemoveDependencies">Если false, то зависимости объекта от чертежа не изменяется</param>
        /// <returns>Объект был перемещен? (False, если геометрия не инициализирована или перемещение заблокировано)</returns>
        public abstract bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies);

        /// <summary>
        /// Получить конфигурацию точки на объекте
        /// </summary>
        /// <param name="pointOnGeom">Точка на объекте</param>
        public abstract IGeometryRelation GetRelation(Point pointOnGeom);

        /// <summary>
        /// Получить точку на объекте по заданной конфигурации
        /// </summary>
        /// <param name="geomRelation">Конфигурация точки</param>
        /// <param name="pointOnGeom">Точка на объекте</param>
        public abstract bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom);

        /// <summary>
        /// Срабатывание зависимости
        /// </summary>
        /// <param name="geom"></param>
        public abstract void OnDependencyFired(IGeometry geom);

        #endregion

        #region Так же в классах-потомках можно переопределить

        /// <inheritdoc />
        public IGeometry Clone()
        {
            // Each top-level clone starts with an empty old-to-new map. Passing one shared map
            // through the ref overload lets linked geometries find copies that were already made,
            // instead of cloning them twice.
            Dictionary<IGeometry, IGeometry> oldToNewGeometryMap = new Dictionary<IGeometry, IGeometry>();
            return Clone(ref oldToNewGeometryMap);
        }

        /// <inheritdoc />
        public IGeometry Clone(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap)
        {
            return CloneGeometry(ref oldToNewGeometryMap);
        }

        /// <summary>
        /// Копирует свойства
        /// </summary>
        /// <param name="geometry">Geometry</param>
        protected virtual void CopyProperties(BaseGeometry geometry)
        {
            // A null source is ignored. Name, CanBeSelected and the selection and hover state are
            // not copied, so a copy keeps its own defaults for these.
            if (geometry == null)
                return;
            IsReadOnly = geometry.IsReadOnly;
            ZIndex = geometry.ZIndex;
            Note = geometry.Note;
        }

        /// <inheritdoc />
        public virtual List<string> GetDisplayProperties()
        {
            // A new list is built on each call, so overrides can add their own keys without
            // affecting other instances.
            List<string> displayPropList = new List<string>
            {
                PropReadonly,
                PropCanBeSelected,
                PropZIndex
            };
            return displayPropList;
        }

        /// <inheritdoc />
        public virtual object GetPropertyValue(string strPropertySystemName)
        {
            // Keys are matched with exact, case-sensitive string equality. An unknown key returns
            // null, which lets overrides check their own keys first and fall back here.
            if (PropReadonly.Equals(strPropertySystemName))
                return _isReadOnly;
            if (PropCanBeSelected.Equals(strPropertySystemName))
                return _canBeSelected;
            if (PropZIndex.Equals(strPropertySystemName))
                return _zIndex;
            return null;
        }

        /// <inheritdoc />
        public virtual bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry)
        {
            // A read-only shape rejects every property change except the Readonly flag itself, so
            // the property editor can still unlock it.
            if (IsReadOnly && !PropReadonly.Equals(strPropertySystemName))
                return false;
            // This calls the private three-argument overload, which writes the backing fields
            // directly and never runs the public setters.
            bool res = SetPropertyValue(strPropertySystemName, propertyValue, drawingInfo);
            // The event fires only when the value was accepted and the caller asked for it. The
            // name raised is the display key, such as "Z index", not the CLR property name
            // "ZIndex".
            if (res && bNotifyPropertyChanged)
                OnPropertyChanged(strPropertySystemName);
            return res;
        }

        /// <summary>
        /// Удалить зависимости от заданного объекта чертежа
        /// </summary>
        public void RemoveDependency(IGeometry geom)
        {
            // A null geometry is a no-op.
            if (geom == null)
                return;
            // Enumerating Keys is fine here because only the lists stored as values change, not
            // the dictionary itself.
            foreach (int key in Dependencies.Keys)
            {
                List<IGeometryRelation> value = Dependencies[key];
                if (value == null)
                    continue;
                // As in RemoveRelations, matches are gathered before removal so the list is not
                // changed while it is being enumerated. Every relation pointing to geom is removed
                // from every grip.
                List<IGeometryRelation> dependenciesToRemove = new List<IGeometryRelation>();
                foreach (IGeometryRelation relation in value)
                {
                    if (relation != null && relation.GeometryGuid == geom.GeometryGuid)
                        dependenciesToRemove.Add(relation);
                }
                foreach (var relation in dependenciesToRemove)
                {
                    Dependencies[key].Remove(relation);
                }
            }
        }

        /// <summary>
        /// Получить точку, которая не выйдет за границы чертежа
        /// </summary>
        /// <param name="pnt">Точка</param>
        /// <param name="drawingInfo">Drawing info</param>
        /// <returns></returns>
        protected Point GetPointInsideDrawing(Point pnt, IDrawingInfo drawingInfo)
        {
            Point res = pnt;
            // Clamping happens only for a limited drawing. A NaN bound means that side is open.
            // For example, with bounds (0,0)-(100,50), the point (-5,60) becomes (0,50), and
            // (20,10) is returned unchanged.
            if (drawingInfo != null && drawingInfo.IsLimited)
            {
                // Each axis is checked on its own, so a point outside in X only is moved in X
                // only.
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.X) && MathUtils.DLT(res.X, drawingInfo.BotLeftDrawingPoint.X))
                    res.X = drawingInfo.BotLeftDrawingPoint.X;
                if (!double.IsNaN(drawingInfo.BotLeftDrawingPoint.Y) && MathUtils.DLT(res.Y, drawingInfo.BotLeftDrawingPoint.Y))
                    res.Y = drawingInfo.BotLeftDrawingPoint.Y;
                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.X) && MathUtils.DGT(res.X, drawingInfo.TopRightDrawingPoint.X))
                    res.X = drawingInfo.TopRightDrawingPoint.X;
                if (!double.IsNaN(drawingInfo.TopRightDrawingPoint.Y) && MathUtils.DGT(res.Y, drawingInfo.TopRightDrawingPoint.Y))
                    res.Y = drawingInfo.TopRightDrawingPoint.Y;
            }
            return res;
        }

        #endregion

        #region INotifyPropertyChanged

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc />
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The event is copied into a local before it is raised, so a handler that unsubscribes
            // at the same moment cannot cause a null call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region private

        /// <summary>
        /// An unknown key returns false. A value that Convert cannot handle is caught and also
        /// returns false, leaving the field unchanged. Because the fields are written directly,
        /// clearing "Can be selected" here does not clear _isSelected the way the CanBeSelected
        /// setter does.
        /// </summary>
        private bool SetPropertyValue(string strPropertySystemName, object propertyValue, IDrawingInfo drawingInfo)
        {
            if (PropReadonly.Equals(strPropertySystemName))
            {
                try
                {
                    // Convert.ToBoolean accepts bool, numbers (non-zero is true) and the strings
                    // "True"/"False" in any case. A null value gives false, and other strings
                    // throw.
                    _isReadOnly = Convert.ToBoolean(propertyValue);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (PropCanBeSelected.Equals(strPropertySystemName))
            {
                try
                {
                    _canBeSelected = Convert.ToBoolean(propertyValue);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            if (PropZIndex.Equals(strPropertySystemName))
            {
                try
                {
                    // Convert.ToInt32 rounds fractional values to the nearest even number, so 2.5
                    // becomes 2 and 3.5 becomes 4. Values outside the int range throw, and the
                    // method returns false.
                    _zIndex = Convert.ToInt32(propertyValue);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Переопределяет текущий геометрический объект на заданном gripPoint.
        /// Если переменная bClearOldRelation установлена в значение true, 
        /// удаляет все геометрические объекты, определяющие gripPoint.
        /// </summary>
        /// <param name="iGripIndex">Индекс ручки</param>
        /// <param name="relation">Геометрический объект</param>
        /// <param name="bClearOldRelation">bClearOldRelation</param>
        protected void SetRelation(int iGripIndex, IGeometryRelation relation, bool bClearOldRelation = true)
        {
            // After this line the grip index always maps to a non-null list. The code below relies
            // on that when indexing Dependencies directly.
            if (!Dependencies.ContainsKey(iGripIndex) || Dependencies[iGripIndex] == null)
                Dependencies[iGripIndex] = new List<IGeometryRelation>();

            // When clearing is requested, old relations are removed before the new one is added.
            // Otherwise the duplicate check below would find the old relation and skip the new
            // one.
            if (bClearOldRelation)
                RemoveRelations(iGripIndex);
            if (relation != null)
            {
                // Each grip keeps at most one relation per other geometry, matched by
                // GeometryGuid. A second relation to the same geometry is ignored, and the first
                // one stays.
                IGeometryRelation oldRelation = Dependencies[iGripIndex]
                    .FirstOrDefault(r => r.GeometryGuid == relation.GeometryGuid);
                if (oldRelation == null)
                    Dependencies[iGripIndex].Add(relation);
            }
        }

        /// <summary>
        /// Очищает список завимостей для требуемой ручки
        /// </summary>
        /// <param name="iGripIndex">Индекс ручки</param>
        protected void RemoveRelations(int iGripIndex)
        {
            // Calling this for a grip with no entry leaves an empty list behind for that index.
            if (!Dependencies.ContainsKey(iGripIndex) || Dependencies[iGripIndex] == null)
                Dependencies[iGripIndex] = new List<IGeometryRelation>();

            // Items are collected first and removed afterwards, because removing from a List
            // inside its own foreach throws InvalidOperationException.
            List<IGeometryRelation> relationsToDelete = new List<IGeometryRelation>();
            foreach (IGeometryRelation relation in Dependencies[iGripIndex])
            {
                if (relation == null)
                    continue;

                // Internal composite relations survive the clear. Only links to outside geometries
                // are removed.
                if (relation.IsInternalCompositeRelation)
                    continue;

                relationsToDelete.Add(relation);
            }

            foreach (IGeometryRelation relation in relationsToDelete)
            {
                if (relation == null)
                    continue;
                Dependencies[iGripIndex].Remove(relation);
            }
        }

        #endregion
        #endregion
    }
}
