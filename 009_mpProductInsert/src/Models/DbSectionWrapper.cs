using System.Collections.Generic;
using norbeRa;
using ModPlusAPI;
using mpConcrete;
using mpMaterial;
using mpMetall;
using mpOther;
using mpWood;

namespace mpProductInsert.Models
{
    /// <summary>
    /// Раздел базы данных для привязки
    /// </summary>
    public class DbSectionWrapper
    {
        /// <summary>
        /// The constructor is private, so GetDbSections is the only source of instances and the
        /// five sections below are the full set.
        /// </summary>
        private DbSectionWrapper(IDbSection dbSection, string title)
        {
            DbSection = dbSection;
            Title = title;
        }

        /// <summary>
        /// Раздел базы данных
        /// </summary>
        public IDbSection DbSection { get; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Список разделов
        /// </summary>
        /// <returns>Возвращает список разделов базы данных, которые можно привязать к объекту</returns>
        public static IEnumerable<DbSectionWrapper> GetDbSections()
        {
            // Iterator method: each enumeration creates fresh section objects and re-reads the
            // localized titles, so enumerating twice yields distinct instances. Order here is the
            // order callers receive.
            yield return new DbSectionWrapper(new MetalSection(), Language.GetItem("cb1"));
            yield return new DbSectionWrapper(new ConcreteSection(), Language.GetItem("cb2"));
            yield return new DbSectionWrapper(new WoodSection(), Language.GetItem("cb3"));
            yield return new DbSectionWrapper(new MaterialSection(), Language.GetItem("cb4"));
            yield return new DbSectionWrapper(new OtherSection(), Language.GetItem("cb5"));
        }
    }
}
