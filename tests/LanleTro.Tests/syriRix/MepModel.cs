namespace LanleTro.Tests.Mep
{
    using System;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;

    /// <summary>
    /// A small MEP model in the Revit stand-in, active in the UI: a level, a round duct type and a pipe type, a
    /// supply air system, fitting types; ducts, pipes and family instances with connectors are added by the tests.
    /// Sizes are given in millimetres, points in feet.
    /// </summary>
    internal sealed class MepModel
    {
        public MepModel()
        {
            var app = new Application();
            Doc = new Document(app) { Title = "MEP" };
            UiApp = new UIApplication(app);
            UiDoc = UiApp.SetActiveDocument(Doc);
            RenbeRia.ModPlus.UiApplication = UiApp;

            Level = Doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            DuctType = Doc.AddElement(new DuctType { Name = "Default", FamilyName = "Round Duct", Shape = ConnectorProfileType.Round });
            PipeType = Doc.AddElement(new PipeType { Name = "Default", FamilyName = "Pipe Types", Shape = ConnectorProfileType.Round });
            SystemType = Doc.AddElement(new MEPSystemType { Name = "Supply Air" });
            System = Doc.AddElement(new MechanicalSystem { Name = "Supply Air 1" });
            System.ChangeTypeId(SystemType.Id);
            DuctFitting = Symbol(BuiltInCategory.OST_DuctFitting, "Round Elbow", PartType.Undefined);
            Symbol(BuiltInCategory.OST_PipeFitting, "Pipe Fitting", PartType.Undefined);
        }

        public Document Doc { get; }

        public UIApplication UiApp { get; }

        public UIDocument UiDoc { get; }

        public Level Level { get; }

        public DuctType DuctType { get; }

        public PipeType PipeType { get; }

        public MEPSystemType SystemType { get; }

        public MechanicalSystem System { get; }

        public FamilySymbol DuctFitting { get; }

        /// <summary>A family type of the category whose family has the part type.</summary>
        public FamilySymbol Symbol(BuiltInCategory category, string name, PartType partType)
        {
            var family = Doc.AddElement(new Family { Name = name });
            family.AddParameter((BuiltInParameter)(-1114206), StorageType.Integer, (int)partType);
            var symbol = Doc.AddElement(new FamilySymbol { Name = name, FamilyId = family.Id });
            symbol.Category = Category.GetCategory(Doc, category);
            return symbol;
        }

        public Duct Duct(XYZ start, XYZ end, double diameterMm, bool inSystem = true)
        {
            var duct = Autodesk.Revit.DB.Mechanical.Duct.Create(Doc, SystemType.Id, DuctType.Id, Level.Id, start, end);
            duct.Diameter = diameterMm / 304.8;
            if (inSystem)
                duct.MEPSystemId = System.Id;
            return duct;
        }

        public Pipe Pipe(XYZ start, XYZ end, double diameterMm)
        {
            var pipe = Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, ElementId.InvalidElementId, PipeType.Id, Level.Id, start, end);
            pipe.Diameter = diameterMm / 304.8;
            return pipe;
        }

        /// <summary>A family instance of the symbol with round connectors at the points, each facing along its direction.</summary>
        public FamilyInstance Instance(FamilySymbol symbol, XYZ location, double diameterMm, params (XYZ Origin, XYZ Direction)[] connectors)
        {
            var instance = Doc.AddElement(new FamilyInstance { Location = new LocationPoint(location), MEPModel = new MechanicalFitting() });
            instance.ChangeTypeId(symbol.Id);
            foreach (var (origin, direction) in connectors)
            {
                var connector = instance.MEPModel.ConnectorManager.Add(origin);
                var z = direction.Normalize();
                var t = Transform.Identity;
                t.Origin = origin;
                t.BasisZ = z;
                t.BasisX = Math.Abs(z.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
                t.BasisY = z.CrossProduct(t.BasisX);
                connector.CoordinateSystem = t;
                connector.Radius = diameterMm / 304.8 / 2;
            }

            return instance;
        }

        /// <summary>Runs a command as Revit does and gives its result.</summary>
        public Result Run(IExternalCommand command)
        {
            var message = string.Empty;
            return command.Execute(new ExternalCommandData(UiApp), ref message, new ElementSet());
        }

        public Reference Pick(Element element, XYZ point = null) => new Reference(element) { GlobalPoint = point };

        public static XYZ P(double x, double y, double z = 0) => new XYZ(x, y, z);
    }
}
