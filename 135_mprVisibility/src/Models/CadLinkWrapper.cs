/*
 * Groups imported CAD link categories under the CAD link type they belong to. The list is exposed
 * read-only, and AddCategory is the only way to extend it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;

namespace mprVisibility.Models
{
    internal class CadLinkWrapper : BaseVisElement
    {
        private readonly List<CategoryWrapper> _subCategories;

        public CadLinkWrapper(CADLinkType element)
            : base(element, element.Name)
        {
            _subCategories = new List<CategoryWrapper>();
            SubCategories = new ReadOnlyCollection<CategoryWrapper>(_subCategories);
        }

        public IReadOnlyCollection<CategoryWrapper> SubCategories { get; }

        public void AddCategory(CategoryWrapper categoryWrapper)
        {
            // Parent is set to this link on the category and on each of its subcategories, not to
            // the category itself.
            categoryWrapper.Parent = this;
            foreach (var subCategory in categoryWrapper.SubCategories)
            {
                subCategory.Parent = this;
            }

            _subCategories.Add(categoryWrapper);
        }
    }
}
