// One source for mpSheetNumbers (AutoCAD) and solnoriaSheetNumbers (nanoCAD, symbol NANOCAD).
#if NANOCAD
namespace solnoriaSheetNumbers
#else
namespace mpSheetNumbers
#endif
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Models;
    using ModPlusAPI.Mvvm;
    using Services;
#if NANOCAD
    using HostMgd.ApplicationServices;
    using Application = HostMgd.ApplicationServices.Application;
#else
    using Autodesk.AutoCAD.ApplicationServices;
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;
#endif

    /// <summary>
    /// Контекст окна нумерации листов: листы активного чертежа (форматки пространства модели, если оно
    /// текущее, иначе листы пространства листа) и начальные номера
    /// </summary>
    public class SheetNumbersContext : ObservableObject
    {
        private readonly Document _document;
        private int _startNumberInDoc = 1;
        private int _startNumberInVolume = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SheetNumbersContext"/> class.
        /// </summary>
        public SheetNumbersContext()
        {
            _document = Application.DocumentManager.MdiActiveDocument;
            var db = _document.Database;
            IsModel = db.TileMode;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Sheets that have a stamp or a format can take numbers, so they start selected.
                LayoutSheets = new ObservableCollection<LayoutSheet>(
                    IsModel ? Enumerable.Empty<LayoutSheet>() : SheetNumbersService.GetLayoutSheets(tr, db));
                foreach (var sheet in LayoutSheets)
                    sheet.Selected = sheet.HasMpStamp || sheet.HasMpFormat;
                ModelSheets = new ObservableCollection<ModelSheet>(
                    IsModel ? SheetNumbersService.GetModelSheets(tr, db) : Enumerable.Empty<ModelSheet>());
                foreach (var sheet in ModelSheets)
                    sheet.Selected = true;
                tr.Commit();
            }
        }

        /// <summary>
        /// Листы - форматки пространства модели
        /// </summary>
        public bool IsModel { get; }

        /// <summary>
        /// Листы пространства листа
        /// </summary>
        public ObservableCollection<LayoutSheet> LayoutSheets { get; }

        /// <summary>
        /// Листы пространства модели
        /// </summary>
        public ObservableCollection<ModelSheet> ModelSheets { get; }

        /// <summary>
        /// Номер первого выбранного листа в документе
        /// </summary>
        public int StartNumberInDoc
        {
            get => _startNumberInDoc;
            set
            {
                _startNumberInDoc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Номер первого выбранного листа в томе
        /// </summary>
        public int StartNumberInVolume
        {
            get => _startNumberInVolume;
            set
            {
                _startNumberInVolume = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Пронумеровать выбранные листы по порядку
        /// </summary>
        public ICommand NumberCommand => new RelayCommand(Number);

        /// <summary>
        /// Записать номера выбранных листов в чертёж
        /// </summary>
        public ICommand ApplyCommand => new RelayCommand(Apply);

        /// <summary>
        /// Даёт выбранным листам номера по порядку списка, от начальных номеров
        /// </summary>
        public void Number()
        {
            if (IsModel)
            {
                var sheets = ModelSheets.Where(s => s.Selected).ToList();
                var numbers = SheetNumbersService.Numbers(sheets.Count, StartNumberInDoc);
                var volumeNumbers = SheetNumbersService.Numbers(sheets.Count, StartNumberInVolume);
                for (var i = 0; i < sheets.Count; i++)
                {
                    sheets[i].NumberInDoc = numbers[i];
                    sheets[i].NumberInVolume = volumeNumbers[i];
                }
            }
            else
            {
                var sheets = LayoutSheets.Where(s => s.Selected).ToList();
                var numbers = SheetNumbersService.Numbers(sheets.Count, StartNumberInDoc);
                var volumeNumbers = SheetNumbersService.Numbers(sheets.Count, StartNumberInVolume);
                for (var i = 0; i < sheets.Count; i++)
                {
                    sheets[i].NumberInDoc = numbers[i];
                    sheets[i].NumberInVolume = volumeNumbers[i];
                }
            }
        }

        /// <summary>
        /// Записывает номера выбранных листов в их штампы и форматки
        /// </summary>
        public void Apply()
        {
            using (_document.LockDocument())
            using (var tr = _document.Database.TransactionManager.StartTransaction())
            {
                if (IsModel)
                    SheetNumbersService.Apply(tr, ModelSheets);
                else
                    SheetNumbersService.Apply(tr, _document.Database, LayoutSheets);
                tr.Commit();
            }
        }
    }
}
