/*
 * Copies color fill schemes one at a time through the base Copy. A duplicate is a target scheme
 * with the same name and category, and ColorSchemesDuplicateAction decides what happens to it.
 * When there is no duplicate, or it is not replaced, the whole scheme is copied. On replace,
 * nothing is done if the contents already match. Otherwise the existing scheme's content is
 * replaced, and a failed replacement is reported as a skip.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprCopyElementsToOpenDocuments.Helpers;
using mprCopyElementsToOpenDocuments.Models;
using ModPlusAPI;

namespace mprCopyElementsToOpenDocuments.Copying.Strategies.Impl
{
    public class ColorFillSchemeCopyStrategy : CopyStrategyBase<ColorFillScheme>
    {
        /// <inheritdoc />
        public override void CopyBatch(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            IEnumerable<(BrowserItem BrowserItem, Element Element)> elements,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            foreach (var element in elements)
            {
                Copy(originalDocument, targetDocument, element, copyPasteOptions, settings);
            }
        }

        /// <inheritdoc />
        protected override void CopyInner(
            RevitDocument originalDocument,
            RevitDocument targetDocument,
            ColorFillScheme scheme,
            CopyPasteOptions copyPasteOptions,
            TabSettings settings)
        {
            var existingScheme = ColorFillSchemeCopyHelper.FindByNameAndCategory(
                targetDocument.Document,
                scheme.Name,
                scheme.CategoryId);

            var needReplace = CheckNeedReplace(
                () => existingScheme != null,
                settings.ColorSchemesDuplicateAction,
                string.Format(Language.GetItem("colorSchemeExists"), scheme.Name, System.Environment.NewLine));

            // This branch also runs when a duplicate exists but needReplace is false, which is
            // possible only for action values other than Abort, Ask and Replace. In that case the
            // scheme is copied alongside the existing one.
            if (existingScheme == null || !needReplace)
            {
                ColorFillSchemeCopyHelper.CopyScheme(
                    originalDocument.Document,
                    scheme.Id,
                    targetDocument.Document,
                    copyPasteOptions);
                return;
            }

            // Identical content counts as success, and the target is left untouched.
            if (ColorFillSchemeCopyHelper.HasSameContent(
                    originalDocument.Document, scheme,
                    targetDocument.Document, existingScheme))
                return;

            if (ColorFillSchemeCopyHelper.ReplaceContent(
                    originalDocument.Document, targetDocument.Document,
                    scheme, existingScheme, copyPasteOptions))
                return;

            // ReplaceContent returned false, so the element is logged as skipped and the
            // transaction is rolled back.
            throw new SkippedException();
        }
    }
}
