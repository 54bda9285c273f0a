/*
 * Orders entities by the layout that holds them. Entities with no layout come first. With no name
 * list, layouts follow tab order; otherwise they follow each layout's position in the supplied
 * name list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using solnoriaNumbering.Helpers;

using Teigha.DatabaseServices;

namespace solnoriaNumbering.Comparers
{
   public class EntityLayoutComparercs : IComparer<DBObject>
   {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      private List<string> _sortedLayoutNames;

      public EntityLayoutComparercs(List<string> sortedLayoutNames)
      {
         _sortedLayoutNames = sortedLayoutNames;
      }

      public int Compare(DBObject entity1, DBObject entity2)
      {
         Layout layout1 = EntityHelper.GetTextObjectsLayout(entity1);
         Layout layout2 = EntityHelper.GetTextObjectsLayout(entity2);

         if (layout1 == null && layout2 == null)
            return 0;
         else if (layout1 == null)
            return -1;
         else if (layout2 == null)
            return 1;

         else if (_sortedLayoutNames == null || _sortedLayoutNames.Count == 0)
            return layout1.TabOrder.CompareTo(layout2.TabOrder);

         else
         {
            // A layout missing from the list gets index -1 and so sorts ahead of listed ones. With
            // the list {"B","A"}, an entity on A (index 1) follows one on B (index 0).
            int layout1index = _sortedLayoutNames.FindIndex(ln => ln == layout1.LayoutName);
            int layout2index = _sortedLayoutNames.FindIndex(ln => ln == layout2.LayoutName);

            if(layout1index == -1 && layout2index == -1)
               return 0;
            else if(layout1index == -1)
               return -1;
            else if(layout2index == -1)
               return 1;

            else return layout1index.CompareTo(layout2index);
         }
      }

   }
}
