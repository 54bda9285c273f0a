/*
 * Wraps a title block family type used to create new sheets, with a flag and a display name.
 */
using Autodesk.Revit.DB;

namespace mprSheetCopy.Models
{
    /// <summary>
    /// Title block (FamilySymbol) for creating new sheets
    /// </summary>
    public class TitleBlock
    {
        public TitleBlock(bool current, FamilySymbol familySymbol, string name = null)
        {
            Current = current;
            // A null or empty name falls back to the family type's own Name.
            Name = !string.IsNullOrEmpty(name) ? name : familySymbol.Name;
            FamilySymbol = familySymbol;
        }

        public bool Current { get; }

        public string Name { get; }

        public FamilySymbol FamilySymbol { get; }
    }
}
