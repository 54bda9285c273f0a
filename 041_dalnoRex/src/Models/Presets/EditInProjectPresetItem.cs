/*
 * Project-edit preset item adding nothing to BaseEditPresetItem; the empty constructor serves XML
 * deserialization.
 */
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.Presets
{
    public class EditInProjectPresetItem : BaseEditPresetItem
    {
        public EditInProjectPresetItem()
        {
        }

        public EditInProjectPresetItem(EditBaseParameter parameter)
            : base(parameter)
        {
        }
    }
}
