// Stand-in of the Revit API for running the add-ins here: annotation and sketch elements (text notes, dimensions,
// tags, detail and model curves, filled regions, groups, assemblies, levels, grids, reference planes, openings,
// images).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class TextElement : Element
    {
        private string _text = string.Empty;

        public virtual string Text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public XYZ Coord { get; set; } = XYZ.Zero;

        public double Width { get; set; } = 0.1;

        public double Height => (Text.Split('\n').Length) * ((Symbol?.get_Parameter(BuiltInParameter.TEXT_SIZE)?.AsDouble() ?? 2.5 / 304.8) * 1.7);

        public XYZ BaseDirection { get; set; } = XYZ.BasisX;

        public XYZ UpDirection { get; set; } = XYZ.BasisY;

        public HorizontalTextAlignment HorizontalAlignment { get; set; } = HorizontalTextAlignment.Left;

        public VerticalTextAlignment VerticalAlignment { get; set; } = VerticalTextAlignment.Top;

        public TextElementType Symbol => Document?.GetElement(GetTypeId()) as TextElementType;

        public double GetMinimumAllowedWidth() => 0.001;

        public double GetMaximumAllowedWidth() => 10;

        /// <summary>
        /// Builds a new plain-text object on each call, so bold, italic and other formatting set
        /// through an earlier FormattedText is lost; Revit returns the formatting stored on the
        /// note.
        /// </summary>
        public FormattedText GetFormattedText() => new FormattedText(Text);

        /// <summary>
        /// Only the plain text is kept and every format range is dropped, while Revit stores the
        /// formatting on the note.
        /// </summary>
        public void SetFormattedText(FormattedText formattedText) => Text = formattedText.GetPlainText();
    }

    public class TextNote : TextElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_TextNotes;

        public TextNoteType TextNoteType => Document?.GetElement(GetTypeId()) as TextNoteType;

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId) =>
            Create(document, viewId, position, text, new TextNoteOptions(typeId));

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options) =>
            Create(document, viewId, position, 0, text, options);

        public static TextNote Create(Document document, ElementId viewId, XYZ position, double width, string text, TextNoteOptions options)
        {
            var note = new TextNote
            {
                OwnerViewId = viewId,
                Coord = position,
                Text = text,
                HorizontalAlignment = options.HorizontalAlignment,
                VerticalAlignment = options.VerticalAlignment,
            };
            // A width of zero or less is ignored here and the default 0.1 kept; Revit checks the
            // width against the allowed range and throws when it is outside it.
            if (width > 0)
                note.Width = width;
            note.BaseDirection = new XYZ(Math.Cos(options.Rotation), Math.Sin(options.Rotation), 0);
            note.UpDirection = new XYZ(-Math.Sin(options.Rotation), Math.Cos(options.Rotation), 0);
            note.ChangeTypeId(options.TypeId);
            return document.AddElement(note);
        }
    }

    public class TextNoteOptions
    {
        public TextNoteOptions()
        {
        }

        public TextNoteOptions(ElementId typeId) => TypeId = typeId;

        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public HorizontalTextAlignment HorizontalAlignment { get; set; } = HorizontalTextAlignment.Left;

        public VerticalTextAlignment VerticalAlignment { get; set; } = VerticalTextAlignment.Top;

        public double Rotation { get; set; }
    }

    public abstract class TextElementType : LineAndTextAttrSymbol
    {
    }

    public abstract class LineAndTextAttrSymbol : ElementType
    {
    }

    public class TextNoteType : TextElementType
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_TextNotes;
    }

    /// <summary>Text with formatting; the stand-in keeps the plain text and the ranges that were formatted.</summary>
    public class FormattedText
    {
        private string _text;
        private readonly List<(TextRange Range, string What)> _formats = new List<(TextRange, string)>();

        public FormattedText() : this(string.Empty)
        {
        }

        public FormattedText(string text) => _text = text ?? string.Empty;

        public string GetPlainText() => _text;

        public string GetPlainText(TextRange range) => _text.Substring(range.Start, Math.Min(range.Length, _text.Length - range.Start));

        public void SetPlainText(string text) => _text = text ?? string.Empty;

        public void SetPlainText(TextRange range, string text) =>
            _text = _text.Substring(0, range.Start) + text + _text.Substring(Math.Min(_text.Length, range.Start + range.Length));

        public TextRange AsTextRange() => new TextRange(0, _text.Length);

        public TextRange Find(string searchString, int startIndex, bool matchCase, bool matchWholeWord)
        {
            // matchWholeWord is ignored here, so "wall" is found inside "walls"; Revit honours the
            // flag.
            var i = _text.IndexOf(searchString, startIndex, matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            return i < 0 ? new TextRange(0, 0) : new TextRange(i, searchString.Length);
        }

        public void SetBoldStatus(bool isBold) => _formats.Add((AsTextRange(), "bold:" + isBold));

        public void SetBoldStatus(TextRange range, bool isBold) => _formats.Add((range, "bold:" + isBold));

        public void SetItalicStatus(TextRange range, bool isItalic) => _formats.Add((range, "italic:" + isItalic));

        public void SetUnderlineStatus(TextRange range, bool isUnderlined) => _formats.Add((range, "underline:" + isUnderlined));

        public void SetSuperscriptStatus(TextRange range, bool isSuperscript) => _formats.Add((range, "superscript:" + isSuperscript));

        public void SetSubscriptStatus(TextRange range, bool isSubscript) => _formats.Add((range, "subscript:" + isSubscript));

        private FormatStatus Status(TextRange range, string what)
        {
            var last = _formats.LastOrDefault(f => f.What.StartsWith(what + ":") && f.Range.Start <= range.Start && f.Range.End >= range.End);
            return last.What == null ? FormatStatus.None : last.What.EndsWith("True") ? FormatStatus.All : FormatStatus.None;
        }
    }

    public enum FormatStatus
    {
        None,
        Mixed,
        All,
    }

    public class TextRange
    {
        public TextRange()
        {
        }

        public TextRange(int start, int length)
        {
            Start = start;
            Length = length;
        }

        public int Start { get; set; }

        public int Length { get; set; }

        public int End => Start + Length;
    }

    public class ModelText : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_ModelText;

        public string Text { get; set; } = string.Empty;

        public double Depth { get; set; }
    }

    public class Dimension : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Dimensions;

        public ReferenceArray References { get; internal set; } = new ReferenceArray();

        public Curve Curve { get; internal set; }

        public XYZ Origin => Curve is Line l && l.IsBound ? l.Evaluate(0.5, true) : Curve is Line u ? u.Origin : XYZ.Zero;

        public XYZ TextPosition { get; set; } = XYZ.Zero;

        /// <summary>The family parameter that labels the dimension (family documents).</summary>
        public FamilyParameter FamilyLabel { get; set; }

        public int NumberOfSegments => Math.Max(0, References.Size - 1) is var n && n > 1 ? n : 0;

        public DimensionSegmentArray Segments => new DimensionSegmentArray(this);

        /// <summary>The measured length: the distance between the first and last referenced points along the line.</summary>
        public double? Value => NumberOfSegments > 1 ? null : Measure(0, References.Size - 1);

        internal double? Measure(int from, int to)
        {
            if (!(Curve is Line line) || References.Size < 2)
                return null;
            var a = ReferencePoint(References.get_Item(from));
            var b = ReferencePoint(References.get_Item(to));
            if (a == null || b == null)
                return null;
            return Math.Abs((b - a).DotProduct(line.Direction));
        }

        private XYZ ReferencePoint(Reference reference)
        {
            if (reference.GlobalPoint != null)
                return reference.GlobalPoint;
            var element = Document.GetElement(reference.ElementId);
            if (element == null)
                return null;
            switch (element.GetGeometryObjectFromReference(reference))
            {
                case PlanarFace f:
                    return f.Origin;
                case Edge e:
                    return e.Evaluate(0.5);
                case Curve c when reference.EndIndex >= 0:
                    return c.GetEndPoint(reference.EndIndex);
                case Curve c:
                    return c.Evaluate(0.5, true);
            }

            if (element.Location is LocationCurve lc)
                return reference.EndIndex >= 0 ? lc.Curve.GetEndPoint(reference.EndIndex) : lc.Curve.Evaluate(0.5, true);
            if (element is ReferencePlane rp)
                return rp.BubbleEnd;
            if (element is DatumPlane dp && dp.Curve != null)
                return dp.Curve.Evaluate(0.5, true);
            return (element.Location as LocationPoint)?.Point;
        }

        public string ValueOverride { get; set; }

        public string Above { get; set; }

        public string Below { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public DimensionType DimensionType => Document.GetElement(GetTypeId()) as DimensionType;
    }

    public class DimensionSegment
    {
        private readonly Dimension _dimension;
        private readonly int _index;

        internal DimensionSegment(Dimension dimension, int index)
        {
            _dimension = dimension;
            _index = index;
        }

        public double? Value => _dimension.Measure(_index, _index + 1);

        public XYZ TextPosition { get; set; }

        public string ValueOverride { get; set; }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public string Above { get; set; }

        public string Below { get; set; }
    }

    public class DimensionSegmentArray : System.Collections.Generic.IEnumerable<DimensionSegment>
    {
        private readonly List<DimensionSegment> _items;

        internal DimensionSegmentArray(Dimension dimension) =>
            _items = Enumerable.Range(0, dimension.NumberOfSegments).Select(i => new DimensionSegment(dimension, i)).ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public DimensionSegment get_Item(int index) => _items[index];

        public System.Collections.Generic.IEnumerator<DimensionSegment> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DimensionType : ElementType
    {
        public string Prefix { get; set; }

        public string Suffix { get; set; }

        public DimensionStyleType StyleType { get; set; } = DimensionStyleType.Linear;
    }

    public class SpotDimension : Dimension
    {
        public SpotDimensionType SpotDimensionType => Document.GetElement(GetTypeId()) as SpotDimensionType;

        public new XYZ Origin { get; internal set; } = XYZ.Zero;
    }

    public class SpotDimensionType : DimensionType
    {
    }

    public class IndependentTag : Element
    {
        internal List<LinkElementId> Tagged = new List<LinkElementId>();

        public XYZ TagHeadPosition { get; set; } = XYZ.Zero;

        public bool HasLeader { get; set; }

        public TagOrientation TagOrientation { get; set; } = TagOrientation.Horizontal;

        public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Free;

        /// <summary>
        /// Always empty in this stub; Revit returns the label text the tag displays.
        /// </summary>
        public string TagText => string.Empty;

        internal Dictionary<LinkElementId, XYZ> LeaderEnds = new Dictionary<LinkElementId, XYZ>();

        /// <summary>
        /// The end is stored whatever the LeaderEndCondition is; Revit allows this only when the
        /// leader end condition is Free and throws otherwise.
        /// </summary>
        public void SetLeaderEnd(Reference referenceTagged, XYZ pnt) => LeaderEnds[new LinkElementId(referenceTagged.ElementId)] = pnt;

        public ISet<ElementId> GetTaggedLocalElementIds() =>
            new HashSet<ElementId>(Tagged.Where(t => t.LinkInstanceId == ElementId.InvalidElementId).Select(t => t.HostElementId));

        public ICollection<Element> GetTaggedLocalElements() =>
            GetTaggedLocalElementIds().Select(Document.GetElement).Where(e => e != null).ToList();

        public static IndependentTag Create(Document document, ElementId typeId, ElementId ownerViewId, Reference referenceToTag, bool addLeader, TagOrientation tagOrientation, XYZ point)
        {
            var tag = new IndependentTag { OwnerViewId = ownerViewId, HasLeader = addLeader, TagOrientation = tagOrientation, TagHeadPosition = point };
            tag.ChangeTypeId(typeId);
            tag.Tagged.Add(new LinkElementId(referenceToTag.ElementId));
            return document.AddElement(tag);
        }

        /// <summary>
        /// tagMode is ignored here and the tag gets an invalid type id; Revit picks a tag type by
        /// the mode and the tagged element's category.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ point) =>
            Create(document, ElementId.InvalidElementId, ownerViewId, referenceToTag, addLeader, tagOrientation, point);
    }

    public enum TagMode
    {
        TM_ADDBY_CATEGORY,
        TM_ADDBY_MULTICATEGORY,
        TM_ADDBY_MATERIAL,
    }

    public class LinkElementId : IEquatable<LinkElementId>
    {
        public LinkElementId(ElementId hostElementId)
        {
            HostElementId = hostElementId;
        }

        public LinkElementId(ElementId linkInstanceId, ElementId linkedElementId)
        {
            LinkInstanceId = linkInstanceId;
            LinkedElementId = linkedElementId;
        }

        public ElementId HostElementId { get; } = ElementId.InvalidElementId;

        public ElementId LinkInstanceId { get; } = ElementId.InvalidElementId;

        public ElementId LinkedElementId { get; } = ElementId.InvalidElementId;

        public bool Equals(LinkElementId other) =>
            other is not null && other.HostElementId == HostElementId && other.LinkInstanceId == LinkInstanceId && other.LinkedElementId == LinkedElementId;

        public override bool Equals(object obj) => Equals(obj as LinkElementId);

        public override int GetHashCode() => HashCode.Combine(HostElementId.Value, LinkInstanceId.Value, LinkedElementId.Value);
    }

    public class MultiReferenceAnnotationType : ElementType
    {
    }

    public class MultiReferenceAnnotationOptions
    {
        private List<ElementId> _elements = new List<ElementId>();
        private List<Reference> _references = new List<Reference>();

        public MultiReferenceAnnotationOptions(MultiReferenceAnnotationType type) => MultiReferenceAnnotationType = type?.Id ?? ElementId.InvalidElementId;

        public ElementId MultiReferenceAnnotationType { get; set; }

        public XYZ DimensionLineOrigin { get; set; } = XYZ.Zero;

        public XYZ DimensionLineDirection { get; set; } = XYZ.BasisX;

        public XYZ DimensionPlaneNormal { get; set; } = XYZ.BasisZ;

        public DimensionStyleType DimensionStyleType { get; set; } = DimensionStyleType.Linear;

        public XYZ TagHeadPosition { get; set; } = XYZ.Zero;

        public void SetElementsToDimension(ICollection<ElementId> elementsToDimension) => _elements = elementsToDimension.ToList();

        public ICollection<ElementId> GetElementsToDimension() => _elements.ToList();

        public void SetAdditionalReferencesToDimension(IList<Reference> references) => _references = references.ToList();

        public IList<Reference> GetAdditionalReferencesToDimension() => _references.ToList();
    }

    public class MultiReferenceAnnotation : Element
    {
        public ElementId DimensionId { get; internal set; } = ElementId.InvalidElementId;

        public ElementId TagId { get; internal set; } = ElementId.InvalidElementId;

        /// <summary>
        /// Only counts elements and references, with no check of the view or of whether the
        /// geometry can be dimensioned linearly, which Revit does check.
        /// </summary>
        public static bool AreReferencesValidForLinearDimension(Document document, ElementId viewId, MultiReferenceAnnotationOptions options) =>
            options.GetElementsToDimension().Count + options.GetAdditionalReferencesToDimension().Count >= 2;

        /// <summary>
        /// Only the dimension is made and TagId stays invalid; Revit also places the tags that the
        /// annotation type asks for.
        /// </summary>
        public static MultiReferenceAnnotation Create(Document document, ElementId viewId, MultiReferenceAnnotationOptions options)
        {
            var view = document.GetElement(viewId) as View;
            var references = new ReferenceArray();
            foreach (var id in options.GetElementsToDimension())
                references.Append(new Reference(document.GetElement(id)));
            foreach (var r in options.GetAdditionalReferencesToDimension())
                references.Append(r);
            var line = Line.CreateUnbound(options.DimensionLineOrigin, options.DimensionLineDirection);
            var dimension = document.Create.NewDimension(view, line, references);
            var annotation = new MultiReferenceAnnotation { OwnerViewId = viewId, DimensionId = dimension.Id };
            annotation.ChangeTypeId(options.MultiReferenceAnnotationType);
            return document.AddElement(annotation);
        }
    }

    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve
        {
            get => (Location as LocationCurve)?.Curve;
            set => Location = new LocationCurve(value) { Owner = this };
        }

        public SketchPlane SketchPlane { get; set; }

        public GraphicsStyle LineStyle
        {
            get => Document.GetElement(LineStyleId) as GraphicsStyle;
            set => LineStyleId = value?.Id ?? ElementId.InvalidElementId;
        }

        internal ElementId LineStyleId { get; set; } = ElementId.InvalidElementId;

        public ICollection<ElementId> GetLineStyleIds() =>
            Document.AllElements().OfType<GraphicsStyle>().Where(s => s.GraphicsStyleCategory?.Parent?.BuiltInCategory == BuiltInCategory.OST_Lines)
                .Select(s => s.Id).ToList();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Lines;
    }

    public class DetailCurve : CurveElement
    {
    }

    public class DetailLine : DetailCurve
    {
    }

    public class DetailArc : DetailCurve
    {
    }

    public class ModelCurve : CurveElement
    {
    }

    public class ModelLine : ModelCurve
    {
    }

    public class ModelArc : ModelCurve
    {
    }

    public class FilledRegionType : ElementType
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DetailComponents;

        public ElementId ForegroundPatternId { get; set; } = ElementId.InvalidElementId;

        public Color ForegroundPatternColor { get; set; } = new Color(0, 0, 0);
    }

    public class FilledRegion : Element
    {
        internal List<CurveLoop> Boundaries = new List<CurveLoop>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_DetailComponents;

        public IList<CurveLoop> GetBoundaries() => Boundaries.Select(CurveLoop.CreateViaCopy).ToList();

        /// <summary>
        /// The loops are copied with no check; Revit throws when the boundaries are not closed, not
        /// planar or intersect.
        /// </summary>
        public static FilledRegion Create(Document document, ElementId typeId, ElementId viewId, IList<CurveLoop> boundaries)
        {
            var region = new FilledRegion { OwnerViewId = viewId, Boundaries = boundaries.Select(CurveLoop.CreateViaCopy).ToList() };
            region.ChangeTypeId(typeId);
            return document.AddElement(region);
        }
    }

    public class Group : Element
    {
        internal List<ElementId> Members = new List<ElementId>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_IOSModelGroups;

        public GroupType GroupType => Document.GetElement(GetTypeId()) as GroupType;

        public IList<ElementId> GetMemberIds() => Members.ToList();

        public ICollection<ElementId> UngroupMembers()
        {
            foreach (var e in Members.Select(Document.GetElement).Where(e => e != null))
                e.GroupId = ElementId.InvalidElementId;
            var members = Members.ToList();
            Document.Delete(Id);
            return members;
        }

        internal override void OnAdded()
        {
            foreach (var e in Members.Select(Document.GetElement).Where(e => e != null))
                e.GroupId = Id;
        }
    }

    public class GroupType : ElementType
    {
        public GroupSet Groups => new GroupSet(Document.AllElements().OfType<Group>().Where(g => g.GetTypeId() == Id));
    }

    public class GroupSet : System.Collections.Generic.IEnumerable<Group>
    {
        private readonly List<Group> _items;

        internal GroupSet(IEnumerable<Group> items) => _items = items.ToList();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public System.Collections.Generic.IEnumerator<Group> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AssemblyInstance : Element
    {
        internal List<ElementId> Members = new List<ElementId>();

        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Assemblies;

        public string AssemblyTypeName
        {
            get => Document.GetElement(GetTypeId())?.Name ?? Name;
            set
            {
                if (Document.GetElement(GetTypeId()) is AssemblyType type)
                    type.Name = value;
                else
                    Name = value;
            }
        }

        public ElementId NamingCategoryId { get; set; } = ElementId.InvalidElementId;

        public ICollection<ElementId> GetMemberIds() => Members.ToList();

        public static bool IsValidNamingCategory(Document document, ElementId namingCategory, ICollection<ElementId> assemblyMemberIds) =>
            assemblyMemberIds.Select(document.GetElement).Any(e => e?.Category?.Id == namingCategory);

        /// <summary>
        /// The naming category is stored without calling IsValidNamingCategory, and an empty or
        /// unknown member list is accepted; Revit throws in those cases.
        /// </summary>
        public static AssemblyInstance Create(Document document, ICollection<ElementId> assemblyMemberIds, ElementId namingCategoryId)
        {
            var type = document.AddElement(new AssemblyType { Name = "Assembly " + (document.AllElements().OfType<AssemblyType>().Count() + 1) });
            var assembly = new AssemblyInstance { Members = assemblyMemberIds.ToList(), NamingCategoryId = namingCategoryId };
            assembly.ChangeTypeId(type.Id);
            document.AddElement(assembly);
            foreach (var e in assemblyMemberIds.Select(document.GetElement).Where(e => e != null))
                e.AssemblyInstanceId = assembly.Id;
            return assembly;
        }
    }

    public class AssemblyType : ElementType
    {
    }

    public class SketchPlane : Element
    {
        public Plane GetPlane() => Plane;

        internal Plane Plane { get; set; }

        public static SketchPlane Create(Document document, Plane plane) => document.AddElement(new SketchPlane { Plane = plane, Name = "Sketch plane" });

        /// <summary>
        /// An id that is not a level gives a plane at elevation 0 here; Revit throws for it.
        /// </summary>
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            var level = document.GetElement(levelId) as Level;
            return Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level?.Elevation ?? 0)));
        }

        /// <summary>
        /// The face is ignored and a horizontal plane through the origin is always made; Revit uses
        /// the plane of the referenced face.
        /// </summary>
        public static SketchPlane Create(Document document, Reference planarFaceReference) =>
            Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
    }

    public class Sketch : Element
    {
        internal List<CurveArray> Loops = new List<CurveArray>();

        public CurveArrArray Profile
        {
            get
            {
                var result = new CurveArrArray();
                foreach (var loop in Loops)
                    result.Append(loop);
                return result;
            }
        }

        public SketchPlane SketchPlane { get; set; }

        public ElementId OwnerId { get; internal set; } = ElementId.InvalidElementId;

        public IList<ElementId> GetAllElements() =>
            Document.AllElements().OfType<CurveElement>().Where(c => c.OwnerViewId == ElementId.InvalidElementId && c.SketchPlane == SketchPlane)
                .Select(c => c.Id).ToList();
    }

    /// <summary>Edits a sketch: a transaction that the sketch's owner is rebuilt after.</summary>
    public class SketchEditScope : IDisposable
    {
        private readonly Transaction _transaction;

        public SketchEditScope(Document document, string transactionName) => _transaction = new Transaction(document, transactionName);

        public bool IsActive => _transaction.GetStatus() == TransactionStatus.Started;

        /// <summary>
        /// sketchId is ignored and only a transaction is started; Revit puts that sketch into edit
        /// mode.
        /// </summary>
        public void Start(ElementId sketchId) => _transaction.Start();

        public void Commit(IFailuresPreprocessor failuresPreprocessor)
        {
            var options = _transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(failuresPreprocessor);
            _transaction.Commit(options);
        }

        public void Cancel() => _transaction.RollBack();

        public void Dispose() => _transaction.Dispose();
    }

    public abstract class DatumPlane : Element
    {
        public Curve Curve { get; set; }

        public string GetName() => Name;
    }

    public class Level : DatumPlane
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Levels;

        public double Elevation { get; set; }

        public double ProjectElevation => Elevation;

        public static Level Create(Document document, double elevation) =>
            document.AddElement(new Level { Elevation = elevation, Name = "Level " + (document.AllElements().OfType<Level>().Count() + 1) });
    }

    public class Grid : DatumPlane
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Grids;

        public static Grid Create(Document document, Line line) =>
            document.AddElement(new Grid { Curve = line, Name = (document.AllElements().OfType<Grid>().Count() + 1).ToString() });

        public static Grid Create(Document document, Arc arc) =>
            document.AddElement(new Grid { Curve = arc, Name = (document.AllElements().OfType<Grid>().Count() + 1).ToString() });
    }

    public class ReferencePlane : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_CLines;

        public XYZ BubbleEnd { get; set; } = XYZ.Zero;

        public XYZ FreeEnd { get; set; } = XYZ.BasisX;

        public XYZ Direction => (FreeEnd - BubbleEnd).Normalize();

        public XYZ Normal { get; set; } = XYZ.BasisY;

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Normal, BubbleEnd);

        public Reference GetReference() => new Reference(this);
    }

    public class Opening : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_SWallRectOpening;

        public ElementId HostId { get; set; } = ElementId.InvalidElementId;

        public Element Host => Document?.GetElement(HostId);

        public bool IsRectBoundary { get; set; }

        /// <summary>The two corners of a rectangular opening.</summary>
        public IList<XYZ> BoundaryRect { get; set; } = new List<XYZ>();

        public CurveArray BoundaryCurves { get; set; } = new CurveArray();
    }

    public class ImageTypeOptions
    {
        public ImageTypeOptions(string path, bool useRelativePath, ImageTypeSource sourceType)
        {
            Path = path;
            UseRelativePath = useRelativePath;
            SourceType = sourceType;
        }

        public string Path { get; set; }

        public bool UseRelativePath { get; set; }

        public ImageTypeSource SourceType { get; set; }

        public double Resolution { get; set; } = 72;
    }

    public class ImageType : ElementType
    {
        public string Path { get; private set; }

        public ImageTypeSource Source { get; private set; }

        /// <summary>
        /// The file at the path is never read, so a missing or unreadable image still gives a type;
        /// Revit loads the image and throws when it cannot.
        /// </summary>
        public static ImageType Create(Document document, ImageTypeOptions options) =>
            document.AddElement(new ImageType { Name = System.IO.Path.GetFileName(options.Path), Path = options.Path, Source = options.SourceType });
    }

    public class ImagePlacementOptions
    {
        public ImagePlacementOptions()
        {
        }

        public ImagePlacementOptions(XYZ location, BoxPlacement placementPoint)
        {
            Location = location;
            PlacementPoint = placementPoint;
        }

        public XYZ Location { get; set; } = XYZ.Zero;

        public BoxPlacement PlacementPoint { get; set; }
    }

    public class ImageInstance : Element
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_RasterImages;

        public double Width { get; set; } = 1;

        public double Height { get; set; } = 1;

        public bool LockProportions { get; set; } = true;

        public double WidthScale { get; set; } = 1;

        public double HeightScale { get; set; } = 1;

        /// <summary>
        /// The placement point of the options is ignored, and the size stays 1 by 1 instead of
        /// coming from the image as in Revit.
        /// </summary>
        public static ImageInstance Create(Document document, View view, ElementId typeId, ImagePlacementOptions placementOptions)
        {
            var image = new ImageInstance { OwnerViewId = view.Id, Location = new LocationPoint(placementOptions.Location) };
            image.ChangeTypeId(typeId);
            return document.AddElement(image);
        }
    }

    public class SpatialElementTag : Element
    {
        public XYZ TagHeadPosition { get; set; } = XYZ.Zero;

        public bool HasLeader { get; set; }

        public bool IsTaggingLink { get; set; }
    }

    public class AreaTag : SpatialElementTag
    {
        public ElementId AreaId { get; set; } = ElementId.InvalidElementId;

        public Area Area => Document.GetElement(AreaId) as Area;
    }

    public class Area : SpatialElement
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_Areas;

        public AreaScheme AreaScheme => Document.GetElement(AreaSchemeId) as AreaScheme;

        public ElementId AreaSchemeId { get; set; } = ElementId.InvalidElementId;
    }

    public class AreaScheme : Element
    {
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }

        public GraphicsStyleType GraphicsStyleType { get; set; } = GraphicsStyleType.Projection;
    }
}
