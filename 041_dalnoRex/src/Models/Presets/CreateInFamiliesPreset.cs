/*
 * Preset holding saved items for creating parameters in families.
 */
using System.Collections.Generic;
using dalnoRex.Models.ParameterModels;

namespace dalnoRex.Models.Presets
{
    public class CreateInFamiliesPreset : BasePreset
    {
        public List<CreateInFamiliesPresetItem> Items { get; set; }
    }
}
