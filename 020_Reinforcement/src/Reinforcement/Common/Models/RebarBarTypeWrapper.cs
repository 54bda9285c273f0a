/*
 * Holds one rebar bar type choice: either an existing type name from the RebarTypeService cache or
 * the localized "create" entry with a standard nominal diameter. It also holds hook and shape
 * settings for each of fifteen named shapes. Setting the name or diameter clears a cached Revit
 * RebarBarType. ModelDiameterFt and GetRebarBarType refill that cache lazily through the service,
 * and GetRebarBarType also keys it by the deformation type derived from the shape. Property
 * changes are reported for binding, and DiameterChanged fires on every diameter assignment. Clone
 * builds an independent copy, while SetFrom copies values into the existing shape objects.
 */
namespace Reinforcement.Common.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using Autodesk.Revit.DB.Structure;
    using Enums;
    using RenbeRia.Utils;
    using ModPlusAPI;
    using ModPlusAPI.Abstractions;
    using ModPlusAPI.Mvvm;
    using Services;
    using Utils;
    using RebarBarType = Autodesk.Revit.DB.Structure.RebarBarType;
    using RebarDeformationType = Autodesk.Revit.DB.Structure.RebarDeformationType;

    /// <summary>
    /// Тип арматуры с настройками внешнего вида
    /// </summary>
    public class RebarBarTypeWrapper : ObservableObject, ICloneable<RebarBarTypeWrapper>
    {
        /// <summary>
        /// Only holds the localized "create" entry or a name present in RebarBarTypeNames; the
        /// setter ignores any other value.
        /// </summary>
        private string _rebarBarTypeName;
        private double _nominalDiameterMm;
        /// <summary>
        /// Resolved Revit type shared by ModelDiameterFt and GetRebarBarType; null means it must be
        /// looked up again.
        /// </summary>
        private RebarBarType _rebarBarType;
        /// <summary>
        /// Sentinel name meaning "make a new type"; every comparison against it uses this localized
        /// text, not a fixed literal.
        /// </summary>
        private readonly string _create = Language.GetCommonItem("create");

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        private RebarBarTypeWrapper()
        {
            NominalDiameters = ReinforcementConstants.ReinforcementDiameters;
            // The "create" entry always comes first, so First() below selects it as the default;
            // the capacity of 1 is just a start, since AddRange grows the list.
            RebarBarTypeNames = new List<string>(1) { _create };
            RebarBarTypeNames.AddRange(RebarTypeService.Instance.CachedRebarBarTypeNames);
            _rebarBarTypeName = RebarBarTypeNames.First();
            // Written to the field rather than the property, so construction raises no
            // DiameterChanged event and no change notification.
            _nominalDiameterMm = 12;

            // Each shape gets its own settings object so GetShapeAndHook never returns null for a
            // known shape.
            StraightShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Straight);
            BottleShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Bottle);
            LShapedShapeAndHook = new RebarShapeAndHook(RebarNamedShape.LShaped);
            LShapedWithBigBendShapeAndHook = new RebarShapeAndHook(RebarNamedShape.LShapedWithBigBend);
            UShapedShapeAndHook = new RebarShapeAndHook(RebarNamedShape.UShaped);
            CShapedHookInSketchShapeAndHook = new RebarShapeAndHook(RebarNamedShape.CShapedWithSketchHook);
            CShapedRevitHookShapeAndHook = new RebarShapeAndHook(RebarNamedShape.CShapedWithRevitHook);
            SShapedHookInSketchShapeAndHook = new RebarShapeAndHook(RebarNamedShape.SShapedWithSketchHook);
            SShapedRevitHookShapeAndHook = new RebarShapeAndHook(RebarNamedShape.SShapedWithRevitHook);
            GirthShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Girth);
            CircleShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Circle);
            SpiralShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Spiral);
            TriangularShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Triangular);
            KnotShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Knot);
            RhombusShapeAndHook = new RebarShapeAndHook(RebarNamedShape.Rhombus);
        }

        /// <summary>
        /// Основной конструктор
        /// </summary>
        /// <param name="rebarBarTypeName">Имя OriginalType. Если имя null или "Создать новый", то будет создан новый тип</param>
        /// <param name="nominalDiameterMmMm">Номинальный диаметр арматуры в мм</param>
        public RebarBarTypeWrapper(string rebarBarTypeName, double nominalDiameterMmMm)
            : this()
        {
            // Goes through the setter, so a name that is not in the cached list (including null)
            // is ignored and the default "create" entry stays; for a known type the service may
            // also supply the diameter.
            RebarBarTypeName = rebarBarTypeName;

            // The passed diameter is used only for a new type; for an existing type the diameter
            // comes from the service lookup in the setter, so the argument is dropped.
            if (RebarBarTypeName == _create)
                NominalDiameterMm = nominalDiameterMmMm;
        }

        /// <summary>
        /// Возникает при изменении диаметра принудительно
        /// </summary>
        public event EventHandler<double> DiameterChanged;

        /// <summary>
        /// Имя типа арматуры
        /// </summary>
        public string RebarBarTypeName
        {
            get => _rebarBarTypeName;
            set
            {
                // Guard against names not offered in the list; the cache reset and notifications
                // below still run even when the value is rejected.
                if (value == _create || RebarBarTypeNames.Contains(value))
                {
                    _rebarBarTypeName = value;
                    // Example: choosing an existing type whose service entry reports 16 mm sets
                    // NominalDiameterMm to 16, which also raises DiameterChanged.
                    if (RebarTypeService.Instance.HasRebarBarType(value, out var nominalDiameter))
                        NominalDiameterMm = nominalDiameter;
                }

                // Any later diameter or Revit type request must re-resolve against the new name,
                // so the cached type is dropped here.
                _rebarBarType = null;
                // Diameter selection is enabled only for "create", so this flag must be refreshed
                // whenever the name changes.
                OnPropertyChanged(nameof(IsEnabledDiameterSelection));
                OnPropertyChanged(nameof(RebarBarTypeName));
            }
        }

        /// <summary>
        /// Доступные имена типов арматуры
        /// </summary>
        [XmlIgnore]
        public List<string> RebarBarTypeNames { get; }

        /// <summary>
        /// Доступен ли выбор диаметра
        /// </summary>
        public bool IsEnabledDiameterSelection => RebarBarTypeName == _create;

        /// <summary>
        /// Номинальный диаметр арматуры
        /// </summary>
        public double NominalDiameterMm
        {
            get => _nominalDiameterMm;
            set
            {
                // There is no equality check, so assigning the same value still clears the cache
                // and fires both notifications.
                _nominalDiameterMm = value;
                _rebarBarType = null;
                OnPropertyChanged(nameof(NominalDiameterMm));
                // Raised on every assignment, including those made indirectly by the
                // RebarBarTypeName setter, Clone and SetFrom.
                DiameterChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Расчетный диаметр
        /// </summary>
        public double ModelDiameterFt
        {
            get
            {
                // For the "create" entry no Revit type exists yet, so lookup is skipped and the
                // standard table below is used. Otherwise the result is cached without regard to
                // deformation type.
                if (_rebarBarType == null && RebarBarTypeName != _create)
                    _rebarBarType = RebarTypeService.Instance.GetRebarBarType(RebarBarTypeName, NominalDiameterMm, true);
                // A lookup that returns null also falls through to the table.
                if (_rebarBarType != null)
                    return _rebarBarType.BarModelDiameter;

                // ReinforcementDiameters and ReinforcementModelDiameters are read as parallel
                // lists: the model diameter for a nominal size sits at the same index, in
                // millimetres, and is converted to feet.
                var index = ReinforcementConstants.ReinforcementDiameters.IndexOf(NominalDiameterMm);
                return ReinforcementConstants.ReinforcementModelDiameters[index].MmToFt();
            }
        }

        /// <summary>
        /// Расчетный диаметр, мм
        /// </summary>
        public double ModelDiameterMm => Math.Round(ModelDiameterFt.FtToMm(), 1);

        /// <summary>
        /// Стандартные номинальные диаметры
        /// </summary>
        [XmlIgnore]
        public List<double> NominalDiameters { get; }

        /// <summary>
        /// Прямой стержень и отгиб
        /// </summary>
        public RebarShapeAndHook StraightShapeAndHook { get; set; }

        /// <summary>
        /// Бутылка и отгиб
        /// </summary>
        public RebarShapeAndHook BottleShapeAndHook { get; set; }

        /// <summary>
        /// Г-образный стержень и отгиб
        /// </summary>
        public RebarShapeAndHook LShapedShapeAndHook { get; set; }

        /// <summary>
        /// Г-образный стержень с отогнутым концом
        /// </summary>
        public RebarShapeAndHook LShapedWithBigBendShapeAndHook { get; set; }

        /// <summary>
        /// П-образный стержень и отгиб
        /// </summary>
        public RebarShapeAndHook UShapedShapeAndHook { get; set; }

        /// <summary>
        /// И-образный стержень (с крюком в эскизе)
        /// </summary>
        public RebarShapeAndHook CShapedHookInSketchShapeAndHook { get; set; }

        /// <summary>
        /// И-образный стержень (с крюком назначенным ревитом)
        /// </summary>
        public RebarShapeAndHook CShapedRevitHookShapeAndHook { get; set; }

        /// <summary>
        /// С-образный стержень (с крюком в эскизе)
        /// </summary>
        public RebarShapeAndHook SShapedHookInSketchShapeAndHook { get; set; }

        /// <summary>
        /// С-образный стержень (с крюком назначенным ревитом)
        /// </summary>
        public RebarShapeAndHook SShapedRevitHookShapeAndHook { get; set; }

        /// <summary>
        /// Хомут
        /// </summary>
        public RebarShapeAndHook GirthShapeAndHook { get; set; }

        /// <summary>
        /// Кольцо
        /// </summary>
        public RebarShapeAndHook CircleShapeAndHook { get; set; }

        /// <summary>
        /// Спираль
        /// </summary>
        public RebarShapeAndHook SpiralShapeAndHook { get; set; }

        /// <summary>
        /// Треугольник
        /// </summary>
        public RebarShapeAndHook TriangularShapeAndHook { get; set; }

        /// <summary>
        /// Змейка
        /// </summary>
        public RebarShapeAndHook KnotShapeAndHook { get; set; }

        /// <summary>
        /// Ромб
        /// </summary>
        public RebarShapeAndHook RhombusShapeAndHook { get; set; }

        /// <summary>
        /// Возвращает актуальный тип арматуры для текущих параметров
        /// </summary>
        /// <param name="namedShape">Форма</param>
        /// <param name="showMessageIfFixRebarBend">Надо ли показывать сообщение при изменении гиба</param>
        /// <returns>RebarBarType, относящийся к тому же типу, что был выбран или был создан для указанного диаметра</returns>
        public RebarBarType GetRebarBarType(RebarNamedShape namedShape, bool showMessageIfFixRebarBend = true)
        {
            // The shape decides the deformation type, and the matching type is then resolved by
            // the overload below.
            var deformationType = GetRebarDeformationType(namedShape);
            return GetRebarBarType(deformationType, showMessageIfFixRebarBend);
        }

        /// <summary>
        /// Возвращает актуальный тип арматуры для указанного диаметра и формы
        /// </summary>
        /// <param name="deformationType">Деформация</param>
        /// <param name="showMessageIfFixRebarBend">Надо ли показывать сообщение при изменении гиба</param>
        /// <returns>RebarBarType, относящийся к тому же типу, что был выбран или был создан для указанного диаметра</returns>
        public RebarBarType GetRebarBarType(RebarDeformationType deformationType, bool showMessageIfFixRebarBend)
        {
            // The cached type is reused only when its deformation type matches. Alternating
            // between, say, Straight (Deformed) and Girth (Plain) on one wrapper therefore calls
            // the service on each switch.
            if (_rebarBarType is null || !_rebarBarType.DeformationType.Equals(deformationType))
            {
                // The service receives the current name, which may be the "create" entry, and the
                // diameter. The result replaces the cache that ModelDiameterFt also reads.
                _rebarBarType = RebarTypeService.Instance.GetOrCreateRebarBarType(RebarBarTypeName, NominalDiameterMm, deformationType, showMessageIfFixRebarBend);
            }

            return _rebarBarType;
        }

        /// <summary>
        /// Возвращает тип формы стержня и отгиба
        /// </summary>
        /// <param name="namedShape">Форма</param>
        /// <returns>Тип формы стержня и отгиба</returns>
        public RebarShapeAndHook GetShapeAndHook(RebarNamedShape namedShape)
        {
            // Maps each named shape to its settings property one to one; an enum value not listed
            // throws.
            return namedShape switch
            {
                RebarNamedShape.Straight => StraightShapeAndHook,
                RebarNamedShape.Bottle => BottleShapeAndHook,
                RebarNamedShape.LShaped => LShapedShapeAndHook,
                RebarNamedShape.LShapedWithBigBend => LShapedWithBigBendShapeAndHook,
                RebarNamedShape.UShaped => UShapedShapeAndHook,
                RebarNamedShape.CShapedWithSketchHook => CShapedHookInSketchShapeAndHook,
                RebarNamedShape.CShapedWithRevitHook => CShapedRevitHookShapeAndHook,
                RebarNamedShape.SShapedWithSketchHook => SShapedHookInSketchShapeAndHook,
                RebarNamedShape.SShapedWithRevitHook => SShapedRevitHookShapeAndHook,
                RebarNamedShape.Girth => GirthShapeAndHook,
                RebarNamedShape.Circle => CircleShapeAndHook,
                RebarNamedShape.Spiral => SpiralShapeAndHook,
                RebarNamedShape.Triangular => TriangularShapeAndHook,
                RebarNamedShape.Knot => KnotShapeAndHook,
                RebarNamedShape.Rhombus => RhombusShapeAndHook,
                _ => throw new ArgumentOutOfRangeException(nameof(namedShape), namedShape, null)
            };
        }

        /// <summary>
        /// Возвращает клон
        /// </summary>
        /// <returns>Клон</returns>
        public RebarBarTypeWrapper Clone()
        {
            // Uses the private constructor, so the lists are rebuilt from constants and the
            // service cache. The new instance starts with no DiameterChanged subscribers.
            var result = new RebarBarTypeWrapper
            {
                RebarBarTypeName = RebarBarTypeName,
                NominalDiameterMm = NominalDiameterMm,
                StraightShapeAndHook = StraightShapeAndHook.Clone(),
                BottleShapeAndHook = BottleShapeAndHook.Clone(),
                LShapedShapeAndHook = LShapedShapeAndHook.Clone(),
                LShapedWithBigBendShapeAndHook = LShapedWithBigBendShapeAndHook.Clone(),
                UShapedShapeAndHook = UShapedShapeAndHook.Clone(),
                CShapedHookInSketchShapeAndHook = CShapedHookInSketchShapeAndHook.Clone(),
                CShapedRevitHookShapeAndHook = CShapedRevitHookShapeAndHook.Clone(),
                SShapedHookInSketchShapeAndHook = SShapedHookInSketchShapeAndHook.Clone(),
                SShapedRevitHookShapeAndHook = SShapedRevitHookShapeAndHook.Clone(),
                GirthShapeAndHook = GirthShapeAndHook.Clone(),
                CircleShapeAndHook = CircleShapeAndHook.Clone(),
                SpiralShapeAndHook = SpiralShapeAndHook.Clone(),
                TriangularShapeAndHook = TriangularShapeAndHook.Clone(),
                KnotShapeAndHook = KnotShapeAndHook.Clone(),
                RhombusShapeAndHook = RhombusShapeAndHook.Clone()
            };

            return result;
        }

        /// <summary>
        /// Установить параметры из другого типа
        /// </summary>
        /// <param name="rebarBarTypeWrapper">Вид арматуры</param>
        public void SetFrom(RebarBarTypeWrapper rebarBarTypeWrapper)
        {
            // Same order as Clone: the name first, then the diameter, which overwrites any
            // service-supplied value; both setters raise their notifications and clear the cached
            // type.
            RebarBarTypeName = rebarBarTypeWrapper.RebarBarTypeName;
            NominalDiameterMm = rebarBarTypeWrapper.NominalDiameterMm;

            // Shape objects are updated in place rather than replaced, so existing references to
            // them stay valid. The flag is true for Straight, Bottle, both L-shapes, U-shaped and
            // Spiral, and false for the rest.
            StraightShapeAndHook.SetFrom(rebarBarTypeWrapper.StraightShapeAndHook, true);
            BottleShapeAndHook.SetFrom(rebarBarTypeWrapper.BottleShapeAndHook, true);
            LShapedShapeAndHook.SetFrom(rebarBarTypeWrapper.LShapedShapeAndHook, true);
            LShapedWithBigBendShapeAndHook.SetFrom(rebarBarTypeWrapper.LShapedWithBigBendShapeAndHook, true);
            UShapedShapeAndHook.SetFrom(rebarBarTypeWrapper.UShapedShapeAndHook, true);
            CShapedHookInSketchShapeAndHook.SetFrom(rebarBarTypeWrapper.CShapedHookInSketchShapeAndHook, false);
            CShapedRevitHookShapeAndHook.SetFrom(rebarBarTypeWrapper.CShapedRevitHookShapeAndHook, false);
            SShapedHookInSketchShapeAndHook.SetFrom(rebarBarTypeWrapper.SShapedHookInSketchShapeAndHook, false);
            SShapedRevitHookShapeAndHook.SetFrom(rebarBarTypeWrapper.SShapedRevitHookShapeAndHook, false);
            GirthShapeAndHook.SetFrom(rebarBarTypeWrapper.GirthShapeAndHook, false);
            CircleShapeAndHook.SetFrom(rebarBarTypeWrapper.CircleShapeAndHook, false);
            SpiralShapeAndHook.SetFrom(rebarBarTypeWrapper.SpiralShapeAndHook, true);
            TriangularShapeAndHook.SetFrom(rebarBarTypeWrapper.TriangularShapeAndHook, false);
            KnotShapeAndHook.SetFrom(rebarBarTypeWrapper.KnotShapeAndHook, false);
            RhombusShapeAndHook.SetFrom(rebarBarTypeWrapper.RhombusShapeAndHook, false);
        }

        /// <summary>
        /// Такой же ли номинальный диаметр
        /// </summary>
        /// <param name="otherBarTypeWrapper">Другой тип арматуры</param>
        public bool SameNominalDiameter(RebarBarTypeWrapper otherBarTypeWrapper)
        {
            // Tolerance is 0.1 mm; for example 12 and 12.05 count as equal, while 12 and 12.1 do
            // not.
            return Math.Abs(NominalDiameterMm - otherBarTypeWrapper.NominalDiameterMm) < 0.1;
        }

        /// <summary>
        /// Такой же ли расчетный диаметр
        /// </summary>
        /// <param name="otherBarTypeWrapper">Другой тип арматуры</param>
        public bool SameModelDiameter(RebarBarTypeWrapper otherBarTypeWrapper)
        {
            // Tolerance is 0.001 ft, about 0.3 mm. Reading ModelDiameterFt on either wrapper may
            // trigger and cache a service lookup.
            return Math.Abs(ModelDiameterFt - otherBarTypeWrapper.ModelDiameterFt) < 0.001;
        }

        /// <summary>
        /// Такой же ли расчетный диаметр
        /// </summary>
        /// <param name="modelDiameterFt">Расчетный диаметр в футах</param>
        public bool SameModelDiameter(double modelDiameterFt)
        {
            // Same 0.001 ft tolerance, compared against a value already in feet.
            return Math.Abs(ModelDiameterFt - modelDiameterFt) < 0.001;
        }

        /// <summary>
        /// Такие же ли диаметры
        /// </summary>
        /// <param name="otherBarTypeWrapper">Другой тип арматуры</param>
        public bool SameDiameters(RebarBarTypeWrapper otherBarTypeWrapper)
        {
            // Short-circuits, so the nominal check runs only when the model diameters match.
            return SameModelDiameter(otherBarTypeWrapper) && SameNominalDiameter(otherBarTypeWrapper);
        }

        /// <summary>
        /// Ten shapes map to Deformed and five to Plain (the C- and S-shapes with a Revit hook,
        /// Girth, Circle and Rhombus). An unlisted shape throws rather than falling back to a
        /// default.
        /// </summary>
        private RebarDeformationType GetRebarDeformationType(RebarNamedShape namedShape)
        {
            return namedShape switch
            {
                RebarNamedShape.Straight or
                RebarNamedShape.Bottle or
                RebarNamedShape.LShaped or
                RebarNamedShape.LShapedWithBigBend or
                RebarNamedShape.UShaped or
                RebarNamedShape.CShapedWithSketchHook or
                RebarNamedShape.SShapedWithSketchHook or
                RebarNamedShape.Spiral or
                RebarNamedShape.Triangular or
                RebarNamedShape.Knot
                    => RebarDeformationType.Deformed,
                RebarNamedShape.CShapedWithRevitHook or
                RebarNamedShape.SShapedWithRevitHook or
                RebarNamedShape.Girth or
                RebarNamedShape.Circle or
                RebarNamedShape.Rhombus
                    => RebarDeformationType.Plain,
                _ => throw new ArgumentOutOfRangeException(nameof(namedShape), namedShape, null)
            };
        }
    }
}
