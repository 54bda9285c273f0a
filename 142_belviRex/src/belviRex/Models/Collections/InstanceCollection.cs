/*
 * Adds lazily built, cached selections of host objects, rooms, spaces, masses, floors and levels
 * on top of the base element collection. Each property calls GetOrBuild with its own cache and
 * predicate over the ElementWrapper list. The stored result is reused until the base Version
 * changes through Add or AddRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using belviRex.Models.Wrappers;
using belviRex.Services;

namespace belviRex.Models.Collections
{
    internal class InstanceCollection : ElementCollection
    {
        private readonly CachedSelection _hostObjects = new CachedSelection();
        private readonly CachedSelection _rooms = new CachedSelection();
        private readonly CachedSelection _spaces = new CachedSelection();
        private readonly CachedSelection _masses = new CachedSelection();
        private readonly CachedSelection _floors = new CachedSelection();
        private readonly CachedSelection _levels = new CachedSelection();

        public InstanceCollection(IEnumerable<Element> elements)
            : base(elements)
        {
        }
        
        public InstanceCollection(IEnumerable<ElementWrapperLight> elements)
            : base(elements)
        {
        }

        /// <summary>
        /// Family instances are included here alongside host objects.
        /// </summary>
        public IReadOnlyList<ElementWrapper> HostObjects => 
            GetOrBuild(_hostObjects, e => e.Is<HostObject>() || e.Is<FamilyInstance>());
        
        public IReadOnlyList<ElementWrapper> Rooms => 
            GetOrBuild(_rooms, e => e.Is<Room>());

        public IReadOnlyList<ElementWrapper> Spaces => 
            GetOrBuild(_spaces, e => e.Is<Space>());

        public IReadOnlyList<ElementWrapper> Masses => 
            GetOrBuild(_masses, e => e.Is<FamilyInstance>(BuiltInCategory.OST_Mass));

        public IReadOnlyList<ElementWrapper> Floors => 
            GetOrBuild(_floors, e => e.Is<Floor>());

        public IReadOnlyList<ElementWrapper> Levels => 
            GetOrBuild(_levels, e => e.Is<Level>());

        /// <summary>
        /// A cache is reused only when it has been built and its recorded version equals the
        /// current Version. Otherwise the whole wrapper list is filtered again and the version
        /// recorded, so a single Add makes every selection rebuild on its next read.
        /// </summary>
        private IReadOnlyList<ElementWrapper> GetOrBuild(
            CachedSelection cache, 
            Func<ElementWrapper, bool> predicate)
        {
            if (cache.Items != null && cache.Version == Version)
                return cache.Items;

            cache.Items = ToElementWrapperList()
                .Where(predicate)
                .ToList();

            cache.Version = Version;
            return cache.Items;
        }

        private sealed class CachedSelection
        {
            public IReadOnlyList<ElementWrapper> Items { get; set; }
            /// <summary>
            /// Starts at -1, below the base Version's initial 0, so the first read always builds.
            /// </summary>
            public int Version { get; set; } = -1;
        }
    }
}
