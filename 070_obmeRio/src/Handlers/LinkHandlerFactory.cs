/*
 * Holds one Revit handler and one CAD handler and picks one of them for a LinkItem or a file path.
 * A LinkItem goes to the first handler whose CanHandle accepts it, and a path is matched by its
 * extension. Anything unmatched throws NotSupportedException with a localized message.
 */
namespace obmeRio.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Enums;
    using Models;
    using ModPlusAPI;

    public class LinkHandlerFactory
    {
        private readonly List<ILinkHandler> _handlers;

        public LinkHandlerFactory()
        {
            _handlers = new List<ILinkHandler>
            {
                new RevitLinkHandler(),
                new CadLinkHandler()
            };
        }

        public ILinkHandler GetHandler(LinkItem item)
        {
            // List order matters: the first handler that accepts the item wins.
            var handler = _handlers.FirstOrDefault(h => h.CanHandle(item));
            if (handler != null) return handler;
            throw new NotSupportedException(string.Format(Language.GetItem("handlerUnsupportedLinkTypeFormat"), item.Type));
        }

        public ILinkHandler GetHandlerByExtension(string filePath)
        {
            // The extension is lower-cased, so ".DWG" also matches. A path with no extension
            // yields "" and a null path yields null, and both reach the throwing branch.
            var ext = Path.GetExtension(filePath)?.ToLower();
            return ext switch
            {
                ".rvt" => _handlers.OfType<RevitLinkHandler>().First(),
                ".dwg" => _handlers.OfType<CadLinkHandler>().First(),
                _ => throw new NotSupportedException(string.Format(Language.GetItem("handlerUnsupportedExtensionFormat"), ext))
            };
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy.
        /// </summary>
        public IEnumerable<ILinkHandler> GetAllHandlers() => _handlers;
    }
}
