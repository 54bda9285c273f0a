/*
 * Builds the tag settings of an annotation configuration: only categories listed in TagCategories
 * can be added, and each added category gets a TagCategoryConfiguration holding the tag types that
 * fit it. Tag types come from the CollectorService created for the document in the constructor,
 * with the category's own tag types first and the multi-category tag types after them. Categories
 * are added either through the command or by AddCategoryConfiguration with a given state, and
 * GetState takes a snapshot of the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using elveRa.Enums;
using elveRa.Models;
using elveRa.Models.States;
using elveRa.Services;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;

namespace elveRa.ViewModels.Configurations
{
    /// <summary>
    /// Configuration of tags: each category has its own tag type (the tags of the category and the multi-category
    /// tags of the document) and placement
    /// </summary>
    public class TagConfiguration : AnnotateConfiguration
    {
        /// <summary>The tag category of each category that can be tagged</summary>
        private static readonly Dictionary<BuiltInCategory, BuiltInCategory> TagCategories = new Dictionary<BuiltInCategory, BuiltInCategory>
        {
            { BuiltInCategory.OST_Walls, BuiltInCategory.OST_WallTags },
            { BuiltInCategory.OST_Doors, BuiltInCategory.OST_DoorTags },
            { BuiltInCategory.OST_Windows, BuiltInCategory.OST_WindowTags },
            { BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralColumnTags },
            { BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_StructuralFramingTags },
            { BuiltInCategory.OST_Floors, BuiltInCategory.OST_FloorTags },
            { BuiltInCategory.OST_Rebar, BuiltInCategory.OST_RebarTags },
            { BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_PipeTags },
            { BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_DuctTags },
            { BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_GenericModelTags }
        };

        /// <summary>
        /// Created once for the document passed to the constructor; every tag type lookup goes
        /// through it, so all categories read tags from the same document.
        /// </summary>
        private readonly CollectorService _collectorService;

        public TagConfiguration(string displayName, Document doc)
            : base(displayName)
        {
            _collectorService = new CollectorService(doc);
        }

        /// <summary>
        /// Initialized for each instance from the map keys: rebar is offered with the InSection
        /// state and every other category with Normal, and the list is sorted by display name
        /// rather than by map order.
        /// </summary>
        public override List<RevitBuiltInCategory> AllowableCategories { get; } = TagCategories.Keys
            .Select(c => new RevitBuiltInCategory(c, c == BuiltInCategory.OST_Rebar ? CategorySpecifiedState.InSection : CategorySpecifiedState.Normal))
            .OrderBy(c => c.DisplayName).ToList();

        /// <summary>
        /// Expression-bodied, so each read of the property builds a new command; a failure while
        /// collecting tag types is shown in an exception box and the category is not added.
        /// </summary>
        public override ICommand AddCategoryConfigurationCommand => new RelayCommand<RevitBuiltInCategory>(category =>
        {
            try
            {
                // Added through the command, the new configuration is selected at once.
                CategoryConfigurations.Add(new TagCategoryConfiguration(category, GetTagTypes(category.BuiltInCategory)) { IsSelected = true });
            }
            catch (System.Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        });

        /// <summary>
        /// Unlike the command, this path leaves the new configuration unselected, takes the state
        /// from the caller and lets exceptions reach the caller.
        /// </summary>
        public override CategoryConfiguration AddCategoryConfiguration(BuiltInCategory builtInCategory, CategorySpecifiedState categorySpecifiedState)
        {
            var c = new TagCategoryConfiguration(new RevitBuiltInCategory(builtInCategory, categorySpecifiedState), GetTagTypes(builtInCategory));
            CategoryConfigurations.Add(c);
            return c;
        }

        public override AnnotationConfigurationState GetState()
        {
            return new TagConfigurationState
            {
                Proceed = Proceed,
                OffsetFrom = OffsetFrom,
                CategoryConfigurationStates = CategoryConfigurations.Select(c => c.GetState()).ToList()
            };
        }

        /// <summary>
        /// Tag types for a category: its own tags, then the multi-category tags
        /// </summary>
        private List<RevitElementType> GetTagTypes(BuiltInCategory builtInCategory)
        {
            // A category with no entry in TagCategories still gets a list, holding only the
            // multi-category tags.
            var tagTypes = TagCategories.TryGetValue(builtInCategory, out var tagCategory)
                ? _collectorService.GetTagTypes(tagCategory).ToList()
                : new List<FamilySymbol>();
            tagTypes.AddRange(_collectorService.GetTagTypes(BuiltInCategory.OST_MultiCategoryTags));
            return tagTypes.Select(t => new RevitElementType(ElementTypeType.Revit, t)).ToList();
        }
    }
}
