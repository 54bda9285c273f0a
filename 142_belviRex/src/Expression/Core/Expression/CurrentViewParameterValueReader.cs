using Autodesk.Revit.DB;

namespace Expression.Core.Expression
{
    /// <summary>
    /// Provides a delegate for reading the parameter from current view
    /// </summary>
    /// <param name="parameterIdentifier">The identifier of parameter</param>
    public delegate string CurrentViewParameterValueReader(string parameterIdentifier);
}
