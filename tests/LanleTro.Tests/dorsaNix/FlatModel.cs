namespace LanleTro.Tests.dorsaNix
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;
    using Autodesk.Revit.UI;
    using global::dorsaNix;
    using global::dorsaNix.DefinedData;
    using global::dorsaNix.Enums;
    using global::dorsaNix.Models;
    using global::dorsaNix.Services;
    using global::dorsaNix.Utils;

    /// <summary>
    /// A storey of a small model for the add-in: rooms bounded by walls, on a level with an active plan view, in a
    /// document with the add-in's shared parameters (made by its own service) and its configuration set.
    /// </summary>
    internal sealed class FlatModel
    {
        public const double MmInFt = 304.8;

        /// <summary>
        /// The add-in keeps the first UIApplication it is given (RevitInterop), so its tests share one.
        /// </summary>
        private static readonly UIApplication UiApplication = new UIApplication(new Application());

        public FlatModel()
        {
            Doc = new Document(UiApplication.Application) { Title = "Flats" };
            Level = Doc.AddElement(new Level { Name = "L1", Elevation = 0 });
            WallType = Doc.AddElement(new WallType { Name = "Wall 200", Width = 200 / MmInFt });
            // the model opens on its plan: no view is activated (the add-in's handler of view activation closes its
            // window, which is WPF)
            Doc.ActiveView = ViewPlan.Create(Doc, ElementId.InvalidElementId, Level.Id);
            UiApplication.SetActiveDocument(Doc);
            RenbeRia.ModPlus.UiApplication = UiApplication;
            RevitInterop.Init(UiApplication);

            // the parameters as the parameters part creates the missing ones
            ParametersCreateService.CreateParameters(DefinedParameters.Parameters);

            App.Configuration = new Configuration { Name = "Test" };
            App.Configuration.Settings.FlatIdentityValue = "Квартира";
            App.Configuration.Initialization();
        }

        public Document Doc { get; }

        public Level Level { get; }

        public WallType WallType { get; }

        public UIApplication UiApp => UiApplication;

        /// <summary>
        /// A rectangular room (sizes in metres from its corner) bounded by walls of its own, with a flat id and the
        /// functional purpose of a flat, added as a new room or as a copy of a room.
        /// </summary>
        public Room AddRoom(string name, double xM, double yM, double widthM, double depthM, int flatId, bool asCopy = false)
        {
            var corners = new[]
            {
                new XYZ(xM, yM, 0), new XYZ(xM + widthM, yM, 0), new XYZ(xM + widthM, yM + depthM, 0), new XYZ(xM, yM + depthM, 0),
            }.Select(p => p * 1000 / MmInFt).ToList();
            var curves = corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList();
            var center = (corners[0] + corners[2]) / 2;
            var t = new Transaction(Doc, "room");
            t.Start();
            var walls = curves.Select(c => Wall.Create(Doc, c, WallType.Id, Level.Id, 3000 / MmInFt, 0, false, false)).ToList();
            var room = Doc.AddElement(new Room { Name = name, LevelId = Level.Id, Location = new LocationPoint(center), LimitOffset = 3000 / MmInFt });
            room.SetBoundary(new[] { curves.Select((c, i) => (c, walls[i].Id)) });

            // a new room gets its flat data afterwards; a copy of a room comes with it
            if (!asCopy)
            {
                t.Commit();
                t.Start();
            }

            room.SetParameterValueOf(ParameterKeyName.FlatId, flatId);
            room.SetParameterValueOf(ParameterKeyName.FunctionalPurpose, "Квартира");
            t.Commit();

            return room;
        }

        public static double ValueOf(Element room, ParameterKeyName keyName) => room.GetParameterDoubleValue(keyName);

        public static double AreaOf(Element room, ParameterKeyName keyName) =>
            System.Math.Round(room.GetParameterDoubleValue(keyName) * MmInFt * MmInFt / 1e6, 4);

        /// <summary>
        /// The add-in writes room types as their localized names and reads them back by the localized keyword
        /// lists: a language with those items is current until disposed.
        /// </summary>
        public static System.IDisposable UseLanguage()
        {
            System.IO.File.WriteAllText(
                System.IO.Path.Combine(ModPlusAPI.Constants.LanguagesDirectory, "dn-TEST.xml"),
                "<ModPlus><dorsaNix><rt1>Не определен</rt1><rt2>Жилое</rt2><rt3>Нежилое</rt3><rt4>Неотапливаемое</rt4>" +
                "<rtm1>жилое</rtm1><rtm2>нежилое</rtm2><rtm3>неотапливаемое</rtm3></dorsaNix></ModPlus>");
            ModPlusAPI.Language.SetCurrentLanguage("dn-TEST");
            return new Restore();
        }

        public static RoomMatrix Matrix(params (string Name, RoomType Type, double Factor)[] entries)
        {
            var matrix = new RoomMatrix { Name = "Matrix" };
            foreach (var (name, type, factor) in entries)
                matrix.Entries.Add(new RoomMatrixEntry { Name = name, RoomType = type, AreaFactor = factor, NumberingPriority = matrix.Entries.Count + 1 });
            return matrix;
        }
    }

    internal sealed class Restore : System.IDisposable
    {
        public void Dispose() => ModPlusAPI.Language.SetCurrentLanguage(ModPlusAPI.Language.DefaultLanguageName);
    }

    internal static class RoomParameterExtensions
    {
        public static void SetParameterValueOf(this Element room, ParameterKeyName keyName, object value)
        {
            var parameter = room.GetParameterByKeyName(keyName);
            if (value is string s)
                parameter.Set(s);
            else
                parameter.Set(System.Convert.ToDouble(value));
        }
    }
}
