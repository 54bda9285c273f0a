/*
 * Contract for objects that serialize to and restore from an XML element.
 */
namespace mprCopyParameterValues.Abstractions;

using System.Xml.Linq;

public interface IXmlSaveable
{
    XElement GetAsXElement();

    void SetFromXElement(XElement xElement);
}
