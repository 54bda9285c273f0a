/*
 * A named configuration read from a file, kept with its XML content; only the XML can be replaced
 * after construction.
 */
namespace mprCopyParameterValues.Models;

using System.Xml.Linq;

public class LoadableConfiguration
{
    public LoadableConfiguration(string name, string file, XElement xElement)
    {
        Name = name;
        File = file;
        XElement = xElement;
    }

    public string Name { get; }

    public string File { get; }

    public XElement XElement { get; set; }
}
