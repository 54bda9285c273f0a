// Stand-in of ModPlusStyle: namespaces that some add-ins import (using) but take no type from; each holds
// one internal marker type so that the import compiles.
namespace ModPlusStyle.Common
{
    internal static class NamespaceMarker
    {
    }
}

namespace ModPlusStyle.Interfaces
{
    internal static class NamespaceMarker
    {
    }
}

namespace ModPlusStyle.Messages
{
    internal static class NamespaceMarker
    {
    }
}
