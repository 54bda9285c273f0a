/*
 * Breaks an existing dimension into consecutive two-reference dimensions laid on the given line.
 * The constructor stores the base dimension and line, then runs Define, which walks the base
 * references in order, swaps any grid reference for one built from the grid element, and creates
 * one new dimension per neighbouring pair.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprInteriorPlanDimensions.Models
{
    /// <summary>
    /// Разделенный на части размер
    /// </summary>
    public class SplittedDimension
    {
        private Document _doc;
        private readonly Line _line;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SplittedDimension"/> .
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <param name="line">линия, на которой расположен размер (<see cref="BaseDimension"/>)</param>
        public SplittedDimension(Dimension dimension, Line line)
        {
            BaseDimension = dimension;
            _line = line;
            Define();
        }

        /// <summary>
        /// Разделяемый размер
        /// </summary>
        public Dimension BaseDimension { get; }

        /// <summary>
        /// Разделенные размеры
        /// </summary>
        public List<Dimension> SplittedDimensions { get; private set; }

        private void Define()
        {
            // A null base dimension leaves SplittedDimensions null rather than empty.
            if (BaseDimension == null)
                return;
            _doc = BaseDimension.Document;
            var splittedDimensions = new List<Dimension>();
            var n = 0;
            Reference previousReference = null;
            foreach (Reference reference in BaseDimension.References)
            {
                var actualReference = FixGridReference(reference);
                // The first reference only seeds the pair; references A, B, C yield dimensions A–B
                // and B–C.
                if (n == 0)
                {
                    // первая иттерация - запоминаем первую ссылку 
                    previousReference = actualReference;
                }
                else
                {
                    var references = new ReferenceArray();
                    references.Append(previousReference);
                    references.Append(actualReference);

                    // Pieces go into the active view; a null result is skipped, so fewer pieces
                    // than pairs can come back.
                    var dim = _doc.Create.NewDimension(_doc.ActiveView, _line, references);
                    if (dim != null)
                    {
                        splittedDimensions.Add(dim);
                    }

                    // Advances even when creation returned null, so the next piece still starts
                    // here.
                    previousReference = actualReference;
                }

                n++;
            }

            SplittedDimensions = splittedDimensions;
        }

        private Reference FixGridReference(Reference reference)
        {
            // Grid references are replaced by a new Reference made from the grid element itself.
            if (_doc.GetElement(reference.ElementId) is Grid grid)
            {
                // Если это оcь, то переопределить ссылку
                return new Reference(grid);
            }

            return reference;
        }
    }
}
