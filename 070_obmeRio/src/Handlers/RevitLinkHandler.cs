using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using ModPlusAPI;
using obmeRio.Enums;
using obmeRio.Helpers;
using obmeRio.Models;

namespace obmeRio.Handlers;

/// <summary>
/// Обработчик связей Revit
/// </summary>
public class RevitLinkHandler : LinkHandlerBase
{
    /// <summary>
    /// Проверяет, может ли обработчик обработать указанный элемент
    /// </summary>
    /// <param name="item">Элемент для проверки</param>
    /// <returns>True, если обработчик может обработать элемент; в противном случае - false</returns>
    public override bool CanHandle(LinkItem item) => item?.Type == LinkType.Revit;

    /// <summary>
    /// Собирает все связи Revit из указанного документа
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <returns>Коллекция элементов связей</returns>
    public override IEnumerable<LinkItem> CollectLinks(Document document)
    {
        var items = new List<LinkItem>();

        // Все экземпляры связей в проекте
        var instancesCollector = new FilteredElementCollector(document);
        // Instances are grouped by type id so each link type can find its instances without
        // another collector pass.
        var allRevitInstances = instancesCollector.OfClass(typeof(RevitLinkInstance))
            .OfType<RevitLinkInstance>()
            .GroupBy(i => i.GetTypeId())
            .ToDictionary(g => g.Key, g => g.ToList());

        // Коллектор для всех типов документов
        var collector = new FilteredElementCollector(document);
        var types = collector.OfClass(typeof(RevitLinkType)).Cast<RevitLinkType>();

        foreach (var type in types)
        {
            // Пропускаем типы, которые не являются внешними файловыми ссылками (вставленные файлы)
            if (!type.IsExternalFileReference())
                continue;

            var externalReference = type.GetExternalFileReference();
            var linkPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(externalReference.GetAbsolutePath());

            var linkName = type.Name;

            // Определяем статус связи
            var linkStatus = string.IsNullOrEmpty(linkPath) || !IsLinkFileFound(externalReference, linkPath)
                ? LinkStatusType.NotFound
                : allRevitInstances.TryGetValue(type.Id, out var instances)
                    ? instances.First().GetLinkDocument() != null
                        ? LinkStatusType.Loaded
                        : LinkStatusType.Unloaded
                    : LinkStatusType.Unloaded;

            // Экземпляры связи
            var instancesList = allRevitInstances.TryGetValue(type.Id, out var values) ? values : new List<RevitLinkInstance>();
            
            var worksetName = WorksetHelper.GetWorksetName(type);
            var worksetNames = instancesList.Select(WorksetHelper.GetWorksetName).ToList();

            items.Add(new LinkItem
            {
                Name = linkName,
                Type = LinkType.Revit,
                Status = linkStatus,
                Path = linkPath ?? string.Empty,
                WorksetName = worksetName,
                FirstInstanceWorksetName = worksetNames.FirstOrDefault() ?? string.Empty,
                WorksetToolTip = WorksetHelper.CreateLinkWorksetToolTip(worksetName, worksetNames),
                InstanceWorksetName = WorksetHelper.CreateInstanceWorksetDisplay(worksetNames).Item1,
                InstanceWorksetToolTip = WorksetHelper.CreateInstanceWorksetDisplay(worksetNames).Item2,
                SelectedTypeWorksetId = type.WorksetId,
                SelectedInstanceWorksetId = GetCommonInstanceWorksetId(instancesList),
                SelectedTypeWorksetName = worksetName,
                SelectedInstanceWorksetName = WorksetHelper.CreateInstanceWorksetDisplay(worksetNames).Item1
            });
        }

        return items;
    }

    /// <summary>
    /// Добавляет новую связь Revit в документ
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="filePath">Путь к файлу связи</param>
    /// <param name="options">Опции для добавления связи</param>
    public override void Add(Document document, string filePath, LinkOptions options)
    {
        // Нельзя вставить активный файл как связь
        if (IsCurrentDocumentPath(document, filePath))
            throw new InvalidOperationException(Language.GetItem(nameof(Resources.handlerCannotLinkDocumentToItself)));

        var path = ModelPathUtils.ConvertUserVisiblePathToModelPath(filePath);
        var linkOptions = CreateLinkOptions(filePath, path, options);

        var result = RevitLinkType.Create(document, path, linkOptions);
        // A failed or empty create result stops here, so no workset is assigned and no instance
        // placed.
        if (result == null || result.ElementId == ElementId.InvalidElementId)
            return;

        var linkType = document.GetElement(result.ElementId) as RevitLinkType;

        var targetWorksetId = ResolveTargetWorksetId(document, filePath, options);
        // The per-link workset, when resolved, wins over the configured type workset.
        WorksetHelper.Assign(linkType, targetWorksetId ?? options?.WorksetId);

        // Other add behaviours create only the type, with no placed instance.
        if (options?.OnAddBehavior is OnAddBehaviorType.LoadImmediately or OnAddBehaviorType.AddUnloaded)
        {
            var linkInstance = CreateLinkInstance(document, result.ElementId, options.Positioning);
            // Instance workset priority: per-link workset, then instance workset option, then type
            // workset option.
            WorksetHelper.Assign(linkInstance, targetWorksetId ?? options.InstanceWorksetId ?? options.WorksetId);
        }
    }

    private static WorksetId? ResolveTargetWorksetId(Document document, string filePath, LinkOptions? options)
    {
        // Only when placing each link in its own workset; otherwise callers fall back to the
        // worksets in options.
        if (options?.PlaceInSameNameWorkset != true)
            return null;

        string worksetName = WorksetHelper.BuildWorksetName(filePath, options.WorksetNamePrefix);
        if (string.IsNullOrEmpty(worksetName))
            return null;

        var worksetId = WorksetHelper.GetOrCreateUserWorkset(document, worksetName);
        // An invalid id is mapped to null so the option worksets are used instead.
        return worksetId == WorksetId.InvalidWorksetId ? null : worksetId;
    }

    /// <summary>
    /// Проверяет, найден ли файл связи по указанному пути
    /// </summary>
    /// <param name="externalFileRef">Ссылка на внешний файл</param>
    /// <param name="linkPath">Путь к файлу связи</param>
    /// <returns>True, если файл найден, иначе False</returns>
    private static bool IsLinkFileFound(ExternalFileReference externalFileRef, string linkPath)
    {
        // Server files cannot be checked on disk, so the link status reported by the API is used
        // instead.
        if (RevitServerPathHelper.IsServerPath(linkPath))
            return externalFileRef.GetLinkedFileStatus() != LinkedFileStatus.NotFound;

        return LinkHelper.IsFileAccessible(linkPath);
    }

    /// <summary>
    /// Создает опции для связи Revit
    /// </summary>
    /// <param name="filePath">Путь к файлу связи</param>
    /// <param name="modelPath">Путь к модели связи</param>
    /// <param name="options">Опции добавления связи</param>
    /// <returns>Опции для связи Revit</returns>
    private static RevitLinkOptions CreateLinkOptions(string filePath, ModelPath modelPath, LinkOptions? options)
    {
        var linkOptions = new RevitLinkOptions(false);
        var closeNameParts = GetCloseNameParts(options?.LinkedWorksetsCloseNamePart);

        // Without close parts, or when the file is known to be non-workshared, link options are
        // left at defaults so the link opens normally.
        if (closeNameParts.Count == 0 || !CanReadWorksets(filePath))
            return linkOptions;

        var linkedWorksets = GetLinkedWorksets(modelPath);
        if (linkedWorksets.Count == 0)
            return linkOptions;

        // A workset stays open only when its name contains none of the close parts; matching is
        // ordinal, so case matters. For example parts "Arch, MEP" close "Arch_Walls" and "MEP" but
        // keep "arch_walls".
        var filteredWorksetIds = linkedWorksets
            .Where(workset => closeNameParts.All(namePart => !IsContainsText(workset.Name, namePart)))
            .Select(workset => workset.Id)
            .ToList();

        // If no workset name matched a close part, nothing would be closed, so default options are
        // kept instead of a workset configuration.
        if (filteredWorksetIds.Count == linkedWorksets.Count)
            return linkOptions;

        // Starting from CloseAllWorksets and then opening only the filtered ids makes the filtered
        // list the set of worksets that open.
        var worksetConfig = new WorksetConfiguration(WorksetConfigurationOption.CloseAllWorksets);
        worksetConfig.Open(filteredWorksetIds);
        return new RevitLinkOptions(false, worksetConfig);
    }

    private static List<WorksetPreview> GetLinkedWorksets(ModelPath modelPath)
    {
        return TryGetLinkedWorksets(modelPath, out _);
    }

    private static List<string> GetCloseNameParts(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return [];

        // Split on commas, trim, and drop blanks: " A, ,B " gives ["A", "B"].
        return [.. value
            .Split([','], StringSplitOptions.RemoveEmptyEntries)
            .Select(namePart => namePart.Trim())
            .Where(namePart => !string.IsNullOrEmpty(namePart))];
    }

    /// <summary>
    /// Проверяет, можно ли прочитать info worksets без полного размещения связи.
    /// </summary>
    /// <param name="filePath">Путь к файлу связи</param>
    /// <returns>True, если путь можно использовать для чтения worksets</returns>
    private static bool CanReadWorksets(string filePath)
    {
        // Server paths cannot be checked with BasicFileInfo, so reading worksets is attempted for
        // them.
        if (RevitServerPathHelper.IsServerPath(filePath))
            return true;

        // A missing or blank local path still returns true; the later workset read simply yields
        // an empty list and default options are used.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            return true;

        try
        {
            // BasicFileInfo reads the file header only, so workshared status is known without
            // opening the model.
            using var basicFileInfo = BasicFileInfo.Extract(filePath);
            return basicFileInfo?.IsWorkshared == true;
        }
        catch (Exception)
        {
            // An unreadable header is treated as "cannot read worksets", falling back to default
            // link options.
            return false;
        }
    }

    /// <summary>
    /// Проверяет, содержит ли строка заданный текст
    /// </summary>
    /// <param name="value">Исходная строка</param>
    /// <param name="searchText">Искомый текст</param>
    /// <returns>True, если строка содержит текст; в противном случае - false</returns>
    private static bool IsContainsText(string value, string searchText) => value?.IndexOf(searchText, StringComparison.Ordinal) >= 0;

    /// <summary>
    /// Проверяет, является ли указанный путь к файлу путем текущего документа
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="filePath">Путь к файлу</param>
    /// <returns>True, если путь соответствует текущему документу; иначе - false</returns>
    private static bool IsCurrentDocumentPath(Document document, string filePath)
    {
        if (document == null || string.IsNullOrWhiteSpace(document.PathName) || string.IsNullOrWhiteSpace(filePath))
            return false;

        // Server paths cannot be resolved with Path.GetFullPath, so they are never considered the
        // current document.
        if (filePath.StartsWith("rsn://", StringComparison.OrdinalIgnoreCase))
            return false;

        try
        {
            string currentDocumentPath = Path.GetFullPath(document.PathName);
            string targetFilePath = Path.GetFullPath(filePath);

            return string.Equals(currentDocumentPath, targetFilePath, StringComparison.OrdinalIgnoreCase);
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Создает экземпляр связи
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="linkTypeId">Идентификатор типа связи</param>
    /// <param name="positioning">Тип позиционирования</param>
    /// <returns>Созданный экземпляр связи</returns>
    private static RevitLinkInstance CreateLinkInstance(Document document, ElementId linkTypeId, LinkPositioningType positioning)
    {
        // Конвертация в тип перемещения
        var placement = GetImportPlacement(positioning);

        // Размещение связи
        RevitLinkInstance linkInstance;
        try
        {
            linkInstance = RevitLinkInstance.Create(document, linkTypeId, placement);
        }
        catch (Exception) when (positioning == LinkPositioningType.SharedCoordinates)
        {
            // Доп. проверка на случай, когда нет общей системы координат
            linkInstance = RevitLinkInstance.Create(document, linkTypeId, ImportPlacement.Origin);
        }

        // Project base point placement starts at the origin and then moves the link base point
        // onto the host base point.
        if (positioning == LinkPositioningType.ProjectBasePoint)
            linkInstance.MoveBasePointToHostBasePoint(true);

        return linkInstance;
    }

    /// <summary>
    /// Возвращает тип позиционирования для Revit связи
    /// </summary>
    /// <param name="positioning">Тип позиционирования из настроек</param>
    /// <returns>Тип позиционирования для Revit связи</returns>
    private static ImportPlacement GetImportPlacement(LinkPositioningType positioning)
    {
        return positioning switch
        {
            LinkPositioningType.SharedCoordinates => ImportPlacement.Shared,
            LinkPositioningType.OriginToOrigin => ImportPlacement.Origin,
            LinkPositioningType.CenterToCenter => ImportPlacement.Centered,
            _ => ImportPlacement.Origin
        };
    }

    /// <summary>
    /// Пытается удалить тип связи и его экземпляр из документа
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент для удаления</param>
    /// <returns>True, если удаление успешно; в противном случае - false</returns>
    public override bool TryDelete(Document document, LinkItem item)
    {
        var instanceCollector = new FilteredElementCollector(document);
        foreach (var instance in instanceCollector.OfClass(typeof(RevitLinkInstance)).OfType<RevitLinkInstance>())
        {
            // Link type is matched by name only, so with several types of the same name the first
            // one that has an instance is deleted.
            if (document.GetElement(instance.GetTypeId()) is not RevitLinkType linkType || linkType.Name != item.Name)
                continue;

            // Удаляем экземпляр связи
            document.Delete(instance.Id);
            document.Delete(linkType.Id);
            return true;
        }

        // A type with no instances is still deleted by name.
        var typeCollector = new FilteredElementCollector(document);
        var fallbackLinkType = typeCollector.OfClass(typeof(RevitLinkType))
            .Cast<RevitLinkType>()
            .FirstOrDefault(t => t.Name == item.Name);
        if (fallbackLinkType != null)
        {
            document.Delete(fallbackLinkType.Id);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Пытается загрузить связь Revit
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент связи</param>
    /// <returns>True, если загрузка успешна; в противном случае - false</returns>
    /// <exception cref="FileNotFoundException">Генерируется если файл не найден</exception>
    public override bool TryLoad(Document document, LinkItem item)
    {
        // Уже загружено
        if (item.Status == LinkStatusType.Loaded)
            return false;

        if (item.Status == LinkStatusType.NotFound)
            throw new FileNotFoundException(string.Format(Language.GetItem(nameof(Resources.handlerLinkFileNotFoundFormat)), item.Name));

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
            return false;

        // Loading a link that is already loaded is not guarded here beyond the Loaded status check
        // above; an Unloaded item proceeds straight to Load.
        linkType.Load();
        return true;
    }

    /// <summary>
    /// Пытается выгрузить связь Revit
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент связи</param>
    /// <returns>True, если выгрузка успешна; в противном случае - false</returns>
    /// <exception cref="FileNotFoundException">Генерируется если связь не найдена</exception>
    public override bool TryUnload(Document document, LinkItem item)
    {
        if (item.Status == LinkStatusType.NotFound)
            throw new FileNotFoundException(string.Format(Language.GetItem(nameof(Resources.handlerLinkFileNotFoundFormat)), item.Name));

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
            return false;

        linkType.Unload(null);
        return true;
    }

    /// <summary>
    /// Пытается локально выгрузить указанный элемент ссылки.
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент ссылки для выгрузки</param>
    /// <returns>True, если выгрузка успешна; в противном случае - false</returns>
    public override bool TryUnloadLocally(Document document, LinkItem item)
    {
        // Local unload skips links already unloaded but, unlike load, not links already loaded
        // elsewhere.
        if (item.Status == LinkStatusType.Unloaded)
            return false;

        if (item.Status == LinkStatusType.NotFound)
            throw new FileNotFoundException(string.Format(Language.GetItem(nameof(Resources.handlerLinkFileNotFoundFormat)), item.Name));

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
            return false;

        linkType.UnloadLocally(null);
        return true;
    }

    /// <summary>
    /// Пытается перезагрузить связь Revit
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент связи</param>
    /// <returns>True, если перезагрузка успешна; в противном случае - false</returns>
    /// <exception cref="FileNotFoundException">Генерируется если связь не найдена</exception>
    public override bool TryReload(Document document, LinkItem item)
    {
        if (item.Status == LinkStatusType.NotFound)
            throw new FileNotFoundException(string.Format(Language.GetItem(nameof(Resources.handlerLinkFileNotFoundFormat)), item.Name));

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
            return false;

        // Сначала выгружаем, затем загружаем
        linkType.Unload(null);
        linkType.Load();
        return true;
    }

    /// <summary>
    /// Пытается обновить путь к указанной ссылке в документе
    /// </summary>
    /// <param name="document">Документ, содержащий ссылку</param>
    /// <param name="item">Ссылка, путь которой требуется обновить</param>
    /// <param name="newPath">Новый путь, который необходимо установить для ссылки</param>
    /// <returns>True, если обновлено успешно, иначе False</returns>
    public override bool TryUpdatePath(Document document, LinkItem item, string newPath)
    {
        if (string.IsNullOrWhiteSpace(newPath))
            return false;

        var typeCollector = new FilteredElementCollector(document);
        // Path is not checked here, unlike FindRevitLinkType: the first type with a matching name
        // is re-pointed.
        var revitLinkType = typeCollector.OfClass(typeof(RevitLinkType))
            .Cast<RevitLinkType>()
            .FirstOrDefault(type => type.Name == item.Name);
        if (revitLinkType == null)
            return false;

        var path = ModelPathUtils.ConvertUserVisiblePathToModelPath(newPath);
        return ExternalFileUtilsAdapter.UpdateExternalFileReference(document, revitLinkType.Id, path);
    }

    /// <summary>
    /// Пытается получить все рабочие наборы внутри загруженной связанной модели Revit
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент ссылки</param>
    /// <returns>Открытые и закрытые рабочие наборы связанной модели</returns>
    public override IReadOnlyList<LinkWorksetItem> CollectLinkWorksets(Document document, LinkItem item)
    {
        if (document == null || item?.Type != LinkType.Revit)
            return [];

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
        {
            Logger.Instance.AddWarning(string.Format(Language.GetItem(nameof(Resources.linkWorksetsLinkNotFoundWarningFormat)), item.Name));
            return [];
        }

        var linkedDocument = GetLoadedLinkDocument(document, linkType);
        var linkModelPath = GetLinkModelPath(linkType);
        var linkedWorksets = TryGetLinkedWorksets(linkModelPath, out var readError);
        // Preview of worksets from the file is preferred because it lists worksets even when the
        // link is unloaded; open state comes from the loaded document when one exists.
        if (linkedWorksets.Count > 0)
        {
            var openWorksetIds = GetOpenWorksetIds(linkedDocument);
            return [.. linkedWorksets
                .OrderBy(workset => workset.Name, StringComparer.OrdinalIgnoreCase)
                .Select(workset => CreateLinkWorksetItem(workset, openWorksetIds))];
        }

        // Fallback when the file preview yields nothing: read worksets from the loaded link
        // document, where open state is always known.
        var documentWorksets = GetDocumentWorksets(linkedDocument);
        if (documentWorksets.Count > 0)
            return documentWorksets;

        // A link is treated as not workshared either when its loaded document says so or when the
        // preview read failed with a message containing "not workshared"; any other failure is
        // logged as a warning with the read error.
        bool isNotWorkshared = linkedDocument is { IsWorkshared: false }
            || (readError?.Message?.IndexOf("not workshared", StringComparison.OrdinalIgnoreCase) ?? -1) >= 0;

        if (isNotWorkshared)
        {
            Logger.Instance.AddInfo(string.Format(Language.GetItem(nameof(Resources.linkWorksetsNotWorksharedInfoFormat)), item.Name));
        }
        else
        {
            Logger.Instance.AddWarning(string.Format(
                Language.GetItem(nameof(Resources.linkWorksetsReadErrorWarningFormat)),
                item.Name,
                linkedDocument != null,
                readError?.Message ?? Language.GetCommonItem("no")));
        }

        return [];
    }

    /// <summary>
    /// Пытается обновить и перезагрузить связанную модель Revit с учетом состояний открытых и закрытых рабочих наборов
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент ссылки</param>
    /// <param name="openWorksetIds">Идентификаторы рабочих наборов, которые должны быть открыты в связанной модели</param>
    /// <returns>True, если обновление успешно; в противном случае - false</returns>
    public override bool TryApplyLinkWorksets(Document document, LinkItem item, IReadOnlyCollection<WorksetId> openWorksetIds)
    {
        if (document == null || item?.Type != LinkType.Revit)
            return false;

        var linkType = FindRevitLinkType(document, item);
        if (linkType == null)
            return false;

        // Nested links and links loaded into several open documents cannot be reloaded with a
        // workset configuration, so these cases raise errors rather than return false.
        if (linkType.IsNestedLink)
            throw new InvalidOperationException(Language.GetItem(nameof(Resources.linkWorksetsNestedNotSupportedError)));

        if (!linkType.IsNotLoadedIntoMultipleOpenDocuments())
            throw new InvalidOperationException(Language.GetItem(nameof(Resources.linkWorksetsMultipleOpenDocumentsError)));

        if (!linkType.IsExternalFileReference())
            return false;

        var linkPath = linkType.GetExternalFileReference().GetAbsolutePath();
        if (linkPath == null)
            return false;

        // An empty list leaves the configuration at OpenLastViewed, so the link reopens with its
        // last viewed worksets.
        var openWorksets = openWorksetIds?.Where(worksetId => worksetId != null).ToList() ?? [];
        var worksetConfig = new WorksetConfiguration(WorksetConfigurationOption.OpenLastViewed);
        try
        {
            if (openWorksets.Count > 0)
                worksetConfig.Open(openWorksets);

            var result = linkType.LoadFrom(linkPath, worksetConfig);
            // The link counts as updated only when LoadFrom returns a valid element id.
            return result != null && result.ElementId != ElementId.InvalidElementId;
        }
        finally
        {
            // The workset configuration is disposed even when LoadFrom throws.
            worksetConfig?.Dispose();
        }
    }

    private static Document GetLoadedLinkDocument(Document document, RevitLinkType linkType)
    {
        // The first instance with a loaded document is used; null when no instance of the type is
        // loaded.
        return new FilteredElementCollector(document)
            .OfClass(typeof(RevitLinkInstance))
            .Cast<RevitLinkInstance>()
            .Where(instance => instance.GetTypeId() == linkType.Id)
            .Select(instance => instance.GetLinkDocument())
            .FirstOrDefault(linkDocument => linkDocument != null);
    }

    private static ModelPath GetLinkModelPath(RevitLinkType linkType)
    {
        return linkType.IsExternalFileReference()
            ? linkType.GetExternalFileReference().GetAbsolutePath()
            : null;
    }

    private static List<WorksetPreview> TryGetLinkedWorksets(ModelPath modelPath, out Exception? error)
    {
        error = null;

        if (modelPath == null)
            return [];

        try
        {
            // Workset info is read from the file itself, so it works for unloaded links; entries
            // without an id are dropped.
            var worksets = WorksharingUtils.GetUserWorksetInfo(modelPath);
            return worksets?
                .Where(workset => workset?.Id != null)
                .ToList() ?? [];
        }
        catch (Exception ex)
        {
            error = ex;
            return [];
        }
    }

    /// <summary>
    /// Returns null rather than an empty set so callers can tell "state unknown" from "all closed".
    /// </summary>
    private static HashSet<int> GetOpenWorksetIds(Document linkDocument)
    {
        if (linkDocument?.IsWorkshared != true)
            return null;

        try
        {
            return [.. new FilteredWorksetCollector(linkDocument)
                .OfKind(WorksetKind.UserWorkset)
                .ToWorksets()
                .Where(workset => workset.IsOpen)
                .Select(workset => workset.Id.IntegerValue)];
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static LinkWorksetItem CreateLinkWorksetItem(WorksetPreview preview, HashSet<int> openWorksetIds)
    {
        return new LinkWorksetItem(preview.Id, preview.Name)
        {
            IsOpen = openWorksetIds?.Contains(preview.Id.IntegerValue) ?? true,
            IsStateKnown = openWorksetIds != null
        };
    }

    private static IReadOnlyList<LinkWorksetItem> GetDocumentWorksets(Document linkDocument)
    {
        if (linkDocument?.IsWorkshared != true)
            return [];

        try
        {
            return [.. new FilteredWorksetCollector(linkDocument)
                .OfKind(WorksetKind.UserWorkset)
                .ToWorksets()
                .OrderBy(workset => workset.Name, StringComparer.OrdinalIgnoreCase)
                .Select(workset => new LinkWorksetItem(workset.Id, workset.Name)
                {
                    IsOpen = workset.IsOpen,
                    IsStateKnown = true
                })];
        }
        catch (Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// Находит тип связи Revit по заданному элементу
    /// </summary>
    /// <param name="document">Документ Revit</param>
    /// <param name="item">Элемент связи</param>
    /// <returns>Тип связи Revit, соответствующий заданному элементу, или null</returns>
    private static RevitLinkType FindRevitLinkType(Document document, LinkItem item)
    {
        var typeCollector = new FilteredElementCollector(document);
        var types = typeCollector.OfClass(typeof(RevitLinkType)).Cast<RevitLinkType>().ToList();
        foreach (var type in types)
        {
            if (type.Name != item.Name)
                continue;

            // The path narrows the match only when the item has one; an empty item path matches
            // the first type with that name.
            if (!string.IsNullOrEmpty(item.Path) && !IsPathMatch(type, item.Path))
                continue;

            return type;
        }

        return null;
    }

    /// <summary>
    /// Проверяет, соответствует ли путь указанной ссылке Revit
    /// </summary>
    /// <param name="linkType">Тип связи Revit</param>
    /// <param name="expectedPath">Ожидаемый путь</param>
    /// <returns>True, если путь совпадает; в противном случае — false</returns>
    private static bool IsPathMatch(RevitLinkType linkType, string expectedPath)
    {
        if (!linkType.IsExternalFileReference())
            return false;

        var reference = linkType.GetExternalFileReference();
        var absolutePath = ModelPathUtils.ConvertModelPathToUserVisiblePath(reference.GetAbsolutePath());
        // Paths are compared case-insensitively after conversion to user-visible form, matching
        // the form stored by CollectLinks.
        return string.Equals(absolutePath, expectedPath, StringComparison.OrdinalIgnoreCase);
    }
}
