/*
 * Serializable preset base; XmlInclude lets XmlSerializer read and write all four preset kinds
 * through a BasePreset reference.
 */
using System.Xml.Serialization;

namespace dalnoRex.Models.Presets
{
    [XmlInclude(typeof(CreateInProjectPreset))]
    [XmlInclude(typeof(CreateInFamiliesPreset))]
    [XmlInclude(typeof(EditInProjectPreset))]
    [XmlInclude(typeof(EditInFamiliesPreset))]
    public abstract class BasePreset
    {
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
