/*
 * Records one place where a line pattern is used, and can be created only through the static
 * factories because the constructor is private. Each factory picks a LinePatternUsageKind from
 * where the pattern sits (object style, view, view template, filter or element) and, for
 * categories, from GetCategoryKind. It then fills only the references that place has, and the rest
 * stay null, so consumers branch on UsageKind and read just the matching properties.
 */
namespace miveNix.Models;

using View = Autodesk.Revit.DB.View;

/// <summary>
/// Место использования образца линии: стиль объектов категории или подкатегории, переопределение категории,
/// фильтра или элемента на виде (шаблоне вида)
/// </summary>
public class LinePatternUsedIn
{
    /// <summary>
    /// Вид использования образца линии
    /// </summary>
    public enum LinePatternUsageKind
    {
        /// <summary>
        /// Each value pairs a place (object style, view override, template view override, filter,
        /// element) with a kind of category; LineStyleSubCategory stands apart because
        /// subcategories of the lines category are line styles.
        /// </summary>
        LineStyleSubCategory,
        ObjectStyleModelCategory,
        ObjectStyleAnnotationCategory,
        ObjectStyleAnalyticalModelCategory,
        ObjectStyleModeSubCategory,
        ObjectStyleAnnotationSubCategory,
        ObjectStyleAnalyticalModelSubCategory,
        ObjectStyleImportInFamilySubCategory,
        ObjectStyleImportInModelSubCategory,
        ViewOverrideModelCategory,
        ViewOverrideAnnotationCategory,
        ViewOverrideAnalyticalModelCategory,
        TemplateViewOverrideModelCategory,
        TemplateViewOverrideAnnotationCategory,
        TemplateViewOverrideAnalyticalModelCategory,
        ViewOverrideModelSubCategory,
        ViewOverrideAnnotationSubCategory,
        ViewOverrideAnalyticalModelSubCategory,
        ViewOverrideImportInFamilySubCategory,
        ViewOverrideImportInModelSubCategory,
        TemplateViewOverrideModelSubCategory,
        TemplateViewOverrideAnnotationSubCategory,
        TemplateViewOverrideAnalyticalModelSubCategory,
        TemplateViewOverrideImportInFamilySubCategory,
        TemplateViewOverrideImportInModelSubCategory,
        ViewFilter,
        TemplateViewFilter,
        ViewElement
    }

    /// <summary>
    /// Род категории: модели, аннотаций, аналитической модели, импорта в семействах, импорта в модели
    /// (индекс в строках вида использования)
    /// </summary>
    private enum CategoryKind
    {
        /// <summary>
        /// Only GetCategoryKind produces these values; the factories then map them to usage kinds.
        /// </summary>
        Model,
        Annotation,
        AnalyticalModel,
        ImportInFamily,
        ImportInModel
    }

    /// <summary>
    /// Private so that UsageKind always comes from one of the factories' mappings.
    /// </summary>
    private LinePatternUsedIn(LinePatternUsageKind usageKind)
    {
        UsageKind = usageKind;
    }

    /// <summary>
    /// Вид использования
    /// </summary>
    public LinePatternUsageKind UsageKind { get; }

    /// <summary>
    /// Категория
    /// </summary>
    public Category UsedCategory { get; private set; }

    /// <summary>
    /// Подкатегория
    /// </summary>
    public Category UsedSubCategory { get; private set; }

    /// <summary>
    /// Вид или шаблон вида
    /// </summary>
    public View UsedView { get; private set; }

    /// <summary>
    /// Фильтр вида
    /// </summary>
    public FilterElement UsedFilter { get; private set; }

    /// <summary>
    /// Элемент с переопределением на виде
    /// </summary>
    public Element UsedElement { get; private set; }

    /// <summary>
    /// Стиль объектов категории
    /// </summary>
    public static LinePatternUsedIn FromObjectStyleCategory(Category category)
    {
        // Category object styles have no import variants: ImportInFamily and ImportInModel, like
        // Model, fall to the default arm and give ObjectStyleModelCategory.
        var kind = GetCategoryKind(category) switch
        {
            CategoryKind.Annotation => LinePatternUsageKind.ObjectStyleAnnotationCategory,
            CategoryKind.AnalyticalModel => LinePatternUsageKind.ObjectStyleAnalyticalModelCategory,
            _ => LinePatternUsageKind.ObjectStyleModelCategory
        };
        return new LinePatternUsedIn(kind) { UsedCategory = category };
    }

    /// <summary>
    /// Стиль объектов подкатегории (подкатегория линий - стиль линий)
    /// </summary>
    public static LinePatternUsedIn FromObjectStyleSubCategory(Category category, Category subCategory)
    {
        // The lines category is tested before GetCategoryKind, so its subcategories are always
        // LineStyleSubCategory whatever their category type; every other category kind has its own
        // subcategory value, with Model as the default.
        var kind = category.BuiltInCategory == BuiltInCategory.OST_Lines
            ? LinePatternUsageKind.LineStyleSubCategory
            : GetCategoryKind(category) switch
            {
                CategoryKind.Annotation => LinePatternUsageKind.ObjectStyleAnnotationSubCategory,
                CategoryKind.AnalyticalModel => LinePatternUsageKind.ObjectStyleAnalyticalModelSubCategory,
                CategoryKind.ImportInFamily => LinePatternUsageKind.ObjectStyleImportInFamilySubCategory,
                CategoryKind.ImportInModel => LinePatternUsageKind.ObjectStyleImportInModelSubCategory,
                _ => LinePatternUsageKind.ObjectStyleModeSubCategory
            };
        return new LinePatternUsedIn(kind) { UsedCategory = category, UsedSubCategory = subCategory };
    }

    /// <summary>
    /// Переопределение категории на виде
    /// </summary>
    public static LinePatternUsedIn FromViewOverrideCategory(Category category, View view)
    {
        // The pair of category kind and template flag picks the value. Arms are tried in order, so
        // the annotation and analytical arms must precede the discard arms. Example: a category
        // that is not built-in gives ImportInModel, no arm names it, and on a non-template view it
        // lands on (_, false), which is ViewOverrideModelCategory.
        var kind = (GetCategoryKind(category), view.IsTemplate) switch
        {
            (CategoryKind.Annotation, false) => LinePatternUsageKind.ViewOverrideAnnotationCategory,
            (CategoryKind.Annotation, true) => LinePatternUsageKind.TemplateViewOverrideAnnotationCategory,
            (CategoryKind.AnalyticalModel, false) => LinePatternUsageKind.ViewOverrideAnalyticalModelCategory,
            (CategoryKind.AnalyticalModel, true) => LinePatternUsageKind.TemplateViewOverrideAnalyticalModelCategory,
            (_, false) => LinePatternUsageKind.ViewOverrideModelCategory,
            (_, true) => LinePatternUsageKind.TemplateViewOverrideModelCategory
        };
        return new LinePatternUsedIn(kind) { UsedCategory = category, UsedView = view };
    }

    /// <summary>
    /// Переопределение подкатегории на виде
    /// </summary>
    public static LinePatternUsedIn FromViewOverrideSubCategory(Category category, Category subCategory, View view)
    {
        // Same pairing as for categories, but import kinds have their own values here. Example: a
        // subcategory of the import object styles category on a view template gives
        // (ImportInFamily, true), which is TemplateViewOverrideImportInFamilySubCategory.
        var kind = (GetCategoryKind(category), view.IsTemplate) switch
        {
            (CategoryKind.Annotation, false) => LinePatternUsageKind.ViewOverrideAnnotationSubCategory,
            (CategoryKind.Annotation, true) => LinePatternUsageKind.TemplateViewOverrideAnnotationSubCategory,
            (CategoryKind.AnalyticalModel, false) => LinePatternUsageKind.ViewOverrideAnalyticalModelSubCategory,
            (CategoryKind.AnalyticalModel, true) => LinePatternUsageKind.TemplateViewOverrideAnalyticalModelSubCategory,
            (CategoryKind.ImportInFamily, false) => LinePatternUsageKind.ViewOverrideImportInFamilySubCategory,
            (CategoryKind.ImportInFamily, true) => LinePatternUsageKind.TemplateViewOverrideImportInFamilySubCategory,
            (CategoryKind.ImportInModel, false) => LinePatternUsageKind.ViewOverrideImportInModelSubCategory,
            (CategoryKind.ImportInModel, true) => LinePatternUsageKind.TemplateViewOverrideImportInModelSubCategory,
            (_, false) => LinePatternUsageKind.ViewOverrideModelSubCategory,
            (_, true) => LinePatternUsageKind.TemplateViewOverrideModelSubCategory
        };
        return new LinePatternUsedIn(kind) { UsedCategory = category, UsedSubCategory = subCategory, UsedView = view };
    }

    /// <summary>
    /// Переопределение фильтра на виде
    /// </summary>
    public static LinePatternUsedIn FromViewFilter(FilterElement filter, View view)
    {
        // Filters only distinguish a view from a view template; category kind plays no part.
        var kind = view.IsTemplate ? LinePatternUsageKind.TemplateViewFilter : LinePatternUsageKind.ViewFilter;
        return new LinePatternUsedIn(kind) { UsedFilter = filter, UsedView = view };
    }

    /// <summary>
    /// Переопределение элемента на виде
    /// </summary>
    public static LinePatternUsedIn FromViewElement(Element element, View view)
    {
        // Element overrides have a single kind, whether or not the view is a template.
        return new LinePatternUsedIn(LinePatternUsageKind.ViewElement) { UsedElement = element, UsedView = view };
    }

    /// <summary>
    /// Импорт в семействах - подкатегории категории стилей импорта; импорт в модели - категории, которые
    /// создает импорт (не встроенные)
    /// </summary>
    private static CategoryKind GetCategoryKind(Category category)
    {
        // The checks run in this order: the import object styles category first, then any category
        // that is not built-in, and only then the category type. A non-built-in category is
        // therefore ImportInModel even if its CategoryType is Annotation.
        if (category.BuiltInCategory == BuiltInCategory.OST_ImportObjectStyles)
            return CategoryKind.ImportInFamily;
        if (category.BuiltInCategory == BuiltInCategory.INVALID)
            return CategoryKind.ImportInModel;
        // Any category type other than annotation or analytical model counts as Model.
        return category.CategoryType switch
        {
            CategoryType.Annotation => CategoryKind.Annotation,
            CategoryType.AnalyticalModel => CategoryKind.AnalyticalModel,
            _ => CategoryKind.Model
        };
    }
}
