using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using mpTotals.Models;
using mpTotals.Services;

namespace mpTotals.Contexts
{
    /// <summary>
    /// Контекст главного окна: собранные листы, спецификации и ссылочные документы проекта
    /// </summary>
    public class MainContext : ObservableObject
    {
        private readonly MainWindow _mainWindow;
        private readonly UserConfigFileUtils _userConfigFileUtils;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="mainWindow">Главное окно</param>
        public MainContext(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            _userConfigFileUtils = new UserConfigFileUtils(ModPlusConnector.Instance);
            TotalEntry = new TotalEntry();
        }

        /// <summary>
        /// Данные проекта
        /// </summary>
        public TotalEntry TotalEntry { get; }

        /// <summary>
        /// Собрать данные из чертежей по настройкам, выбранным в окне настроек сбора
        /// </summary>
        public ICommand CollectCommand => new RelayCommand(() =>
        {
            try
            {
                var settings = new CollectSettings(_userConfigFileUtils);
                if (!ShowSearchSettings(settings))
                    return;
                settings.SaveToConfigFile();
                Collect(settings);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        });

        /// <summary>
        /// Записать изменённые значения в таблицы чертежей
        /// </summary>
        public ICommand ApplyChangesCommand => new RelayCommand(
            () =>
            {
                try
                {
                    TotalsService.ApplyChanges(TotalEntry);
                }
                catch (System.Exception exception)
                {
                    ExceptionBox.ShowInExceptionBox(exception);
                }
            },
            _ => TotalEntry.Sheets.Any(s => s.IsAnyChange) || TotalEntry.Specifications.Any(s => s.IsNameChanged));

        /// <summary>
        /// Вставить в чертёж таблицу листов
        /// </summary>
        public ICommand InsertSheetsTableCommand => new RelayCommand(
            () => InsertTable(SheetsTable()), _ => TotalEntry.Sheets.Any());

        /// <summary>
        /// Вставить в чертёж таблицу спецификаций
        /// </summary>
        public ICommand InsertSpecificationsTableCommand => new RelayCommand(
            () => InsertTable(SpecificationsTable()), _ => TotalEntry.Specifications.Any());

        /// <summary>
        /// Вставить в чертёж таблицу ссылочных документов
        /// </summary>
        public ICommand InsertRefDocsTableCommand => new RelayCommand(
            () => InsertTable(RefDocsTable()), _ => TotalEntry.RefDocs.Any());

        /// <summary>
        /// Очистить собранные данные
        /// </summary>
        public ICommand ClearCommand => new RelayCommand(
            () =>
            {
                if (MessageBox.ShowYesNo(Language.GetItem("h39"), MessageBoxIcon.Question))
                    TotalEntry.Clear();
            },
            _ => !TotalEntry.IsEmpty);

        /// <summary>
        /// Собирает данные из чертежей и добавляет их к уже собранным (с сортировкой по номеру)
        /// </summary>
        /// <param name="settings">Настройки сбора</param>
        public void Collect(CollectSettings settings)
        {
            var collected = TotalsService.Collect(settings);
            TotalEntry.AddRange(collected.Sheets.ToList());
            TotalEntry.AddRange(collected.Specifications.ToList());
            TotalEntry.AddRange(collected.RefDocs.ToList());
        }

        /// <summary>
        /// Таблица листов: номер (обозначение), наименование, примечание
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Table SheetsTable() =>
            TotalsService.CreateTable(
                Language.GetItem("h62"),
                new[] { Language.GetItem("h65"), Language.GetItem("h66"), Language.GetItem("h67") },
                new[] { 15.0, 140.0, 30.0 },
                TotalEntry.Sheets.Select(s => new[] { s.SheetNumber, s.SheetName, s.SheetNote }).ToList());

        /// <summary>
        /// Таблица спецификаций: номер листа, наименование, примечание
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Table SpecificationsTable() =>
            TotalsService.CreateTable(
                Language.GetItem("h63"),
                new[] { Language.GetItem("h65"), Language.GetItem("h66"), Language.GetItem("h67") },
                new[] { 15.0, 140.0, 30.0 },
                TotalEntry.Specifications.Select(s => new[] { s.SheetNumber, s.SpecificationName, s.SpecificationNote }).ToList());

        /// <summary>
        /// Таблица ссылочных документов: обозначение, наименование, примечание
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Table RefDocsTable() =>
            TotalsService.CreateTable(
                Language.GetItem("h64"),
                new[] { Language.GetItem("h68"), Language.GetItem("h66"), Language.GetItem("h67") },
                new[] { 60.0, 95.0, 30.0 },
                TotalEntry.RefDocs.Select(d => new[] { d.DocNumber, d.DocName, d.DocNote }).ToList());

        private static void InsertTable(Autodesk.AutoCAD.DatabaseServices.Table table)
        {
            try
            {
                TotalsService.InsertTable(table);
            }
            catch (System.Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
            }
        }

        private bool ShowSearchSettings(CollectSettings settings)
        {
            var window = new SearchSettings { DataContext = settings, Owner = _mainWindow };
            return window.ShowDialog() == true;
        }
    }
}
