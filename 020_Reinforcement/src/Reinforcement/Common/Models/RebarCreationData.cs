namespace Reinforcement.Common.Models
{
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    /// <summary>
    /// Данные для создания армирования
    /// </summary>
    public class RebarCreationData
    {
        /// <summary>
        /// Основной конструктор
        /// </summary>
        /// <param name="curves">Sketch</param>
        /// <param name="layoutDirection">Направление армирования</param>
        /// <param name="count">Количество</param>
        /// <param name="hostElement">Основа</param>
        /// <param name="step">Шаг</param>
        public RebarCreationData(List<Curve> curves, XYZ layoutDirection, int count, Element hostElement, double step = 0)
        {
            // The list is kept by reference, not copied, so later changes by the caller show up in
            // Sketch. BasePoint stays null with this constructor.
            Sketch = curves;
            LayoutDirection = layoutDirection;
            Count = count;
            HostElement = hostElement;
            Step = step;
        }

        /// <summary>
        /// Основной конструктор (заменяет старый тип List{Line})
        /// </summary>
        /// <param name="lines">Линии для создания Sketch</param>
        /// <param name="layoutDirection">Направление армирования</param>
        /// <param name="count">Количество</param>
        /// <param name="hostElement">Основа</param>
        /// <param name="step">Шаг</param>
        public RebarCreationData(IEnumerable<Line> lines, XYZ layoutDirection, int count, Element hostElement, double step = 0)
        {
            // The lines are copied into a new list right away, so the sequence is enumerated once
            // and later changes to it are not seen. BasePoint stays null here as well.
            Sketch = new List<Curve>();
            foreach (var line in lines)
                Sketch.Add(line);
            LayoutDirection = layoutDirection;
            Count = count;
            HostElement = hostElement;
            Step = step;
        }

        /// <summary>
        /// Основной конструктор
        /// </summary>
        /// <param name="curves">Sketch</param>
        /// <param name="layoutDirection">Направление армирования</param>
        /// <param name="count">Количество</param>
        /// <param name="hostElement">Основа</param>
        /// <param name="step">Шаг</param>
        /// <param name="basePoint">Базовая точка - левая нижняя - будет уточнена по коллизии перед созданием армирования</param>
        public RebarCreationData(List<Curve> curves, XYZ layoutDirection, int count, Element hostElement, double step, XYZ basePoint)
        {
            // Sketch is kept by reference, as in the first constructor.
            Sketch = curves;
            LayoutDirection = layoutDirection;
            Count = count;
            HostElement = hostElement;
            Step = step;
            BasePoint = basePoint;
        }

        /// <summary>
        /// Конструктор для единичного стержня
        /// </summary>
        /// <param name="curves">Sketch</param>
        /// <param name="layoutDirection">Направление армирования</param>
        /// <param name="hostElement">Основа</param>
        public RebarCreationData(List<Curve> curves, XYZ layoutDirection, Element hostElement)
        {
            // This describes a single bar: count 1, step 0 and no base point.
            Sketch = curves;
            LayoutDirection = layoutDirection;
            Count = 1;
            HostElement = hostElement;
            Step = 0;
            BasePoint = null;
        }

        /// <summary>
        /// Sketch
        /// </summary>
        public List<Curve> Sketch { get; }

        /// <summary>
        /// Направление армирования
        /// </summary>
        public XYZ LayoutDirection { get; }

        /// <summary>
        /// Количество
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Основа
        /// </summary>
        public Element HostElement { get; }

        /// <summary>
        /// Шаг
        /// </summary>
        public double Step { get; }

        /// <summary>
        /// Базовая точка - левая нижняя - будет уточнена по коллизии перед созданием армирования
        /// </summary>
        public XYZ BasePoint { get; }

        /// <summary>
        /// Дополнительные данные для записи параметров в создаваемую арматуру
        /// </summary>
        public string ExtData { get; set; }
    }
}
