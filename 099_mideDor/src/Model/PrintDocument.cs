namespace mideDor.Model
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    /// <summary>
    /// Model of revit document
    /// </summary>
    public class PrintDocument : ObservableObject
    {
        private readonly RevitLinkInstance _revitLinkInstance;
        private readonly RevitLinkType _linkType;
        private bool _reloadLink;

        private PrintDocument(Document document)
        {
            Document = document;
            // The hash code is captured once and later compared with the active document to tell
            // whether this document is already open.
            DocumentHashCode = document.GetHashCode();
            IsLinked = document.IsLinked;
            Title = document.Title;

            // Unsaved or missing files leave ParentFolder null, which DisplayParentFolder replaces
            // with a localized text.
            if (!string.IsNullOrEmpty(document.PathName) && File.Exists(document.PathName))
            {
                ParentFolder = new FileInfo(document.PathName).DirectoryName;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintDocument"/> class.
        /// </summary>
        /// <param name="document">Revit document</param>
        /// <param name="revitLinkInstance">Revit link instance from current active document</param>
        /// <param name="linkType">Revit link type from current active document</param>
        /// <param name="generalSettings"><see cref="mideDor.Model.GeneralSettings"/></param>
        /// <param name="selectedIds">Selected items</param>
        public PrintDocument(
            Document document, 
            RevitLinkInstance revitLinkInstance, 
            RevitLinkType linkType,
            GeneralSettings generalSettings,
            ICollection<ElementId> selectedIds)
            : this(document)
        {
            _revitLinkInstance = revitLinkInstance;
            _linkType = linkType;

            RowItems = new RevitSheets(this, generalSettings);

            // Sheets whose ids are in the selection start marked for print; all others keep their
            // default state.
            foreach (var sheet in RowItems.Root.GetAllSheets())
            {
                if (selectedIds.Contains(sheet.Id))
                {
                    sheet.ToPrint = true;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintDocument"/> class.
        /// </summary>
        /// <param name="viewSheet">Source view sheet</param>
        /// <param name="document">Revit document</param>
        /// <param name="generalSettings"><see cref="mideDor.Model.GeneralSettings"/></param>
        public PrintDocument(ViewSheet viewSheet, Document document, GeneralSettings generalSettings)
            : this(document)
        {
            RowItems = new RevitSheets(viewSheet, this, generalSettings);

            // With a single source sheet the tree holds only the sheets read for it, and all are
            // marked for print.
            foreach (var sheet in RowItems.Root.GetAllSheets())
                sheet.ToPrint = true;
        }

        /// <summary>
        /// Revit document HashCode
        /// </summary>
        public int DocumentHashCode { get; }

        /// <summary>
        /// Revit document
        /// </summary>
        public Document Document { get; set; }

        /// <summary>
        /// Is linked document
        /// </summary>
        public bool IsLinked { get; }

        /// <summary>
        /// Document title
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Trim document title by max length
        /// </summary>
        public string DisplayTitle => Title.Length > 30 ? Title.Substring(0, 27) + "..." : Title;

        /// <summary>
        /// Parent document folder
        /// </summary>
        public string ParentFolder { get; }

        /// <summary>
        /// Display parent document folder
        /// </summary>
        public string DisplayParentFolder
        {
            get
            {
                if (string.IsNullOrEmpty(ParentFolder))
                    return Language.GetItem("h149");
                return ParentFolder;
            }
        }

        /// <summary>
        /// View sheets as a tree
        /// </summary>
        public RevitSheets RowItems { get; }

        /// <summary>
        /// Total count view sheets from current document
        /// </summary>
        public int SheetsCountTotal => RowItems.Root.GetAllSheets().Count();

        /// <summary>
        /// Total selected count from current document
        /// </summary>
        public int SheetsCountSelected => RowItems.Root.GetAllSheets().Count(x => x.ToPrint.HasValue && x.ToPrint.Value);

        /// <summary>
        /// Total sheets with format error problems
        /// </summary>
        public int SheetsCountFormatErrorProblem => RowItems.Root.GetAllSheets().Count(x => !x.NoErrorProblem);

        /// <summary>
        /// Exported document
        /// </summary>
        public bool Exported { get; set; }

        /// <summary>
        /// Notifies SheetsCountSelected property change
        /// </summary>
        public void UpdateSheetsCountSelected()
        {
            OnPropertyChanged(nameof(SheetsCountSelected));
            OnPropertyChanged(nameof(DisplayTitle));
        }

        /// <summary>
        /// Get view sheets that can be printed
        /// </summary>
        /// <returns>Sequence of the view sheets</returns>
        public IEnumerable<SheetRowItem> GetSheetsForPrint() => RowItems.Root.GetAllSheets().Where(x => x.ToPrint.HasValue && x.ToPrint.Value);

        /// <summary>
        /// Get all view sheets
        /// </summary>
        /// <returns>Sequence of the view sheets</returns>
        public IEnumerable<SheetRowItem> GetAllSheets() => RowItems.Root.GetAllSheets();

        public UIDocument Open(UIApplication uiApplication)
        {
            // If this document is already active it is returned as is and no link is unloaded.
            if (uiApplication.ActiveUIDocument.Document.GetHashCode() == Document.GetHashCode())
            {
                return uiApplication.ActiveUIDocument;
            }

            // A workshared link with no local file is opened from its central model, detached with
            // worksets preserved and all worksets open.
            if (Document.IsWorkshared && Document.IsLinked && !File.Exists(Document.PathName))
            {
                var modelPath = Document.GetWorksharingCentralModelPath();

                var options = new OpenOptions();
                options.DetachFromCentralOption = DetachFromCentralOption.DetachAndPreserveWorksets;
                var worksetConfig = new WorksetConfiguration(WorksetConfigurationOption.OpenAllWorksets);
                options.SetOpenWorksetsConfiguration(worksetConfig);

                // The link is unloaded before opening the same model as its own document, and
                // _reloadLink records that ReloadLink must restore it.
                _linkType.Unload(new SaveCoordinates());
                _reloadLink = true;

                var uiDoc = uiApplication.OpenAndActivateDocument(modelPath, options, true);
                Document = uiDoc.Document;

                return uiDoc;
            }
            else
            {
                var modelPath = Document.PathName;

                if (Document.IsLinked)
                {
                    // A linked document is unloaded even when its file is missing and the fallback
                    // UIDocument is returned.
                    _linkType.Unload(new SaveCoordinates());
                    _reloadLink = true;
                }

                if (File.Exists(modelPath))
                {
                    var uiDoc = uiApplication.OpenAndActivateDocument(modelPath);
                    Document = uiDoc.Document;
                    return uiDoc;
                }
                else
                    return new UIDocument(Document);
            }
        }

        /// <summary>
        /// Does nothing unless Open unloaded the link. Closes the opened document without saving,
        /// reloads the link type, then takes the link document back from the instance.
        /// </summary>
        public void ReloadLink()
        {
            if (!_reloadLink)
                return;

            Document.Close(false);
            _linkType.Reload();
            Document = _revitLinkInstance.GetLinkDocument();
        }

        /// <summary>
        /// Save coordinates callback
        /// </summary>
        private class SaveCoordinates : ISaveSharedCoordinatesCallback
        {
            /// <summary>
            /// Get save modified links option
            /// </summary>
            /// <param name="link">Link</param>
            /// <returns>Save modified links option</returns>
            public SaveModifiedLinksOptions GetSaveModifiedLinksOption(RevitLinkType link) => SaveModifiedLinksOptions.DoNotSaveLinks;
        }
    }
}
