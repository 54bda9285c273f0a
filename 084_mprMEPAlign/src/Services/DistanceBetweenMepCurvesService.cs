/*
 * Sets an equal spacing between parallel MEP curves, measured either horizontally or vertically,
 * from the curve axes or, optionally, from their outer surfaces and insulation. A caller first
 * gets the curves with GetParallelMepWrappers, which uses the current selection or a pick prompt
 * and checks that the curves are parallel and, in vertical mode, equally sloped. It then has the
 * user pick a fixed support curve with GetSupportMepCurve and passes both to SetNewDistance.
 * SetNewDistance sorts the curves across the run and walks outward from the support in both
 * directions. At each step it computes a move vector against the neighbour just placed and shifts
 * that curve together with every curve beyond it. Insulation elements are collected once in the
 * constructor and are looked up by host id when edge distances include insulation.
 */
namespace mprMEPAlign.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using RenbeRia.Utils;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.Windows;
    using SelectionFilters;
    using UserConfigs;
    using Autodesk.Revit.UI.Selection;

    internal class DistanceBetweenMepCurvesService : BaseMepAlignService
    {
        /// <summary>
        /// Snapshot of every insulation or lining element in the document, taken when the service
        /// is built. Insulation added later is not seen by GetInsulationThickness.
        /// </summary>
        private readonly List<InsulationLiningBase> _insulations;

        public DistanceBetweenMepCurvesService()
        {
            _insulations = new FilteredElementCollector(Document)
                .OfClass(typeof(InsulationLiningBase))
                .Cast<InsulationLiningBase>()
                .ToList();
        }

        /// <summary>
        /// Returns at least two wrappers, or null after showing a message. Callers must treat null
        /// as a cancelled operation.
        /// </summary>
        public List<MepCurveElWrapper> GetParallelMepWrappers(bool isRelativeVertical = false)
        {
            List<MepCurveElWrapper> mepCurveElWrappers = new List<MepCurveElWrapper>();
            ICollection<ElementId> selectedElementsIds = UiDocument.Selection.GetElementIds();
            foreach (ElementId elementId in selectedElementsIds)
            {
                Element element = Document.GetElement(elementId);
                // Selected elements that the shared selection filter rejects are dropped silently
                // rather than failing the whole selection.
                if (SelectionFilter.AllowElement(element))
                {
                    mepCurveElWrappers.Add(new MepCurveElWrapper(element));
                }
            }

            // The user is asked to pick curves only when the preselection held no acceptable
            // element.
            if (mepCurveElWrappers.Count == 0)
            {
                mepCurveElWrappers = UiDocument
                    .Selection
                    .PickObjects(ObjectType.Element, SelectionFilter, Language.GetItem("t3"))
                    .Select(r => new MepCurveElWrapper(Document.GetElement(r)))
                    .ToList();
            }

            // Every ordered pair is compared, so each pair is checked twice. A single failing pair
            // aborts the whole operation.
            foreach (MepCurveElWrapper mepCurveElWrapper in mepCurveElWrappers)
            {
                foreach (MepCurveElWrapper mepCurveElWrapper2 in mepCurveElWrappers)
                {
                    if (mepCurveElWrapper == mepCurveElWrapper2)
                    {
                        continue;
                    }

                    // check for horizontal parallel
                    if (!AreCurvesParallelInHorizontPlane(mepCurveElWrapper, mepCurveElWrapper2))
                    {
                        MessageBox.Show(Language.GetItem("msg1"));
                        return null;
                    }

                    if (isRelativeVertical)
                    {
                        // check for some slope
                        if (!AreCurvesSomeSlope(mepCurveElWrapper, mepCurveElWrapper2))
                        {
                            MessageBox.Show(Language.GetItem("msg6"));
                            return null;
                        }
                    }
                }
            }

            // With zero or one curve the pair loops above do nothing, so the count has to be
            // checked separately here.
            if (mepCurveElWrappers.Count < 2)
            {
                MessageBox.Show(Language.GetItem("msg7"));
                return null;
            }

            return mepCurveElWrappers;
        }

        public MepCurveElWrapper GetSupportMepCurve(List<MepCurveElWrapper> mepCurves)
        {
            // The pick filter only accepts curves from the list already gathered, so the
            // FirstOrDefault below finds the matching wrapper.
            List<ElementId> mepCurvesIds = mepCurves.Select(m => m.Id).ToList();

            Reference supportMepCurve = UiDocument
                .Selection
                .PickObject(
                    ObjectType.Element,
                    new CertainMepCurveSelectionFilter(mepCurvesIds),
                    Language.GetItem("t12"));

            return mepCurves.FirstOrDefault(m => m.Id == supportMepCurve.ElementId);
        }

        /// <summary>
        /// Returns false if any move vector cannot be built or a transaction rolls back. In that
        /// case the group is disposed without Assimilate, and Revit rolls back a group that is
        /// still started. On success all moves become one undo step.
        /// </summary>
        public bool SetNewDistance(List<MepCurveElWrapper> mepCurves, MepCurveElWrapper supportCurveElWrapper, DistanceBetweenMepUserConfig userConfig)
        {
            List<MepCurveElWrapper> sortedMepCurveElWrappers = GetSortedMepCurves(userConfig.IsRelativeHorisont, mepCurves);
            // The support keeps its position. Every other curve is placed relative to its already
            // placed neighbour, so spacing propagates outward from this index.
            int supportIndex = sortedMepCurveElWrappers.IndexOf(supportCurveElWrapper);
            using (TransactionGroup tg = new TransactionGroup(Document, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 2)))
            {
                tg.Start();

                // Example: sorted A, B, S, C, D with S at index 2. The forward pass moves C and D
                // by the C vector, then D again by the D vector. The backward pass moves B and A
                // by the B vector, then A alone.
                int forwardFrom = supportIndex + 1;
                for (int i = forwardFrom; i < sortedMepCurveElWrappers.Count; i++)
                {
                    MepCurveElWrapper support = sortedMepCurveElWrappers[i - 1];
                    MepCurveElWrapper alignment = sortedMepCurveElWrappers[i];
                    XYZ vector = GetVectorForMove(support, alignment, userConfig, true);
                    if (vector == null)
                    {
                        return false;
                    }

                    using (Transaction t = new Transaction(Document, "Move element"))
                    {
                        t.Start();
                        // Moving the aligned curve together with everything after it keeps the
                        // not-yet-processed curves at their old relative offsets. The next step
                        // then measures from the curve just placed.
                        for (int j = i; j < sortedMepCurveElWrappers.Count; j++)
                        {
                            sortedMepCurveElWrappers[j].Element.Location.Move(vector);
                        }

                        t.Commit();
                        if (t.GetStatus() == TransactionStatus.RolledBack)
                        {
                            return false;
                        }
                    }
                }

                // backward
                for (int i = supportIndex; i > 0; i--)
                {
                    MepCurveElWrapper support = sortedMepCurveElWrappers[i];
                    MepCurveElWrapper alignment = sortedMepCurveElWrappers[i - 1];
                    XYZ vector = GetVectorForMove(support, alignment, userConfig, false);
                    if (vector == null)
                    {
                        return false;
                    }

                    using (Transaction t = new Transaction(Document, "Move element"))
                    {
                        t.Start();
                        for (int j = i - 1; j >= 0; j--)
                        {
                            sortedMepCurveElWrappers[j].Element.Location.Move(vector);
                        }

                        t.Commit();
                        if (t.GetStatus() == TransactionStatus.RolledBack)
                        {
                            return false;
                        }
                    }
                }

                tg.Assimilate();
            }

            return true;
        }

        /// <summary>
        /// Compares every pair with AreCurvesSomeSlope and returns true for an empty or single-item
        /// list.
        /// </summary>
        public static bool CheckSameSlope(List<MepCurveElWrapper> mepCurveElWrappers)
        {
            foreach (MepCurveElWrapper curve1 in mepCurveElWrappers)
            {
                foreach (MepCurveElWrapper curve2 in mepCurveElWrappers)
                {
                    if (curve1 == curve2)
                    {
                        continue;
                    }

                    if (!AreCurvesSomeSlope(curve1, curve2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Works in feet, converting the configured millimetres. The distance is measured along the
        /// normal of a plane through the support curve's first connector. The normal axis is the
        /// same one CalculateDistanceInsideCurve and VectorForMove choose from the OnEdge flag and
        /// the mode. For example, when a curve is not on edge, horizontal mode uses BasisX.
        /// </summary>
        private XYZ GetVectorForMove(
            MepCurveElWrapper supportCurve,
            MepCurveElWrapper alignmentCurve,
            DistanceBetweenMepUserConfig userConfig,
            bool isForward)
        {
            double distanceFt = userConfig.Distance.MmToFt();
            bool isRelativeHorizont = userConfig.IsRelativeHorisont;
            Plane planeFromSupportCurve = supportCurve.OnEdge
                ? CreatePlaneFromCurve(supportCurve, !isRelativeHorizont)
                : CreatePlaneFromCurve(supportCurve, isRelativeHorizont);
            XYZ normal = planeFromSupportCurve.Normal;
            XYZ pointOnAlignmentCurve = alignmentCurve.ConnectorFirst.Origin;
            double distanceFromPlaneToAlignmentCurve = normal.DotProduct(pointOnAlignmentCurve - planeFromSupportCurve.Origin);
            // When the aligned curve lies in the support plane, the projection vector below would
            // have zero length and could not be normalized. Instead, the full target distance is
            // applied along the aligned curve's own axis, and isForward decides the side.
            if (Math.Abs(distanceFromPlaneToAlignmentCurve) < 1e-9)
            {
                if (userConfig.IsWithEdges)
                {
                    distanceFt += GetThickness(supportCurve, alignmentCurve, userConfig);
                }

                return VectorForMove(distanceFt, alignmentCurve, isForward, isRelativeHorizont);
            }

            // Вычисляем координаты проекции точки
            XYZ projectionPoint = pointOnAlignmentCurve - (distanceFromPlaneToAlignmentCurve * normal);

            // Определяем вектор от проекции до точки
            XYZ vectorFromProjectionToPoint = pointOnAlignmentCurve - projectionPoint;
            // This length is the absolute axis-to-axis distance along the normal. The sign of the
            // move comes from the direction of the vector, not from this value.
            double currentDistanceFt = vectorFromProjectionToPoint.GetLength();
            if (userConfig.IsWithEdges)
            {
                currentDistanceFt -= GetThickness(supportCurve, alignmentCurve, userConfig);
            }

            // Example: a target of 0.5 ft and a current gap of 0.8 ft give -0.3 ft, so the curve
            // moves 0.3 ft back toward the support plane.
            double translationFt = distanceFt - currentDistanceFt;
            XYZ vectorForTranslation = vectorFromProjectionToPoint.Normalize().Multiply(translationFt);
            if (isRelativeHorizont)
            {
                return vectorForTranslation;
            }

            // In vertical mode the curve is only lifted or lowered along Z. A Z shift of d/cos(θ),
            // where θ is the angle between Z and the normal, changes the distance along the normal
            // by d. For example, θ = 60° turns a 0.3 ft correction into a 0.6 ft Z move.
            double multiplyForTranslateFt = vectorForTranslation.GetLength() / Math.Cos(XYZ.BasisZ.AngleTo(vectorFromProjectionToPoint.Normalize()));
            if (translationFt < 0)
            {
                multiplyForTranslateFt *= -1;
            }

            return XYZ.BasisZ.Multiply(multiplyForTranslateFt);
        }

        /// <summary>
        /// Amount added to an axis distance so that the configured distance becomes a gap between
        /// surfaces. It sums the in-solid length for each curve and, if enabled, both insulation
        /// thicknesses.
        /// </summary>
        private double GetThickness(
            MepCurveElWrapper supportCurve,
            MepCurveElWrapper alignmentCurve,
            DistanceBetweenMepUserConfig userConfig)
        {
            double thicknessSum = CalculateDistanceInsideCurve(alignmentCurve, userConfig) + CalculateDistanceInsideCurve(supportCurve, userConfig);
            if (userConfig.IsWhithInsulation)
            {
                thicknessSum += GetTotalInsulationThickness(supportCurve, alignmentCurve);
            }

            return thicknessSum;
        }

        private double CalculateDistanceInsideCurve(MepCurveElWrapper curve, DistanceBetweenMepUserConfig userConfig)
        {
            // Определение направления линии, которую будем смещать
            XYZ directionBasis = curve.OnEdge
                ? userConfig.IsRelativeHorisont ? curve.ConnectorFirst.CoordinateSystem.BasisY : curve.ConnectorFirst.CoordinateSystem.BasisX
                : userConfig.IsRelativeHorisont ? curve.ConnectorFirst.CoordinateSystem.BasisX : curve.ConnectorFirst.CoordinateSystem.BasisY;

            // Определение линии между коннекторами
            XYZ connectionPointFrom = curve.ConnectorFirst.Origin;
            XYZ connectionPointTo =
                connectionPointFrom + (100 * directionBasis); // Умножаем на 100, что бы гарантированно линия была длиннее чем толщина элемента. Т.к. гарантированно однозначно конечную точку определить не получится
            Line connector2PointLine = Line.CreateBound(connectionPointFrom, connectionPointTo);

            Solid solid = GetSolidFromElement(curve.Element);

            Line lineInElement = GeometryUtils.GetInsideLine(solid, connector2PointLine);

            // Возвращаем дистанцию если нашли или 0 если нет
            return lineInElement?.Length ?? 0;
        }

        private double GetTotalInsulationThickness(MepCurveElWrapper supportCurve, MepCurveElWrapper alignmentCurve)
        {
            return GetInsulationThickness(supportCurve) + GetInsulationThickness(alignmentCurve);
        }

        private static XYZ VectorForMove(
            double targetDistanceFromFt,
            MepCurveElWrapper alignmentCurve,
            bool isForward,
            bool isRelativeHorizont)
        {
            // Uses the same axis table as CalculateDistanceInsideCurve. In horizontal mode that is
            // BasisY when the curve is on edge and BasisX otherwise, and the other way round in
            // vertical mode.
            XYZ directionBasis = alignmentCurve.OnEdge
                ? isRelativeHorizont ? alignmentCurve.ConnectorFirst.CoordinateSystem.BasisY : alignmentCurve.ConnectorFirst.CoordinateSystem.BasisX
                : isRelativeHorizont ? alignmentCurve.ConnectorFirst.CoordinateSystem.BasisX : alignmentCurve.ConnectorFirst.CoordinateSystem.BasisY;
            // Connector bases can point either way depending on how a curve was drawn. Fixing the
            // sign here makes "forward" mean the same world side for every curve.
            XYZ direction = GetDirection(directionBasis);
            if (!isForward)
            {
                direction = direction.Negate();
            }

            return direction.Multiply(targetDistanceFromFt);
        }

        private static XYZ GetDirection(XYZ directionBasis)
        {
            // The sign is flipped when X is negative, or when X is exactly zero and Y is negative.
            // A basis with zero X and Y, such as a purely vertical one, is kept as it is.
            return directionBasis.X < 0 || (directionBasis.X == 0 && directionBasis.Y < 0)
                ? directionBasis.Negate()
                : directionBasis;
        }

        /// <summary>
        /// Reads fine-detail geometry, including hidden objects, and returns the first solid with
        /// faces. That solid is found either directly or one level down inside a geometry instance.
        /// Returns null when the element has no such solid.
        /// </summary>
        private static Solid GetSolidFromElement(Element element)
        {
            Options geomOptions = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = true,
                DetailLevel = ViewDetailLevel.Fine,
            };
            var geometryElement = element.get_Geometry(geomOptions);
            foreach (GeometryObject geomObj in geometryElement)
            {
                if (geomObj is Solid solid && solid.Faces.Size > 0)
                {
                    return solid;
                }

                if (geomObj is GeometryInstance geometryInstance)
                {
                    GeometryElement instGeomElement = geometryInstance.GetInstanceGeometry();
                    foreach (GeometryObject instGeomObj in instGeomElement)
                    {
                        if (instGeomObj is Solid solidInstance && solidInstance.Faces.Size > 0)
                        {
                            return solidInstance;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first insulation hosted by this curve and returns 0 when there is none. The
        /// thickness is added directly to the other lengths, which are in feet.
        /// </summary>
        private double GetInsulationThickness(MepCurveElWrapper mepCurveWrapper)
        {
            InsulationLiningBase insulation =
                _insulations.FirstOrDefault(insulation => insulation.HostElementId == mepCurveWrapper.Id);

            if (insulation is not null)
            {
                return insulation.Thickness;
            }

            return 0;
        }

        /// <summary>
        /// Orders curves across the run so that each neighbour pair is adjacent. The horizontal
        /// mode sorts by the signed XY offset of the axis from the origin, then by Z. The
        /// vertical mode sorts by descending Z, rounded to 4 places so near-equal heights tie, then
        /// by the axis intercept.
        /// </summary>
        private static List<MepCurveElWrapper> GetSortedMepCurves(bool isHorisont, List<MepCurveElWrapper> mepCurveElWrappers)
        {
            Dictionary<MepCurveElWrapper, (double, double)> sortedMepCurvesElements = new Dictionary<MepCurveElWrapper, (double, double)>();
            foreach (MepCurveElWrapper mepCurveElWrapper in mepCurveElWrappers)
            {
                Connector connector = mepCurveElWrapper.ConnectorFirst;
                // Horizontal key: the signed XY offset of the axis, then the connector height.
                if (isHorisont)
                {
                    XYZ normalize = connector.CoordinateSystem.BasisZ;
                    // A negative-X (or zero-X, negative-Y) direction switches to ConnectorSecond.
                    // This is the same sign rule GetDirection applies to move vectors.
                    if (normalize.X < 0 || normalize.X == 0 && normalize.Y < 0)
                    {
                        connector = mepCurveElWrapper.ConnectorSecond;
                        normalize = connector.CoordinateSystem.BasisZ;
                    }

                    double intercept = CalculatePerpendicularOffsetInXy(normalize, connector.Origin);
                    sortedMepCurvesElements[mepCurveElWrapper] = (intercept, connector.Origin.Z);
                }

                // if relative vertical
                else
                {
                    XYZ normalize = connector.CoordinateSystem.BasisZ;
                    double intercept = CalculateIntercept(normalize, connector.Origin);
                    // Height is negated so that ascending order means top to bottom. It is rounded
                    // to 4 decimal places in feet so that nearly equal heights tie and fall
                    // through to the intercept.
                    sortedMepCurvesElements[mepCurveElWrapper] = (Math.Round(-connector.Origin.Z, 4), intercept);
                }
            }

            // The dictionary is keyed by wrapper, so a wrapper listed twice yields a single entry.
            List<MepCurveElWrapper> result = sortedMepCurvesElements
                .OrderBy(kvp => kvp.Value.Item1)
                .ThenBy(m => m.Value.Item2)
                .Select(kvp => kvp.Key)
                .ToList();

            return result;
        }

        /// <summary>
        /// Projects the axis onto the XY plane and returns where it crosses a world axis. It
        /// returns the X at Y = 0 when the Y component dominates, otherwise the Y at X = 0, which
        /// avoids dividing by a near-zero component. Example: direction (0,1,0) through (3,5) gives
        /// t = -5 and intercept 3. A vertical direction returns 0.
        /// </summary>
        private static double CalculateIntercept(XYZ direction, XYZ origin)
        {
            double intercept;
            double dirX = direction.X;
            double dirY = direction.Y;
            if (Math.Abs(dirX) < 1e-9 && Math.Abs(dirY) < 1e-9)
            {
                return 0;
            }

            if (Math.Abs(dirY) >= Math.Abs(dirX))
            {
                double t = -origin.Y / dirY;
                intercept = origin.X + (t * dirX);
            }
            else
            {
                double t = -origin.X / dirX;
                intercept = origin.Y + (t * dirY);
            }

            return intercept;
        }

        /// <summary>
        /// Signed XY distance of the point from the parallel line through the world origin, with
        /// the left-hand normal giving the sign. Example: direction (1,0,0) and origin (2,5,z) give
        /// a normal of (0,1,0) and a result of 5. A direction with no XY part returns 0.
        /// </summary>
        private static double CalculatePerpendicularOffsetInXy(XYZ direction, XYZ origin)
        {
            XYZ dirZ0 = new XYZ(direction.X, direction.Y, 0);
            if (dirZ0.GetLength() < 1e-9)
            {
                return 0;
            }

            dirZ0 = dirZ0.Normalize();

            // Нормаль к вектору направления в той же плоскости XY
            XYZ normalZ0 = new XYZ(-dirZ0.Y, dirZ0.X, 0);

            // Вектор от начала координат до точки (только в плоскости XY)
            XYZ vecZ0 = new XYZ(origin.X, origin.Y, 0);

            // Скалярное произведение даёт знак и модуль смещения
            return normalZ0.DotProduct(vecZ0);
        }

        private bool AreCurvesParallelInHorizontPlane(MepCurveElWrapper curve1, MepCurveElWrapper curve2)
        {
            // Two vertical curves have no horizontal direction to compare, so they are accepted as
            // parallel without further checks.
            if (curve1.IsVertical && curve2.IsVertical)
            {
                // all vertical curves is parallel
                return true;
            }

            XYZ horizDir1 = new XYZ(curve1.Direction.X, curve1.Direction.Y, 0).Normalize();
            XYZ horizDir2 = new XYZ(curve2.Direction.X, curve2.Direction.Y, 0).Normalize();

            // The directions are projected onto XY first, so curves with different slopes but the
            // same plan direction still pass. They are compared by GeometryUtils.IsParallelTo with
            // a tolerance of 1e-9.
            return GeometryUtils.IsParallelTo(horizDir1, horizDir2, 1e-9);
        }

        /// <summary>
        /// Compares the connector axis that vertical mode uses as the plane normal (BasisX when on
        /// edge, BasisY otherwise). Parallel axes mean the two curves share the same slope and
        /// rotation.
        /// </summary>
        private static bool AreCurvesSomeSlope(MepCurveElWrapper curve1, MepCurveElWrapper curve2)
        {
            XYZ directionBasis1 = curve1.OnEdge
                ? curve1.ConnectorFirst.CoordinateSystem.BasisX
                : curve1.ConnectorFirst.CoordinateSystem.BasisY;
            XYZ directionBasis2 = curve2.OnEdge
                ? curve2.ConnectorFirst.CoordinateSystem.BasisX
                : curve2.ConnectorFirst.CoordinateSystem.BasisY;
            return GeometryUtils.IsParallelTo(directionBasis1, directionBasis2, 1e-9);
        }

        private static Plane CreatePlaneFromCurve(MepCurveElWrapper curve, bool vertical)
        {
            // Получаем точку на кривой (например, начало)
            XYZ origin = curve.ConnectorFirst.Origin;

            // Направление кривой
            XYZ directionBasis = vertical
                ? curve.ConnectorFirst.CoordinateSystem.BasisX
                : curve.ConnectorFirst.CoordinateSystem.BasisY;
            // The chosen connector basis becomes the plane normal, not a direction within the
            // plane. Distances from this plane are therefore measured along that basis.
            return Plane.CreateByNormalAndOrigin(directionBasis, origin);
        }
    }
}
