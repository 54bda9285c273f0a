// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): prompt options and results, keywords, selection sets and filters, jigs.
#if NANOCAD
namespace HostMgd.EditorInput
#else
namespace Autodesk.AutoCAD.EditorInput
#endif
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
#if NANOCAD
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.GraphicsInterface;
    using Teigha.Runtime;
#else
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Autodesk.AutoCAD.Runtime;
#endif

    public enum PromptStatus
    {
        None = 5000,
        Modeless = 5027,
        NotSet = 0,
        Error = -5001,
        Keyword = -5005,
        Cancel = -5002,
        Other = -5003,
        OK = 5100,
    }

    [Flags]
    public enum UserInputControls
    {
        Accept = 0,
        GovernedByUCSDetect = 1,
        NullResponseAccepted = 1 << 1,
        NoZeroResponseAccepted = 1 << 2,
        NoNegativeResponseAccepted = 1 << 3,
        Accept3dCoordinates = 1 << 4,
        AcceptMouseUpAsPoint = 1 << 5,
        AnyBlankTerminatesInput = 1 << 6,
        InitialBlankTerminatesInput = 1 << 7,
        AcceptOtherInputString = 1 << 8,
        NoDwgLimitsChecking = 1 << 9,
        NoZDirectionOrtho = 1 << 10,
        UseBasePointElevation = 1 << 11,
    }

    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2,
    }

    public enum SelectionMethod
    {
        NonGraphical = 0,
        PickPoint = 1,
        Window = 2,
        Crossing = 3,
        Fence = 4,
    }

    public class Keyword
    {
        internal Keyword(string globalName, string localName, string displayName)
        {
            GlobalName = globalName;
            LocalName = string.IsNullOrEmpty(localName) ? globalName : localName;
            DisplayName = string.IsNullOrEmpty(displayName) ? LocalName : displayName;
        }

        public string GlobalName { get; set; }

        public string LocalName { get; set; }

        public string DisplayName { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public bool IsReadOnly => false;
    }

    /// <summary>The keywords of a prompt.</summary>
    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> _keywords = new List<Keyword>();

        public int Count => _keywords.Count;

        public Keyword this[int index] => _keywords[index];

        public Keyword Default { get; set; }

        public void Add(string globalName) => Add(globalName, globalName, globalName, true, true);

        public void Add(string globalName, string localName) => Add(globalName, localName, localName, true, true);

        public void Add(string globalName, string localName, string displayName) => Add(globalName, localName, displayName, true, true);

        public void Add(string globalName, string localName, string displayName, bool visible, bool enabled) =>
            _keywords.Add(new Keyword(globalName, localName, displayName) { Visible = visible, Enabled = enabled });

        public void Clear() => _keywords.Clear();

        /// <summary>" [a/b/c]" of the visible keywords (with the default in angle brackets unless told not to).</summary>
        public string GetDisplayString(bool showNoDefault)
        {
            var visible = _keywords.Where(k => k.Visible).ToList();
            if (visible.Count == 0)
                return string.Empty;
            var s = " [" + string.Join("/", visible.Select(k => k.DisplayName)) + "]";
            if (!showNoDefault && Default != null)
                s += " <" + Default.DisplayName + ">";
            return s;
        }

        /// <summary>The keyword an input names: its global or local name, or an unambiguous beginning of one.</summary>
        internal Keyword Match(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return null;
            var t = input.Trim().TrimStart('_');
            var exact = _keywords.FirstOrDefault(k => k.Enabled &&
                (string.Equals(k.GlobalName, t, StringComparison.OrdinalIgnoreCase) || string.Equals(k.LocalName, t, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(k.DisplayName, t, StringComparison.OrdinalIgnoreCase)));
            if (exact != null)
                return exact;
            var prefix = _keywords.Where(k => k.Enabled &&
                (k.GlobalName.StartsWith(t, StringComparison.OrdinalIgnoreCase) || k.LocalName.StartsWith(t, StringComparison.OrdinalIgnoreCase))).ToList();
            return prefix.Count == 1 ? prefix[0] : null;
        }

        public IEnumerator<Keyword> GetEnumerator() => _keywords.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Options of a prompt: its message and keywords.</summary>
    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message ?? string.Empty;
        }

        protected PromptOptions(string messageAndKeywords, string globalKeywords)
        {
            SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }

        public string Message { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public bool AppendKeywordsToMessage { get; set; } = true;

        public bool IsReadOnly => false;

        /// <summary>Message with the keywords in square brackets ("[Yes/No]"), and their global names separated by spaces.</summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Keywords.Clear();
            var text = messageAndKeywords ?? string.Empty;
            var open = text.LastIndexOf('[');
            var close = text.LastIndexOf(']');
            var displays = open >= 0 && close > open ? text.Substring(open + 1, close - open - 1).Split('/') : Array.Empty<string>();
            var globals = (globalKeywords ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < globals.Length; i++)
            {
                var display = i < displays.Length ? displays[i] : globals[i];
                Keywords.Add(globals[i], display, display);
            }

            Message = text;
            AppendKeywordsToMessage = false;
        }

        internal string FullMessage => Message + (AppendKeywordsToMessage ? Keywords.GetDisplayString(false) : string.Empty);
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message)
            : base(message)
        {
        }

        public PromptPointOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public bool AllowNone { get; set; }

        public bool AllowArbitraryInput { get; set; }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }

        public bool UseDashedLine { get; set; }

        public bool LimitsChecked { get; set; }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint)
            : base(message)
        {
            BasePoint = basePoint;
            UseBasePoint = true;
        }
    }

    public class PromptEntityOptions : PromptOptions
    {
        private readonly List<(Type Type, bool Exact)> _allowed = new List<(Type, bool)>();

        public PromptEntityOptions(string message)
            : base(message)
        {
        }

        public PromptEntityOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public bool AllowNone { get; set; }

        public bool AllowObjectOnLockedLayer { get; set; }

        public string RejectMessage { get; private set; } = string.Empty;

        public void SetRejectMessage(string message) => RejectMessage = message ?? string.Empty;

        public void AddAllowedClass(Type type, bool match) => _allowed.Add((type, match));

        public void RemoveAllowedClass(Type type) => _allowed.RemoveAll(a => a.Type == type);

        internal bool Allows(DBObject obj) =>
            _allowed.Count == 0 || _allowed.Any(a => a.Exact ? obj.GetType() == a.Type : a.Type.IsInstanceOfType(obj));
    }

    public class PromptNestedEntityOptions : PromptOptions
    {
        public PromptNestedEntityOptions(string message)
            : base(message)
        {
        }

        public bool AllowNone { get; set; }

        public Point3d NonInteractivePickPoint { get; set; }

        public bool UseNonInteractivePickPoint { get; set; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = string.Empty;

        public string MessageForRemoval { get; set; } = string.Empty;

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public bool SingleOnly { get; set; }

        public bool SinglePickInSpace { get; set; }

        public bool AllowDuplicates { get; set; }

        public bool RejectObjectsOnLockedLayers { get; set; }

        public bool RejectPaperspaceViewport { get; set; }

        public bool AllowSubSelections { get; set; }

        public bool ForceSubSelections { get; set; }

        public event SelectionTextInputEventHandler KeywordInput;

        public void SetKeywords(string keywords, string globalKeywords)
        {
            Keywords.Clear();
            var displays = (keywords ?? string.Empty).Trim('[', ']', ' ').Split('/');
            var globals = (globalKeywords ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < globals.Length; i++)
                Keywords.Add(globals[i], i < displays.Length ? displays[i] : globals[i]);
        }

        internal void RaiseKeywordInput(string input) => KeywordInput?.Invoke(this, new SelectionTextInputEventArgs(input));
    }

    public delegate void SelectionTextInputEventHandler(object sender, SelectionTextInputEventArgs e);

    public class SelectionTextInputEventArgs : EventArgs
    {
        internal SelectionTextInputEventArgs(string input)
        {
            Input = input;
        }

        public string Input { get; }

        public void AddObjects(ObjectId[] ids)
        {
        }
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message)
            : base(message)
        {
        }

        public bool AllowSpaces { get; set; }

        public string DefaultValue { get; set; } = string.Empty;

        public bool UseDefaultValue { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message)
            : base(message)
        {
        }

        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public bool AllowNone { get; set; }

        public bool AllowArbitraryInput { get; set; }
    }

    /// <summary>Options of a numeric prompt.</summary>
    public abstract class PromptNumericalOptions : PromptOptions
    {
        protected PromptNumericalOptions(string message)
            : base(message)
        {
        }

        protected PromptNumericalOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public bool AllowNone { get; set; }

        public bool AllowZero { get; set; } = true;

        public bool AllowNegative { get; set; } = true;

        public bool AllowArbitraryInput { get; set; }

        public bool UseDefaultValue { get; set; }
    }

    public class PromptDoubleOptions : PromptNumericalOptions
    {
        public PromptDoubleOptions(string message)
            : base(message)
        {
        }

        public PromptDoubleOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public double DefaultValue { get; set; }
    }

    public class PromptDistanceOptions : PromptDoubleOptions
    {
        public PromptDistanceOptions(string message)
            : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }

        public bool UseDashedLine { get; set; }

        public bool Only2d { get; set; }
    }

    public class PromptAngleOptions : PromptDoubleOptions
    {
        public PromptAngleOptions(string message)
            : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }

        public bool UseDashedLine { get; set; }
    }

    public class PromptIntegerOptions : PromptNumericalOptions
    {
        public PromptIntegerOptions(string message)
            : base(message)
        {
        }

        public PromptIntegerOptions(string messageAndKeywords, string globalKeywords)
            : base(messageAndKeywords, globalKeywords)
        {
        }

        public int DefaultValue { get; set; }

        public int LowerLimit { get; set; } = int.MinValue;

        public int UpperLimit { get; set; } = int.MaxValue;
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult ?? string.Empty;
        }

        public PromptStatus Status { get; }

        public string StringResult { get; }

        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value)
            : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d pickedPoint)
            : base(status, stringResult)
        {
            ObjectId = id;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }

        public Point3d PickedPoint { get; }
    }

    public class PromptNestedEntityResult : PromptEntityResult
    {
        private readonly ObjectId[] _containers;

        internal PromptNestedEntityResult(PromptStatus status, string stringResult, ObjectId id, Point3d pickedPoint, ObjectId[] containers, Matrix3d transform)
            : base(status, stringResult, id, pickedPoint)
        {
            _containers = containers;
            Transform = transform;
        }

        public Matrix3d Transform { get; }

        /// <summary>The block references that hold the entity, innermost first.</summary>
        public ObjectId[] GetContainers() => (ObjectId[])_containers.Clone();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        public SelectionSet Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value)
            : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value)
            : base(status, stringResult)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id, SelectionMethod method)
        {
            ObjectId = id;
            SelectionMethod = method;
        }

        public ObjectId ObjectId { get; }

        public SelectionMethod SelectionMethod { get; }

        public SelectedSubObject[] GetSubentities() => Array.Empty<SelectedSubObject>();
    }

    public class SelectedSubObject
    {
    }

    /// <summary>Selected objects.</summary>
    public class SelectionSet : IEnumerable<SelectedObject>
    {
        private readonly List<SelectedObject> _items;

        internal SelectionSet(IEnumerable<ObjectId> ids, SelectionMethod method)
        {
            _items = ids.Distinct().Select(i => new SelectedObject(i, method)).ToList();
        }

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new SelectionSet(ids, SelectionMethod.NonGraphical);

        public int Count => _items.Count;

        public SelectedObject this[int index] => _items[index];

        public ObjectId[] GetObjectIds() => _items.Select(i => i.ObjectId).ToArray();

        public IEnumerator<SelectedObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A filter of typed values: 0 the DXF names, 8 the layer, 2 the block name, 7 the text style, 62 the colour index,
    /// 420 the RGB colour, 430 the colour name, -4 the operators (&lt;OR, OR&gt;, &lt;AND, AND&gt;, &lt;NOT, NOT&gt;, &lt;XOR, XOR&gt;).
    /// Names take wildcards (*, ?, #, @, ~ and comma-separated lists).
    /// </summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] _values;

        public SelectionFilter(TypedValue[] value)
        {
            _values = value ?? Array.Empty<TypedValue>();
        }

        public TypedValue[] GetFilter() => (TypedValue[])_values.Clone();

        internal bool Matches(Entity e)
        {
            var i = 0;
            return EvalGroup(e, ref i, "AND", null);
        }

        private bool EvalGroup(Entity e, ref int i, string op, string closing)
        {
            var results = new List<bool>();
            while (i < _values.Length)
            {
                var v = _values[i++];
                if (v.TypeCode == -4)
                {
                    var s = (v.Value as string ?? string.Empty).Trim().ToUpperInvariant();
                    if (s.StartsWith("<"))
                    {
                        var name = s.Substring(1);
                        results.Add(EvalGroup(e, ref i, name, name + ">"));
                        continue;
                    }

                    if (closing != null && s == closing)
                        break;
                    continue;
                }

                results.Add(Test(e, v));
            }

            switch (op)
            {
                case "OR":
                    return results.Any(r => r);
                case "NOT":
                    return !results.All(r => r);
                case "XOR":
                    return results.Count(r => r) == 1;
                default:
                    return results.All(r => r);
            }
        }

        private static bool Test(Entity e, TypedValue v)
        {
            switch (v.TypeCode)
            {
                case 0:
                    return Wild.Match(RXObject.GetClass(e.GetType()).DxfName, v.Value as string);
                case 8:
                    return Wild.Match(e.Layer, v.Value as string);
                case 2:
                    return e is BlockReference br && Wild.Match(br.Name, v.Value as string);
                case 7:
                    var style = e is DBText t ? t.TextStyleName : e is MText m && m.TextStyleId.GetObject(OpenMode.ForRead) is TextStyleTableRecord r ? r.Name : null;
                    return style != null && Wild.Match(style, v.Value as string);
                case 62:
                    return e.ColorIndex == Convert.ToInt32(v.Value);
                case 420:
                    return e.Color.IsByColor && ((e.Color.Red << 16) | (e.Color.Green << 8) | e.Color.Blue) == Convert.ToInt32(v.Value);
                case 430:
                    return string.Equals(e.Color.ColorName, v.Value as string, StringComparison.OrdinalIgnoreCase);
                case 67:
                    var paper = e.OwnerId.Object is BlockTableRecord owner && owner.Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);
                    return Convert.ToInt32(v.Value) == (paper ? 1 : 0);
                case 410:
                    return e.OwnerId.Object is BlockTableRecord space && space.LayoutId.Object is Layout layout && Wild.Match(layout.LayoutName, v.Value as string);
                default:
                    return true;
            }
        }
    }

    /// <summary>Wildcard matching of names.</summary>
    internal static class Wild
    {
        public static bool Match(string value, string patterns)
        {
            if (patterns == null)
                return false;
            value ??= string.Empty;
            foreach (var raw in patterns.Split(','))
            {
                var p = raw.Trim();
                var negate = p.StartsWith("~");
                if (negate)
                    p = p.Substring(1);
                var m = MatchOne(value.ToUpperInvariant(), 0, p.ToUpperInvariant(), 0);
                if (m != negate)
                    return true;
            }

            return false;
        }

        private static bool MatchOne(string s, int si, string p, int pi)
        {
            while (pi < p.Length)
            {
                var c = p[pi];
                if (c == '*')
                {
                    for (var k = si; k <= s.Length; k++)
                    {
                        if (MatchOne(s, k, p, pi + 1))
                            return true;
                    }

                    return false;
                }

                if (si >= s.Length)
                    return false;
                var ok = c == '?' || (c == '#' && char.IsDigit(s[si])) || (c == '@' && char.IsLetter(s[si])) ||
                         (c == '.' && !char.IsLetterOrDigit(s[si])) || c == s[si];
                if (!ok)
                    return false;
                si++;
                pi++;
            }

            return si == s.Length;
        }
    }

    /// <summary>Options of a point asked for in a jig.</summary>
    public class JigPromptOptions
    {
        protected JigPromptOptions()
        {
        }

        protected JigPromptOptions(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; set; } = string.Empty;

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public UserInputControls UserInputControls { get; set; }

        public CursorType Cursor { get; set; }

        public bool AppendKeywordsToMessage { get; set; } = true;

        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            var p = new PromptKeywordOptions(messageAndKeywords, globalKeywords);
            Message = p.Message;
            Keywords.Clear();
            foreach (var k in p.Keywords)
                Keywords.Add(k.GlobalName, k.LocalName, k.DisplayName);
            AppendKeywordsToMessage = false;
        }
    }

    public enum CursorType
    {
        NotSpecified = 0,
        Crosshair = 1,
        RectangularCursor = 2,
        RubberBand = 3,
        NoSpecialCursor = 4,
    }

    public class JigPromptGeometryOptions : JigPromptOptions
    {
        protected JigPromptGeometryOptions()
        {
        }

        protected JigPromptGeometryOptions(string message)
            : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }
    }

    public class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions()
        {
        }

        public JigPromptPointOptions(string message)
            : base(message)
        {
        }

        public JigPromptPointOptions(string messageAndKeywords, string globalKeywords)
        {
            SetMessageAndKeywords(messageAndKeywords, globalKeywords);
        }
    }

    public class JigPromptDistanceOptions : JigPromptGeometryOptions
    {
        public JigPromptDistanceOptions()
        {
        }

        public JigPromptDistanceOptions(string message)
            : base(message)
        {
        }
    }

    public class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        public JigPromptAngleOptions()
        {
        }

        public JigPromptAngleOptions(string message)
            : base(message)
        {
        }
    }

    /// <summary>The inputs a jig asks for while it is dragged: each is answered by the editor's next answer.</summary>
    public class JigPrompts
    {
        private readonly Editor _editor;

        internal JigPrompts(Editor editor)
        {
            _editor = editor;
        }

        internal PromptStatus LastStatus { get; private set; } = PromptStatus.Cancel;

        internal string LastString { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var r = _editor.AskPoint(options.Message, options.Keywords,
                (options.UserInputControls & UserInputControls.NullResponseAccepted) != 0, options.UseBasePoint ? options.BasePoint : (Point3d?)null);
            LastStatus = r.Status;
            LastString = r.StringResult;
            return r;
        }

        public PromptPointResult AcquirePoint(string message) => AcquirePoint(new JigPromptPointOptions(message));

        public PromptDoubleResult AcquireDistance(JigPromptDistanceOptions options)
        {
            var basePoint = options.UseBasePoint ? options.BasePoint : Point3d.Origin;
            var r = AcquirePoint(new JigPromptPointOptions(options.Message) { UserInputControls = options.UserInputControls, BasePoint = basePoint, UseBasePoint = true });
            return new PromptDoubleResult(r.Status, r.StringResult, r.Status == PromptStatus.OK ? basePoint.DistanceTo(r.Value) : 0);
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            var basePoint = options.UseBasePoint ? options.BasePoint : Point3d.Origin;
            var r = AcquirePoint(new JigPromptPointOptions(options.Message) { UserInputControls = options.UserInputControls, BasePoint = basePoint, UseBasePoint = true });
            return new PromptDoubleResult(r.Status, r.StringResult, r.Status == PromptStatus.OK ? (r.Value - basePoint).AngleOnPlane(new Plane()) : 0);
        }
    }

    /// <summary>Something dragged with the cursor: asked for its inputs by Sampler, then updated or drawn.</summary>
    public abstract class Jig
    {
        protected abstract SamplerStatus Sampler(JigPrompts prompts);

        internal SamplerStatus RunSampler(JigPrompts prompts) => Sampler(prompts);

        internal abstract void Show(WorldGeometry geometry);
    }

    /// <summary>A jig that moves an entity: Update applies each sample to it.</summary>
    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; }

        internal Entity JiggedEntity => Entity;

        protected abstract bool Update();

        internal override void Show(WorldGeometry geometry)
        {
            Update();
            geometry.Draw(Entity);
        }

        public Entity GetEntity() => Entity;
    }

    /// <summary>A jig that draws its own preview.</summary>
    public abstract class DrawJig : Jig
    {
        protected abstract bool WorldDraw(WorldDraw draw);

        protected virtual void ViewportDraw(ViewportDraw draw)
        {
        }

        internal override void Show(WorldGeometry geometry) => WorldDraw(new WorldDraw(geometry, new SubEntityTraits()));
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    /// <summary>The cursor's place, as the editor reports it before each point it takes.</summary>
    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }

        public bool Handled { get; set; }

        internal List<string> ToolTips { get; } = new List<string>();

        public void AppendToolTipText(string value) => ToolTips.Add(value);
    }

    public class InputPointContext
    {
        private readonly FullSubentityPath[] _picked;

        internal InputPointContext(Point3d point, Point3d lastPoint, ObjectId[] picked)
        {
            ComputedPoint = point;
            RawPoint = point;
            LastPoint = lastPoint;
            _picked = picked.Select(p => new FullSubentityPath(new[] { p })).ToArray();
        }

        public Point3d ComputedPoint { get; }

        public Point3d RawPoint { get; }

        public Point3d LastPoint { get; }

        public bool PointComputed => true;

        public ViewportDraw DrawContext { get; } = new ViewportDraw(new WorldGeometry(), new SubEntityTraits());

        public FullSubentityPath[] GetPickedEntities() => (FullSubentityPath[])_picked.Clone();

        public FullSubentityPath[] GetKeyPointEntities() => Array.Empty<FullSubentityPath>();
    }
}
