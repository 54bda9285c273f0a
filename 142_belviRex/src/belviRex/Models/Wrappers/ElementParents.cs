/*
 * Holds the relations that point from one element upward or sideways. Single parents are settable
 * and stay null until assigned. Relations that can have several members are get-only sets created
 * empty: MEP systems, source elements and touching elements.
 */
using System.Collections.Generic;

namespace belviRex.Models.Wrappers
{
    internal class ElementParents
    {
        public ElementWrapper ParentHost { get; set; }

        public ElementWrapper ParentRoom { get; set; }

        public ElementWrapper ParentSpace { get; set; }

        public ElementWrapper ParentMass { get; set; }

        public HashSet<ElementWrapper> MEPSystems { get; } = new HashSet<ElementWrapper>();

        public ElementWrapper ParentFamily { get; set; }

        public ElementWrapper ParentSolidElement { get; set; }

        public ElementWrapper RebarSystem { get; set; }

        public HashSet<ElementWrapper> SourceElements { get; } = new HashSet<ElementWrapper>();

        public HashSet<ElementWrapper> TouchWith { get; } = new HashSet<ElementWrapper>();

        public ElementWrapper OwnerView { get; set; }
    }
}
