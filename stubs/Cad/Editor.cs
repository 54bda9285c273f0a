// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): the editor of a document; its prompts are answered from a queue that a runner or test fills.
#if NANOCAD
namespace HostMgd.EditorInput
#else
namespace Autodesk.AutoCAD.EditorInput
#endif
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
#if NANOCAD
    using HostMgd.ApplicationServices;
    using Teigha.DatabaseServices;
    using Teigha.Geometry;
    using Teigha.GraphicsInterface;
    using CadException = Teigha.Runtime.Exception;
#else
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using CadException = Autodesk.AutoCAD.Runtime.Exception;
#endif

    /// <summary>
    /// The editor of a document. Each prompt takes the next answer of <see cref="Answers"/>; an empty queue answers Cancel
    /// (as Esc would). An answer is a value or a line of text:
    /// <list type="bullet">
    /// <item>a point: <see cref="Point3d"/>, or "x,y" / "x,y,z";</item>
    /// <item>an entity: <see cref="ObjectId"/>, or its handle in hex ("2A"), optionally with the picked point ("2A@x,y"),
    /// or a point ("x,y"): the entity nearest to it within <see cref="PickTolerance"/>;</item>
    /// <item>a selection: ObjectId[] (or any IEnumerable&lt;ObjectId&gt;), or handles separated by spaces, or "all"
    /// (every entity of the current space); the prompt's filter applies;</item>
    /// <item>a number, a string, a keyword (its global or local name, or the start of one);</item>
    /// <item>"" or <see cref="PromptStatus.None"/> for Enter, "*cancel*" or <see cref="PromptStatus.Cancel"/> for Esc.</item>
    /// </list>
    /// Messages written and prompts asked are kept in <see cref="Messages"/> and <see cref="Prompts"/>.
    /// </summary>
    public sealed class Editor
    {
        public const string CancelAnswer = "*cancel*";

        private ObjectId[] _implied = Array.Empty<ObjectId>();
        private Point3d _lastPoint;

        internal Editor(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        /// <summary>Answers to the coming prompts, in order.</summary>
        public Queue<object> Answers { get; } = new Queue<object>();

        /// <summary>Texts written with WriteMessage.</summary>
        public List<string> Messages { get; } = new List<string>();

        /// <summary>The prompts asked, each with the answer it took.</summary>
        public List<string> Prompts { get; } = new List<string>();

        /// <summary>How far from an entity a picked point may be (drawing units).</summary>
        public double PickTolerance { get; set; } = 1.0;

        /// <summary>Raised before each point the editor takes (also in jigs and entity picks), with that point.</summary>
        public event PointMonitorEventHandler PointMonitor;

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public ObjectId CurrentViewportObjectId => ObjectId.Null;

        public bool IsQuiescent => true;

        public bool IsDragging { get; private set; }

        private Database Db => Document.Database;

        public void WriteMessage(string message) => Messages.Add(message ?? string.Empty);

        public void WriteMessage(string message, params object[] parameter) =>
            Messages.Add(parameter == null || parameter.Length == 0 ? message ?? string.Empty : string.Format(CultureInfo.InvariantCulture, message ?? string.Empty, parameter));

        public void Regen()
        {
        }

        public void UpdateScreen()
        {
        }

        public void UpdateTiledViewportsFromDatabase()
        {
        }

        public void TurnForcedPickOn()
        {
        }

        public void TurnForcedPickOff()
        {
        }

        /// <summary>The current view: the extents of the current space (or a 100 by 100 square round the origin when it is empty).</summary>
        public ViewTableRecord GetCurrentView()
        {
            var ext = SpaceExtents();
            var min = ext?.MinPoint ?? new Point3d(-50, -50, 0);
            var max = ext?.MaxPoint ?? new Point3d(50, 50, 0);
            return new ViewTableRecord
            {
                CenterPoint = new Point2d((min.X + max.X) / 2, (min.Y + max.Y) / 2),
                Height = Math.Max(1e-6, max.Y - min.Y),
                Width = Math.Max(1e-6, max.X - min.X),
            };
        }

        public void SetCurrentView(ViewTableRecord value)
        {
        }

        public PromptPointResult GetPoint(string message) => GetPoint(new PromptPointOptions(message));

        public PromptPointResult GetPoint(PromptPointOptions options) =>
            AskPoint(options.FullMessage, options.Keywords, options.AllowNone, options.UseBasePoint ? options.BasePoint : (Point3d?)null);

        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPoint(options);

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                var answer = Next(options.FullMessage);
                if (Special(answer, options.Keywords, options.AllowNone) is PromptResult special)
                    return new PromptEntityResult(special.Status, special.StringResult, ObjectId.Null, Point3d.Origin);
                if (!ToEntity(answer, out var id, out var picked))
                {
                    WriteMessage("\nNo object found.");
                    continue;
                }

                if (!options.Allows(id.Object) || (!options.AllowObjectOnLockedLayer && ((Entity)id.Object).IsOnLockedLayer()))
                {
                    WriteMessage(options.RejectMessage);
                    continue;
                }

                return new PromptEntityResult(PromptStatus.OK, string.Empty, id, picked);
            }
        }

        /// <summary>An entity, possibly inside a block reference: answered like GetEntity; a handle of a nested entity finds the references that hold it.</summary>
        public PromptNestedEntityResult GetNestedEntity(PromptNestedEntityOptions options)
        {
            while (true)
            {
                var answer = options.UseNonInteractivePickPoint ? (object)options.NonInteractivePickPoint : Next(options.FullMessage);
                if (Special(answer, options.Keywords, options.AllowNone) is PromptResult special)
                    return new PromptNestedEntityResult(special.Status, special.StringResult, ObjectId.Null, Point3d.Origin, Array.Empty<ObjectId>(), Matrix3d.Identity);
                if (!ToEntity(answer, out var id, out var picked))
                {
                    WriteMessage("\nNo object found.");
                    if (options.UseNonInteractivePickPoint)
                        return new PromptNestedEntityResult(PromptStatus.Error, string.Empty, ObjectId.Null, picked, Array.Empty<ObjectId>(), Matrix3d.Identity);
                    continue;
                }

                var containers = new List<ObjectId>();
                var transform = Matrix3d.Identity;
                if (id.Object is Entity e && e.OwnerId.Object is BlockTableRecord owner && !owner.IsLayout)
                {
                    var reference = Db.Objects.OfType<BlockReference>().FirstOrDefault(r => !r.IsErased && r.BlockTableRecord == owner.ObjectId);
                    if (reference != null)
                    {
                        containers.Add(reference.ObjectId);
                        transform = reference.BlockTransform;
                    }
                }

                return new PromptNestedEntityResult(PromptStatus.OK, string.Empty, id, picked, containers.ToArray(), transform);
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions(), null);

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        /// <summary>Takes the next answer as the selection; a keyword answer raises the options' KeywordInput and the next answer is taken.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            while (true)
            {
                var message = options.MessageForAdding;
                var answer = Next(string.IsNullOrEmpty(message) ? "Select objects:" : message);
                if (answer is string text && options.Keywords.Match(text) is Keyword keyword)
                {
                    options.RaiseKeywordInput(keyword.GlobalName);
                    continue;
                }

                if (Special(answer, null, true) is PromptResult special)
                    return new PromptSelectionResult(special.Status == PromptStatus.None ? PromptStatus.Error : special.Status, null);
                var ids = ToSelection(answer).Where(id => Accepts(id, filter) && !(options.RejectObjectsOnLockedLayers && ((Entity)id.Object).IsOnLockedLayer())).ToArray();
                if (options.SingleOnly && ids.Length > 1)
                    ids = ids.Take(1).ToArray();
                return Selection(ids, SelectionMethod.PickPoint);
            }
        }

        /// <summary>The objects selected before the command (the pickfirst set).</summary>
        public PromptSelectionResult SelectImplied()
        {
            var ids = _implied.Where(i => !i.IsErased).ToArray();
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : Selection(ids, SelectionMethod.NonGraphical);
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects) => _implied = selectedObjects?.ToArray() ?? Array.Empty<ObjectId>();

        public void SetImpliedSelection(SelectionSet selectionSet) => SetImpliedSelection(selectionSet?.GetObjectIds());

        public PromptSelectionResult SelectAll() => SelectAll(null);

        /// <summary>Every entity of the drawing's model and paper spaces that passes the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var ids = Db.Objects.OfType<Entity>()
                .Where(e => !e.IsErased && e.OwnerId.Object is BlockTableRecord owner && owner.IsLayout)
                .Select(e => e.ObjectId)
                .Where(id => Accepts(id, filter))
                .ToArray();
            return Selection(ids, SelectionMethod.NonGraphical);
        }

        /// <summary>Entities of the current space crossed by the fence line through the points.</summary>
        public PromptSelectionResult SelectFence(Point3dCollection fence, SelectionFilter filter)
        {
            var line = new Polyline3d(Poly3dType.SimplePoly, fence, false);
            var flat = new Plane();
            var ids = SpaceEntities().Where(e =>
            {
                var pts = new Point3dCollection();
                try
                {
                    line.IntersectWith(e, Intersect.OnBothOperands, flat, pts, IntPtr.Zero, IntPtr.Zero);
                }
                catch (CadException)
                {
                    return false;
                }

                return pts.Count > 0;
            }).Select(e => e.ObjectId).Where(id => Accepts(id, filter)).ToArray();
            return Selection(ids, SelectionMethod.Fence);
        }

        public PromptSelectionResult SelectFence(Point3dCollection fence) => SelectFence(fence, null);

        /// <summary>Entities of the current space wholly inside the window.</summary>
        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
        {
            var box = new Extents3d(pt1, pt2);
            var ids = SpaceEntities().Where(e => e.Bounds is Extents3d b && Inside(b.MinPoint, box) && Inside(b.MaxPoint, box))
                .Select(e => e.ObjectId).Where(id => Accepts(id, filter)).ToArray();
            return Selection(ids, SelectionMethod.Window);
        }

        public PromptSelectionResult SelectWindow(Point3d pt1, Point3d pt2) => SelectWindow(pt1, pt2, null);

        /// <summary>Entities of the current space inside or crossing the window.</summary>
        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2, SelectionFilter filter)
        {
            var box = new Extents3d(pt1, pt2);
            var ids = SpaceEntities().Where(e => e.Bounds is Extents3d b &&
                                                 b.MinPoint.X <= box.MaxPoint.X && b.MaxPoint.X >= box.MinPoint.X &&
                                                 b.MinPoint.Y <= box.MaxPoint.Y && b.MaxPoint.Y >= box.MinPoint.Y)
                .Select(e => e.ObjectId).Where(id => Accepts(id, filter)).ToArray();
            return Selection(ids, SelectionMethod.Crossing);
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d pt1, Point3d pt2) => SelectCrossingWindow(pt1, pt2, null);

        public PromptResult GetString(string message) => GetString(new PromptStringOptions(message));

        public PromptResult GetString(PromptStringOptions options)
        {
            var answer = Next(options.FullMessage);
            if (IsCancel(answer))
                return new PromptResult(PromptStatus.Cancel, string.Empty);
            var s = answer is PromptStatus st ? (st == PromptStatus.None ? string.Empty : null) : Convert.ToString(answer, CultureInfo.InvariantCulture);
            if (s == null)
                return new PromptResult((PromptStatus)answer, string.Empty);
            if (!options.AllowSpaces && s.Contains(' '))
                s = s.Substring(0, s.IndexOf(' '));
            if (s.Length == 0 && options.UseDefaultValue)
                s = options.DefaultValue;
            return new PromptResult(PromptStatus.OK, s);
        }

        public PromptResult GetKeywords(string message, params string[] globalKeywords)
        {
            var o = new PromptKeywordOptions(message);
            foreach (var k in globalKeywords)
                o.Keywords.Add(k);
            return GetKeywords(o);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                var answer = Next(options.FullMessage);
                if (IsCancel(answer))
                    return new PromptResult(PromptStatus.Cancel, string.Empty);
                var text = answer is PromptStatus st ? (st == PromptStatus.None ? string.Empty : null) : Convert.ToString(answer, CultureInfo.InvariantCulture);
                if (text == null)
                    return new PromptResult((PromptStatus)answer, string.Empty);
                if (text.Length == 0)
                {
                    if (options.Keywords.Default != null)
                        return new PromptResult(PromptStatus.OK, options.Keywords.Default.GlobalName);
                    if (options.AllowNone)
                        return new PromptResult(PromptStatus.None, string.Empty);
                    continue;
                }

                var k = options.Keywords.Match(text);
                if (k != null)
                    return new PromptResult(PromptStatus.OK, k.GlobalName);
                if (options.AllowArbitraryInput)
                    return new PromptResult(PromptStatus.OK, text);
                WriteMessage("\nInvalid option keyword.");
            }
        }

        public PromptDoubleResult GetDouble(string message) => GetDouble(new PromptDoubleOptions(message));

        public PromptDoubleResult GetDouble(PromptDoubleOptions options) => AskNumber(options, options.UseDefaultValue ? options.DefaultValue : (double?)null);

        public PromptDoubleResult GetDistance(string message) => GetDistance(new PromptDistanceOptions(message));

        /// <summary>A distance: a number, or a point (its distance from the base point).</summary>
        public PromptDoubleResult GetDistance(PromptDistanceOptions options)
        {
            var peek = Answers.Count > 0 ? Answers.Peek() : null;
            if (options.UseBasePoint && (peek is Point3d || (peek is string s && s.Contains(','))))
            {
                var r = AskPoint(options.FullMessage, options.Keywords, options.AllowNone, options.BasePoint);
                return new PromptDoubleResult(r.Status, r.StringResult, r.Status == PromptStatus.OK ? options.BasePoint.DistanceTo(r.Value) : 0);
            }

            return AskNumber(options, options.UseDefaultValue ? options.DefaultValue : (double?)null);
        }

        /// <summary>An angle in radians: a number of degrees, or a point (its direction from the base point).</summary>
        public PromptDoubleResult GetAngle(PromptAngleOptions options)
        {
            var peek = Answers.Count > 0 ? Answers.Peek() : null;
            if (options.UseBasePoint && (peek is Point3d || (peek is string s && s.Contains(','))))
            {
                var r = AskPoint(options.FullMessage, options.Keywords, options.AllowNone, options.BasePoint);
                return new PromptDoubleResult(r.Status, r.StringResult, r.Status == PromptStatus.OK ? (r.Value - options.BasePoint).AngleOnPlane(new Plane()) : 0);
            }

            var n = AskNumber(options, options.UseDefaultValue ? options.DefaultValue * 180 / Math.PI : (double?)null);
            return new PromptDoubleResult(n.Status, n.StringResult, n.Value * Math.PI / 180);
        }

        public PromptIntegerResult GetInteger(string message) => GetInteger(new PromptIntegerOptions(message));

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                var r = AskNumber(options, options.UseDefaultValue ? options.DefaultValue : (double?)null);
                if (r.Status != PromptStatus.OK)
                    return new PromptIntegerResult(r.Status, r.StringResult, 0);
                if (Math.Abs(r.Value - Math.Round(r.Value)) > 1e-9 || r.Value < options.LowerLimit || r.Value > options.UpperLimit)
                {
                    WriteMessage("\nRequires an integer value.");
                    continue;
                }

                return new PromptIntegerResult(PromptStatus.OK, string.Empty, (int)Math.Round(r.Value));
            }
        }

        /// <summary>Drags a jig: the next answer is given to its Sampler, then it is updated (or drawn); the result is that answer's.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new JigPrompts(this);
            IsDragging = true;
            try
            {
                var status = jig.RunSampler(prompts);
                if (status == SamplerStatus.OK)
                    jig.Show(new WorldGeometry());
                var result = prompts.LastStatus;
                if (status == SamplerStatus.Cancel && result == PromptStatus.OK)
                    result = PromptStatus.Cancel;
                return new PromptResult(result, prompts.LastString);
            }
            finally
            {
                IsDragging = false;
            }
        }

        internal PromptPointResult AskPoint(string message, KeywordCollection keywords, bool allowNone, Point3d? basePoint)
        {
            while (true)
            {
                var answer = Next(message);
                if (Special(answer, keywords, allowNone) is PromptResult special)
                    return new PromptPointResult(special.Status, special.StringResult, Point3d.Origin);
                if (!ToPoint(answer, out var p))
                {
                    WriteMessage("\nPoint or option keyword required.");
                    continue;
                }

                RaisePointMonitor(p);
                _lastPoint = p;
                return new PromptPointResult(PromptStatus.OK, string.Empty, p);
            }
        }

        private PromptDoubleResult AskNumber(PromptNumericalOptions options, double? defaultValue)
        {
            while (true)
            {
                var answer = Next(options.FullMessage);
                if (answer is string s && s.Length == 0 && defaultValue.HasValue)
                    return new PromptDoubleResult(PromptStatus.OK, string.Empty, defaultValue.Value);
                if (Special(answer, options.Keywords, options.AllowNone) is PromptResult special)
                    return new PromptDoubleResult(special.Status, special.StringResult, 0);
                double v;
                if (answer is string text)
                {
                    if (!double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                    {
                        WriteMessage("\nRequires numeric value.");
                        continue;
                    }
                }
                else
                {
                    v = Convert.ToDouble(answer, CultureInfo.InvariantCulture);
                }

                if ((!options.AllowZero && v == 0) || (!options.AllowNegative && v < 0))
                {
                    WriteMessage("\nValue must be positive and nonzero.");
                    continue;
                }

                return new PromptDoubleResult(PromptStatus.OK, string.Empty, v);
            }
        }

        /// <summary>The next answer; the prompt is recorded with it.</summary>
        private object Next(string message)
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() : PromptStatus.Cancel;
            Prompts.Add((message ?? string.Empty).Trim() + " " + Describe(answer));
            return answer;
        }

        private static string Describe(object answer) =>
            answer switch
            {
                null => "<null>",
                ObjectId id => "<" + id.Handle + ">",
                IEnumerable<ObjectId> ids => "<" + string.Join(" ", ids.Select(i => i.Handle.ToString())) + ">",
                PromptStatus s => "<" + s + ">",
                _ => Convert.ToString(answer, CultureInfo.InvariantCulture),
            };

        private static bool IsCancel(object answer) =>
            (answer is PromptStatus s && s == PromptStatus.Cancel) || (answer is string t && string.Equals(t.Trim(), CancelAnswer, StringComparison.OrdinalIgnoreCase));

        /// <summary>Enter, Esc or a keyword as a prompt result; null for other answers.</summary>
        private static PromptResult Special(object answer, KeywordCollection keywords, bool allowNone)
        {
            if (IsCancel(answer))
                return new PromptResult(PromptStatus.Cancel, string.Empty);
            if (answer is PromptStatus status)
                return new PromptResult(status, string.Empty);
            if (answer is string text)
            {
                if (text.Trim().Length == 0)
                    return new PromptResult(allowNone ? PromptStatus.None : PromptStatus.Cancel, string.Empty);
                var k = keywords?.Match(text);
                if (k != null)
                    return new PromptResult(PromptStatus.Keyword, k.GlobalName);
            }

            return null;
        }

        internal static bool ToPoint(object answer, out Point3d p)
        {
            p = Point3d.Origin;
            switch (answer)
            {
                case Point3d point:
                    p = point;
                    return true;
                case Point2d point2:
                    p = new Point3d(point2.X, point2.Y, 0);
                    return true;
                case string text:
                    var parts = text.Trim().Split(',');
                    if (parts.Length < 2 || parts.Length > 3)
                        return false;
                    var v = new double[3];
                    for (var i = 0; i < parts.Length; i++)
                    {
                        if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                            return false;
                    }

                    p = new Point3d(v[0], v[1], v[2]);
                    return true;
                default:
                    return false;
            }
        }

        private bool ToEntity(object answer, out ObjectId id, out Point3d picked)
        {
            id = ObjectId.Null;
            picked = Point3d.Origin;
            switch (answer)
            {
                case ObjectId oid:
                    id = oid;
                    picked = Pick(oid);
                    break;
                case Entity entity:
                    id = entity.ObjectId;
                    picked = Pick(id);
                    break;
                case string text when !ToPoint(text, out _):
                {
                    var at = text.IndexOf('@');
                    var handle = at < 0 ? text.Trim() : text.Substring(0, at).Trim();
                    if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) || !Db.TryGetObjectId(new Handle(h), out id))
                        return false;
                    if (at < 0 || !ToPoint(text.Substring(at + 1), out picked))
                        picked = Pick(id);
                    break;
                }

                default:
                {
                    if (!ToPoint(answer, out picked))
                        return false;
                    var p = picked;
                    var nearest = SpaceEntities()
                        .Select(e => (Entity: e, Distance: Distance(e, p)))
                        .Where(t => t.Distance <= PickTolerance)
                        .OrderBy(t => t.Distance)
                        .FirstOrDefault();
                    if (nearest.Entity == null)
                        return false;
                    id = nearest.Entity.ObjectId;
                    break;
                }
            }

            if (id.IsNull || id.IsErased || !(id.Object is Entity))
                return false;
            RaisePointMonitor(picked, id);
            return true;
        }

        private static Point3d Pick(ObjectId id)
        {
            if (id.Object is Curve c)
                return c.GetPointAtDist(c.GetDistanceAtParameter(c.EndParam) / 2);
            return id.Object is Entity e && e.Bounds is Extents3d b ? b.MinPoint + (b.MaxPoint - b.MinPoint) / 2 : Point3d.Origin;
        }

        private static double Distance(Entity e, Point3d p)
        {
            if (!(e is Curve) && e.Bounds is Extents3d b && p.X >= b.MinPoint.X && p.X <= b.MaxPoint.X && p.Y >= b.MinPoint.Y && p.Y <= b.MaxPoint.Y)
                return 0;
            var segs = e.Outline().ToList();
            return segs.Count == 0 ? double.MaxValue : Chain.Closest(segs, p, false).Item1.DistanceTo(p);
        }

        private IEnumerable<ObjectId> ToSelection(object answer)
        {
            switch (answer)
            {
                case ObjectId id:
                    return new[] { id };
                case IEnumerable<ObjectId> ids:
                    return ids;
                case SelectionSet set:
                    return set.GetObjectIds();
                case string text when string.Equals(text.Trim(), "all", StringComparison.OrdinalIgnoreCase):
                    return SpaceEntities().Select(e => e.ObjectId);
                case string text:
                {
                    var result = new List<ObjectId>();
                    foreach (var part in text.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (ToPoint(part, out _) && ToEntity(part, out var picked, out _))
                            result.Add(picked);
                        else if (long.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h) && Db.TryGetObjectId(new Handle(h), out var id))
                            result.Add(id);
                    }

                    return result;
                }

                default:
                    return Enumerable.Empty<ObjectId>();
            }
        }

        private static bool Accepts(ObjectId id, SelectionFilter filter) =>
            !id.IsNull && !id.IsErased && id.Object is Entity e && (filter == null || filter.Matches(e));

        private static PromptSelectionResult Selection(ObjectId[] ids, SelectionMethod method) =>
            ids.Length == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids, method));

        private IEnumerable<Entity> SpaceEntities() =>
            ((BlockTableRecord)Db.CurrentSpaceId.Object).Entities.Where(e => !e.IsErased).ToList();

        private Extents3d? SpaceExtents()
        {
            Extents3d? ext = null;
            foreach (var e in SpaceEntities())
            {
                if (!(e.Bounds is Extents3d b))
                    continue;
                if (ext == null)
                {
                    ext = b;
                }
                else
                {
                    var x = ext.Value;
                    x.AddExtents(b);
                    ext = x;
                }
            }

            return ext;
        }

        private static bool Inside(Point3d p, Extents3d box) =>
            p.X >= box.MinPoint.X - 1e-9 && p.X <= box.MaxPoint.X + 1e-9 && p.Y >= box.MinPoint.Y - 1e-9 && p.Y <= box.MaxPoint.Y + 1e-9;

        private void RaisePointMonitor(Point3d p, params ObjectId[] picked) =>
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(p, _lastPoint, picked)));
    }
}
