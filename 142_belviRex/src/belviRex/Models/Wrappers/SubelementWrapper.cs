/*
 * Wraps a Revit subelement together with the connection it belongs to. It caches category details,
 * builds its parameter collection only on first use, and hands geometry work to a
 * GeometryObjectWrapper through delegates. Parameter lookups treat the identifier TypeID, in any
 * case, specially and return a wrapper over the type id; every other identifier goes to the lazily
 * built collection.
 */
namespace belviRex.Models.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Collections;
    using ModPlusAPI.IO;

    internal class SubelementWrapper
    {
        private readonly Lazy<ParameterCollection> _instanceParameters;
        private readonly GeometryObjectWrapper _geometry;

        public SubelementWrapper(Subelement subelement, ConnectionWrapper connection)
        {
            SubElement = subelement;
            // Without a category, HasCategory stays false and CategoryId and CategoryName stay
            // null.
            if (subelement.Category is {} c)
            {
                HasCategory = true;
                CategoryId = c.Id;
                CategoryName = c.Name;
            }

            Connection = connection;
            // GetAllParameters runs only when the first identifier other than TypeID is looked up.
            _instanceParameters = new Lazy<ParameterCollection>(
                () => new ParameterCollection(this, subelement.GetAllParameters()));

            // Geometry comes from the subelement in the view supplied by GeometryHelper; the
            // second delegate builds a label from the connection's id string and the category
            // name.
            _geometry = new GeometryObjectWrapper(
                () => subelement.GetGeometryObject(
                    GeometryHelper.GetViewForGeometryRetrieving()),
                () => $"{connection.IdString} ({CategoryName})");
        }

        public Subelement SubElement { get; }

        public bool HasCategory { get; }

        public ElementId? CategoryId { get; }

        public string? CategoryName { get; }

        public ConnectionWrapper Connection { get; }

        public SolidWrapper? Solid => _geometry.Solid;

        public List<Curve>? TwoDGeometry => _geometry.TwoDGeometry;

        public double BottomZ => _geometry.BottomZ;

        public double TopZ => _geometry.TopZ;

        public string GetParameterValue(string parameterIdentifier, bool asValueString)
        {
            var param = GetParameter(parameterIdentifier);
            return param.ReadValue(asValueString);
        }

        public IParameter GetParameter(string parameterIdentifier)
        {
            return parameterIdentifier.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase)
                ? new IdParameterWrapper(SubElement.TypeId)
                : _instanceParameters.Value[parameterIdentifier];
        }

        public bool Is(BuiltInCategory builtInCategory)
        {
            // Callers must check HasCategory first: CategoryId is null for a subelement without a
            // category, and this line would then throw.
            return CategoryId!.IntegerValue == (int)builtInCategory;
        }

        public bool IsAnyOf(IEnumerable<BuiltInCategory> builtInCategories)
        {
            // True when the category matches any entry; an empty list gives false.
            return builtInCategories.Any(Is);
        }
    }
}
