/*
 * Wraps a Revit category by its ElementId, taking its display name from the category name and
 * holding a child list of subcategory wrappers. The view-based constructor fills that list
 * recursively. The other constructor leaves it empty. CheckVisibility refreshes the visible flag
 * for the whole subtree from the document. Equality is by category Id.
 */
namespace mprVisibility.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using ModPlusAPI.IO;
    using Category = Autodesk.Revit.DB.Category;

    internal class CategoryWrapper : BaseVisItem, IEquatable<CategoryWrapper>
    {
        public CategoryWrapper(Category category, View view)
            : base(category.Name)
        {
            Id = category.Id;
            SubCategories = new List<CategoryWrapper>();
            // Subcategories are sorted by name with an ordinal comparer and built recursively. Any
            // whose visibility cannot be controlled in the given view is left out, together with
            // its descendants.
            foreach (Category subCategory in category.SubCategories.OfType<Category>().OrderBy(c => c.Name, new OrdinalStringComparer()))
            {
                if (!subCategory.get_AllowsVisibilityControl(view))
                    continue;
                SubCategories.Add(new CategoryWrapper(subCategory, view));
            }
        }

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
            // The category is looked up again by Id in the view's document on every call, so the
            // result reflects the current document state.
            var category = Category.GetCategory(view.Document, Id);
            IsVisibleOnCurrentView = category.get_Visible(view);
            foreach (var categoryWrapper in SubCategories)
            {
                categoryWrapper.CheckVisibility(view);
            }
        }

        public bool Equals(CategoryWrapper other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(Id, other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CategoryWrapper)obj);
        }

        public override int GetHashCode()
        {
            // The hash comes from Id, matching Equals. A null Id hashes to 0.
            return Id != null ? Id.GetHashCode() : 0;
        }
    }
}
