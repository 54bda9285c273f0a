/*
 * Holds the state of a dialog for checking sheets. It starts from the scope and filter taken from
 * the settings object, then limits that filter to the sheets category. Its accept and cancel
 * commands pass control back to the delegates the caller supplied.
 */
using System;
using System.Windows.Input;
using Autodesk.Revit.DB;
using RenbeRia.Models;
using RenbeRia.Utils;
using ModPlusAPI.Mvvm;
using mideDor.Enum;
using mideDor.Model;

namespace mideDor.UI.ViewModels
{
    public class CheckByFilterContext : ObservableObject
    {
        public CheckByFilterContext(Action<CheckByFilterContext> acceptAction, Action cancelAction, SettingsConfiguration settings)
        {
            // Accept hands this instance to the caller, who reads the chosen scope and filter from
            // it.
            AcceptCommand = new RelayCommand(() => acceptAction.Invoke(this));
            CancelCommand = new RelayCommand(() => cancelAction());

            CheckSheetsScope = settings.CheckSheetsScope;
            CheckSheetsFilter = settings.CheckSheetsFilter.Clone();

            // Any categories saved in the settings are dropped, so the filter targets sheets
            // alone.
            CheckSheetsFilter.Categories.Clear();
            CheckSheetsFilter.Categories.Add(new RevitBuiltInCategory(BuiltInCategory.OST_Sheets));
        }

        public CheckSheetsScope CheckSheetsScope { get; set; }

        public ElementApplyFilter CheckSheetsFilter { get; }
        
        public ICommand AcceptCommand { get; }
        
        public ICommand CancelCommand { get; }
    }
}
