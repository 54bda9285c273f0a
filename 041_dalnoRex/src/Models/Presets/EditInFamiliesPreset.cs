/*
 * Preset holding saved items for editing parameters in families.
 */
using System.Collections.Generic;
using dalnoRex.Models.ParameterModels;

namespace dalnoRex.Models.Presets
{
    public class EditInFamiliesPreset : BasePreset
    {
        public List<EditInFamiliesPresetItem> Items { get; set; }
    }
}
