/*
 * Holds the fixed catalogue of sort and filter rules for clash results, built once when the static
 * class is first used and exposed only as read-only lists. Each rule pairs a string Id with a
 * display name fetched through Language.GetItem at that moment and a delegate over a clash result.
 * Sort rules project the clash into a key, and filter rules supply an include predicate and a
 * default state. Eight sort rules and seven filter rules are defined, and every filter rule has
 * DefaultState true.
 */
using System.Collections.Generic;
using obnoTro.Enum;
using obnoTro.Model;
using FilterRule = obnoTro.Model.FilterRule;
using ModPlusAPI;

namespace obnoTro.Service
{
    /// <summary>
    /// Clash rules registry
    /// </summary>
    public static class ClashRulesRegistry
    {
        /// <summary>
        /// Sort rules
        /// </summary>
        public static IReadOnlyList<SortRule> SortRules { get; } = new List<SortRule>
        {
            new SortRule
            {
                // The id rules turn FoundElementId.Value into text and, when that id is null, fall
                // back to ObjectAttribute.Value; when both are null the key is null. Because the
                // id becomes a string, ids compare as text wherever these keys are compared as
                // strings, so "100" comes before "99". Rules named First read LeftClashObject and
                // rules named Second read RightClashObject.
                Id = "01_Name",
                DisplayName = Language.GetItem("h28"),
                KeySelector = cr => cr.Name
            },
            new SortRule
            {
                Id = "02_Status",
                DisplayName = Language.GetItem("h22"),
                KeySelector = cr => cr.Status
            },
            new SortRule
            {
                Id = "025_FirstId",
                DisplayName = Language.GetItem("h30"),
                KeySelector = cr => cr.LeftClashObject.FoundElementId?.Value.ToString() ?? cr.LeftClashObject.ObjectAttribute?.Value
            },
            new SortRule
            {
                Id = "026_SecondId",
                DisplayName = Language.GetItem("h31"),
                KeySelector = cr => cr.RightClashObject.FoundElementId?.Value.ToString() ?? cr.RightClashObject.ObjectAttribute?.Value
            },
            new SortRule
            {
                Id = "03_FirstCategory",
                DisplayName = Language.GetItem("h23"),
                KeySelector = cr => cr.LeftClashObject.FoundElementCategory
            },
            new SortRule
            {
                Id = "04_SecondCategory",
                DisplayName = Language.GetItem("h24"),
                KeySelector = cr => cr.RightClashObject.FoundElementCategory
            },
            new SortRule
            {
                Id = "05_FirstType",
                DisplayName = Language.GetItem("h25"),
                KeySelector = cr => cr.LeftClashObject.FoundElementType
            },
            new SortRule
            {
                Id = "06_SecondType",
                DisplayName = Language.GetItem("h26"),
                KeySelector = cr => cr.RightClashObject.FoundElementType
            }
        };

        /// <summary>
        /// Filter rules
        /// </summary>
        public static IReadOnlyList<FilterRule> FilterRules { get; } = new List<FilterRule>
        {
            new FilterRule
            {
                // Each IncludePredicate is false exactly for the clashes its rule is about and
                // true for all others. MarkedDone returns false for a clash marked done, and each
                // Status rule returns false for its one status. NotFoundElements returns false
                // only when neither side has a FoundElementType, so a clash with one found element
                // still passes.
                Id = "MarkedDone",
                DisplayName = Language.GetItem("h10"),
                DefaultState = true,
                IncludePredicate = cr => !cr.IsMarkedDone
            },
            new FilterRule
            {
                Id = "StatusNew",
                DisplayName = Language.GetItem("h15"),
                DefaultState = true,
                IncludePredicate = cr => cr.Status != Status.New
            },
            new FilterRule
            {
                Id = "StatusActive",
                DisplayName = Language.GetItem("h16"),
                DefaultState = true,
                IncludePredicate = cr => cr.Status != Status.Active
            },
            new FilterRule
            {
                Id = "StatusReviewed",
                DisplayName = Language.GetItem("h17"),
                DefaultState = true,
                IncludePredicate = cr => cr.Status != Status.Reviewed
            },
            new FilterRule
            {
                Id = "StatusApproved",
                DisplayName = Language.GetItem("h18"),
                DefaultState = true,
                IncludePredicate = cr => cr.Status != Status.Approved
            },
            new FilterRule
            {
                Id = "StatusResolved",
                DisplayName = Language.GetItem("h19"),
                DefaultState = true,
                IncludePredicate = cr => cr.Status != Status.Resolved
            },
            new FilterRule
            {
                Id = "NotFoundElements",
                DisplayName = Language.GetItem("h33"),
                DefaultState = true,
                IncludePredicate = cr => cr.LeftClashObject.FoundElementType != null || cr.RightClashObject.FoundElementType != null
            }
        };
    }
}
