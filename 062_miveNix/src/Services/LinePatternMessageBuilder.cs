/*
 * Turns one recorded line pattern usage into a localized line for the usage report list. Message
 * chooses a resource key from usedIn.UsageKind, loads that format string through Language.GetItem
 * and fills it with the names of the view, category, subcategory, filter or element that the kind
 * refers to. Names are read with null-conditional access, and string.Format writes a null argument
 * as empty text, so a missing object leaves a blank in the message instead of throwing. The class
 * keeps no state, so one instance can format any number of usages.
 */
using System;
using RenbeRia;
using ModPlusAPI;
using miveNix.Models;

namespace miveNix.Services
{
    /// <summary>
    /// Class for build messages for list box in the usage report window
    /// </summary>
    public class LinePatternMessageBuilder
    {
        /// <summary>
        /// Create message for listbox from the current state of <paramref name="usedIn"/>
        /// </summary>
        /// <param name="usedIn">Current state of search for reassigning to default element</param>
        /// <returns>Message for report</returns>
        public string Message(LinePatternUsedIn usedIn)
        {
            // A null usage is a caller error and throws at once; the only other exception is
            // thrown by the default branch.
            if (usedIn is null) throw new ArgumentNullException(nameof(usedIn));

            string ret;

            switch (usedIn.UsageKind)
            {
                // Line style subcategories fill a single placeholder with the subcategory name.
                case LinePatternUsedIn.LinePatternUsageKind.LineStyleSubCategory:
                    ret = string.Format(Language.GetItem("lpm1"), usedIn.UsedSubCategory?.Name);
                    break;
                // Object style categories pass only the category name; the model, annotation and
                // analytical model kinds differ just by resource key.
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleModelCategory:
                    ret = string.Format(Language.GetItem("lpm2"), usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleAnnotationCategory:
                    ret = string.Format(Language.GetItem("lpm3"), usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleAnalyticalModelCategory:
                    ret = string.Format(Language.GetItem("lpm4"), usedIn.UsedCategory?.Name);
                    break;
                // Object style subcategories pass the parent category and then the subcategory, so
                // for Walls and a subcategory named Common Edges the arguments are ("Walls",
                // "Common Edges").
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleModeSubCategory:
                    ret = string.Format(Language.GetItem("lpm5"), usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleAnnotationSubCategory:
                    ret = string.Format(Language.GetItem("lpm6"), usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleAnalyticalModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm7"), usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                // An import in a family passes only the subcategory name, while an import in the
                // model passes category and subcategory.
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleImportInFamilySubCategory:
                    ret = string.Format(Language.GetItem("lpm8"), usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ObjectStyleImportInModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm9"), usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                // View override kinds put the view name first and the category second.
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideModelCategory:
                    ret = string.Format(Language.GetItem("lpm10"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideAnnotationCategory:
                    ret = string.Format(Language.GetItem("lpm11"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideAnalyticalModelCategory:
                    ret = string.Format(Language.GetItem("lpm12"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                // Template view kinds use the same arguments as the plain view kinds; only the
                // resource key tells them apart.
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideModelCategory:
                    ret = string.Format(Language.GetItem("lpm13"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideAnnotationCategory:
                    ret = string.Format(Language.GetItem("lpm14"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideAnalyticalModelCategory:
                    ret = string.Format(Language.GetItem("lpm15"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                // View override subcategories pass three arguments: view, parent category and
                // subcategory.
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm16"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideAnnotationSubCategory:
                    ret = string.Format(Language.GetItem("lpm17"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideAnalyticalModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm18"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                // Imports in a family under a view override pass the view and category names, with
                // no subcategory name.
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideImportInFamilySubCategory:
                    ret = string.Format(Language.GetItem("lpm19"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.ViewOverrideImportInModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm20"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm21"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideAnnotationSubCategory:
                    ret = string.Format(Language.GetItem("lpm22"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideAnalyticalModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm23"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                // As for plain views, a template override of an import in a family passes no
                // subcategory name.
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideImportInFamilySubCategory:
                    ret = string.Format(Language.GetItem("lpm24"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewOverrideImportInModelSubCategory:
                    ret = string.Format(Language.GetItem("lpm25"), usedIn.UsedView?.Name, usedIn.UsedCategory?.Name, usedIn.UsedSubCategory?.Name);
                    break;
                // Filter usages pass the view name and the filter element's name.
                case LinePatternUsedIn.LinePatternUsageKind.ViewFilter:
                    ret = string.Format(Language.GetItem("lpm26"), usedIn.UsedView?.Name, usedIn.UsedFilter?.Name);
                    break;
                case LinePatternUsedIn.LinePatternUsageKind.TemplateViewFilter:
                    ret = string.Format(Language.GetItem("lpm27"), usedIn.UsedView?.Name, usedIn.UsedFilter?.Name);
                    break;
                // Per-element overrides pass the view name and the overridden element's name.
                case LinePatternUsedIn.LinePatternUsageKind.ViewElement:
                    ret = string.Format(Language.GetItem("lpm28"), usedIn.UsedView?.Name, usedIn.UsedElement?.Name);
                    break;
                // A usage kind without a case here throws NotImplementedException, so a new
                // LinePatternUsageKind needs its own case and resource key.
                default:
                    throw new NotImplementedException();
            }

            return ret;
        }
    }
}
