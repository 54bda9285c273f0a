/*
 * Keeps two lists of room parameter mappings, mandatory and additional, checks which of them exist
 * in the active Revit document as shared parameters bound to rooms, and keeps each entry's list of
 * selectable substitute parameters in step with the other entries. Initialization loads the
 * entries from the configuration's parameter map and calls CheckParametersExists. That method
 * rebuilds every entry's allowable list, restores its previous choice, sets Exists and subscribes
 * the two change handlers. The handlers put a released parameter back into the other entries'
 * lists and hide a newly chosen one from them. When a view is activated in a different document,
 * Initialization runs again, and SaveMappedData writes the current choices to the document's data
 * storage and to the application cache.
 */
namespace dorsaNix.Contexts.Parts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using DefinedData;
    using Enums;
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;
    using Models;
    using Services;
    using Utils;

    internal class ParametersPartContext : BasePartContext
    {
        /// <summary>
        /// Room-bound shared parameters of the document, filled by CheckParametersExists and read
        /// by EntryOnPropertyChanged. It stays null until that method has run against a document.
        /// </summary>
        private List<SharedParameterElement> _existParameters;
        /// <summary>
        /// Hash of the document the lists were last built for. UiApplicationOnViewActivated
        /// compares it to detect a document switch.
        /// </summary>
        private int _currentDocumentHashCode;
        private bool allParametersExists;

        public ParametersPartContext(MainContext mainContext)
            : base(mainContext)
        {
            _currentDocumentHashCode = RevitInterop.Document.GetHashCode();
            ParameterMapEntries = new ObservableCollection<ParameterMapEntry>();
            AdditionalParameterMapEntries = new ObservableCollection<ParameterMapEntry>();
            // The constructor only registers the view handler and does not load any entries, so
            // Initialization must be called separately.
            RevitInterop.ViewActivatedActions.Add(UiApplicationOnViewActivated);
        }

        public ObservableCollection<ParameterMapEntry> ParameterMapEntries { get; }

        public ObservableCollection<ParameterMapEntry> AdditionalParameterMapEntries { get; }

        public ICommand CreateMissingParametersCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        // Only entries whose Exists is false are created. The check runs again
                        // afterwards so that Exists flags and allowable lists reflect the new
                        // parameters before the mapping is saved.
                        ParametersCreateService.CreateParameters(
                            DefinedParameters.GetParameters(
                                ParameterMapEntries.Where(p => !p.Exists).Select(p => p.KeyName)));
                        CheckParametersExists();
                        SaveMappedData();
                    }));
                });
            }
        }

        public ICommand CreateMissingAdditionalParametersCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    RevitInterop.RevitEvent.Run(() => SafeExecute.Execute(() =>
                    {
                        ParametersCreateService.CreateParameters(
                            DefinedParameters.GetParameters(
                                AdditionalParameterMapEntries.Where(p => !p.Exists).Select(p => p.KeyName)));
                        CheckParametersExists();
                        SaveMappedData();
                    }));
                });
            }
        }

        public ICommand SaveAsDefaultCommand
            => new RelayCommand(() => SafeExecute.Execute(() =>
            {
                // The stored defaults are replaced, not merged. An entry set to the empty
                // placeholder still has a non-null UsedParameter, so it is stored with Guid.Empty.
                MainContext.Configuration.DefaultParametersMap.Clear();
                foreach (var mapEntry in GetAllParameterMapEntries().Where(e => e.UsedParameter != null))
                {
                    MainContext.Configuration.DefaultParametersMap.Add(new ParameterMapEntryDto
                    {
                        KeyName = mapEntry.KeyName,
                        Guid = mapEntry.UsedParameter.Guid,
                        UsedParameterName = mapEntry.UsedParameter.Name
                    });
                }

                MainContext.MainWindow.ShowNotification(Language.GetCommonItem("saved"), ModPlusStyle.Controls.NotificationPosition.Center, 1000);
            }));

        public ICommand OpenParametersInNotepadCommand => new RelayCommand(() => OpenInNotepad(true));

        public ICommand OpenAdditionalParametersInNotepadCommand => new RelayCommand(() => OpenInNotepad(false));

        public bool AllParametersExists
        {
            get => allParametersExists;
            set
            {
                // Returning on an unchanged value avoids raising PropertyChanged when the handlers
                // recompute the same result.
                if (allParametersExists == value)
                    return;
                allParametersExists = value;
                OnPropertyChanged(nameof(AllParametersExists));
            }
        }

        public void Initialization()
        {
            // Both lists are cleared even when Configuration is null. In that case they stay empty
            // and AllParametersExists keeps its last value.
            ParameterMapEntries.Clear();
            AdditionalParameterMapEntries.Clear();
            
            if(MainContext.Configuration is not null)
            {
                foreach (var parameterMapEntry in App.GetOrCreateParametersMap(MainContext.Configuration))
                {
                    if (parameterMapEntry.IsAdditional)
                    {
                        // Duplicate KeyNames in the map are dropped, so the first entry for each
                        // key is the one kept.
                        if (AdditionalParameterMapEntries.All(p => p.KeyName != parameterMapEntry.KeyName))
                            AdditionalParameterMapEntries.Add(parameterMapEntry);
                    }
                    else
                    {
                        if (ParameterMapEntries.All(p => p.KeyName != parameterMapEntry.KeyName))
                            ParameterMapEntries.Add(parameterMapEntry);
                    }
                }

                CheckParametersExists();
                ChangeNumerateParameterIsEnabled();
            }
        }

        public void ChangeNumerateParameterIsEnabled()
        {
            var enabled = ParameterMapEntries.FirstOrDefault(e => e.KeyName == ParameterKeyName.RoomNumber);
            if (enabled is not null)
            {
                // When the built-in room number is in use, the RoomNumber mapping is locked.
                // CheckParametersExists also counts that entry as existing in that case.
                enabled.IsEnabled = !MainContext.Configuration.Settings.UseBuiltinParameterForRoomNumber;
            }
        }

        public void OnClosing()
        {
            SafeExecute.Execute(() =>
            {
                foreach (var entry in GetAllParameterMapEntries())
                {
                    // The handlers are detached before saving so that nothing reacts to changes
                    // made while the window closes.
                    entry.UsedParameterChanging -= EntryOnUsedParameterChanging;
                    entry.PropertyChanged -= EntryOnPropertyChanged;
                }

                // Data is saved only if every mandatory entry exists. All returns true on an empty
                // list, so an empty list is also saved.
                if (ParameterMapEntries.All(p => p.Exists))
                    SaveMappedData();
            });
        }

        public void SaveMappedData() => SafeExecute.Execute(() =>
        {
            if (RevitInterop.Document == null)
                return;

            // The list is built now, so the queued write stores the entries as they are at the
            // time of this call.
            var mappedParametersData = GetAllParameterMapEntries().Select(e => new MappedParameterData(e)).ToList();
            RevitInterop.RevitEvent.Run(() =>
                new DataStorageService().Save(RevitInterop.Document, mappedParametersData));

            App.RewriteCachedParametersMap(GetAllParameterMapEntries().ToList());
        });

        private void CheckParametersExists()
        {
            if (RevitInterop.Document == null)
                return;

            // Collects the trimmed names of definitions bound as instance bindings to the Rooms
            // category. Definitions whose Name throws InvalidObjectException are skipped.
            var roomCategory = RevitInterop.Document.Settings.Categories.get_Item(BuiltInCategory.OST_Rooms);
            var bindToRoomParameterNames = new List<string>();
            var bindings = RevitInterop.Document.ParameterBindings;
            var it = bindings.ForwardIterator();
            it.Reset();
            while (it.MoveNext())
            {
                var def = it.Key;
                if (!(it.Current is InstanceBinding ib))
                    continue;

                if (!ib.Categories.Contains(roomCategory))
                    continue;

                try
                {
                    bindToRoomParameterNames.Add(def.Name.Trim());
                }
                catch (InvalidObjectException)
                {
                    // skip
                }
            }

            // Shared parameters are matched to room bindings by name, not by GUID.
            _existParameters = ElementSelectorService.GetExistSharedParameters()
                .Where(p => bindToRoomParameterNames.Contains(p.Name)).ToList();
            var existGuids = _existParameters.Select(s => s.GuidValue).ToList();
            var usedCheckedParameters = new List<ParameterMapEntry>();
            foreach (var parameterMapEntry in GetAllParameterMapEntries())
            {
                // Detaching first keeps the handlers from firing on the changes made below, and it
                // prevents a second subscription when this method runs again.
                parameterMapEntry.UsedParameterChanging -= EntryOnUsedParameterChanging;
                parameterMapEntry.PropertyChanged -= EntryOnPropertyChanged;
                // The previous choice is kept so it can be restored after the allowable list is
                // rebuilt.
                var cachedUsedParameter = parameterMapEntry.UsedParameter;
                var definedParameter = DefinedParameters.GetParameter(parameterMapEntry.KeyName);
                parameterMapEntry.Name = definedParameter.Name;
                parameterMapEntry.ParameterType = definedParameter.ParameterTypeDisplayString;
                parameterMapEntry.Description = definedParameter.Description;
                parameterMapEntry.AllowableParameters.Clear();
                var allowable = new List<UsedParameter>();
                foreach (var sharedParameterElement in _existParameters)
                {
                    // A parameter is offered only if its GUID is not one of the defined parameters
                    // and it passes the entry's CanBeUsed test.
                    if (!DefinedParameters.ParameterGuids.Contains(sharedParameterElement.GuidValue) && definedParameter.CanBeUsed(sharedParameterElement))
                    {
                        allowable.Add(new UsedParameter(sharedParameterElement.Name, sharedParameterElement.GuidValue));
                    }
                }

                allowable.Sort((p1, p2) => string.Compare(p1.Name, p2.Name, StringComparison.Ordinal));
                foreach (var usedParameter in allowable)
                {
                    parameterMapEntry.AllowableParameters.Add(usedParameter);
                }

                // Stores the full sorted list without the placeholder.
                // EntryOnUsedParameterChanging restores items from it after they have been removed
                // from AllowableParameters.
                parameterMapEntry.AllAllowableParameters = parameterMapEntry.AllowableParameters.ToList();
                // The empty item at index 0 stands for "no substitute", which falls back to the
                // defined parameter's GUID.
                parameterMapEntry.AllowableParameters.Insert(0, new UsedParameter(string.Empty, Guid.Empty));
                // If the previous choice is no longer offered, FirstOrDefault yields null and the
                // entry is left without a selection.
                parameterMapEntry.UsedParameter =
                    parameterMapEntry.AllowableParameters.FirstOrDefault(p => p.Equals(cachedUsedParameter));

                if (parameterMapEntry.KeyName == ParameterKeyName.RoomNumber &&
                    MainContext.Configuration.Settings.UseBuiltinParameterForRoomNumber)
                {
                    // встроенный параметр
                    parameterMapEntry.Exists = true;
                }
                else
                {
                    // With a substitute chosen, Exists depends on that parameter's GUID being
                    // room-bound. For example, a substitute whose GUID is present makes the entry
                    // exist even if the defined parameter is absent.
                    if (parameterMapEntry.UsedParameter is { IsEmpty: false })
                    {
                        usedCheckedParameters.Add(parameterMapEntry);
                        parameterMapEntry.Exists = existGuids.Contains(parameterMapEntry.UsedParameter.Guid);
                    }
                    else
                    {
                        // проверяем параметры по GUID-у

                        parameterMapEntry.Exists = existGuids.Contains(definedParameter.Guid);
                    }
                }
                
                parameterMapEntry.UsedParameterChanging += EntryOnUsedParameterChanging;
                parameterMapEntry.PropertyChanged += EntryOnPropertyChanged;
            }

            // Removal runs only after every list is rebuilt. Otherwise an entry processed later
            // would get the removed substitute back in its freshly built list.
            foreach (var parameterMapEntry in usedCheckedParameters)
            {
                RemoveUsedParameterFromOtherEntries(parameterMapEntry);
            }

            // Only mandatory entries count. The Count check makes an empty list read as false
            // instead of the true that All would give.
            AllParametersExists = ParameterMapEntries.Count > 0 && ParameterMapEntries.All(p => p.Exists);
        }

        private void UiApplicationOnViewActivated(Document doc)
        {
            if (doc is null)
                return;

            var hash = doc.GetHashCode();
            // Activating another view of the same document does not reload anything.
            if (_currentDocumentHashCode == hash)
                return;
            _currentDocumentHashCode = hash;

            Initialization();
        }

        /// <summary>
        /// Makes e selectable again: each other entry whose full list contains it, and whose
        /// current list lacks it, gets it back in name order.
        /// </summary>
        private void EntryOnUsedParameterChanging(object sender, UsedParameter e)
        {
            if (!(sender is ParameterMapEntry entry))
                return;
            if (e is null)
                return;

            foreach (var mapEntry in GetAllParameterMapEntries())
            {
                if (entry == mapEntry)
                    continue;
                // Entries that already list the parameter are skipped, so no duplicates are
                // inserted.
                if (mapEntry.AllowableParameters.Any(p => p.Equals(e)))
                    continue;
                var item = mapEntry.AllAllowableParameters.FirstOrDefault(p => p.Equals(e));
                if (item is not null)
                {
                    var names = mapEntry.AllowableParameters.Select(p => p.Name).ToList();
                    names.Add(item.Name);
                    names.Sort();
                    // The position comes from sorting the current names together with the new one.
                    // For example, the names "", "A" and "C" plus "B" sort to index 2, so the item
                    // goes between A and C while the empty placeholder stays first.
                    var index = names.IndexOf(item.Name);
                    mapEntry.AllowableParameters.Insert(index, item);
                }
            }

            AllParametersExists = ParameterMapEntries.Count > 0 && ParameterMapEntries.All(p => p.Exists);
        }

        private void EntryOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is ParameterMapEntry entry))
                return;
            if (e.PropertyName == nameof(ParameterMapEntry.UsedParameter))
            {
                if (entry.UsedParameter != null)
                {
                    // Choosing the placeholder makes existence depend on the defined parameter's
                    // GUID. A real choice counts as existing at once, because only room-bound
                    // parameters are offered.
                    if (entry.UsedParameter.IsEmpty)
                    {
                        var definedParameter = DefinedParameters.GetParameter(entry.KeyName);
                        entry.Exists = _existParameters.FirstOrDefault(p => p.GuidValue == definedParameter.Guid) !=
                                       null;
                    }
                    else
                    {
                        RemoveUsedParameterFromOtherEntries(entry);
                        entry.Exists = true;
                    }
                }
            }

            AllParametersExists = ParameterMapEntries.Count > 0 && ParameterMapEntries.All(p => p.Exists);
        }

        private void RemoveUsedParameterFromOtherEntries(ParameterMapEntry entry)
        {
            foreach (var mapEntry in GetAllParameterMapEntries())
            {
                if (entry == mapEntry)
                    continue;
                // Iterating backwards keeps RemoveAt from shifting the items that are still to be
                // checked.
                for (var i = mapEntry.AllowableParameters.Count - 1; i >= 0; i--)
                {
                    if (mapEntry.AllowableParameters[i].Equals(entry.UsedParameter))
                        mapEntry.AllowableParameters.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Builds text in the tab-separated layout of a Revit shared parameter file for either the
        /// non-additional (true) or the additional (false) definitions, then shows it in Notepad.
        /// </summary>
        private void OpenInNotepad(bool mandatoryParameters) => SafeExecute.Execute(() =>
        {
            var sb = new StringBuilder();
            sb.AppendLine("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
            foreach (var definedParameter in DefinedParameters.Parameters.Where(p =>
                         (mandatoryParameters && !p.IsAdditional) || (!mandatoryParameters && p.IsAdditional)))
            {
                // Only Currency and Area get their own data type, and every other spec is written
                // as TEXT. The category and group columns are always 1 and HIDEWHENNOVALUE is
                // always 0.
                var dataType = definedParameter.ParameterType == SpecTypeId.Currency
                    ? "CURRENCY"
                    : definedParameter.ParameterType == SpecTypeId.Area
                        ? "AREA"
                        : "TEXT";
                var modifiable = definedParameter.UserModifiable ? 1 : 0;
                var visible = definedParameter.Visible ? 1 : 0;
                sb.AppendLine($"PARAM\t{definedParameter.Guid}\t{definedParameter.Name}\t{dataType}\t1\t1\t{visible}\t{definedParameter.Description}\t{modifiable}\t0");
            }

            ModPlusAPI.IO.String.ShowTextWithNotepad(sb.ToString(), null);
        });

        /// <summary>
        /// Yields mandatory entries first and then additional ones, lazily, so each enumeration
        /// sees the collections as they are at that moment.
        /// </summary>
        private IEnumerable<ParameterMapEntry> GetAllParameterMapEntries()
        {
            foreach (var parameterMapEntry in ParameterMapEntries)
            {
                yield return parameterMapEntry;
            }

            foreach (var parameterMapEntry in AdditionalParameterMapEntries)
            {
                yield return parameterMapEntry;
            }
        }
    }
}
