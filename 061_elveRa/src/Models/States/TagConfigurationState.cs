/*
 * Holds the tag settings and adds only Clone: the copy keeps Proceed and the offset origin and
 * rebuilds the category list from cloned tag entries, dropping entries of any other kind.
 */
using System.Collections.Generic;
using System.Linq;
using ModPlusAPI.Abstractions;

namespace elveRa.Models.States
{
    public class TagConfigurationState : AnnotationConfigurationState, ICloneable<TagConfigurationState>
    {
        public TagConfigurationState Clone()
        {
            return new TagConfigurationState
            {
                OffsetFrom = OffsetFrom,
                CategoryConfigurationStates = new List<CategoryConfigurationState>(
                    CategoryConfigurationStates.OfType<TagCategoryConfigurationState>().Select(s => s.Clone())),
                Proceed = Proceed
            };
        }
    }
}
