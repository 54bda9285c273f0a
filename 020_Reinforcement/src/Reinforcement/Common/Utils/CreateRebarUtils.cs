/*
 * Creates Revit shape-driven rebars from sketch curves, corrects their hooks, and provides small
 * helpers for centerline curves, shape definitions, diameter and bend radius. CreateRebar builds
 * the bar from the sketch, assigns a shape and a hook type from the wrapper, and runs
 * HookPostProcessing. It then compares the normal with its value from before those steps, moves
 * the bar if the normal flipped, and only after that lays out a set. HookPostProcessing
 * regenerates the document, reads the real centerline with hooks and bends, finds the arc nearest
 * each sketch end, and switches that end's hook rotation between 0 and 180 degrees when it turns
 * the wrong way. The geometry helpers below it only compare distances and directions; RotateHook
 * is the only one that changes the rebar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using JetBrains.Annotations;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.Services;
using Reinforcement.Common.Enums;
using Reinforcement.Common.Models;
using Reinforcement.Common.Services;

namespace Reinforcement.Common.Utils
{
    /// <summary>
    /// Инструментарий для создания арматуры
    /// </summary>
    public static class CreateRebarUtils
    {
        /// <summary>
        /// Возвращает любой отрезок представления арматуры
        /// </summary>
        [NotNull]
        public static IList<Curve> GetCenterLineCurves(this Rebar rebar)
        {
            // Hooks and bend radii are suppressed and only bar position 0 is read, so a set yields
            // the straight-segment sketch of one bar; multiplanar parts are left out.
            return rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeOnlyPlanarCurves, 0);
        }

        /// <summary>
        /// Возвращает любой отрезок представления арматуры в системе
        /// </summary>
        [NotNull]
        public static IList<Curve> GetCenterLineCurves(this RebarInSystem rebar)
        {
            // As with the Rebar overload, hooks and bend radii are suppressed and there is no
            // self-intersection adjustment; this overload takes no bar index or multiplanar
            // option.
            return rebar.GetCenterlineCurves(false, true, true);
        }

        /// <summary>
        /// Возвращает <see cref="RebarShapeDefinition"/> или NULL
        /// </summary>
        public static RebarShapeDefinition GetRebarShapeDefinitionSafe(this RebarShape rebarShape)
        {
            // Any exception from reading the definition is swallowed and turned into null, so
            // callers must check the result before use.
            try
            {
                return rebarShape.GetRebarShapeDefinition();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Диаметр арматуры, мм
        /// </summary>
        public static double GetModelDiameterInMm([NotNull] this Rebar rebar) 
        {
            // The built-in parameter is read in Revit internal units, feet, and converted to
            // millimetres on the next line.
            var modelDiameter = rebar.get_Parameter(BuiltInParameter.REBAR_BAR_DIAMETER).AsDouble();
            // Rounded to one decimal with banker's rounding, so a midpoint such as 12.25 mm
            // becomes 12.2 and 12.75 becomes 12.8.
            return Math.Round(modelDiameter.FtToMm(), 1, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Возвращает радиус P-образной арматуры
        /// </summary>
        /// <param name="rebarBarType">Тип арматуры</param>
        public static double GetRadiusForPshapedRebarInFt(this RebarBarType rebarBarType)
        {
            // The normative radius comes from the bend-rule service in millimetres and is
            // converted to feet, so it can be compared with the bar type's own values.
            var normBendRadius = RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(rebarBarType).MmToFt();
            
            // StandardBendDiameter is a diameter, so it is tested against twice the normative
            // radius and the larger radius wins: a 40 mm norm with a 100 mm standard diameter
            // gives 50 mm, while a 60 mm diameter (radius 30) gives 40 mm; the result is in feet.
            if (rebarBarType.StandardBendDiameter > (2 * normBendRadius))
                return rebarBarType.StandardBendDiameter / 2;

            return normBendRadius;
        }

        /// <summary>
        /// Создание арматуры в соответствии с фигурой и типом арматуры.
        /// Для арматуры, работающей по двум осям, необходимо использовать базовый класс <see cref="Rebar"/>.
        /// Для арматуры, работающей по трем осям, необходимо использовать метод, возвращающий
        /// класс <see cref="RebarInSystem"/>.
        /// </summary>
        /// <param name="namedShape">Тип арматурной фигуры</param>
        /// <param name="rebarBarTypeWrapper">Тип арматуры</param>
        /// <param name="data">Данные для создания эскиза арматуры</param>
        /// <param name="resultService">Сервис с результатами</param>
        /// <param name="rebarBarType">Тип арматуры</param>
        /// <param name="cShapedHookOnLeft">
        /// В случае, когда стержень состоит только из 2 изгибов, необходимо указать с какой стороны должен быть загиб для
        /// C-образной арматуры
        /// <para>False для арматуры R336.6</para>
        /// </param>
        public static Rebar CreateRebar(
            RebarNamedShape namedShape,
            RebarBarTypeWrapper rebarBarTypeWrapper,
            RebarCreationData data,
            ResultService resultService,
            RebarBarType rebarBarType = null,
            bool cShapedHookOnLeft = false)
        {
            // A null or empty sketch fails before anything is created in the document.
            if (data.Sketch == null || !data.Sketch.Any())
                throw new ArgumentOutOfRangeException("Sketch", "Curve list is empty!");

            var shapeAndHook = rebarBarTypeWrapper.GetShapeAndHook(namedShape);
            // Tells the hook-type service below whether a shape assignment was attempted for this
            // bar.
            var isRebarShapeSetted = false;
            
            // The bar is created with both hook types null, and hooks are added afterwards.
            // LayoutDirection is passed as the sketch normal, an explicit bar type overrides the
            // wrapper's choice, and the two final flags let Revit reuse a matching shape or create
            // a new one.
            var rebar = Rebar.CreateFromCurves(
                data.HostElement.Document,
                shapeAndHook.GetRebarStyle(),
                rebarBarType ?? rebarBarTypeWrapper.GetRebarBarType(namedShape, true),
                null,
                null,
                data.HostElement,
                data.LayoutDirection,
                data.Sketch,
                Autodesk.Revit.DB.Structure.RebarHookOrientation.Right,
                Autodesk.Revit.DB.Structure.RebarHookOrientation.Left,
                true,
                true);
            
            // When Revit can't build a bar from the curves, the caller gets null and no further
            // steps run.
            if (rebar == null)
                return null;

            // The normal is captured before the shape and hook changes, which can reverse it; the
            // check after post-processing compares against this snapshot.
            var normalBefore = rebar.GetShapeDrivenAccessor().Normal;

            if (shapeAndHook.Shape?.RebarShape != null)
            {
                isRebarShapeSetted = true;
                try
                {
                    // If the chosen shape doesn't fit the curves this call throws; the error is
                    // logged with the shape name and rebar id, and the bar is kept.
                    rebar.GetShapeDrivenAccessor()
                        .SetRebarShapeId(shapeAndHook.Shape.RebarShape.Id);
                }
                catch (Exception exception)
                {
                    resultService.Add(
                        string.Format(Language.GetItem("RevitDlls", "err10"), shapeAndHook.Shape.DisplayName)
                        + " " + exception.Message, rebar.Id.ToString(), ResultItemType.Error);
                }
            }

            if (shapeAndHook.HasHook)
            {
                // A 135-degree hook is requested for shear and rhombus shapes and 180 for all
                // others; a null result leaves the bar without hooks.
                var rebarHookType = RebarTypeService.Instance.GetOrCreateRebarHookType(
                    rebar, shapeAndHook.Hook, GetDefaultHookAngle(namedShape), isRebarShapeSetted);
                if (rebarHookType != null)
                {
                    // Index 0 is the start of the bar and 1 its end, so both ends get the same
                    // hook type.
                    rebar.SetHookTypeId(0, rebarHookType.Id);
                    rebar.SetHookTypeId(1, rebarHookType.Id);
                }
            }

            // Runs after the hooks are assigned, because it inspects the regenerated hook arcs to
            // decide which ends to rotate.
            HookPostProcessing(rebar, data, namedShape, cShapedHookOnLeft);
            
            // Проверка нормали после создания арматуры
            var normalAfter = rebar.GetShapeDrivenAccessor().Normal;
            // Normals are unit vectors, so an unchanged normal gives a dot product of 1 and a
            // reversed one gives -1, a difference of 2 that is far past the 0.0001 tolerance.
            var inverseNormal = Math.Abs(normalAfter.DotProduct(normalBefore) - 1) > 0.0001;

            // The set below is laid out on the normal side, so with a reversed normal it would
            // grow against LayoutDirection; shifting the bar by the full span first compensates
            // for that.
            MoveOnOtherSide(rebar, inverseNormal, data);

            // A set is made only for more than one bar and a step above 0.001 ft; the flags keep
            // bars on the normal side and include the first and last positions.
            if (data.Count > 1 && data.Step > 0.001)
                rebar.GetShapeDrivenAccessor().SetLayoutAsNumberWithSpacing(data.Count, data.Step, true, true, true);

            return rebar;
        }

        private static void MoveOnOtherSide(Rebar rebar, bool inversedNormal, RebarCreationData data)
        {
            // The shift is (Count - 1) * Step along LayoutDirection: Count 5 with Step 0.5 ft
            // moves 2 ft, and Count 1 moves by zero.
            if (inversedNormal)
                // move on other side
                ElementTransformUtils.MoveElement(
                    rebar.Document,
                    rebar.Id,
                    data.LayoutDirection * ((data.Count - 1) * data.Step));
        }

        /// <summary>
        /// Возвращает угол, который будет применен на крюк стержня если крюк будет определен в зависимости от подбираемого типа
        /// фигуры
        /// </summary>
        private static double GetDefaultHookAngle(RebarNamedShape namedShape)
        {
            // The three listed shapes get 135 degrees; any other shape, the C- and S-shapes
            // included, gets 180.
            return new[]
                {
                    RebarNamedShape.SheerWithRevitHook,
                    RebarNamedShape.SheerWithInnerHook,
                    RebarNamedShape.Rhombus
                }.Contains(namedShape) 
                ? 135 
                : 180;
        }

        /// <summary>
        /// Подгибка изгибов на стержне при их изменении
        /// </summary>
        private static void HookPostProcessing(Rebar rebar, RebarCreationData data, RebarNamedShape namedShape, bool cShapedHookOnLeft)
        {
            // Each branch needs the sketch shape it expects and at least two arcs in the
            // regenerated centerline; otherwise the hooks stay as created.
            if (namedShape == RebarNamedShape.CShapedWithRevitHook)
            {
                if (data.Sketch.FirstOrDefault() is Line line)
                {
                    // Regeneration makes the centerline read next reflect the hook types just
                    // assigned.
                    rebar.Document.Regenerate();
                    // Hooks and bend radii are kept this time, so the hook bends appear as Arc
                    // curves.
                    var curves = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                    var arcs = curves.OfType<Arc>().ToList();
                    if (arcs.Count < 2)
                        return;

                    var startPoint = line.GetEndPoint(0);
                    var endPoint = line.GetEndPoint(1);
                    var arc = GetNearestArc(arcs, startPoint);
                    var vector = GetVectorFromPoint(arc, startPoint);
                    // The sign of (line direction × hook vector) · LayoutDirection shows which
                    // side the hook turns to; a positive sign triggers rotation when
                    // cShapedHookOnLeft is false, and a negative sign when it is true.
                    if ((!cShapedHookOnLeft && line.Direction.CrossProduct(vector).DotProduct(data.LayoutDirection) > 0) ||
                                        (cShapedHookOnLeft && line.Direction.CrossProduct(vector).DotProduct(data.LayoutDirection) < 0))
                    {
                        RotateHook(rebar, 0);
                    }

                    // The end hook gets the same test, using the arc nearest the line's end point.
                    arc = GetNearestArc(arcs, endPoint);
                    vector = GetVectorFromPoint(arc, endPoint);
                    if ((!cShapedHookOnLeft && line.Direction.CrossProduct(vector).DotProduct(data.LayoutDirection) > 0) ||
                                        (cShapedHookOnLeft && line.Direction.CrossProduct(vector).DotProduct(data.LayoutDirection) < 0))
                    {
                        RotateHook(rebar, 1);
                    }
                }
            }
            else if (namedShape == RebarNamedShape.SShapedWithRevitHook)
            {
                if (data.Sketch.Count == 3 &&
                    data.Sketch[0] is Line line1 &&
                    data.Sketch[1] is Line line2 &&
                    data.Sketch[2] is Line line3)
                {
                    rebar.Document.Regenerate();
                    var curves = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                    var arcs = curves.OfType<Arc>().ToList();
                    if (arcs.Count < 2)
                        return;

                    // The centre of the middle segment is the point both hooks should end up
                    // turning toward.
                    var centerPoint = line2.GetCenterPoint();
                    // The plane contains line1 and the layout direction, so mirroring the arc
                    // across it gives the other way the hook could turn.
                    var plane = Plane.CreateByNormalAndOrigin(line1.Direction.CrossProduct(data.LayoutDirection), line1.Origin);
                    var arc = GetNearestArc(arcs, line1.GetEndPoint(0));
                    // If the mirrored arc comes nearer the centre, the hook currently turns away
                    // from the middle and is rotated.
                    if (IsBecomeNearAfterMirror(arc, plane, centerPoint))
                    {
                        RotateHook(rebar, 0);
                    }

                    plane = Plane.CreateByNormalAndOrigin(line3.Direction.CrossProduct(data.LayoutDirection), line3.Origin);
                    arc = GetNearestArc(arcs, line3.GetEndPoint(1));
                    if (IsBecomeNearAfterMirror(arc, plane, centerPoint))
                    {
                        RotateHook(rebar, 1);
                    }
                }
            }
            else if (namedShape == RebarNamedShape.Triangular)
            {
                if (data.Sketch.Count == 2 &&
                    data.Sketch[0] is Line line1 &&
                    data.Sketch[1] is Line line2)
                {
                    rebar.Document.Regenerate();
                    var curves = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                    var arcs = curves.OfType<Arc>().ToList();
                    if (arcs.Count < 2)
                        return;

                    // The reference point is the midpoint of the first line's start and the second
                    // line's end; for example, (0,0,0) and (2,0,0) give (1,0,0).
                    var point = (line1.GetEndPoint(0) + line2.GetEndPoint(1)) / 2;
                    var plane = Plane.CreateByNormalAndOrigin(line1.Direction.CrossProduct(data.LayoutDirection), line1.Origin);
                    var arc = GetNearestArc(arcs, line1.GetEndPoint(0));
                    if (IsBecomeNearAfterMirror(arc, plane, point))
                    {
                        RotateHook(rebar, 0);
                    }

                    plane = Plane.CreateByNormalAndOrigin(line2.Direction.CrossProduct(data.LayoutDirection), line2.Origin);
                    arc = GetNearestArc(arcs, line2.GetEndPoint(1));
                    if (IsBecomeNearAfterMirror(arc, plane, point))
                    {
                        RotateHook(rebar, 1);
                    }
                }
            }
            else if (new[] { RebarNamedShape.Girth, RebarNamedShape.Rhombus }.Contains(namedShape))
            {
                if (data.Sketch.Count > 2 &&
                    data.Sketch.FirstOrDefault() is Line lineFirst &&
                    data.Sketch.LastOrDefault() is Line lineLast)
                {
                    rebar.Document.Regenerate();
                    var curves = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                    var arcs = curves.OfType<Arc>().ToList();
                    if (arcs.Count < 2)
                        return;

                    // Regenerated lines differ from the sketch lines once bends are applied, so
                    // the nearest parallel line of similar length stands in for each sketch line;
                    // if either is missing, nothing is rotated.
                    var lineBottom = GetSimilarLine(curves, lineFirst);
                    var lineTop = GetSimilarLine(curves, lineLast);

                    if (lineBottom == null || lineTop == null)
                        return;

                    var plane = Plane.CreateByNormalAndOrigin(lineBottom.Direction.CrossProduct(data.LayoutDirection), lineBottom.Origin);
                    var arc = GetNearestArc(arcs, lineBottom.GetEndPoint(0));
                    // Each hook is tested against the opposite straight segment: the start hook
                    // against lineTop's start, and the end hook against lineBottom's end.
                    if (IsBecomeNearAfterMirror(arc, plane, lineTop.GetEndPoint(0)))
                    {
                        RotateHook(rebar, 0);
                    }

                    plane = Plane.CreateByNormalAndOrigin(lineTop.Direction.CrossProduct(data.LayoutDirection), lineTop.Origin);
                    arc = GetNearestArc(arcs, lineTop.GetEndPoint(1));
                    if (IsBecomeNearAfterMirror(arc, plane, lineBottom.GetEndPoint(1)))
                    {
                        RotateHook(rebar, 1);
                    }
                }
            }
        }

        private static XYZ GetVectorFromPoint(Arc arc, XYZ basePoint)
        {
            var s = arc.GetEndPoint(0);
            var e = arc.GetEndPoint(1);
            // The points are swapped only when the end point is strictly nearer, so s is the end
            // closer to basePoint; equal distances keep the stored order.
            if (e.DistanceTo(basePoint) < s.DistanceTo(basePoint))
            {
                s = arc.GetEndPoint(1);
                e = arc.GetEndPoint(0);
            }

            // This is the unit chord from the near end to the far end, not a tangent of the arc.
            return (e - s).Normalize();
        }

        private static Arc GetNearestArc(IEnumerable<Arc> arcs, XYZ point)
        {
            var distances = new List<Tuple<double, Arc>>();

            foreach (var arc in arcs)
            {
                distances.Add(new Tuple<double, Arc>(Math.Min(
                    arc.GetEndPoint(0).DistanceTo(point),
                    arc.GetEndPoint(1).DistanceTo(point)), arc));
            }

            // Each arc is scored by its nearer endpoint; OrderBy is stable, so ties go to the
            // earlier arc, and the callers' two-arc check keeps First from meeting an empty list.
            return distances.OrderBy(i => i.Item1).First().Item2;
        }

        private static Line GetSimilarLine(IList<Curve> curves, Line line)
        {
            // Only lines parallel to the given one qualify, nearest to its origin first and then
            // closest in length; the result is null when none is parallel.
            return curves.OfType<Line>()
                .Where(l => l.IsParallelTo(line))
                .OrderBy(l => l.Distance(line.Origin))
                .ThenBy(l => Math.Abs(l.Length - line.Length))
                .FirstOrDefault();
        }

        private static bool IsBecomeNearAfterMirror(Arc arc, Plane reflectionPlane, XYZ checkPoint)
        {
            // The distances before and after mirroring are both measured to the arc itself.
            var distance = arc.Distance(checkPoint);
            // The reflection gives the arc as it would be with the hook turned the other way; a
            // reflected Arc is still an Arc, so the cast holds.
            arc = (Arc)arc.CreateTransformed(Transform.CreateReflection(reflectionPlane));
            var newDistance = arc.Distance(checkPoint);

            // Only a strictly smaller distance counts; an equal distance leaves the hook
            // unchanged.
            return newDistance < distance;
        }

        private static void RotateHook(Rebar rebar, int endIndex)
        {
            // Toggles the rotation: an angle within 0.01 rad of zero becomes 180 degrees, and any
            // other angle, 90 degrees included, is reset to 0.
            if (Math.Abs(rebar.GetHookRotationAngle(endIndex)) < 0.01)
                rebar.SetHookRotationAngle(180.DegreeToRadian(), endIndex);
            else
                rebar.SetHookRotationAngle(0, endIndex);
        }
    }
}
