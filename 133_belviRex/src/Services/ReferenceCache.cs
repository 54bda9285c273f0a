/*
 * Caches the element ids of phases and materials by name so that repeated lookups can skip
 * searching the model. Each cached id is checked again on read, against the document and a
 * predicate the caller supplies, and the entry is dropped if it no longer matches. On a miss the
 * lookup falls back to SelectionService and remembers the id it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Models.Wrappers;

namespace belviRex.Services
{
    internal class ReferenceCache
    {
        /// <summary>
        /// Keys have the form "scope|value" and are compared ignoring case, so "Phase 1" and "PHASE
        /// 1" share one entry.
        /// </summary>
        private readonly Dictionary<string, ElementId> _ids =
            new Dictionary<string, ElementId>(StringComparer.OrdinalIgnoreCase);

        public ElementId Find(Document document, string scope, string value, Func<Element, bool> isActual)
        {
            string key = GetKey(scope, value);
            if (!_ids.TryGetValue(key, out ElementId id))
                return null;

            // A cached id may point to a deleted or renamed element; it is returned only while the
            // element is valid and still passes isActual, and otherwise the entry is evicted so
            // the caller searches again.
            Element element = document.GetElement(id);
            if (element is { IsValidObject: true } && isActual(element))
                return id;

            _ids.Remove(key);

            return null;
        }

        public void Remember(string scope, string value, ElementId id) =>
            _ids[GetKey(scope, value)] = id;

        public void Clear() => _ids.Clear();

        public ElementId GetPhaseId(Document document, string name)
        {
            // A name that is not found is never remembered, so a missing phase is searched for
            // again on every call.
            ElementId id = Find(document, "phase", name, e => HasName(e, name));
            if (id != null)
                return id;

            id = SelectionService.GetPhases()
                .FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?.Id;

            if (id != null)
                Remember("phase", name, id);

            return id;
        }

        public ElementId GetMaterialId(Document document, string name)
        {
            // A cached material still counts if either its name or its description parameter
            // equals the requested text, ignoring case.
            ElementId id = Find(document, "material", name, e =>
                HasName(e, name) ||
                string.Equals(
                    e.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION)?.AsString(),
                    name,
                    StringComparison.OrdinalIgnoreCase));

            if (id != null)
                return id;

            id = SelectionService.GetMaterials(null, null)
                .OfType<MaterialWrapper>()
                .FirstOrDefault(m => m.Match(name))
                ?.Material
                .Id;

            if (id != null)
                Remember("material", name, id);

            return id;
        }

        public static bool HasName(Element element, string name) =>
            string.Equals(element.Name, name, StringComparison.OrdinalIgnoreCase);

        private static string GetKey(string scope, string value) => scope + "|" + value;
    }
}
