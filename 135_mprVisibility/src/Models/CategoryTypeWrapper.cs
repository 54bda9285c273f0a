/*
 * Top-level tree group for one Revit category type (model, annotation or analytical), holding its
 * categories and a template notice. AddCategory attaches categories and re-parents them, and
 * ChangeIsVisibleOnCurrentViewByCategories then derives the group's own visibility from them. The
 * notice text and whether view changes are allowed both depend on the ViewWithTemplateBehavior
 * setting, which is read from MainContext each time those properties are evaluated. Equality and
 * hashing use only the category type, so two groups for the same type compare equal whatever they
 * contain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using mprVisibility.Contexts;
using mprVisibility.Enums;

namespace mprVisibility.Models
{
    internal class CategoryTypeWrapper : BaseVisItem, IEquatable<CategoryTypeWrapper>
    {
        private readonly List<CategoryWrapper> _categories;
        private bool _isVisibleMessageAboutTemplate;

        public CategoryTypeWrapper(CategoryType categoryType)
            : base(GetName(categoryType))
        {
            CategoryType = categoryType;
            _categories = new List<CategoryWrapper>();
            Categories = new ReadOnlyCollection<CategoryWrapper>(_categories);
        }

        public CategoryType CategoryType { get; }
        public IReadOnlyCollection<CategoryWrapper> Categories { get; }

        public bool IsVisibleMessageAboutTemplate
        {
            get => _isVisibleMessageAboutTemplate;
            set
            {
                // Raises change notices for the two dependent properties as well, and does so on
                // every assignment, even when the value is unchanged.
                _isVisibleMessageAboutTemplate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MessageAboutTemplate));
                OnPropertyChanged(nameof(IsEnabledViewChange));
            }
        }

        public string MessageAboutTemplate
        {
            get
            {
                // Each behavior picks its own set of localized keys per category type; a type
                // outside the three handled ones throws.
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.EnableTemporaryMode)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31-2"),
                        CategoryType.Annotation => Language.GetItem("t32-2"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33-2"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.ChangeTemplate)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31"),
                        CategoryType.Annotation => Language.GetItem("t32"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior ==
                    ViewWithTemplateBehavior.DisableModification)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31-3"),
                        CategoryType.Annotation => Language.GetItem("t32-3"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33-3"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                // Reached only for a behavior value that none of the three checks above covers.
                throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsEnabledViewChange
        {
            get
            {
                // Editing is blocked only when the notice is shown and the setting is
                // DisableModification; for example, a shown notice under ChangeTemplate still
                // yields true.
                if (IsVisibleMessageAboutTemplate &&
                    MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return false;
                return true;
            }
        }

        public void AddCategory(CategoryWrapper categoryWrapper)
        {
            // After this call, each subcategory's Parent is this group rather than the category
            // that contains it.
            categoryWrapper.Parent = this;
            foreach (var subCategory in categoryWrapper.SubCategories)
            {
                subCategory.Parent = this;
            }

            _categories.Add(categoryWrapper);
        }

        public void ChangeIsVisibleOnCurrentViewByCategories()
        {
            // True when any category or any of its direct subcategories is visible. With no
            // categories, Any returns false, so an empty group reads as hidden.
            IsVisibleOnCurrentView =
                Categories.Any(c => c.IsVisibleOnCurrentView || c.SubCategories.Any(sc => sc.IsVisibleOnCurrentView));
        }

        /// <summary>
        /// Runs as the base constructor argument, before the instance exists, so it has to be
        /// static.
        /// </summary>
        private static string GetName(CategoryType categoryType)
        {
            return categoryType switch
            {
                CategoryType.Model => Language.GetItem("t24"),
                CategoryType.Annotation => Language.GetItem("t25"),
                CategoryType.AnalyticalModel => Language.GetItem("t26"),
                _ => throw new ArgumentOutOfRangeException(nameof(categoryType), categoryType, null)
            };
        }

        public bool Equals(CategoryTypeWrapper other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Identity is the category type alone; names and contents are ignored.
            return CategoryType == other.CategoryType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so a derived instance never equals a base one
            // through this overload.
            if (obj.GetType() != GetType())
                return false;
            return Equals((CategoryTypeWrapper)obj);
        }

        public override int GetHashCode()
        {
            // Uses the enum value as the hash, which matches Equals comparing only CategoryType.
            return (int)CategoryType;
        }
    }
}
