/*
 * Contract for an element's Outline enlarged by extraSize, optionally through a link.
 */
namespace lanvaZo.Services.Geometry;

using Autodesk.Revit.DB;
using lanvaZo.Wrappers;

public interface IBoundingBoxService
{
    Outline GetOutLine(Wrapper element, double extraSize, RevitLinkInstance? revitLinkInstance = null);
}
