/*
 * Propagates a geometry change through the drawing's dependency relations. Any other geometry
 * whose Dependencies hold a relation pointing at a changed geometry gets OnDependencyFired. Each
 * geometry fired this way is then treated as changed in turn, recursively. One dictionary of fired
 * dependency keys per geometry is shared by the whole pass, so each key of each geometry fires at
 * most once, which ends cycles. Composite geometries are expanded into their children on both the
 * dependent and the master side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ModPlusAPI.DrawingControl.Interfaces;
using ModPlusAPI.DrawingControl.Geometry;

namespace ModPlusAPI.DrawingControl.Relations
{
    public static class RelationsCore
    {
        /// <summary>
        /// Convenience overload for a single changed geometry.
        /// </summary>
        public static void OnGeometryChanged( List< IGeometry > allGeometry, IGeometry changedGeom )
        {
            OnGeometryChanged( allGeometry, new List<IGeometry>( new IGeometry[] { changedGeom } ) );
        }

        public static void OnGeometryChanged( List< IGeometry > allGeometry, List<IGeometry> changedGeomList )
        {
            if ( changedGeomList == null ) return;

            // Dependency keys already handled per geometry, shared by every recursive call below.
            Dictionary< IGeometry, List<int> > appliedRelationsDict = new Dictionary<IGeometry, List<int>>();

            foreach ( IGeometry geom in changedGeomList )
            {
                if ( geom == null )
                    continue;
                Dictionary<IGeometryGripPoint, Point> gripPoints = geom.GetGripPoints();
                if ( gripPoints == null )
                    continue;

                // Seeding each changed geometry with its own grip indices marks those keys as
                // applied, so a chain looping back does not fire them. Example: if A and B depend
                // on each other, editing A fires B. B's propagation then stops at A when A's
                // dependency key is one of A's grip indices.
                appliedRelationsDict[ geom ] = new List<int>();

                foreach ( IGeometryGripPoint gPoint in gripPoints.Keys )
                {
                    if ( gPoint == null )
                        continue;

                    appliedRelationsDict[ geom ].Add( gPoint.GripIndex );
                }
            }

            foreach ( IGeometry _changedGeom in changedGeomList )
            {
                if ( _changedGeom == null )
                    continue;

                OnGeometryChanged( allGeometry, ref appliedRelationsDict, _changedGeom );
            }
        }

        /// <summary>
        /// Works depth-first: it fires every direct dependent of changedGeom, then propagates from
        /// each dependent that fired.
        /// </summary>
        private static void OnGeometryChanged( List< IGeometry > allGeometry, ref Dictionary< IGeometry, List<int> > appliedRelationsDict, IGeometry changedGeom )
        {
            if ( allGeometry == null ) return;
            if ( allGeometry.Count == 0 ) return;
            if ( appliedRelationsDict == null ) return;
            if ( changedGeom == null ) return;

            List<IGeometry>                 changedDependendGeomList = new List<IGeometry>();

            foreach ( IGeometry geometry in allGeometry )
            {
                if ( geometry == null )
                    continue;
                if ( geometry == changedGeom )
                    continue;

                _OnGeometryChanged( geometry, ref appliedRelationsDict, changedGeom, ref changedDependendGeomList );
            }

            // A geometry appears here once per key it fired, so it can be visited repeatedly. The
            // shared dictionary keeps keys that already fired from firing again.
            foreach ( IGeometry geometryChanged in changedDependendGeomList )
            {
                if ( geometryChanged == null )
                    continue;

                OnGeometryChanged( allGeometry, ref appliedRelationsDict, geometryChanged );
            }
        }

        /// <summary>
        /// Fires geometry's relations that point at changedGeom, and adds geometry to
        /// changedDependendGeomList once for every key fired.
        /// </summary>
        private static void _OnGeometryChanged( IGeometry geometry, ref Dictionary< IGeometry, List<int> > appliedRelationsDict, IGeometry changedGeom, ref List<IGeometry> changedDependendGeomList )
        {
            if ( geometry == null ) return;
            if ( appliedRelationsDict == null ) return;
            if ( changedGeom == null ) return;
            if ( changedDependendGeomList == null ) return;

            // Children of the dependent's composite are tested against the same master.
            ICompositeGeometry  compGeomByDependent = geometry.CompositeGeometry;
            if ( compGeomByDependent != null )
            {
                foreach ( IGeometry childGeom in compGeomByDependent.Children )
                {
                    if ( childGeom == null )
                        continue;

                    _OnGeometryChanged( childGeom, ref appliedRelationsDict, changedGeom, ref changedDependendGeomList );
                }
            }

            // Children of the master's composite are tested as masters for this dependent, so a
            // relation aimed at any of those children also fires.
            ICompositeGeometry  compGeomByMaster    = changedGeom.CompositeGeometry;
            if ( compGeomByMaster != null )
            {
                foreach ( IGeometry childGeom in compGeomByMaster.Children )
                {
                    if ( childGeom == null )
                        continue;

                    _OnGeometryChanged( geometry, ref appliedRelationsDict, childGeom, ref changedDependendGeomList );
                }
            }

            List<int>   list = geometry.Dependencies.Keys.ToList();
            if ( list == null )
                return;

            foreach ( int key in list )
            {
                List<IGeometryRelation>     relationList = geometry.Dependencies[ key ];
                if ( relationList == null )
                    continue;

                foreach ( IGeometryRelation relation in relationList )
                {
                    if ( relation == null )
                        continue;
                    if ( relation.GeometryGuid != changedGeom.GeometryGuid )
                        continue;

                    if ( !appliedRelationsDict.ContainsKey( geometry ) )
                        appliedRelationsDict[ geometry ] = new List<int>();
                    if ( appliedRelationsDict[ geometry ] == null )
                        appliedRelationsDict[ geometry ] = new List<int>();
                    // A key that already fired in this pass is skipped, whichever master it
                    // pointed to.
                    if ( appliedRelationsDict[ geometry ].Contains( key ) )
                        continue;

                    appliedRelationsDict[ geometry ].Add( key );

                    geometry.OnDependencyFired( changedGeom );

                    changedDependendGeomList.Add( geometry );

                    // One matching relation is enough to fire the key. The rest of that key's list
                    // is not checked.
                    break;     //   foreach ( IGeometryRelation relation in relationList )
                }
            }
        }
    }
}
