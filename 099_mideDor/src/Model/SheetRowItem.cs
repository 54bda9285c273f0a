using System;
using Autodesk.Revit.DB;
using mideDor.Services;

namespace mideDor.Model
{
    public class SheetRowItem : AbstractRowItem
    {
        private string _maskName;

        public SheetRowItem(GroupRowItem parentGroup, PrintDocument printDocument)
        {
            ParentGroup = parentGroup;
            ParentDocument = printDocument;
            ParentDocumentTitle = printDocument.Document.Title;
        }

        /// <summary>
        /// Группы суммируют состояние всех листов внутри, а для самих листов галочка только включена или выключена
        /// </summary>
        public override bool IsThreeStateToPrint => false;

        public override bool IsSheetCollection => false;

        public override bool IsAssembly => false;

        public override bool CanShowMaskName => true;

        public PrintDocument ParentDocument { get; }

        public string ParentDocumentTitle { get; }

        /// <summary>
        /// Revit Id
        /// </summary>
        public ElementId Id { get; set; }

        /// <summary>
        /// Index
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Sheet number
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Sheet format info
        /// </summary>
        public TitleBlock TitleBlock { get; set; }

        /// <summary>
        /// Sheet outline
        /// </summary>
        public SheetOutline Outline { get; set; }

        /// <summary>
        /// Target file name
        /// </summary>
        public string TargetFileName { get; set; }

        /// <summary>
        /// Looked up from the parent document on every access, and the cast fails if Id is not a
        /// sheet.
        /// </summary>
        public ViewSheet RevitView => (ViewSheet)ParentDocument.Document.GetElement(Id);

        public string MaskName
        {
            get => _maskName;
            set
            {
                if (_maskName == value)
                    return;
                _maskName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Init sheet row item
        /// </summary>
        /// <param name="viewSheet">Revit sheet</param>
        /// <param name="index">Index</param>
        /// <param name="titleBlock">Title block</param>
        /// <param name="sheetOutline">Sheet outline</param>
        public void Init(ViewSheet viewSheet, int index, TitleBlock titleBlock, SheetOutline sheetOutline)
        {
            Id = viewSheet.Id;
            Index = index;
            Number = viewSheet.SheetNumber;
            Title = viewSheet.SheetNumber + " - " + viewSheet.Name;
            // Index 0 shows the plain title; a later copy shows e.g. "A101 - Plan/2", while Title
            // stays unindexed.
            DisplayTitle = index == 0
                ? viewSheet.SheetNumber + " - " + viewSheet.Name
                : string.Format("{0} - {1}/{2}", viewSheet.SheetNumber, viewSheet.Name, index);
            Outline = sheetOutline;
            TitleBlock = titleBlock;

            // TitleBlock must already be set, as DetectFormat dereferences it.
            DetectFormat();
        }

        /// <summary>
        /// Detect format of sheet
        /// </summary>
        public void DetectFormat()
        {
            // Height comes before width in this call, the reverse of the usual width-by-height
            // order.
            TitleBlock.Format = FormatsService.GetPrintFormat(TitleBlock.HeightMm, TitleBlock.WidthMm);
            NoErrorProblem = IsNoError();
        }

        /// <summary>
        /// Возвращает true, если при печати через PDF принтер формат печати определен, либо печать идет не через принтер
        /// </summary>
        /// <returns></returns>
        private bool IsNoError()
        {
            // A missing format counts as an error only when PDF is produced through a printer;
            // direct export does not need a paper format.
            if (Commands.PrintCommand.IsPdfViaPrint())
            {
                return TitleBlock.Format != null;
            }

            return true;
        }
    }
}
