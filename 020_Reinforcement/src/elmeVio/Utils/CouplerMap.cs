/*
 * A view model for a settings window that edits a saved list of CouplerMapEntry rows. It also
 * offers rebar bar type names and coupler names from the active document as choices. The
 * constructor loads the saved rows from user settings. The add and remove commands edit the
 * observable list, and the closing command writes back only the non-empty rows. CouplerTypes stays
 * null until FillCouplerTypes queries the document's valid coupler family types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using static RenbeRia.ModPlus;
using RenbeRia.Utils;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using ModPlusAPI.Windows;
using elmeVio.Models;
using Reinforcement.Common.Services;

namespace elmeVio.Utils
{
    public class CouplerMap : ObservableObject
    {
        /// <summary>
        /// Set on the first read of Instance and reused after that, so the choice lists keep the
        /// values of the document that was active at that moment.
        /// </summary>
        private static CouplerMap _instance;
        private readonly UserSettingsService _userSettingsService;
        private CouplerMapEntry _selectedEntry;

        public CouplerMap()
        {
            // This name and storage path pair is where the constructor reads entries and where the
            // closing command writes them back.
            _userSettingsService = new UserSettingsService("CouplerMap", "ReinforcementStorage/Default/elmeVio");
            Entries = new ObservableCollection<CouplerMapEntry>();
            // Only names are kept; this list and Couplers are snapshots taken once and are never
            // refreshed.
            RebarBarTypes = RebarTypeService.Instance.RebarBarTypes.Select(t => t.Name).ToList();
            Couplers = ElementCollectorUtils.GetCouplerNames().ToList();

            // Each saved entry is copied into the observable collection so that bound views see
            // it.
            foreach (var entry in _userSettingsService.Get<List<CouplerMapEntry>>(nameof(Entries)))
            {
                Entries.Add(entry);
            }
        }

        /// <summary>Экземпляр для вызова из внешних классов</summary>
        public static CouplerMap Instance => _instance ?? (_instance = new CouplerMap());

        public List<string> RebarBarTypes { get; }
        public List<string> Couplers { get; }

        /// <summary>
        /// Null until FillCouplerTypes runs; callers must call it before they read this.
        /// </summary>
        public List<FamilySymbol> CouplerTypes { get; private set; }
        public ObservableCollection<CouplerMapEntry> Entries { get; }

        public CouplerMapEntry SelectedEntry
        {
            get => _selectedEntry;
            set
            {
                // Setting the same reference again raises no change notification.
                if (_selectedEntry == value)
                    return;
                _selectedEntry = value;
                OnPropertyChanged();
            }
        }

        public ICommand AddNewEntryCommand
        {
            get
            {
                // Every read of the property builds a new command instance.
                return new RelayCommand(() =>
                {
                    try
                    {
                        var map = new CouplerMapEntry();
                        Entries.Add(map);
                    }
                    catch (Exception exception)
                    {
                        exception.ShowInExceptionBox();
                    }
                });
            }
        }

        public ICommand RemoveSelectedEntryCommand
        {
            get
            {
                // The entry to remove comes in as the command parameter, not from SelectedEntry; a
                // null entry or one not in the list leaves the collection unchanged.
                return new RelayCommand<CouplerMapEntry>(entry =>
                {
                    try
                    {
                        Entries.Remove(entry);
                    }
                    catch (Exception exception)
                    {
                        exception.ShowInExceptionBox();
                    }
                });
            }
        }

        public ICommand OnClosingCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Blank rows, for example ones added by AddNewEntryCommand and never
                        // filled, are dropped so that they are not stored; the saved list is
                        // replaced as a whole.
                        var entries = Entries.Where(e => !e.IsEmpty()).ToList();
                        _userSettingsService.Set(entries, nameof(Entries));
                    }
                    catch (Exception exception)
                    {
                        exception.ShowInExceptionBox();
                    }
                });
            }
        }

        public void FillCouplerTypes()
        {
            CouplerTypes = ElementCollectorUtils.GetCouplerTypes().ToList();
        }
    }
}
