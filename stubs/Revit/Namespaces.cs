// Stand-in of the Revit API for running the add-ins here: the namespaces that the add-ins import and that hold
// no type they call.
namespace Autodesk.Revit.DB.PointClouds { internal static class NamespaceHolder { } }
namespace Autodesk.Revit.DB.Analysis { internal static class NamespaceHolder { } }
namespace Autodesk.Internal.Windows { internal static class NamespaceHolder { } }
