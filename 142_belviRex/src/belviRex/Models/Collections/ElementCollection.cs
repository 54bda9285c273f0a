/*
 * Wraps Revit elements into a dictionary keyed by each element's special id and exposes them as a
 * lookup, an enumeration and a list of plain element wrappers. Structural connection handlers
 * become connection wrappers, materials become material wrappers and every other element becomes
 * an element wrapper, while the second constructor takes ready-made wrappers directly. Add and
 * AddRange bump a Version counter that derived classes compare against to tell when cached
 * selections are stale.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using belviRex.Models.Wrappers;
using belviRex.Services;

namespace belviRex.Models.Collections
{
    internal abstract class ElementCollection : IEnumerable<ElementWrapperLight>
    {
        /// <summary>
        /// Keyed by special id; every insertion goes through Utils.TryAdd, so how a repeated id is
        /// treated is decided there.
        /// </summary>
        protected readonly Dictionary<string, ElementWrapperLight> ElementWrappers;

        protected ElementCollection(IEnumerable<Element> elements)
        {
            ElementWrappers = new Dictionary<string, ElementWrapperLight>();

            foreach (var element in elements)
            {
                // Connection handlers are tested first, and the continue keeps them away from the
                // material and plain element branches.
                if (element is StructuralConnectionHandler connectionHandler)
                {
                    Utils.TryAdd(ElementWrappers, Utils.GetSpecialId(connectionHandler), new ConnectionWrapper(connectionHandler));
                    continue;
                }

                if (element is Material material)
                    Utils.TryAdd(
                        ElementWrappers,
                        Utils.GetSpecialId(material),
                        new MaterialWrapper(material));
                else
                    Utils.TryAdd(ElementWrappers, Utils.GetSpecialId(element), new ElementWrapper(element));
            }
        }

        protected ElementCollection(IEnumerable<ElementWrapperLight> elements)
        {
            ElementWrappers = new Dictionary<string, ElementWrapperLight>();

            foreach (var elementWrapper in elements)
            {
                Utils.TryAdd(ElementWrappers, elementWrapper.SpecialId, elementWrapper);
            }
        }

        /// <summary>
        /// Returns null for a null or empty id, or for an id that is not present, instead of
        /// throwing.
        /// </summary>
        public ElementWrapperLight this[string specialId]
        {
            get
            {
                if (string.IsNullOrEmpty(specialId))
                    return null;
                return ElementWrappers.TryGetValue(specialId, out var item) ? item : null;
            }
        }

        public IEnumerator<ElementWrapperLight> GetEnumerator() => ElementWrappers.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        
        public bool IsEmpty => ElementWrappers.Count == 0;

        /// <summary>
        /// Represent amount of element collection changes. Is changes, cache will reset. 
        /// </summary>
        protected int Version { get; private set; }

        public void AddRange(IEnumerable<ElementWrapperLight> elements)
        {
            if (elements is null)
                return;
            
            foreach (var elementWrapper in elements)
            {
                Utils.TryAdd(ElementWrappers, elementWrapper.SpecialId, elementWrapper);
            }
            
            // Version is bumped once per call even when the sequence is empty or brings nothing
            // new; only a null sequence returns without bumping it.
            Version++;
        }

        public void Add(ElementWrapperLight elementWrapper)
        {
            Utils.TryAdd(ElementWrappers, elementWrapper.SpecialId, elementWrapper);
            
            Version++;
        }

        /// <summary>
        /// Keeps only entries that are ElementWrapper instances, in dictionary enumeration order;
        /// the capacity is sized for all entries even when some are skipped.
        /// </summary>
        public List<ElementWrapper> ToElementWrapperList()
        {
            var result = new List<ElementWrapper>(ElementWrappers.Count);
            foreach (var elementWrapper in ElementWrappers.Values)
            {
                if (elementWrapper is ElementWrapper elementW)
                    result.Add(elementW);
            }

            return result;
        }
    }
}
