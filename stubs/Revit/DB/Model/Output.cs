// Stand-in of the Revit API for running the add-ins here: export options and printing. A print to a file writes
// a file that names the printed view.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class BaseExportOptions
    {
        public string LinetypesFileName { get; set; } = string.Empty;

        public bool MergedViews { get; set; }

        /// <summary>The export setups saved in the document (none in a model made here unless it adds them).</summary>
        public static IList<string> GetPredefinedSetupNames(Document document) => document.ExportSetupNames.ToList();
    }

    public class DWGExportOptions : BaseExportOptions
    {
        public ACADVersion FileVersion { get; set; } = ACADVersion.R2018;

        /// <summary>
        /// Whenever the setup name is known, this stub returns default options and ignores the
        /// setup's saved settings; Revit loads them.
        /// </summary>
        public static DWGExportOptions GetPredefinedOptions(Document document, string setupName) =>
            document.ExportSetupNames.Contains(setupName) ? new DWGExportOptions() : null;
    }

    public class DXFExportOptions : BaseExportOptions
    {
        public ACADVersion FileVersion { get; set; } = ACADVersion.R2018;

        /// <summary>
        /// Like the DWG version, this gives default options for any known setup name instead of the
        /// setup's saved settings.
        /// </summary>
        public static DXFExportOptions GetPredefinedOptions(Document document, string setupName) =>
            document.ExportSetupNames.Contains(setupName) ? new DXFExportOptions() : null;
    }

    public class DWFExportOptions
    {
        public bool MergedViews { get; set; }

        public DWFImageFormat ImageFormat { get; set; } = DWFImageFormat.Lossless;

        public DWFImageQuality ImageQuality { get; set; } = DWFImageQuality.Medium;

        public bool ExportObjectData { get; set; } = true;

        public bool ExportTexture { get; set; } = true;

        public bool ExportingAreas { get; set; }

        public bool StopOnError { get; set; }
    }

    public class DWFXExportOptions : DWFExportOptions
    {
    }

    public class PDFExportOptions
    {
        public string FileName { get; set; }

        public bool Combine { get; set; }
    }

    public class ImageExportOptions
    {
        public string FilePath { get; set; }
    }

    public class PaperSize
    {
        internal PaperSize(string name) => Name = name;

        public string Name { get; }
    }

    public class PaperSizeSet : System.Collections.Generic.IEnumerable<PaperSize>
    {
        private readonly List<PaperSize> _items;

        internal PaperSizeSet(IEnumerable<PaperSize> items) => _items = items.ToList();

        public int Size => _items.Count;

        public System.Collections.Generic.IEnumerator<PaperSize> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PrintParameters
    {
        public ZoomType ZoomType { get; set; } = ZoomType.Zoom;

        public int Zoom { get; set; } = 100;

        public PaperPlacementType PaperPlacement { get; set; } = PaperPlacementType.Margins;

        public MarginType MarginType { get; set; }

        public double UserDefinedMarginX { get; set; }

        public double UserDefinedMarginY { get; set; }

        public ColorDepthType ColorDepth { get; set; } = ColorDepthType.Color;

        public HiddenLineViewsType HiddenLineViews { get; set; } = HiddenLineViewsType.VectorProcessing;

        public PaperSize PaperSize { get; set; }

        public PageOrientationType PageOrientation { get; set; } = PageOrientationType.Portrait;

        public bool ViewLinksinBlue { get; set; }

        public bool HideReforWorkPlanes { get; set; }

        public bool HideUnreferencedViewTags { get; set; }

        public bool MaskCoincidentLines { get; set; }

        public bool HideScopeBoxes { get; set; }

        public bool HideCropBoundaries { get; set; }

        public bool ReplaceHalftoneWithThinLines { get; set; }

        public RasterQualityType RasterQuality { get; set; } = RasterQualityType.High;
    }

    public enum MarginType
    {
        NoMargin,
        PrinterLimit,
        UserDefined,
    }

    public interface IPrintSetting
    {
        PrintParameters PrintParameters { get; }
    }

    public class PrintSetting : Element, IPrintSetting
    {
        public PrintParameters PrintParameters { get; set; } = new PrintParameters();
    }

    public class InSessionPrintSetting : IPrintSetting
    {
        public PrintParameters PrintParameters { get; } = new PrintParameters();
    }

    public class PrintSetup
    {
        private readonly Document _document;

        internal PrintSetup(Document document) => _document = document;

        public InSessionPrintSetting InSession { get; } = new InSessionPrintSetting();

        public IPrintSetting CurrentPrintSetting { get; set; }

        public bool SaveAs(string newName)
        {
            var setting = _document.AddElement(new PrintSetting { Name = newName });
            setting.PrintParameters = CurrentPrintSetting?.PrintParameters ?? new PrintParameters();
            CurrentPrintSetting = setting;
            return true;
        }

        public bool Delete()
        {
            if (CurrentPrintSetting is PrintSetting s)
                _document.Delete(s.Id);
            CurrentPrintSetting = InSession;
            return true;
        }
    }

    /// <summary>Prints views to files: a file per view (or one combined file) naming what was printed.</summary>
    public interface IViewSheetSet
    {
        ViewSet Views { get; set; }
    }

    public class InSessionViewSheetSet : IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    /// <summary>The views that a print takes.</summary>
    public class ViewSheetSetting
    {
        private readonly Document _document;

        internal ViewSheetSetting(Document document) => _document = document;

        public IViewSheetSet CurrentViewSheetSet { get; set; } = new InSessionViewSheetSet();

        public InSessionViewSheetSet InSession { get; } = new InSessionViewSheetSet();

        /// <summary>Saves the current views as a new named set (a ViewSheetSet element); a taken name fails.</summary>
        public bool SaveAs(string newName)
        {
            if (new FilteredElementCollector(_document).OfClass(typeof(ViewSheetSet)).Any(e => e.Name == newName))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The name is already in use.");
            var set = _document.AddElement(new ViewSheetSet { Name = newName });
            foreach (View view in CurrentViewSheetSet.Views)
                set.Views.Insert(view);
            CurrentViewSheetSet = set;
            return true;
        }
    }

    public class PrintManager
    {
        private readonly Document _document;

        internal PrintManager(Document document)
        {
            _document = document;
            PrintSetup = new PrintSetup(document);
            ViewSheetSetting = new ViewSheetSetting(document);
        }

        public PrintRange PrintRange { get; set; } = PrintRange.Current;

        public bool CombinedFile { get; set; }

        public bool PrintToFile { get; set; }

        public string PrintToFileName { get; set; } = string.Empty;

        public string PrinterName { get; private set; } = "PDF";

        public PrintSetup PrintSetup { get; }

        public ViewSheetSetting ViewSheetSetting { get; }

        /// <summary>
        /// This stub always gives the same fixed list of sizes, whereas Revit lists the sizes of
        /// the selected printer.
        /// </summary>
        public PaperSizeSet PaperSizes => new PaperSizeSet(new[] { "A4", "A3", "A2", "A1", "A0" }.Select(n => new PaperSize(n)));

        public void SelectNewPrintDriver(string printerName) => PrinterName = printerName;

        /// <summary>
        /// This does nothing in this stub, while in Revit it applies the pending print settings.
        /// </summary>
        public void Apply()
        {
        }

        public bool SubmitPrint() => SubmitPrint(_document.ActiveView);

        public bool SubmitPrint(View view)
        {
            // This stub never sends anything to a printer. A print to file only appends the view's
            // title as a line to PrintToFileName. Without PrintToFile or a file name, nothing
            // happens and the method returns false.
            if (!PrintToFile || string.IsNullOrEmpty(PrintToFileName) || view == null)
                return false;
            var dir = Path.GetDirectoryName(PrintToFileName);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.AppendAllText(PrintToFileName, view.Title + "\n");
            return true;
        }
    }

    public class OpenOptions
    {
        internal WorksetConfiguration WorksetConfiguration { get; private set; }

        public DetachFromCentralOption DetachFromCentralOption { get; set; } = DetachFromCentralOption.DoNotDetach;

        public void SetOpenWorksetsConfiguration(WorksetConfiguration config) => WorksetConfiguration = config;
    }

    public enum DetachFromCentralOption
    {
        DoNotDetach,
        DetachAndPreserveWorksets,
        DetachAndDiscardWorksets,
    }
}
