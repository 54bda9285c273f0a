/*
 * Contract of each split-method view model: which method it is, its display name, readiness, and a
 * view-activation hook.
 */
using System.ComponentModel;
using Autodesk.Revit.UI.Events;
using ixriDor.Enums;

namespace ixriDor.DataContexts.SplitMethodContexts.Contracts;

public interface ISplitMethodContext : INotifyPropertyChanged
{
    SplitMethod SplitMethod { get; }

    string SplitMethodName { get; }

    bool CanProcess { get; }

    public void UiApplicationOnViewActivated(ViewActivatedEventArgs e);
}
