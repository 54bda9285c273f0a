namespace mprMaterialManager.Services
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Models;

    /// <summary>
    /// Штриховки документа для свойств материалов
    /// </summary>
    public class PatternStorage
    {
        /// <summary>
        /// Обертки всех штриховок документа, по имени
        /// </summary>
        /// <param name="doc">Документ</param>
        public IList<FillPatternElementWrapper> GetFillPatternElementWrappers(Document doc)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(FillPatternElement))
                .OfType<FillPatternElement>()
                .Select(e => new FillPatternElementWrapper(e))
                .OrderBy(w => w.Name)
                .ToList();
        }
    }
}
