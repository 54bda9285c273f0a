/*
 * Writes numbering strings into table cells, following the table numeration and replacement
 * methods in the current user configuration. The Apply methods walk a row, a column, one cell or a
 * rectangular range, starting from hit-test positions. Each write goes through a single helper
 * that replaces, prepends or appends text. A merged cell is always written through its top-left
 * cell and takes one string for the whole merge. The counting methods give the row or column
 * count, or the cell count of a range.
 */
using System;
using System.Collections.Generic;

using solnoriaNumbering.Comparers;
using solnoriaNumbering.Enum;

using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace solnoriaNumbering.Helpers
{
   public static class TableHelper
   {
      /// <summary>
      /// Horizontal gives the column count and Vertical the row count of the whole table, whatever
      /// the start cell. Range and pick methods give 0.
      /// </summary>
      public static int GetMaximumNumberOfIterationsForTable(Table table)
      {
         UserConfiguration config = SettingsWindowViewModel.Instance.CurrentConfiguration;

         int numberOfIterations;

         switch (config.TableNumerationMethod)
         {
            case TableNumerationMethod.Horizontal:
               numberOfIterations = table.Columns.Count;
               break;
            case TableNumerationMethod.Vertical:
               numberOfIterations = table.Rows.Count;
               break;
            default:
               numberOfIterations = 0;
               break;
         }

         return numberOfIterations;
      }

      /// <summary>
      /// Counts the cells in the rectangle spanned by the two hit cells, inclusive and in either
      /// direction. Merged cells count one by one, so the result is an upper bound on the strings
      /// ApplyNumberingToRange uses. Example: rows 4 and 2 with columns 1 and 3 give 3 × 3 = 9.
      /// </summary>
      public static int GetMaximumNumberOfIterationsForTable(Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
      {
         int maxRow = Math.Max(startHitInfo.Row, endHitInfo.Row);
         int minRow = Math.Min(startHitInfo.Row, endHitInfo.Row);

         int maxCol = Math.Max(startHitInfo.Column, endHitInfo.Column);
         int minCol = Math.Min(startHitInfo.Column, endHitInfo.Column);

         // columnDifference holds the number of rows and rowDifference the number of columns; only
         // their product is used.
         int columnDifference = maxRow - minRow + 1;
         int rowDifference = maxCol - minCol + 1;

         return columnDifference * rowDifference;
      }

      /// <summary>
      /// Numbers rightward along the hit row (Horizontal) or down the hit column (Vertical). It
      /// stops at the table edge or when the strings run out. Any other method writes nothing.
      /// </summary>
      public static void ApplyNumberingToTable(List<string> iteratedStrings, Table table, TableHitTestInfo hitInfo)
      {
         UserConfiguration config = SettingsWindowViewModel.Instance.CurrentConfiguration;

         int currentIterOffset = 0;

         if (config.TableNumerationMethod == TableNumerationMethod.Horizontal)
         {
            int startRowIndex = hitInfo.Row;

            int endColIndex = table.Columns.Count;
            for (int currentCol = hitInfo.Column; currentCol < endColIndex; currentCol++, currentIterOffset++)
            {
               if(currentIterOffset >= iteratedStrings.Count)
                  return;

               Cell cell = table.Cells[startRowIndex, currentCol];

               CellRange mergedRange = cell.GetMergeRange();

               // Setting currentCol to the merge's right column lets the loop increment step past
               // the whole merge, so the merge takes one string. Example: starting at column 1
               // with columns 1–2 merged, string 0 goes to the merge and string 1 to column 3.
               if (mergedRange != null)
               {
                  int mergedRowAddition = mergedRange.RightColumn;
                  currentCol = mergedRowAddition;
                  cell = mergedRange.TopLeft;
               }

               ApplyNumberingTextToCell(cell, iteratedStrings[currentIterOffset]);
            }
         }
         else if (config.TableNumerationMethod == TableNumerationMethod.Vertical)
         {
            int startColIndex = hitInfo.Column;

            int endRowIndex = table.Rows.Count;
            for (int currentRow = hitInfo.Row; currentRow < endRowIndex; currentRow++, currentIterOffset++)
            {
               if(currentIterOffset >= iteratedStrings.Count)
                  return;

               Cell cell = table.Cells[currentRow, startColIndex];

               CellRange mergedRange = cell.GetMergeRange();

               // Same as the horizontal case, but BottomRow makes the next iteration start below
               // the merge.
               if (mergedRange != null)
               {
                  int mergedColAddition = mergedRange.BottomRow;
                  currentRow = mergedColAddition;
                  cell = mergedRange.TopLeft;
               }

               ApplyNumberingTextToCell(cell, iteratedStrings[currentIterOffset]);
            }
         }
      }

      /// <summary>
      /// Writes one string to the hit cell, or to the top-left cell of the merge that contains it.
      /// </summary>
      public static void ApplyNumberingToCell(string iteratedString, Table table, TableHitTestInfo hitInfo)
      {
         int startRowIndex = hitInfo.Row;
         int startColIndex = hitInfo.Column;

         Cell cell = table.Cells[startRowIndex, startColIndex];

         CellRange mergedRange = cell.GetMergeRange();

         if (mergedRange != null)
            cell = mergedRange.TopLeft;

         ApplyNumberingTextToCell(cell, iteratedString);
      }

      /// <summary>
      /// iteratedStrings must hold at least one string per distinct cell or merge in the range. It
      /// is indexed without a bounds check, so the List indexer throws if it runs short.
      /// </summary>
      public static void ApplyNumberingToRange(List<string> iteratedStrings, Table table, TableHitTestInfo startHitInfo, TableHitTestInfo endHitInfo)
      {
         UserConfiguration config = SettingsWindowViewModel.Instance.CurrentConfiguration;

         int startRow = startHitInfo.Row;
         int startCol = startHitInfo.Column;

         int endRow = endHitInfo.Row;
         int endCol = endHitInfo.Column;

         // get booleans whether the sides are normally or backwards
         bool isColumnsIncrementing = startCol <= endCol;
         // Each axis steps from the start cell toward the end cell, so numbering begins at
         // startHitInfo's corner. Example: start (3,2) to end (1,0) visits rows 3, 2, 1 and
         // columns 2, 1, 0.
         bool isRowsIncrementing = startRow <= endRow;

         // find out how many inner count loop iterations we need to do
         int iterCountColumn = Math.Abs(endRow - startRow) + 1;
         // iterCountColumn holds the number of rows in the range and iterCountRow the number of
         // columns.
         int iterCountRow = Math.Abs(endCol - startCol) + 1;

         // Ranges already numbered. A later cell inside one of them is skipped without using a
         // string, so each merge is numbered once, at its first visit.
         List<CellRange> mergedRanges = new List<CellRange>();

         int currentIterOffset = 0;

         if (config.TableNumerationMethod == TableNumerationMethod.RangeHorizontalFirst)
         {
            // The outer loop runs over rows and the inner over columns, so the range fills row by
            // row.
            for (int currentIteration = 0; currentIteration != iterCountColumn; currentIteration++)
            {
               for (int currentIteration2 = 0; currentIteration2 != iterCountRow; currentIteration2++)
               {
                  int curRow = isRowsIncrementing ? startRow + currentIteration : startRow - currentIteration;
                  int curCol = isColumnsIncrementing ? startCol + currentIteration2 : startCol - currentIteration2;

                  Cell cell = table.Cells[curRow, curCol];

                  if (IsCellInsideRanges(mergedRanges, cell))
                     continue;

                  CellRange mergedRange = cell.GetMergeRange();

                  if (mergedRange != null)
                  {
                     cell = mergedRange.TopLeft;
                  }
                  else
                  {
                     mergedRange = CellRange.Create(table, cell.Row, cell.Column, cell.Row, cell.Column);
                  }

                  ApplyNumberingTextToCell(cell, iteratedStrings[currentIterOffset]);
                  mergedRanges.Add(mergedRange);

                  currentIterOffset++;
               }
            }
         }
         else if (config.TableNumerationMethod == TableNumerationMethod.RangeVerticalFirst)
         {
            // The outer loop runs over columns and the inner over rows, so the range fills column
            // by column.
            for (int currentIteration = 0; currentIteration != iterCountRow; currentIteration++)
            {
               for (int currentIteration2 = 0; currentIteration2 != iterCountColumn; currentIteration2++)
               {
                  int curRow = isRowsIncrementing ? startRow + currentIteration2 : startRow - currentIteration2;
                  int curCol = isColumnsIncrementing ? startCol + currentIteration : startCol - currentIteration;

                  Cell cell = table.Cells[curRow, curCol];

                  if (IsCellInsideRanges(mergedRanges, cell))
                     continue;

                  CellRange mergedRange = cell.GetMergeRange();

                  if (mergedRange != null)
                  {
                     cell = mergedRange.TopLeft;
                  }
                  else
                  {
                     mergedRange = CellRange.Create(table, cell.Row, cell.Column, cell.Row, cell.Column);
                  }

                  ApplyNumberingTextToCell(cell, iteratedStrings[currentIterOffset]);
                  mergedRanges.Add(mergedRange);

                  currentIterOffset++;
               }
            }
         }
      }

      /// <summary>
      /// Tests the cell against each recorded range in turn, with inclusive bounds. The cost grows
      /// with the number of cells already numbered.
      /// </summary>
      private static bool IsCellInsideRanges(List<CellRange> ranges, Cell cell)
      {
         foreach (CellRange item in ranges)
         {
            int leftColumn = item.LeftColumn;
            int rightColumn = item.RightColumn;
            int topRow = item.TopRow;
            int bottomRow = item.BottomRow;

            bool result = cell.Column <= rightColumn && cell.Column >= leftColumn && cell.Row <= bottomRow && cell.Row >= topRow;

            if (result)
               return true;
         }

         return false;
      }

      /// <summary>
      /// With existing text "A" and string "1", ReplaceAll leaves "1", AppendToStart gives "1A" and
      /// AppendToEnd gives "A1". A method with no case leaves the cell unchanged.
      /// </summary>
      private static void ApplyNumberingTextToCell(Cell cell, string text)
      {
         UserConfiguration config = SettingsWindowViewModel.Instance.CurrentConfiguration;

         switch(config.ReplacementMethod)
         {
            case ReplacementMethod.ReplaceAll:
               cell.TextString = text;
               break;
            case ReplacementMethod.AppendToStart:
               cell.TextString = text + cell.TextString;
               break;
            case ReplacementMethod.AppendToEnd:
               cell.TextString = cell.TextString + text;
               break;
         }
      }
   }
}
