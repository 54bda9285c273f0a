using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ModPlusAPI.DrawingControl.Enums;

namespace ModPlusAPI.DrawingControl.Interfaces
{
    /// <summary>
    /// Геометрия чертежа
    /// </summary>
    public interface IGeometry : INotifyPropertyChanged
    {
        /// <summary>
        /// Уникальный идентификатор геометрии
        /// </summary>
        Guid GeometryGuid { get; }

        /// <summary>
        /// Геометрия построена (все точки заданы)
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Связи ручек с другими геометриями: ключ - индекс ручки
        /// </summary>
        Dictionary<int, List<IGeometryRelation>> Dependencies { get; }

        /// <summary>
        /// Расположение относительно границ чертежа
        /// </summary>
        PlacementInAreaState PlacementInAreaState { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Только для чтения
        /// </summary>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Порядок отрисовки: больший рисуется поверх
        /// </summary>
        int ZIndex { get; set; }

        /// <summary>
        /// Можно выделять
        /// </summary>
        bool CanBeSelected { get; set; }

        /// <summary>
        /// Выделена
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Под курсором мыши
        /// </summary>
        bool IsMouseHover { get; set; }

        /// <summary>
        /// Примечание
        /// </summary>
        string Note { get; set; }

        /// <summary>
        /// Составная геометрия или null, если геометрия не составная
        /// </summary>
        ICompositeGeometry CompositeGeometry { get; }

        /// <summary>
        /// Bounding box
        /// </summary>
        /// <param name="botLeftPnt">Левая нижняя точка</param>
        /// <param name="topRightPnt">Правая верхняя точка</param>
        void BoundBox(out Point botLeftPnt, out Point topRightPnt);

        /// <summary>
        /// Устанавливает очередную точку построения
        /// </summary>
        /// <param name="globalPoint">Точка в координатах чертежа</param>
        /// <param name="bInit">false - движение курсора, true - ввод точки</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="geomUnderPnt">Геометрия в точке</param>
        bool SetPoint(Point globalPoint, bool bInit, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary>
        /// Прорисовка объекта
        /// </summary>
        /// <param name="cs">Система координат</param>
        /// <param name="selectionParameters">Параметры выделенного состояния</param>
        /// <param name="dc">DrawingContext</param>
        void Draw(ICoordinateSystem cs, ISelectionDisplayParameters selectionParameters, DrawingContext dc);

        /// <summary>
        /// Ручки и их точки в координатах чертежа
        /// </summary>
        Dictionary<IGeometryGripPoint, Point> GetGripPoints();

        /// <summary>
        /// Перемещает ручку в точку
        /// </summary>
        /// <param name="gripPntInfo">Ручка</param>
        /// <param name="gripGlobalPoint">Точка в координатах чертежа</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="geomUnderPnt">Геометрия в точке</param>
        bool SetGripPoint(IGeometryGripPoint gripPntInfo, Point gripGlobalPoint, IDrawingInfo drawingInfo = null, IGeometry geomUnderPnt = null);

        /// <summary>
        /// Расположение объекта относительно области
        /// </summary>
        /// <param name="rectangle">Область</param>
        PlacementInAreaState GetPlacementState(Rect rectangle);

        /// <summary>
        /// Точка геометрии, ближайшая к указанной
        /// </summary>
        /// <param name="globalPnt">Точка</param>
        Point GetNearestPoint(Point globalPnt);

        /// <summary>
        /// Помещает геометрию в точку перетаскивания
        /// </summary>
        /// <param name="dragDropGlobalPoint">Точка</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        void DoDragDrop(Point dragDropGlobalPoint, IDrawingInfo drawingInfo);

        /// <summary>
        /// Копия объекта
        /// </summary>
        IGeometry Clone();

        /// <summary>
        /// Копия объекта с записью пары старый-новый в общий словарь
        /// </summary>
        /// <param name="oldToNewGeometryMap">old-to-new геометрическое отображение</param>
        IGeometry Clone(ref Dictionary<IGeometry, IGeometry> oldToNewGeometryMap);

        /// <summary>
        /// Свойства для отображения
        /// </summary>
        List<string> GetDisplayProperties();

        /// <summary>
        /// Геометрические свойства для отображения
        /// </summary>
        List<string> GetDisplayGeometryProperties();

        /// <summary>
        /// Значение свойства по системному имени
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        object GetPropertyValue(string strPropertySystemName);

        /// <summary>
        /// Задает значение свойства по системному имени
        /// </summary>
        /// <param name="strPropertySystemName">Системное имя свойства</param>
        /// <param name="propertyValue">Значение</param>
        /// <param name="bNotifyPropertyChanged">Вызвать PropertyChanged</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="relatedGeometry">Геометрия, к которой привязывается точка</param>
        bool SetPropertyValue(string strPropertySystemName, object propertyValue, bool bNotifyPropertyChanged, IDrawingInfo drawingInfo, IGeometry relatedGeometry);

        /// <summary>
        /// Перемещает объект на заданное смещение
        /// </summary>
        /// <param name="moveOffset">Смещение</param>
        /// <param name="drawingInfo">Информация о чертеже</param>
        /// <param name="bRemoveDependencies">Если false, то зависимости объекта не изменяются</param>
        bool Move(Vector moveOffset, IDrawingInfo drawingInfo, bool bRemoveDependencies);

        /// <summary>
        /// Связь точки на объекте с этим объектом
        /// </summary>
        /// <param name="pointOnGeom">Точка на объекте</param>
        IGeometryRelation GetRelation(Point pointOnGeom);

        /// <summary>
        /// Точка на объекте по связи
        /// </summary>
        /// <param name="geomRelation">Связь</param>
        /// <param name="pointOnGeom">Точка на объекте</param>
        bool GetPointOnGeometry(IGeometryRelation geomRelation, out Point pointOnGeom);

        /// <summary>
        /// Срабатывание зависимости: геометрия, от которой зависят ручки, изменилась
        /// </summary>
        /// <param name="geom">Изменившаяся геометрия</param>
        void OnDependencyFired(IGeometry geom);

        /// <summary>
        /// Удаляет связи с заданной геометрией
        /// </summary>
        /// <param name="geom">Геометрия</param>
        void RemoveDependency(IGeometry geom);
    }
}
