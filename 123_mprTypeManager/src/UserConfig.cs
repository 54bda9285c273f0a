/*
 * Holds a user's chosen column names, starting as an empty list.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprTypeManager
{
    public class UserConfig
    {
        public List<string> Columns { get; set; } = new List<string>();
    }
}
