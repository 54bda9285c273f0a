namespace mprInteriorPlanDimensions.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI;
    using RenbeRia.Utils;
    using Wrappers;

    /// <summary>
    /// Контур грани элемента
    /// </summary>
    public class FaceLoop
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FaceLoop"/> class.
        /// </summary>
        /// <param name="planarFace">Обертка базовой грани</param>
        public FaceLoop(BaseFaceWrapper planarFace) => Faces = new List<BaseFaceWrapper>(1) { planarFace };

        /// <summary>
        /// Gets грани, входящие в контур
        /// </summary>
        public List<BaseFaceWrapper> Faces { get; }

        /// <summary>
        /// Gets a value indicating whether контур состоит только из цилиндрических граней
        /// </summary>
        public bool IsCylindrical => Faces.Any() && Faces.All(f => f is CylindricalFaceWrapper);

        /// <summary>
        /// Возвращает нормаль грани, ближайшую к направлению вверх вида
        /// </summary>
        /// <param name="viewUpDirection">UP направление вида</param>
        /// <returns>Напрвление или null</returns>
        public XYZ GetUpDirection(XYZ viewUpDirection)
        {
            // Keeps faces that are perpendicular to their first two neighbours (or to the only one),
            // with a tolerance of 0.0001 on the dot product. Every face needs at least one neighbour for this check.
            var wallFaces = Faces.Where(f =>
                    Math.Abs(f.Normal.DotProduct(f.Neighbours[0].Normal)) <= 0.0001 &&
                    (f.Neighbours.Count < 2 || Math.Abs(f.Normal.DotProduct(f.Neighbours[1].Normal)) <= 0.0001))
                .ToList();
            // If no perpendicular pair is found, all faces are used. Ascending order followed by
            // Last gives the normal with the largest dot product, which is the one closest to the
            // view's up direction.
            if (wallFaces.Count == 0)
                return Faces.Select(f => f.Normal).OrderBy(n => n.DotProduct(viewUpDirection)).Last();

            return wallFaces.Select(f => f.Normal).OrderBy(n => n.DotProduct(viewUpDirection)).Last();
        }

        /// <summary>
        /// Returns the face normal closest to the right direction of view
        /// </summary>
        /// <param name="viewRightDirection">Right direction of view</param>
        public XYZ GetRightDirection(XYZ viewRightDirection)
        {
            // This is the same selection as for the up direction, measured against the view's
            // right direction.
            var wallFaces = Faces.Where(f =>
                    Math.Abs(f.Normal.DotProduct(f.Neighbours[0].Normal)) <= 0.0001 &&
                    (f.Neighbours.Count < 2 || Math.Abs(f.Normal.DotProduct(f.Neighbours[1].Normal)) <= 0.0001))
                .ToList();
            if (wallFaces.Count == 0)
                return Faces.Select(f => f.Normal).OrderBy(n => n.DotProduct(viewRightDirection)).Last();

            return wallFaces.Select(f => f.Normal).OrderBy(n => n.DotProduct(viewRightDirection)).Last();
        }

        /// <summary>
        /// Inner loop check
        /// </summary>
        /// <param name="parentElementSolid">Тело родительского элемента</param>
        /// <returns>true - для внутреннего цикла</returns>
        public bool IsOpeningLoop(Solid parentElementSolid)
        {
            // если для каждой грани в контуре линию по нормали можно провести через родителя, то считаем что это контур отверстия,
            // т.к. у внешнего контура будут выступающие грани
            foreach (var face in Faces)
            {
                // Takes the middle of the face's UV bounding box and evaluates it to a 3D point.
                // On a face that is not rectangular, this point can fall outside the face.
                var bbuv = face.Face.GetBoundingBox();
                var uv = (bbuv.Min + bbuv.Max) / 2;
                var midPointOfBbuv = face.Face.Evaluate(uv);
                // A ray of length 1000 internal units along the face normal. A face counts as
                // inner only if this ray passes through the parent solid.
                Line line = Line.CreateBound(midPointOfBbuv, midPointOfBbuv + (face.Normal * 1000));
                if (parentElementSolid.GetInsideLine(line) == null)
                {
                    // Если для грани не получается найти отрезок внутри родительского элемента, то она - внешняя
                    // Любая внешняя грань в контуре решает вопрос - контур внешний
                    return false;
                }
            }

            // Если до этого не нашлось ни одной грани, указывающей на внешнюю часть контура - контур внутренний
            return true;
        }

        /// <summary>
        /// Попытка добавить новую грань в список
        /// </summary>
        /// <param name="newFace">Обертка анализируемой грани</param>
        /// <returns>True - грань подошла</returns>
        public bool TryAdd(BaseFaceWrapper newFace)
        {
            // edges id из новой грани
            var newFaceEdgesId = newFace.Edges.Select(e => e.Id).ToHashSet();

            // грани нового цикла, подходящие по соседству
            bool isFaceAdded = false;
            // A new face can touch several faces of the loop. The neighbour link is recorded with
            // each of them, in both directions.
            foreach (var curFace in Faces)
            {
                if (newFaceEdgesId.Overlaps(curFace.Edges.Select(e => e.Id)))
                {
                    newFace.Neighbours.Add(curFace);
                    curFace.Neighbours.Add(newFace);
                    if (!isFaceAdded)
                    {
                        isFaceAdded = true;
                    }
                }
            }

            // The face is added once, even if it shares edges with many faces. A face that touches
            // none of them is left for some other loop.
            if (isFaceAdded) Faces.Add(newFace);

            return isFaceAdded;
        }
    }
}
