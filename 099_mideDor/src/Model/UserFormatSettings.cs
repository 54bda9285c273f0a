/*
 * Holds the collection of user-defined formats and the UI commands to add, remove, export and
 * import them, keeping every format's validation up to date. The Formats setter wires
 * CollectionChanged on the collection and PropertyChanged on each item. Adding an item validates
 * it against the list; editing a name, width or height revalidates every format; and each read of
 * Formats first validates items whose Validated flag is false. Export and import store the list in
 * XML under the "Formats" key through UserSettingsService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using mideDor.Model.Printer;

namespace mideDor.Model
{
    /// <summary>
    /// Настройки пользовательских форматов
    /// </summary>
    public class UserFormatSettings
    {
        /// <summary>
        /// The getter enumerates this field without a null check, which is why the constructor
        /// assigns an empty collection.
        /// </summary>
        private ObservableCollection<UserPrinterFormFormat> _formats;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserFormatSettings"/> class.
        /// </summary>
        public UserFormatSettings()
        {
            Formats = new ObservableCollection<UserPrinterFormFormat>();
        }

        /// <summary>
        /// Пользовательские форматы
        /// </summary>
        public ObservableCollection<UserPrinterFormFormat> Formats
        {
            // Every read, including reads from inside the commands and handlers below, passes each
            // unvalidated format to FormatsService.Validate before returning the collection.
            get
            {
                foreach (var format in _formats)
                {
                    if (format.Validated)
                        continue;
                    Services.FormatsService.Validate(format, _formats);
                }

                return _formats;
            }
            set
            {
                // Detaching from the previous collection stops its changes from triggering this
                // instance's handlers.
                if (_formats != null)
                {
                    _formats.CollectionChanged -= FormatsOnCollectionChanged;
                }

                _formats = value;
                if (_formats != null)
                {
                    _formats.CollectionChanged += FormatsOnCollectionChanged;
                    foreach (var format in _formats)
                    {
                        // Removing the handler first prevents a double subscription when the same
                        // item is already attached.
                        format.PropertyChanged -= FormatOnPropertyChanged;
                        format.PropertyChanged += FormatOnPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Добавить формат
        /// </summary>
        public ICommand AddNewFormat => new RelayCommand(
            () => SafeExecute.Execute(() => Formats.Add(new UserPrinterFormFormat())));

        /// <summary>
        /// Удалить выбранные
        /// </summary>
        public ICommand RemoveFormats => new RelayCommand<IList<object>>(
            objects => SafeExecute.Execute(() =>
            {
                // The selection is copied to a list before removal. Each Remove raises
                // CollectionChanged, which detaches that item's PropertyChanged handler.
                foreach (var o in objects.OfType<UserPrinterFormFormat>().ToList())
                {
                    Formats.Remove(o);
                }
            }));

        /// <summary>
        /// Выгрузить форматы
        /// </summary>
        public ICommand ExportFormats => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                // Suggests a localized file name with an .xml extension, starting on the Desktop.
                var sfd = new System.Windows.Forms.SaveFileDialog
                {
                    AddExtension = true,
                    FileName = $"{Language.GetItem("h105")}.xml",
                    Filter = @"xml|*.xml",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // Writes the current list under the "Formats" key. Because of the XmlIgnore
                // attributes, only Name, Width and Height are stored.
                new UserSettingsService(new ModPlusConnector().Name).SetToFile(sfd.FileName, Formats.ToList(), "Formats");
            }));

        /// <summary>
        /// Загрузить форматы из файла
        /// </summary>
        public ICommand ImportFormats => new RelayCommand(
            () => SafeExecute.Execute(() =>
            {
                var ofd = new System.Windows.Forms.OpenFileDialog
                {
                    CheckFileExists = true,
                    Multiselect = false,
                    Filter = @"xml|*.xml",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                };
                if (ofd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                // Each imported format that equals an existing one by name, width and height is
                // skipped. Duplicates inside the file are skipped too, because the first copy is
                // already added by the time the second is checked.
                var newFormats = new UserSettingsService(new ModPlusConnector().Name)
                    .GetFromFile<List<UserPrinterFormFormat>>(ofd.FileName, "Formats");
                foreach (var format in newFormats)
                {
                    if (Formats.Any(f => f.Equals(format)))
                        continue;
                    Formats.Add(format);
                }
            }));

        private void FormatsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled, so Reset and Replace actions neither attach nor
            // detach item handlers.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (var format in e.NewItems.OfType<UserPrinterFormFormat>())
                {
                    // Validated against the whole collection, which already contains the new item
                    // at this point.
                    Services.FormatsService.Validate(format, Formats);
                    format.PropertyChanged += FormatOnPropertyChanged;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (var format in e.OldItems.OfType<UserPrinterFormFormat>())
                {
                    format.PropertyChanged -= FormatOnPropertyChanged;
                }
            }
        }

        private void FormatOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores senders that are not user formats; edits to WarningMessage fall through the
            // switch without revalidating.
            if (!(sender is UserPrinterFormFormat))
                return;
            switch (e.PropertyName)
            {
                case nameof(UserPrinterFormFormat.Name):
                case nameof(UserPrinterFormFormat.Height):
                case nameof(UserPrinterFormFormat.Width):
                    // Validate receives the whole collection, so editing one format can change
                    // other formats' results; that is why all of them are rechecked.
                    foreach (var format in Formats)
                    {
                        Services.FormatsService.Validate(format, Formats);
                    }
                    break;
            }
        }
    }
}
