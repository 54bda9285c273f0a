/*
 * Preset holding saved items for editing parameters in a project.
 */
using System.Collections.Generic;
using dalnoRex.Models.ParameterModels;

namespace dalnoRex.Models.Presets
{
    public class EditInProjectPreset : BasePreset
    {
        public List<EditInProjectPresetItem> Items { get; set; }
    }
}
