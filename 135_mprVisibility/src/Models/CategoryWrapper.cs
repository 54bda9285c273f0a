/*
 * Wraps a Revit category or subcategory for the tree, with identity given by the category Id. The
 * view-aware constructor builds the subcategory list recursively, and CheckVisibility later
 * refreshes IsVisibleOnCurrentView for the whole subtree from that view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI.IO;

namespace mprVisibility.Models
{
    internal class CategoryWrapper : BaseVisItem, IEquatable<CategoryWrapper>
    {
        public CategoryWrapper(Category category, View view)
            : base(category.Name)
        {
            Id = category.Id;
            SubCategories = new List<CategoryWrapper>();
            // Subcategories are sorted by name with an ordinal comparer, and any whose visibility
            // the view cannot control are skipped, so the list holds only entries that can be
            // toggled.
            foreach (var subCategory in category.SubCategories
                         .OfType<Category>().OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                if (!subCategory.get_AllowsVisibilityControl(view))
                    continue;
                SubCategories.Add(new CategoryWrapper(subCategory, view));
            }
        }

        /// <summary>
        /// Leaf constructor: no subcategories are read, so the list stays empty.
        /// </summary>
        public CategoryWrapper(Category category)
            : base(category.Name)
        {
            Id = category.Id;
            SubCategories = new List<CategoryWrapper>();
        }

        public ElementId Id { get; }
        public BaseVisItem Parent { get; set; }
        public List<CategoryWrapper> SubCategories { get; }

        public void CheckVisibility(View view)
        {
            // Looks the category up again by Id in the view's document instead of holding on to
            // the Category object.
            var category = Category.GetCategory(view.Document, Id);
            IsVisibleOnCurrentView = category.get_Visible(view);
            foreach (var subCategory in SubCategories)
            {
                subCategory.CheckVisibility(view);
            }
        }

        public bool Equals(CategoryWrapper other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // ElementId overrides Equals to compare id values, so two wrappers of the same
            // category match.
            return Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((CategoryWrapper)obj);
        }

        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }
    }
}
