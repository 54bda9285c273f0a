/*
 * Pairs each database section object with a display title that is read from Language by key, and
 * yields a fixed set of five such pairs in metal, concrete, wood, material, other order.
 */
using System.Collections.Generic;
using norbeRa;
using mpConcrete;
using mpMaterial;
using mpMetall;
using mpOther;
using mpWood;
using ModPlusAPI;

namespace mpProductInsert.Models
{
    public class DbSectionWrapper
    {
        /// <summary>
        /// Private constructor, so instances come only from GetDbSections.
        /// </summary>
        private DbSectionWrapper(IDbSection dbSection, string title)
        {
            DbSection = dbSection;
            Title = title;
        }

        public IDbSection DbSection { get; }
        public string Title { get; }

        /// <summary>
        /// Lazy iterator: each enumeration creates new section instances and looks the titles up
        /// again.
        /// </summary>
        public static IEnumerable<DbSectionWrapper> GetDbSections()
        {
            yield return new DbSectionWrapper(new MetalSection(), Language.GetItem("cb1"));
            yield return new DbSectionWrapper(new ConcreteSection(), Language.GetItem("cb2"));
            yield return new DbSectionWrapper(new WoodSection(), Language.GetItem("cb3"));
            yield return new DbSectionWrapper(new MaterialSection(), Language.GetItem("cb4"));
            yield return new DbSectionWrapper(new OtherSection(), Language.GetItem("cb5"));
        }
    }
}
