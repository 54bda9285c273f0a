/*
 * Wraps a Revit Subelement with its category, the ConnectionWrapper it belongs to, a lazily built
 * parameter collection and geometry computed through GeometryObjectWrapper. Parameter lookups go
 * through GetParameter, which treats TypeID specially and otherwise indexes the collection.
 */
namespace belviRex.Models.Wrappers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Collections;

    internal class SubelementWrapper
    {
        private readonly Lazy<ParameterCollection> _instanceParameters;
        private readonly GeometryObjectWrapper _geometry;

        public SubelementWrapper(Subelement subelement, ConnectionWrapper connection)
        {
            SubElement = subelement;
            // Category data is filled only when the subelement has a category; otherwise
            // HasCategory stays false and CategoryId and CategoryName stay null.
            if (subelement.Category is { } category)
            {
                HasCategory = true;
                CategoryId = category.Id;
                CategoryName = category.Name;
            }

            Connection = connection;
            // The collection is built from GetAllParameters on the first parameter access and
            // reused afterwards.
            _instanceParameters = new Lazy<ParameterCollection>(() =>
                new ParameterCollection(this, subelement.GetAllParameters()));
            // Geometry is fetched for the view that GeometryHelper supplies, and its label
            // combines the connection's id string with the category name.
            _geometry = new GeometryObjectWrapper(
                () => subelement.GetGeometryObject(GeometryHelper.GetViewForGeometryRetrieving()),
                () => $"{connection.IdString} ({CategoryName})");
        }

        public Subelement SubElement { get; }
        
        public bool HasCategory { get; }
        
        public ElementId CategoryId { get; }
        
        public string CategoryName { get; }
        
        public ConnectionWrapper Connection { get; }

        public SolidWrapper Solid => _geometry.Solid;

        public List<Curve> TwoDGeometry => _geometry.TwoDGeometry;

        public double BottomZ => _geometry.BottomZ;

        public double TopZ => _geometry.TopZ;

        public string GetParameterValue(string parameterIdentifier, bool asValueString)
        {
            return GetParameter(parameterIdentifier).ReadValue(asValueString);
        }

        public IParameter GetParameter(string parameterIdentifier)
        {
            // "TypeID", in any letter case, yields a wrapper around the subelement's type id; any
            // other identifier goes to the collection's indexer.
            return parameterIdentifier.Equals("TypeID", StringComparison.InvariantCultureIgnoreCase)
                ? new IdParameterWrapper(SubElement.TypeId)
                : _instanceParameters.Value[parameterIdentifier];
        }

        public bool Is(BuiltInCategory builtInCategory)
        {
            return CategoryId.Value == (long)builtInCategory;
        }

        public bool IsAnyOf(IEnumerable<BuiltInCategory> builtInCategories)
        {
            return builtInCategories.Any(Is);
        }
    }
}
