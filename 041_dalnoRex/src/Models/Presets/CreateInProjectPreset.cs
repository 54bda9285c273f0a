/*
 * Preset holding saved items for creating project parameters.
 */
using System.Collections.Generic;
using dalnoRex.Models.ParameterModels;

namespace dalnoRex.Models.Presets
{
    public class CreateInProjectPreset : BasePreset
    {
        public List<CreateInProjectPresetItem> Items { get; set; }
    }
}
