/*
 * Drives a test window for filtering Renga model objects. Named filter configurations live in an
 * observable list that is loaded from user settings when the window loads and saved back when it
 * closes. The user adds or removes configurations. With one selected, every object in the current
 * view that its filter matches gets selected in Renga. Each command runs through SafeExecute, and
 * the wall attribute items are fetched once in the constructor.
 */
namespace ModPlus.Test
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Input;
    using Controls;
    using Helpers;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Services;
    using ModPlusAPI.Windows;
    using ModPlusStyle.Controls.Dialogs;
    using Renga;

    internal class ObjectFilterTestContext : ObservableObject
    {
        private readonly ObjectFilterTestWindow _window;
        private readonly UserSettingsService _userSettingsService;
        private Configuration _configuration;

        public ObjectFilterTestContext(ObjectFilterTestWindow window)
        {
            _window = window;
            Configurations = new ObservableCollection<Configuration>();
            // Settings store named RengaObjectFilterTest. Load and Save both use its
            // Configurations key.
            _userSettingsService = new UserSettingsService("RengaObjectFilterTest");
            WallEntityTypeAttributesItems = GetFirstWallEntityTypeAttributeItems();
        }

        public ObservableCollection<Configuration> Configurations { get; }

        public Configuration Configuration
        {
            get => _configuration;
            set
            {
                if (_configuration == value)
                    return;
                _configuration = value;
                OnPropertyChanged(nameof(Configuration));
                // Also notified because the content panel's visibility depends on whether a
                // configuration is selected.
                OnPropertyChanged(nameof(IsVisibleConfigurationContent));
            }
        }

        public bool IsVisibleConfigurationContent => Configuration != null;

        public List<EntityTypeAttributesItem> WallEntityTypeAttributesItems { get; }

        public ICommand OnLoadedCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(Load);
            });
        
        public ICommand OnClosedCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(Save);
            });

        public ICommand AddNewConfigurationCommand => new RelayCommand(
            () => SafeExecute.ExecuteAsync(async () =>
            {
                // An empty or cancelled input adds nothing. Otherwise the new configuration is
                // appended and selected at once.
                var name = await DialogManager.ShowInputAsync(_window, "Enter name");
                if (!string.IsNullOrEmpty(name))
                {
                    Configuration configuration = new Configuration
                    {
                        Name = name
                    };
                    Configurations.Add(configuration);
                    Configuration = configuration;
                }
            }));
        
        public ICommand RemoveConfigurationCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(() =>
                {
                    // Removes the selected item from the list. The command is enabled only while a
                    // configuration is selected.
                    Configurations.Remove(Configuration);
                });
            },
            _ => Configuration != null);

        public ICommand SelectByFilterCommand => new RelayCommand(
            () =>
            {
                SafeExecute.Execute(() =>
                {
                    // A set, so an object yielded more than once is added only once.
                    HashSet<IModelObject> modelObjects = new HashSet<IModelObject>();
                    Renga.Application application = new ApplicationClass();
                    foreach (var modelObject in application.GetModelObjectsOfCurrentView())
                    {
                        if (Configuration.Filter.IsMatch(modelObject))
                        {
                            modelObjects.Add(modelObject);
                        }
                    }

                    // The window is closed before the selection is applied or the empty-result
                    // message is shown.
                    _window.Close();

                    if (modelObjects.Count > 0)
                    {
                        // Renga selection is set by object Id, one entry per matched object.
                        application.Selection.SetSelectedObjects(
                            modelObjects.Select(o => o.Id).ToArray());
                    }
                    else
                    {
                        MessageBox.Show("Found nothing");
                    }
                });
            },
            _ => Configuration != null);

        private void Save()
        {
            _userSettingsService.Set(Configurations.ToList(), "Configurations");
        }

        private void Load()
        {
            // Stored items are appended to whatever the collection already holds. Save writes the
            // whole list back as a List under the same key.
            foreach (Configuration configuration in _userSettingsService.Get<List<Configuration>>("Configurations"))
            {
                Configurations.Add(configuration);
            }
        }

        private List<EntityTypeAttributesItem> GetFirstWallEntityTypeAttributeItems()
        {
            try
            {
                // Only the wall entity type is queried. Any failure is shown and yields an empty
                // list, so the window still opens.
                return new Services.RengaEntityTypeFactory()
                    .SearchEntityTypeAttributesItems(
                        new ApplicationClass(),
                        new List<Guid> { EntityTypes.Wall })
                    .ToList();
            }
            catch (Exception exception)
            {
                ExceptionBox.ShowInExceptionBox(exception);
                return new List<EntityTypeAttributesItem>();
            }
        }
    }
}
