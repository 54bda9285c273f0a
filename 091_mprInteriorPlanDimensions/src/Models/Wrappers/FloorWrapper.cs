using System;
using System.Collections.Generic;
using System.Linq;

namespace mprInteriorPlanDimensions.Models.Wrappers
{
    /// <summary>
    /// Обертка для перекрытия
    /// </summary>
    public class FloorWrapper : BaseSolidElementWrapper
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="FloorWrapper"/> .
        /// </summary>
        /// <param name="selectedElement">Выбранный элемент</param>
        public FloorWrapper(SelectedElementWrapper selectedElement) : base(selectedElement)
        {
            OuterPlanarFaceLoops = new List<FaceLoop>();
            Openings = new List<FaceLoop>();
            Define();
        }

        /// <summary>
        /// Внешние пласкости
        /// </summary>
        public List<FaceLoop> OuterPlanarFaceLoops { get; }

        /// <summary>
        /// Проемы
        /// </summary>
        public List<FaceLoop> Openings { get; }

        private void Define()
        {
            if (!IsDefined)
                return;
            // Only vertical side faces are kept: the normal's Z is 0 when rounded to 2 decimals,
            // so normals with |Z| < 0.005 count.
            var planarFaces = Faces.Where(f => Math.Round(f.Normal.Z, 2) == 0).ToList();
            var loops = new List<FaceLoop>();

            // Можно было бы использовать face.EdgeLoops.OfType<EdgeArray>().ToList().Count > 1 как признак проема, но
            // если в перекрытий встречаются грани имеющиене замкнутую форму - их лучше удалить вручную,
            // чтобы они не оказались внутри построенных размеров
            while (planarFaces.Count > 0)
            {
                var tempLoop = new FaceLoop(planarFaces[0]);
                planarFaces.RemoveAt(0);
                // Faces are grouped into loops until no face remains. After each successful add,
                // the scan restarts, because the collection has changed and the loop may now be
                // able to take faces it rejected earlier.
                while (true)
                {
                    var result = false;
                    foreach (var planarFaceWrapper in planarFaces)
                    {
                        if (tempLoop.TryAdd(planarFaceWrapper))
                        {
                            result = true;
                            planarFaces.Remove(planarFaceWrapper);
                            break;
                        }
                    }

                    if (!result)
                    {
                        break;
                    }
                }

                loops.Add(tempLoop);
            }

            foreach (var faceLoop in loops)
            {
                // Each loop is classified against the floor's solid as either an opening or the
                // outer outline.
                if (faceLoop.IsOpeningLoop(Solid))
                    Openings.Add(faceLoop);
                else
                    OuterPlanarFaceLoops.Add(faceLoop);
            }
        }
    }
}
