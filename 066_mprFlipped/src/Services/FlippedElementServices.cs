/*
 * Builds the tree of mirrored family instances for the dialog and flips back the instances the
 * user chose. GetFlippedElements collects top-level mirrored instances from the active view or the
 * whole document. It groups them by category, family and hand-flip state, each level sorted by
 * key. FixAllFamilies then flips the chosen instances inside one transaction and reports each
 * outcome to the ResultService.
 */
namespace mprFlipped.Services;

using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModPlusAPI.Enums;
using Model;
using RenbeRia;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows.Controls;

public class FlippedElementServices
{
    public IEnumerable<CategoryWrapper> GetFlippedElements(ButtonWithOptionsArgs buttonWithOptionsArgs)
    {
        var uiDocument = ModPlus.UiApplication.ActiveUIDocument;
        // A null view means the collector scans the whole document.
        var view = buttonWithOptionsArgs.Option == ButtonOption.ThisView ? uiDocument.ActiveGraphicalView : null;
        // The true argument inverts the filter, so the listed categories are excluded and every
        // other category passes.
        var categoryFilter =
            new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
                BuiltInCategory.OST_StructuralColumns,
                BuiltInCategory.OST_StructuralFraming,
                BuiltInCategory.OST_GenericAnnotation,
                BuiltInCategory.OST_DetailComponents,
                (BuiltInCategory)(-2006045)
            }, true);
        var result = new List<CategoryWrapper>();

        var elementCollector = view == null
            ? new FilteredElementCollector(uiDocument.Document)
            : new FilteredElementCollector(uiDocument.Document, view.Id);

        var cw = elementCollector
            .WhereElementIsNotElementType()
            .OfClass(typeof(FamilyInstance))
            .WherePasses(categoryFilter)
            .Cast<FamilyInstance>()
            .Where(fi => fi is { SuperComponent: null } && fi.Mirrored)
            .ToList();
        foreach (var categoryGroup in cw.GroupBy(fi => fi.Category.Name).OrderBy(g => g.Key))
        {
            var fams = new List<FamilyWrapper>();
            foreach (var familyGroup in categoryGroup.GroupBy(fi => fi.Symbol.FamilyName).OrderBy(g => g.Key))
            {
                var flipWrappers = new List<FlipWrapper>();
                // Keys are localized texts, so the order of the two flip groups follows the
                // current language.
                foreach (var flipGroup in familyGroup.GroupBy(fi => fi.HandFlipped
                             ? Language.GetItem("t9")
                             : Language.GetItem("t10")).OrderBy(g => g.Key))
                {
                    // The first instance stands for the whole group when FlipWrapper checks
                    // whether it can be flipped back.
                    flipWrappers.Add(new FlipWrapper(
                        flipGroup.Key,
                        flipGroup.FirstOrDefault(),
                        flipGroup.Select(fi => new InstanceWrapper(fi)).OrderBy(i => i.Name, new OrdinalStringComparer()).ToList()));
                }

                fams.Add(new FamilyWrapper(familyGroup.Key, flipWrappers));
            }

            result.Add(new CategoryWrapper(categoryGroup.Key, fams));
        }

        return result;
    }
    
    public void FixAllFamilies(List<InstanceWrapper> allFamilies, ResultService resultService)
    {
        var document = ModPlus.UiApplication.ActiveUIDocument.Document;
        string transName = Language.GetItem("t2");
        // Falls back to a fixed name when the localization lookup returns nothing.
        if (string.IsNullOrEmpty(transName))
            transName = "Fix flipped families";
        using (Transaction t = new Transaction(document, transName))
        {
            t.Start();

            foreach (InstanceWrapper instanceWrapper in allFamilies)
            {
                // Ids that no longer resolve to a family instance are skipped without a message.
                if (document.GetElement(instanceWrapper.Id) is FamilyInstance fi)
                {
                    if (fi.FacingFlipped)
                    {
                        if (fi.flipFacing())
                        {
                            var message = Language.GetItem("t7");
                            resultService.Add(message, fi.Id.ToString(), ResultItemType.Info);
                        }
                        else
                        {
                            var message = Language.GetItem("msg1");
                            resultService.Add(message, fi.Id.ToString(), ResultItemType.Warning);
                        }
                    }

                    // Checked independently of facing, so an instance flipped both ways gets two
                    // result entries.
                    if (fi.HandFlipped)
                    {
                        if (fi.flipHand())
                        {
                            var message = Language.GetItem("t7");
                            resultService.Add(message, fi.Id.ToString(), ResultItemType.Info);
                        }
                        else
                        {
                            var message = Language.GetItem("msg2");
                            resultService.Add(message, fi.Id.ToString(), ResultItemType.Warning);
                        }
                    }
                }
            }
            
            // On a failed commit the per-element messages are discarded and replaced by one error
            // entry.
            if (t.Commit() != TransactionStatus.Committed)
            {
                resultService.Clear();
                resultService.Add(Language.GetItem("t6"), ResultItemType.Error);
            }
        }
    }
}
