/*
 * Holds, for one element, the related wrappers of each relation kind, one HashSet per kind. Every
 * set is created empty with the instance and cannot be replaced, only filled. A wrapper appears at
 * most once per set by ElementWrapper's equality, but it may sit in several sets.
 */
using System.Collections.Generic;

namespace belviRex.Models.Wrappers
{
    internal class ElementChildren
    {
        public HashSet<ElementWrapper> HostChildren { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> RoomChildren { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> SpaceChildren { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> MassChildren { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> NestedFamilies { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> SolidChildren { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> ElementsInMepSystem { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> Parts { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> RoomBoundaries { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> RoomOpenings { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> RoomFinishing { get; } = new HashSet<ElementWrapper>();
        public HashSet<ElementWrapper> ViewSpecificElements { get; } = new HashSet<ElementWrapper>();
    }
}
