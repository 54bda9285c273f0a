namespace mprApartmentViews.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using ModPlusAPI;
using mprApartmentViews.Enums;
using mprApartmentViews.Factories;
using mprApartmentViews.Helpers;
using mprApartmentViews.Models;

/// <summary>
/// Floor plans of apartments: a plan of each apartment's level, named by the mask, with the view template, cropped
/// to the apartment. A one-room apartment is cropped to its room's outline moved out to the outer faces of the walls
/// around it; an apartment of several rooms to the rectangle around its rooms and their walls
/// </summary>
public class ApartmentViewCreationService
{
    /// <summary>
    /// Characters Revit does not take in a view name
    /// </summary>
    private static readonly char[] InvalidViewNameChars = { '\\', ':', '{', '}', '[', ']', '|', ';', '<', '>', '?', '`', '~' };

    private static readonly Regex ParameterToken = new(@"<(?<name>[^<>]+)>");

    /// <summary>
    /// The mask gives a name: not blank and, besides its parameter tokens (the names in angle brackets), of characters
    /// Revit takes in a view name
    /// </summary>
    /// <param name="mask">Mask</param>
    public static bool IsViewNameMaskValid(string mask) =>
        !string.IsNullOrWhiteSpace(mask) && ParameterToken.Replace(mask, string.Empty).IndexOfAny(InvalidViewNameChars) < 0;

    /// <summary>
    /// The name of the apartment's view: each parameter token of the mask replaced with the value of that parameter
    /// of the apartment's first room (the apartment's number for the parameter of apartments)
    /// </summary>
    /// <param name="apartment">Apartment</param>
    /// <param name="mask">Mask</param>
    public static string BuildViewName(Apartment apartment, string mask)
    {
        var room = apartment.Rooms.FirstOrDefault();
        var name = ParameterToken.Replace(
            mask ?? string.Empty,
            m => room == null ? string.Empty : RevitDataFactory.GetViewParameterValue(room, m.Groups["name"].Value));
        return new string(name.Where(c => Array.IndexOf(InvalidViewNameChars, c) < 0).ToArray()).Trim();
    }

    /// <summary>
    /// The name, or the name with a number in brackets where it is taken; the result is taken then
    /// </summary>
    /// <param name="name">Name</param>
    /// <param name="usedNames">Names taken</param>
    public static string ResolveUniqueViewName(string name, ISet<string> usedNames)
    {
        var unique = name;
        for (var i = 2; usedNames.Contains(unique); i++)
            unique = $"{name} ({i})";
        usedNames.Add(unique);
        return unique;
    }

    /// <summary>
    /// Views of the document (not templates) by name, in any case of letters
    /// </summary>
    /// <param name="doc">Document</param>
    public static Dictionary<string, View> GetExistingViews(Document doc)
    {
        var views = new Dictionary<string, View>(StringComparer.OrdinalIgnoreCase);
        foreach (var view in new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate))
            views[view.Name] = view;
        return views;
    }

    /// <summary>
    /// Make (or update, where the apartment has one) the view of each apartment, in one transaction; an apartment
    /// whose view fails gets the error and the next goes on
    /// </summary>
    /// <param name="doc">Document</param>
    /// <param name="apartments">Apartments</param>
    /// <param name="viewTemplateId">View template or invalid id</param>
    /// <param name="viewNameMask">Mask of the names</param>
    public void CreateViews(Document doc, IList<Apartment> apartments, ElementId viewTemplateId, string viewNameMask)
    {
        var viewTypeId = RevitDataFactory.GetFloorPlanViewFamilyTypeId(doc);
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var transaction = new Transaction(doc, Language.GetPluginLocalName(ModPlusConnector.Instance));
        transaction.Start();
        var options = transaction.GetFailureHandlingOptions();
        options.SetFailuresPreprocessor(FailureProcessor.Instance);
        transaction.SetFailureHandlingOptions(options);
        var existingViews = GetExistingViews(doc);

        foreach (var apartment in apartments)
        {
            try
            {
                var name = string.IsNullOrEmpty(apartment.ViewName)
                    ? ResolveUniqueViewName(BuildViewName(apartment, viewNameMask), usedNames)
                    : apartment.ViewName;
                var level = apartment.Rooms.First().Level;
                ViewPlan view;
                if (doc.GetElement(apartment.ViewId ?? ElementId.InvalidElementId) is ViewPlan existing ||
                    (existingViews.TryGetValue(name, out var byName) && (existing = byName as ViewPlan) != null))
                {
                    view = existing;
                    apartment.Presence = ApartmentViewPresence.Updated;
                }
                else
                {
                    view = ViewPlan.Create(doc, viewTypeId, level.Id);
                    view.Name = name;
                    apartment.Presence = ApartmentViewPresence.Created;
                }

                if (viewTemplateId != null && viewTemplateId != ElementId.InvalidElementId)
                    view.ViewTemplateId = viewTemplateId;
                view.CropBoxActive = true;
                view.GetCropRegionShapeManager().SetCropShape(GetCropLoop(apartment.Rooms.ToList(), level.Elevation));
                apartment.ViewName = view.Name;
                apartment.ViewId = view.Id;
                apartment.Error = string.Empty;
                apartment.SetRoomErrorIds(new List<ElementId>());
            }
            catch (Exception exception)
            {
                apartment.Error = exception.Message;
                apartment.SetRoomErrorIds(apartment.Rooms.Select(r => r.Id).ToList());
            }
        }

        transaction.Commit();
    }

    /// <summary>
    /// The crop of the apartment's plan at the level's elevation
    /// </summary>
    /// <param name="rooms">Rooms of the apartment</param>
    /// <param name="elevation">Elevation of the plan</param>
    internal static CurveLoop GetCropLoop(IList<Room> rooms, double elevation)
    {
        if (rooms.Count == 1 && TryGetRoomOutline(rooms[0], elevation, out var outline))
            return outline;

        // the rectangle around the rooms' outlines and their walls
        var segments = rooms.SelectMany(r => r.GetBoundarySegments(GeometryOptions.OptionsByFinish).FirstOrDefault() ?? new List<BoundarySegment>()).ToList();
        var points = segments.SelectMany(s => s.GetCurve().Tessellate()).ToList();
        if (points.Count == 0)
            throw new InvalidOperationException(Language.GetItem("err5"));
        var margin = segments.Select(s => (s.ElementId == null ? null : rooms[0].Document.GetElement(s.ElementId)) as Wall).Where(w => w != null)
            .Select(w => w.Width).DefaultIfEmpty(0).Max();
        var min = new XYZ(points.Min(p => p.X) - margin, points.Min(p => p.Y) - margin, elevation);
        var max = new XYZ(points.Max(p => p.X) + margin, points.Max(p => p.Y) + margin, elevation);
        var corners = new[] { min, new XYZ(max.X, min.Y, elevation), max, new XYZ(min.X, max.Y, elevation) };
        return CurveLoop.Create(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % 4])).ToList());
    }

    /// <summary>
    /// The room's outer boundary (segments of one wall joined) at the elevation, each segment moved out by the width
    /// of its wall, the corners closed again
    /// </summary>
    private static bool TryGetRoomOutline(Room room, double elevation, out CurveLoop outline)
    {
        outline = null;
        var boundary = room.GetBoundarySegments(GeometryOptions.OptionsByFinish).FirstOrDefault();
        if (boundary == null || boundary.Count < 3)
            return false;
        var segments = RevitUtils.GetJoinSegments(boundary.ToList());
        var curves = segments.Select(s => GeometryHelper.FlattenToElevation(s.Curve, elevation)).ToList();
        if (curves.Any(c => c == null))
            return false;

        // a counter-clockwise loop has the outside on the right of its segments, where a positive offset goes
        var orientation = Math.Sign(GeometryHelper.GetDoubledSignedArea(curves.Select(c => c.GetEndPoint(0)).ToList()));
        for (var i = 0; i < curves.Count; i++)
        {
            if (segments[i].BoundaryElement is Wall wall)
                curves[i] = curves[i].CreateOffset(orientation * wall.Width, XYZ.BasisZ);
        }

        for (var i = 0; i < curves.Count; i++)
        {
            var next = (i + 1) % curves.Count;
            if (curves[i].GetEndPoint(1).IsAlmostEqualTo(curves[next].GetEndPoint(0)))
                continue;
            if (!GeometryHelper.TryCloseCorner(curves[i], curves[next], out var first, out var second))
                return false;
            curves[i] = first;
            curves[next] = second;
        }

        try
        {
            outline = CurveLoop.Create(curves);
            return true;
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            return false;
        }
    }
}
