/*
 * Writes one specification row as an Item XML element whose attributes carry the row's fields.
 */
namespace mpProductInt.Specification
{
    using System.Xml.Linq;

    /// <summary>
    /// Строки спецификации в XML
    /// </summary>
    public static class ConvertingSpecificationToFromXml
    {
        /// <summary>
        /// Элемент Item строки спецификации; пустые значения не записываются
        /// </summary>
        public static XElement ConvertToXml(SpecificationItem specificationItem)
        {
            var element = new XElement("Item");
            // Attribute names come from nameof, so renaming a SpecificationItem property changes
            // the XML produced. A null value leaves its attribute out, because SetAttributeValue
            // removes the attribute when given null.
            element.SetAttributeValue(nameof(SpecificationItem.Position), specificationItem.Position);
            element.SetAttributeValue(nameof(SpecificationItem.Designation), specificationItem.Designation);
            element.SetAttributeValue(nameof(SpecificationItem.Name), specificationItem.Name);
            element.SetAttributeValue(nameof(SpecificationItem.Count), specificationItem.Count);
            element.SetAttributeValue(nameof(SpecificationItem.Mass), specificationItem.Mass);
            element.SetAttributeValue(nameof(SpecificationItem.Note), specificationItem.Note);
            return element;
        }
    }
}
