/*
 * Three scopes: selected element, active view, or whole project.
 */
namespace dalnoRex.Enums
{
    public enum ScopeType
    {
        SelectedElement,
        InActiveView,
        InProject
    }
}
