/*
 * Describes, per handler kind, which Revit category of elements is dimensioned, under which
 * discipline filters the handler is offered, whether center and side-face dimensioning applies,
 * and what name and note to show. GetDefinition switches on a CategoryHandlerName and builds a
 * fresh immutable definition on each call. It throws for any value it has no arm for. The
 * constructor resolves the display name, falling back to Revit's own category label, and turns a
 * missing note into an empty string. Configuration sorts its handlers by the DisplayName produced
 * here.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using mprDimByLine.Enum;
using ModPlusAPI;
using CategoryFilter = mprDimByLine.Enum.CategoryFilter;

namespace mprDimByLine.Models 
{
    /// <summary>
    /// Immutable after construction, since every property is get-only and set once in the
    /// constructor. BuiltInCategory is not a unique key. Several handler names share one category:
    /// walls and curtain walls, the three rebar kinds, the two duct kinds, the two line kinds, and
    /// both foundation kinds. Code that must tell handlers apart should therefore go by handler
    /// name or DisplayName.
    /// </summary>
    public class CategoryHandlerDefinition
    {
        /// <summary>
        /// displayName and note are optional, so most arms in GetDefinition pass only three
        /// arguments. Arms that need a note but the default name pass null for displayName
        /// explicitly, as Ramps, Windows, Doors, Levels and ReferenceLines do.
        /// </summary>
        public CategoryHandlerDefinition(
            IEnumerable<CategoryFilter> categoriesFilter,
            BuiltInCategory builtInCategory,
            bool canDimCenterAndFaces,
            string displayName = null, 
            string note = null)
        {
            // Null, empty and whitespace-only names all fall back to LabelUtils.GetLabelFor, which
            // returns the category's user-visible Revit label. For example, Walls passes no name
            // and shows Revit's label for OST_Walls, while CurtainWalls, on the same category,
            // supplies its own localized text so the two entries differ. In each group that shares
            // a category, at most one arm relies on this fallback.
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? LabelUtils.GetLabelFor(builtInCategory) : displayName;
            // Stored as given; GetDefinition passes either a small array or the five-discipline
            // list built at the top of that method.
            CategoriesFilter = categoriesFilter;
            BuiltInCategory = builtInCategory;
            // Fixed per handler kind in GetDefinition, for example true for walls, pipes and doors
            // and false for floors, grids and lines.
            CanDimCenterAndFaces = canDimCenterAndFaces;
            // Unlike DisplayName, a null note gets no fallback text and becomes an empty string,
            // so Note is never null. The Levels note joins two localized items with
            // Environment.NewLine, so a note may span several lines.
            Note = note ?? string.Empty;
        }

        /// <summary>
        /// Never null or blank, because the constructor substitutes the Revit label.
        /// </summary>
        public string DisplayName { get; }
        public BuiltInCategory BuiltInCategory { get; }
        /// <summary>
        /// Discipline filters under which this handler is listed. The five-discipline list is used
        /// for kinds that belong to no single discipline, such as parts, lines, levels, reference
        /// planes and generic models.
        /// </summary>
        public IEnumerable<CategoryFilter> CategoriesFilter { get; }
        public bool CanDimCenterAndFaces { get; }
        public string Note { get; }

        #region Definitions

        /// <summary>
        /// Nothing is cached: every call builds a new object, so two calls return distinct
        /// instances with equal values. Localized strings are fetched through Language.GetItem at
        /// call time, so they follow the language active at that moment.
        /// </summary>
        public static CategoryHandlerDefinition GetDefinition(CategoryHandlerName name)
        {
            // Built anew on each call and referenced by every arm that needs all five disciplines.
            // Only one arm runs per call, so each returned definition holds its own list instance.
            var structureArchitectureMechanicalElectricalPipingCategoryFilters =
                new List<CategoryFilter>
                {
                    CategoryFilter.Architecture,
                    CategoryFilter.Electrical,
                    CategoryFilter.Mechanical,
                    CategoryFilter.Piping,
                    CategoryFilter.Structure
                };

            // Switch expression over the handler name. Any enum value without an arm falls to the
            // discard arm and throws ArgumentOutOfRangeException carrying that value. Every new
            // CategoryHandlerName member therefore needs an arm here before a definition is
            // requested for it.
            return name switch
            {
                CategoryHandlerName.Walls => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture, CategoryFilter.Structure },
                    BuiltInCategory.OST_Walls,
                    true),
                CategoryHandlerName.CurtainWalls => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Walls,
                    false,
                    Language.GetItem("e24")),
                CategoryHandlerName.CurtainWallsPanels => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_CurtainWallPanels,
                    true),
                CategoryHandlerName.CurtainWallsMullions => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_CurtainWallMullions,
                    true),
                CategoryHandlerName.CurtainGridLines => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_CurtainGridsWall,
                    false,
                    Language.GetItem("e25"),
                    Language.GetItem("n1")),
                CategoryHandlerName.Parts => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_Parts,
                    false),
                CategoryHandlerName.Grids => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture, CategoryFilter.Structure },
                    BuiltInCategory.OST_Grids,
                    false),
                CategoryHandlerName.Columns => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Columns,
                    true),
                CategoryHandlerName.StructuralColumns => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_StructuralColumns,
                    true),
                CategoryHandlerName.Floors => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture, CategoryFilter.Structure },
                    BuiltInCategory.OST_Floors,
                    false),
                CategoryHandlerName.Roofs => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Roofs,
                    false),
                CategoryHandlerName.FoundationSlabs => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_StructuralFoundation,
                    false,
                    Language.GetItem("e29")),
                CategoryHandlerName.Ceilings => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Ceilings,
                    false),
                CategoryHandlerName.Lines => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_Lines,
                    false, 
                    Language.GetItem("e5")),
                CategoryHandlerName.DetailLines => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_Lines,
                    false, 
                    Language.GetItem("e30")),
                CategoryHandlerName.RoomSeparationLines => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_RoomSeparationLines,
                    false, 
                    Language.GetItem("e6")),
                CategoryHandlerName.Ramps => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Ramps,
                    false, 
                    null,
                    Language.GetItem("n4")),
                CategoryHandlerName.Rebar => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_Rebar,
                    true),
                CategoryHandlerName.RebarDimensions => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_Rebar,
                    false, 
                    Language.GetItem("e31")),
                CategoryHandlerName.IfcRebar => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_Rebar,
                    false,
                    Language.GetItem("e28")),
                CategoryHandlerName.Truss => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_Truss,
                    false),
                CategoryHandlerName.StructuralFraming => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_StructuralFraming,
                    true),
                CategoryHandlerName.StructuralFoundation => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_StructuralFoundation,
                    true),
                CategoryHandlerName.Duct => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Mechanical },
                    BuiltInCategory.OST_DuctCurves,
                    true,
                    Language.GetItem("e10")),
                CategoryHandlerName.RoundDuct => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Mechanical },
                    BuiltInCategory.OST_DuctCurves,
                    true,
                    Language.GetItem("e11")),
                CategoryHandlerName.Pipe => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Piping },
                    BuiltInCategory.OST_PipeCurves,
                    true),
                CategoryHandlerName.CableTray => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Electrical },
                    BuiltInCategory.OST_CableTray,
                    true),
                CategoryHandlerName.Conduit => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Electrical },
                    BuiltInCategory.OST_Conduit,
                    true),
                CategoryHandlerName.MechanicalEquipment => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Mechanical },
                    BuiltInCategory.OST_MechanicalEquipment,
                    true),
                CategoryHandlerName.DuctTerminal => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Mechanical },
                    BuiltInCategory.OST_DuctTerminal,
                    false),
                CategoryHandlerName.Windows => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Windows,
                    true,
                    null,
                    Language.GetItem("n1")),
                CategoryHandlerName.Doors => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Doors,
                    true,
                    null,
                    Language.GetItem("n1")),
                CategoryHandlerName.ReferencePlanes => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_CLines,
                    false),
                CategoryHandlerName.StairsRailing => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_StairsRailing,
                    false),
                CategoryHandlerName.GenericModel => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_GenericModel,
                    false),
                CategoryHandlerName.Levels => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_Levels,
                    false,
                    null,
                    $"{Language.GetItem("n1")}{Environment.NewLine}{Language.GetItem("n2")}"),
                CategoryHandlerName.AreaReinforcement => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_AreaRein,
                    false),
                CategoryHandlerName.PathReinforcement => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Structure },
                    BuiltInCategory.OST_PathRein,
                    false),
                CategoryHandlerName.PipeInsulations => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Piping },
                    BuiltInCategory.OST_PipeInsulations,
                    false),
                CategoryHandlerName.DuctInsulations => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Mechanical },
                    BuiltInCategory.OST_DuctInsulations,
                    false),
                CategoryHandlerName.ReferenceLines => new CategoryHandlerDefinition(
                    structureArchitectureMechanicalElectricalPipingCategoryFilters,
                    BuiltInCategory.OST_ReferenceLines,
                    false,
                    null,
                    Language.GetItem("n3")),
                CategoryHandlerName.Casework => new CategoryHandlerDefinition(
                    new[] { CategoryFilter.Architecture },
                    BuiltInCategory.OST_Casework,
                    false),
                _ => throw new ArgumentOutOfRangeException(nameof(name), name, null)
            };
        }

        #endregion
    }
}
