namespace dalnoRex.Services;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Enums;
using Models;
using ModPlusAPI;
using ModPlusAPI.Enums;
using ModPlusAPI.IO;
using ModPlusAPI.Services;
using RenbeRia.Utils;
using WF = System.Windows.Forms;

/// <summary>
/// Сбор семейств для обработки: из модели, из открытых документов, из файлов и папок, из диспетчера проекта
/// </summary>
public class FamilyCollectorService
{
    /// <summary>
    /// Revit keeps numbered copies of a family file beside it ("Door.0003.rfa"); they are not families to edit.
    /// </summary>
    private static readonly Regex BackupFileRegex = new Regex(@"\.\d{4}\.rfa$", RegexOptions.IgnoreCase);

    private readonly UIApplication _uiApplication;

    /// <summary>
    /// Initializes a new instance of the <see cref="FamilyCollectorService"/> class.
    /// </summary>
    /// <param name="uiApplication">Приложение Revit (не нужно для чтения семейства из файла)</param>
    public FamilyCollectorService(UIApplication uiApplication)
    {
        _uiApplication = uiApplication;
    }

    /// <summary>
    /// Редактируемые загружаемые семейства экземпляров в модели: выбранных, в активном виде или во всем проекте,
    /// прошедших фильтр. Без учета вложенных семейств берутся только экземпляры верхнего уровня, с учетом - и
    /// вложенные в выбранные экземпляры
    /// </summary>
    /// <param name="scopeType">Область поиска</param>
    /// <param name="filter">Фильтр элементов (пустой - все)</param>
    /// <param name="ignoreNestedFamilies">Не учитывать вложенные семейства</param>
    public IEnumerable<FamilyWrapper> GetFamiliesFromModel(ScopeType scopeType, ElementApplyFilter filter, bool ignoreNestedFamilies)
    {
        var uiDoc = _uiApplication.ActiveUIDocument;
        var doc = uiDoc.Document;
        List<FamilyInstance> instances;
        switch (scopeType)
        {
            case ScopeType.SelectedElement:
                instances = uiDoc.Selection.PickObjects(ObjectType.Element)
                    .Select(r => doc.GetElement(r)).OfType<FamilyInstance>().ToList();
                if (!ignoreNestedFamilies)
                {
                    instances.AddRange(instances.SelectMany(i => GetNestedInstances(doc, i)).ToList());
                }

                break;
            case ScopeType.InActiveView:
                instances = new FilteredElementCollector(doc, doc.ActiveView.Id)
                    .OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>().ToList();
                break;
            default:
                instances = new FilteredElementCollector(doc)
                    .OfClass(typeof(FamilyInstance)).OfType<FamilyInstance>().ToList();
                break;
        }

        if (ignoreNestedFamilies)
            instances = instances.Where(i => i.SuperComponent == null).ToList();
        if (filter != null && !filter.IsEmpty())
            instances = instances.Where(filter.IsMatch).ToList();

        return instances
            .Select(i => i.Symbol?.Family)
            .Where(f => f != null && f.IsEditable && !f.IsInPlace)
            .GroupBy(f => f.Id)
            .Select(g => new FamilyWrapper(g.First()));
    }

    /// <summary>
    /// Открытые документы семейств
    /// </summary>
    public IEnumerable<FamilyWrapper> GetOpenedFamilies()
    {
        return _uiApplication.Application.Documents
            .OfType<Document>()
            .Where(d => d.IsFamilyDocument)
            .Select(d => new FamilyWrapper(d));
    }

    /// <summary>
    /// Текущий документ семейства
    /// </summary>
    public IEnumerable<FamilyWrapper> GetCurrentFamily()
    {
        var doc = _uiApplication.ActiveUIDocument?.Document;
        if (doc != null && doc.IsFamilyDocument)
            yield return new FamilyWrapper(doc);
    }

    /// <summary>
    /// Семейства из выбранных файлов
    /// </summary>
    /// <param name="resultService">Сообщения о пропущенных файлах</param>
    public IEnumerable<FamilyWrapper> GetFamiliesFromFiles(ResultService resultService)
    {
        var openFileDialog = new Microsoft.Win32.OpenFileDialog
        {
            Filter = "Revit family (*.rfa)|*.rfa",
            Multiselect = true,
            CheckFileExists = true
        };
        if (openFileDialog.ShowDialog() != true)
            return Enumerable.Empty<FamilyWrapper>();

        return GetFamiliesFromFiles(openFileDialog.FileNames, resultService);
    }

    /// <summary>
    /// Семейства из файлов выбранной папки
    /// </summary>
    /// <param name="resultService">Сообщения о пропущенных файлах</param>
    public IEnumerable<FamilyWrapper> GetFamiliesFromFolder(ResultService resultService)
    {
        using (var folderBrowserDialog = new WF.FolderBrowserDialog())
        {
            if (folderBrowserDialog.ShowDialog() != WF.DialogResult.OK)
                return Enumerable.Empty<FamilyWrapper>();

            return GetFamiliesFromFiles(
                Directory.GetFiles(folderBrowserDialog.SelectedPath, "*.rfa", SearchOption.TopDirectoryOnly)
                    .Where(f => !BackupFileRegex.IsMatch(f)),
                resultService);
        }
    }

    /// <summary>
    /// Редактируемые загружаемые семейства проекта по категориям, как в диспетчере проекта
    /// </summary>
    public List<ProjectBrowserCategory> GetFamiliesForProjectBrwoser()
    {
        var doc = _uiApplication.ActiveUIDocument.Document;
        var categories = new List<ProjectBrowserCategory>();
        foreach (var family in new FilteredElementCollector(doc)
                     .OfClass(typeof(Family))
                     .OfType<Family>()
                     .Where(f => f.IsEditable && !f.IsInPlace && f.FamilyCategory != null)
                     .OrderBy(f => f.Name, new OrdinalStringComparer()))
        {
            var browserFamily = new ProjectBrowserFamily(family);
            var category = categories.FirstOrDefault(c => c.MatchCategory(browserFamily));
            if (category == null)
            {
                category = new ProjectBrowserCategory(family.FamilyCategory);
                categories.Add(category);
            }

            category.Add(browserFamily);
        }

        return categories.OrderBy(c => c.Name, new OrdinalStringComparer()).ToList();
    }

    /// <summary>
    /// Семейство из копии файла, открываемое только для чтения (сам файл может быть открыт). Если копию открыть
    /// не удалось, возвращается null
    /// </summary>
    /// <param name="filePath">Путь к файлу семейства</param>
    public FamilyWrapper GetReadOnlyFamilyFromFile(string filePath)
    {
        try
        {
            var copyDirectory = Path.Combine(Constants.TemporaryDirectory, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copyDirectory);
            var copyPath = Path.Combine(copyDirectory, Path.GetFileName(filePath));
            File.Copy(filePath, copyPath);
            var family = new FamilyWrapper(copyPath, true);
            family.GetFamilyManagerService();
            return family;
        }
        catch (Exception exception)
        {
            ModPlusAPI.Windows.MessageBox.Show(exception.Message, ModPlusAPI.Windows.MessageBoxIcon.Error);
            return null;
        }
    }

    private static IEnumerable<FamilyWrapper> GetFamiliesFromFiles(IEnumerable<string> fileNames, ResultService resultService)
    {
        foreach (var fileName in fileNames)
        {
            if (File.Exists(fileName))
                yield return new FamilyWrapper(fileName, false);
            else
                resultService.Add(Language.GetItem("msg44"), fileName, ResultItemType.Error);
        }
    }

    private static IEnumerable<FamilyInstance> GetNestedInstances(Document doc, FamilyInstance instance)
    {
        foreach (var nested in instance.GetSubComponentIds().Select(doc.GetElement).OfType<FamilyInstance>())
        {
            yield return nested;
            foreach (var deeper in GetNestedInstances(doc, nested))
                yield return deeper;
        }
    }
}
