/*
 * Holds the reference planes the user picks in the Revit model as the set to split by, and allows
 * processing once at least one is held. The pick command hides the main window, runs a
 * multi-element pick through ReferencePlaneSelectionFilter, and reopens the window modeless in
 * finally whatever the outcome. Every view activation clears the picked planes, even within the
 * same document.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Windows;
using ixriDor.DataContexts.SplitMethodContexts.Contracts;
using ixriDor.Enums;
using ixriDor.Models;
using ixriDor.SelectionFilters;
using ixriDor.Views;
using ModPlus = RenbeRia.ModPlus;

namespace ixriDor.DataContexts.SplitMethodContexts;

public class ByReferencePlanesContext : ObservableObject, ISplitMethodContext
{
    public ByReferencePlanesContext(UserConfigFileUtils userConfigFileUtils)
    {
        ReferencePlanes = new ObservableCollection<ReferencePlaneWrapper>();
    }

    public SplitMethod SplitMethod => SplitMethod.ByReferencePlanes;

    public string SplitMethodName => Language.GetItem("t8");

    public ObservableCollection<ReferencePlaneWrapper> ReferencePlanes { get; }

    public bool CanProcess => ReferencePlanes.Any();

    public ICommand PickReferencePlanes => new RelayCommand<MainWindow>(mainWindow =>
    {
        try
        {
            // The window is hidden so the user can pick in the model view.
            mainWindow.Hide();
            var doc = ModPlus.UiApplication.ActiveUIDocument.Document;
            List<ReferencePlaneWrapper> referencePlaneWrappers = [];
            foreach (var referencePlaneReference in ModPlus.UiApplication.ActiveUIDocument.Selection
                         .PickObjects(
                             ObjectType.Element,
                             new ReferencePlaneSelectionFilter(),
                             "Выберите опорные плоскости"))
            {
                // References that do not resolve to a ReferencePlane are skipped.
                if (doc.GetElement(referencePlaneReference) is ReferencePlane referencePlane)
                    referencePlaneWrappers.Add(new ReferencePlaneWrapper(referencePlane));
            }

            // A pick that yields no planes leaves the previous selection in place instead of
            // emptying it.
            if (referencePlaneWrappers.Any())
            {
                ReferencePlanes.Clear();
                foreach (var referencePlaneWrapper in referencePlaneWrappers)
                {
                    ReferencePlanes.Add(referencePlaneWrapper);
                }
            }

            // Raised even when the list did not change.
            OnPropertyChanged(nameof(CanProcess));
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            /* For Cancel Application.Gui.PickObjects */
        }
        catch (Exception exception)
        {
            // Other errors are shown to the user, and the window still reopens in finally.
            ExceptionBox.ShowInExceptionBox(exception);
        }
        finally
        {
            // Runs after success, a cancelled pick and an error alike.
            ModPlus.ShowModeless(mainWindow);
        }
    });

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e)
    {
        ReferencePlanes.Clear();
        OnPropertyChanged(nameof(ReferencePlanes));
        OnPropertyChanged(nameof(CanProcess));
    }
}
