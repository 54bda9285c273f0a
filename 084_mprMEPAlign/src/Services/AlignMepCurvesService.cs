using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using mprMEPAlign.Models;
using mprMEPAlign.SelectionFilters;
using ModPlusAPI;

namespace mprMEPAlign.Services
{
    internal class AlignMepCurvesService : BaseMepAlignService
    {
        private readonly FittingOrMepCurveSelectionFilter _mepElementSelectionFilter = new FittingOrMepCurveSelectionFilter();

        /// <summary>
        /// Выполнить выравнивание между элементами
        /// </summary>
        public void ExecuteAlignment()
        {
            // Order matters: the first pick is the reference that stays put, the second is the
            // element that moves.
            IMepElement supportElement = PickMepElement(Language.GetItem("t14"));
            IMepElement alignableElement = PickMepElement(Language.GetItem("t15"));

            // The group merges the rotate and move transactions into one undo step, or discards
            // both.
            using (TransactionGroup transactionGroup = new TransactionGroup(Document, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 1)))
            {
                transactionGroup.Start();

                XYZ moveVector;

                // Mixed vertical and horizontal pairs use planar projections, and no rotation is
                // applied to them; the casts assume only MEP curves report IsVertical.
                if (!supportElement.IsVertical && alignableElement.IsVertical)
                {
                    // Если конструкция с которой выравнивают — горизонтальный воздуховод, а выравниваемый элемент — вертикальный
                    moveVector = CalculateMoveVectorForVerticalAlignment(supportElement, (MepCurveElWrapper)alignableElement);
                }
                else if (supportElement.IsVertical && !alignableElement.IsVertical)
                {
                    // Если конструкция с которой выравнивают — вертикальный воздуховод, а выравниваемый элемент горизонтальный
                    moveVector = CalculateMoveVectorForHorizontalAlignment((MepCurveElWrapper)supportElement, alignableElement);
                }
                else
                {
                    // Общий случай
                    var (moveVec, angleValue) = CalculateMoveVectorAndAngleForGeneralAlignment(supportElement, alignableElement);

                    moveVector = moveVec;

                    // An angle near 0 or near pi means the directions are already parallel,
                    // pointing the same way or opposite, so rotating would only flip the element.
                    if (Math.Abs(angleValue) < .0001 || Math.Abs(angleValue - Math.PI) < .0001)
                    {
                        // Поворот не нужен
                    }
                    else
                    {
                        // The axis is the cross product of the two directions, so it is
                        // perpendicular to both; the parallel case is skipped above because it
                        // would give a zero-length axis.
                        var rotateAxis = GetAxisRotation(alignableElement, supportElement);

                        if (!ApplyRotation(alignableElement, rotateAxis, angleValue))
                        {
                            transactionGroup.RollBack();
                            return;
                        }
                    }
                }

                // The move is computed before rotating but applied afterwards; rotation about the
                // element's own midpoint leaves that midpoint fixed, so the vector stays valid.
                if (ApplyTranslation(alignableElement, moveVector))
                {
                    transactionGroup.Assimilate();
                }
                else
                {
                    transactionGroup.RollBack();
                }
            }
        }

        /// <summary>
        /// Выполнить выравнивание по высотным отметкам
        /// </summary>
        public void ExecuteAlignByElevation()
        {
            IMepElement supportElement = PickMepElement(Language.GetItem("t14"));
            IMepElement alignableElement = PickMepElement(Language.GetItem("t15"));

            using (TransactionGroup transactionGroup = new TransactionGroup(Document, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 5)))
            {
                transactionGroup.Start();

                // Elevation alignment is defined only for two non-vertical elements; otherwise
                // nothing is changed and the group is discarded.
                if (supportElement.IsVertical || alignableElement.IsVertical)
                {
                    transactionGroup.RollBack();
                    return;
                }

                var moveVector = CalculateMoveVectorForElevationAlignment(supportElement, alignableElement);

                if (ApplyTranslation(alignableElement, moveVector))
                {
                    transactionGroup.Assimilate();
                }
                else
                {
                    transactionGroup.RollBack();
                }
            }
        }

        public void ExecuteVerticalAlignment(List<MepCurveElWrapper> alignableMepCurves)
        {
            // A single transaction, so all selected curves are set plumb as one undo step; an
            // empty list still commits an empty transaction.
            using (var trans = new Transaction(Document, Language.GetPluginLocalName(ModPlusConnector.Instance.Name, 4)))
            {
                trans.Start();

                foreach (MepCurveElWrapper mepCurve in alignableMepCurves)
                {
                    mepCurve.SetVerticalPosition();
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Keeps only the pre-selected elements that pass the MEP curve filter; other selected
        /// elements are silently dropped and the result may be empty.
        /// </summary>
        public List<MepCurveElWrapper> GetPredSelectedMepCurves()
        {
            List<MepCurveElWrapper> mepCurves = new List<MepCurveElWrapper>();
            ICollection<ElementId> selIds = UiDocument.Selection.GetElementIds();

            foreach (ElementId id in selIds)
            {
                Element element = Document.GetElement(id);
                if (SelectionFilter.AllowElement(element))
                    mepCurves.Add(new MepCurveElWrapper(element));
            }

            return mepCurves;
        }

        public MepCurveElWrapper GetAlignableMepCurve()
        {
            Reference reference = UiDocument.Selection.PickObject(ObjectType.Element, SelectionFilter, Language.GetItem("t2"));
            return new MepCurveElWrapper(Document.GetElement(reference));
        }

        /// <summary>
        /// Определить ось для поворота
        /// </summary>
        /// <param name="rotateElement">Элемент, который нужно выравнять</param>
        /// <param name="supportElement">Элемент, относительно которого нужно выравнять</param>
        /// <returns></returns>
        private Line GetAxisRotation(IMepElement rotateElement, IMepElement supportElement)
        {
            XYZ axisBasePoint = rotateElement.GetMidPoint();
            // Directions that are parallel would give a zero-length axis, and Line.CreateUnbound
            // would then fail.
            XYZ axisDirection = rotateElement.Direction.CrossProduct(supportElement.Direction);
            return Line.CreateUnbound(axisBasePoint, axisDirection);
        }

        /// <summary>
        /// Вычисляет вектор перемещения для выравнивания вертикального элемента (alignableElement) 
        /// относительно горизонтального (supportElement)
        /// </summary>
        /// <param name="supportElement">Горизонтальный воздуховод (опорный элемент)</param>
        /// <param name="alignableElement">Вертикальный воздуховод (перемещаемый элемент)</param>
        /// <returns>Векторное смещение в системных единицах</returns>
        private static XYZ CalculateMoveVectorForVerticalAlignment(IMepElement supportElement, MepCurveElWrapper alignableElement)
        {
            var supportOrigin = supportElement.GetConnector().Origin;
            var supportDirection2D = supportElement.Direction;

            var alignableOrigin = alignableElement.ConnectorFirst.Origin;

            // Проекция на горизонтальную плоскость XY
            supportOrigin = new XYZ(supportOrigin.X, supportOrigin.Y, 0);
            alignableOrigin = new XYZ(alignableOrigin.X, alignableOrigin.Y, 0);
            supportDirection2D = new XYZ(supportDirection2D.X, supportDirection2D.Y, 0).Normalize();

            var vectorToAlignable = alignableOrigin - supportOrigin;

            // Проекция на направление опорного элемента
            var projectionLength = vectorToAlignable.DotProduct(supportDirection2D);

            // Точка на опорной линии
            var targetPoint = supportOrigin + (projectionLength * supportDirection2D);

            return targetPoint - alignableOrigin;
        }

        /// <summary>
        /// Вычисляет вектор перемещения для выравнивания горизонтального элемента (alignableElement) 
        /// относительно вертикального (supportElement)
        /// </summary>
        /// <param name="supportElement">Вертикальный воздуховод (опорный элемент)</param>
        /// <param name="alignableElement">Горизонтальный воздуховод (перемещаемый элемент)</param>
        /// <returns>Векторное смещение в системных единицах</returns>
        private static XYZ CalculateMoveVectorForHorizontalAlignment(
            MepCurveElWrapper supportElement,
            IMepElement alignableElement)
        {
            var alignableConnector = alignableElement.GetConnector();
            // BasisZ of the connector runs along the horizontal element's axis; removing the
            // component along it keeps only sideways movement, so the element slides along its own
            // length.
            var verticalAxis = alignableConnector.CoordinateSystem.BasisZ;
            var supportOrigin = supportElement.ConnectorFirst.Origin;
            var alignableOrigin = alignableConnector.Origin;

            // Векторное смещение до вертикальной линии
            var horizontalDisplacement = supportOrigin - alignableOrigin;

            // Только горизонтальная составляющая
            horizontalDisplacement = new XYZ(horizontalDisplacement.X, horizontalDisplacement.Y, 0);

            // Проекция на вертикальную ось для выравнивания
            var projectionLength = horizontalDisplacement.DotProduct(verticalAxis);

            // Компенсация горизонтального смещения
            return horizontalDisplacement - (projectionLength * verticalAxis);
        }

        /// <summary>
        /// Вычисляет вектор перемещения и угол для общего случая выравнивания элементов
        /// </summary>
        /// <param name="supportElement">Опорный элемент</param>
        /// <param name="alignableElement">Перемещаемый элемент</param>
        /// <returns>Кортеж с вектором перемещения и углом поворота</returns>
        private static (XYZ moveVector, double angle) CalculateMoveVectorAndAngleForGeneralAlignment(
            IMepElement supportElement,
            IMepElement alignableElement)
        {
            // AngleTo returns a value in 0..pi with no sign, so which way the rotation turns is
            // decided by the direction of the cross-product axis.
            var angle = alignableElement.Direction.AngleTo(supportElement.Direction);
            var alignableMidPoint = alignableElement.GetMidPoint();
            var supportDirection = supportElement.Direction;

            // Векторное смещение к начальной точке опорного элемента
            var displacementToOrigin = alignableMidPoint - supportElement.GetConnector().Origin;

            // Проекция на вектор направления опорного элемента
            var projectionLength = displacementToOrigin.DotProduct(supportDirection);

            // Точка на опорной линии
            var targetPoint = supportElement.GetConnector().Origin + (projectionLength * supportDirection);

            return (targetPoint - alignableMidPoint, angle);
        }

        /// <summary>
        /// Вычисляет вектор перемещения для выравнивания элементов по высотным отметкам
        /// </summary>
        /// <param name="supportElement">Горизонтальный элемент, к которому выравнивают</param>
        /// <param name="alignableElement">Горизонтальный элемент, который выравнивают по высоте</param>
        /// <returns>Вектор перемещения, выравнивающий alignableElement по высоте к supportElement</returns>
        private static XYZ CalculateMoveVectorForElevationAlignment(IMepElement supportElement, IMepElement alignableElement)
        {
            var supportDirection = supportElement.Direction;
            var alignableDirection = alignableElement.Direction;

            // Проверка на параллельность
            if (supportDirection.CrossProduct(alignableDirection).GetLength() < .0001)
            {
                // Элементы параллельны - просто сдвигаем по высоте
                return new XYZ(0, 0, supportElement.GetConnector().Origin.Z - alignableElement.GetConnector().Origin.Z);
            }

            // Элементы не параллельны - ищем точку пересечения
            var a1 = supportDirection.X;
            var b1 = supportDirection.Y;
            var a2 = alignableDirection.X;
            var b2 = alignableDirection.Y;

            // This is the 2D cross product of the plan directions; it is near zero when they are
            // parallel in plan, even if the 3D check above failed because of a Z component.
            var determinant = (a1 * b2) - (b1 * a2);
            if (Math.Abs(determinant) < .0001)
                return XYZ.Zero;

            var p1 = supportElement.GetConnector().Origin;
            var p2 = alignableElement.GetConnector().Origin;

            var deltaX = p2.X - p1.X;
            var deltaY = p2.Y - p1.Y;

            // Solves p1 + t1*d1 = p2 + t2*d2 in plan by Cramer's rule, then compares the heights
            // of both lines at the crossing point; with level elements this reduces to the
            // difference in Z.
            var t1 = ((deltaX * b2) - (deltaY * a2)) / determinant;
            var t2 = ((deltaX * b1) - (deltaY * a1)) / determinant;

            var intersectionZ1 = p1.Z + (t1 * supportDirection.Z);
            var intersectionZ2 = p2.Z + (t2 * alignableDirection.Z);

            return new XYZ(0, 0, intersectionZ1 - intersectionZ2);
        }

        /// <summary>
        /// Применить смещение к указанному элементу
        /// </summary>
        /// <param name="element">Элемент, который необходимо переместить</param>
        /// <param name="moveVector">Вектор перемещения элемента</param>
        /// <returns></returns>
        private bool ApplyTranslation(IMepElement element, XYZ moveVector)
        {
            using (Transaction trans = new Transaction(Document, "Move"))
            {
                trans.Start();
                element.Element.Location.Move(moveVector);
                trans.Commit();
                // Checked after Commit, since a commit can end in a rollback if Revit fails it.
                return trans.GetStatus() != TransactionStatus.RolledBack;
            }
        }

        /// <summary>
        /// Применить вращение к указанному элементу
        /// </summary>
        /// <param name="element">Элемент, который необходимо вращать</param>
        /// <param name="rotationAxis">Ось вращения</param>
        /// <param name="angle">Угол поворота</param>
        /// <returns></returns>
        private bool ApplyRotation(IMepElement element, Line rotationAxis, double angle)
        {
            using (Transaction trans = new Transaction(Document, "Rotate"))
            {
                trans.Start();

                // Rounding to two decimals gives a tolerance of roughly 0.005 rad around pi, wider
                // than the 0.0001 check done by the caller.
                if (Math.Abs(Math.Round(angle, 2) - Math.Round(Math.PI, 2)) > .001)
                {
                    // Rotating by angle minus pi makes the element antiparallel to the support,
                    // which lies on the same line as parallel; for an angle of pi/2 the turn is
                    // -pi/2.
                    element.Element.Location.Rotate(rotationAxis, angle - Math.PI);
                }

                trans.Commit();
                return trans.GetStatus() != TransactionStatus.RolledBack;
            }
        }

        private IMepElement PickMepElement(string promptMessage)
        {
            Reference reference = UiDocument.Selection.PickObject(ObjectType.Element, _mepElementSelectionFilter, promptMessage);
            XYZ pickedPoint = reference.GlobalPoint;
            Element element = UiDocument.Document.GetElement(reference);
            return GetMepElement(element, pickedPoint);
        }

        private IMepElement GetMepElement(Element element, XYZ pickedPoint)
        {
            if (element is MEPCurve mepCurve)
                return new MepCurveElWrapper(mepCurve);

            if (element is FamilyInstance fi)
                return new MepFamilyWrapper(fi, pickedPoint);

            // Throwing this for any other kind of element ends the command the same way as when
            // the user cancels the pick.
            throw new OperationCanceledException();
        }
    }
}
