/*
 * Record key that compares equal when both the Revit document and the property name match.
 */
using Autodesk.Revit.DB;

namespace norroLio.Models.Generic;

public record DocItemNameKey(Document Doc, string PropertyName);
