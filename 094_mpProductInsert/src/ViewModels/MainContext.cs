namespace mpProductInsert.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Enums;
    using Models;
    using ModPlusAPI.Mvvm;
    using mpProductInt;
    using norbeRa;
    using View;

    /// <summary>
    /// Модель представления окна изделия
    /// </summary>
    public class MainContext : ObservableObject
    {
        private readonly MainWindow _window;
        private DbSectionWrapper _selectedDbSection;
        private DbDocument _selectedDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainContext"/> class.
        /// </summary>
        /// <param name="window">Окно изделия</param>
        /// <param name="allowedCreation">Окно открыто для добавления нового изделия (иначе - для просмотра)</param>
        public MainContext(MainWindow window, bool allowedCreation)
        {
            _window = window;
            WindowVariant = allowedCreation ? ProductInsertWindowVariant.AddNew : ProductInsertWindowVariant.ShowData;
            DbSections = DbSectionWrapper.GetDbSections().ToList();
        }

        /// <summary>
        /// Вариант окна
        /// </summary>
        public ProductInsertWindowVariant WindowVariant { get; }

        /// <summary>
        /// Разделы базы данных
        /// </summary>
        public List<DbSectionWrapper> DbSections { get; }

        /// <summary>
        /// Выбранный раздел
        /// </summary>
        public DbSectionWrapper SelectedDbSection
        {
            get => _selectedDbSection;
            set
            {
                _selectedDbSection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Выбранный документ
        /// </summary>
        public DbDocument SelectedDocument
        {
            get => _selectedDocument;
            set
            {
                _selectedDocument = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Изделие, показанное в окне
        /// </summary>
        public DbProduct Product { get; private set; }

        /// <summary>
        /// Показать изделие: его раздел, документ с выбранным элементом и размеры
        /// </summary>
        public void Load(DbProduct product)
        {
            Product = product;
            OnPropertyChanged(nameof(Product));
            SelectedDbSection = DbSections.FirstOrDefault(s => s.DbSection.Name == product.Document.DataBaseName);
            SelectedDocument = product.Document;
            _window.FillDocumentItems(product.Document, product.ItemName);
            _window.TbLength.Value = product.Length;
            _window.TbDiameter.Value = product.Diameter;
            _window.TbWidth.Value = product.Width;
            _window.TbHeight.Value = product.Height;
            _window.CbCMass.Text = product.Mass?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty;
        }
    }
}
