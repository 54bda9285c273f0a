/*
 * Wraps a title block family instance placed on a sheet. The constructor takes a snapshot of the
 * id, owner view, sheet number, display name, location and size in feet and rounded millimetres.
 * Format is assigned from outside and raises a change notification only when the new format is not
 * equal to the old one. The left-bottom corner is computed lazily and cached, while
 * GetParameterValue reads the live instance each time.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mideDor.Model.Printer;
using Element = Autodesk.Revit.DB.Element;

namespace mideDor.Model
{
    /// <summary>
    /// Основная надпись
    /// </summary>
    public class TitleBlock : ObservableObject
    {
        private readonly PrintDocument _parentDocument;
        private readonly ElementId _id;
        private CornerPoint _leftBottomCornerPoint;
        private FamilyInstance _familyInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="TitleBlock"/> class.
        /// </summary>
        /// <param name="familyInstance"></param>
        /// <param name="parentDocument"></param>
        public TitleBlock(FamilyInstance familyInstance, PrintDocument parentDocument)
        {
            _familyInstance = familyInstance;
            _parentDocument = parentDocument;
            // The id is kept so that GetLeftBottomCorner can fetch the element again from the
            // parent document.
            _id = familyInstance.Id;
            OwnerViewId = familyInstance.OwnerViewId;
            DeterminateSize(familyInstance);
            // Null when the instance has no SHEET_NUMBER parameter.
            Number = familyInstance
                .get_Parameter(BuiltInParameter.SHEET_NUMBER)?.AsString();
            // For example, family "Frame" with type "A3" gives "Frame. A3".
            Name = $"{familyInstance.Symbol.FamilyName}. {familyInstance.Symbol.Name}";
            // A direct cast, so a Location that is not a LocationPoint throws here.
            LocationPoint = ((LocationPoint)familyInstance.Location).Point;
        }

        /// <summary>
        /// Id вида
        /// </summary>
        public ElementId OwnerViewId { get; }

        /// <summary>
        /// Ширина
        /// </summary>
        public int WidthMm { get; private set; }

        /// <summary>
        /// Ширина
        /// </summary>
        public double WidthFt { get; private set; }

        /// <summary>
        /// Высота
        /// </summary>
        public int HeightMm { get; private set; }

        /// <summary>
        /// Высота
        /// </summary>
        public double HeightFt { get; private set; }

        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Точка вставки
        /// </summary>
        public XYZ LocationPoint { get; }

        private PrintFormat _format;

        /// <summary>
        /// Формат печати
        /// </summary>
        public PrintFormat Format
        {
            get => _format;
            set
            {
                // Uses PrintFormat equality, so assigning a format with the same size and
                // orientation but a different name keeps the old object and raises no
                // notification.
                if (Equals(value, _format))
                    return;
                _format = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Ориентация листа
        /// </summary>
        public string Orientation => WidthMm >= HeightMm ? Language.GetItem("o1") : Language.GetItem("o2");

        /// <summary>
        /// Координата левого нижнего угла
        /// </summary>
        /// <returns></returns>
        public CornerPoint GetLeftBottomCorner()
        {
            // Computed only on the first call; later changes in the document are not reflected in
            // the cached corner.
            if (_leftBottomCornerPoint == null)
            {
                var b = _parentDocument.Document
                    .GetElement(_id)
                    .get_BoundingBox(_parentDocument.Document.GetElement(OwnerViewId) as View);
                // Uses the Min corner of the element's bounding box as seen in its owner view. A
                // null bounding box would throw here.
                _leftBottomCornerPoint = new CornerPoint(b.Min.X, b.Min.Y);
            }

            return _leftBottomCornerPoint;
        }

        /// <summary>
        /// Возвращает значение параметра при его наличии, а иначе - пустую строку.
        /// Если параметр не строковый - возвращает значение с единицами измерения
        /// </summary>
        /// <param name="parameterName">Имя параметра</param>
        public string GetParameterValue(string parameterName)
        {
            // Returns the first parameter with the given name that has a value. Parameters without
            // a value are skipped, so a name that matches only valueless parameters yields an
            // empty string.
            foreach (var parameter in _familyInstance.Parameters.OfType<Parameter>())
            {
                if (!parameter.HasValue)
                    continue;

                if (parameter.Definition == null)
                    continue;

                if (parameter.Definition.Name != parameterName)
                    continue;
                // For string storage, null becomes an empty string. Other storage types return
                // AsValueString, the value formatted with its units.
                return parameter.StorageType == StorageType.String
                    ? parameter.AsString() ?? string.Empty
                    : parameter.AsValueString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Both getters are dereferenced directly, so the instance must have the SHEET_WIDTH and
        /// SHEET_HEIGHT parameters.
        /// </summary>
        private void DeterminateSize(FamilyInstance e)
        {
            WidthFt = e.get_Parameter(BuiltInParameter.SHEET_WIDTH).AsDouble();
            // Rounded to the nearest whole millimetre with Math.Round's default to-even rule. For
            // example, 593.6 becomes 594 and 594.5 also becomes 594.
            WidthMm = (int)Math.Round(WidthFt.FtToMm());
            HeightFt = e.get_Parameter(BuiltInParameter.SHEET_HEIGHT).AsDouble();
            HeightMm = (int)Math.Round(HeightFt.FtToMm());
        }
    }
}
