/*
 * Looks up resources through a stack of dictionaries layered over its own entries. GetDirectObject
 * searches from the most recently pushed dictionary back to the first, skips null entries, and
 * falls back to its own contents. Push and Pop must be paired, and Pop on an empty stack throws.
 * Because the method is declared with new rather than override, a call made through a
 * PdfDictionary reference uses the base lookup.
 */
using System.Collections.Generic;
using iTextSharp.text.pdf;

#pragma warning disable 1591
namespace mideDor.Services.PdfActions.Utils
{
    public class PdfResourceDictionary : PdfDictionary
    {
        private readonly List<PdfDictionary> _resourceStack = new List<PdfDictionary>();

        public PdfResourceDictionary()
        {
        }

        public void Push(PdfDictionary resources)
        {
            _resourceStack.Add(resources);
        }

        public void Pop()
        {
            _resourceStack.RemoveAt(_resourceStack.Count - 1);
        }

        public new PdfObject GetDirectObject(PdfName key)
        {
            for (var i = _resourceStack.Count - 1; i >= 0; i--)
            {
                var resources = _resourceStack[i];

                if (resources == null)
                    continue;

                var resource = resources.GetDirectObject(key);
                if (resource != null)
                    return resource;
            }

            return base.GetDirectObject(key);
        }
    }
}
#pragma warning restore 1591
