/*
 * Holds one span's length in feet, start and end planes, type, and a skip-transverse-reinforcement
 * flag.
 */
using Autodesk.Revit.DB;
using elraBex.Enums;

namespace elraBex.Models;

public class Span
{
    public double LengthFt { get; set; }

    public Plane StartPlane { get; set; }

    public Plane EndPlane { get; set; }

    public SpanType SpanType { get; set; }

    public bool SkipTransverseReinforcement { get; set; }
}
