using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using mprAlignViews.Enum;
using mprAlignViews.Models;
using mprAlignViews.Services;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusStyle.Controls;

namespace mprAlignViews.UI;

/// <summary>
/// Контекст окна: виды на листах, совместимые с исходным видом, которые выравниваются по нему
/// </summary>
public class MainContext : BaseContext
{
    private readonly Document _doc;
    private bool _alignLabel;
    private HorizontalAlignmentType _horizontalAlignment;
    private VerticalAlignmentType _verticalAlignment;

    /// <summary>
    /// Заполняет список видами других листов, совместимыми с исходным (тип, направление и масштаб вида, совпадение
    /// подрезки или геометрии), и типами видовых экранов
    /// </summary>
    /// <param name="sourceViewport">Исходный видовой экран</param>
    public MainContext(Viewport sourceViewport)
    {
        SourceViewport = sourceViewport;
        _doc = sourceViewport.Document;
        foreach (var type in sourceViewport.GetValidTypes().Select(id => _doc.GetElement(id)).OrderBy(t => t.Name))
            ViewportTypes.Add(new ViewportType { Name = type.Name, TypeId = type.Id });

        foreach (var viewport in new FilteredElementCollector(_doc).OfClass(typeof(Viewport)).Cast<Viewport>()
                     .Where(v => v.Id != sourceViewport.Id && ViewCompatibilityService.AreCompatible(sourceViewport, v)))
        {
            var browserView = new BrowserView(viewport, (ViewSheet)_doc.GetElement(viewport.SheetId));
            browserView.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(BrowserView.IsChecked))
                    OnPropertyChanged(nameof(SelectedViewsCount));
            };
            SheetGroups.Add(browserView);
        }

        OnPropertyChanged(nameof(HasSheetGroups));
    }

    /// <summary>
    /// Исходный видовой экран
    /// </summary>
    public Viewport SourceViewport { get; }

    /// <summary>
    /// Выравнивать и заголовки видов по заголовку исходного
    /// </summary>
    public bool AlignLabel
    {
        get => _alignLabel;
        set
        {
            _alignLabel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Положение заголовка по горизонтали
    /// </summary>
    public HorizontalAlignmentType HorizontalAlignment
    {
        get => _horizontalAlignment;
        set
        {
            _horizontalAlignment = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Положение заголовка по вертикали
    /// </summary>
    public VerticalAlignmentType VerticalAlignment
    {
        get => _verticalAlignment;
        set
        {
            _verticalAlignment = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Выравнивание и закрытие окна
    /// </summary>
    public ICommand AlignCommand => new RelayCommand<ModPlusWindow>(
        window => SafeExecute.Execute(() =>
        {
            Align();
            window?.Close();
        }),
        _ => SelectedViewsCount > 0);

    /// <summary>
    /// Выравнивает отмеченные видимые виды по исходному в одной транзакции: задает выбранный тип видового экрана,
    /// совмещает начала видов (с учетом смещения основных надписей листов) и, если нужно, ставит заголовки в то же
    /// место листа, что у исходного
    /// </summary>
    public void Align()
    {
        using var transaction = new Transaction(_doc, Language.GetPluginLocalName(ModPlusConnector.Instance));
        transaction.Start();
        var labelInSheetCoords = AlignLabel ? AlignLabelByTopCenter(SourceViewport, HorizontalAlignment, VerticalAlignment) : null;
        foreach (var browserView in SheetGroups.OfType<BrowserView>().Where(v => v.IsChecked && v.IsVisible))
        {
            if (browserView.ViewportTypeId != null && browserView.Viewport.GetTypeId() != browserView.ViewportTypeId)
                browserView.Viewport.ChangeTypeId(browserView.ViewportTypeId);
            AlignViewportsByOrigin(_doc, browserView.Viewport, SourceViewport);
            if (labelInSheetCoords != null)
                ApplyLabelToOtherViewports(labelInSheetCoords, browserView);
        }

        transaction.Commit();
    }
}
