/*
 * Identifies a Revit parameter by name plus either its shared GUID or its BuiltInParameter, and
 * joins the three into Key for matching.
 */
namespace ralriTro.Models;

using System;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;

public class ViewParameter : ICloneable<ViewParameter>
{
    public ViewParameter()
    {

    }

    public ViewParameter(Parameter parameter)
    {
        Name = parameter.Definition.Name;
        // Shared parameters keep BuiltInParameter at its default; the others keep Guid.Empty and
        // take BuiltInParameter from the InternalDefinition cast.
        if (parameter.IsShared)
            Guid = parameter.GUID;
        else
            BuiltInParameter = ((InternalDefinition)parameter.Definition).BuiltInParameter;
    }

    /// <summary>
    /// Имя параметра
    /// </summary>
    public string Name { get; set; }

    public Guid Guid { get; set; } = Guid.Empty;

    public BuiltInParameter BuiltInParameter { get; set; }

    /// <summary>
    /// Ключ параметра в списке параметров видов
    /// </summary>
    public string Key => $"{Name}-{Guid}-{BuiltInParameter}";

    /// <summary>
    /// Существует в активном документе
    /// </summary>
    [XmlIgnore]
    public bool Exists { get; set; }

    /// <summary>
    /// Глубокое копирование
    /// </summary>
    public ViewParameter Clone()
    {
        // Exists is not copied, so a clone reports false until it is set.
        return new ViewParameter
        {
            Name = Name,
            Guid = Guid,
            BuiltInParameter = BuiltInParameter
        };
    }
}
