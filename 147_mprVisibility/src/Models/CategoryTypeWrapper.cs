/*
 * Groups category wrappers into one tree node per category type (model, annotation or analytical
 * model), with the node's name and template messages taken from localized strings. AddCategory
 * makes this node the parent of a category and of its direct subcategories, then stores the
 * category in a private list. That list is exposed read-only. The node's own visibility is not
 * kept in step with its children by itself: callers must run
 * ChangeIsVisibleOnCurrentViewByCategories after the children's visibility changes. The template
 * message and the edit flag are recomputed on every read from the global view-template behavior
 * setting. Equality and hashing use only the category type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia;
using ModPlusAPI;
using mprVisibility.Contexts;
using mprVisibility.Enums;

namespace mprVisibility.Models
{
    internal class CategoryTypeWrapper : BaseVisItem, IEquatable<CategoryTypeWrapper>
    {
        /// <summary>
        /// Backing list for Categories. Only AddCategory adds to it, so every stored category has
        /// its Parent set.
        /// </summary>
        private readonly List<CategoryWrapper> _categories;
        private bool _isVisibleMessageAboutTemplate;

        public CategoryTypeWrapper(CategoryType categoryType)
            : base(GetName(categoryType))
        {
            CategoryType = categoryType;
            _categories = new List<CategoryWrapper>();
            // The read-only wrapper is a live view over _categories, so categories added later
            // still appear through Categories.
            Categories = new ReadOnlyCollection<CategoryWrapper>(_categories);
        }

        public CategoryType CategoryType { get; }

        public IReadOnlyCollection<CategoryWrapper> Categories { get; }

        /// <summary>
        /// Иконка на узле для отображения сообщения о том, что для вида назначен шаблон отображения
        /// </summary>
        /// <remarks>Иконка отображается под конкретный тип режима и только при условии, что для вида назначен шаблон отображения видимости</remarks>
        public bool IsVisibleMessageAboutTemplate
        {
            get => _isVisibleMessageAboutTemplate;
            // There is no equal-value check, so assigning the same value still raises
            // notifications. The two extra notifications are needed because MessageAboutTemplate
            // and IsEnabledViewChange are computed from this flag and the bound UI would not
            // refresh them otherwise.
            set
            {
                _isVisibleMessageAboutTemplate = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MessageAboutTemplate));
                OnPropertyChanged(nameof(IsEnabledViewChange));
            }
        }

        /// <summary>
        /// The text is chosen by two keys: the template behavior setting and CategoryType. There
        /// are three texts for each of the three behaviors. A behavior or category type not listed
        /// falls through and throws ArgumentOutOfRangeException.
        /// </summary>
        public string MessageAboutTemplate
        {
            get
            {
                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.EnableTemporaryMode)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31-2"),
                        CategoryType.Annotation => Language.GetItem("t32-2"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33-2"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.ChangeTemplate)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31"),
                        CategoryType.Annotation => Language.GetItem("t32"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                if (MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                {
                    return CategoryType switch
                    {
                        CategoryType.Model => Language.GetItem("t31-3"),
                        CategoryType.Annotation => Language.GetItem("t32-3"),
                        CategoryType.AnalyticalModel => Language.GetItem("t33-3"),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Флаг доступности изменения видимости относительно текущего режима работы с шаблонами
        /// </summary>
        public bool IsEnabledViewChange
        {
            get
            {
                // Editing is blocked only when both conditions hold. For example, a view with a
                // template in ChangeTemplate or EnableTemporaryMode mode still returns true, and
                // DisableModification without the template message also returns true.
                if (IsVisibleMessageAboutTemplate && 
                    MainContext.Instance.SettingsContext.ViewWithTemplateBehavior == ViewWithTemplateBehavior.DisableModification)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Добавить категорию
        /// </summary>
        /// <param name="categoryWrapper">Переносчик категории</param>
        public void AddCategory(CategoryWrapper categoryWrapper)
        {
            // Subcategories get this type node as their Parent, not their own category. Deeper
            // subcategory levels are not touched here.
            categoryWrapper.Parent = this;
            foreach (var item in categoryWrapper.SubCategories)
            {
                item.Parent = this;
            }

            _categories.Add(categoryWrapper);
        }

        public void ChangeIsVisibleOnCurrentViewByCategories()
        {
            // The node is visible if any category, or any direct subcategory of one, is visible.
            // For example, all categories hidden with one visible subcategory gives true. An empty
            // list gives false.
            IsVisibleOnCurrentView = Categories.Any(
                c => c.IsVisibleOnCurrentView || c.SubCategories.Any(sc => sc.IsVisibleOnCurrentView));
        }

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

        /// <summary>
        /// Two wrappers with the same CategoryType are equal even if they hold different
        /// categories.
        /// </summary>
        public bool Equals(CategoryTypeWrapper other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return CategoryType == other.CategoryType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CategoryTypeWrapper)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's integer value. This matches Equals, which compares only
            // CategoryType.
            return (int)CategoryType;
        }
    }
}
