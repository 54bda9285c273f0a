/*
 * Lists the flats that are locked in the chosen scope and lets the user unlock a selection of
 * them. CollectLockedFlatsCommand rebuilds Flats ordered by level name and marks the result as
 * current, and changing the scope only hides the end message until the next collect. The unlock
 * command works in one Revit transaction, removes each unlocked flat from Flats and then reports
 * the change to MainContext.
 */
namespace dorsaNix.Contexts.Parts
{
    using System.Linq;
    using System.Windows.Input;
    using Autodesk.Revit.DB;
    using Enums;
    using Models;
    using ModPlusAPI;
    using ModPlusAPI.IO;
    using ModPlusAPI.Mvvm;
    using ModPlusAPI.Windows;
    using Services;
    using static Utils.RevitInterop;

    internal class LockedFlatsContext : FlatsPartContext
    {
        private ViewOrModel _collectFlatsIn;

        #region Properties
        public ViewOrModel CollectFlatsIn
        {
            get => _collectFlatsIn;
            set
            {
                if (_collectFlatsIn == value)
                    return;
                _collectFlatsIn = value;
                OnPropertyChanged();
                // The earlier "nothing found" message belongs to the old scope, so it is hidden
                // until the list is collected again.
                IsVisibleFlatsEndMessage = false;
            }
        }

        public ICommand CollectLockedFlatsCommand => new RelayCommand(() =>
        {
            SafeExecute.Execute(() =>
            {
                Flats.Clear();
                foreach (var flat in CollectLockedFlats(null, CollectFlatsIn)
                             .OrderBy(f => f.Level.Name, new OrdinalStringComparer()))
                {
                    Flats.Add(flat);
                }

                // The end message shows only when IsVisibleFlatsList is false after collecting.
                IsVisibleFlatsEndMessage = !IsVisibleFlatsList;
                MarkActual();
            });
        });

        public ICommand UnlockSelectedFlatsCommand => new RelayCommand<System.Collections.Generic.IList<object>>(objects => SafeExecute.Execute(() =>
        {
            RevitEvent.Run(() =>
            {
                using (var transaction = new Transaction(Utils.RevitInterop.Document, $"{Language.GetPluginLocalName(ModPlusConnector.Instance)}: {Language.GetItem("h167")}"))
                {
                    transaction.Start();
                    var flats = objects.OfType<Flat>().ToList();
                    foreach (var flat in flats)
                    {
                        flat.Unlock();
                        // If the passed object is not removed as is, the flat with the same Id is
                        // looked up and removed instead.
                        if (!Flats.Remove(flat))
                        {
                            var fromAll = Flats.FirstOrDefault(f => f.Id == flat.Id);
                            if (fromAll is not null)
                                Flats.Remove(fromAll);
                        }
                    }

                    transaction.Commit();
                }

                // Called after the commit so MainContext learns of the change only once the
                // unlocks are saved.
                MainContext.RegisterFlatsChange(false);
            });
        }));
        #endregion

        public LockedFlatsContext(MainContext mainContext)
            : base(mainContext)
        {
        }
    }
}
