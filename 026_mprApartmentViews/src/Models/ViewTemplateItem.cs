using System.Xml.Serialization;
using Autodesk.Revit.DB;

namespace mprApartmentViews.Models
{
    /// <summary>
    /// View template item
    /// </summary>
    public class ViewTemplateItem
    {
        /// <summary>
        /// Identifier
        /// </summary>
        public ElementId Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indicates that the template is valid
        /// </summary>
        [XmlIgnore]
        public bool IsValid { get; set; }
    }
}
