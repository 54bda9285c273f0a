/*
 * Opens an Open Packaging Conventions package from a stream and loads each Word main document,
 * header, footer, footnotes, endnotes and comments part as an XDocument. It then exposes those
 * documents for enumeration and editing. Instances come only from Open, which loads the parts
 * right after construction. Dispose writes every loaded document back over its part and then
 * closes the package, so edits to the enumerated documents are saved only through Dispose.
 */
namespace ModPlusAPI.IO.Office.Word.FindAndReplace
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Packaging;
    using System.Linq;
    using System.Xml.Linq;

    internal sealed class XDocumentCollection : IEnumerable<XDocument>, IDisposable
    {
        private readonly Package _package;
        private readonly List<KeyValuePair<PackagePart, XDocument>> _packageDocuments;

        private XDocumentCollection(Package package)
        {
            _package = package;
            _packageDocuments = new List<KeyValuePair<PackagePart, XDocument>>();
        }

        private void LoadDocuments()
        {
            // Parts with any other content type are never loaded, and Dispose leaves them
            // untouched.
            var parts = _package.GetParts().Where(p => IsSupportedPart(p.ContentType));
            foreach (var part in parts)
            {
                // The read stream closes as soon as the XML is parsed. The document stays in
                // memory, paired with its part so it can be written back.
                using (Stream stream = part.GetStream(FileMode.Open, FileAccess.Read))
                {
                    _packageDocuments.Add(new KeyValuePair<PackagePart, XDocument>(part, XDocument.Load(stream)));
                }
            }
        }

        private void SaveDocuments()
        {
            foreach (KeyValuePair<PackagePart, XDocument> partDocumentPair in _packageDocuments)
            {
                // FileMode.Create replaces the part's old content entirely. Every loaded document
                // is rewritten, even one that was not changed.
                using (Stream stream = partDocumentPair.Key.GetStream(FileMode.Create, FileAccess.Write))
                {
                    partDocumentPair.Value.Save(stream);
                }
            }
        }

        public IEnumerator<XDocument> GetEnumerator()
        {
            // Yields the same in-memory documents in load order, so changes made through them are
            // what SaveDocuments writes.
            return _packageDocuments.Select(pd => pd.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            // Saving must come before Close, because the parts cannot be written once the package
            // is closed.
            SaveDocuments();
            _package.Close();
        }

        // Открывает пакет из потока и загружает поддерживаемые документы
        public static XDocumentCollection Open(Stream stream)
        {
            // Read-write access is needed because Dispose writes back into this same stream.
            var dc = new XDocumentCollection(Package.Open(stream, FileMode.Open, FileAccess.ReadWrite));
            dc.LoadDocuments();
            return dc;
        }

        private static bool IsSupportedPart(string contentType)
        {
            // Exact, case-sensitive string comparisons; a content type written differently or
            // carrying parameters is not recognised.
            return contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml" ||
                   contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml" ||
                   contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.footer+xml" ||
                   contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.footnotes+xml" ||
                   contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.endnotes+xml" ||
                   contentType == "application/vnd.openxmlformats-officedocument.wordprocessingml.comments+xml";
        }
    }
}
