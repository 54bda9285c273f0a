/*
 * Answers questions about documents relative to one host document. It tells whether a document is
 * the host, resolves a link instance id to its document, compares two documents, and checks
 * whether a path names a model linked into the host.
 */
namespace obnoTro.Service.Revit
{
    using System;
    using System.Linq;
    using Autodesk.Revit.DB;

    public class DocumentResolver
    {
        private readonly Document _hostDocument;

        public DocumentResolver(Document hostDocument)
        {
            _hostDocument = hostDocument;
        }

        public Document HostDocument => _hostDocument;

        /// <summary>
        /// Identity with the host is judged by equal hash codes, not by reference or path.
        /// </summary>
        public bool IsHost(Document document)
        {
            return document != null
                && _hostDocument != null
                && document.GetHashCode() == _hostDocument.GetHashCode();
        }

        /// <summary>
        /// A null or invalid id means the element lives in the host document itself. Otherwise the
        /// id is looked up in the host, and the result is null if the element is not a
        /// RevitLinkInstance or its link document is not available.
        /// </summary>
        public Document ResolveDocument(ElementId linkInstanceId)
        {
            if (linkInstanceId == null || linkInstanceId.Equals(ElementId.InvalidElementId))
                return _hostDocument;

            return (_hostDocument.GetElement(linkInstanceId) as RevitLinkInstance)?.GetLinkDocument();
        }

        /// <summary>
        /// Two documents match when they are the same object, or when they share a non-empty path
        /// compared ignoring case. Two different documents with empty paths never match.
        /// </summary>
        public bool IsSameDocument(Document first, Document second)
        {
            if (first == null || second == null)
                return false;

            if (ReferenceEquals(first, second))
                return true;

            var firstPath = first.PathName;
            return !string.IsNullOrEmpty(firstPath)
                && string.Equals(firstPath, second.PathName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each RevitLinkType's external reference is turned into a user-visible absolute path and
        /// compared with path, ignoring case. A link type whose reference can't be read counts as
        /// no match, and a failure of the whole query returns false.
        /// </summary>
        public bool IsLinkPathOfHost(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                return new FilteredElementCollector(_hostDocument)
                    .OfClass(typeof(RevitLinkType))
                    .Cast<RevitLinkType>()
                    .Select(type =>
                    {
                        try
                        {
                            var modelPath = type.GetExternalFileReference()?.GetAbsolutePath();
                            return modelPath == null
                                ? null
                                : ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath);
                        }
                        catch
                        {
                            return null;
                        }
                    })
                    .Any(linkPath => !string.IsNullOrEmpty(linkPath)
                        && string.Equals(linkPath, path, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }
    }
}
