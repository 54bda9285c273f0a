/*
 * Family-edit preset item adding nothing to BaseEditPresetItem; the empty constructor serves XML
 * deserialization.
 */
using dalnoRex.Models.ParameterModels.Edit;

namespace dalnoRex.Models.Presets
{
    public class EditInFamiliesPresetItem : BaseEditPresetItem
    {
        public EditInFamiliesPresetItem()
        {
        }

        public EditInFamiliesPresetItem(EditBaseParameter parameter)
            : base(parameter)
        {
        }
    }
}
