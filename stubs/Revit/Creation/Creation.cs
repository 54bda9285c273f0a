// Stand-in of the Revit API for running the add-ins here: the factories of a document (doc.Create,
// doc.FamilyCreate) and of the application (app.Create); each New... method adds the element to the document.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal ItemFactoryBase(DB.Document document) => Document = document;

        internal DB.Document Document { get; }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            // Any curve that is not an arc becomes a detail line here. Revit makes the element
            // that fits the curve, such as a detail ellipse or nurb spline.
            var curve = geometryCurve is Arc ? (DetailCurve)new DetailArc() : new DetailLine();
            curve.OwnerViewId = view.Id;
            curve.GeometryCurve = geometryCurve;
            return Document.AddElement(curve);
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            // Likewise, a curve that is not an arc becomes a model line. Revit also makes model
            // ellipses and splines.
            var curve = geometryCurve is Arc ? (ModelCurve)new ModelArc() : new ModelLine();
            curve.SketchPlane = sketchPlane;
            curve.GeometryCurve = geometryCurve;
            return Document.AddElement(curve);
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references) => NewDimension(view, line, references, null);

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
        {
            if (references == null || references.Size < 2)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A dimension needs two references or more.");
            var dimension = new Dimension { OwnerViewId = view.Id, Curve = line, References = references };
            if (dimensionType != null)
                dimension.ChangeTypeId(dimensionType.Id);
            return Document.AddElement(dimension);
        }

        public SpotDimension NewSpotElevation(View view, Reference reference, XYZ origin, XYZ bend, XYZ end, XYZ refPt, bool hasLeader)
        {
            // The bend point, reference point and leader flag are ignored, and the end point
            // becomes the text position. Revit uses them to lay out the leader.
            var spot = new SpotDimension { OwnerViewId = view.Id, Origin = origin, TextPosition = end };
            spot.References.Append(reference);
            return Document.AddElement(spot);
        }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View view) =>
            Document.AddElement(new ReferencePlane
            {
                BubbleEnd = bubbleEnd,
                FreeEnd = freeEnd,
                Normal = (freeEnd - bubbleEnd).CrossProduct(cutVec).Normalize(),
                OwnerViewId = ElementId.InvalidElementId,
            });
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document)
        {
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            Place(symbol, new LocationPoint(location), null, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(symbol, new LocationPoint(location), level, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType) =>
            Place(symbol, new LocationPoint(location), null, host, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) =>
            Place(symbol, new LocationPoint(location), level, host, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, XYZ referenceDirection, Element host, StructuralType structuralType)
        {
            var angle = Math.Atan2(referenceDirection.Y, referenceDirection.X);
            return Place(symbol, new LocationPoint(location, angle), null, host, structuralType);
        }

        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Place(symbol, new LocationCurve(curve), level, null, structuralType);

        /// <summary>An annotation or detail instance owned by the view.</summary>
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            var instance = Place(symbol, new LocationPoint(origin), null, null, StructuralType.NonStructural);
            instance.OwnerViewId = specView.Id;
            return instance;
        }

        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View specView)
        {
            var instance = Place(symbol, new LocationCurve(line), null, null, StructuralType.NonStructural);
            instance.OwnerViewId = specView.Id;
            return instance;
        }

        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            var host = Document.GetElement(reference);
            var instance = Place(symbol, new LocationPoint(location, Math.Atan2(referenceDirection.Y, referenceDirection.X)), null, host, StructuralType.NonStructural);
            instance.HostFace = reference;
            return instance;
        }

        private FamilyInstance Place(FamilySymbol symbol, Location location, Level level, Element host, StructuralType structuralType)
        {
            if (symbol == null)
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("symbol");
            if (!symbol.IsActive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            var instance = new FamilyInstance
            {
                Location = location,
                StructuralType = structuralType,
                HostId = host?.Id ?? ElementId.InvalidElementId,
                LevelId = level?.Id ?? host?.LevelId ?? ElementId.InvalidElementId,
            };
            if (location is LocationCurve lc)
                lc.Owner = instance;
            instance.ChangeTypeId(symbol.Id);
            return Document.AddElement(instance);
        }

        public Room NewRoom(Level level, UV point)
        {
            var room = new Room { LevelId = level.Id, Location = new LocationPoint(new XYZ(point.U, point.V, level.Elevation)) };
            room.Number = (Document.AllElements().OfType<Room>().Count() + 1).ToString();
            return Document.AddElement(room);
        }

        public Room NewRoom(Phase phase)
        {
            var room = new Room { CreatedPhaseId = phase?.Id ?? ElementId.InvalidElementId };
            room.Number = (Document.AllElements().OfType<Room>().Count() + 1).ToString();
            return Document.AddElement(room);
        }

        public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
        {
            var loop = CurveLoop.Create(profile.Items.ToList());
            return Floor.Create(Document, new List<CurveLoop> { loop }, floorType.Id, level.Id, structural, null, 0);
        }

        public Opening NewOpening(Element hostElement, CurveArray profile, bool bPerpendicularFace)
        {
            // The perpendicular-face flag is ignored. In Revit it decides whether the cut runs
            // perpendicular to the host's face.
            var opening = new Opening { HostId = hostElement.Id, BoundaryCurves = profile };
            return Document.AddElement(opening);
        }

        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd)
        {
            var opening = new Opening { HostId = wall.Id, IsRectBoundary = true, BoundaryRect = new List<XYZ> { pntStart, pntEnd } };
            return Document.AddElement(opening);
        }

        /// <summary>A flex duct between the connectors, joined to the first; its end at the second is left free.</summary>
        public FlexDuct NewFlexDuct(Connector connector1, Connector connector2, FlexDuctType ductType)
        {
            var duct = new FlexDuct { Points = new List<XYZ> { connector1.Origin, connector2.Origin } };
            duct.Location = new LocationCurve(Line.CreateBound(connector1.Origin, connector2.Origin)) { Owner = duct };
            duct.ChangeTypeId(ductType.Id);
            Document.AddElement(duct).WithSizes<FlexDuct>();
            duct.ConnectorManager.Items[0].ConnectTo(connector1);
            return duct;
        }

        public FlexDuct NewFlexDuct(IList<XYZ> points, FlexDuctType ductType)
        {
            var duct = new FlexDuct { Points = points.ToList() };
            duct.Location = new LocationCurve(Line.CreateBound(points[0], points[points.Count - 1])) { Owner = duct };
            duct.ChangeTypeId(ductType.Id);
            return Document.AddElement(duct).WithSizes<FlexDuct>();
        }

        /// <summary>
        /// Elbow and transition fittings are both made with an undefined part type here. Fittings
        /// that Revit places for these calls carry the elbow or transition part type.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            Fitting(PartType.Undefined, connector1, connector2);

        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) =>
            Fitting(PartType.Undefined, connector1, connector2);

        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) =>
            Fitting(PartType.Union, connector1, connector2);

        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            Fitting(PartType.Tee, connector1, connector2, connector3);

        public FamilyInstance NewTakeoffFitting(Connector connector, MEPCurve curve)
        {
            var point = connector.Origin;
            var fitting = Fitting(PartType.TapAdjustable, connector);
            var onCurve = curve.ConnectorManager.Add(point, ConnectorType.Curve);
            onCurve.CoordinateSystem = connector.CoordinateSystem;
            onCurve.MEPSystem = curve.MEPSystem;
            fitting.MEPModel.ConnectorManager.Add(point).ConnectTo(onCurve);
            return fitting;
        }

        /// <summary>A fitting at the connectors' meeting point, with a connector joined to each of them. The fitting
        /// type is the one the routing preferences of the first curve's type give, or any symbol of the category.</summary>
        private FamilyInstance Fitting(PartType partType, params Connector[] connectors)
        {
            var at = connectors.Aggregate(XYZ.Zero, (s, c) => s + c.Origin) / connectors.Length;
            // The symbol is the first duct-fitting or pipe-fitting type found, whatever its part
            // type and whatever the routing preferences say. Revit chooses the fitting from the
            // routing preferences of the connected curve's type.
            var symbol = Document.AllElements().OfType<FamilySymbol>().FirstOrDefault(s =>
                s.Category?.BuiltInCategory == BuiltInCategory.OST_DuctFitting || s.Category?.BuiltInCategory == BuiltInCategory.OST_PipeFitting);
            if (symbol == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("No fitting type is loaded.");
            var fitting = new FamilyInstance { Location = new LocationPoint(at) };
            fitting.ChangeTypeId(symbol.Id);
            fitting.MEPModel = new MechanicalFitting { PartType = partType };
            Document.AddElement(fitting);
            fitting.MEPModel.Attach(fitting);
            foreach (var c in connectors)
                Facing(fitting.MEPModel.ConnectorManager.Add(c.Origin), c).ConnectTo(c);
            return fitting;
        }

        /// <summary>The connector of a fitting made to meet the given one: it faces it, with its shape, size and system.</summary>
        private static Connector Facing(Connector connector, Connector other)
        {
            var t = other.CoordinateSystem;
            var facing = Transform.Identity;
            facing.Origin = other.Origin;
            facing.BasisX = t.BasisX;
            facing.BasisY = t.BasisY.Negate();
            facing.BasisZ = t.BasisZ.Negate();
            connector.CoordinateSystem = facing;
            connector.Shape = other.Shape;
            connector.Domain = other.Domain;
            connector.Radius = other.Radius;
            connector.Width = other.Width;
            connector.Height = other.Height;
            connector.MEPSystem = other.MEPSystem;
            return connector;
        }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document)
        {
        }

        public Dimension NewLinearDimension(View view, Line line, ReferenceArray references) => NewDimension(view, line, references);

        public Dimension NewLinearDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType) =>
            NewDimension(view, line, references, dimensionType);
    }

    public class Application
    {
        public Options NewGeometryOptions() => new Options();
    }
}
