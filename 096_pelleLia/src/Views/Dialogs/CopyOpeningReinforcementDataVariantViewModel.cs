/*
 * Carries the user's choice out of the dialog for copying opening reinforcement. Each of the two
 * commands records whether to copy to the openings of the current slab or to all slabs, then
 * passes this view model to the close handler, which can read ToAllOpeningsInCurrentSlab.
 */
using System;
using System.Windows.Input;
using ModPlusAPI.Mvvm;

namespace pelleLia.Views.Dialogs
{
    public class CopyOpeningReinforcementDataVariantViewModel
    {
        /// <summary>
        /// Leaves both commands null; only the constructor that takes a handler wires them up.
        /// </summary>
        public CopyOpeningReinforcementDataVariantViewModel()
        {
        }

        public CopyOpeningReinforcementDataVariantViewModel(Action<CopyOpeningReinforcementDataVariantViewModel> closeHandler)
        {
            CopyToCurrentSlab = new RelayCommand(() =>
            {
                // The flag is set before the handler runs so that the handler sees the choice.
                ToAllOpeningsInCurrentSlab = true;
                closeHandler.Invoke(this);
            });

            CopyToAllSlabs = new RelayCommand(() =>
            {
                ToAllOpeningsInCurrentSlab = false;
                closeHandler.Invoke(this);
            });
        }

        public bool ToAllOpeningsInCurrentSlab { get; private set; }

        public ICommand CopyToCurrentSlab { get; }

        public ICommand CopyToAllSlabs { get; }
    }
}
