/*
 * Sorts a list of entities in place by the sort method in the current user configuration. When the
 * method needs a direction, point or curve, it asks the user for one. It then reverses the list if
 * reverse sorting is on. Each method builds one comparer from the Comparers namespace and passes
 * it to List.Sort. That sort is not stable, so entities the comparer calls equal may end up in any
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using solnoriaNumbering.Comparers;
using solnoriaNumbering.Enum;

namespace solnoriaNumbering.Helpers
{
   public static class SortHelper
   {
      /// <summary>
      /// Returns false when the user cancels a point or curve prompt or the sort method is not
      /// handled. The reversal still runs in those cases, so the list can be reversed without
      /// having been sorted.
      /// </summary>
      public static bool SortObjects(List<Entity> entities)
      {
         bool result = TrySortObjects(entities);

         if (SettingsWindowViewModel.Instance.CurrentConfiguration.IsReverseSorting)
            entities.Reverse();

         return result;
      }

      private static bool TrySortObjects(List<Entity> entities)
      {
         UserConfiguration config = SettingsWindowViewModel.Instance.CurrentConfiguration;

         // Each case returns true once the list is sorted. A value with no case falls through to
         // the false at the end.
         switch(config.SortMethod)
         {
            case solnoriaNumbering.Enum.SortMethod.SortByX:
               {
                  SortByVector(entities, Teigha.Geometry.Vector3d.XAxis);
                  return true;
               }

            case solnoriaNumbering.Enum.SortMethod.SortByY:
               {
                  SortByVector(entities, Teigha.Geometry.Vector3d.YAxis);
                  return true;
               }

            case solnoriaNumbering.Enum.SortMethod.SortByDirection:
               {
                  // can absolutely say, that vector has no flag IsValidExit,
                  // because GetVectorFromUser method uses PromptAngleOptions, not 
                  // PromptPointOption or some opts which using IsValidExit
                  Teigha.Geometry.Vector3d vector = SelectionHelper.GetVectorFromUser();

                  SortByVector(entities, vector);
                  return true;
               }

            case solnoriaNumbering.Enum.SortMethod.SortByPointDistance:
               {
                  if(!SelectionHelper.GetPointFromUser(out Teigha.Geometry.Point3d point))
                     return false;

                  SortByPointDistance(entities, point);
                  return true;
               }

            case solnoriaNumbering.Enum.SortMethod.SortByCurveDistance:
               {
                  if(!SelectionHelper.GetCurveFromUser(out Teigha.DatabaseServices.Curve projectionCurve, false))
                     return false;

                  SortByCurve(entities, projectionCurve);
                  return true;
               }

            // With the layout filter off, the list stays empty and the comparer falls back to
            // layout tab order. With the filter on, only entries whose IsChecked equals true are
            // kept, in LayoutData order, and that order decides the sort.
            case solnoriaNumbering.Enum.SortMethod.SortByLayout:
               {
                  List<string> layouts = new List<string>();

                  if(config.IsLayoutFilterEnabled)
                     layouts = config.LayoutData.Select(d => d).Where(l => l.IsChecked == true).Select(l => l.Name).ToList();

                  SortByLayout(entities, layouts);
                  return true;
               }
         }

         return false;
      }

      private static void SortByVector(List<Entity> entities, Teigha.Geometry.Vector3d vector)
      {
         EntityPositionOnVectorComparer comparer = new EntityPositionOnVectorComparer(vector);
         entities.Sort(comparer);
      }

      private static void SortByCurve(List<Entity> entities, Teigha.DatabaseServices.Curve curve)
      {
         EntityPositionCurveComparer comparer = new EntityPositionCurveComparer(curve);
         entities.Sort(comparer);
      }

      private static void SortByPointDistance(List<Entity> entities, Teigha.Geometry.Point3d point)
      {
         EntityPositionPointDistanceComparer comparer = new EntityPositionPointDistanceComparer(point);
         entities.Sort(comparer);
      }

      private static void SortByLayout(List<Entity> entities, List<string> sortedLayouts)
      {
         EntityLayoutComparercs comparer = new EntityLayoutComparercs(sortedLayouts);
         entities.Sort(comparer);
      }
   }
}
