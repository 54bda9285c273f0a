// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): namespaces that the add-ins name but take nothing from.
#if NANOCAD
namespace Teigha.DatabaseServices.Filters
{
}
#endif
