// Stand-in of the Revit API for running the add-ins here: the undo record of a document. A transaction takes a
// snapshot of the document and of each element when it starts, and a roll-back puts every field back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    /// <summary>Marks a mutable object that belongs to an element or document: its fields are snapshot with it.</summary>
    internal interface IOwnedState
    {
    }

    /// <summary>A field left out of snapshots (transaction stacks, caches, event handlers).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class NoSnapshotAttribute : Attribute
    {
    }

    internal sealed class Snapshot
    {
        private static readonly Dictionary<Type, FieldInfo[]> FieldsByType = new Dictionary<Type, FieldInfo[]>();

        private readonly Dictionary<object, List<(FieldInfo Field, object Value)>> _states =
            new Dictionary<object, List<(FieldInfo, object)>>(ReferenceEqualityComparer.Instance);

        private Dictionary<long, Element> _elements;

        public static Snapshot Take(Document document)
        {
            var snapshot = new Snapshot { _elements = document.AllElements().ToDictionary(e => e.Id.Value) };
            snapshot.Capture(document);
            foreach (var element in document.AllElements())
                snapshot.Capture(element);
            return snapshot;
        }

        public void Restore()
        {
            foreach (var pair in _states)
            {
                foreach (var (field, value) in pair.Value)
                    field.SetValue(pair.Key, CopyOf(value));
            }
        }

        /// <summary>The elements added, changed and deleted since the snapshot was taken.</summary>
        public (List<ElementId> Added, List<ElementId> Modified, List<ElementId> Deleted) ChangedElements(Document document)
        {
            var added = new List<ElementId>();
            var modified = new List<ElementId>();
            foreach (var e in document.AllElements())
            {
                if (!_elements.TryGetValue(e.Id.Value, out var before) || !ReferenceEquals(before, e))
                    added.Add(e.Id);
                else if (Changed(e))
                    modified.Add(e.Id);
            }

            var deleted = _elements.Keys.Where(k => document.GetElement(new ElementId(k)) == null).Select(k => new ElementId(k)).ToList();
            return (added, modified, deleted);
        }

        private bool Changed(object owner) => Changed(owner, new HashSet<object>(ReferenceEqualityComparer.Instance));

        /// <summary>Whether the part or a part of it changed; each part is looked at once, as parts may refer to each
        /// other (connected connectors).</summary>
        private bool Changed(object owner, HashSet<object> seen)
        {
            if (!seen.Add(owner) || !_states.TryGetValue(owner, out var state))
                return false;
            foreach (var (field, before) in state)
            {
                var now = field.GetValue(owner);
                if (!Same(before, now))
                    return true;
                if (now is IOwnedState part && Changed(part, seen))
                    return true;
                if (now is IEnumerable items && !(now is string) && items.OfType<IOwnedState>().Any(p => Changed(p, seen)))
                    return true;
            }

            return false;
        }

        private static bool Same(object a, object b)
        {
            if (ReferenceEquals(a, b) || Equals(a, b))
                return true;
            if (a is IEnumerable ea && b is IEnumerable eb && !(a is string))
            {
                var la = ea.Cast<object>().ToList();
                var lb = eb.Cast<object>().ToList();
                return la.Count == lb.Count && la.Zip(lb, Same).All(x => x);
            }

            return false;
        }

        private void Capture(object owner)
        {
            if (owner == null || _states.ContainsKey(owner))
                return;
            var state = new List<(FieldInfo, object)>();
            _states[owner] = state;
            foreach (var field in FieldsOf(owner.GetType()))
            {
                var value = field.GetValue(owner);
                state.Add((field, CopyOf(value)));
                CaptureParts(value);
            }
        }

        private void CaptureParts(object value)
        {
            switch (value)
            {
                case IOwnedState part:
                    Capture(part);
                    break;
                case IDictionary dictionary:
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        CaptureParts(entry.Key);
                        CaptureParts(entry.Value);
                    }

                    break;
                case IEnumerable items when !(value is string):
                    foreach (var item in items)
                        CaptureParts(item);
                    break;
            }
        }

        /// <summary>A shallow copy of a collection (so that later changes to it don't reach the record).</summary>
        private static object CopyOf(object value)
        {
            if (value == null || value is string || value is Array { Rank: > 1 })
                return value;
            var type = value.GetType();
            if (!type.IsGenericType)
                return value is Array array ? array.Clone() : value;
            var definition = type.GetGenericTypeDefinition();
            if (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>) ||
                definition == typeof(SortedDictionary<,>) || definition == typeof(Queue<>))
            {
                if (definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>))
                {
                    var comparer = type.GetProperty("Comparer")?.GetValue(value);
                    var args = new[] { value, comparer };
                    var ctor = type.GetConstructors().FirstOrDefault(c =>
                    {
                        var p = c.GetParameters();
                        return p.Length == 2 && p[0].ParameterType.IsInstanceOfType(value) &&
                               (comparer == null || p[1].ParameterType.IsInstanceOfType(comparer));
                    });
                    if (ctor != null)
                        return ctor.Invoke(args);
                }

                return Activator.CreateInstance(type, value);
            }

            return value;
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (FieldsByType)
            {
                if (FieldsByType.TryGetValue(type, out var fields))
                    return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.GetCustomAttribute<NoSnapshotAttribute>() == null &&
                                    !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                }

                fields = list.ToArray();
                FieldsByType[type] = fields;
                return fields;
            }
        }
    }
}
