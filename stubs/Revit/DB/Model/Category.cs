// Stand-in of the Revit API for running the add-ins here: categories and subcategories of a document. A
// built-in category is named from its enumeration name (OST_GenericModel: "Generic Model").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public class Category : IOwnedState
    {
        internal Dictionary<GraphicsStyleType, ElementId> LinePatterns = new Dictionary<GraphicsStyleType, ElementId>();
        internal Dictionary<GraphicsStyleType, int> LineWeights = new Dictionary<GraphicsStyleType, int>();
        internal Dictionary<long, bool> HiddenInViews = new Dictionary<long, bool>();

        internal Category(Document document, ElementId id, string name, Category parent)
        {
            Document = document;
            Id = id;
            Name = name;
            Parent = parent;
            SubCategories = new CategoryNameMap();
        }

        internal Document Document { get; }

        public ElementId Id { get; }

        public string Name { get; set; }

        public Category Parent { get; }

        public CategoryNameMap SubCategories { get; }

        public BuiltInCategory BuiltInCategory =>
            Id.Value < 0 && Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)(int)Id.Value : BuiltInCategory.INVALID;

        public CategoryType CategoryType => Parent?.CategoryType ?? TypeOf(BuiltInCategory);

        public bool AllowsBoundParameters => CategoryType == CategoryType.Model || CategoryType == CategoryType.Annotation;

        public bool IsVisibleInUI => CategoryType != CategoryType.Internal;

        public Material Material { get; set; }

        public Color LineColor { get; set; } = new Color(0, 0, 0);

        /// <summary>
        /// The view argument is ignored in this stub, and only the category type decides the
        /// answer, whereas Revit answers for the given view.
        /// </summary>
        public bool get_AllowsVisibilityControl(View view) => CategoryType != CategoryType.Internal;

        public bool get_Visible(View view) => !(HiddenInViews.TryGetValue(view.Id.Value, out var hidden) && hidden);

        public void set_Visible(View view, bool visible) => HiddenInViews[view.Id.Value] = !visible;

        public ElementId GetLinePatternId(GraphicsStyleType graphicsStyleType) =>
            LinePatterns.TryGetValue(graphicsStyleType, out var id) ? id : ElementId.InvalidElementId;

        public void SetLinePatternId(ElementId linePatternId, GraphicsStyleType graphicsStyleType) =>
            LinePatterns[graphicsStyleType] = linePatternId;

        public int? GetLineWeight(GraphicsStyleType graphicsStyleType) =>
            LineWeights.TryGetValue(graphicsStyleType, out var w) ? w : 1;

        public void SetLineWeight(int lineWeight, GraphicsStyleType graphicsStyleType) => LineWeights[graphicsStyleType] = lineWeight;

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType) =>
            Document?.AllElements().OfType<GraphicsStyle>().FirstOrDefault(s => s.GraphicsStyleCategory == this && s.GraphicsStyleType == graphicsStyleType);

        public static Category GetCategory(Document document, BuiltInCategory categoryId) =>
            document?.Settings.Categories.get_Item(categoryId);

        public static Category GetCategory(Document document, ElementId categoryId) => document?.Settings.Categories.Find(categoryId);

        public static bool IsBuiltInCategory(ForgeTypeId categoryTypeId) => GetBuiltInCategory(categoryTypeId) != BuiltInCategory.INVALID;

        public static BuiltInCategory GetBuiltInCategory(ForgeTypeId categoryTypeId)
        {
            var id = categoryTypeId?.TypeId ?? string.Empty;
            return id.StartsWith("category:") && Enum.TryParse<BuiltInCategory>(id.Substring(9), out var bic)
                ? bic
                : BuiltInCategory.INVALID;
        }

        public static ForgeTypeId GetBuiltInCategoryTypeId(BuiltInCategory categoryId) => new ForgeTypeId("category:" + categoryId);

        /// <summary>"OST_GenericModel" gives "Generic Model".</summary>
        internal static string NameOf(BuiltInCategory category)
        {
            // Names here come from the enumeration name, as in "OST_GenericModel" giving "Generic
            // Model". Revit takes category names from its own localized names, which can differ in
            // wording or number, so code that looks up a category by name may behave differently.
            var s = category.ToString();
            if (s.StartsWith("OST_"))
                s = s.Substring(4);
            return Regex.Replace(s, "(?<=[a-z])(?=[A-Z])", " ");
        }

        private static readonly string[] AnnotationNames =
        {
            "Tags", "Dimensions", "TextNotes", "GenericAnnotation", "Viewports", "Grids", "Levels", "TitleBlocks",
            "SpotElevations", "SpotCoordinates", "SpotSlopes", "RoomSeparationLines", "Lines", "DetailComponents",
            "Schedules", "RevisionClouds", "Sheets", "Views", "CLines",
        };

        /// <summary>
        /// The category type is inferred from the enumeration name: a short list of names gives
        /// Internal, a name ending in an annotation word gives Annotation, and everything else
        /// gives Model. Revit stores a fixed type for each category, so for some categories the
        /// result here can differ, and so can AllowsBoundParameters and IsVisibleInUI, which depend
        /// on it.
        /// </summary>
        internal static CategoryType TypeOf(BuiltInCategory category)
        {
            if (category == BuiltInCategory.INVALID)
                return CategoryType.Invalid;
            var name = category.ToString();
            if (name == "OST_Views" || name == "OST_Phases" || name == "OST_Materials" || name == "OST_ProjectInformation" ||
                name == "OST_RvtLinks" || name == "OST_IOSModelGroups" || name == "OST_Assemblies" || name == "OST_SheetCollections")
                return CategoryType.Internal;
            return AnnotationNames.Any(a => name.EndsWith(a)) ? CategoryType.Annotation : CategoryType.Model;
        }

        public override string ToString() => Name;
    }

    /// <summary>The categories of a document: every built-in one, made when first asked for, and their subcategories.</summary>
    public class Categories : IEnumerable, IOwnedState
    {
        internal Dictionary<long, Category> ById = new Dictionary<long, Category>();
        private readonly Document _document;

        internal Categories(Document document) => _document = document;

        public int Size => All().Count();

        public bool IsEmpty => false;

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Category this[BuiltInCategory categoryId] => get_Item(categoryId);

        public Category get_Item(BuiltInCategory categoryId) =>
            categoryId == BuiltInCategory.INVALID ? null : Find(new ElementId(categoryId));

        public Category get_Item(string name) => All().FirstOrDefault(c => c.Name == name);

        public bool Contains(string name) => get_Item(name) != null;

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory.SubCategories.Contains(name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            var sub = new Category(_document, _document.NextId(), name, parentCategory);
            ById[sub.Id.Value] = sub;
            parentCategory.SubCategories.Insert(name, sub);
            return sub;
        }

        internal Category Find(ElementId id)
        {
            if (id == null)
                return null;
            if (ById.TryGetValue(id.Value, out var category))
                return category;
            // Any negative id other than -1 makes a category, even when the enumeration does not
            // define that id, and such a category gets the name "Category " followed by the id.
            // Revit gives null for an id that is not a category of the document.
            if (id.Value < 0 && id.Value != -1)
            {
                var bic = (BuiltInCategory)(int)id.Value;
                var name = Enum.IsDefined(typeof(BuiltInCategory), bic) ? NameOf(bic) : "Category " + id.Value;
                category = new Category(_document, id, name, null);
                ById[id.Value] = category;
                return category;
            }

            return null;
        }

        private static string NameOf(BuiltInCategory bic) => Category.NameOf(bic);

        /// <summary>The top-level categories.</summary>
        private IEnumerable<Category> All()
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic != BuiltInCategory.INVALID)
                    yield return get_Item(bic);
            }
        }

        public IEnumerator GetEnumerator() => All().GetEnumerator();

        public CategoryNameMapIterator ForwardIterator() => new CategoryNameMapIterator(All().ToList());
    }

    public class CategoryNameMap : IEnumerable, IOwnedState
    {
        internal List<KeyValuePair<string, Category>> Items = new List<KeyValuePair<string, Category>>();

        public int Size => Items.Count;

        public bool IsEmpty => Items.Count == 0;

        public bool Contains(string key) => Items.Any(p => p.Key == key);

        public Category get_Item(string key) => Items.FirstOrDefault(p => p.Key == key).Value;

        public bool Insert(string key, Category item)
        {
            if (Contains(key))
                return false;
            Items.Add(new KeyValuePair<string, Category>(key, item));
            return true;
        }

        public int Erase(string key) => Items.RemoveAll(p => p.Key == key);

        public IEnumerator GetEnumerator() => Items.Select(p => p.Value).GetEnumerator();
    }

    public class CategoryNameMapIterator : IEnumerator
    {
        private readonly IList<Category> _items;
        private int _index = -1;

        internal CategoryNameMapIterator(IList<Category> items) => _items = items;

        public object Current => _items[_index];

        public bool MoveNext() => ++_index < _items.Count;

        public void Reset() => _index = -1;
    }

    public class CategorySet : System.Collections.Generic.IEnumerable<Category>
    {
        private readonly List<Category> _items = new List<Category>();

        public int Size => _items.Count;

        public bool IsEmpty => _items.Count == 0;

        public bool Contains(Category item) => _items.Any(c => c.Id == item.Id);

        public bool Insert(Category item)
        {
            if (item == null || Contains(item))
                return false;
            _items.Add(item);
            return true;
        }

        public int Erase(Category item) => _items.RemoveAll(c => c.Id == item.Id);

        public void Clear() => _items.Clear();

        public System.Collections.Generic.IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The settings of a document (its categories).</summary>
    public class DocumentSettings : IOwnedState
    {
        internal DocumentSettings(Document document) => Categories = new Categories(document);

        public Categories Categories { get; }
    }
}
